using System;
using System.Runtime.InteropServices;

namespace Crimson.Aim.Engine
{
    /// <summary>The GLU helpers the renderer builds its meshes, projection and font mipmaps with.</summary>
    internal static class GLU
    {
        const string L = "glu32.dll";

        [DllImport(L, EntryPoint = "gluNewQuadric")] public static extern IntPtr NewQuadric();
        [DllImport(L, EntryPoint = "gluSphere")] public static extern void Sphere(IntPtr q, double radius, int slices, int stacks);
        [DllImport(L, EntryPoint = "gluCylinder")] public static extern void Cylinder(IntPtr q, double baseRadius, double topRadius, double height, int slices, int stacks);
        [DllImport(L, EntryPoint = "gluDisk")] public static extern void Disk(IntPtr q, double inner, double outer, int slices, int loops);
        [DllImport(L, EntryPoint = "gluPerspective")] public static extern void Perspective(double fovy, double aspect, double zNear, double zFar);
        [DllImport(L, EntryPoint = "gluBuild2DMipmaps")] public static extern int Build2DMipmaps(uint target, int components, int width, int height, uint format, uint type, byte[] data);
    }
}
