using System;

namespace Crimson.Aim.Core
{
    /// <summary>A point or direction in the arena, in world units.</summary>
    public struct Vec3
    {
        public double X, Y, Z;

        public Vec3(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static readonly Vec3 Zero = new Vec3(0, 0, 0);

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vec3 operator *(Vec3 a, double s) => new Vec3(a.X * s, a.Y * s, a.Z * s);

        public double Dot(Vec3 b) => X * b.X + Y * b.Y + Z * b.Z;

        /// <summary>The same direction at length 1; the zero vector stays zero.</summary>
        public Vec3 Normalized
        {
            get
            {
                double len = Math.Sqrt(Dot(this));
                return len > 0 ? this * (1 / len) : Zero;
            }
        }
    }

    /// <summary>A shot: where it starts and the way it goes.</summary>
    public struct Ray
    {
        public Vec3 Origin, Dir;

        /// <summary>The direction is stored at unit length, as the hit tests in M expect.</summary>
        public Ray(Vec3 origin, Vec3 dir) { Origin = origin; Dir = dir.Normalized; }
    }

    public enum TargetKind
    {
        Ball,
        Bot,
    }
}
