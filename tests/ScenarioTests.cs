/*
 * Tests scenario behaviour by stepping each scenario's clock and firing rays from the origin. A
 * theory runs once per catalogue id and checks that a shot at a live target scores. The facts
 * check catalogue lookups and the scoring rules, with worked numbers, for grid clicking, tracking
 * damage, cover, expiring reaction targets and switching waves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crimson.Aim.Core;
using Xunit;

namespace Crimson.Aim.Tests
{
    public class ScenarioTests
    {
        /// <summary>
        /// One row per catalogue id, so the theory runs once for each scenario.
        /// </summary>
        public static IEnumerable<object[]> Ids => Scenarios.Ids.Select(id => new object[] { id });

        /// <summary>
        /// Rays start at the origin, and p only sets the direction.
        /// </summary>
        static Ray At(Vec3 p) => new Ray(Vec3.Zero, p);

        /// <summary>Runs the clock until a target is out, then a fifth of a second more.</summary>
        static Target Live(Scenario s)
        {
            // Waits at most 600 steps of 1/60 s, ten seconds, for a first target; First then
            // throws if none is alive.
            for (int i = 0; i < 600 && s.Targets.Count == 0; i++) s.Tick(1.0 / 60);
            for (int i = 0; i < 12; i++) s.Tick(1.0 / 60);
            return s.Targets.First(t => t.Alive);
        }

        [Theory, MemberData(nameof(Ids))]
        public void EachScenarioScoresAShotOnItsTarget(string id)
        {
            var s = Scenarios.Create(id);
            Assert.Equal(id, s.Id);
            s.Begin(7);
            Assert.True(s.Fire(At(Live(s).Centre)));
            Assert.Equal((1, 1), (s.Shots, s.Hits));
            Assert.True(s.Score > 0);
            // After one hit, the result's score matches the live score.
            Assert.Equal(s.Score, s.Result(60, 40, true).Score, 0);
        }

        [Fact]
        public void CatalogueNamesAndFreeWarmup()
        {
            // grid5 resolves to gridshot, while grid11 and unknown names give null rather than a
            // scenario.
            Assert.Equal("gridshot", Scenarios.Create("grid5").Id);
            Assert.Null(Scenarios.Create("grid11"));
            Assert.Null(Scenarios.Create("nope"));
            // Every warmup id for a non-premium player is a free scenario.
            Assert.All(Scenarios.Warmup(false), id => Assert.False(Scenarios.Create(id).Premium));
        }

        [Fact]
        public void ClicksScoreSpeedAndAccuracy()
        {
            var s = new GridShot(5);
            s.Begin(3);
            // At once: 100 and the whole speed bonus of 50; the grid fills up again.
            Assert.True(s.Fire(At(s.Targets[0].Pos)));
            Assert.Equal((150.0, 1, 3), (s.Score, s.Kills, s.Targets.Count(t => t.Alive)));
            // A second later the bonus is 50 × (1.6 − 1) / (1.6 − 0.45) = 26.
            s.Tick(1.0);
            Assert.True(s.Fire(At(s.Targets[0].Pos)));
            Assert.False(s.Fire(At(new Vec3(0, 10, 1))));
            // 150 + 126 = 276: the missed shot counts as a shot but adds no points.
            Assert.Equal(276.0, s.Score);
            // Two hits in three shots: 276 × (0.6 + 0.4 × 2/3).
            Assert.Equal(239, s.FinalScore);
            // Accuracy is kept to four places, so 2/3 gives 0.6667.
            Assert.Equal(0.6667, s.Result(60, 40, true).Accuracy);
        }

        [Fact]
        public void TrackingScoresDamageUntilTheKill()
        {
            var s = Scenarios.Create("strafe");
            s.Begin(5);
            var bot = s.Targets.Single();
            s.Fire(At(bot.Centre));
            s.Fire(At(bot.Head));
            // A body hit takes 20 and a head hit 30, so 100 HP falls to 50.
            Assert.Equal((50.0, 1, 0), (bot.Hp, s.Headshots, s.Kills));
            for (int i = 0; i < 3; i++) s.Fire(At(bot.Centre));
            // 20 + 30 + 20 + 20 + 20 of damage, then 100 + 20 for the kill; no accuracy scaling.
            Assert.Equal((230.0, 1), (s.Score, s.Kills));
            s.Fire(At(new Vec3(0, 10, 1)));
            // Six shots with five hits still leave the score at 230.
            Assert.Equal(230, s.FinalScore);
            // The killed bot is replaced by a new live one.
            Assert.NotSame(bot, s.Targets.Single(t => t.Alive));
        }

        [Fact]
        public void CoverSwallowsShotsAtAHiddenBot()
        {
            var s = Scenarios.Create("peek");
            s.Begin(9);
            while (s.Targets.Count == 0) s.Tick(1.0 / 60);
            // The shot aims at the target's centre yet misses while the target is hidden, and it
            // still counts as a shot.
            Assert.False(s.Fire(At(s.Targets[0].Centre)));
            Assert.Equal((1, 0), (s.Shots, s.Hits));
        }

        [Fact]
        public void AnExpiredTargetCountsAsAMissAndAHitGivesTheReaction()
        {
            var s = Scenarios.Create("reflex");
            s.Begin(4);
            while (s.Targets.Count == 0) s.Tick(1.0 / 60);
            s.Tick(1.0);
            // Left alone for a second, the target expires, and the expiry counts against accuracy
            // like a missed shot.
            Assert.Equal((1, 0.0), (s.Expired, s.Accuracy));
            Assert.Contains(s.Events, e => e.Miss);
            while (s.Targets.Count == 0) s.Tick(0.01);
            s.Tick(0.1);
            Assert.True(s.Fire(At(s.Targets[0].Pos)));
            Assert.Equal(100, s.Result(60, 40, true).ReactionMs);
            // A hit 0.1 s after the target appears reads as 100 ms, and one hit against one expiry
            // gives an accuracy of 0.5.
            Assert.Equal(0.5, s.Accuracy);
        }

        [Fact]
        public void FastSwitchesEarnABonusAndANewWaveFollows()
        {
            var s = Scenarios.Create("switch");
            s.Begin(2);
            var wave = s.Targets.ToList();
            void Down(Target t) { while (t.Alive) s.Fire(At(t.Pos)); }
            Down(wave[0]);
            Down(wave[1]);
            // Three hits of 20, then 120 for each kill, and 30 for the quick switch.
            Assert.Equal(390.0, s.Score);
            s.Tick(1.0);
            Down(wave[2]);
            // The third target, downed a second later, adds only its own 180, with no switch
            // bonus.
            Assert.Equal(570.0, s.Score);
            // Three fresh targets, none of them from the first wave, make up the new wave.
            Assert.Equal(3, s.Targets.Count(t => t.Alive && !wave.Contains(t)));
        }
    }
}
