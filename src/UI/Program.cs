/*
 * Runs the program in one of two modes. With --snapshot, it runs one game request that writes a
 * frame to a file, waits for the outcome, and turns that outcome into the exit code. Otherwise it
 * builds a WPF application with shared brushes and styles, adds five pages to the shell, opens the
 * dashboard and runs until that window closes. Both paths load the saved state first.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Crimson.Aim.App;
using Crimson.Aim.Engine;
using Crimson.Kit;

namespace Crimson.Aim.UI
{
    public static class Program
    {
        /// <summary>
        /// Starts the launcher, or with "--snapshot FILE SCENARIO [result|countdown]" renders one
        /// frame of a scenario to a PNG. WPF types stay out of this body, so the snapshot start
        /// loads where there is no WPF.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // This needs the flag, a file and at least one more argument; anything shorter, or
            // another first argument, starts the launcher. Every argument after the file goes on
            // as the scenario list, including a trailing result or countdown word.
            if (args.Length >= 3 && args[0] == "--snapshot")
                return Snapshot(args[1], args.Skip(2).ToArray());
            Launch();
            return 0;
        }

        static int Snapshot(string file, string[] scenarios)
        {
            State.Load();
            // Set before Game.Start, so the request below already runs in that mode.
            Host.RenderMode = true;
            // Written from a game callback; Set and WaitOne on the event order that write before
            // the read after the wait.
            string error = null;
            using (var ended = new ManualResetEvent(false))
            {
                Game.Start(new GameRequest
                {
                    Scenarios = scenarios,
                    Settings = State.Settings,
                    SnapshotFile = file,
                    Done = _ => ended.Set(),
                    Failed = message => { error = message; ended.Set(); },
                });
                // Waits with no timeout until Done or Failed has run.
                ended.WaitOne();
            }
            // Success prints "Saved" and the file and exits with 0; a failure prints the game's
            // message and exits with 1.
            Console.WriteLine(error ?? "Saved " + file);
            return error == null ? 0 : 1;
        }

        static void Launch()
        {
            State.Load();
            // Closing the shell, which is the main window, ends app.Run and with it Main.
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            // Stored on the application, so every page can find these keys by name.
            Theme(app.Resources);
            var shell = new Shell("Crimson Aim Trainer");
            // The first argument is the key that Go takes below.
            shell.Add("home", "Dashboard", "dashboard", HomePage.Build);
            shell.Add("train", "Training", "target", TrainPage.Build);
            shell.Add("stats", "Progress", "chart", StatsPage.Build);
            shell.Add("settings", "Settings", "settings", SettingsPage.Build);
            shell.Add("plan", "Plan", "star", PlanPage.Build);
            shell.Go("home");
            app.Run(shell);
        }

        /// <summary>The brushes and button styles the pages ask for by name.</summary>
        static void Theme(ResourceDictionary res)
        {
            var grad = new LinearGradientBrush((Color)ColorConverter.ConvertFromString("#FF2D4B"),
                                               (Color)ColorConverter.ConvertFromString("#B0102A"), 45);
            // Frozen, so the one brush can be shared by the resource and the Primary style.
            grad.Freeze();
            res["CrimsonGrad"] = grad;
            res["Line"] = Ui.B("#1B2235");
            res["Primary"] = ButtonStyle(typeof(Button), grad, "#FFFFFF", 0);
            res["Ghost"] = ButtonStyle(typeof(Button), Ui.B("#121725"), "#C9CEDD", 1);
            // Chip keeps the button look for radio buttons; while IsChecked is true, the trigger
            // swaps in a dark red background and a crimson border.
            var chip = ButtonStyle(typeof(RadioButton), Ui.B("#121725"), "#C9CEDD", 1);
            var on = new Trigger { Property = RadioButton.IsCheckedProperty, Value = true };
            on.Setters.Add(new Setter(Control.BackgroundProperty, Ui.B("#3A1220")));
            on.Setters.Add(new Setter(Control.BorderBrushProperty, Ui.B("#FF2D4B")));
            chip.Triggers.Add(on);
            res["Chip"] = chip;
        }

        /// <summary>
        /// Only the background, text colour and border width vary; the border colour, 14 by 8
        /// padding, bold weight and hand cursor are the same in every style.
        /// </summary>
        static Style ButtonStyle(Type type, Brush back, string fore, double border)
        {
            var style = new Style(type);
            style.Setters.Add(new Setter(Control.BackgroundProperty, back));
            style.Setters.Add(new Setter(Control.ForegroundProperty, Ui.B(fore)));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, Ui.B("#232B40")));
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(border)));
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(14, 8, 14, 8)));
            style.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            style.Setters.Add(new Setter(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand));
            return style;
        }
    }
}
