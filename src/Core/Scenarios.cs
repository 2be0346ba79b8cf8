/*
 * Implements the concrete exercises on top of Scenario. Each one fixes its metadata through
 * overrides, fills the field in Setup, and keeps it filled either from OnKilled, which replaces a
 * dead target, or from Update, which spawns after a countdown once the field is empty. Click
 * exercises use the base one-shot OnHit with their own speed-bonus band. TrackingScenario routes
 * hits through Damage instead, so targets with hit points wear down under held fire, and Auto
 * removes the accuracy factor from the final score. Movement comes from Move overrides, several of
 * them built on the base Strafe helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crimson.Aim.Core
{
    /// <summary>Clicking: keep a steady number of targets alive on a grid.</summary>
    public sealed class GridShot : Scenario
    {
        /// <summary>
        /// n is the grid side, and active is how many targets stay up at once.
        /// </summary>
        private readonly int n, active;
        private const double Gap = 1.25, Dist = 10;
        /// <summary>
        /// Size is held to 3..10, and active is 60% of n rounded; n=3 gives 2, n=5 gives 3 and n=10
        /// gives 6.
        /// </summary>
        public GridShot(int size) { n = Math.Max(3, Math.Min(10, size)); active = (int)M.Clamp(Math.Round(n * 0.6), 2, 6); }
        /// <summary>
        /// Mirrors Scenarios.Create so that size 5 round-trips as "gridshot".
        /// </summary>
        public override string Id => n == 5 ? "gridshot" : "grid" + n;
        public override string Name => "Gridshot " + n + "×" + n;
        public override string Category => "Flicking";
        public override string Blurb => n + "×" + n + " grid. Hit targets as fast and accurately as you can — a bigger grid means wider, harder flicks.";
        public override string Icon => "tiles";
        public override bool Premium => n != 5;
        /// <summary>
        /// Places the wall just behind the targets, which sit at depth −Dist.
        /// </summary>
        public override double WallZ => -Dist - 0.6;
        protected override double FastKill => 0.45;
        protected override double SlowKill => 1.6;

        /// <summary>Reference score per minute, scaled by grid size.</summary>
        public override double ProScore => Math.Round(26000 * Math.Pow(5.0 / n, 0.6));

        /// <summary>
        /// An avoid value of −1 excludes no slot.
        /// </summary>
        protected override void Setup() { for (int i = 0; i < active; i++) Add(-1); }

        /// <summary>
        /// Picks a random free cell not held by a live target and not the cell just cleared, so a
        /// replacement never appears where the player just clicked.
        /// </summary>
        private void Add(int avoid)
        {
            var used = new HashSet<int>(Targets.Where(t => t.Alive).Select(t => t.Slot));
            var free = Enumerable.Range(0, n * n).Where(s => !used.Contains(s) && s != avoid).ToList();
            int slot = free[Rng.Next(free.Count)];
            // Column is slot % n and row is slot / n, both centred on the grid; for n=5, slot 7
            // gives x = 0 and y = (1 − 2) × 1.25 + 0.9 = −0.35.
            double x = (slot % n - (n - 1) / 2.0) * Gap;
            double y = (slot / n - (n - 1) / 2.0) * Gap + 0.9;
            // Slot is stored so that later calls to Add can see which cells are taken.
            Spawn(TargetKind.Ball, new Vec3(x, y, -Dist), 0.42).Slot = slot;
        }

        /// <summary>
        /// The killed target is already not alive, so its cell would be free; passing it as avoid
        /// keeps it empty for one spawn.
        /// </summary>
        protected override void OnKilled(Target t) => Add(t.Slot);
    }

    /// <summary>One small target at a time: precise, deliberate flicks.</summary>
    public sealed class Microflick : Scenario
    {
        public override string Id => "microflick";
        public override string Name => "Microflick";
        public override string Category => "Precision";
        public override string Blurb => "One tiny target at a time. Small, exact flicks: precision beats speed here.";
        public override string Icon => "crosshair";
        public override bool Premium => false;
        public override double ProScore => 23000;
        protected override double FastKill => 0.5;
        protected override double SlowKill => 1.8;

        /// <summary>
        /// Exactly one small target is up at any time, and each kill spawns the next.
        /// </summary>
        protected override void Setup() => Add();

        private void Add()
        {
            var p = M.At(Rand(-22, 22), Rand(-6, 12), 12);
            Spawn(TargetKind.Ball, p, 0.16);
        }

        protected override void OnKilled(Target t) => Add();
    }

    /// <summary>Big back-and-forth flicks out to the sides, then back to dead centre.</summary>
    public sealed class Spidershot : Scenario
    {
        /// <summary>
        /// Starts true so the first target appears at the fixed centre point.
        /// </summary>
        private bool centre = true;
        public override string Id => "spidershot";
        public override string Name => "Spidershot 180";
        public override string Category => "Flicking";
        public override string Blurb => "Big flicks out to the side, then back to the middle. Trains wide turns like a third-party fight.";
        public override string Icon => "move";
        public override double ProScore => 23500;
        protected override double FastKill => 0.45;
        protected override double SlowKill => 1.6;

        /// <summary>
        /// Reset here because Begin can run again on the same instance.
        /// </summary>
        protected override void Setup() { centre = true; Add(); }

        private void Add()
        {
            if (centre) { Spawn(TargetKind.Ball, new Vec3(0, 0, -10)); return; }
            // Random side and a magnitude of 15 to 80, passed to M.At.
            double ang = Sign() * Rand(15, 80);
            var p = M.At(ang, Rand(-8, 20), 10);
            Spawn(TargetKind.Ball, p);
        }

        protected override void OnKilled(Target t)
        {
            // Toggled before Add, so targets alternate between centre and side.
            centre = !centre;
            Add();
        }
    }

    /// <summary>Targets appear and vanish quickly: a measure of how fast you can snap.</summary>
    public sealed class ReflexPop : Scenario
    {
        public override string Id => "reflex";
        public override string Name => "Reflex Pop";
        public override string Category => "Reaction";
        public override string Blurb => "Targets pop up and shrink away. React and click before they vanish. Shows your reaction time.";
        public override string Icon => "bolt";
        public override double ProScore => 8500;
        protected override double FastKill => 0.3;
        protected override double SlowKill => 0.9;
        private double wait;

        /// <summary>
        /// The first target appears 0.8 seconds into the run.
        /// </summary>
        protected override void Setup() { wait = 0.8; }

        protected override void Update(double dt)
        {
            // Only one target at a time; since Update runs after Tick removes dead and expired
            // targets, an empty list means the last one was killed or timed out.
            if (Targets.Count > 0) return;
            wait -= dt;
            if (wait > 0) return;
            // A life of 0.9 means unclicked targets expire and count against Accuracy.
            Spawn(TargetKind.Ball, M.At(Rand(-30, 30), Rand(-8, 14), 10), 0.5, 1, 0.9);
            wait = Rand(0.35, 1.1);
        }

        /// <summary>
        /// Replaces the base movement, so targets stay in place; at half their life the scale is 1
        /// − 0.65 × 0.5 = 0.675. Life is never 0 here, so the division is defined.
        /// </summary>
        protected override void Move(Target t, double dt)
        {
            // Shrink over the target's life.
            t.Scale = 1 - 0.65 * M.Clamp((Time - t.Born) / t.Life, 0, 1);
        }

        protected override void OnHit(Target t, bool head, Vec3 point)
        {
            // Reaction time is the target's age at the hit, recorded before the base OnHit kills
            // it.
            reactionTimes.Add(Time - t.Born);
            base.OnHit(t, head, point);
        }
    }

    /// <summary>An enemy peeks around a wall for a fraction of a second.</summary>
    public sealed class BoxPeeks : Scenario
    {
        public override string Id => "peek";
        public override string Name => "Box Peeks";
        public override string Category => "Flicking";
        public override double WallZ => -16;
        public override string Blurb => "An enemy peeks out from behind a wall for a split second. Hit them before they hide. Headshots score more.";
        public override string Icon => "eye";
        public override double ProScore => 5000;

        /// <summary>
        /// Each x value is the centre of one wall, and the bot appears behind one of them.
        /// </summary>
        private static readonly double[] WallX = { -6, 0, 6 };
        private const double WallZ0 = -12, HalfW = 1.2;
        private double wait;
        private Target bot;
        private double stay;
        private int side;

        protected override void Setup()
        {
            // Each wall is a box 0.3 deep reaching from Floor to 1.1 high; Fire uses these boxes
            // to block shots.
            foreach (var x in WallX)
                Covers.Add(new Cover
                {
                    Min = new Vec3(x - HalfW, Floor, WallZ0 - 0.15),
                    Max = new Vec3(x + HalfW, 1.1, WallZ0 + 0.15),
                });
            wait = 0.8;
        }

        protected override void Update(double dt)
        {
            // One bot at a time; once Tick removes it, the reference is dropped and the countdown
            // resumes.
            if (bot != null && bot.Alive) return;
            bot = null;
            wait -= dt;
            if (wait > 0) return;

            int which = Rng.Next(WallX.Length);
            side = Rng.Next(2) == 0 ? -1 : 1;
            stay = Rand(0.55, 0.9);
            // Spawned 0.9 behind the wall line; a life of 0.3 + stay covers 0.15 stepping out,
            // stay holding, and 0.15 ducking back, so it expires just as it returns. Radius 0 is
            // passed because bots are hit-tested by head and body.
            bot = Spawn(TargetKind.Bot, new Vec3(WallX[which], Floor, WallZ0 - 0.9), 0, 1, 0.3 + stay);
            bot.BaseX = WallX[which];
            bot.Slot = which;
            wait = Rand(0.3, 0.8);
        }

        protected override void Move(Target t, double dt)
        {
            // Step out from behind the wall, hold, then duck back.
            double age = Time - t.Born;
            // Worked example with stay = 0.6: at age 0.075 out01 is 0.5, giving a 0.85 offset; at
            // age 0.825 it is 1 − 0.075 / 0.15 = 0.5. At full extension the bot sits 1.7 from the
            // wall centre, 0.5 past an edge that is 1.2 out.
            double up = 0.15, down = 0.15;
            double out01 = age < up ? age / up
                         : age > up + stay ? Math.Max(0, 1 - (age - up - stay) / down)
                         : 1;
            // side and stay are fields shared by all bots, which works because only one bot is up
            // at a time.
            t.Pos = new Vec3(t.BaseX + side * 1.7 * out01, t.Pos.Y, t.Pos.Z);
        }

        protected override double FastKill => 0.25;
        protected override double SlowKill => 0.8;

        protected override void OnHit(Target t, bool head, Vec3 point)
        {
            reactionTimes.Add(Time - t.Born);
            base.OnHit(t, head, point);
        }
    }

    /// <summary>Shared behaviour for tracking scenarios.</summary>
    public abstract class TrackingScenario : Scenario
    {
        /// <summary>
        /// FinalScore skips the accuracy factor for these scenarios.
        /// </summary>
        public override bool Auto => true;
        public override string Category => "Tracking";
        protected virtual double BodyDamage => 20;
        protected virtual double HeadDamage => 30;

        /// <summary>
        /// Hits deal damage instead of killing outright.
        /// </summary>
        protected override void OnHit(Target t, bool head, Vec3 point)
            => Damage(t, point, head, head ? HeadDamage : BodyDamage);
    }

    /// <summary>Mid range strafer: the classic rifle tracking drill.</summary>
    public sealed class StrafeTrack : TrackingScenario
    {
        public override string Id => "strafe";
        public override string Name => "Strafe Tracking";
        public override bool Premium => false;
        public override double ProScore => 12500;
        public override string Blurb => "An enemy spams A/D in front of you. Hold fire and stay on them: like an AR fight at mid range.";
        public override string Icon => "drag";

        protected override void Setup() => Add();

        private void Add()
        {
            // With 100 hp, a bot takes five body hits or four head hits (three head hits reach
            // only 90).
            var t = Spawn(TargetKind.Bot, new Vec3(Rand(-4, 4), Floor, -11), 0, 100);
            // The strafe bounds are centred on 0 whatever the spawn x.
            t.BaseX = 0;
        }

        /// <summary>
        /// Speed 4.2, a new direction every 0.18–0.8 seconds, within ±6 of centre.
        /// </summary>
        protected override void Move(Target t, double dt) => Strafe(t, dt, 4.2, 0.18, 0.8, 6);

        protected override void OnKilled(Target t) => Add();
    }

    /// <summary>Short range: faster speed and the enemy can hop.</summary>
    public sealed class CloseRange : TrackingScenario
    {
        public override string Id => "close";
        public override string Name => "Close Range";
        public override double ProScore => 6500;
        public override string Blurb => "A fast enemy right in front of you, strafing and jumping. Trains box-fight tracking.";
        public override string Icon => "flame";

        protected override void Setup() => Add();

        private void Add()
        {
            var t = Spawn(TargetKind.Bot, new Vec3(Rand(-2, 2), Floor, -5), 0, 100);
            t.BaseX = 0;
            // Phase is used here as the countdown to the next hop.
            t.Phase = Rand(1.0, 2.5);   // time until next hop
        }

        protected override void Move(Target t, double dt)
        {
            // Strafe runs first and keeps Vel.Y, so the jump state below carries over between
            // ticks.
            Strafe(t, dt, 5.2, 0.20, 0.65, 3.6);

            t.Phase -= dt;
            double vy = t.Vel.Y - 15 * dt;           // gravity
            double y = t.Pos.Y + vy * dt;
            // Hops only start from the floor once the timer has run out; a launch speed of 5.2
            // against gravity of 15 rises about 0.9 and stays up about 0.69 seconds.
            if (y <= Floor) { y = Floor; vy = 0; if (t.Phase <= 0) { vy = 5.2; t.Phase = Rand(1.2, 3.0); } }
            t.Pos = new Vec3(t.Pos.X, y, t.Pos.Z);
            t.Vel = new Vec3(t.Vel.X, vy, 0);
        }

        protected override void OnKilled(Target t) => Add();
    }

    /// <summary>A ball moving both vertically and horizontally: smooth tracking.</summary>
    public sealed class AirTrack : TrackingScenario
    {
        public override string Id => "air";
        public override string Name => "Air Tracking";
        public override string Blurb => "A target that jumps and floats through the air. Smooth vertical and horizontal tracking.";
        public override string Icon => "wifi";
        public override double ProScore => 17500;

        protected override void Setup() => Add();

        private void Add()
        {
            var t = Spawn(TargetKind.Ball, new Vec3(Rand(-4, 4), 0.5, -13), 0.55, 100);
            t.BaseX = 0;       // drifting centre (horizontal)
            t.BaseY = 0.2;     // base height of the bounce
            // A random phase stops successive balls from bouncing in step.
            t.Phase = Rand(0, 6.0);
        }

        protected override void Move(Target t, double dt)
        {
            // Horizontal drift stays smooth (slower than tracking drift) ...
            Strafe(t, dt, 3.6, 0.35, 1.1, 6);

            // ... while the height bobs through a bouncing-ball curve.
            t.Phase += dt * 2.4;
            // Each bounce of |sin| lasts π / 2.4, about 1.31 seconds.
            double up = Math.Abs(Math.Sin(t.Phase)) * 3.0;   // peaks 3 units over centre
            // The slow sine adds ±0.6, so height ranges roughly from BaseY − 0.6 to BaseY + 3.6.
            double y = t.BaseY + up + Math.Sin(t.Phase * 0.37) * 0.6;
            t.Pos = new Vec3(t.Pos.X, y, t.Pos.Z);
        }

        protected override void OnKilled(Target t) => Add();
    }

    /// <summary>Three targets at once: kill one, snap to the next. Speed switching.</summary>
    public sealed class TargetSwitch : TrackingScenario
    {
        /// <summary>
        /// Starts far in the past so the first kill cannot earn the switch bonus.
        /// </summary>
        private double lastKill = -10;
        public override string Id => "switch";
        public override string Name => "Target Switch";
        public override string Category => "Switching";
        public override string Blurb => "Three moving targets. Take one down, snap to the next. Fast switches score a bonus.";
        public override string Icon => "dashboard";
        public override double ProScore => 23500;
        protected override double BodyDamage => 20;

        protected override void Setup() => Wave();

        private void Wave()
        {
            // Each ball has 60 hp: three body hits or two head hits take it down.
            for (int i = 0; i < 3; i++)
            {
                var t = Spawn(TargetKind.Ball,
                              M.At(Rand(-28, 28), Rand(-4, 14), Rand(9, 12)), 0.5, 60);
                double ang = Rand(0, Math.PI * 2);
                // Random heading, with a horizontal speed of 1.8 and a vertical speed of 1.1.
                t.Vel = new Vec3(Math.Cos(ang) * 1.8, Math.Sin(ang) * 1.1, 0);
            }
        }

        protected override void Move(Target t, double dt)
        {
            var p = t.Pos + t.Vel * dt;

            // Bounce inside a shallow dome in front of the player.
            M.Look(p, out double az, out double el);
            // The new position is applied even when it is out of bounds; the flipped velocity
            // brings the ball back on the following ticks.
            if (Math.Abs(az) > 32) t.Vel = new Vec3(-t.Vel.X, t.Vel.Y, 0);
            if (el < -6 || el > 18) t.Vel = new Vec3(t.Vel.X, -t.Vel.Y, 0);
            t.Pos = p;
        }

        protected override void OnKilled(Target t)
        {
            // Added on top of the points Kill already gave, for kills less than 0.6 seconds apart.
            if (Time - lastKill < 0.6) Score += 30;     // fast switch bonus
            lastKill = Time;
            // The killed ball is already marked not alive, so the next wave of three starts when
            // the last one falls.
            if (Targets.Count(x => x.Alive) == 0) Wave();
        }
    }
}
