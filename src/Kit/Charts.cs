using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Crimson.Kit
{
    /// <summary>The dashboard's and the progress page's figures: ring, stat tiles, bars and the score line.</summary>
    public static class Charts
    {
        /// <summary>A ring filled to a fraction (0..1) with a big number and a label in the middle.</summary>
        public static FrameworkElement Ring(double fraction, string text, string label, double size, string color)
        {
            double th = size * 0.07, r = (size - th) / 2, c = size / 2;
            fraction = Math.Max(0, Math.Min(1, fraction));
            var g = new Grid { Width = size, Height = size };
            g.Children.Add(new Ellipse { Stroke = Ui.B("#1B2235"), StrokeThickness = th });
            if (fraction >= 0.9999)
                g.Children.Add(new Ellipse { Stroke = Ui.B(color), StrokeThickness = th });
            else if (fraction > 0)
            {
                // Clockwise from the top.
                double a = fraction * 2 * Math.PI;
                var fig = new PathFigure { StartPoint = new Point(c, c - r) };
                fig.Segments.Add(new ArcSegment(new Point(c + r * Math.Sin(a), c - r * Math.Cos(a)), new Size(r, r), 0,
                                                fraction > 0.5, SweepDirection.Clockwise, true));
                g.Children.Add(new Path
                {
                    Data = new PathGeometry(new[] { fig }), Stroke = Ui.B(color), StrokeThickness = th,
                    StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                });
            }
            var mid = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var big = Ui.Title(text, size * 0.28);
            big.HorizontalAlignment = HorizontalAlignment.Center;
            mid.Children.Add(big);
            var small = Ui.T(label, 10.5, "#7B8499", FontWeights.Bold, Ui.Mono);
            small.HorizontalAlignment = HorizontalAlignment.Center;
            mid.Children.Add(small);
            g.Children.Add(mid);
            return g;
        }

        /// <summary>A tile with an icon, a label, a big value and an optional note under it.</summary>
        public static FrameworkElement Stat(string label, string value, string note, string color, string icon)
        {
            var p = new StackPanel();
            var head = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            var ico = Ui.Icon(icon, 14, "#7B8499");
            ico.Margin = new Thickness(0, 0, 8, 0);
            head.Children.Add(ico);
            head.Children.Add(Ui.T(label.ToUpperInvariant(), 10.5, "#7B8499", FontWeights.Bold, Ui.Mono));
            p.Children.Add(head);
            p.Children.Add(Ui.T(value, 26, color, FontWeights.Bold, Ui.Display));
            if (note != null) p.Children.Add(Ui.T(note, 11.5, "#565F7A"));
            return Ui.Card(p, 16);
        }

        /// <summary>A labelled bar filled to a fraction (0..1), with its value on the right.</summary>
        public static FrameworkElement Bar(string label, double fraction, string text, string color)
        {
            fraction = Math.Max(0, Math.Min(1, fraction));
            var p = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
            var words = new DockPanel { Margin = new Thickness(0, 0, 0, 5) };
            var v = Ui.T(text, 12, "#C9CEDD", null, Ui.Mono);
            DockPanel.SetDock(v, Dock.Right);
            words.Children.Add(v);
            words.Children.Add(Ui.T(label, 13, "#F2F4FA", FontWeights.SemiBold));
            p.Children.Add(words);
            var track = new Grid { Height = 8 };
            track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(fraction, GridUnitType.Star) });
            track.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - fraction, GridUnitType.Star) });
            var back = new Border { Background = Ui.B("#1B2235"), CornerRadius = new CornerRadius(4) };
            Grid.SetColumnSpan(back, 2);
            track.Children.Add(back);
            track.Children.Add(new Border { Background = Ui.B(color), CornerRadius = new CornerRadius(4) });
            p.Children.Add(track);
            return p;
        }

        /// <summary>Tiles side by side in one row of equal columns.</summary>
        public static FrameworkElement Tiles(params FrameworkElement[] tiles)
        {
            var g = new UniformGrid { Rows = 1 };
            foreach (var t in tiles)
            {
                t.Margin = new Thickness(0, 0, 12, 0);
                g.Children.Add(t);
            }
            return g;
        }

        /// <summary>
        /// A line of values over time at a fixed pixel size, the values' range on the left, the
        /// first and last labels under it, and the best value marked with a white dot.
        /// </summary>
        public static FrameworkElement Line(List<double> values, double width, double height, string color,
                                            Func<double, string> format, List<string> labels)
        {
            var cv = new Canvas { Width = width, Height = height, ClipToBounds = true };
            if (values.Count == 0)
            {
                var none = Ui.T("No rounds yet.", 13, "#565F7A");
                Canvas.SetLeft(none, 0); Canvas.SetTop(none, height / 2 - 10);
                cv.Children.Add(none);
                return cv;
            }
            double left = 48, bottom = 22, top = 10;
            double min = values.Min(), max = values.Max();
            int bestAt = values.IndexOf(max);
            if (max - min < 1e-9) { min -= 1; max += 1; }
            double plotW = width - left - 8, plotH = height - top - bottom;
            Point At(int i) => new Point(left + (values.Count == 1 ? plotW / 2 : plotW * i / (values.Count - 1)),
                                         top + plotH * (1 - (values[i] - min) / (max - min)));

            void Label(string text, double x, double y)
            {
                var t = Ui.T(text, 10.5, "#565F7A", null, Ui.Mono);
                Canvas.SetLeft(t, x); Canvas.SetTop(t, y);
                cv.Children.Add(t);
            }
            foreach (var (v, y) in new[] { (max, top), (min, top + plotH) })
            {
                cv.Children.Add(new Line { X1 = left, X2 = width, Y1 = y, Y2 = y, Stroke = Ui.B("#1B2235"), StrokeThickness = 1 });
                Label(format(v), 0, y - 8);
            }
            if (labels.Count > 0)
            {
                Label(labels[0], left, height - bottom + 4);
                Label(labels[labels.Count - 1], width - 40, height - bottom + 4);
            }

            var line = new Polyline { Stroke = Ui.B(color), StrokeThickness = 2.5, StrokeLineJoin = PenLineJoin.Round };
            for (int i = 0; i < values.Count; i++) line.Points.Add(At(i));
            cv.Children.Add(line);
            var best = At(bestAt);
            var dot = new Ellipse { Width = 10, Height = 10, Fill = Brushes.White };
            Canvas.SetLeft(dot, best.X - 5); Canvas.SetTop(dot, best.Y - 5);
            cv.Children.Add(dot);
            return cv;
        }
    }
}
