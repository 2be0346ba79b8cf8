/*
 * Builds the progress page for one scenario, chosen by a static id that survives page rebuilds;
 * picking another entry in the combo box stores its id and asks the shell to reload, which calls
 * Build again. Scenarios that cannot be played get only an unlock card. Otherwise the scenario's
 * history is sorted oldest first and feeds the headline tiles, a line chart of the newest 40
 * rounds and a table of the newest 12, with Row drawing each table line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Crimson.Aim.Core;
using Crimson.Kit;

namespace Crimson.Aim.UI
{
    /// <summary>Progress page: your scores over time per scenario, plus the detailed round list.</summary>
    public static class StatsPage
    {
        /// <summary>
        /// Must match an id returned by Scenarios.All(), because the First call in Build throws
        /// when no scenario matches.
        /// </summary>
        static string selected = "gridshot";

        public static FrameworkElement Build(Shell shell)
        {
            History h = App.State.History;
            StackPanel root = new StackPanel();

            Scenario[] all = Scenarios.All().ToArray();
            ComboBox pick = Ui.Combo(all, all.First(s => s.Id == selected),
                s => s.Name + (App.State.CanPlay(s.Id) ? "" : "  (Premium)"),
                s => { selected = s.Id; shell.Reload(); });
            pick.Width = 240;
            root.Children.Add(Ui.Header("Progress", "Your progress", "Scores over time for each scenario. Small ups and downs are normal; look at the trend.", pick));

            Scenario sc = Scenarios.Create(selected);
            // Returns early, so no history, skill rating or chart is computed for a locked
            // scenario.
            if (!App.State.CanPlay(selected))
            {
                StackPanel lockedCard = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 30, 0, 30) };
                FrameworkElement lockIcon = Ui.Icon("lock", 34, "#565F7A");
                lockIcon.Margin = new Thickness(0, 0, 0, 14);
                lockedCard.Children.Add(lockIcon);
                lockedCard.Children.Add(Ui.T(sc.Name + " is part of Premium", 16, "#FFFFFF", FontWeights.Bold));
                Button unlock = Ui.Btn("UNLOCK", "Primary", () => shell.Go("plan"), "key");
                unlock.Margin = new Thickness(0, 16, 0, 0);
                unlock.HorizontalAlignment = HorizontalAlignment.Center;
                lockedCard.Children.Add(unlock);
                root.Children.Add(Ui.Card(lockedCard));
                return root;
            }
            // Sorted oldest first so that Skip keeps the newest rounds: with 25 rounds, last skips
            // 15 and holds rounds 16 to 25.
            List<SessionResult> rounds = h.For(selected).OrderBy(r => r.Time).ToList();
            List<SessionResult> last = rounds.Skip(Math.Max(0, rounds.Count - 10)).ToList();
            // Null when there are no rounds; the Best tile and the row highlight both handle that.
            SessionResult best = rounds.OrderByDescending(r => r.Score).FirstOrDefault();
            // A negative rating is shown as "-" in the Skill rating tile.
            double skill = Skill.Rating(h, sc, DateTime.Now);

            // Headline numbers.
            string trend = "-"; string trendNote = "play more rounds"; string trendCol = "#565F7A";
            // Needs at least six rounds so each compared group has at least three.
            if (rounds.Count >= 6)
            {
                // Half the rounds, capped at 10: with 7 rounds n is 3 and rounds 1 to 3 are
                // compared with 5 to 7; with 30 rounds n is 10.
                int n = Math.Min(10, rounds.Count / 2);
                double early = rounds.Take(n).Average(r => r.Score);
                double late = rounds.Skip(rounds.Count - n).Average(r => r.Score);
                // Relative change in percent, e.g. early 800 and late 1000 give +25%; a zero early
                // average gives 0 instead of dividing by zero.
                double change = early > 0 ? (late - early) / early * 100 : 0;
                trend = (change >= 0 ? "+" : "") + change.ToString("0") + "%";
                trendCol = change >= 0 ? "#2BF5A0" : "#FF2D4B";
                trendNote = "first " + n + " vs last " + n + " rounds";
            }
            root.Children.Add(Charts.Tiles(
                Charts.Stat("Best", best == null ? "-" : best.Score.ToString("N0"), best == null ? "No rounds yet" : AimShell.Ago(best.Time), "#FFC83D", "trophy"),
                Charts.Stat("Average (last 10)", last.Count == 0 ? "-" : last.Average(r => r.Score).ToString("N0"), last.Count + " rounds", "#F2F4FA", "chart"),
                Charts.Stat("Improvement", trend, trendNote, trendCol, "up"),
                Charts.Stat("Accuracy (last 10)", last.Count == 0 ? "-" : (last.Average(r => r.Accuracy) * 100).ToString("0.0") + "%", null, "#2BF5A0", "crosshair"),
                Charts.Stat("Skill rating", skill < 0 ? "-" : skill.ToString("0"), sc.Category, AimShell.CategoryColor(sc.Category), "star")
            ));

            // Chart.
            StackPanel chart = new StackPanel { Children = { Ui.SectionTitle("chart", sc.Name + " score", "Last " + Math.Min(40, rounds.Count) + " rounds. The white dot is your best.") } };
            List<SessionResult> pts = rounds.Skip(Math.Max(0, rounds.Count - 40)).ToList();
            Grid holder = new Grid { Height = 240 };
            // Redraws the chart at the holder's real width whenever its size changes, and leaves
            // it empty while the width is 50 or less.
            holder.SizeChanged += (s, e) =>
            {
                holder.Children.Clear();
                if (e.NewSize.Width > 50) holder.Children.Add(Charts.Line(pts.Select(r => (double)r.Score).ToList(), e.NewSize.Width, 240,
                    AimShell.CategoryColor(sc.Category), v => (v / 1000).ToString("0.#") + "k", pts.Select(r => r.Time.ToString("d.M")).ToList()));
            };
            // In render mode a fixed 1000-pixel-wide chart is added at once; a later size change
            // clears and replaces it.
            if (Host.RenderMode) holder.Children.Add(Charts.Line(pts.Select(r => (double)r.Score).ToList(), 1000, 240,
                AimShell.CategoryColor(sc.Category), v => (v / 1000).ToString("0.#") + "k", pts.Select(r => r.Time.ToString("d.M")).ToList()));
            chart.Children.Add(holder);
            Border cb = Ui.Card(chart);
            cb.Margin = new Thickness(0, 18, 0, 0);
            root.Children.Add(cb);

            // Latest rounds.
            StackPanel list = new StackPanel();
            list.Children.Add(Ui.SectionTitle("list", "Latest rounds", null));
            // Header row, drawn in the muted mono style with no top border.
            list.Children.Add(Row("WHEN", "SCORE", "ACCURACY", "KILLS", "ms / KILL", "SENS", true));
            // Newest first, at most 12 rows; the best round is matched by reference and gets a
            // gold score.
            foreach (SessionResult r in rounds.OrderByDescending(x => x.Time).Take(12))
                list.Children.Add(Row(r.Time.ToString("ddd d MMM  HH:mm"), r.Score.ToString("N0"),
                    (r.Accuracy * 100).ToString("0.0") + "%", r.Kills.ToString(), (r.ReactionMs > 0 ? r.ReactionMs : r.AvgKillMs).ToString("0"),
                    r.Cm360.ToString("0.0") + " cm", false, r == best));
            if (rounds.Count == 0) list.Children.Add(Ui.T("No rounds yet for " + sc.Name + ".", 13, "#7B8499"));
            Border lb = Ui.Card(list);
            lb.Margin = new Thickness(0, 18, 0, 0);
            root.Children.Add(lb);
            return root;
        }

        /// <summary>
        /// Lays out six cells across weighted columns; index 1 is the score cell, which is bold in
        /// body rows and gold when best is set.
        /// </summary>
        static FrameworkElement Row(string a, string b, string c, string d, string e, string f, bool header, bool best = false)
        {
            Grid g = Ui.Columns(10, 2.2, 1, 1, 0.8, 1, 1);
            string fg = header ? "#565F7A" : "#C9CEDD";
            int i = 0;
            foreach (string s in new[] { a, b, c, d, e, f })
            {
                TextBlock t = new TextBlock { Text = s, FontFamily = header ? Ui.Mono : Ui.Body, FontSize = header ? 10 : 12.5,
                    Foreground = Ui.B(i == 1 && best ? "#FFC83D" : fg), FontWeight = (i == 1 && !header) ? FontWeights.Bold : FontWeights.Normal };
                Ui.At(g, t, i++);
            }
            // Body rows get a 1-pixel top border as a divider between rows.
            return new Border { Child = g, Padding = new Thickness(0, 8, 0, 8), BorderBrush = Ui.B("#141A2A"), BorderThickness = new Thickness(0, header ? 0 : 1, 0, 0) };
        }
    }
}
