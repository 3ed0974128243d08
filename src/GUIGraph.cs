using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PostPros
{
    public class GUIGraph
    {
        public List<GraphConnection> Connections
        {
            get;
            private set;
        }


        public List<GraphFunc> FuncBoxes
        {
            get;
            private set;
        }


        public GUIGraph()
        {
            Connections = new List<GraphConnection>();
            FuncBoxes = new List<GraphFunc>();
        }


        public void UpdateFuncBoxes()
        {
            foreach (GraphFunc funcBox in FuncBoxes)
            {
                funcBox.GUIFunc.Update();
            }
        }


        public void UpdateConnections()
        {
            foreach (GraphConnection conn in Connections)
            {
                conn.Update();
            }
        }


        /// <summary>
        /// The box's canvas element is added on top of what is already there, so it sits above all
        /// existing curves.
        /// </summary>
        public void AddFuncBox(ProcFunc func, Point topLeft, Size size)
        {
            ProcFuncInstance funcInstance = new ProcFuncInstance(func);
            FuncBox funcBox = new FuncBox(funcInstance, topLeft, size, func.Name, func.Input, func.Output);

            FuncBoxes.Add(new GraphFunc(funcInstance, funcBox));
            MainWindow.Canvas.Children.Add(funcBox.Box);
        }


        public void AddConnection(GraphNode output, GraphNode input)
        {
            // Switch input and output if input and output are not valid
            if (output.IsInput && input.IsOutput)
            {
                GraphNode temp = output;
                output = input;
                input = temp;
            }

            // Create GUI connection
            BezierConnection guiConn = new BezierConnection(output.GUINode, input.GUINode);

            // Create graph connection
            GraphConnection graphConn = new GraphConnection(new Tuple<GraphNode, GraphNode>(output, input), guiConn);

            // Make sure the new connection is valid
            var validity = canAddGraphConnection(output, input);

            // The GraphConnection and BezierConnection built above are simply dropped here; the
            // path has not been added to the canvas yet.
            if (!validity.Item1)
            {
                return;
            }

            // Remove connection if input is already in use
            if (validity.Item2 != null)
            {
                RemoveConnection(validity.Item2, updateFuncs: false);
            }

            // Add to Connections
            Connections.Add(graphConn);

            // If can't add because of a cycle, undo add
            if (hasCycle())
            {
                // guiConn.Path is not on the canvas yet, so removing it from Children does
                // nothing, and only the list entry is undone.
                RemoveConnection(graphConn, updateFuncs: false);

                // Determine if a previous connection was removed and in that case re-add it
                if (validity.Item2 != null)
                {
                    // The replaced link goes back into Connections, and its Path back on the
                    // canvas beneath the boxes.
                    Connections.Add(validity.Item2);
                    MainWindow.Canvas.Children.Insert(0, validity.Item2.GUIConn.Path);
                }

                return;
            }

            // Add to canvas
            MainWindow.Canvas.Children.Insert(0, guiConn.Path);

            // Type check and update colors
            var badConns = typecheckAndSetConnectionColors();

            // Determine if we should process the graph
            if (badConns.Length == 0)
            {
                Process();
            }

            UpdateFuncBoxes();
        }


        public void RemoveConnection(GraphConnection conn, bool updateFuncs = true)
        {
            // Remove from Connections
            Connections.Remove(conn);

            // Remove from canvas
            MainWindow.Canvas.Children.Remove(conn.GUIConn.Path);

            // Determine if funcs need to be updated
            if (updateFuncs)
            {
                // Type check and update colors
                typecheckAndSetConnectionColors();

                UpdateFuncBoxes();
            }
        }


        /// <summary>
        /// Every link into or out of the box is removed before the box itself. The link array is
        /// built up front because RemoveConnection changes the Connections list while the loop
        /// runs.
        /// </summary>
        public void RemoveFuncBox(GraphFunc funcBox)
        {
            // Remove all connections involving this funcbox
            var conns = getIncomingConnectionsTo(funcBox).Concat(getOutgoingConnectionsFrom(funcBox)).ToArray();

            foreach (GraphConnection conn in conns)
            {
                RemoveConnection(conn, updateFuncs: false);
            }

            // Remove from FuncBoxes
            FuncBoxes.Remove(funcBox);

            // Remove from canvas, and stop the box reacting to the window's mouse events
            MainWindow.Canvas.Children.Remove(funcBox.GUIFunc.Box);
            funcBox.GUIFunc.RemoveRootHandlers();

            // Type check and update colors
            typecheckAndSetConnectionColors();
            UpdateFuncBoxes();
        }


        /// <summary>
        /// Type checks the graph and sets all connections that have an incompatible type pair to red, and all
        /// other connections to black.
        /// </summary>
        /// <returns>An array of the incompatible connections</returns>
        private GraphConnection[] typecheckAndSetConnectionColors()
        {
            // Color all black
            foreach (var conn in Connections)
            {
                conn.GUIConn.Color = Colors.Black;
            }

            // Perform type check
            var bad = TypeCheck();

            // Set color of bad connections to red
            foreach (var conn in bad)
            {
                conn.GUIConn.Color = Colors.Red;
            }

            return bad;
        }


        public GraphFunc GraphFuncFromFuncBox(FuncBox funcBox)
        {
            return FuncBoxes.Where(func => func.GUIFunc == funcBox).FirstOrDefault();
        }


        /// <summary>
        /// The GUI ellipse is swapped in three places: on the GraphNode, in the FuncBox dictionary
        /// and on every curve that uses it. Leaving any one of them out would leave a reference to
        /// the removed ellipse.
        /// </summary>
        public void ReplaceEllipseNode(EllipseNode old, EllipseNode @new)
        {
            GraphFunc func = GraphFuncFromFuncBox(old.Parent);

            // Replace node
            if (old.Parent.OutputNodes.ContainsKey(old.Name))
            {
                // Is output node
                func.Output[old.Name].GUINode = @new;
                old.Parent.OutputNodes[old.Name] = @new;

                // Update any references
                foreach (var conn in Connections)
                {
                    if (conn.GUIConn.Output == old)
                    {
                        conn.GUIConn.Output = @new;
                    }
                }
            }
            else
            {
                // Is input node
                func.Input[old.Name].GUINode = @new;
                old.Parent.InputNodes[old.Name] = @new;

                // Update any references
                foreach (var conn in Connections)
                {
                    if (conn.GUIConn.Input == old)
                    {
                        conn.GUIConn.Input = @new;
                    }
                }
            }
        }


        /// <summary>
        /// Determines whether the given Node objects can be connected in a graph connection,
        /// where node1 and node2 are the node objects that are being considered
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns>Tuple containing validity result and returning graph connection if a connection
        /// with the chosen input node exists</returns>
        private Tuple<bool, GraphConnection> canAddGraphConnection(GraphNode node1, GraphNode node2)
        {
            // Can't connect same funcbox
            if (node1.Parent == node2.Parent)
            {
                return new Tuple<bool, GraphConnection>(false, null);
            }

            // Must be one input, one output
            if (node1.IsInput ^ node2.IsInput)
            {
                // Reset input types
                foreach (var func in FuncBoxes)
                {
                    foreach (var node in func.Func.Input.Values)
                    {
                        node.Type = node.Parent.Func.Input[node.Name];
                    }
                }

                GraphNode output = node1.IsInput ? node2 : node1;
                GraphNode input = node1.IsInput ? node1 : node2;

                if (!output.Node.Type.Matches(input.Node.Type))
                {
                    return new Tuple<bool, GraphConnection>(false, null);
                }

                GraphConnection returnConn = null;

                foreach (var conn in Connections)
                {
                    // A non-null result means that input already has a link, and the caller
                    // replaces that link.
                    if (conn.InputNode == input)
                    {
                        returnConn = conn;
                    }
                }

                return new Tuple<bool, GraphConnection>(true, returnConn);
            }

            return new Tuple<bool, GraphConnection>(false, null);
        }


        /// <summary>
        /// This is a breadth-first walk that starts from functions that no link feeds. A function
        /// is queued once every link into it has been visited. A link that is never visited lies
        /// on a cycle or after one, so any such link counts as a cycle.
        /// </summary>
        private bool hasCycle()
        {
            List<GraphConnection> visitedConnections = new List<GraphConnection>();
            List<GraphFunc> queue = new List<GraphFunc>();

            foreach (GraphFunc func in FuncBoxes)
            {
                // Functions with no connected inputs start the walk.
                if (getIncomingConnectionsTo(func).Length == 0)
                {
                    queue.Add(func);
                }
            }

            List<GraphFunc> visited = new List<GraphFunc>();
            List<GraphFunc> newQueue;

            // For each func box
            do
            {
                newQueue = new List<GraphFunc>();

                foreach (var funcBox in queue)
                {
                    // For each conn
                    foreach (GraphConnection conn in getOutgoingConnectionsFrom(funcBox))
                    {
                        // Mark conn as visited and add its input once all links into it are visited
                        visitedConnections.Add(conn);
                        var newFunc = conn.InputNode.Parent;

                        if (!newQueue.Contains(newFunc) && !visited.Contains(newFunc) && getIncomingConnectionsTo(newFunc).All(c => visitedConnections.Contains(c)))
                        {
                            newQueue.Add(newFunc);
                            visited.Add(newFunc);
                        }
                    }
                }

                queue = newQueue;
            } while (queue.Count > 0);

            // Determine there's a cycle
            return visitedConnections.Count != Connections.Count;
        }


        /// <summary>
        /// Types are reset to their declared values first. Each function then derives its output
        /// types from its current input types, and each valid link narrows the input-side type to
        /// the intersection. Links whose types do not match are returned.
        /// </summary>
        public GraphConnection[] TypeCheck()
        {
            // Reset types
            foreach (var func in FuncBoxes)
            {
                foreach (var node in func.Func.Input.Values)
                {
                    node.Type = node.Parent.Func.Input[node.Name];
                }

                foreach (var node in func.Func.Output.Values)
                {
                    node.Type = node.Parent.Func.Output[node.Name];
                }
            }

            List<GraphFunc> visited = new List<GraphFunc>();
            List<GraphConnection> bad = new List<GraphConnection>();

            // For each func box
            do
            {
                // The outer do/while runs until every function has been marked visited. A function
                // is handled only once every function that feeds it has been visited, so its
                // inputs are narrowed before it computes its outputs. AddConnection keeps loops
                // out of the graph, so every pass visits at least one more function.
                foreach (var funcBox in FuncBoxes)
                {
                    if (!visited.Contains(funcBox) && getIncomingConnectionsTo(funcBox).All(conn => visited.Contains(conn.OutputNode.Parent)))
                    {
                        // Reset output node types
                        var outputTypes = funcBox.Func.GetOutputTypes();

                        foreach (var node in funcBox.Func.Output.Values)
                        {
                            node.Type = outputTypes[node.Name];
                        }

                        // Get each conn
                        foreach (GraphConnection conn in getOutgoingConnectionsFrom(funcBox))
                        {
                            // Determine if types mismatch
                            if (!conn.OutputNode.Node.Type.Matches(conn.InputNode.Node.Type))
                            {
                                bad.Add(conn);
                            }
                            else
                            {
                                // Set input node's type to the intersection of the input and output nodes
                                conn.InputNode.Node.Type = conn.OutputNode.Node.Type.GetIntersection(conn.InputNode.Node.Type);
                            }
                        }

                        visited.Add(funcBox);
                    }
                }
            } while (visited.Count != FuncBoxes.Count);

            return bad.ToArray();
        }


        private GraphConnection[] getOutgoingConnectionsFrom(GraphFunc func)
        {
            return Connections.Where(conn => conn.OutputNode.Parent == func).ToArray();
        }


        private GraphConnection[] getIncomingConnectionsTo(GraphFunc func)
        {
            return Connections.Where(conn => conn.InputNode.Parent == func).ToArray();
        }


        /// <summary>
        /// Processing requires both a clean type check and no cycle. The type check runs first,
        /// even though a cycle could make its results meaningless.
        /// </summary>
        public void ProcessIfReady()
        {
            if (TypeCheck().Length == 0 && !hasCycle())
            {
                Process();
            }
        }


        /// <summary>
        /// All node data is cleared first, so values from the previous run never reach a function
        /// whose upstream did not produce data this time.
        /// </summary>
        public void Process()
        {
            // Clear all data
            foreach (var node in FuncBoxes.SelectMany(func => func.Input.Values))
            {
                node.Node.Data = null;
            }

            foreach (var node in FuncBoxes.SelectMany(func => func.Output.Values))
            {
                node.Node.Data = null;
            }

            // Find starting points
            List<GraphFunc> queue = new List<GraphFunc>();

            foreach (GraphFunc func in FuncBoxes)
            {
                if (func.Input.Count == 0)
                {
                    queue.Add(func);
                }
            }

            List<GraphFunc> newQueue;

            // For each func box
            do
            {
                newQueue = new List<GraphFunc>();

                foreach (var funcBox in queue)
                {
                    // Determine if we can process the func box
                    if (funcBox.Func.ReadyToBeProcessed())
                    {
                        // Process it
                        funcBox.Func.Process();

                        // Get each conn
                        foreach (GraphConnection conn in getOutgoingConnectionsFrom(funcBox))
                        {
                            // Pass data forward
                            if (conn.OutputNode.Node.HasData)
                            {
                                conn.InputNode.Node.Data = conn.OutputNode.Node.Data;
                                // The input takes on the exact output type along with the data,
                                // replacing the intersection set by TypeCheck.
                                conn.InputNode.Node.Type = conn.OutputNode.Node.Type;
                                // A function fed by several links can be queued more than once in
                                // the same round, and each queued entry may process it again.
                                newQueue.Add(conn.InputNode.Parent);
                            }
                        }
                    }
                }

                queue = newQueue;
            } while (queue.Count != 0);
        }


        public bool ConnectionShouldSnap(GraphNode start, GraphNode end)
        {
            return canAddGraphConnection(start, end).Item1;
        }


        /// <summary>
        /// Item1 holds the output-side node and Item2 the input-side node, as the OutputNode and
        /// InputNode properties show.
        /// </summary>
        public class GraphConnection
        {
            public Tuple<GraphNode, GraphNode> GraphConn;
            public BezierConnection GUIConn;


            public GraphConnection(Tuple<GraphNode, GraphNode> graphConn, BezierConnection guiConn)
            {
                GraphConn = graphConn;
                GUIConn = guiConn;
            }


            public GraphNode OutputNode
            {
                get
                {
                    return GraphConn.Item1;
                }
            }


            public GraphNode InputNode
            {
                get
                {
                    return GraphConn.Item2;
                }
            }


            public void Update()
            {
                GUIConn.Update();
            }


            /// <summary>
            /// Two connections are equal when they join equal endpoints, even if they are different
            /// objects. List.Remove and Contains on Connections rely on this.
            /// </summary>
            public static bool operator ==(GraphConnection c1, GraphConnection c2)
            {
                if ((object)c1 == null && (object)c2 == null)
                {
                    return true;
                }
                else if ((object)c1 == null ^ (object)c2 == null)
                {
                    return false;
                }

                return c1.InputNode == c2.InputNode && c1.OutputNode == c2.OutputNode;
            }


            public static bool operator !=(GraphConnection c1, GraphConnection c2)
            {
                return !(c1 == c2);
            }


            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                return (obj is GraphConnection) && (this == (GraphConnection)obj);
            }


            /// <summary>
            /// The hash comes from object identity, while Equals compares endpoints, so two equal
            /// connections can hash differently. These types should not be used as keys in
            /// hash-based collections.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }



            public override string ToString()
            {
                return OutputNode.ToString() + " -> " + InputNode.ToString();
            }
        }


        public class GraphFunc
        {
            public ProcFuncInstance Func;
            public FuncBox GUIFunc;

            public Dictionary<string, GraphNode> Input;
            public Dictionary<string, GraphNode> Output;


            public GraphFunc(ProcFuncInstance graphFunc, FuncBox guiFunc)
            {
                Func = graphFunc;
                GUIFunc = guiFunc;

                // Package all input and output nodes
                Input = new Dictionary<string, GraphNode>();

                foreach (var id_graphNode in graphFunc.Input)
                {
                    string id = id_graphNode.Key;
                    Node graphNode = id_graphNode.Value;
                    EllipseNode guiNode = guiFunc.InputNodes[id];

                    Input.Add(id, new GraphNode(this, graphNode, guiNode));
                }

                Output = new Dictionary<string, GraphNode>();

                foreach (var id_graphNode in graphFunc.Output)
                {
                    string id = id_graphNode.Key;
                    Node graphNode = id_graphNode.Value;
                    EllipseNode guiNode = guiFunc.OutputNodes[id];

                    Output.Add(id, new GraphNode(this, graphNode, guiNode));
                }
            }


            public override string ToString()
            {
                return Func.Func.Name;
            }
        }


        public class GraphNode
        {
            public GraphFunc Parent;
            public Node Node;
            public EllipseNode GUINode;


            public bool IsInput
            {
                get;
                private set;
            }


            public bool IsOutput
            {
                get
                {
                    return !IsInput;
                }
            }


            public GraphNode(GraphFunc parent, Node graphNode, EllipseNode guiNode)
            {
                Parent = parent;
                Node = graphNode;
                GUINode = guiNode;

                IsInput = graphNode.IsInput();
            }


            /// <summary>
            /// Nodes are equal when both the Node and the ellipse are equal. After
            /// ReplaceEllipseNode swaps an ellipse, the old and new GraphNode are no longer equal.
            /// </summary>
            public static bool operator ==(GraphNode n1, GraphNode n2)
            {
                if ((object)n1 == null && (object)n2 == null)
                {
                    return true;
                }
                else if ((object)n1 == null ^ (object)n2 == null)
                {
                    return false;
                }

                return n1.Node == n2.Node && n1.GUINode == n2.GUINode;
            }


            public static bool operator !=(GraphNode n1, GraphNode n2)
            {
                return !(n1 == n2);
            }


            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                return (obj is GraphNode) && (this == (GraphNode)obj);
            }


            public override int GetHashCode()
            {
                return base.GetHashCode();
            }


            public override string ToString()
            {
                return Parent.ToString() + "." + Node.Name;
            }
        }
    }
}
