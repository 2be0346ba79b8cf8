/*
 * Declares the OpenGL 1.x entry points and wgl context functions from opengl32.dll, plus the enum
 * values they take, so the engine can draw with the fixed-function pipeline. Session creates and
 * binds a context through the wgl calls, then every other call draws into whatever context is
 * current on the calling thread. GetString wraps the native string pointer, and SwapIntervalFn
 * gives a typed shape to an extension function that can only be fetched at run time.
 */
using System;
using System.Runtime.InteropServices;

namespace Crimson.Aim.Engine
{
    /// <summary>
    /// The fixed-function OpenGL the whole game is drawn with.
    /// </summary>
    internal static class GL
    {
        /// <summary>
        /// Every import below binds to this library; the entry points are resolved when first
        /// called, and each GL call acts on the context current on the calling thread.
        /// </summary>
        const string L = "opengl32.dll";

        /// <summary>
        /// Bit masks, combined with | when passed together to Clear.
        /// </summary>
        public const uint COLOR_BUFFER_BIT = 0x00004000;
        public const uint DEPTH_BUFFER_BIT = 0x00000100;
        public const uint PROJECTION = 0x1701, MODELVIEW = 0x1700;
        /// <summary>
        /// Capabilities switched on and off with Enable and Disable.
        /// </summary>
        public const uint DEPTH_TEST = 0x0B71, BLEND = 0x0BE2, LIGHTING = 0x0B50, LIGHT0 = 0x4000, LIGHT1 = 0x4001,
                          COLOR_MATERIAL = 0x0B57, FOG = 0x0B60, TEXTURE_2D = 0x0DE1, CULL_FACE = 0x0B44,
                          NORMALIZE = 0x0BA1, LINE_SMOOTH = 0x0B20, POINT_SMOOTH = 0x0B10, MULTISAMPLE = 0x809D;
        public const uint SRC_ALPHA = 0x0302, ONE_MINUS_SRC_ALPHA = 0x0303, ONE = 1;
        /// <summary>
        /// Primitive modes for Begin, using the standard enum values 0 to 7.
        /// </summary>
        public const uint LINES = 1, LINE_LOOP = 2, LINE_STRIP = 3, TRIANGLES = 4, TRIANGLE_STRIP = 5, TRIANGLE_FAN = 6, QUADS = 7, POINTS = 0;
        /// <summary>
        /// Parameter names for Lightfv, LightModelfv, Materialfv, Materialf and ColorMaterial.
        /// </summary>
        public const uint POSITION = 0x1203, DIFFUSE = 0x1201, AMBIENT = 0x1200, SPECULAR = 0x1202, SHININESS = 0x1601,
                          LIGHT_MODEL_AMBIENT = 0x0B53, FRONT_AND_BACK = 0x0408, FRONT = 0x0404, AMBIENT_AND_DIFFUSE = 0x1602, EMISSION = 0x1600;
        /// <summary>
        /// With FOG_MODE set to LINEAR through Fogi, fog starts at the FOG_START distance and is
        /// full at FOG_END.
        /// </summary>
        public const uint FOG_MODE = 0x0B65, FOG_START = 0x0B63, FOG_END = 0x0B64, FOG_COLOR = 0x0B66, LINEAR = 0x2601;
        public const uint TEXTURE_MIN_FILTER = 0x2801, TEXTURE_MAG_FILTER = 0x2800, LINEAR_MIPMAP_LINEAR = 0x2703,
                          TEXTURE_WRAP_S = 0x2802, TEXTURE_WRAP_T = 0x2803, CLAMP = 0x2900;
        /// <summary>
        /// VENDOR, RENDERER and VERSION are names for GetString; Session logs RENDERER and VERSION
        /// after the context is made current.
        /// </summary>
        public const uint RGBA = 0x1908, UNSIGNED_BYTE = 0x1401, SMOOTH = 0x1D01, COMPILE = 0x1300,
                          VENDOR = 0x1F00, RENDERER = 0x1F01, VERSION = 0x1F02;
        public const uint PERSPECTIVE_CORRECTION_HINT = 0x0C50, NICEST = 0x1102, LINE_SMOOTH_HINT = 0x0C52;

        [DllImport(L, EntryPoint = "glClearColor")] public static extern void ClearColor(float r, float g, float b, float a);
        [DllImport(L, EntryPoint = "glClear")] public static extern void Clear(uint mask);
        [DllImport(L, EntryPoint = "glViewport")] public static extern void Viewport(int x, int y, int w, int h);
        [DllImport(L, EntryPoint = "glMatrixMode")] public static extern void MatrixMode(uint m);
        [DllImport(L, EntryPoint = "glLoadIdentity")] public static extern void LoadIdentity();
        [DllImport(L, EntryPoint = "glOrtho")] public static extern void Ortho(double l, double r, double b, double t, double n, double f);
        [DllImport(L, EntryPoint = "glRotated")] public static extern void Rotated(double a, double x, double y, double z);
        [DllImport(L, EntryPoint = "glTranslated")] public static extern void Translated(double x, double y, double z);
        [DllImport(L, EntryPoint = "glScaled")] public static extern void Scaled(double x, double y, double z);
        [DllImport(L, EntryPoint = "glPushMatrix")] public static extern void PushMatrix();
        [DllImport(L, EntryPoint = "glPopMatrix")] public static extern void PopMatrix();
        [DllImport(L, EntryPoint = "glEnable")] public static extern void Enable(uint c);
        [DllImport(L, EntryPoint = "glDisable")] public static extern void Disable(uint c);
        [DllImport(L, EntryPoint = "glBlendFunc")] public static extern void BlendFunc(uint s, uint d);
        [DllImport(L, EntryPoint = "glDepthMask")] public static extern void DepthMask(bool f);
        [DllImport(L, EntryPoint = "glBegin")] public static extern void Begin(uint mode);
        [DllImport(L, EntryPoint = "glEnd")] public static extern void End();
        [DllImport(L, EntryPoint = "glVertex3d")] public static extern void Vertex3(double x, double y, double z);
        [DllImport(L, EntryPoint = "glVertex2d")] public static extern void Vertex2(double x, double y);
        [DllImport(L, EntryPoint = "glNormal3d")] public static extern void Normal3(double x, double y, double z);
        [DllImport(L, EntryPoint = "glColor4f")] public static extern void Color4(float r, float g, float b, float a);
        [DllImport(L, EntryPoint = "glTexCoord2f")] public static extern void TexCoord(float s, float t);
        [DllImport(L, EntryPoint = "glLineWidth")] public static extern void LineWidth(float w);
        [DllImport(L, EntryPoint = "glPointSize")] public static extern void PointSize(float s);
        /// <summary>
        /// Array arguments are passed as a pointer to their first element, so each array must hold
        /// as many floats as the parameter needs, for example four for POSITION or DIFFUSE.
        /// </summary>
        [DllImport(L, EntryPoint = "glLightfv")] public static extern void Lightfv(uint light, uint p, float[] v);
        [DllImport(L, EntryPoint = "glLightModelfv")] public static extern void LightModelfv(uint p, float[] v);
        [DllImport(L, EntryPoint = "glMaterialfv")] public static extern void Materialfv(uint face, uint p, float[] v);
        [DllImport(L, EntryPoint = "glMaterialf")] public static extern void Materialf(uint face, uint p, float v);
        [DllImport(L, EntryPoint = "glColorMaterial")] public static extern void ColorMaterial(uint face, uint mode);
        [DllImport(L, EntryPoint = "glShadeModel")] public static extern void ShadeModel(uint m);
        [DllImport(L, EntryPoint = "glFogi")] public static extern void Fogi(uint p, uint v);
        [DllImport(L, EntryPoint = "glFogf")] public static extern void Fogf(uint p, float v);
        [DllImport(L, EntryPoint = "glFogfv")] public static extern void Fogfv(uint p, float[] v);
        [DllImport(L, EntryPoint = "glHint")] public static extern void Hint(uint t, uint m);
        /// <summary>
        /// GenTextures fills the first n slots of t with new texture names.
        /// </summary>
        [DllImport(L, EntryPoint = "glGenTextures")] public static extern void GenTextures(int n, uint[] t);
        [DllImport(L, EntryPoint = "glBindTexture")] public static extern void BindTexture(uint target, uint t);
        [DllImport(L, EntryPoint = "glTexParameteri")] public static extern void TexParameteri(uint target, uint p, uint v);
        /// <summary>
        /// GenLists returns the first of n consecutive display-list names; NewList with COMPILE
        /// records the following commands without running them, up to EndList, and CallList replays
        /// them.
        /// </summary>
        [DllImport(L, EntryPoint = "glGenLists")] public static extern uint GenLists(int n);
        [DllImport(L, EntryPoint = "glNewList")] public static extern void NewList(uint l, uint mode);
        [DllImport(L, EntryPoint = "glEndList")] public static extern void EndList();
        [DllImport(L, EntryPoint = "glCallList")] public static extern void CallList(uint l);
        /// <summary>
        /// Kept private because the native result is a pointer into driver memory; GetString copies
        /// it into a managed string.
        /// </summary>
        [DllImport(L, EntryPoint = "glGetString")] static extern IntPtr GetStringPtr(uint n);
        /// <summary>
        /// data must hold w * h * 4 bytes for RGBA with UNSIGNED_BYTE, and rows arrive bottom row
        /// first.
        /// </summary>
        [DllImport(L, EntryPoint = "glReadPixels")] public static extern void ReadPixels(int x, int y, int w, int h, uint format, uint type, byte[] data);
        [DllImport(L, EntryPoint = "glFinish")] public static extern void Finish();

        /// <summary>
        /// Context functions: a context is created for a device context and made current on a
        /// thread; Session releases it with wglMakeCurrent before deleting it.
        /// </summary>
        [DllImport(L, EntryPoint = "wglCreateContext")] public static extern IntPtr wglCreateContext(IntPtr hdc);
        [DllImport(L, EntryPoint = "wglMakeCurrent")] public static extern bool wglMakeCurrent(IntPtr hdc, IntPtr ctx);
        [DllImport(L, EntryPoint = "wglDeleteContext")] public static extern bool wglDeleteContext(IntPtr ctx);
        /// <summary>
        /// Extension functions are not exported by name from the library, so they are fetched here
        /// and called through a delegate such as SwapIntervalFn.
        /// </summary>
        [DllImport(L, EntryPoint = "wglGetProcAddress")] public static extern IntPtr wglGetProcAddress(string name);

        /// <summary>
        /// Returns an empty string when the driver gives back a null pointer, instead of passing
        /// zero to PtrToStringAnsi.
        /// </summary>
        public static string GetString(uint n)
        {
            IntPtr p = GetStringPtr(n);
            return p == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(p);
        }

        /// <summary>
        /// Delegate shape for wglSwapIntervalEXT, called through the pointer that wglGetProcAddress
        /// returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate bool SwapIntervalFn(int interval);
    }
}
