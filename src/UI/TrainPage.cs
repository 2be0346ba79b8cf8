/*
 * Builds the Training page as one vertical stack: a header stating the round length, a warm-up
 * card, a gridshot size picker, a session-setup card, category filter chips, and a three-column
 * grid of the other scenarios. Each choice the user makes here (filter, weapon, round length) is
 * stored first and then triggers shell.Reload, and Build reads the filter and State again each
 * time it runs. Scenarios that State.CanPlay rejects are drawn faded, and clicking them opens the
 * license prompt, which offers a route to the plan page, instead of starting play.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Crimson.Aim.App;
using Crimson.Aim.Core;
using Crimson.Kit;

namespace Crimson.Aim.UI;

// The library: warm-up, gridshot sizes, and the rest, with a session-setup
// card. Scenarios the current plan doesn't cover are shown locked.
public static class TrainPage
{
    public static FrameworkElement Build(Shell shell)
    {
        var panel = new StackPanel();
        // Durations of 60 seconds or more are shown in minutes with at most one decimal, using
        // invariant culture so the separator is always a dot: 90 gives "1.5-minute", 60 gives
        // "1-minute", 45 gives "45-second".
        var len = State.Settings.Duration >= 60 ? (State.Settings.Duration / 60.0).ToString("0.#",System.Globalization.CultureInfo.InvariantCulture) + "-minute" : State.Settings.Duration + "-second";
        panel.Children.Add(Ui.Header("Training", "Scenarios", len + " rounds. Click to shoot; in tracking scenarios hold the mouse like an AR. ESC pauses."));

        var warm = Scenarios.Warmup(State.Premium);
        var warmRow = new DockPanel();
        var warmBtn = Ui.Btn("START WARM-UP", "Primary", () => AimShell.Play(warm, true), icon: "flame");
        DockPanel.SetDock(warmBtn, Dock.Right);
        warmBtn.VerticalAlignment = VerticalAlignment.Center;
        warmRow.Children.Add(warmBtn);
        var icon = new Border {
            Width=46, Height=46, CornerRadius=new CornerRadius(12), Background=Ui.Res("CrimsonGrad"),
            Effect=Ui.Glow("#FF1E3C",16,0.5), Child=Ui.Icon("flame",22,"#FFFFFF"), Margin=new Thickness(0,0,16,0) };
        warmRow.Children.Add(icon);
        var txt = new StackPanel { VerticalAlignment=VerticalAlignment.Center };
        txt.Children.Add(Ui.T("Daily warm-up",16,"#FFFFFF",FontWeights.Bold,Ui.Display));
        // The time estimate adds 7 seconds per scenario to the round length and rounds to whole
        // minutes: three scenarios at 60 s give 3 × 67 / 60 = 3.35, shown as "about 3 min".
        txt.Children.Add(Ui.T(string.Join(", ",warm.Select(i=>Scenarios.Create(i).Name))+"  ·  about "+Math.Round(warm.Length*(State.Settings.Duration+7)/60.0)+" min",12.5,"#8A93AD"));
        warmRow.Children.Add(txt);
        var warmCard = Ui.Card(warmRow,18);
        warmCard.BorderBrush = Ui.B("#5A1A2C");
        panel.Children.Add(warmCard);

        panel.Children.Add(GridshotCard(shell));
        panel.Children.Add(SetupCard(shell));

        var filterRow = new WrapPanel{ Margin=new Thickness(0,22,0,14) };
        // The "All" chip comes first, then one chip per category; IsChecked is set before the
        // Checked handler is attached, so building the page does not fire a reload.
        foreach (var c in new[]{"All"}.Concat(Scenarios.Categories))
        {
            var chip = new RadioButton{ Content=c, Style=Ui.Style("Chip"), IsChecked=(c==filter), Margin=new Thickness(0,0,8,0), GroupName="cat" };
            // The choice is kept in the static filter field, so it survives the reload that
            // rebuilds the page.
            chip.Checked += (_,__) => { filter=c; shell.Reload(); };
            filterRow.Children.Add(chip);
        }
        panel.Children.Add(filterRow);

        var grid = new UniformGrid2(3, 16);
        // Gridshot ids are left out here because GridshotCard already shows them.
        foreach (var s in Scenarios.All().Where(x => !Scenarios.GridIds.Contains(x.Id) && (filter=="All" || x.Category==filter))) grid.Add(Card(s));
        panel.Children.Add(grid.Panel);
        return panel;
    }

    // The gridshot exists in many grid sizes; each is its own drill with its
    // own best score, so they live together in one picker.
    static FrameworkElement GridshotCard(Shell shell)
    {
        var card = new StackPanel();
        card.Children.Add(Ui.SectionTitle("tiles", "Gridshot", "Pick your grid — bigger grids mean wider flicks. Each size tracks its own best and progress."));
        var row = new WrapPanel();
        foreach (var id in Scenarios.GridIds)
        {
            // The grid size is parsed from the scenario name: the second space-separated word, up
            // to the '×'. For example, "Gridshot 5×5" gives "5×5" and then 5. A name in another
            // shape makes this throw.
            var n = int.Parse(Scenarios.Create(id).Name.Split(' ')[1].Split('×')[0]);
            var locked = !State.CanPlay(id);
            var best = State.History.Best(id);
            var inner = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            inner.Children.Add(new TextBlock { Text = n+"×"+n, FontFamily=Ui.Display, FontSize=22, FontWeight=FontWeights.Bold,
                Foreground=Ui.B("#FFFFFF"), HorizontalAlignment=HorizontalAlignment.Center });
            // A stored best always shows its score. Without one, a locked size reads "Premium" and
            // an unlocked one reads "no best".
            inner.Children.Add(new TextBlock { Text = best==null ? (locked ? "Premium" : "no best") : best.Score.ToString("N0"),
                FontFamily=Ui.Mono, FontSize=10.5, Foreground=Ui.B(best==null?"#565F7A":"#2BF5A0"),
                HorizontalAlignment=HorizontalAlignment.Center, Margin=new Thickness(0,3,0,0) });
            var tile = new Button { Content = inner, Style = Ui.Style("Ghost"), Width=112, Height=78,
                Margin=new Thickness(0,0,10,10), Opacity = locked ? 0.7 : 1 };
            // A locked tile opens the license prompt, whose action goes to the plan page; an open
            // tile starts a session with only this grid size and no warm-up flag.
            tile.Click += (_,__) => Ui.Safe(() => { if (locked) LicenseUi.Locked("Gridshot "+n+"×"+n, () => shell.Go("plan")); else AimShell.Play(new[]{id}, false); });
            row.Children.Add(tile);
        }
        card.Children.Add(row);
        return Ui.Card(card,18);
    }

    // Session setup: weapon (what your hand learned in-game) and duration.
    static FrameworkElement SetupCard(Shell shell)
    {
        var s = State.Settings;
        var card = new StackPanel { Margin = new Thickness(0,16,0,0) };
        card.Children.Add(Ui.SectionTitle("crosshair", "Session setup", "Matched to Fortnite — same sens, and a weapon feel that sizes the targets like that gun."));
        card.Children.Add(Ui.T("WEAPON",10.5,"#7B8499",FontWeights.Bold,Ui.Mono));
        var wrow = new WrapPanel { Margin=new Thickness(0,8,0,14) };
        foreach (var w in GameWeapon.All)
        {
            var chip = new RadioButton { Content=w.Name, Style=Ui.Style("Chip"), IsChecked=(s.Weapon==w.Key),
                Margin=new Thickness(0,0,8,8), GroupName="wpn", ToolTip=w.Note };
            // Picking a weapon updates the settings, saves them at once, and reloads the page so
            // every card is rebuilt with the new value.
            chip.Checked += (_,__) => { s.Weapon=w.Key; State.SaveSettings(); shell.Reload(); };
            wrow.Children.Add(chip);
        }
        card.Children.Add(wrow);
        card.Children.Add(Ui.T("ROUND LENGTH",10.5,"#7B8499",FontWeights.Bold,Ui.Mono));
        var drow = new WrapPanel { Margin=new Thickness(0,8,0,0) };
        foreach (var d in new[]{60,120,180,300,420,600})
        {
            // Every listed length is a whole number of minutes, so integer division labels them
            // exactly, for example 420 becomes "7 min". A stored duration outside this list leaves
            // no chip checked.
            var chip = new RadioButton { Content=(d/60)+" min", Style=Ui.Style("Chip"), IsChecked=(s.Duration==d), Margin=new Thickness(0,0,8,0), GroupName="dur" };
            chip.Checked += (_,__) => { s.Duration=d; State.SaveSettings(); shell.Reload(); };
            drow.Children.Add(chip);
        }
        card.Children.Add(drow);
        return Ui.Card(card,18);
    }

    static FrameworkElement Card(Scenario s)
    {
        var play = State.CanPlay(s.Id);
        var col = AimShell.CategoryColor(s.Category);
        var c = new DockPanel();
        var head = new DockPanel { Margin = new Thickness(0,0,0,14) };
        var badge = Ui.Badge(s.Category.ToUpperInvariant(), col);
        DockPanel.SetDock(badge, Dock.Right);
        head.Children.Add(badge);
        // The category colour is assumed to be "#RRGGBB"; putting a hex alpha byte in front of it
        // gives a faint fill ("#16") and a stronger outline ("#40") in the same hue.
        head.Children.Add(new Border {
            Width=40, Height=40, CornerRadius=new CornerRadius(10),
            Background=Ui.B("#16"+col.TrimStart('#')), BorderBrush=Ui.B("#40"+col.TrimStart('#')), BorderThickness=new Thickness(1),
            Child=Ui.Icon(s.Icon, 20, col), HorizontalAlignment=HorizontalAlignment.Left });
        DockPanel.SetDock(head, Dock.Top);
        c.Children.Add(head);
        var title = new StackPanel { Orientation=Orientation.Horizontal, Margin=new Thickness(0,0,0,6) };
        title.Children.Add(Ui.T(s.Name,17,"#FFFFFF",FontWeights.Bold,Ui.Display));
        if (!s.Premium) { var tag = Ui.Badge("FREE","#2BF5A0"); tag.Margin=new Thickness(10,0,0,0); title.Children.Add(tag); }
        DockPanel.SetDock(title, Dock.Top);
        c.Children.Add(title);

        var foot = new DockPanel { Margin = new Thickness(0,16,0,0) };
        var best = State.History.Best(s.Id);
        // Card takes no shell parameter, so the unlock path reaches the plan page through
        // Shell.Current.
        var go = play ? Ui.Btn("PLAY","Primary", () => AimShell.Play(new[]{s.Id}, false), icon:"play")
                      : Ui.Btn("UNLOCK","Ghost", () => LicenseUi.Locked(s.Name, () => Shell.Current.Go("plan")), icon:"lock");
        go.Padding = new Thickness(16,8,16,8);
        DockPanel.SetDock(go, Dock.Right);
        foot.Children.Add(go);
        var bestStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        bestStack.Children.Add(new TextBlock { Text="BEST", FontFamily=Ui.Mono, FontSize=10, Foreground=Ui.B("#565F7A") });
        bestStack.Children.Add(new TextBlock { Text = best==null?"-":best.Score.ToString("N0"), FontFamily=Ui.Display, FontSize=20, FontWeight=FontWeights.Bold, Foreground=Ui.B(best==null?"#565F7A":"#FFFFFF") });
        foot.Children.Add(bestStack);
        DockPanel.SetDock(foot, Dock.Bottom);
        c.Children.Add(foot);

        var desc = Ui.T(s.Blurb,12.5,"#8A93AD");
        desc.LineHeight = 18;
        c.Children.Add(desc);
        var card = Ui.Card(c,18);
        card.MinHeight = 236;
        if (!play) card.Opacity = 0.78;
        return card;
    }

    /// <summary>
    /// Starts as "All" and lasts for the whole process, because it is static and is never reset on
    /// rebuild.
    /// </summary>
    static string filter = "All";
}
