/*
 * Builds the WPF settings page as a two-column tree of cards for sensitivity, game options,
 * crosshair and stored data. Every control writes straight into the shared App.State.Settings
 * object and saves it. Edits that change other displayed values go through Commit, which repairs,
 * saves and then calls AimShell.Refresh. Crosshair style, colour and reset call shell.Reload
 * instead. Length, gap, thickness, dot and outline edits only redraw the preview canvas, which is
 * held in two static fields: Crosshair sets them and Draw reads them.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Crimson.Aim.Core;
using Crimson.Kit;

namespace Crimson.Aim.UI
{
    /// <summary>Sensitivity + crosshair, the two things a player actually wants to copy in from an aim game.</summary>
    public static class SettingsPage
    {
        /// <summary>
        /// Crosshair colour choices; Swatch marks the entry that matches the saved colour, ignoring
        /// case.
        /// </summary>
        private static readonly string[] Swatches = new[] { "#2BF5A0", "#29E3FF", "#FFFFFF", "#FFE14D", "#FF2D4B", "#FF4FD8", "#9B6BFF" };

        // target colours
        private static readonly string[] TargetSwatches = new[] { "#FF2D4B", "#29E3FF", "#FFE14D", "#2BF5A0", "#FF8A3D", "#FFFFFF" };

        /// <summary>
        /// Reads the settings object once, and every card below captures that same instance, so
        /// each handler mutates it in place.
        /// </summary>
        public static FrameworkElement Build(Kit.Shell shell)
        {
            var s = App.State.Settings;

            var page = new StackPanel();
            page.Children.Add(Kit.Ui.Header("Settings", "Sensitivity & crosshair", "Copy the numbers from your game so every flick here feels exactly like in-game."));

            // Two columns: left is placed in column 0 and right in column 1, both in row 0.
            var grid = Kit.Ui.Columns(18, 1, 1);
            page.Children.Add(grid);
            var left = new StackPanel(); var right = new StackPanel();
            Kit.Ui.At(grid, left, 0, 0); Kit.Ui.At(grid, right, 1, 0);

            // sensitivity and game settings left, crosshair right is the visual one
            left.Children.Add(Card(Sensitivity(s, shell)));
            left.Children.Add(Card(Game(s, shell)));
            right.Children.Add(Card(Crosshair(s, shell)));
            right.Children.Add(Card(Data(shell)));
            return page;
        }

        /// <summary>
        /// Repair runs before SaveSettings so the file gets the repaired values; the refresh comes
        /// last so it sees what was saved.
        /// </summary>
        private static void Commit(Kit.Shell shell)
        {
            App.State.Settings.Repair();
            App.State.SaveSettings();
            AimShell.Refresh();
        }

        /// <summary>
        /// Wraps a section in a Kit card and adds an 18px bottom margin, which spaces the cards
        /// stacked in each column.
        /// </summary>
        private static Border Card(UIElement child)
        {
            var c = Kit.Ui.Card(child, 20);
            c.Margin = new Thickness(0, 0, 0, 18);
            return c;
        }

        private static FrameworkElement Sensitivity(AimSettings s, Kit.Shell shell)
        {
            var panel = new StackPanel();
            panel.Children.Add(Kit.Ui.SectionTitle("mouse", "Sensitivity", "Pick your game and type your in-game sensitivity and mouse DPI."));

            // The entry for the current game decides the labels and hints below.
            var game = GameSens.Get(s.Game);
            panel.Children.Add(Kit.Ui.Field("Game", Kit.Ui.Combo(GameSens.All, game, x => x.Name, x =>
            {
                // converting before overwriting keeps the feel the same when you switch games
                var cm = s.Cm360;
                // Cm360 is read while Game and Sensitivity still describe the old game; it is then
                // re-expressed in the new one.
                s.Game = x.Key;
                // For "cm" the stored sensitivity is the distance itself, rounded to one decimal
                // (34.56 becomes 34.6); any other game gets the converted value at the current
                // DPI, rounded to three decimals.
                s.Sensitivity = x.Key == "cm" ? Math.Round(cm, 1) : Math.Round(Sens.Convert("cm", cm, s.Dpi, x.Key), 3);
                // Switching games also replaces the field of view with that game's default.
                s.Fov = x.Fov;
                Commit(shell);
            })));

            var nums = Kit.Ui.Columns(14, 1, 1);
            var sensBox = new TextBox { Text = AimShell.Fmt(s.Sensitivity) };
            // The label reads "cm per 360°" for the cm entry, otherwise "Sensitivity", with " (%)"
            // appended when the game's unit is percent.
            Kit.Ui.At(nums, Kit.Ui.Field(game.Key == "cm" ? "cm per 360°" : "Sensitivity" + (game.Unit == "%" ? " (%)" : ""),
                sensBox, game.Key == "fortnite" ? "Fortnite: X-axis sensitivity, e.g. 8.0" : null), 0, 0);

            var dpiBox = new TextBox { Text = s.Dpi.ToString() };
            Kit.Ui.At(nums, Kit.Ui.Field("Mouse DPI", dpiBox, "From your mouse software (400, 800, 1600...)"), 1, 0);
            panel.Children.Add(nums);

            // enter and losing focus both mean "edit done"
            Action apply = () =>
            {
                double v; int d;
                var oldS = s.Sensitivity; var oldD = s.Dpi;
                // Commas become dots so "0,5" parses as 0.5 under the invariant culture. A value
                // that is unparsable, not positive or 10000 or more is ignored: the old setting
                // stays while the box keeps the typed text.
                if (double.TryParse(sensBox.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v) && v > 0 && v < 10000) s.Sensitivity = v;
                // DPI is accepted only from 100 to 32000 inclusive; anything else leaves the old
                // value.
                if (int.TryParse(dpiBox.Text.Trim(), out d) && d >= 100 && d <= 32000) s.Dpi = d;
                // Commits only when a value really changed, so tabbing out without editing neither
                // saves nor refreshes.
                if (s.Sensitivity != oldS || s.Dpi != oldD) Commit(shell);
            };
            // Both boxes share one apply, so finishing an edit in either one re-reads both boxes.
            foreach (var tb in new[] { sensBox, dpiBox })
            {
                tb.LostFocus += (o, e) => Kit.Ui.Safe(apply);
                tb.KeyDown += (o, e) => { if (e.Key == Key.Return) Kit.Ui.Safe(apply); };
            }

            // Field of view is limited to 60–120 and saved directly, without Repair or a refresh.
            panel.Children.Add(Kit.Ui.Number("Field of view (horizontal, 16:9)", (int)Math.Round(s.Fov), 60, 120, "°", v => { s.Fov = v; App.State.SaveSettings(); },
                game.Key == "fortnite" ? "Fortnite uses 80. Valorant 103, CS2 106, Apex 110." : null));

            var cm360 = new Border
            {
                Background = Kit.Ui.B("#0C2BF5A0"), BorderBrush = Kit.Ui.B("#332BF5A0"), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 12, 14, 12), Margin = new Thickness(0, 4, 0, 0),
            };
            var box = new StackPanel();
            // These figures come from the settings as they are when the card is built.
            box.Children.Add(new TextBlock { Text = s.Cm360.ToString("0.0") + " cm / 360°", FontFamily = Kit.Ui.Display, FontSize = 24, FontWeight = FontWeights.Bold, Foreground = Kit.Ui.B("#2BF5A0") });
            // eDPI is DPI times sensitivity, e.g. 800 × 0.5 = 400, shown with at most one decimal.
            box.Children.Add(Kit.Ui.T("Moving your mouse this far turns you all the way around. eDPI " + (s.Dpi * s.Sensitivity).ToString("0.#", CultureInfo.InvariantCulture) + ".", 12, "#8A93AD"));
            cm360.Child = box;
            panel.Children.Add(cm360);

            // what this feels like everywhere else
            var others = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
            others.Children.Add(new TextBlock { Text = "SAME FEEL IN OTHER GAMES", FontFamily = Kit.Ui.Mono, FontSize = 10, Foreground = Kit.Ui.B("#565F7A"), Margin = new Thickness(0, 0, 0, 6) });
            // Lists every game except the current one and the cm entry. Each value is converted
            // from the current game's sensitivity at the current DPI, rounded to three decimals
            // and followed by that game's unit.
            foreach (var o in GameSens.All.Where(x => x.Key != s.Game && x.Key != "cm"))
            {
                var line = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                var v = new TextBlock { Text = AimShell.Fmt(Math.Round(Sens.Convert(s.Game, s.Sensitivity, s.Dpi, o.Key), 3)) + o.Unit, FontFamily = Kit.Ui.Mono, FontSize = 12.0, Foreground = Kit.Ui.B("#C9CEDD") };
                // The value is docked right and added first, so the name, as the last child, fills
                // the remaining width.
                DockPanel.SetDock(v, Dock.Right);
                line.Children.Add(v);
                line.Children.Add(Kit.Ui.T(o.Name, 12.5, "#8A93AD"));
                others.Children.Add(line);
            }
            panel.Children.Add(others);
            return panel;
        }

        private static FrameworkElement Game(AimSettings s, Kit.Shell shell)
        {
            var panel = new StackPanel();
            panel.Children.Add(Kit.Ui.SectionTitle("settings", "Game"));
            // Durations are in seconds; under 60 they show as seconds ("45 sec"), otherwise as
            // minutes with one decimal (90 gives "1.5 min").
            panel.Children.Add(Kit.Ui.Row("Round length", "Up to 10 minutes for long gridshot sessions.",
                Kit.Ui.Combo(new[] { 30, 45, 60, 90, 120, 180, 240, 300, 420, 600 }, s.Duration,
                    x => x < 60 ? x + " sec" : (x / 60.0).ToString("0.#", CultureInfo.InvariantCulture) + " min", x => { s.Duration = x; App.State.SaveSettings(); })));
            panel.Children.Add(Kit.Ui.Row("Weapon (Fortnite feel)", "Scales the target size to match the gun.",
                Kit.Ui.Combo(GameWeapon.All, GameWeapon.Get(s.Weapon), w => w.Name, w => { s.Weapon = w.Key; App.State.SaveSettings(); }), true));
            // 0 is shown as Unlimited and -1 as V-Sync; the other entries are frame caps.
            panel.Children.Add(Kit.Ui.Row("FPS limit", "Unlimited gives the lowest input delay.",
                Kit.Ui.Combo(new[] { 0, -1, 144, 165, 240, 360 }, s.FpsCap, x => x == 0 ? "Unlimited" : x == -1 ? "V-Sync" : x + " FPS", x => { s.FpsCap = x; App.State.SaveSettings(); }), true));
            panel.Children.Add(Kit.Ui.Row("Arena", null, Kit.Ui.Combo(new[] { "night", "grid", "crimson" }, s.Arena,
                x => x == "night" ? "Night (dark)" : x == "grid" ? "Grid (bright)" : "Crimson", x => { s.Arena = x; App.State.SaveSettings(); }), true));
            // Target colour goes through Commit, unlike the other rows here, which only save.
            panel.Children.Add(Kit.Ui.Row("Target colour", null, Swatch(TargetSwatches, s.TargetColor, c => { s.TargetColor = c; Commit(shell); }), true));
            panel.Children.Add(Kit.Ui.Row("Damage numbers", "Floating numbers when you hit.", Kit.Ui.Switch(s.ShowDamage, v => { s.ShowDamage = v; App.State.SaveSettings(); }), true));
            panel.Children.Add(Kit.Ui.Row("Show FPS", null, Kit.Ui.Switch(s.ShowFps, v => { s.ShowFps = v; App.State.SaveSettings(); }), true));
            var vol = Kit.Ui.Number("Sound volume", s.Volume, 0, 100, "%", v => { s.Volume = v; App.State.SaveSettings(); });
            // The border draws only a top line, separating the volume control from the rows above.
            var volRow = new Border { Child = vol, Padding = new Thickness(0, 12, 0, 0), BorderBrush = Kit.Ui.B("#141A2A"), BorderThickness = new Thickness(0, 1, 0, 0) };
            panel.Children.Add(volRow);
            return panel;
        }

        /// <summary>
        /// Draws one rounded square per colour. The square matching the current colour, ignoring
        /// case, gets a white 2px border and a glow. The highlight is set only at build time, so it
        /// moves only when the page is built again.
        /// </summary>
        private static FrameworkElement Swatch(string[] colors, string current, Action<string> pick)
        {
            var wrap = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var color in colors)
            {
                var active = string.Equals(color, current, StringComparison.OrdinalIgnoreCase);
                var dot = new Border
                {
                    Width = 24, Height = 24, CornerRadius = new CornerRadius(6), Background = Kit.Ui.B(color),
                    Margin = new Thickness(0, 0, 7, 0),
                    BorderBrush = active ? Brushes.White : Kit.Ui.B("#33000000"), BorderThickness = new Thickness(active ? 2 : 1),
                    Cursor = Cursors.Hand, Effect = active ? Kit.Ui.Glow(color, 10, 0.8) : null,
                };
                // Each iteration has its own color variable, so each square passes its own colour
                // to pick.
                dot.MouseLeftButtonUp += (o, e) => Kit.Ui.Safe(() => pick(color));
                wrap.Children.Add(dot);
            }
            return wrap;
        }

        /// <summary>
        /// The preview canvas and the crosshair it shows; Crosshair assigns both and Draw uses
        /// them.
        /// </summary>
        private static Canvas cross;
        private static Crosshair c;

        /// <summary>
        /// Draws the crosshair centred on the canvas origin.
        /// scale multiplies every size, so at 2 the preview is drawn at double size.
        /// </summary>
        public static void DrawCross(Canvas cv, Crosshair c, double scale)
        {
            // Clearing first keeps repeated redraws from stacking shapes.
            cv.Children.Clear();
            var fill = Kit.Ui.B(c.Color);
            var border = Kit.Ui.B("#D8000000");
            // All sizes are multiplied up front: Size 8, Gap 3, Thickness 2 at scale 2 give len
            // 16, gap 6, th 4.
            double len = c.Size * scale, gap = c.Gap * scale, th = c.Thickness * scale;

            // The thick style draws the same arms as cross; its extra width comes only from the
            // Thickness its style handler sets.
            bool cross = c.Style == "cross" || c.Style == "fortnite";
            // every element gets its own outline, drawn underneath the fill
            bool outline = c.Outline;

            void Dash(double e, Brush b)
            {
                // e widens every side of each shape; the outline pass uses e = scale so the border
                // shows scale pixels around the fill. With gap 6, len 16 and e 0, the left arm
                // spans x from -22 to -6.
                double w = th + e * 2;
                // left, right, top and bottom arm
                Rect(-gap - len - e, -w / 2, len + e * 2, w, b);
                Rect(gap - e, -w / 2, len + e * 2, w, b);
                Rect(-w / 2, -gap - len - e, w, len + e * 2, b);
                Rect(-w / 2, gap - e, w, len + e * 2, b);
            }

            void Dot(double e, Brush b)
            {
                // The dot is at least 2×scale wide; with scale 2 and th 4 it is 4 wide, and its
                // outline is 8.
                double d = Math.Max(2 * scale, th) + e * 2;
                Rect(-d / 2, -d / 2, d, d, b);
            }

            void Ring(double e, Brush b)
            {
                // The ring passes through the middle of where the arms would be: with gap 6 and
                // len 16 the radius is 14, a 28px ellipse.
                double r = gap + len * 0.5;
                var el = new Ellipse { Width = r * 2, Height = r * 2, Stroke = b, StrokeThickness = th + e * 2 };
                Canvas.SetLeft(el, -r); Canvas.SetTop(el, -r);
                cv.Children.Add(el);
            }

            void Rect(double x, double y, double w, double h, Brush b)
            {
                // Negative computed sizes are clamped to zero before they are assigned to Width
                // and Height.
                var r = new Rectangle { Width = Math.Max(0, w), Height = Math.Max(0, h), Fill = b };
                Canvas.SetLeft(r, x); Canvas.SetTop(r, y);
                cv.Children.Add(r);
            }
            // The outline shapes are added first so the fill, added later, renders on top of them.
            if (outline)
            {
                // A Length of 0 draws no arms for the cross styles, outline included.
                if (cross && len > 0) Dash(scale, border);
                if (c.Style == "circle") Ring(scale, border);
                // A dot is drawn for the dot style or whenever the Dot flag is on, whatever the
                // style.
                if (c.Dot || c.Style == "dot") Dot(scale, border);
            }
            if (cross && len > 0) Dash(0, fill);
            if (c.Style == "circle") Ring(0, fill);
            if (c.Dot || c.Style == "dot") Dot(0, fill);
        }

        private static FrameworkElement Crosshair(AimSettings s, Kit.Shell shell)
        {
            // Must be set before Draw below, which reads the static field.
            c = s.Crosshair;
            var panel = new StackPanel();
            panel.Children.Add(Kit.Ui.SectionTitle("crosshair", "Crosshair", "Build the same crosshair you use in game."));

            // preview card
            var preview = new Grid { Height = 170, Margin = new Thickness(0, 0, 0, 16) };
            preview.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(10),
                Background = new LinearGradientBrush((Color)ColorConverter.ConvertFromString("#151B2B"),
                    (Color)ColorConverter.ConvertFromString("#090B12"), 90),
                BorderBrush = Kit.Ui.Res("Line"), BorderThickness = new Thickness(1),
            });
            // a target in the target colour, next to the crosshair
            preview.Children.Add(new Ellipse
            {
                Width = 60, Height = 60,
                Fill = new RadialGradientBrush(
                    (Color)ColorConverter.ConvertFromString(s.TargetColor),
                    (Color)ColorConverter.ConvertFromString("#601020")),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(120, 0, 0, 40), Opacity = 0.85,
            });

            // A 1×1 canvas centred in the preview; DrawCross places shapes at negative and
            // positive coordinates around its origin, and they render outside the canvas bounds.
            cross = new Canvas { Width = 1, Height = 1, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            preview.Children.Add(cross);
            Draw();
            panel.Children.Add(preview);

            panel.Children.Add(Kit.Ui.Field("Style", Kit.Ui.Combo(new[] { "cross", "fortnite", "dot", "circle" }, c.Style,
                x => x == "cross" ? "Cross" : x == "fortnite" ? "Cross (thick)" : x == "dot" ? "Dot only" : "Circle", x =>
                {
                    c.Style = x;
                    // The thick style forces Thickness to at least 3 and switches the centre dot
                    // off.
                    if (x == "fortnite") { c.Thickness = Math.Max(c.Thickness, 3); c.Dot = false; }
                    // Style changes reload the shell instead of only redrawing, so the controls
                    // below show the values changed above.
                    App.State.SaveSettings(); shell.Reload();
                })));
            panel.Children.Add(Kit.Ui.Field("Colour", Swatch(Swatches, c.Color, col => { c.Color = col; App.State.SaveSettings(); shell.Reload(); })));
            // Length 0–30, Gap 0–20 and Thickness 1–6; each change saves and redraws only the
            // preview.
            panel.Children.Add(Kit.Ui.Number("Length", c.Size, 0, 30, "px", v => { c.Size = v; App.State.SaveSettings(); Draw(); }));
            panel.Children.Add(Kit.Ui.Number("Gap", c.Gap, 0, 20, "px", v => { c.Gap = v; App.State.SaveSettings(); Draw(); }));
            panel.Children.Add(Kit.Ui.Number("Thickness", c.Thickness, 1, 6, "px", v => { c.Thickness = v; App.State.SaveSettings(); Draw(); }));
            panel.Children.Add(Kit.Ui.Row("Centre dot", null, Kit.Ui.Switch(c.Dot, v => { c.Dot = v; App.State.SaveSettings(); Draw(); })));
            panel.Children.Add(Kit.Ui.Row("Black outline", "Easier to see on bright targets.", Kit.Ui.Switch(c.Outline, v => { c.Outline = v; App.State.SaveSettings(); Draw(); }), true));

            // Reset assigns a fresh Crosshair. The static field still refers to the old object
            // until Crosshair runs again, so the reload is what lets the controls edit the new
            // one.
            var reset = Kit.Ui.Btn("RESET CROSSHAIR", "Ghost", () => { s.Crosshair = new Crosshair(); App.State.SaveSettings(); shell.Reload(); }, "restore");
            reset.HorizontalAlignment = HorizontalAlignment.Left;
            reset.Margin = new Thickness(0, 10, 0, 0);
            panel.Children.Add(reset);
            return panel;
        }

        private static void Draw()
        {
            // Draw does nothing until Crosshair has created the canvas.
            if (cross == null) return;
            // the preview is drawn at twice the size
            DrawCross(cross, c, 2);
        }

        private static FrameworkElement Data(Kit.Shell shell)
        {
            var panel = new StackPanel();
            panel.Children.Add(Kit.Ui.SectionTitle("save", "Your data", "Saved on this PC in " + Host.DataDir));
            var row = new WrapPanel();
            // The folder is created first so Explorer always has something to open, and the path
            // is quoted so spaces survive.
            var folder = Kit.Ui.Btn("OPEN FOLDER", "Ghost", () => { Directory.CreateDirectory(Host.DataDir); Process.Start("explorer.exe", "\"" + Host.DataDir + "\""); }, "folder");
            folder.Margin = new Thickness(0, 0, 8, 0);
            row.Children.Add(folder);
            // Sessions are cleared, saved and the shell reloaded only after confirmation; settings
            // are untouched.
            row.Children.Add(Kit.Ui.Btn("CLEAR HISTORY", "Ghost", () => Kit.Dialogs.Confirm("Clear all results?", "Every score, chart and your rank start from zero. Settings are kept.", "CLEAR", true, () =>
            {
                App.State.History.Sessions.Clear(); App.State.SaveHistory(); shell.Reload();
            }), "trash"));
            panel.Children.Add(row);
            return panel;
        }
    }
}
