/*
 * Builds the on-canvas view of one graph function: a rounded box with a draggable header, coloured
 * input and output nodes down its sides, six invisible resize handles and a panel of controls
 * supplied by the function. makeBox lays everything out once and derives the minimum size from the
 * title, the node labels and the controls. Header presses start a move. Node presses start a
 * dashed preview link, and a release on another node asks the graph to add a connection. The
 * pending link is shared through MainWindow's connection fields and two static node fields, so one
 * drag from a node is tracked across all boxes. EllipseNode and BezierConnection turn node visuals
 * into canvas points for the drawn links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using static PostPros.GUIGraph;

namespace PostPros
{
    public class FuncBox
    {
        /// <summary>
        /// Layout constants in device-independent units; the node spacing values set both the
        /// height of the node row and each node's and label's offset within it, so changing one
        /// moves both.
        /// </summary>
        private readonly double cornerRadius = 15;
        private readonly double outerBorderThickness = 2;
        private readonly Color dark = Color.FromArgb(255, 82, 82, 82);
        private readonly Color light = Color.FromArgb(255, 134, 134, 134);
        private readonly double headerHeight = 30;
        private readonly double nodePanelTopBottomMargins = 15;
        private readonly double distBetweenNodes = 20;
        private readonly double nodeSize = 10;
        private readonly double nodeLabelSideMargin = 5;

        /// <summary>
        /// The three-row grid that holds every drawn part; kept so Update can swap node visuals
        /// inside it.
        /// </summary>
        private Grid innerBox;
        private StackPanel userPanel;
        /// <summary>
        /// Set by any non-right press on the header and cleared by the next mouse release the root
        /// sees; onMouseMove only moves the box while it is true.
        /// </summary>
        private bool beingDragged = false;
        /// <summary>
        /// Cursor position inside the box at the moment of the press, so the grabbed point stays
        /// under the cursor while moving.
        /// </summary>
        private Point dragOffset;
        /// <summary>
        /// Kept as fields so RemoveRootHandlers can unsubscribe the same delegate instances; a new
        /// lambda with the same body would not match.
        /// </summary>
        private MouseEventHandler rootMouseMove;
        private MouseButtonEventHandler rootMouseUp;

        private readonly object titleTag = "title";

        public ProcFuncInstance Func { get; set; }
        public Grid Box { get; set; }
        /// <summary>
        /// Keyed by node name and filled in makeBox in the enumeration order of the dictionaries
        /// passed in, which also sets each node's vertical slot.
        /// </summary>
        public Dictionary<string, EllipseNode> InputNodes { get; set; }
        public Dictionary<string, EllipseNode> OutputNodes { get; set; }

        /// <summary>
        /// Func and both dictionaries must be set before makeBox runs, since makeBox asks Func for
        /// its controls and fills the dictionaries.
        /// </summary>
        public FuncBox(ProcFuncInstance func, Point topLeft, Size size, string name, Dictionary<string, NodeType> inputNodes, Dictionary<string, NodeType> outputNodes)
        {
            Func = func;
            InputNodes = new Dictionary<string, EllipseNode>();
            OutputNodes = new Dictionary<string, EllipseNode>();
            Box = makeBox(topLeft, size, name, inputNodes, outputNodes);
        }

        private Grid makeBox(Point topLeft, Size size, string name, Dictionary<string, NodeType> inputNodes, Dictionary<string, NodeType> outputNodes)
        {
            // Room for the tallest node column, with a minimum of one slot. Three inputs and two
            // outputs give 15*2 + 20*(3-1) = 70; no nodes at all gives 30.
            double centerSegmentHeight = nodePanelTopBottomMargins * 2 + distBetweenNodes * (Math.Max(Math.Max(inputNodes.Count, outputNodes.Count), 1) - 1);
            var innerGrid = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Background = null
            };
            // Row 0 is the header, row 1 the node column, and row 2 takes the remaining height for
            // the user controls.
            innerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(headerHeight) });
            innerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(centerSegmentHeight) });
            innerGrid.RowDefinitions.Add(new RowDefinition());

            // MinHeight starts at header plus node row. Later it grows by the height the user
            // controls ask for, and MinWidth is set again from the label and control widths.
            var outerGrid = new Grid() { Width = size.Width, Height = size.Height, MinWidth = 100, MinHeight = headerHeight + centerSegmentHeight };
            Canvas.SetLeft(outerGrid, topLeft.X);
            Canvas.SetTop(outerGrid, topLeft.Y);

            // Two edge handles and four corner handles overlap the box border through the negative
            // margins. They are invisible but still take the mouse. ResizeThumb reads each
            // handle's alignment to decide which sides move, so the edge handles, which stretch
            // horizontally, resize only vertically.
            outerGrid.Children.Add(new ResizeThumb(outerGrid) { Opacity = 0, Height = 4, Cursor = Cursors.SizeNS, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(10, -2, 10, 0) });
            outerGrid.Children.Add(new ResizeThumb(outerGrid) { Opacity = 0, Height = 4, Cursor = Cursors.SizeNS, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(10, 0, 10, -2) });
            outerGrid.Children.Add(new ResizeThumb(outerGrid) { Opacity = 0, Width = 9, Height = 9, Cursor = Cursors.SizeNWSE, VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left });
            outerGrid.Children.Add(new ResizeThumb(outerGrid) { Opacity = 0, Width = 9, Height = 9, Cursor = Cursors.SizeNESW, VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Right });
            outerGrid.Children.Add(new ResizeThumb(outerGrid) { Opacity = 0, Width = 9, Height = 9, Cursor = Cursors.SizeNESW, VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Left });
            outerGrid.Children.Add(new ResizeThumb(outerGrid) { Opacity = 0, Width = 9, Height = 9, Cursor = Cursors.SizeNWSE, VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Right });

            // Later children draw on top: light body first, then the dark header, then the outline
            // over both.
            var middle = new Rectangle() { Stroke = null, RadiusX = cornerRadius, RadiusY = cornerRadius, Fill = new SolidColorBrush(light) };
            Grid.SetRowSpan(middle, 3);
            innerGrid.Children.Add(middle);

            var top = new Rectangle() { Stroke = null, RadiusX = cornerRadius, RadiusY = cornerRadius, Fill = new SolidColorBrush(dark) };
            Grid.SetRow(top, 0);
            innerGrid.Children.Add(top);
            // Covers the lower rounded corners of the header so it meets the body with a straight
            // edge, and draws the 1px divider under the header.
            var cornerCover = new Border() { BorderBrush = new SolidColorBrush(Colors.Black), BorderThickness = new Thickness(0, 0, 0, 1), Height = 10, VerticalAlignment = VerticalAlignment.Bottom, Background = new SolidColorBrush(dark) };
            Grid.SetRow(cornerCover, 0);
            innerGrid.Children.Add(cornerCover);

            var outside = new Rectangle() { Stroke = new SolidColorBrush(Colors.Black), RadiusX = cornerRadius, RadiusY = cornerRadius, Fill = null, StrokeThickness = outerBorderThickness };
            Grid.SetRowSpan(outside, 3);
            innerGrid.Children.Add(outside);

            var label = new Label() { Content = name, Margin = new Thickness(6, 2, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, Width = Double.NaN, Tag = titleTag };
            // Measuring with unbounded space gives the title's natural width, which sets a lower
            // bound on the box width.
            label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            double minBoxWidth = label.DesiredSize.Width + 5;
            innerGrid.Children.Add(label);

            top.Cursor = cornerCover.Cursor = label.Cursor = Cursors.Hand;
            top.MouseDown += (s, e) => onMouseDown(e);
            cornerCover.MouseDown += (s, e) => onMouseDown(e);
            label.MouseDown += (s, e) => onMouseDown(e);
            // Move and up are watched on the root, not the header, so dragging continues when the
            // cursor leaves the header. Each box adds its own handlers there once, and
            // RemoveRootHandlers takes them off when the box is removed. A release anywhere in the
            // window also ends a pending connection, after a node's own release has run.
            rootMouseMove = (s, e) => onMouseMove(e);
            rootMouseUp = (s, e) => { onMouseUp(e); onCanvasMouseUp(); };
            MainWindow.Root.MouseMove += rootMouseMove;
            MainWindow.Root.MouseUp += rootMouseUp;

            var stackPanel = new StackPanel();
            Grid.SetRow(stackPanel, 2);
            innerGrid.Children.Add(stackPanel);
            userPanel = stackPanel;
            // Item1 holds the controls to show and Item2 the size they need; Item2 raises the
            // minimum width and adds to the minimum height.
            var panelResult = Func.Func.CreateControls(Func);
            foreach (var element in panelResult.Item1)
            {
                stackPanel.Children.Add(element);
            }
            if (outerGrid.MinWidth < panelResult.Item2.Width) { outerGrid.MinWidth = panelResult.Item2.Width; }
            outerGrid.MinHeight += panelResult.Item2.Height;
            // The divider under the node row is drawn only when there are controls below it.
            if (panelResult.Item1.Count() > 0)
            {
                var line = new Border() { BorderBrush = new SolidColorBrush(Colors.Black), BorderThickness = new Thickness(0, 0, 0, 1), Background = null };
                Grid.SetRow(line, 1);
                innerGrid.Children.Add(line);
            }

            // i is the slot index that positions each node and label; input and output columns are
            // numbered separately from 0.
            int i = 0;
            double maxInNodeLabelWidth = 0;
            foreach (var kvPair in inputNodes)
            {
                var pair = makeInputNodeAndLabel(innerGrid, i++, kvPair.Key, kvPair.Value);
                maxInNodeLabelWidth = Math.Max(maxInNodeLabelWidth, pair.Item2);
                InputNodes.Add(kvPair.Key, pair.Item1);
            }
            i = 0;
            double maxOutNodeLabelWidth = 0;
            foreach (var kvPair in outputNodes)
            {
                var pair = makeOutputNodeAndLabel(innerGrid, i++, kvPair.Key, kvPair.Value);
                maxOutNodeLabelWidth = Math.Max(maxOutNodeLabelWidth, pair.Item2);
                OutputNodes.Add(kvPair.Key, pair.Item1);
            }

            // Inputs sit on the left and outputs on the right, so their widest labels add up.
            // Labels of 40 and 55 give 10 + 40 + 55 = 105, which wins over a title needing 85, but
            // controls needing 120 raise the result to 120.
            double attachWidth = nodeLabelSideMargin * 2 + maxInNodeLabelWidth + maxOutNodeLabelWidth;
            if (minBoxWidth > attachWidth)
            {
                attachWidth = minBoxWidth;
            }
            // The title, the node labels and the width the user controls ask for bound the final
            // width.
            outerGrid.MinWidth = Math.Max(attachWidth, panelResult.Item2.Width);
            
            innerBox = innerGrid;
            // Inserted at index 0 so the inner grid sits beneath the resize handles, which stay on
            // top and receive the mouse.
            outerGrid.Children.Insert(0, innerGrid);
            // Wheel events over a box are handed to the window's canvas scroll handler.
            outerGrid.MouseWheel += (s, e) => MainWindow.onCanvasScroll(e);
            return outerGrid;
        }

        private EllipseNode makeInputNode(Grid box, int i, string name, NodeType type)
        {
            // child of box
            var grid = getNodeFromNodeType(type);
            grid.HorizontalAlignment = HorizontalAlignment.Left;
            grid.VerticalAlignment = VerticalAlignment.Top;
            // A 10-unit node is shifted left by 4 so its centre lies on the left border, and its
            // centre y is 16 + 20*i inside the node row.
            grid.Margin = new Thickness(1 - nodeSize / 2, nodePanelTopBottomMargins + distBetweenNodes * i - nodeSize / 2 + 1, 0, 0);
            Grid.SetRow(grid, 1);
            
            var node = new EllipseNode(this, grid, name);
            grid.MouseDown += (s, e) =>
            {
                // Marking the press handled keeps it from reaching the box's other handlers. A
                // right click removes this node's connections instead of starting a link.
                e.Handled = true;
                if (e.ChangedButton == MouseButton.Left)
                {
                    onNodePressed(name, true);
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    onNodeRightClicked(name, true);
                }
            };
            // While a link is being dragged, a snap marks the move handled. The root's move
            // handler then does not move the preview end back to the cursor.
            grid.MouseMove += (s, e) => { if (MainWindow.CreatingConnection && onNodeMouseMove(name, true)) { e.Handled = true; } };
            // The release is left unhandled so it also reaches the root, whose handler removes the
            // preview.
            grid.MouseUp += (s, e) => onNodeReleased(name, true);
            return node;
        }
        private EllipseNode makeOutputNode(Grid box, int i, string name, NodeType type)
        {
            // child of box
            var grid = getNodeFromNodeType(type);
            grid.HorizontalAlignment = HorizontalAlignment.Right;
            grid.VerticalAlignment = VerticalAlignment.Top;
            // Mirror of the input placement: the centre lies on the right border at the same
            // height for slot i.
            grid.Margin = new Thickness(0, nodePanelTopBottomMargins + distBetweenNodes * i - nodeSize / 2 + 1, 1 - nodeSize / 2, 0);
            Grid.SetRow(grid, 1);
            
            var node = new EllipseNode(this, grid, name);
            grid.MouseDown += (s, e) =>
            {
                e.Handled = true;
                if (e.ChangedButton == MouseButton.Left)
                {
                    onNodePressed(name, false);
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    onNodeRightClicked(name, false);
                }
            };
            grid.MouseMove += (s, e) => { if (MainWindow.CreatingConnection && onNodeMouseMove(name, false)) { e.Handled = true; } };
            grid.MouseUp += (s, e) => onNodeReleased(name, false);
            return node;
        }

        /// <summary>
        /// The node where a pending drag started. Only one of the two is set at a time, and both
        /// are shared by every box. Methods whose parameter is also named input reach the static
        /// through FuncBox.input.
        /// </summary>
        static GraphNode output;
        static GraphNode input;

        private Tuple<EllipseNode, double> makeInputNodeAndLabel(Grid box, int i, string name, NodeType type)
        {
            var node = makeInputNode(box, i, name, type);
            box.Children.Add(node.Node);

            // The top margin 2 + 20*i with height 28 centres the label on the node's centre line
            // at 16 + 20*i.
            var label = new Label() { Content = name, Height = 28, Margin = new Thickness(nodeLabelSideMargin, nodePanelTopBottomMargins + distBetweenNodes * i - nodeSize / 2 - 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            double labelWidth = label.DesiredSize.Width;
            Grid.SetRow(label, 1);
            box.Children.Add(label);
            return new Tuple<EllipseNode,double>(node, labelWidth);
        }
        private Tuple<EllipseNode, double> makeOutputNodeAndLabel(Grid box, int i, string name, NodeType type)
        {
            var node = makeOutputNode(box, i, name, type);
            box.Children.Add(node.Node);

            var label = new Label() { Content = name, Height = 28, Margin = new Thickness(0, nodePanelTopBottomMargins + distBetweenNodes * i - nodeSize / 2 - 8, nodeLabelSideMargin, 0), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            double labelWidth = label.DesiredSize.Width;
            Grid.SetRow(label, 1);
            box.Children.Add(label);
            return new Tuple<EllipseNode,double>(node, labelWidth);
        }

        private void onMouseDown(MouseButtonEventArgs e)
        {
            // A right click on the header removes the box and its links.
            if (e.ChangedButton == MouseButton.Right)
            {
                e.Handled = true;
                MainWindow.Graph.RemoveFuncBox(MainWindow.Graph.GraphFuncFromFuncBox(this));
                return;
            }
            // The offset is taken relative to the box so each move can compare it with the
            // cursor's new position in the same frame.
            dragOffset = e.GetPosition(Box);
            beingDragged = true;
            e.Handled = true;
        }
        private void onMouseMove(MouseEventArgs e)
        {
            if (beingDragged)
            {
                var mousePos = e.GetPosition(Box);
                // Moves the box by how far the cursor drifted from the grab point. Grabbed at
                // (40,10) with the cursor now at (43,12) in the box, the box moves by (3,2).
                Canvas.SetLeft(Box, Canvas.GetLeft(Box) + mousePos.X - dragOffset.X);
                Canvas.SetTop(Box, Canvas.GetTop(Box) + mousePos.Y - dragOffset.Y);

                // The node centres moved with the box, so the attached link curves are redrawn.
                MainWindow.Graph.UpdateConnections();
            }
            if (MainWindow.CreatingConnection)
            {
                // A drag from an input node leaves the output side, the curve's Start, following
                // the cursor; a drag from an output node leaves the End free.
                if (MainWindow.ConnectionStartIsInput)
                {
                    MainWindow.Connection.Start = e.GetPosition(MainWindow.Canvas);
                }
                else
                {
                    MainWindow.Connection.End = e.GetPosition(MainWindow.Canvas);
                }
            }
        }
        private void onMouseUp(MouseButtonEventArgs e)
        {
            beingDragged = false;
        }
        /// <summary>
        /// Must be called when the box is removed, or the window keeps invoking this box's drag and
        /// link handlers.
        /// </summary>
        public void RemoveRootHandlers()
        {
            MainWindow.Root.MouseMove -= rootMouseMove;
            MainWindow.Root.MouseUp -= rootMouseUp;
        }
        /// <summary>
        /// Ends any pending link when any mouse button is released and takes its preview curve off
        /// the canvas.
        /// </summary>
        private void onCanvasMouseUp()
        {
            MainWindow.CreatingConnection = false;
            if (MainWindow.Connection != null) { MainWindow.Canvas.Children.Remove(MainWindow.Connection.Bezier); }
            MainWindow.Connection = null;
        }
        private void onNodePressed(string name, bool input)
        {
            var func = MainWindow.Graph.GraphFuncFromFuncBox(this);
            // Looks the graph node up through the owning graph function, so name must be a key in
            // that function's Input or Output map.
            var node = input ? func.Input[name] : func.Output[name];
            if (input)
            {
                output = null;
                FuncBox.input = node;
            }
            else
            {
                FuncBox.input = null;
                output = node;
            }
            MainWindow.CreatingConnection = true;
            MainWindow.ConnectionStart = node;
            MainWindow.ConnectionStartIsInput = input;
            // Both ends start at the pressed node's centre; root mouse moves then pull the free
            // end toward the cursor.
            MainWindow.Connection = new BezierPath(node.GUINode.getCenterPoint(), node.GUINode.getCenterPoint(), Colors.Black);
            MainWindow.Connection.Bezier.StrokeDashArray = new DoubleCollection() { 2, 2 };
            // Inserted at index 0 so the dashed preview draws beneath the boxes.
            MainWindow.Canvas.Children.Insert(0, MainWindow.Connection.Bezier);
        }
        private bool onNodeMouseMove(string name, bool input)
        {
            // Hovering a node of the same kind as the drag's start gives no snap, since
            // input-to-input and output-to-output links are not offered.
            if (input && FuncBox.input != null || !input && output != null)
            {
                // don't allow duplicate inputs
                return false;
            }
            var func = MainWindow.Graph.GraphFuncFromFuncBox(this);
            var node = input ? func.Input[name] : func.Output[name];
            // The graph decides whether this pair may connect. If it may, the free end jumps to
            // this node's centre and true tells the caller to stop the cursor update.
            if (input && MainWindow.Graph.ConnectionShouldSnap(output, node))
            {
                MainWindow.Connection.End = node.GUINode.getCenterPoint();
                return true;
            }
            if (!input && MainWindow.Graph.ConnectionShouldSnap(node, FuncBox.input))
            {
                MainWindow.Connection.Start = node.GUINode.getCenterPoint();
                return true;
            }
            return false;
        }
        private void onNodeReleased(string name, bool input)
        {
            var func = MainWindow.Graph.GraphFuncFromFuncBox(this);
            var node = input ? func.Input[name] : func.Output[name];
            // The pending start is copied and cleared before any check, so every release on a node
            // ends the drag, whether a connection is made or not.
            var tempOut = output;
            var tempIn = FuncBox.input;
            output = null;
            FuncBox.input = null;
            if (tempIn == null && tempOut == null)
            {
                return;
            }
            if (input && tempIn != null || !input && tempOut != null)
            {
                // don't allow duplicate inputs
                return;
            }
            if (input && tempOut == node || !input && tempIn == node)
            {
                // don't allow self-loops
                return;
            }
            // The graph call always takes the output node first and the input second, whichever
            // end the drag began on.
            MainWindow.Graph.AddConnection(node.IsInput ? tempOut : node, node.IsInput ? node : tempIn);
        }
        private void onNodeRightClicked(string name, bool input)
        {
            var func = MainWindow.Graph.GraphFuncFromFuncBox(this);
            var node = input ? func.Input[name] : func.Output[name];
            // Matches are gathered first and removed afterwards so that Connections is not changed
            // during its own foreach.
            List<GraphConnection> connectionsToRem = new List<GraphConnection>();
            foreach (var connection in MainWindow.Graph.Connections)
            {
                if (node.IsInput && node == connection.InputNode || !node.IsInput && node == connection.OutputNode)
                {
                    connectionsToRem.Add(connection);
                }
            }
            foreach (var conn in connectionsToRem)
            {
                MainWindow.Graph.RemoveConnection(conn, true);
            }
        }

        /// <summary>
        /// Rebuilds the output node visuals from the function's current output types, for example
        /// to recolour them. Every returned key must already be in OutputNodes, or the lookup
        /// throws. Labels stay as they are, and the graph is told to use the new visual in place of
        /// the old one.
        /// </summary>
        public void Update()
        {
            var newOutputs = Func.GetOutputTypes();
            int index = 0;
            foreach (var key in newOutputs.Keys)
            {
                var oldNode = OutputNodes[key];
                var newNode = makeOutputNode(Box, index++, key, newOutputs[key]);
                innerBox.Children.Remove(oldNode.Node);
                innerBox.Children.Add(newNode.Node);
                MainWindow.Graph.ReplaceEllipseNode(oldNode, newNode);
                OutputNodes[key] = newNode;
            }
        }

        private Grid getNodeFromNodeType(NodeType type)
        {
            var colors = NodeTypeUtil.GetColors(type);
            // A single colour is split into two equal halves. One slice of a full turn would start
            // and end the arc at the same point, and such an arc draws nothing.
            if (colors.Length == 1) { colors = new Color[] { colors[0], colors[0] }; }
            // With three colours each slice spans 2π/3 radians, so slice 1 runs from about 2.09 to
            // 4.19 radians.
            double angleSlice = 2 * Math.PI / colors.Length;
            var grid = new Grid() { Width = nodeSize, Height = nodeSize };

            for (int i = 0; i < colors.Length; i++)
            {
                var color = colors[i];
                double thetaStart = angleSlice * i;
                double thetaEnd = angleSlice * (i + 1);
                var center = new Point(nodeSize / 2, nodeSize / 2);
                var arcStart = new Point(center.X + nodeSize / 2 * Math.Cos(thetaStart), center.Y + nodeSize / 2 * Math.Sin(thetaStart));
                var arcEnd = new Point(center.X + nodeSize / 2 * Math.Cos(thetaEnd), center.Y + nodeSize / 2 * Math.Sin(thetaEnd));
                // The unstroked line carries the figure from the centre to the arc's start. The
                // fill then closes the slice back to the centre as a pie wedge.
                var line = new LineSegment(arcStart, false);
                var arc = new ArcSegment() { Size = new Size(nodeSize / 2, nodeSize / 2), Point = arcEnd, SweepDirection = SweepDirection.Counterclockwise, IsLargeArc = (angleSlice > Math.PI) };
                var figure = new PathFigure(center, new PathSegment[] { line, arc }, false);
                var path = new System.Windows.Shapes.Path() { Stroke = null, Fill = new SolidColorBrush(color), Data = new PathGeometry(new PathFigure[] { figure }) };

                grid.Children.Add(path);
            }
            // The black ring is added last so it outlines all the slices.
            var ellipse = new Ellipse() { Fill = null, Stroke = Brushes.Black, StrokeThickness = 1, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            grid.Children.Add(ellipse);
            return grid;
        }

        public UIElement[] GetUserControls()
        {
            // Returns a copy of the controls from CreateControls in display order; later changes
            // to the panel do not change the array.
            return userPanel.Children.Cast<UIElement>().ToArray();
        }
    }

    public class EllipseNode
    {
        public Grid Node { get; set; }
        public FuncBox Parent { get; set; }
        public string Name { get; set; }

        public EllipseNode(FuncBox parent, Grid node, string name)
        {
            Parent = parent;
            Node = node;
            Name = name;
        }

        /// <summary>
        /// Maps the node's centre into canvas coordinates, which only works once the node is in the
        /// same visual tree as the canvas.
        /// </summary>
        public Point getCenterPoint()
        {
            return Node.TranslatePoint(new Point(Node.Width / 2, Node.Height / 2), MainWindow.Canvas);
        }
    }

    public class BezierConnection
    {
        public System.Windows.Shapes.Path Path { get { return bezier.Bezier; } }
        public System.Windows.Media.Color Color { get { return bezier.Color; } set { bezier.Color = value; } }
        private BezierPath bezier;

        public EllipseNode Output { get; set; }
        public EllipseNode Input { get; set; }

        public BezierConnection(EllipseNode output, EllipseNode input)
        {
            Output = output;
            Input = input;
            bezier = new BezierPath(new Point(), new Point(), Colors.Black);
            // Update runs in the constructor so the curve starts at the right points. Output maps
            // to the curve's Start and Input to its End, as in the preview.
            Update();
        }
        public void Update()
        {
            bezier.Start = Output.getCenterPoint();
            bezier.End = Input.getCenterPoint();
        }
    }
}
