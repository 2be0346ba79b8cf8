/*
 * Provides the shared engine that every exercise runs on, plus the catalogue that builds exercises
 * from string ids. Begin seeds the random source, clears targets, cover, events and counters, and
 * then calls the subclass Setup. During a run, Tick ages and moves targets, drops dead ones and
 * runs Update. Fire picks the nearest target along a ray, lets cover cancel the hit, and routes it
 * through OnHit to Kill or Damage. Those two feed the score, counters and Events queue, and Result
 * folds them into a SessionResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crimson.Aim.Core
{
    /// <summary>Base class for one training exercise.</summary>
    public abstract class Scenario
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract string Category { get; }
        public abstract string Blurb { get; }
        public virtual string Icon => "target";

        /// <summary>Reference score per minute used for the skill rating.</summary>
        public abstract double ProScore { get; }

        public virtual bool Premium => true;

        /// <summary>Tracking scenarios keep counting while the button is held.</summary>
        public virtual bool Auto => false;

        public virtual double FireRate => 8;          // shots per second while held
        public virtual double StartYaw => 0;
        public virtual double StartPitch => 0;

        /// <summary>
        /// Targets killed by Fire keep their place here with Alive false until the next Tick
        /// removes them, which is why every loop over the list checks Alive.
        /// </summary>
        public readonly List<Target> Targets = new List<Target>();
        public readonly List<Cover> Covers = new List<Cover>();
        /// <summary>
        /// Filled by expiries, Kill and Damage; this class only enqueues, and Begin clears it.
        /// </summary>
        public readonly Queue<HitEvent> Events = new Queue<HitEvent>();

        public double Time { get; protected set; }
        /// <summary>
        /// Spawn applies this only to Ball targets at creation time, so changing it later leaves
        /// existing targets at their old radius.
        /// </summary>
        public double SizeMul = 1;                    // ball target size multiplier
        /// <summary>
        /// Expired counts targets whose life ran out, and Accuracy treats each one as a missed
        /// shot.
        /// </summary>
        public int Shots, Hits, Kills, Headshots, Expired;
        public double Score;

        protected Random Rng;
        /// <summary>
        /// Begin does not reset this, so ids keep rising across runs on the same instance.
        /// </summary>
        private int nextId;

        public const double Floor = -1.6;             // ground height of a standing bot

        /// <summary>Where the far wall sits.</summary>
        public virtual double WallZ => -20;

        /// <summary>
        /// Rng is created before Setup because subclasses use Rand and Sign while placing their
        /// first targets.
        /// </summary>
        public void Begin(int seed)
        {
            Rng = new Random(seed);
            Targets.Clear();
            Covers.Clear();
            Events.Clear();
            Time = 0;
            Shots = Hits = Kills = Headshots = Expired = 0;
            Score = 0;
            killTimes.Clear();
            reactionTimes.Clear();
            // Runs last, so Setup sees empty lists, zeroed counters and Time at 0.
            Setup();
        }

        protected abstract void Setup();

        /// <summary>
        /// A life of 0 means the target never expires, since Tick only checks expiry when Life is
        /// above 0; hp sets both Hp and MaxHp, and Born is stamped with the current Time.
        /// </summary>
        protected Target Spawn(TargetKind kind, Vec3 pos, double radius = 0.45,
                               double hp = 1, double life = 0)
        {
            var target = new Target
            {
                Id = ++nextId,
                Kind = kind,
                Pos = pos,
                Radius = radius * (kind == TargetKind.Ball ? SizeMul : 1),
                Hp = hp,
                MaxHp = hp,
                Life = life,
                Born = Time,
            };
            Targets.Add(target);
            return target;
        }

        // ---- Simulation --------------------------------------------------

        public void Tick(double dt)
        {
            Time += dt;
            // Iterates over a snapshot because OnExpired may spawn new targets, and adding to the
            // list while enumerating it would throw.
            foreach (var t in Targets.ToList())
            {
                if (!t.Alive) continue;
                if (t.Flash > 0) t.Flash = Math.Max(0, t.Flash - dt);
                Move(t, dt);
                // Expiry is checked after Move; for example, a target born at 2.0 with a Life of
                // 0.9 dies on the first tick where Time reaches 2.9.
                if (t.Life > 0 && Time - t.Born >= t.Life)
                {
                    t.Alive = false;
                    Expired++;
                    Events.Enqueue(new HitEvent { Point = t.Centre, Miss = true, Time = Time });
                    OnExpired(t);
                }
            }
            // Also removes targets killed by Fire since the previous tick.
            Targets.RemoveAll(t => !t.Alive);
            // Update runs after removal, so subclasses that wait for an empty field see only live
            // targets.
            Update(dt);
        }

        protected virtual void Move(Target t, double dt)
        {
            t.Pos = t.Pos + t.Vel * dt;
        }

        protected virtual void Update(double dt) { }

        protected virtual void OnExpired(Target t) { }

        protected virtual void OnKilled(Target t) { }

        // ---- Shooting ----------------------------------------------------

        public bool Fire(Ray ray)
        {
            // Counted before any hit test, so misses and shots blocked by cover lower Accuracy.
            Shots++;
            Target best = null;
            double bestT = double.MaxValue;
            bool bestHead = false;

            // Keeps the single nearest hit over all targets, and a negative distance counts as a
            // miss.
            foreach (var t in Targets)
            {
                if (!t.Alive) continue;
                if (t.Kind == TargetKind.Ball)
                {
                    double d = M.HitSphere(ray, t.Pos, t.R);
                    if (d >= 0 && d < bestT) (best, bestT, bestHead) = (t, d, false);
                }
                else
                {
                    // Bots are hit-tested as a head sphere plus a body capsule running from Pos.Y
                    // + BodyRadius up to Pos.Y + BodyTop.
                    double head = M.HitSphere(ray, t.Head, Target.HeadRadius);
                    double body = M.HitCapsule(ray, t.Pos.X, t.Pos.Z,
                                               t.Pos.Y + Target.BodyRadius, t.Pos.Y + Target.BodyTop, Target.BodyRadius);
                    if (head >= 0 && head < bestT) (best, bestT, bestHead) = (t, head, true);
                    // The body only beats the head when it is at least 0.05 closer; for example, a
                    // head at 10.02 and a body at 10.00 still counts as a headshot.
                    if (body >= 0 && body < bestT && (head < 0 || body < head - 0.05))
                        (best, bestT, bestHead) = (t, body, false);
                }
            }

            // Cover blocks shots that land behind it.
            if (best != null)
                foreach (var c in Covers)
                {
                    // Any cover box crossed before the chosen distance cancels the hit; the shot
                    // stays counted.
                    double d = M.HitBox(ray, c.Min, c.Max);
                    if (d >= 0 && d < bestT) { best = null; break; }
                }

            if (best == null) return false;

            Hits++;
            var point = ray.Origin + ray.Dir * bestT;
            // Tick then counts this down to 0.
            best.Flash = 0.12;
            OnHit(best, bestHead, point);
            return true;
        }

        /// <summary>
        /// The default is a one-shot kill worth 100, plus the speed bonus, plus 50 for a head; a
        /// headshot at age 0.35 with the base band scores 100 + 50 + 50 = 200.
        /// </summary>
        protected virtual void OnHit(Target t, bool head, Vec3 point)
        {
            if (head) Headshots++;
            double age = Time - t.Born;
            int pts = 100 + (int)SpeedBonus(age) + (head ? 50 : 0);
            Kill(t, point, head, pts);
        }

        /// <summary>Time-to-kill band used for the speed bonus.</summary>
        protected virtual double FastKill => 0.35;
        protected virtual double SlowKill => 1.4;

        /// <summary>
        /// With the base band, a kill at age 0.875 gives (1.4 − 0.875) / 1.05 = 0.5, inside the
        /// 0..1 bounds, so the bonus is 25.
        /// </summary>
        protected double SpeedBonus(double age)
            => 50 * M.Clamp((SlowKill - age) / (SlowKill - FastKill), 0, 1);

        /// <summary>
        /// Alive is cleared before OnKilled so that replacement logic in subclasses already treats
        /// this target as gone.
        /// </summary>
        protected void Kill(Target t, Vec3 point, bool head, int points)
        {
            t.Alive = false;
            Kills++;
            killTimes.Add(Time - t.Born);
            Score += points;
            Events.Enqueue(new HitEvent { Point = point, Kill = true, Head = head, Damage = points, Time = Time });
            OnKilled(t);
        }

        /// <summary>
        /// Every hit adds its damage to Score, and a finishing hit also adds 100 + damage through
        /// Kill; with 100 hp and 20 per hit, the first four hits add 20 each and the fifth adds 20
        /// + 120. Headshots counts head hits, not head kills.
        /// </summary>
        protected void Damage(Target t, Vec3 point, bool head, double dmg)
        {
            if (head) Headshots++;
            t.Hp -= dmg;
            Score += dmg;                                // tracking rewards time on target
            if (t.Hp <= 0) Kill(t, point, head, 100 + (int)Math.Round(dmg));
            else Events.Enqueue(new HitEvent { Point = point, Head = head, Damage = (int)Math.Round(dmg), Time = Time });
        }

        // ---- End of run --------------------------------------------------

        public double Accuracy => Shots + Expired == 0 ? 0 : (double)Hits / (Shots + Expired);

        /// <summary>
        /// Only non-Auto scenarios are scaled by accuracy; a Score of 10000 at 0.75 accuracy gives
        /// 10000 × 0.9 = 9000.
        /// </summary>
        public int FinalScore => (int)Math.Round(Auto ? Score : Score * (0.6 + 0.4 * Accuracy));

        /// <summary>
        /// Kill and reaction times are stored in seconds and reported here as whole milliseconds,
        /// with 0 when none were recorded.
        /// </summary>
        public SessionResult Result(double seconds, double cm360, bool completed) => new SessionResult
        {
            Scenario = Id,
            When = DateTime.Now.ToString("s"),
            Score = FinalScore,
            Accuracy = Math.Round(Accuracy, 4),
            Shots = Shots,
            Hits = Hits,
            Kills = Kills,
            Headshots = Headshots,
            AvgKillMs = killTimes.Count == 0 ? 0 : Math.Round(killTimes.Average() * 1000),
            ReactionMs = reactionTimes.Count == 0 ? 0 : Math.Round(reactionTimes.Average() * 1000),
            Seconds = Math.Round(seconds, 1),
            Cm360 = Math.Round(cm360, 1),
            Completed = completed,
        };

        protected readonly List<double> killTimes = new List<double>();
        /// <summary>
        /// The base class never fills this list; scenarios that measure reaction add to it in
        /// OnHit.
        /// </summary>
        protected readonly List<double> reactionTimes = new List<double>();

        /// <summary>
        /// Returns a uniform value from a up to, but not including, b.
        /// </summary>
        protected double Rand(double a, double b) => a + Rng.NextDouble() * (b - a);
        protected double Sign() => Rng.Next(2) == 0 ? -1 : 1;

        /// <summary>Move a bot back and forth on a line.</summary>
        protected void Strafe(Target t, double dt, double speed, double minT, double maxT, double halfWidth)
        {
            // Each time the timer runs out, the bot picks a new direction at 75–100% of speed and
            // a new hold time between minT and maxT; Vel.Y is kept so that vertical motion layered
            // on top survives.
            t.Timer -= dt;
            if (t.Timer <= 0)
            {
                t.Vel = new Vec3(Sign() * speed * Rand(0.75, 1), t.Vel.Y, 0);
                t.Timer = Rand(minT, maxT);
            }
            // Moves along X only, and replaces the base linear Move.
            var p = t.Pos + new Vec3(t.Vel.X * dt, 0, 0);
            // Clamps to BaseX ± halfWidth and turns the velocity back inward; for example, with
            // BaseX 0 and halfWidth 6, a bot at 5.9 moving 4.2 over a 0.05 step reaches 6.11,
            // stops at 6 and heads left.
            if (p.X > t.BaseX + halfWidth) { p.X = t.BaseX + halfWidth; t.Vel = new Vec3(-Math.Abs(t.Vel.X), t.Vel.Y, 0); }
            if (p.X < t.BaseX - halfWidth) { p.X = t.BaseX - halfWidth; t.Vel = new Vec3(Math.Abs(t.Vel.X), t.Vel.Y, 0); }
            t.Pos = p;
        }
    }

    /// <summary>The training catalogue.</summary>
    public static class Scenarios
    {
        public static readonly string[] GridIds =
        {
            "grid3", "grid4", "gridshot", "grid6", "grid7", "grid8", "grid9", "grid10",
        };

        /// <summary>
        /// Grid ids come first, and All builds scenarios in this order.
        /// </summary>
        public static readonly string[] Ids = GridIds.Concat(new[]
        {
            "microflick", "strafe", "spidershot", "reflex", "air", "peek", "close", "switch",
        }).ToArray();

        /// <summary>
        /// Skill groups ratings by these names, so a scenario counts only if its Category matches
        /// one of them exactly.
        /// </summary>
        public static readonly string[] Categories =
        {
            "Flicking", "Tracking", "Precision", "Reaction", "Switching",
        };

        public static Scenario Create(string id)
        {
            // Needed because "shot" does not parse as a number; "grid5" also yields GridShot(5),
            // whose Id is "gridshot". Unknown ids return null.
            if (id == "gridshot") return new GridShot(5);
            if (id != null && id.StartsWith("grid") && int.TryParse(id.Substring(4), out var n)
                && n >= 3 && n <= 10)
                return new GridShot(n);

            return id switch
            {
                "microflick" => new Microflick(),
                "strafe" => new StrafeTrack(),
                "spidershot" => new Spidershot(),
                "reflex" => new ReflexPop(),
                "air" => new AirTrack(),
                "peek" => new BoxPeeks(),
                "close" => new CloseRange(),
                "switch" => new TargetSwitch(),
                _ => null,
            };
        }

        /// <summary>
        /// Builds fresh instances on every call, and Begin has not been called on them.
        /// </summary>
        public static IEnumerable<Scenario> All() => Ids.Select(Create);

        /// <summary>Warmup plays a short pick of quick exercises.</summary>
        public static string[] Warmup(bool premium) => premium
            ? new[] { "gridshot", "strafe", "spidershot", "close" }
            : new[] { "gridshot", "strafe", "microflick" };
    }
}
