/*
 * Resizes a function box on its canvas while an invisible handle is dragged. The handle's own
 * vertical and horizontal alignment decide which edges move. The top and left handles also shift
 * the box's canvas position, so the opposite edge stays put. Each step is clamped by the box's
 * minimum size, and the drawn links are then refreshed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PostPros
{
    public class ResizeThumb : Thumb
    {
        public Grid FuncBox { get; set; }

        public ResizeThumb(Grid funcBox)
        {
            this.DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
            FuncBox = funcBox;
        }

        void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            switch (this.VerticalAlignment)
            {
                case System.Windows.VerticalAlignment.Bottom:
                    {
                        // Dragging down gives a negative adjustment, which grows the height.
                        // Dragging up by 20 with ActualHeight 120 and MinHeight 110 shrinks the
                        // box by only 10.
                        double yAdjust = Math.Min(-e.VerticalChange, FuncBox.ActualHeight - FuncBox.MinHeight);
                        FuncBox.Height -= yAdjust;
                        break;
                    }
                case System.Windows.VerticalAlignment.Top:
                    {
                        // The box moves down by the same amount it shrinks, so the bottom edge
                        // keeps its place.
                        double yAdjust = Math.Min(e.VerticalChange, FuncBox.ActualHeight - FuncBox.MinHeight);
                        Canvas.SetTop(FuncBox, Canvas.GetTop(FuncBox) + yAdjust);
                        FuncBox.Height -= yAdjust;
                        break;
                    }
            }
            // Stretch-aligned edge handles match neither case, so they never change the width.
            switch (this.HorizontalAlignment)
            {
                case System.Windows.HorizontalAlignment.Left:
                    {
                        double xAdjust = Math.Min(e.HorizontalChange, FuncBox.ActualWidth - FuncBox.MinWidth);
                        Canvas.SetLeft(FuncBox, Canvas.GetLeft(FuncBox) + xAdjust);
                        FuncBox.Width -= xAdjust;
                        break;
                    }
                case System.Windows.HorizontalAlignment.Right:
                    {
                        double xAdjust = Math.Min(-e.HorizontalChange, FuncBox.ActualWidth - FuncBox.MinWidth);
                        FuncBox.Width -= xAdjust;
                        break;
                    }
            }
            e.Handled = true;
            MainWindow.Graph.UpdateConnections();
        }
    }
}
