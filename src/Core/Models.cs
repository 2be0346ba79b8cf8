/*
 * Holds the trainer's data: per-game sensitivity tables, conversions through centimetres per 360,
 * saved settings and session history, and the live objects of an arena. GameSens.Get is the one
 * lookup that Sens and AimSettings.Repair both go through, and it falls back to the first table on
 * a bad key. AimSettings works out its turn rate and cm/360 through Sens on every read. History
 * keeps SessionResult records and derives bests, streaks and minutes played from them. Target,
 * Cover and HitEvent hold plain per-frame state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Crimson.Aim.Core
{
    /// <summary>Per-title sensitivity maps, each with its own settings number.</summary>
    public sealed class GameSens
    {
        public string Key;
        public string Name;
        public string Unit;        // how that game labels the value, for display only
        public double Yaw;         // degrees turned per mouse count at a setting of 1
        public double DefaultSens;
        public double Fov;

        public GameSens(string key, string name, double yaw, double defSens, double fov, string unit = "")
        {
            Key = key;
            Name = name;
            Yaw = yaw;
            DefaultSens = defSens;
            Fov = fov;
            Unit = unit;
        }

        /// <summary>
        /// An unknown or null key falls back to the first entry, Fortnite, so callers always get a
        /// table back.
        /// </summary>
        public static GameSens Get(string key) => All.FirstOrDefault(g => g.Key == key) ?? All[0];

        /// <summary>
        /// Yaw times the settings number gives degrees per count: CS2 at 1.2 turns 0.022 × 1.2 =
        /// 0.0264° per count. The cm entry has Yaw 0 because Sens handles it on a separate branch.
        /// </summary>
        public static readonly GameSens[] All =
        {
            new GameSens("fortnite", "Fortnite", 0.002778, 8, 80, "%"),
            new GameSens("valorant", "Valorant", 0.07, 0.35, 103),
            new GameSens("cs2", "Counter-Strike 2", 0.022, 1.2, 106.26),
            new GameSens("apex", "Apex Legends", 0.022, 1.5, 110),
            new GameSens("overwatch", "Overwatch 2", 0.0066, 5, 103),
            // cm/360 of the player's real pad turns into counts against the measured DPI, so the
            // number carries straight across and converts into any game's own scale.
            new GameSens("cm", "My own cm/360", 0, 40, 90, "cm/360"),
        };
    }

    /// <summary>The target sizing that goes with the gun in use.</summary>
    public sealed class GameWeapon
    {
        public string Key;
        public string Name;
        public string Icon;
        public double SizeMul;
        public string Note;

        public GameWeapon(string key, string name, string icon, double sizeMul, string note)
        {
            Key = key;
            Name = name;
            Icon = icon;
            SizeMul = sizeMul;
            Note = note;
        }

        /// <summary>
        /// An unknown key falls back to Standard, the first entry, and Repair relies on that to
        /// spot a bad weapon key.
        /// </summary>
        public static GameWeapon Get(string key) => All.FirstOrDefault(w => w.Key == key) ?? All[0];

        public static readonly GameWeapon[] All =
        {
            new GameWeapon("standard", "Standard", "target", 1.0, "Balanced target size."),
            new GameWeapon("ar", "Assault Rifle", "crosshair", 0.95, "Mid-range taps & tracking."),
            new GameWeapon("smg", "SMG", "flame", 1.15, "Close & fast — bigger targets."),
            new GameWeapon("pistol", "Pistol", "bolt", 0.8, "Precise taps, smaller targets."),
            new GameWeapon("shotgun", "Shotgun", "tiles", 1.45, "Point-blank one-shots, large targets."),
            new GameWeapon("sniper", "Sniper", "eye", 0.6, "Tiny, long-range flicks."),
        };
    }

    public static class Sens
    {
        /// <summary>
        /// Degrees the camera turns for one count of raw mouse motion.
        /// </summary>
        public static double DegPerCount(string game, double sens, int dpi)
        {
            var g = GameSens.Get(game);
            // For the cm entry the setting is already cm/360: 40 cm at 800 DPI is 40 / 2.54 × 800
            // ≈ 12598 counts per turn, or about 0.0286° per count. Here the setting is floored at
            // 1 and DPI at 100.
            if (g.Key == "cm")
                return 360.0 / (Math.Max(1, sens) / 2.54 * Math.Max(100, dpi));
            return g.Yaw * sens;
        }

        /// <summary>A setting expressed as centimetres of mouse travel per 360, given the player's DPI.</summary>
        public static double Cm360(string game, double sens, int dpi)
        {
            double dpiDeg = DegPerCount(game, sens, dpi);
            // A zero or negative turn per count comes from a non-positive setting and has no
            // finite cm/360, so 0 is returned instead of dividing by it.
            if (dpiDeg <= 0)
                return 0;
            // Converts to counts for a full turn, then inches of travel at the DPI, then
            // centimetres: CS2 1.2 at 800 DPI gives 360 / 0.0264 ≈ 13636 counts, 17.05 in, ≈ 43.3
            // cm.
            double counts = 360.0 / dpiDeg;
            return counts / Math.Max(1, dpi) * 2.54;
        }

        /// <summary>Converts a sensitivity from one title's numbers to another's, through centimetres.</summary>
        public static double Convert(string fromGame, double sens, int dpi, string toGame)
        {
            double cm = Cm360(fromGame, sens, dpi);
            var t = GameSens.Get(toGame);
            if (t.Key == "cm")
                return cm;
            // Turns the centimetres back into degrees per count at the same DPI, then divides by
            // the target's Yaw, so CS2 1.2 becomes 0.0264 / 0.07 ≈ 0.377 in Valorant.
            return (360.0 / (cm / 2.54 * dpi)) / t.Yaw;
        }

        /// <summary>Vertical FOV from a horizontal one at 16:9.</summary>
        public static double VerticalFov(double hfov169)
        {
            // Scales the tangent of the half-angle by 9/16: 106.26° horizontal gives tan 53.13° ≈
            // 1.333, × 0.5625 = 0.75, and 2 × atan 0.75 ≈ 73.7° vertical.
            return 2 * Math.Atan(Math.Tan(hfov169 * M.Deg / 2) * 9.0 / 16.0) / M.Deg;
        }
    }

    [DataContract]
    public sealed class Crosshair
    {
        [DataMember] public string Style = "cross";
        [DataMember] public string Color = "#2BF5A0";
        [DataMember] public int Size = 7;
        [DataMember] public int Gap = 4;
        [DataMember] public int Thickness = 2;
        [DataMember] public bool Dot = true;
        [DataMember] public bool Outline = true;

        /// <summary>
        /// MemberwiseClone is shallow, but every field is a value type or an immutable string, so
        /// the copy can be changed without affecting the original.
        /// </summary>
        public Crosshair Copy() => (Crosshair) MemberwiseClone();
    }

    [DataContract]
    public sealed class AimSettings
    {
        [DataMember] public int Version = 1;
        [DataMember] public string Game = "fortnite";
        [DataMember] public double Sensitivity = 8;
        [DataMember] public int Dpi = 800;
        [DataMember] public double Fov = 80;
        [DataMember] public int FpsCap;
        [DataMember] public Crosshair Crosshair = new Crosshair();
        [DataMember] public string TargetColor = "#FF2D4B";
        [DataMember] public string Arena = "night";   // night | grid | crimson
        [DataMember] public int Volume = 60;
        [DataMember] public int Duration = 60;        // timed round, seconds
        [DataMember] public string Weapon = "standard";
        [DataMember] public bool ShowDamage = true;
        [DataMember] public bool ShowFps = true;

        /// <summary>
        /// Both are recomputed on every read from Game, Sensitivity and Dpi, so they follow any
        /// edit without being stored.
        /// </summary>
        public double DegPerCount => Sens.DegPerCount(Game, Sensitivity, Dpi);
        public double Cm360 => Sens.Cm360(Game, Sensitivity, Dpi);

        /// <summary>
        /// Brings each checked field back to an allowed value in place, swapping in defaults
        /// instead of rejecting the whole settings object.
        /// </summary>
        public void Repair()
        {
            var g = GameSens.Get(Game);
            // Game is resolved first so that an unknown title becomes Fortnite and the fallback
            // sensitivity and FOV below come from that same table.
            Game = g.Key;
            // The NaN test is needed because NaN <= 0 is false.
            if (Sensitivity <= 0 || double.IsNaN(Sensitivity))
                Sensitivity = g.DefaultSens;
            if (Dpi < 100 || Dpi > 32000)
                Dpi = 800;
            if (Fov < 50 || Fov > 130)
                Fov = g.Fov;
            if (Crosshair == null)
                Crosshair = new Crosshair();
            // Sets the limits size 0–30, gap 0–20 and thickness 1–6; out-of-range values are
            // clamped to the nearest bound rather than reset.
            Crosshair.Size = Math.Max(0, Math.Min(30, Crosshair.Size));
            Crosshair.Gap = Math.Max(0, Math.Min(20, Crosshair.Gap));
            Crosshair.Thickness = Math.Max(1, Math.Min(6, Crosshair.Thickness));
            if (string.IsNullOrEmpty(TargetColor))
                TargetColor = "#FF2D4B";
            Volume = Math.Max(0, Math.Min(100, Volume));
            // Duration must be one of the listed round lengths; any other value, such as 50,
            // becomes 60 rather than the nearest choice.
            if (!new[] { 30, 45, 60, 90, 120, 180, 240, 300, 420, 600 }.Contains(Duration))
                Duration = 60;
            // Get returns Standard for an unknown or null key, so a mismatch with the stored key
            // marks the key as invalid.
            if (GameWeapon.Get(Weapon).Key != Weapon)
                Weapon = "standard";
            if (Arena != "night" && Arena != "grid" && Arena != "crimson")
                Arena = "night";
        }
    }

    [DataContract]
    public sealed class SessionResult
    {
        [DataMember] public string Scenario;
        [DataMember] public string When;
        [DataMember] public int Score;
        [DataMember] public double Accuracy;
        [DataMember] public int Shots;
        [DataMember] public int Hits;
        [DataMember] public int Kills;
        [DataMember] public int Headshots;
        [DataMember] public double AvgKillMs;
        [DataMember] public double ReactionMs;
        [DataMember] public double Seconds;
        [DataMember] public double Cm360;
        [DataMember] public bool Completed = true;

        /// <summary>
        /// A missing or unparseable When gives DateTime.MinValue, which places the session far from
        /// any recent day.
        /// </summary>
        public DateTime Time => DateTime.TryParse(When, out var t) ? t : DateTime.MinValue;
    }

    [DataContract]
    public sealed class History
    {
        [DataMember] public List<SessionResult> Sessions = new List<SessionResult>();

        /// <summary>
        /// Only completed sessions count toward bests and streaks.
        /// </summary>
        public IEnumerable<SessionResult> For(string scenario) =>
            Sessions.Where(s => s.Scenario == scenario && s.Completed);

        /// <summary>
        /// Returns null when the scenario has no completed session. On equal scores the one earlier
        /// in the list wins, because OrderByDescending is stable.
        /// </summary>
        public SessionResult Best(string scenario) => For(scenario).OrderByDescending(s => s.Score).FirstOrDefault();

        /// <summary>Days in a row with at least one finished session, counting back from today.</summary>
        public int Streak(DateTime today)
        {
            var days = new HashSet<DateTime>(Sessions.Where(s => s.Completed).Select(s => s.Time.Date));
            var cur = today.Date;
            // With no session yet today, the count starts from yesterday so an unbroken run isn't
            // lost before the day's first session; sessions yesterday, two days ago and four days
            // ago give 2.
            if (!days.Contains(cur)) cur = cur.AddDays(-1);
            int n = 0;
            while (days.Contains(cur)) { n++; cur = cur.AddDays(-1); }
            return n;
        }

        /// <summary>
        /// Unlike For and Streak, this also sums incomplete sessions.
        /// </summary>
        public double MinutesOn(DateTime day) => Sessions.Where(s => s.Time.Date == day.Date).Sum(s => s.Seconds) / 60;

        public void Add(SessionResult r)
        {
            Sessions.Add(r);
            // Keeps at most 5000 sessions by dropping from the front of the list, so adding the
            // 5001st removes the first.
            if (Sessions.Count > 5000)
                Sessions.RemoveRange(0, Sessions.Count - 5000);
        }
    }

    /// <summary>A physical target standing in the drawn arena.</summary>
    public sealed class Target
    {
        public int Id;
        public TargetKind Kind;
        public Vec3 Pos;          // feet for bots
        public double Radius = 0.45;
        public double Hp = 1, MaxHp = 1;
        public bool Alive = true;
        public double Born;
        public double Life;
        public double Flash;
        public double Scale = 1;  // applied to the radius
        public int Slot = -1;

        // Per-target motion and the scenario's own timer.
        public Vec3 Vel;
        public double Timer;
        public double Phase;
        public double BaseX, BaseY;

        // Bot figure: head and body parts and heights above the feet.
        public const double BotHeight = 1.8;
        public const double BodyRadius = 0.30;
        public const double HeadRadius = 0.17;
        /// <summary>
        /// The top of the head sphere sits at 1.62 + 0.17 = 1.79 above the feet, just under
        /// BotHeight.
        /// </summary>
        public const double HeadY = 1.62;
        public const double BodyTop = 1.12;

        /// <summary>Where the head sphere sits.</summary>
        public Vec3 Head => new Vec3(Pos.X, Pos.Y + HeadY, Pos.Z);

        /// <summary>Point the camera aims at.</summary>
        public Vec3 Centre => Kind == TargetKind.Bot ? new Vec3(Pos.X, Pos.Y + 1.0, Pos.Z) : Pos;

        /// <summary>
        /// A Scale of 1.15 with the default radius gives 0.45 × 1.15 ≈ 0.52.
        /// </summary>
        public double R => Radius * Scale;  // hitbox seen on screen, weapon size included
    }

    public sealed class Cover
    {
        /// <summary>
        /// Opposite corners of an axis-aligned box, the min/max form that M.HitBox tests a ray
        /// against.
        /// </summary>
        public Vec3 Min, Max;
    }

    /// <summary>The outcome of one shot.</summary>
    public sealed class HitEvent
    {
        public Vec3 Point;
        public bool Kill;
        public bool Head;
        public int Damage;
        public double Time;
        public bool Miss;
    }
}
