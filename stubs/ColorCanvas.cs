// Stand-in for the ColorCanvas of Extended WPF Toolkit (Xceed.Wpf.Toolkit), whose package is not
// served here. A small panel with A, R, G and B sliders that picks a colour, holding only what
// ProcFunc uses: SelectedColor and SelectedColorChanged.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorCanvas : Border
    {
        private readonly Slider a, r, g, b;
        private Color selectedColor;
        private bool settingSliders;

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;

        public ColorCanvas()
        {
            // The background makes the whole surface take the mouse, so MouseLeave fires only
            // when the pointer leaves the panel.
            Background = Brushes.WhiteSmoke;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(6);
            Width = 200;
            var panel = new StackPanel();
            a = addSlider(panel, "A");
            r = addSlider(panel, "R");
            g = addSlider(panel, "G");
            b = addSlider(panel, "B");
            Child = panel;
        }

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                if (value == selectedColor)
                    return;
                Color old = selectedColor;
                selectedColor = value;
                // The sliders follow the colour without setting it back channel by channel.
                settingSliders = true;
                a.Value = value.A;
                r.Value = value.R;
                g.Value = value.G;
                b.Value = value.B;
                settingSliders = false;
                SelectedColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color>(old, value));
            }
        }

        private Slider addSlider(StackPanel panel, string name)
        {
            var slider = new Slider { Minimum = 0, Maximum = 255, TickFrequency = 1, IsSnapToTickEnabled = true };
            slider.ValueChanged += (s, e) =>
            {
                if (!settingSliders)
                    SelectedColor = Color.FromArgb((byte)a.Value, (byte)r.Value, (byte)g.Value, (byte)b.Value);
            };
            var row = new DockPanel();
            var label = new TextBlock { Text = name, Width = 16, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(label, Dock.Left);
            row.Children.Add(label);
            row.Children.Add(slider);
            panel.Children.Add(row);
            return slider;
        }
    }
}
