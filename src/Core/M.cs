using System;

namespace Crimson.Aim.Core
{
    public static class M
    {
        public const double Deg = Math.PI / 180.0;

        /// <summary>Yaw/pitch (degrees) to a forward vector. Yaw 0 is -Z, positive turns right.</summary>
        public static Vec3 Forward(double yawDeg, double pitchDeg)
        {
            double yaw = yawDeg * Deg, pitch = pitchDeg * Deg;
            // Yaw 90 gives +X, and pitch 90 gives +Y whatever the yaw.
            return new Vec3(Math.Sin(yaw) * Math.Cos(pitch), Math.Sin(pitch), -Math.Cos(yaw) * Math.Cos(pitch));
        }

        public static Vec3 At(double yawDeg, double pitchDeg, double dist) => Forward(yawDeg, pitchDeg) * dist;

        /// <summary>
        /// Nearest forward intersection of a ray with a sphere, or -1. A ray fired from inside the
        /// sphere returns the exit point.
        /// </summary>
        public static double HitSphere(Ray r, Vec3 c, double radius)
        {
            Vec3 oc = r.Origin - c;
            // Assumes Dir is unit length; the quadratic here drops the a term, which only holds
            // when a = 1.
            double b = oc.Dot(r.Dir), cc = oc.Dot(oc) - radius * radius;
            double h = b * b - cc;
            if (h < 0)
                return -1;
            double sq = Math.Sqrt(h);
            // The near root comes first; if it lies behind the origin, the far root is tried,
            // which gives the exit point from inside.
            double t = -b - sq;
            if (t < 0)
                t = -b + sq;
            return t >= 0 ? t : -1;
        }

        /// <summary>Vertical capsule (two spheres joined by a wall) around a head or body.</summary>
        public static double HitCapsule(Ray r, double x, double z, double y0, double y1, double radius)
        {
            double best = -1;
            void Take(double t)
            {
                if (t >= 0 && (best < 0 || t < best))
                    best = t;
            }

            // XZ part.
            double ox = r.Origin.X - x, oz = r.Origin.Z - z;
            // The infinite cylinder uses only the XZ components; a near-zero a means a vertical
            // ray, which only the end spheres can hit.
            double a = r.Dir.X * r.Dir.X + r.Dir.Z * r.Dir.Z;
            double b = ox * r.Dir.X + oz * r.Dir.Z;
            double c = ox * ox + oz * oz - radius * radius;
            if (a > 1e-12)
            {
                double disc = b * b - a * c;
                if (disc >= 0)
                {
                    double s = Math.Sqrt(disc);
                    foreach (double t in new[] { (-b - s) / a, (-b + s) / a })
                    {
                        double y = r.Origin.Y + r.Dir.Y * t;
                        // Side hits count only between the two sphere centres; beyond them the end
                        // spheres take over.
                        if (t >= 0 && y >= y0 && y <= y1)
                            Take(t);
                    }
                }
            }

            // Rounded ends at the bottom and the top.
            Take(HitSphere(r, new Vec3(x, y0, z), radius));
            Take(HitSphere(r, new Vec3(x, y1, z), radius));
            return best;
        }

        /// <summary>Entry distance along the ray into an axis aligned box, or -1 when missed.</summary>
        public static double HitBox(Ray r, Vec3 min, Vec3 max)
        {
            // Slab test clamped to t ≥ 0, so an origin inside the box returns 0. The 1e9 cap
            // bounds the far distance.
            double tmin = 0, tmax = 1e9;
            for (int i = 0; i < 3; i++)
            {
                double o = i == 0 ? r.Origin.X : i == 1 ? r.Origin.Y : r.Origin.Z;
                double d = i == 0 ? r.Dir.X : i == 1 ? r.Dir.Y : r.Dir.Z;
                double lo = i == 0 ? min.X : i == 1 ? min.Y : min.Z;
                double hi = i == 0 ? max.X : i == 1 ? max.Y : max.Z;
                // A ray parallel to a slab misses unless the origin already lies between its
                // planes.
                if (Math.Abs(d) < 1e-12)
                {
                    if (o < lo || o > hi)
                        return -1;
                    continue;
                }
                double t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                    return -1;
            }
            return tmin;
        }

        /// <summary>Angle in degrees between a direction and the direction to a point.</summary>
        public static double AngleTo(Vec3 dir, Vec3 point)
        {
            double d = dir.Normalized.Dot(point.Normalized);
            // The dot product is clamped because rounding can push it just past ±1, which makes
            // Acos return NaN.
            return Math.Acos(Math.Max(-1, Math.Min(1, d))) / Deg;
        }

        /// <summary>Yaw/pitch (degrees) that aim from the origin at a point.</summary>
        public static void Look(Vec3 p, out double yaw, out double pitch)
        {
            // Inverse of Forward: Atan2(x, -z) puts yaw 0 on -Z and positive yaw to the right.
            yaw = Math.Atan2(p.X, -p.Z) / Deg;
            pitch = Math.Atan2(p.Y, Math.Sqrt(p.X * p.X + p.Z * p.Z)) / Deg;
        }

        public static double Clamp(double v, double lo, double hi) => v < lo ? lo : (v > hi ? hi : v);
        public static double Lerp(double a, double b, double t) => a + (b - a) * t;
    }
}
