/*
 * Defines the functions of a node graph that works on colors, numbers and images. Each ProcFunc
 * pairs named, typed input slots with four things: a function that derives its output slots, an
 * action that reads input nodes and options and fills the Data of output nodes, a factory for the
 * WPF controls that edit its options, and those options' defaults. A static constructor builds
 * eleven built-in functions and keeps them in static properties. The controls write into a
 * ProcFuncInstance's Options and then call MainWindow.Graph.ProcessIfReady, while the viewer
 * functions reach back through MainWindow.Graph to find their own Image control. Values pass
 * between nodes as PColor, PBitmap or boxed float.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;

namespace PostPros
{
    /// <summary>
    /// Describes one kind of graph function. The option values that its controls edit live in the
    /// ProcFuncInstance passed to CreateControls, not in this object, which holds only the declared
    /// slots and delegates.
    /// </summary>
    public class ProcFunc
    {
        /// <summary>
        /// Also what ToString returns.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Input slot types keyed by slot name; a value may be a flag combination such as Color |
        /// Image. Never null after construction, because the constructor substitutes an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, NodeType> Input { get; private set; }
        /// <summary>
        /// Recomputed on every read by passing Input to GetOutput, so each read builds a new
        /// dictionary, and a function whose output type depends on its input types (Multiply) can
        /// report it.
        /// </summary>
        public Dictionary<string, NodeType> Output { get { return GetOutput(Input); } }
        /// <summary>
        /// Maps the input slot types to the output slot types; of the built-ins, only Multiply
        /// looks at its argument.
        /// </summary>
        public Func<Dictionary<string, NodeType>, Dictionary<string, NodeType>> GetOutput { get; set; }

        /// <summary>
        /// The processing step: the first argument is the input nodes by slot name, the second is
        /// the output nodes whose Data it assigns, and the third is the option values. Built-ins
        /// report bad input by throwing.
        /// </summary>
        public Action<
            Dictionary<string, Node>,
            Dictionary<string, Node>,
            Dictionary<string, object>>
            Process { get; set; }

        /// <summary>
        /// Builds the editing controls for one instance and returns them with a Size; every
        /// built-in factory uses width 0 and varies only the height.
        /// </summary>
        public Func<ProcFuncInstance,
            Tuple<IEnumerable<UIElement>, Size>>
            CreateControls { get; set; }

        /// <summary>
        /// Keys and starting values of the options that Process reads, such as "color", "filename"
        /// or "value"; empty when none are given.
        /// </summary>
        public Dictionary<string, object> DefaultOptions { get; set; }

        public ProcFunc(string name,
            Dictionary<string, NodeType> input,
            Func<
                Dictionary<string, NodeType>,
                Dictionary<string, NodeType>>
                getOutputFunc,
            Action<
                Dictionary<string, Node>,
                Dictionary<string, Node>,
                Dictionary<string, object>>
                func,
            Func<ProcFuncInstance,
                Tuple<IEnumerable<UIElement>, Size>>
                createControlsFunc,
            Dictionary<string, object> defaultOptions)
        {
            Name = name;
            // Functions with no inputs (the three input functions) pass null here and get an empty
            // slot set.
            Input = input == null ? new Dictionary<string, NodeType>() : input;
            // Functions without outputs, such as the viewers and the file output, pass null and
            // get an empty output set.
            GetOutput = getOutputFunc == null ? 
                (inp) => { return new Dictionary<string, NodeType>(); } : 
                getOutputFunc;
            // Stored as given, with no default substituted.
            Process = func;
            // The default for functions with no options UI: no elements and a zero Size.
            CreateControls = createControlsFunc == null ?
                (funcInstance) => { return new Tuple<IEnumerable<UIElement>, Size>(new UIElement[0], new Size(0, 0)); } : 
                createControlsFunc;
            // Null becomes an empty dictionary, so Options lookups never meet a null defaults
            // table.
            DefaultOptions = defaultOptions == null ? new Dictionary<string, object>() : defaultOptions;
        }

        #region Function Creator functions
        public static ProcFunc ColorInputFunc { get; private set; }
        public static ProcFunc ImageInputFunc { get; private set; }
        public static ProcFunc NumberInputFunc { get; private set; }
        public static ProcFunc ImageFileOutputFunc { get; private set; }
        public static ProcFunc ViewerFunc { get; private set; }
        public static ProcFunc SplitViewerFunc { get; private set; }
        public static ProcFunc MultiplyFunc { get; private set; }
        public static ProcFunc SeparateRGBAFunc { get; private set; }
        public static ProcFunc CombineRGBAFunc { get; private set; }
        public static ProcFunc FillImageFunc { get; private set; }
        public static ProcFunc CombineColorFunc { get; private set; }

        #endregion
        
        /// <summary>
        /// Runs once before any static member is first used, so every built-in function exists as
        /// soon as one of them is read.
        /// </summary>
        static ProcFunc()
        {
            #region Color Input ProcFunc Creator
            // Color Input: no inputs and one Color output, copied straight from the "color"
            // option.
            ColorInputFunc = new ProcFunc
            (
                name: "Color Input",
                input: null,
                getOutputFunc: (input) =>
                {
                    return new Dictionary<string, NodeType> { { "Color", NodeType.Color } };
                },
                func: (input, output, options) =>
                {
                    // The option holds a PColor, set either by the default below or by the picker
                    // handler.
                    output["Color"].Data = options["color"];
                },
                createControlsFunc: (funcInstance) =>
                {
                    // A small swatch showing the chosen color; clicking it opens the picker.
                    Label colorLabel = new Label
                    {
                        Margin = new Thickness(8, 5, 8, 0),
                        BorderBrush = System.Windows.Media.Brushes.Black,
                        BorderThickness = new Thickness(1),
                        Background = System.Windows.Media.Brushes.White,
                        Height = 15,
                    };

                    // Created once per set of controls but placed on MainWindow.Canvas only while
                    // open, so its handlers stay attached across openings.
                    ColorCanvas colorPicker = new ColorCanvas
                    {
                        SelectedColor = Colors.White,
                    };

                    // UI Events
                    colorPicker.SelectedColorChanged += (s, e) =>
                        {
                            // Explicit conversion from the WPF color; the same PColor becomes the
                            // option value and is converted back for the swatch brush.
                            var color = (PColor)colorPicker.SelectedColor;
                            funcInstance.Options["color"] = color;
                            colorLabel.Background = new System.Windows.Media.SolidColorBrush(color);
                        };
                    colorLabel.MouseDown += (s, e) =>
                        {
                            // Measured relative to MainWindow.Canvas, the same element the picker
                            // is added to.
                            var mousePos = e.GetPosition(MainWindow.Canvas);
                            // The picker's top-left corner goes 4 px above and left of the
                            // pointer, so the pointer starts inside it and moving out fires
                            // MouseLeave. A click at (100, 50) places it at (96, 46).
                            Canvas.SetLeft(colorPicker, mousePos.X - 4);
                            Canvas.SetTop(colorPicker, mousePos.Y - 4);
                            MainWindow.Canvas.Children.Add(colorPicker);
                        };
                    colorPicker.MouseLeave += (s, e) =>
                        {
                            // Only closing the picker reprocesses the graph, so dragging through
                            // colors repaints the swatch without rerunning the graph on each
                            // change.
                            MainWindow.Canvas.Children.Remove(colorPicker);
                            MainWindow.Graph.ProcessIfReady();
                        };

                    // Only the swatch joins the node's controls; the picker goes onto the canvas
                    // on demand.
                    return new Tuple<IEnumerable<UIElement>, Size>(new[] { colorLabel }, new Size(0, 30));
                },
                defaultOptions: new Dictionary<string,object>
                {
                    {"color",(PColor)System.Windows.Media.Colors.White},
                }
            );
            #endregion

            #region Image File Input ProcFunc Creator
            // Image File Input: no inputs. It outputs the loaded image plus its width and height
            // as numbers.
            ImageInputFunc = new ProcFunc
            (
                name: "Image File Input",
                input: null,
                getOutputFunc: (input) =>
                {
                    return new Dictionary<string, NodeType> 
                    { 
                        { "Image", NodeType.Image },
                        { "Width", NodeType.Number },
                        { "Height", NodeType.Number },
                    };
                },
                func: (input, output, options) =>
                {
                    // The file is loaded each time the node is processed, so a changed file on
                    // disk shows after Reload. A missing or unreadable file throws here. The pixels
                    // are copied and the loaded image disposed, so the file is not left locked.
                    PBitmap bitmap;
                    using (System.Drawing.Image file = System.Drawing.Image.FromFile((string)options["filename"]))
                        bitmap = (System.Drawing.Bitmap)file;
                    output["Image"].Data = bitmap;
                    // Stored as float rather than int because number slots carry boxed floats and
                    // consumers such as Fill Image unbox them with (float).
                    output["Width"].Data = (float)bitmap.Width;
                    output["Height"].Data = (float)bitmap.Height;
                },
                createControlsFunc: (funcInstance) =>
                {
                    // The initial text matches the "filename" default.
                    TextBox fileName = new TextBox
                    {
                        Margin = new Thickness(8, 5, 8, 0),
                        Text = "input.png",
                    };

                    Button enter = new Button
                    {
                        Margin = new Thickness(8, 8, 8, 0),
                        Content = "Reload",
                    };

                    // UI events
                    fileName.TextChanged += (s, e) =>
                        {
                            // Each keystroke updates the option but nothing is reprocessed, so
                            // half-typed names aren't loaded until Reload is clicked.
                            funcInstance.Options["filename"] = fileName.Text;
                        };
                    enter.Click += (s, e) =>
                        {
                            // Reprocesses using whatever filename is in the option at that moment.
                            MainWindow.Graph.ProcessIfReady();
                        };

                    return new Tuple<IEnumerable<UIElement>, Size>(new UIElement[] { fileName, enter }, new Size(0, 67));
                },
                defaultOptions: new Dictionary<string,object>
                {
                    {"filename","input.png" },
                }
            );
            #endregion

            #region Number Input ProcFunc Creator
            // Number Input: no inputs and one Number output taken from the "value" option.
            NumberInputFunc = new ProcFunc
            (
                name: "Number Input",
                input: null,
                getOutputFunc: (input) =>
                {
                    return new Dictionary<string, NodeType> 
                    { 
                        { "Number", NodeType.Number },
                    };
                },
                func: (input, output, options) =>
                {
                    // The option is always a boxed float, from the (float)0 default or from the
                    // parse below.
                    output["Number"].Data = options["value"];
                },
                createControlsFunc: (funcInstance) =>
                {
                    TextBox valueBox = new TextBox
                    {
                        Margin = new Thickness(8, 5, 8, 0),
                        Text = "0",
                    };

                    // UI events
                    valueBox.TextChanged += (s, e) =>
                        {
                            float value;
                            // Only text that parses as a float of zero or more is stored; text
                            // such as "-2" or "abc" leaves the last accepted value in place.
                            if (float.TryParse(valueBox.Text, out value) && value >= 0)
                                funcInstance.Options["value"] = value;
                        };
                    // Pressing Return or leaving the box triggers processing; typing alone does
                    // not.
                    valueBox.KeyDown += (s, e) =>
                        {
                            if (e.Key == System.Windows.Input.Key.Return)
                                MainWindow.Graph.ProcessIfReady();
                        };
                    valueBox.LostFocus += (s, e) =>
                        {
                            MainWindow.Graph.ProcessIfReady();
                        };

                    return new Tuple<IEnumerable<UIElement>, Size>(new[] { valueBox }, new Size(0, 37));
                },
                defaultOptions: new Dictionary<string,object>
                {
                    { "value", (float)0 },
                }
            );
            #endregion

            #region Image File Output ProcFunc Creator
            // Image File Output: one Image input and no outputs; Process writes the input image to
            // the path in the "filename" option.
            ImageFileOutputFunc = new ProcFunc
            (
                name: "Image File Output",
                input: new Dictionary<string, NodeType>
                    {
                        { "Image", NodeType.Image },
                    },
                getOutputFunc: null,
                func: (input, output, options) =>
                {
                    // The PBitmap is converted to a System.Drawing.Bitmap for saving, and the
                    // using block disposes that bitmap once Save returns.
                    using (System.Drawing.Bitmap bitmap = (PBitmap)input["Image"].Data)
                        bitmap.Save((string)options["filename"]);
                },
                createControlsFunc: (funcInstance) =>
                {
                    TextBox fileName = new TextBox
                    {
                        Margin = new Thickness(8, 5, 8, 0),
                        Text = "output.png",
                    };

                    // Starts disabled and becomes enabled only after the name is edited.
                    Button enter = new Button
                    {
                        Margin = new Thickness(8, 8, 8, 0),
                        Content = "Save",
                        IsEnabled = false,
                    };

                    // UI events
                    fileName.TextChanged += (s, e) =>
                        {
                            enter.IsEnabled = true;
                        };
                    enter.Click += (s, e) =>
                        {
                            // The typed name becomes the option only here, so Process writes to
                            // the name last committed with this button, not necessarily the text
                            // on screen.
                            funcInstance.Options["filename"] = fileName.Text;
                            enter.IsEnabled = false;
                            MainWindow.Graph.ProcessIfReady();
                        };

                    return new Tuple<IEnumerable<UIElement>, Size>(new UIElement[] { fileName, enter }, new Size(0, 67));
                },
                defaultOptions: new Dictionary<string,object>
                {
                    {"filename","output.png" },
                }
            );
            #endregion

            #region Viewer ProcFunc Creator
            // Viewer: one input that may be a color or an image, and no outputs; Process draws the
            // value into this node's Image control.
            ViewerFunc = new ProcFunc
            (
                name: "Viewer",
                input: new Dictionary<string, NodeType>
                    {
                        { "Input", NodeType.Color | NodeType.Image },
                    },
                getOutputFunc: null,
                func: (input, output, options) =>
                {
                    // Finds this node's GUI box by comparing input dictionaries with ==, which for
                    // dictionaries is reference equality. First throws if no box holds this exact
                    // dictionary.
                    GUIGraph.GraphFunc funcBox = MainWindow.Graph
                        .FuncBoxes
                            .Where(f => f.Func.Input == input)
                            .First();
                    FuncBox guiFunc = funcBox.GUIFunc;
                    // The Image built by createControlsFunc below, the only Image among those
                    // controls.
                    Image imageBox =
                        (Image)guiFunc.GetUserControls()
                            .Where(imgDisplay => imgDisplay is Image)
                            .First();

                    System.Drawing.Bitmap bitmap;
                    if (input["Input"].Data is PColor)
                    {
                        // A color is shown as a single pixel, which the nearest-neighbour scaling
                        // set below enlarges into a flat block.
                        bitmap = new System.Drawing.Bitmap(1, 1);
                        bitmap.SetPixel(0, 0, (PColor)input["Input"].Data);
                    }
                    else
                        bitmap = (PBitmap)input["Input"].Data;

                    MemoryStream memStream = new MemoryStream();
                    // The bitmap goes through a PNG stream because WPF's BitmapImage can't take a
                    // System.Drawing bitmap directly, and PNG keeps the alpha channel.
                    bitmap.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
                    bitmap.Dispose();
                    BitmapImage displayBitmap = new BitmapImage();
                    displayBitmap.BeginInit();
                    // Save leaves the stream positioned at its end; rewinding lets BitmapImage
                    // read the PNG from the first byte.
                    memStream.Seek(0, SeekOrigin.Begin);
                    displayBitmap.StreamSource = memStream;
                    displayBitmap.EndInit();

                    // Replacing Source is what updates the display; nothing else on the node
                    // changes.
                    imageBox.Source = displayBitmap;
                },
                createControlsFunc: (funcInstance) =>
                {
                    Image image = new Image
                    {
                        Margin = new Thickness(8, 5, 8, 0),
                        Stretch = System.Windows.Media.Stretch.Uniform,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    };
                    // Nearest-neighbour keeps small images sharp when Uniform stretch scales them
                    // up, such as a 1×1 color preview or the 2×2 split preview.
                    RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);

                    return new Tuple<IEnumerable<UIElement>, Size>(new[] { image }, new Size(0, 20));
                },
                defaultOptions: null
            );
            #endregion

            #region Split Viewer ProcFunc Creator
            // Builds a multi-channel image whose left columns come from left and whose remaining
            // columns come from right. Both inputs are read through MultiChannel, so callers
            // convert or build them first. With width 5, Width/2 is 2, so columns 0 and 1 come
            // from left and columns 2 to 4 from right; an odd width gives the extra column to the
            // right side.
            Func<PBitmap, PBitmap, PBitmap> makeSplitImage = (left, right) =>
                {
                    // The throw fails the Split Viewer's Process when the sizes differ.
                    if (left.Width != right.Width ||
                        left.Height != right.Height)
                        throw new Exception("Input images aren't the same size.");

                    PBitmap result = new PBitmap(left.Width, left.Height, PBmpType.MultiChannel);
                    for (int i = 0; i < left.Width; i++)
                        for (int j = 0; j < left.Height; j++)
                            result.MultiChannel[i, j] = i < left.Width / 2 ?
                                left.MultiChannel[i, j] : right.MultiChannel[i, j];

                    return result;
                };

            // Split Viewer: two color-or-image inputs shown side by side, half and half, in one
            // Image control.
            SplitViewerFunc = new ProcFunc
            (
                name: "Split Viewer",
                input: new Dictionary<string, NodeType>
                    {
                        { "Left", NodeType.Color | NodeType.Image },
                        { "Right", NodeType.Color | NodeType.Image },
                    },
                getOutputFunc: null,
                func: (input, output, options) =>
                {
                    // The same reference lookup as in Viewer, used to reach this node's own Image
                    // control.
                    GUIGraph.GraphFunc funcBox = MainWindow.Graph
                        .FuncBoxes
                            .Where(f => f.Func.Input == input)
                            .First();
                    FuncBox guiFunc = funcBox.GUIFunc;
                    Image imageBox =
                        (Image)guiFunc.GetUserControls()
                            .Where(imgDisplay => imgDisplay is Image)
                            .First();

                    // The branches are chosen by the runtime types; a color paired with an image
                    // becomes a solid image of the image's size, so makeSplitImage can take both.
                    PBitmap bitmap;
                    if (input["Left"].Data is PBitmap &&
                        input["Right"].Data is PBitmap)
                    {
                        // Get the two PBitmaps to same channel (multi-channel for color)
                        PBitmap leftBitmap = ((PBitmap)input["Left"].Data).ToMultiChannel();
                        PBitmap rightBitmap = ((PBitmap)input["Right"].Data).ToMultiChannel();
                        bitmap = makeSplitImage(leftBitmap, rightBitmap);
                    }
                    else if (input["Left"].Data is PBitmap &&
                        input["Right"].Data is PColor)
                    {
                        PBitmap leftBitmap = ((PBitmap)input["Left"].Data).ToMultiChannel();
                        // A 640×480 left image with a right color gives a 640×480 fill, so the
                        // right half shows the flat color.
                        PBitmap rightBitmap = new PBitmap(leftBitmap.Width, leftBitmap.Height, (PColor)input["Right"].Data);
                        bitmap = makeSplitImage(leftBitmap, rightBitmap);
                    }
                    else if (input["Left"].Data is PColor &&
                        input["Right"].Data is PBitmap)
                    {
                        PBitmap rightBitmap = ((PBitmap)input["Right"].Data).ToMultiChannel();
                        PBitmap leftBitmap = new PBitmap(rightBitmap.Width, rightBitmap.Height, (PColor)input["Left"].Data);
                        bitmap = makeSplitImage(leftBitmap, rightBitmap);
                    }
                    else
                    {
                        // Both inputs are colors: a 2×2 image with the left color in column 0 and
                        // the right color in column 1, which the nearest-neighbour scaling shows
                        // as two equal halves.
                        bitmap = new PBitmap(2, 2, PBmpType.MultiChannel);
                        bitmap.MultiChannel[0, 0] = bitmap.MultiChannel[0, 1] = (PColor)input["Left"].Data;
                        bitmap.MultiChannel[1, 0] = bitmap.MultiChannel[1, 1] = (PColor)input["Right"].Data;
                    }

                    // Now show the image on screen
                    MemoryStream memStream = new MemoryStream();
                    // Converted to a System.Drawing.Bitmap for PNG encoding; the using block
                    // disposes that bitmap once the bytes are in the stream.
                    using (System.Drawing.Bitmap shown = bitmap)
                        shown.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
                    BitmapImage displayBitmap = new BitmapImage();
                    displayBitmap.BeginInit();
                    // Rewound for the same reason as in Viewer.
                    memStream.Seek(0, SeekOrigin.Begin);
                    displayBitmap.StreamSource = memStream;
                    displayBitmap.EndInit();

                    imageBox.Source = displayBitmap;
                },
                createControlsFunc: (funcInstance) =>
                {
                    Image image = new Image
                    {
                        Margin = new Thickness(8, 5, 8, 0),
                        Stretch = System.Windows.Media.Stretch.Uniform,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    };
                    // Same sharp scaling as Viewer, which matters most for the 2×2 color case.
                    RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);

                    return new Tuple<IEnumerable<UIElement>, Size>(new[] { image }, new Size(0, 20));
                },
                defaultOptions: null
            );
            #endregion

            #region Multiply ProcFunc Creator
            // Multiply: two color-or-image inputs and one output whose declared type follows from
            // the input types.
            MultiplyFunc = new ProcFunc
            (
                name: "Multiply",
                input: new Dictionary<string, NodeType>
                    {
                        { "Input 1", NodeType.Color | NodeType.Image },
                        { "Input 2", NodeType.Color | NodeType.Image },
                    },
                getOutputFunc: (input) =>
                {
                    // For example, Image and Color give Image, Color and Color give Color, and any
                    // slot declared Color | Image gives Color | Image, since the real data type is
                    // known only at run time.
                    NodeType input1Type = input["Input 1"];
                    NodeType input2Type = input["Input 2"];

                    // If either input may be a color or an image,
                    // so may the result
                    if (input1Type == (NodeType.Color | NodeType.Image) ||
                        input2Type == (NodeType.Color | NodeType.Image))
                        return new Dictionary<string, NodeType>{
                            { "Multiplied", NodeType.Color | NodeType.Image } };
                    
                    // Conversely, if one of the input types is an image,
                    // multiplying it returns an image
                    else if (input1Type == NodeType.Image ||
                        input2Type == NodeType.Image)
                        return new Dictionary<string, NodeType>
                            { { "Multiplied", NodeType.Image } };

                    // and if the two input types are colors
                    else return new Dictionary<string, NodeType>{
                        { "Multiplied", NodeType.Color } };
                },
                func: (input, output, options) =>
                {
                    // Inputs are always P-type; convention!
                    // We still don't know what exactly they are, though...
                    object obj1 = input["Input 1"].Data;
                    // The branches below test the runtime types of these two values.
                    object obj2 = input["Input 2"].Data;

                    // Image + Image condition
                    // The result takes the channels of the multi-channel
                    //  input, if there is one
                    if (obj1 is PBitmap && obj2 is PBitmap)
                    {
                        // Both inputs are treated as bitmaps from here on.
                        PBitmap input1 = (PBitmap)obj1, input2 = (PBitmap)obj2;

                        // Input sizes must match
                        if (input1.Width != input2.Width ||
                            input1.Height != input2.Height)
                            throw new Exception("Input sizes are not the same.");
                        // The swap puts any multi-channel bitmap first, so the loop needs only the
                        // multi×multi, multi×mono and mono×mono cases. Mono × multi becomes multi
                        // × mono and yields a multi-channel result.
                        if (input1.Channels == PBmpType.MonoChannel &&
                            input2.Channels == PBmpType.MultiChannel)
                        {
                            PBitmap tmp = input1;
                            input1 = input2;
                            input2 = tmp;
                        }

                        // The result's size and channel layout come from input1 after the swap.
                        PBitmap resultBmp = new PBitmap(input1.Width, input1.Height, input1.Channels);

                        for (int i = 0; i < resultBmp.Width; i++)
                            for (int j = 0; j < resultBmp.Height; j++)
                                if (input1.Channels == PBmpType.MultiChannel)
                                    if (input2.Channels == PBmpType.MultiChannel)
                                        resultBmp.MultiChannel[i, j] = input1.MultiChannel[i, j] * input2.MultiChannel[i, j];
                                    else
                                        resultBmp.MultiChannel[i, j] = input1.MultiChannel[i, j] * input2.MonoChannel[i, j];
                                else
                                    resultBmp.MonoChannel[i, j] = input1.MonoChannel[i, j] * input2.MonoChannel[i, j];

                        output["Multiplied"].Data = resultBmp;
                    }
                    // Image + Color: every pixel is multiplied by the color
                    else if ((obj1 is PBitmap && obj2 is PColor) ||
                        (obj1 is PColor && obj2 is PBitmap))
                    {
                        // Picks out the bitmap and the color whichever slot held each.
                        PBitmap inputBitmap = (PBitmap)(obj1 is PBitmap ? obj1 : obj2);
                        PColor inputColor = (PColor)(obj1 is PBitmap ? obj2 : obj1);
                        // Always multi-channel, even for a mono bitmap, because each pixel is a
                        // product with a color.
                        PBitmap resultBmp = new PBitmap(inputBitmap.Width, inputBitmap.Height, PBmpType.MultiChannel);

                        for (int i = 0; i < resultBmp.Width; i++)
                            for (int j = 0; j < resultBmp.Height; j++)
                                if (inputBitmap.Channels == PBmpType.MonoChannel)
                                    resultBmp.MultiChannel[i, j] = inputColor * inputBitmap.MonoChannel[i, j];
                                else
                                    resultBmp.MultiChannel[i, j] = inputBitmap.MultiChannel[i, j] * inputColor;

                        output["Multiplied"].Data = resultBmp;
                    }
                    // Color + Color
                    else
                    {
                        // Reached when neither earlier branch matched; the casts throw unless both
                        // inputs are PColor.
                        PColor input1 = (PColor)obj1, input2 = (PColor)obj2;
                        output["Multiplied"].Data = input1 * input2;
                    }
                },
                createControlsFunc: null,
                defaultOptions: null
            );
            #endregion

            #region Separate RGBA ProcFunc Creator
            // Separate RGBA: splits a multi-channel image into four mono images of the same size,
            // one per channel.
            SeparateRGBAFunc = new ProcFunc
            (
                name: "Separate RGBA",
                input: new Dictionary<string, NodeType>
                {
                    { "Image", NodeType.Image }
                },
                getOutputFunc: (input) =>
                {
                    return new Dictionary<string, NodeType>
                    {
                        { "R", NodeType.Image }, 
                        { "G", NodeType.Image }, 
                        { "B", NodeType.Image }, 
                        { "A", NodeType.Image },
                    };
                },
                func: (input, output, options) =>
                {
                    PBitmap img = (PBitmap)input["Image"].Data;

                    // A mono input is rejected rather than copied into all four channels.
                    if (img.Channels != PBmpType.MultiChannel)
                        throw new Exception("Separate RGBA takes a multichannel image.");

                    PBitmap r = new PBitmap(img.Width, img.Height, PBmpType.MonoChannel);
                    PBitmap g = new PBitmap(img.Width, img.Height, PBmpType.MonoChannel);
                    PBitmap b = new PBitmap(img.Width, img.Height, PBmpType.MonoChannel);
                    PBitmap a = new PBitmap(img.Width, img.Height, PBmpType.MonoChannel);

                    for (int i = 0; i < img.Width; i++)
                        for (int j = 0; j < img.Height; j++)
                        {
                            // Each channel value is copied unchanged into its own mono bitmap at
                            // the same position.
                            PColor col = img.MultiChannel[i, j];
                            r.MonoChannel[i, j] = col.R;
                            g.MonoChannel[i, j] = col.G;
                            b.MonoChannel[i, j] = col.B;
                            a.MonoChannel[i, j] = col.A;
                        }

                    output["R"].Data = r;
                    output["G"].Data = g;
                    output["B"].Data = b;
                    output["A"].Data = a;
                },
                createControlsFunc: null,
                defaultOptions: null
            );
            #endregion

            #region Combine RGBA ProcFunc Creator
            // Combine RGBA: the reverse of Separate RGBA, joining four mono images of equal size
            // into one multi-channel image.
            CombineRGBAFunc = new ProcFunc
            (
                name: "Combine RGBA",
                input: new Dictionary<string, NodeType>
                {
                    { "R", NodeType.Image }, 
                    { "G", NodeType.Image }, 
                    { "B", NodeType.Image }, 
                    { "A", NodeType.Image },
                },
                getOutputFunc: (input) =>
                {
                    return new Dictionary<string, NodeType>
                    {
                        { "Image", NodeType.Image }
                    };
                },
                func: (input, output, options) =>
                {
                    PBitmap r, g, b, a;
                    r = (PBitmap)input["R"].Data;
                    g = (PBitmap)input["G"].Data;
                    b = (PBitmap)input["B"].Data;
                    a = (PBitmap)input["A"].Data;

                    // The channel layout is checked first, then the sizes; either mismatch throws.
                    if (r.Channels != PBmpType.MonoChannel ||
                        g.Channels != PBmpType.MonoChannel ||
                        b.Channels != PBmpType.MonoChannel ||
                        a.Channels != PBmpType.MonoChannel)
                        throw new Exception("Input images must be monochannel images.");

                    // r sets the required size, and every other input must match it exactly.
                    int width = r.Width;
                    int height = r.Height;
                    if (g.Width != width || g.Height != height ||
                        b.Width != width || b.Height != height ||
                        a.Width != width || a.Height != height)
                        throw new Exception("Input images must have the same size.");

                    // Now combine them
                    PBitmap combinedBitmap = new PBitmap(width, height, PBmpType.MultiChannel);
                    for (int i = 0; i < width; i++)
                        for (int j = 0; j < height; j++)
                        {
                            // The constructor takes alpha first, then red, green and blue, the
                            // same (a, r, g, b) order Combine Color uses.
                            combinedBitmap.MultiChannel[i, j] = new PColor(a.MonoChannel[i, j], r.MonoChannel[i, j], g.MonoChannel[i, j], b.MonoChannel[i, j]);
                        }

                    output["Image"].Data = combinedBitmap;
                },
                createControlsFunc: null,
                defaultOptions: null
            );
            #endregion

            #region Fill Image ProcFunc Creator
            // Fill Image: a solid image of one color at a given width and height.
            FillImageFunc = new ProcFunc
            (
                name: "Fill Image",
                input: new Dictionary<string, NodeType>
                {
                    { "Color", NodeType.Color },
                    { "Width", NodeType.Number },
                    { "Height", NodeType.Number },
                },
                getOutputFunc: (input) =>
                {
                    return new Dictionary<string, NodeType>
                    {
                        { "Image", NodeType.Image }
                    };
                },
                func: (input, output, options) =>
                {
                    int width, height;
                    // Number data is a boxed float, so it is unboxed as float before the int
                    // conversion, since unboxing it straight to int would throw. The conversion
                    // truncates, so 12.9 gives 12.
                    width = (int)(float)input["Width"].Data;
                    height = (int)(float)input["Height"].Data;

                    PColor color = (PColor)input["Color"].Data;

                    // The color-filling PBitmap constructor, also used by Split Viewer to turn a
                    // color into an image.
                    PBitmap bitmap = new PBitmap(width, height, color);

                    output["Image"].Data = bitmap;
                },
                createControlsFunc: null,
                defaultOptions: null
            );
            #endregion

            #region Combine Color ProcFunc Creator
            // Combine Color: four numbers become one PColor.
            CombineColorFunc = new ProcFunc
            (
                name: "Combine Color",
                input: new Dictionary<string, NodeType>
                {
                    { "R", NodeType.Number },
                    { "G", NodeType.Number },
                    { "B", NodeType.Number },
                    { "A", NodeType.Number },
                },
                getOutputFunc: (input) =>
                {
                    return new Dictionary<string, NodeType>
                    {
                        { "Color", NodeType.Color }
                    };
                },
                func: (input, output, options) =>
                {
                    // Each input must hold a boxed float, as Number Input and Image File Input
                    // produce; any other boxed type throws when unboxed.
                    float r = (float)input["R"].Data;
                    float g = (float)input["G"].Data;
                    float b = (float)input["B"].Data;
                    float a = (float)input["A"].Data;
                    // The values go to PColor unchanged, in alpha-first order.
                    output["Color"].Data = new PColor(a, r, g, b);
                },
                createControlsFunc: null,
                defaultOptions: null
            );
            #endregion
        }

        /// <summary>
        /// Anything that shows a ProcFunc as text, such as a list or combo box, shows its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
