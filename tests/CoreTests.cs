/*
 * Tests the core rules against exact expected values on fixed inputs. It covers sensitivity
 * conversion through centimetres per turn, skill ratings from recent finished runs and the rank
 * thresholds. It also covers the history's streak, minutes, best score and size cap, the repair of
 * bad settings, and ray hits on spheres, capsules and boxes along with the view-angle helpers.
 */
using System;
using System.Linq;
using Crimson.Aim.Core;
using Xunit;

namespace Crimson.Aim.Tests
{
    public class SensTests
    {
        [Fact]
        public void ConvertsThroughCentimetres()
        {
            // Valorant 0.35 at 800 DPI: 0.0245° a count, 46.65 cm a turn; the same in CS2 is 1.114.
            Assert.Equal(46.65, Sens.Cm360("valorant", 0.35, 800), 2);
            // With cm as the target, Convert returns the turn distance itself, so it agrees with
            // Cm360.
            Assert.Equal(1.114, Sens.Convert("valorant", 0.35, 800, "cs2"), 3);
            Assert.Equal(46.65, Sens.Convert("valorant", 0.35, 800, "cm"), 2);
            // The player's own cm/360 carries straight across.
            Assert.Equal(40, Sens.Cm360("cm", 40, 800), 6);
            // A sensitivity of zero gives 0 cm rather than an infinite turn.
            Assert.Equal(0, Sens.Cm360("cs2", 0, 800));
            // The expected value equals 2·atan(tan(51.5°) × 9/16), which is 103° across a 16:9
            // frame.
            Assert.Equal(70.53, Sens.VerticalFov(103), 2);
        }
    }

    public class SkillTests
    {
        /// <summary>
        /// When is written in the sortable "s" pattern, for example 2026-06-01T12:00:00.
        /// </summary>
        static SessionResult Run(string id, int score, double seconds, DateTime when, bool completed = true) =>
            new SessionResult { Scenario = id, Score = score, Seconds = seconds, When = when.ToString("s"), Completed = completed };

        [Fact]
        public void RatesTheBestRecentRunsAgainstThePro()
        {
            // A fixed now keeps the age checks independent of the real clock.
            var now = new DateTime(2026, 6, 1, 12, 0, 0);
            var micro = Scenarios.Create("microflick");
            var h = new History();
            // -1 stands for no rating, here because the history is empty.
            Assert.Equal(-1, Skill.Rating(h, micro, now));
            // Too short, too old, or not finished: none of them count.
            h.Add(Run("microflick", 90000, 15, now));
            // A run 31 days before now already falls outside the counted window.
            h.Add(Run("microflick", 90000, 60, now.AddDays(-31)));
            h.Add(Run("microflick", 90000, 60, now, false));
            Assert.Equal(-1, Skill.Rating(h, micro, now));
            // Half a minute at the pro's pace per minute rates 95.
            h.Add(Run("microflick", 11500, 30, now));
            Assert.Equal(95, Skill.Rating(h, micro, now));
            // microflick's rating shows up under Precision, while Tracking, with no counted run,
            // reports -1.
            var cats = Skill.Categories(h, now);
            Assert.Equal(95, cats["Precision"]);
            Assert.Equal(-1, cats["Tracking"]);
            // Overall stays at 95, so unrated categories are left out rather than pulling it down.
            Assert.Equal(95, Skill.Overall(h, now));
        }

        [Fact]
        public void RanksByThresholds()
        {
            Assert.Equal(("Unranked", "#8A93AD", 0), Skill.Rank(-1));
            // 19.5 stays Bronze with the next rank at 20, so the rating is not rounded up before
            // the thresholds are compared.
            Assert.Equal(("Bronze", 20), (Skill.Rank(19.5).Name, Skill.Rank(19.5).NextAt));
            Assert.Equal(("Platinum", 63), (Skill.Rank(50).Name, Skill.Rank(50).NextAt));
            // The top rank reports 100 as its next mark.
            Assert.Equal(("Crimson", 100), (Skill.Rank(99).Name, Skill.Rank(99).NextAt));
        }
    }

    public class HistoryTests
    {
        static SessionResult Run(DateTime when, double seconds = 60, bool completed = true, int score = 100) =>
            new SessionResult { Scenario = "gridshot", When = when.ToString("s"), Seconds = seconds, Completed = completed, Score = score };

        [Fact]
        public void StreakCountsDaysInARowFromTodayOrYesterday()
        {
            var today = new DateTime(2026, 6, 10, 20, 0, 0);
            var h = new History();
            // Finished runs 1, 2 and 4 days back: the gap at day 3 stops the count at 2, and
            // today's unfinished run does not start it.
            foreach (int back in new[] { 1, 2, 4 }) h.Add(Run(today.AddDays(-back)));
            h.Add(Run(today, completed: false));
            Assert.Equal(2, h.Streak(today));
            // A finished run today extends the streak to 3.
            h.Add(Run(today.AddHours(-1)));
            Assert.Equal(3, h.Streak(today));
            // Three days later neither that day nor the day before has a run, so the streak is 0.
            Assert.Equal(0, h.Streak(today.AddDays(3)));
        }

        [Fact]
        public void MinutesCountUnfinishedRoundsButBestDoesNot()
        {
            var day = new DateTime(2026, 6, 10, 9, 0, 0);
            var h = new History();
            h.Add(Run(day, 60, true, 500));
            h.Add(Run(day.AddHours(1), 30, false, 900));
            h.Add(Run(day.AddDays(-1), 600));
            // 60 s plus the unfinished 30 s gives 1.5 minutes; the 600 s from the previous day are
            // left out.
            Assert.Equal(1.5, h.MinutesOn(day));
            // Best skips the unfinished 900, and an id with no runs gives null.
            Assert.Equal(500, h.Best("gridshot").Score);
            Assert.Null(h.Best("strafe"));
        }

        [Fact]
        public void KeepsTheNewest5000()
        {
            var h = new History();
            // Scores 0 to 5002 are added oldest first; the three oldest are dropped, so the list
            // starts at score 3.
            for (int i = 0; i < 5003; i++) h.Add(Run(DateTime.Today, score: i));
            Assert.Equal(5000, h.Sessions.Count);
            Assert.Equal(3, h.Sessions[0].Score);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void RepairPutsEveryBadValueBack()
        {
            var s = new AimSettings
            {
                Game = "nope", Sensitivity = double.NaN, Dpi = 50, Fov = 200, Crosshair = null, Volume = 150,
                Duration = 61, Weapon = "bow", Arena = "moon", TargetColor = "",
            };
            s.Repair();
            // Every field listed, and the missing crosshair, come back with the values asserted
            // here.
            Assert.Equal(("fortnite", 8.0, 800, 80.0), (s.Game, s.Sensitivity, s.Dpi, s.Fov));
            Assert.Equal((100, 60, "standard", "night", "#FF2D4B"), (s.Volume, s.Duration, s.Weapon, s.Arena, s.TargetColor));
            Assert.NotNull(s.Crosshair);

            var cs = new AimSettings { Game = "cs2", Sensitivity = 2, Fov = 20, Duration = 90, Weapon = "smg" };
            cs.Crosshair.Size = 99; cs.Crosshair.Thickness = 0;
            cs.Repair();
            // A bad FOV takes the chosen game's own; good values stay.
            Assert.Equal((106.26, 2.0, 90, "smg"), (cs.Fov, cs.Sensitivity, cs.Duration, cs.Weapon));
            // Crosshair size 99 and thickness 0 come back as 30 and 1.
            Assert.Equal((30, 1), (cs.Crosshair.Size, cs.Crosshair.Thickness));
        }
    }

    public class GeometryTests
    {
        /// <summary>
        /// The direction has length 5, yet the hits below are world distances (9 to a sphere
        /// centred at z -10), so results do not scale with the direction's length.
        /// </summary>
        static readonly Ray Ahead = new Ray(Vec3.Zero, new Vec3(0, 0, -5));

        [Fact]
        public void SphereGivesTheNearSideOrTheExitFromInside()
        {
            Assert.Equal(9, M.HitSphere(Ahead, new Vec3(0, 0, -10), 1), 9);
            // From inside the sphere, the hit is the exit, one radius away.
            Assert.Equal(1, M.HitSphere(Ahead, Vec3.Zero, 1), 9);
            // A sphere behind the ray is a miss, shown as -1, as is one whose centre lies 2 off
            // the line with a radius of 1.
            Assert.Equal(-1, M.HitSphere(Ahead, new Vec3(0, 0, 10), 1));
            Assert.Equal(-1, M.HitSphere(Ahead, new Vec3(2, 0, -10), 1));
        }

        [Fact]
        public void CapsuleHitsItsWallAndItsRoundedEnds()
        {
            // The expected hits fit a capsule at x 0 and z -10, spanning y -1 to 1 with radius
            // 0.5, so the wall is met at 10 - 0.5.
            Assert.Equal(9.5, M.HitCapsule(Ahead, 0, -10, -1, 1, 0.5), 9);
            // Above the wall, only the top sphere is left: 10 - sqrt(0.25 - 0.09).
            var high = new Ray(new Vec3(0, 1.3, 0), new Vec3(0, 0, -1));
            Assert.Equal(9.6, M.HitCapsule(high, 0, -10, -1, 1, 0.5), 9);
            // At height 2 the ray passes over the top sphere, which reaches only to 1.5.
            Assert.Equal(-1, M.HitCapsule(new Ray(new Vec3(0, 2, 0), new Vec3(0, 0, -1)), 0, -10, -1, 1, 0.5));
            // Straight down onto it: only an end sphere can be met.
            Assert.Equal(2.5, M.HitCapsule(new Ray(new Vec3(0, 4, -10), new Vec3(0, -1, 0)), 0, -10, -1, 1, 0.5), 9);
        }

        [Fact]
        public void BoxGivesTheEntryOrZeroFromInside()
        {
            var min = new Vec3(-1, -1, -12); var max = new Vec3(1, 1, -10);
            Assert.Equal(10, M.HitBox(Ahead, min, max), 9);
            // Unlike the sphere, a ray starting inside the box gives 0, not the exit.
            Assert.Equal(0, M.HitBox(new Ray(new Vec3(0, 0, -11), new Vec3(0, 0, -1)), min, max));
            Assert.Equal(-1, M.HitBox(new Ray(new Vec3(0, 2, 0), new Vec3(0, 0, -1)), min, max));
            // A ray along +X never meets a box that lies along -Z.
            Assert.Equal(-1, M.HitBox(new Ray(Vec3.Zero, new Vec3(1, 0, 0)), min, max));
        }

        [Fact]
        public void LookIsTheInverseOfForward()
        {
            // Yaw 90 turns the view from -Z to +X.
            var f = M.Forward(90, 0);
            Assert.Equal((1, 0, 0), (Math.Round(f.X, 9), Math.Round(f.Y, 9), Math.Round(f.Z, 9)));
            M.Look(M.At(-30, 12, 7), out double yaw, out double pitch);
            Assert.Equal((-30, 12), (Math.Round(yaw, 9), Math.Round(pitch, 9)));
            // -Z and (1, 0, -1) are 45° apart.
            Assert.Equal(45, M.AngleTo(new Vec3(0, 0, -1), new Vec3(1, 0, -1)), 9);
        }
    }
}
