using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Crimson.Kit
{
    /// <summary>The launcher's building blocks: text, buttons, cards, fields and icons in one look.</summary>
    public static class Ui
    {
        public static readonly FontFamily Display = new FontFamily("Bahnschrift, Segoe UI");
        public static readonly FontFamily Mono = new FontFamily("Consolas, Courier New");
        public static readonly FontFamily Body = new FontFamily("Segoe UI");

        /// <summary>A brush from "#RRGGBB" or "#AARRGGBB".</summary>
        public static Brush B(string hex)
        {
            var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            b.Freeze();
            return b;
        }

        public static Brush Res(string name) => (Brush)Application.Current.FindResource(name);
        public static Style Style(string name) => (Style)Application.Current.FindResource(name);

        public static Effect Glow(string color, double blur, double opacity) => new DropShadowEffect
        {
            Color = (Color)ColorConverter.ConvertFromString(color), BlurRadius = blur, Opacity = opacity, ShadowDepth = 0,
        };

        /// <summary>Runs an action; a failure is logged and shown to the player instead of ending the program.</summary>
        public static void Safe(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                Host.Log(ex);
                MessageBox.Show(ex.Message, "Crimson Aim Trainer", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public static TextBlock T(string text, double size, string color, FontWeight? weight = null, FontFamily font = null) => new TextBlock
        {
            Text = text, FontSize = size, Foreground = B(color), FontWeight = weight ?? FontWeights.Normal,
            FontFamily = font ?? Body, TextWrapping = TextWrapping.Wrap,
        };

        public static TextBlock Kicker(string text) => T(text.ToUpperInvariant(), 10.5, "#FF4D65", FontWeights.Bold, Mono);

        public static TextBlock Title(string text, double size) => T(text, size, "#FFFFFF", FontWeights.Bold, Display);

        public static FrameworkElement Header(string kicker, string title, string text, FrameworkElement right = null)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 22) };
            if (right != null)
            {
                DockPanel.SetDock(right, Dock.Right);
                right.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(right);
            }
            var left = new StackPanel();
            left.Children.Add(Kicker(kicker));
            var t = Title(title, 30);
            t.Margin = new Thickness(0, 4, 0, 6);
            left.Children.Add(t);
            left.Children.Add(T(text, 13, "#8A93AD"));
            row.Children.Add(left);
            return row;
        }

        public static FrameworkElement SectionTitle(string icon, string title, string text = null)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 14) };
            var ico = Icon(icon, 18, "#FF4D65");
            ico.Margin = new Thickness(0, 2, 12, 0);
            ico.VerticalAlignment = VerticalAlignment.Top;
            row.Children.Add(ico);
            var words = new StackPanel();
            words.Children.Add(T(title, 16, "#FFFFFF", FontWeights.Bold, Display));
            if (text != null) words.Children.Add(T(text, 12, "#7B8499"));
            row.Children.Add(words);
            return row;
        }

        public static Border Card(UIElement child, double padding = 20) => new Border
        {
            Child = child, Padding = new Thickness(padding), CornerRadius = new CornerRadius(14),
            Background = B("#0E121D"), BorderBrush = B("#1B2235"), BorderThickness = new Thickness(1),
        };

        public static Border Badge(string text, string color) => new Border
        {
            CornerRadius = new CornerRadius(6), Padding = new Thickness(7, 2, 7, 2), VerticalAlignment = VerticalAlignment.Center,
            Background = B("#22" + color.TrimStart('#')),
            Child = T(text, 10, color, FontWeights.Bold, Mono),
        };

        public static Button Btn(string text, string style, Action click, string icon = null)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            if (icon != null)
            {
                var ico = Icon(icon, 14, "#FFFFFF");
                ico.Margin = new Thickness(0, 0, 8, 0);
                content.Children.Add(ico);
            }
            content.Children.Add(new TextBlock { Text = text, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center });
            var b = new Button { Content = content, Style = Style(style) };
            b.Click += (o, e) => Safe(click);
            return b;
        }

        /// <summary>
        /// A grid of columns with a gap between each: a positive width is a share of the room
        /// left, a negative one fixed pixels.
        /// </summary>
        public static Grid Columns(double gap, params double[] widths)
        {
            var g = new Grid();
            for (int i = 0; i < widths.Length; i++)
            {
                if (i > 0) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(gap) });
                g.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = widths[i] < 0 ? new GridLength(-widths[i]) : new GridLength(widths[i], GridUnitType.Star),
                });
            }
            return g;
        }

        /// <summary>Puts an element in a Columns grid; the column counts cells, not gaps.</summary>
        public static void At(Grid g, UIElement el, int column, int row = 0)
        {
            Grid.SetColumn(el, column * 2);
            Grid.SetRow(el, row);
            g.Children.Add(el);
        }

        public static ComboBox Combo<T>(IEnumerable<T> items, T current, Func<T, string> label, Action<T> pick)
        {
            var box = new ComboBox { MinWidth = 150 };
            foreach (var item in items)
            {
                var entry = new ComboBoxItem { Content = label(item), Tag = item };
                box.Items.Add(entry);
                if (Equals(item, current)) box.SelectedItem = entry;
            }
            box.SelectionChanged += (o, e) =>
            {
                if (box.SelectedItem is ComboBoxItem chosen) Safe(() => pick((T)chosen.Tag));
            };
            return box;
        }

        public static FrameworkElement Field(string label, UIElement control, string note = null)
        {
            var p = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            var l = T(label.ToUpperInvariant(), 10.5, "#7B8499", FontWeights.Bold, Mono);
            l.Margin = new Thickness(0, 0, 0, 6);
            p.Children.Add(l);
            p.Children.Add(control);
            if (note != null)
            {
                var n = T(note, 11.5, "#565F7A");
                n.Margin = new Thickness(0, 5, 0, 0);
                p.Children.Add(n);
            }
            return p;
        }

        /// <summary>A whole number picked on a slider between min and max, shown with its unit.</summary>
        public static FrameworkElement Number(string label, int value, int min, int max, string unit, Action<int> set, string note = null)
        {
            var row = new DockPanel();
            var shown = T(value + unit, 13, "#FFFFFF", FontWeights.Bold, Mono);
            shown.MinWidth = 54;
            shown.TextAlignment = TextAlignment.Right;
            DockPanel.SetDock(shown, Dock.Right);
            row.Children.Add(shown);
            var slider = new Slider { Minimum = min, Maximum = max, Value = value, IsSnapToTickEnabled = true, TickFrequency = 1, VerticalAlignment = VerticalAlignment.Center };
            slider.ValueChanged += (o, e) =>
            {
                int v = (int)Math.Round(e.NewValue);
                shown.Text = v + unit;
                Safe(() => set(v));
            };
            row.Children.Add(slider);
            return Field(label, row, note);
        }

        /// <summary>A setting on one line: its name and note on the left, the control on the right.</summary>
        public static FrameworkElement Row(string label, string note, UIElement control, bool divider = false)
        {
            var row = new DockPanel();
            DockPanel.SetDock(control, Dock.Right);
            row.Children.Add(control);
            var words = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
            words.Children.Add(T(label, 13.5, "#F2F4FA", FontWeights.SemiBold));
            if (note != null) words.Children.Add(T(note, 11.5, "#7B8499"));
            row.Children.Add(words);
            return new Border
            {
                Child = row, Padding = new Thickness(0, 10, 0, 10),
                BorderBrush = B("#141A2A"), BorderThickness = new Thickness(0, divider ? 1 : 0, 0, 0),
            };
        }

        public static FrameworkElement Switch(bool on, Action<bool> set)
        {
            var box = new CheckBox { IsChecked = on, VerticalAlignment = VerticalAlignment.Center };
            box.Checked += (o, e) => Safe(() => set(true));
            box.Unchecked += (o, e) => Safe(() => set(false));
            return box;
        }

        /// <summary>Line icons on a 24-unit square, by the names the pages use.</summary>
        static readonly Dictionary<string, string> Icons = new Dictionary<string, string>
        {
            ["flame"] = "M12 2 C14 7 19 9 19 15 A7 7 0 0 1 5 15 C5 11 8 9 8 5 C10 7 11 8 12 2 Z",
            ["lock"] = "M5 11 H19 V21 H5 Z M8 11 V7 A4 4 0 0 1 16 7 V11",
            ["key"] = "M8 11 A4 4 0 1 1 8 19 A4 4 0 1 1 8 11 M11 13 L21 3 M17 7 L20 10",
            ["info"] = "M12 2 A10 10 0 1 1 12 22 A10 10 0 1 1 12 2 M12 11 V17 M12 7 V8",
            ["tiles"] = "M3 3 H10 V10 H3 Z M14 3 H21 V10 H14 Z M3 14 H10 V21 H3 Z M14 14 H21 V21 H14 Z",
            ["crosshair"] = "M12 4 A8 8 0 1 1 12 20 A8 8 0 1 1 12 4 M12 1 V7 M12 17 V23 M1 12 H7 M17 12 H23",
            ["target"] = "M12 2 A10 10 0 1 1 12 22 A10 10 0 1 1 12 2 M12 7 A5 5 0 1 1 12 17 A5 5 0 1 1 12 7 M12 11 V13",
            ["move"] = "M12 2 V22 M2 12 H22 M9 5 L12 2 L15 5 M9 19 L12 22 L15 19 M5 9 L2 12 L5 15 M19 9 L22 12 L19 15",
            ["bolt"] = "M13 2 L4 14 H12 L11 22 L20 10 H12 Z",
            ["eye"] = "M1 12 C5 5 19 5 23 12 C19 19 5 19 1 12 Z M12 9 A3 3 0 1 1 12 15 A3 3 0 1 1 12 9",
            ["drag"] = "M2 12 H22 M6 8 L2 12 L6 16 M18 8 L22 12 L18 16",
            ["wifi"] = "M2 9 C7 4 17 4 22 9 M5 13 C9 9 15 9 19 13 M9 17 C11 15 13 15 15 17 M12 20 V21",
            ["dashboard"] = "M3 3 H10 V12 H3 Z M14 3 H21 V8 H14 Z M14 12 H21 V21 H14 Z M3 16 H10 V21 H3 Z",
            ["play"] = "M6 3 L20 12 L6 21 Z",
            ["clock"] = "M12 2 A10 10 0 1 1 12 22 A10 10 0 1 1 12 2 M12 6 V12 L16 14",
            ["star"] = "M12 2 L15 9 L22 9 L16.5 14 L18.5 21 L12 17 L5.5 21 L7.5 14 L2 9 L9 9 Z",
            ["chart"] = "M3 3 V21 H21 M7 16 L11 11 L14 14 L20 7",
            ["list"] = "M8 6 H21 M8 12 H21 M8 18 H21 M3 6 H4 M3 12 H4 M3 18 H4",
            ["trophy"] = "M7 3 H17 V9 A5 5 0 0 1 7 9 Z M7 5 H3 C3 9 5 10 7 10 M17 5 H21 C21 9 19 10 17 10 M12 14 V18 M8 21 H16",
            ["up"] = "M3 17 L9 11 L13 15 L21 7 M15 7 H21 V13",
            ["mouse"] = "M12 2 A6 6 0 0 1 18 8 V16 A6 6 0 0 1 6 16 V8 A6 6 0 0 1 12 2 M12 6 V10",
            ["settings"] = "M12 8 A4 4 0 1 1 12 16 A4 4 0 1 1 12 8 M12 1 V4 M12 20 V23 M1 12 H4 M20 12 H23 M4 4 L6 6 M18 18 L20 20 M4 20 L6 18 M18 6 L20 4",
            ["save"] = "M4 3 H17 L21 7 V21 H4 Z M8 3 V8 H16 V3 M8 21 V14 H16 V21",
            ["folder"] = "M2 5 H9 L11 7 H22 V20 H2 Z",
            ["trash"] = "M3 6 H21 M8 6 V3 H16 V6 M5 6 L6 21 H18 L19 6 M10 10 V17 M14 10 V17",
            ["restore"] = "M3 12 A9 9 0 1 0 6 5 M3 3 V8 H8",
        };

        public static FrameworkElement Icon(string name, double size, string color) => new Path
        {
            Data = Geometry.Parse(Icons.TryGetValue(name ?? "", out var d) ? d : Icons["target"]),
            Stroke = B(color), StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round, Stretch = Stretch.Uniform, Width = size, Height = size,
        };
    }
}
