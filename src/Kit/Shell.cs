using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Crimson.Kit
{
    /// <summary>The launcher's main window: a side bar of pages and the page in view.</summary>
    public sealed class Shell : Window
    {
        public static Shell Current { get; private set; }

        readonly List<(string Name, Button Tab, Func<Shell, FrameworkElement> Build)> pages =
            new List<(string, Button, Func<Shell, FrameworkElement>)>();
        readonly StackPanel side = new StackPanel { Margin = new Thickness(14, 24, 14, 14) };
        readonly ScrollViewer body = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        string current;

        public Shell(string title)
        {
            Current = this;
            Title = title;
            Width = 1320;
            Height = 860;
            MinWidth = 1000;
            MinHeight = 640;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Ui.B("#07090F");
            var brand = Ui.Title(title, 17);
            brand.Margin = new Thickness(8, 0, 0, 26);
            side.Children.Add(brand);
            var root = Ui.Columns(0, -230, 1);
            Ui.At(root, new Border { Child = side, Background = Ui.B("#0A0D16"), BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(0, 0, 1, 0) }, 0);
            Ui.At(root, body, 1);
            Content = root;
        }

        /// <summary>Adds a page to the side bar; its builder runs each time the page is shown.</summary>
        public void Add(string name, string label, string icon, Func<Shell, FrameworkElement> build)
        {
            var tab = Ui.Btn(label, "Ghost", () => Go(name), icon);
            tab.HorizontalContentAlignment = HorizontalAlignment.Left;
            tab.Margin = new Thickness(0, 0, 0, 6);
            side.Children.Add(tab);
            pages.Add((name, tab, build));
        }

        public void Go(string name)
        {
            current = name;
            Reload();
        }

        /// <summary>Builds the current page again, so it shows the latest settings and results.</summary>
        public void Reload()
        {
            var page = pages.First(p => p.Name == current);
            foreach (var p in pages) p.Tab.Style = Ui.Style(p.Name == current ? "Primary" : "Ghost");
            Ui.Safe(() => body.Content = new Border { Child = page.Build(this), Padding = new Thickness(34, 30, 34, 34) });
        }
    }
}
