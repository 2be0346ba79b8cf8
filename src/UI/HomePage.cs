/*
 * Builds the dashboard page as one vertical stack: a header with a warm-up button, a top row
 * pairing the skill ring and rank card with a two-by-two grid of quick stats, a bottom row of
 * per-category skill bars beside the latest completed rounds, and a closing usage tip. Time-based
 * figures all read App.State.History against one captured time. A negative rating means no data
 * anywhere on the page and is drawn as an empty ring or bar. UniformGrid2 places the four stat
 * cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Crimson.Aim.Core;
using Crimson.Kit;

namespace Crimson.Aim.UI
{
	public static class HomePage
	{
		public static FrameworkElement Build(Shell shell)
		{
			History h = App.State.History;
			// Captured once so the streak, today's minutes and every rating are computed against
			// the same instant.
			DateTime now = DateTime.Now;
			StackPanel s = new StackPanel();
			// let the player play a short warm-up with a popular mix, no menu-hopping
			string[] warm = Scenarios.Warmup(App.State.Premium);
			s.Children.Add(Ui.Header("Dashboard", "Train every day", "A few minutes before you play is enough. Your sensitivity is copied 1:1 from your game.", Ui.Btn("START WARM-UP", "Primary", () => { AimShell.Play(warm, true); }, "flame")));
			// ---- top: skill ring + rank ----
			Grid top = Ui.Columns(18, 1.25, 1);
			s.Children.Add(top);
			double overall = Skill.Overall(h, now);
			var rank = Skill.Rank(overall);
			Grid rankRow = Ui.Columns(22, -170, 1);
			// A negative overall draws an empty ring labelled "-"; otherwise the fill is
			// overall/100, e.g. 72.4 gives 0.724 and the label "72".
			Ui.At(rankRow, Charts.Ring(overall < 0 ? 0 : overall / 100.0, overall < 0 ? "-" : overall.ToString("0"), "SKILL", 160, rank.Color), 0, 0);
			StackPanel rankText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
			rankText.Children.Add(Ui.Kicker("Your rank"));
			TextBlock rankName = Ui.Title(rank.Name, 34);
			rankName.Foreground = Ui.B(rank.Color);
			rankName.Margin = new Thickness(0, 4, 0, 6);
			rankText.Children.Add(rankName);
			// Points still needed are rank.NextAt minus overall, concatenated without a format
			// string. This branch runs only when there is a rating and the rank is not the top
			// one.
			string next = overall < 0 ? "Play any scenario to get your first rating." : (rank.Name == "Crimson" ? "The highest rank. Keep it by training every week." : "Next rank at " + rank.NextAt + ". You need " + (rank.NextAt - overall) + " more points.");
			rankText.Children.Add(Ui.T(next, 13, "#8A93AD"));
			TextBlock how = Ui.T("Your rating is the average of your best skills from the last 30 days.", 11.5, "#565F7A");
			how.Margin = new Thickness(0, 10, 0, 0);
			rankText.Children.Add(how);
			Ui.At(rankRow, rankText, 1, 0);
			Ui.At(top, Ui.Card(rankRow, 22), 0, 0);
			// ---- quick stats ----
			int streak = h.Streak(now);
			double today = h.MinutesOn(now);
			int done = h.Sessions.Count(x => x.Completed);
			UniformGrid2 stats = new UniformGrid2(2, 14);
			// Only a streak of exactly 1 is singular: 0 shows "0 days", 1 shows "1 day", 5 shows
			// "5 days".
			stats.Add(Charts.Stat("Streak", streak + (streak == 1 ? " day" : " days"), streak > 0 ? "Train today to keep it going" : "Play a round to start one", streak > 0 ? "#FFB020" : "#F2F4FA", "flame"));
			stats.Add(Charts.Stat("Today", today.ToString("0") + " min", "Time trained today", "#F2F4FA", "clock"));
			stats.Add(Charts.Stat("Rounds", done.ToString("N0"), "All time", "#F2F4FA", "target"));
			// Unplayed categories carry negative values and are filtered out. If none remain,
			// FirstOrDefault yields a default KeyValuePair whose Key is null, which the next line
			// tests to show "-" and "Play to find out".
			var best = Skill.Categories(h, now).Where(k => k.Value >= 0).OrderByDescending(k => k.Value).FirstOrDefault();
			stats.Add(Charts.Stat("Best skill", best.Key ?? "-", best.Key == null ? "Play to find out" : best.Value + "/100", best.Key == null ? "#F2F4FA" : AimShell.CategoryColor(best.Key), "star"));
			Ui.At(top, stats.Panel, 1, 0);
			// ---- skill bars + recent ----
			Grid bottom = Ui.Columns(18, 1, 1.25);
			bottom.Margin = new Thickness(0, 18, 0, 0);
			s.Children.Add(bottom);
			StackPanel bars = new StackPanel();
			bars.Children.Add(Ui.SectionTitle("chart", "Skill profile", "Your best rating in each skill (0-100)."));
			var cat = Skill.Categories(h, now);
			foreach (string c in Scenarios.Categories)
			{
				double v = cat[c];
				// The first scenario in this category names what to play when the category has no
				// rating yet.
				Scenario src = Scenarios.All().First(sc => sc.Category == c);
				bars.Children.Add(Charts.Bar(c, v < 0 ? 0 : v / 100.0, v < 0 ? "play " + src.Name : v.ToString("0"), AimShell.CategoryColor(c)));
			}
			Ui.At(bottom, Ui.Card(bars, 20), 0, 0);
			StackPanel recent = new StackPanel();
			recent.Children.Add(Ui.SectionTitle("list", "Recent rounds", null));
			// The six newest completed rounds; unfinished sessions are excluded here just as in
			// the Rounds count.
			List<SessionResult> rec = h.Sessions.Where(x => x.Completed).OrderByDescending(x => x.Time).Take(6).ToList();
			if (rec.Count == 0)
			{
				// With no completed rounds the list is empty, so the loop below adds nothing and
				// only this prompt and button appear.
				recent.Children.Add(Ui.T("Nothing yet. Start with the warm-up: Gridshot, Strafe Tracking and " + (App.State.Premium ? "Spidershot." : "Microflick."), 13, "#7B8499"));
				Button start = Ui.Btn("START WARM-UP", "Ghost", () => { AimShell.Play(warm, true); }, "play");
				start.HorizontalAlignment = HorizontalAlignment.Left;
				start.Margin = new Thickness(0, 14, 0, 0);
				recent.Children.Add(start);
			}
			foreach (SessionResult r in rec)
			{
				Scenario sc = Scenarios.Create(r.Scenario);
				// Rounds whose stored scenario no longer yields a Scenario are dropped from the
				// list rather than drawn.
				if (sc == null) continue;
				// The badge shows only when Best returns this very result.
				bool pb = h.Best(r.Scenario) == r;
				// the badge sits next to the score in the right-docked column
				DockPanel cells = new DockPanel();
				StackPanel scoreBox = new StackPanel { Orientation = Orientation.Horizontal };
				DockPanel.SetDock(scoreBox, Dock.Right);
				if (pb)
				{
					Border badge = Ui.Badge("BEST", "#FFC83D");
					badge.Margin = new Thickness(0, 0, 10, 0);
					scoreBox.Children.Add(badge);
				}
				scoreBox.Children.Add(new TextBlock { Text = r.Score.ToString("N0"), FontFamily = Ui.Display, FontSize = 18, FontWeight = FontWeights.Bold, Foreground = Ui.B("#FFFFFF"), VerticalAlignment = VerticalAlignment.Center, MinWidth = 70, TextAlignment = TextAlignment.Right });
				// Added first so it takes the right edge; the icon then docks left by default and
				// the info stack, added last, fills the space between.
				cells.Children.Add(scoreBox);
				// Prefixes the category colour's digits with "14", e.g. "#FF3355" becomes
				// "#14FF3355"; in WPF's eight-digit form the first pair is alpha, giving a faint
				// tint of the same colour.
				Border mark = new Border { Width = 32, Height = 32, CornerRadius = new CornerRadius(8), Background = Ui.B("#14" + AimShell.CategoryColor(sc.Category).TrimStart('#')), Child = Ui.Icon(sc.Icon, 16, AimShell.CategoryColor(sc.Category)), Margin = new Thickness(0, 0, 12, 0) };
				cells.Children.Add(mark);
				StackPanel info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
				info.Children.Add(Ui.T(sc.Name, 13.5, "#F2F4FA", FontWeights.SemiBold));
				// Accuracy is a fraction, so 0.873 renders as "87% accuracy".
				info.Children.Add(Ui.T((r.Accuracy * 100).ToString("0") + "% accuracy  ·  " + AimShell.Ago(r.Time), 11.5, "#7B8499"));
				cells.Children.Add(info);
				recent.Children.Add(new Border { Child = cells, Padding = new Thickness(0, 9, 0, 9), BorderBrush = Ui.B("#141A2A"), BorderThickness = new Thickness(0, 1, 0, 0) });
			}
			Ui.At(bottom, Ui.Card(recent, 20), 1, 0);
			DockPanel help = new DockPanel();
			FrameworkElement ico = Ui.Icon("info", 18, "#29E3FF");
			ico.Margin = new Thickness(0, 0, 14, 0);
			help.Children.Add(ico);
			help.Children.Add(Ui.T("How to use it: set your game sensitivity once under Sensitivity & Crosshair. Warm up 5-10 minutes before you play, and do longer sessions 3-4 times a week. Keep the same sensitivity: muscle memory needs it.", 12.5, "#A8AFC4"));
			Border howBox = Ui.Card(help, 16);
			howBox.Margin = new Thickness(0, 18, 0, 0);
			s.Children.Add(howBox);
			return s;
		}
	}
}

namespace Crimson.Aim.UI
{
	// grid of equally sized columns, filled row by row, with gaps between cells
	public sealed class UniformGrid2
	{
		/// <summary>
		/// Number of logical columns; physical grid columns are twice this minus one because gap
		/// columns sit between them.
		/// </summary>
		private readonly int cols;
		private readonly double gap;
		/// <summary>
		/// Count of elements added so far; it alone decides the next cell.
		/// </summary>
		private int n;
		public readonly Grid Panel = new Grid();
		/// <summary>
		/// For 2 columns and gap 14 this creates star, 14 px, star, so logical column c lands on
		/// grid column c*2.
		/// </summary>
		public UniformGrid2(int columns, double gap) { cols = columns; this.gap = gap; for (int i = 0; i < columns; i++) { if (i > 0) Panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(gap) }); Panel.ColumnDefinitions.Add(new ColumnDefinition()); } }
		/// <summary>
		/// Rows grow on demand, with a gap row inserted before every row after the first. Four
		/// cells in two columns yield rows auto, gap, auto: the third cell (n=2, row 1) finds 1
		/// row, which is not past index 2, and appends a gap row plus an auto row.
		/// </summary>
		public void Add(FrameworkElement el) { int row = n / cols, col = n % cols; while (Panel.RowDefinitions.Count <= row * 2) { if (Panel.RowDefinitions.Count > 0) Panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(gap) }); Panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); } Grid.SetRow(el, row * 2); Grid.SetColumn(el, col * 2); Panel.Children.Add(el); n++; }
	}
}
