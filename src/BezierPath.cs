/*
 * Keeps one WPF Path that holds a single cubic Bézier segment from Start to End. Its two control
 * points are offset sideways from the ends by half the horizontal distance, so the curve leaves
 * and arrives level. Setting Start, End or Color rewrites the existing Path's brush and points in
 * place, so anyone holding Bezier sees the change without swapping the element.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;

namespace PostPros
{
    public class BezierPath
    {
        const double BezierOffsetRatio = 0.5;

        Point _start;
        public Point Start {
            get { return _start; }
            set { _start = value; setBezierProperties(); }
        }
        /// <summary>
        /// The control point sits to the right of Start by half the horizontal span: start (0,0)
        /// and end (100,50) give (50,0). Abs keeps it to the right even when End lies left of
        /// Start, which makes an S-shaped loop.
        /// </summary>
        private Point StartBezier { get { return new Point(_start.X + Math.Abs((_end.X - _start.X) * BezierOffsetRatio), _start.Y); } }

        Point _end;
        public Point End {
            get { return _end; }
            set { _end = value; setBezierProperties(); }
        }
        private Point EndBezier { get { return new Point(_end.X - Math.Abs((_start.X - _end.X) * BezierOffsetRatio), _end.Y); } }

        Color _color;
        public Color Color {
            get { return _color; }
            set { _color = value; setBezierProperties(); }
        }

        public Path Bezier { get; private set; }

        public BezierPath(Point start, Point end, Color color)
        {
            // This must run before the property assignments, because each setter calls
            // setBezierProperties, which dereferences Bezier.
            Bezier = makeBezier();
            Start = start;
            End = end;
            Color = color;
        }

        private void setBezierProperties()
        {
            Bezier.Stroke = new SolidColorBrush(Color);

            // This relies on the one-figure, one-segment structure that makeBezier builds.
            PathGeometry geom = (PathGeometry)Bezier.Data;
            PathFigure figure = geom.Figures[0];
            figure.StartPoint = Start;
            BezierSegment seg = (BezierSegment)figure.Segments[0];
            seg.Point1 = StartBezier;
            seg.Point2 = EndBezier;
            seg.Point3 = End;
        }

        private Path makeBezier()
        {
            BezierSegment bez = new BezierSegment
            {
                Point1 = StartBezier, Point2 = EndBezier, Point3 = End
            };
            PathFigure fig = new PathFigure
            {
                StartPoint = Start, Segments = new PathSegmentCollection { bez }
            };
            PathGeometry geom = new PathGeometry(new PathFigure[] { fig });

            Path path = new Path
            {
                Stroke = new SolidColorBrush(Color), StrokeThickness = 2, Data = geom, 
            };
            return path;
        }
    }
}
