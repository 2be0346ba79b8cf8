/*
 * Data holders shared between simulation and drawing: Session's Step moves and ages Particle and
 * Floater entries, and one Frame carries the whole state that Renderer.Draw paints on each pass.
 */
using System.Collections.Generic;
using Crimson.Aim.Core;

namespace Crimson.Aim.Engine
{
    // The game's own little types.
    internal sealed class Particle
    {
        public Vec3 P, V;
        public double Age, Life;
        public float R, G, B, Size;
    }

    internal sealed class Floater
    {
        public Vec3 P;
        public string Text;
        public double Age;
        public bool Head;
    }

    internal sealed class Frame
    {
        public Scenario S;
        public double Yaw, Pitch;
        public Phase Phase;
        public double Countdown;
        public double TimeLeft, Duration;
        public string Progress; // "ROUND 1/3" or "WARM-UP 2/3"
        public double Fps;
        /// <summary>
        /// Seconds the hit marker has left; Session sets it on a hit and lowers it by the frame
        /// time.
        /// </summary>
        public double HitMarker;
        public bool HitHead, HitKill;
        public SessionResult Last;
        public int PrevBest;
        public bool NewBest;
        public bool HasNext;
        public string NextName;
        public double NextIn;
        public List<Particle> Particles = new List<Particle>();
        public List<Floater> Floaters = new List<Floater>();
        public List<SessionResult> AllResults = new List<SessionResult>();
    }
}
