using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Crimson.Aim.App;
using Crimson.Aim.Core;
using Crimson.Aim.Engine;
using Crimson.Kit;

namespace Crimson.Aim.UI
{
    /// <summary>What the pages share: starting the game, and how categories, times and numbers are shown.</summary>
    public static class AimShell
    {
        /// <summary>Plays a list of scenarios in the game window; the results are saved when it ends.</summary>
        public static void Play(string[] ids, bool warmup)
        {
            var ui = Application.Current.Dispatcher;
            Game.Start(new GameRequest
            {
                Scenarios = ids,
                Settings = State.Settings,
                Warmup = warmup,
                Bests = ids.Distinct().ToDictionary(id => id, id => State.History.Best(id)?.Score ?? 0),
                // The game calls back on its own thread; the history and the pages belong to the UI thread.
                Done = results => ui.Invoke(() => Ui.Safe(() =>
                {
                    foreach (var r in results) State.History.Add(r);
                    State.SaveHistory();
                    Refresh();
                })),
                Failed = message => ui.Invoke(() =>
                    MessageBox.Show(message, "Crimson Aim Trainer", MessageBoxButton.OK, MessageBoxImage.Warning)),
            });
        }

        public static string CategoryColor(string category)
        {
            switch (category)
            {
                case "Flicking": return "#FF2D4B";
                case "Tracking": return "#29E3FF";
                case "Precision": return "#2BF5A0";
                case "Reaction": return "#FFC83D";
                case "Switching": return "#C38BFF";
                default: return "#8A93AD";
            }
        }

        /// <summary>How long ago a time was, the way a person says it: "5 min ago", "yesterday".</summary>
        public static string Ago(DateTime time)
        {
            var now = DateTime.Now;
            var span = now - time;
            if (span.TotalMinutes < 1) return "just now";
            if (span.TotalMinutes < 60) return (int)span.TotalMinutes + " min ago";
            if (time.Date == now.Date) return (int)span.TotalHours + " h ago";
            if (time.Date == now.Date.AddDays(-1)) return "yesterday";
            if (span.TotalDays < 7) return (int)Math.Ceiling((now.Date - time.Date).TotalDays) + " days ago";
            return time.ToString("d MMM", CultureInfo.InvariantCulture);
        }

        /// <summary>A number as typed in a game's settings: a dot for the decimals and no trailing zeros.</summary>
        public static string Fmt(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);

        public static void Refresh() => Shell.Current?.Reload();
    }

    public static class LicenseUi
    {
        /// <summary>Tells that a scenario is part of Premium and offers the plan page.</summary>
        public static void Locked(string name, Action goToPlan) =>
            Dialogs.Confirm(name + " is part of Premium",
                "Your plan is Free. " + name + " and every other Premium scenario come with Premium.",
                "SEE PLANS", false, goToPlan);
    }

    /// <summary>The plan page: which plan is in use, and what Premium holds.</summary>
    public static class PlanPage
    {
        public static FrameworkElement Build(Shell shell)
        {
            var page = new StackPanel();
            page.Children.Add(Ui.Header("Plan", State.Premium ? "Premium" : "Free", State.Premium
                ? "Every scenario is open to you."
                : "Free holds the scenarios marked FREE. The others below come with Premium."));
            var list = new StackPanel();
            list.Children.Add(Ui.SectionTitle("star", "Premium scenarios", null));
            foreach (var s in Scenarios.All().Where(x => x.Premium))
                list.Children.Add(Ui.Row(s.Name, s.Category, Ui.Badge(State.Premium ? "OPEN" : "PREMIUM", AimShell.CategoryColor(s.Category)), true));
            page.Children.Add(Ui.Card(list));
            return page;
        }
    }
}
