/*
 * Runs the editor window. A palette tool arms a ProcFunc, a left-drag on the canvas sizes a
 * rectangle for the new function box, a right-drag pans, and the wheel zooms around the cursor.
 * Interaction state lives in static properties, and the constructor sets Root to the window so the
 * static Canvas and handlers can reach its controls. A mouse-down on the background starts a mode,
 * and the window-level move and up events continue and finish it. Each pan or zoom asks Graph to
 * update its connections. A tiled grid brush shares the canvas transform, so it moves and scales
 * with the content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PostPros
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These are bounds on the zoom factor. Zoom is tracked as a base-2 logarithm, so in
        /// LogScale they become about -2.32 and 1.
        /// </summary>
        public const double MinScale = 0.2, MaxScale = 2;

        /// <summary>
        /// This reads through Root, so it works only after the constructor has set Root and
        /// InitializeComponent has created canvas.
        /// </summary>
        public static Canvas Canvas { get { return Root.canvas; } }

        public DrawingBrush CanvasBackgroundBrush { get; set; }

        public static MainWindow Root { get; private set; }

        public static bool CreatingConnection { get; set; }
        public static GUIGraph.GraphNode ConnectionStart { get; set; }
        public static bool ConnectionStartIsInput { get; set; }
        public static BezierPath Connection { get; set; }

        public static bool CreatingFuncBox { get; set; }
        public static ProcFunc NewFunc { get; set; }
        public static Point NewFuncBoxStartPoint { get; set; }

        public static bool Panning { get; set; }
        /// <summary>
        /// This is the canvas-space point grabbed when panning began. It is not updated during the
        /// drag, because translating the canvas brings that same canvas point back under the
        /// cursor.
        /// </summary>
        public static Point PanOffset { get; set; }

        public static ScaleTransform ScaleTransform { get; set; }
        public static TranslateTransform TranslateTransform { get; set; }
        public static TransformGroup CanvasTransform { get; set; }

        public static double MinLogScale { get { return Math.Log(MinScale, 2); } }
        public static double MaxLogScale { get { return Math.Log(MaxScale, 2); } }

        /// <summary>
        /// This is the zoom exponent: Scale is 2 to this power, so 0 means 1:1. Each step of 0.25
        /// multiplies the zoom by about 1.19.
        /// </summary>
        public static double LogScale { get; set; }
        public static double Scale { get { return Math.Pow(2, LogScale); } }

        /// <summary>
        /// Each tool's action only stores its ProcFunc in NewFunc; the next left-drag on the canvas
        /// then places a box for it.
        /// </summary>
        private ToolCategory[] cats = new ToolCategory[]{
            new ToolCategory("Input/Output", new Tool[]{
                new Tool("Color Input", "Outputs an image.", ()=>{NewFunc = ProcFunc.ColorInputFunc;}),
                new Tool("Image File Input", "Reads an image from file.", () =>{NewFunc = ProcFunc.ImageInputFunc;}),
                new Tool("Number Input", "Input a positive real-valued number.", () =>{NewFunc = ProcFunc.NumberInputFunc;}),
                new Tool("Image File Output", "Saves its input image to file.", ()=>{NewFunc = ProcFunc.ImageFileOutputFunc;}),
                new Tool("Viewer", "Displays its input image or color.", ()=>{NewFunc = ProcFunc.ViewerFunc;}),
                new Tool("Split Viewer", "Displays both input images or colors side by side.", ()=>{NewFunc = ProcFunc.SplitViewerFunc;}),
            }),
            new ToolCategory("Image Manipulation", new Tool[]{
                new Tool("Multiply", "Multiplies a color by a color, an image by a color, or an image by an image.", ()=>{NewFunc = ProcFunc.MultiplyFunc;}),
                new Tool("Separate RGBA", "Separates an image into its constituent R, G, B, and A channels.", ()=>{NewFunc = ProcFunc.SeparateRGBAFunc;}),
                new Tool("Combine RGBA", "Combines an image from its constituent R, G, B, and A channels.", ()=>{NewFunc = ProcFunc.CombineRGBAFunc;}),
                new Tool("Fill Image", "Creates a new image that contains only the specified color.", ()=>{NewFunc = ProcFunc.FillImageFunc;}),
                new Tool("Combine Color", "Combines the four channels of a color.", () =>{NewFunc = ProcFunc.CombineColorFunc;}),
            }),
        };
        /// <summary>
        /// These are the category header labels, in the same order as cats; each label's Tag holds
        /// its index.
        /// </summary>
        Label[] catLabels;
        int selectedCategoryIndex;

        /// <summary>
        /// Side length of one background grid tile, in canvas units.
        /// </summary>
        const double majorGridlineInterval = 40;

        Brush noMouseBrush = new SolidColorBrush(Colors.Transparent);
        Brush mouseOverBrush = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255));
        Brush selectedBrush = new SolidColorBrush(Color.FromArgb(40, 200, 200, 255));

        public MainWindow()
        {
            // Root is set before InitializeComponent so the static members that go through Root
            // can reach this instance.
            Root = this;
            InitializeComponent();
            Graph = new GUIGraph();
            CanvasBackgroundRect.MouseDown += (s, e) => { onCanvasMouseDown(e); };
            Root.MouseMove += (s, e) => { onWindowMouseMove(e); };
            Root.MouseUp += (s, e) => { onWindowMouseUp(e); };
            CanvasBackgroundRect.MouseWheel += (s, e) => { onCanvasScroll(e); };
            LogScale = 0;
            ScaleTransform = new ScaleTransform();
            TranslateTransform = new TranslateTransform();
            // Children apply in order: translate first, then scale. TranslateTransform offsets are
            // therefore in unscaled canvas units.
            CanvasTransform = new TransformGroup { Children = new TransformCollection { TranslateTransform, ScaleTransform } };
            makeCanvasBackgroundBrush();
            CanvasBackgroundRect.Fill = CanvasBackgroundBrush;
            Canvas.RenderTransform = CanvasTransform;
        }

        private void makeCanvasBackgroundBrush()
        {
            GeometryDrawing back = new GeometryDrawing { Brush = Brushes.Gray, Geometry = new RectangleGeometry(new Rect(0, 0, majorGridlineInterval, majorGridlineInterval)) };
            GeometryDrawing major = new GeometryDrawing { Geometry = new GeometryGroup() { Children = new GeometryCollection {
                new LineGeometry(new Point(0,majorGridlineInterval/2), new Point(majorGridlineInterval, majorGridlineInterval/2)),
                new LineGeometry(new Point(majorGridlineInterval/2,0), new Point(majorGridlineInterval/2, majorGridlineInterval)),
            }}, Pen = new Pen(Brushes.Black, 0.5) };
            GeometryDrawing minor = new GeometryDrawing
            {
                Geometry = new GeometryGroup()
                {
                    Children = new GeometryCollection {
                        new LineGeometry(new Point(0,0), new Point(majorGridlineInterval, 0)),
                        new LineGeometry(new Point(0,0), new Point(0, majorGridlineInterval)),
                    }
                },
                Pen = new Pen(Brushes.Black, 0.25)
            };
            DrawingGroup drawing = new DrawingGroup { Children = new DrawingCollection { back, major, minor } };
            // The absolute Viewport repeats the drawing every 40 units. Sharing CanvasTransform
            // makes the grid pan and zoom together with the canvas content.
            CanvasBackgroundBrush = new DrawingBrush(drawing)
            {
                Stretch = Stretch.None, TileMode = TileMode.Tile, Viewport = new Rect(0, 0, majorGridlineInterval, majorGridlineInterval), ViewportUnits = BrushMappingMode.Absolute,
                Transform = CanvasTransform,
            };
        }

        private void onCanvasMouseDown(MouseButtonEventArgs e)
        {
            // The left button starts a box only once a tool has set NewFunc. The start point is in
            // canvas coordinates, and the rectangle begins at zero size.
            if (e.ChangedButton == MouseButton.Left && NewFunc != null)
            {
                CreatingFuncBox = true;
                templateRectangle.Visibility = Visibility.Visible;
                Point pos = e.GetPosition(Canvas);
                Canvas.SetLeft(templateRectangle, pos.X);
                Canvas.SetTop(templateRectangle, pos.Y);
                templateRectangle.Width = templateRectangle.Height = 0;
                NewFuncBoxStartPoint = pos;
                // Captured so the release still reaches the window when it happens outside it.
                CanvasBackgroundRect.CaptureMouse();
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // A right-click during a box drag cancels it without adding anything; otherwise it
                // starts panning.
                if (CreatingFuncBox)
                {
                    CreatingFuncBox = false;
                    templateRectangle.Visibility = Visibility.Hidden;
                }
                else
                {
                    Panning = true;
                    PanOffset = e.GetPosition(Canvas);
                    Cursor = Cursors.SizeAll;
                    CanvasBackgroundRect.CaptureMouse();
                }
            }
        }

        private void onWindowMouseMove(MouseEventArgs e)
        {
            // The rectangle is normalised so a drag in any direction works: start (100,100) with
            // the mouse at (60,130) gives left 60, top 100, width 40, height 30.
            if (CreatingFuncBox)
            {
                Point pos = e.GetPosition(Canvas);
                templateRectangle.Width = Math.Abs(pos.X - NewFuncBoxStartPoint.X);
                Canvas.SetLeft(templateRectangle, Math.Min(pos.X, NewFuncBoxStartPoint.X));
                templateRectangle.Height = Math.Abs(pos.Y - NewFuncBoxStartPoint.Y);
                Canvas.SetTop(templateRectangle, Math.Min(pos.Y, NewFuncBoxStartPoint.Y));
            }
            if (Panning)
            {
                Point newMouse = e.GetPosition(Canvas);
                // The delta is in canvas coordinates, and the translate applies before scaling.
                // Adding it therefore moves the grabbed point back under the cursor at any zoom.
                Point delta = new Point(newMouse.X - PanOffset.X, newMouse.Y - PanOffset.Y);
                TranslateTransform.X += delta.X;
                TranslateTransform.Y += delta.Y;
                Graph.UpdateConnections();
            }
        }

        private void onWindowMouseUp(MouseButtonEventArgs e)
        {
            // Releasing any mouse button ends whichever mode is active.
            CanvasBackgroundRect.ReleaseMouseCapture();
            if (CreatingFuncBox)
            {
                CreatingFuncBox = false;
                templateRectangle.Visibility = Visibility.Hidden;
                // The box takes the rectangle's final normalised position and size. NewFunc stays
                // set, so another drag adds a further box of the same kind.
                Graph.AddFuncBox(NewFunc, new Point(Canvas.GetLeft(templateRectangle), Canvas.GetTop(templateRectangle)), new Size(templateRectangle.Width, templateRectangle.Height));
            }
            if (Panning)
            {
                Panning = false;
                Cursor = Cursors.Arrow;
            }
        }

        public static void onCanvasScroll(MouseWheelEventArgs e)
        {
            // A standard wheel notch reports 120, so one notch changes LogScale by 0.25. Four
            // notches from 0 reach 1 (scale 2); anything beyond that is clamped to MaxScale, and
            // the low end is clamped to MinScale.
            LogScale = LogScale + e.Delta / 120f / 4;
            if (LogScale < MinLogScale)
                LogScale = MinLogScale;
            if (LogScale > MaxLogScale)
                LogScale = MaxLogScale;
            Point lastScaled = e.GetPosition(Canvas);
            ScaleTransform.ScaleX = ScaleTransform.ScaleY = Scale;
            Point nowScaled = e.GetPosition(Canvas);
            // The cursor's canvas position is sampled before and after rescaling, and the
            // translate is shifted by the difference. This returns the canvas point that was under
            // the cursor to the same screen spot.
            TranslateTransform.X += nowScaled.X - lastScaled.X;
            TranslateTransform.Y += nowScaled.Y - lastScaled.Y;
            Graph.UpdateConnections();
        }

        public static GUIGraph Graph { get; set; }

        /// <summary>
        /// The sender is expected to be a Control, since these handlers are attached to labels.
        /// </summary>
        private void toolLabelMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Control).Background = mouseOverBrush;
        }

        private void toolLabelMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Control).Background = noMouseBrush;
        }

        /// <summary>
        /// The hover brush is applied first and then replaced by selectedBrush when this label is
        /// the selected category, so the selection highlight wins over hover.
        /// </summary>
        private void toolCategoryLabelMouseEnter(object sender, MouseEventArgs e)
        {
            toolLabelMouseEnter(sender, e);
            if ((int)(sender as Control).Tag == selectedCategoryIndex)
                (sender as Control).Background = selectedBrush;
        }

        /// <summary>
        /// On leave, the selected category keeps its highlight while every other label returns to
        /// transparent.
        /// </summary>
        private void toolCategoryLabelMouseLeave(object sender, MouseEventArgs e)
        {
            toolLabelMouseLeave(sender, e);
            if ((int)(sender as Control).Tag == selectedCategoryIndex)
                (sender as Control).Background = selectedBrush;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight is set only after layout, which is why the menu offset is applied in
            // Loaded.
            toolCategoryScrollViewer.Margin = new Thickness(0, menu1.ActualHeight, 0, 2);

            toolCategoryPanel.Children.Clear();
            List<Label> catLabels = new List<Label>();
            foreach (ToolCategory cat in cats)
            {
                Label lab = new Label
                    {
                    Content = cat.Name, Height = toolCategoryPanel.ActualHeight, Width = double.NaN, Margin = new Thickness(0),
                    VerticalContentAlignment = VerticalAlignment.Top, BorderThickness = new Thickness(0, 0, 1, 0), BorderBrush = new SolidColorBrush(Colors.Black),
                    HorizontalContentAlignment = HorizontalAlignment.Center
                };
                // The Tag stores this label's index; the hover handlers and the click handler read
                // it back.
                lab.Tag = catLabels.Count;
                lab.MouseEnter += toolCategoryLabelMouseEnter;
                lab.MouseLeave += toolCategoryLabelMouseLeave;
                // A click shows the category and records the new index, then re-runs the hover
                // handlers with null event args, which those handlers ignore.
                lab.MouseDown += (s, ev) => {
                    showCategory(cat);

                    int last = selectedCategoryIndex;
                    selectedCategoryIndex = (int)(s as Control).Tag;

                    toolCategoryLabelMouseEnter(s, null);
                    // The previous label is no longer the selected one, so it falls back to
                    // noMouseBrush. If the same label was clicked again, the leave handler
                    // restores selectedBrush.
                    toolCategoryLabelMouseLeave(catLabels[last], null); 
                };
                catLabels.Add(lab);
                toolCategoryPanel.Children.Add(lab);
            }
            // The field gets a copy, while the click handlers keep indexing the local list.
            this.catLabels = catLabels.ToArray();
            // The first category is shown and highlighted at start.
            showCategory(cats[selectedCategoryIndex = 0]);
            this.catLabels[selectedCategoryIndex].Background = selectedBrush;
        }

        private void showCategory(ToolCategory cat)
        {
            toolPanel.Children.Clear();
            foreach (Tool tool in cat.Tools)
            {
                // Long text is trimmed with an ellipsis; the tooltip carries the full name and
                // description.
                TextBlock tb = new TextBlock { Text = tool.Name + ": " + tool.Description, TextTrimming = TextTrimming.CharacterEllipsis };
                Label lab = new Label
                {
                    BorderBrush = new SolidColorBrush(Colors.Black), BorderThickness = new Thickness(0, 0, 0, 1), Content = tb, VerticalContentAlignment = VerticalAlignment.Center,
                    ToolTip = tool.Name + ": " + tool.Description
                };
                lab.MouseEnter += toolLabelMouseEnter;
                lab.MouseLeave += toolLabelMouseLeave;
                // Clicking a tool runs its action, which arms NewFunc for the next canvas drag.
                lab.MouseDown += (s, ev) => { tool.Action.Invoke(); };
                toolPanel.Children.Add(lab);
            }
        }
    }
}
