// Stand-in for Windows' user32, gdi32 and winmm, compiled instead of src/Engine/W.Win32.cs off
// Windows (Mono on X11). The window DC, pixel format and SwapBuffers come from libcrimsonwgl.so
// (stubs/wgl.c, over GLX). Raw mouse input and the message pump are made from Mono's own WinForms
// events, so GameForm.WndProc does its work as on Windows. The timer period and PlaySound stand in
// for the timer and the sound device: they take the call and do nothing else.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Crimson.Aim.Engine
{
    internal static partial class W
    {
        const string Wgl = "crimsonwgl";
        const uint WM_INPUT = 0x00FF, WM_ACTIVATEAPP = 0x001C;
        const ushort LeftDown = 0x0001, LeftUp = 0x0002;

        [DllImport(Wgl)] public static extern IntPtr GetDC(IntPtr hwnd);
        [DllImport(Wgl)] public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
        [DllImport(Wgl)] public static extern int ChoosePixelFormat(IntPtr hdc, ref PIXELFORMATDESCRIPTOR pfd);
        [DllImport(Wgl)] public static extern bool SetPixelFormat(IntPtr hdc, int format, ref PIXELFORMATDESCRIPTOR pfd);
        [DllImport(Wgl)] public static extern bool SwapBuffers(IntPtr hdc);

        public static uint timeBeginPeriod(uint ms) => 0;
        public static uint timeEndPeriod(uint ms) => 0;
        public static bool PlaySound(byte[] sound, IntPtr module, uint flags) => true;

        public static bool SetForegroundWindow(IntPtr hwnd)
        {
            Control.FromHandle(hwnd)?.FindForm()?.Activate();
            return true;
        }

        // ----- the cursor clip: the pointer is held at the clip's centre -----

        static Point? hold;
        static Point last;

        public static bool ClipCursor(ref RECT r)
        {
            hold = new Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2);
            Cursor.Position = last = hold.Value;
            return true;
        }

        public static bool UnclipCursor(IntPtr none)
        {
            hold = null;
            return true;
        }

        // ----- raw mouse input -----

        static Control target;
        static int nextInput;
        static readonly Dictionary<int, (ushort Buttons, int Dx, int Dy)> inputs = new Dictionary<int, (ushort, int, int)>();
        static readonly Queue<MSG> posted = new Queue<MSG>();

        public static bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, uint count, uint size)
        {
            for (int i = 0; i < count; i++)
            {
                if (target != null)
                {
                    target.MouseMove -= Moved; target.MouseDown -= Pressed; target.MouseUp -= Released;
                    target.GotFocus -= Focused; target.LostFocus -= Unfocused;
                    target = null;
                    posted.Clear();
                    inputs.Clear();
                }
                if ((devices[i].Flags & RIDEV_REMOVE) != 0) continue;
                target = Control.FromHandle(devices[i].Target);
                if (target == null) return false;
                last = Cursor.Position;
                target.MouseMove += Moved; target.MouseDown += Pressed; target.MouseUp += Released;
                target.GotFocus += Focused; target.LostFocus += Unfocused;
            }
            return true;
        }

        static void Moved(object sender, MouseEventArgs e)
        {
            // The pointer itself is read, not the event's point, so queued motion is counted once.
            Point p = Cursor.Position;
            int dx = p.X - last.X, dy = p.Y - last.Y;
            last = p;
            if (hold.HasValue && p != hold.Value) Cursor.Position = last = hold.Value;
            if (dx != 0 || dy != 0) Post(0, dx, dy);
        }

        static void Pressed(object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Left) Post(LeftDown, 0, 0); }
        static void Released(object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Left) Post(LeftUp, 0, 0); }

        static void Post(ushort buttons, int dx, int dy)
        {
            inputs[++nextInput] = (buttons, dx, dy);
            Post(WM_INPUT, IntPtr.Zero, (IntPtr)nextInput);
        }

        // Without a window manager Mono sends no activation messages; the window's focus tells
        // whether the player is in the game, as WM_ACTIVATEAPP does on Windows.
        static void Focused(object sender, EventArgs e) => Post(WM_ACTIVATEAPP, (IntPtr)1, IntPtr.Zero);
        static void Unfocused(object sender, EventArgs e) => Post(WM_ACTIVATEAPP, IntPtr.Zero, IntPtr.Zero);

        static void Post(uint message, IntPtr wParam, IntPtr lParam) =>
            posted.Enqueue(new MSG { hwnd = target.Handle, message = message, wParam = wParam, lParam = lParam });

        /// <summary>Fills the RAWINPUT layout: the header, then RAWMOUSE (flags, button flags, last X and Y).</summary>
        public static uint GetRawInputData(IntPtr hRawInput, uint command, IntPtr data, ref uint size, uint headerSize)
        {
            int total = (int)headerSize + 24;
            if (command != RID_INPUT || !inputs.TryGetValue((int)hRawInput, out var input)) return uint.MaxValue;
            if (data == IntPtr.Zero) { size = (uint)total; return 0; }
            if (size < total) return uint.MaxValue;
            Marshal.Copy(new byte[total], 0, data, total);
            Marshal.WriteInt32(data, 0, RIM_TYPEMOUSE);
            Marshal.WriteInt32(data, 4, total);
            Marshal.WriteInt16(data, (int)headerSize + 4, (short)input.Buttons);
            Marshal.WriteInt32(data, (int)headerSize + 12, input.Dx);
            Marshal.WriteInt32(data, (int)headerSize + 16, input.Dy);
            size = (uint)total;
            return (uint)total;
        }

        // ----- the message pump -----

        static bool pumped;
        static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Mono's own queue is pumped once per run of calls (keys, focus and paint reach the form
        /// there); then the raw input made from it is handed out, one message a call.
        /// </summary>
        public static bool PeekMessage(out MSG msg, IntPtr hwnd, uint min, uint max, uint remove)
        {
            if (posted.Count == 0 && !pumped)
            {
                pumped = true;
                Application.DoEvents();
            }
            if (posted.Count == 0)
            {
                pumped = false;
                msg = default;
                return false;
            }
            msg = (remove & PM_REMOVE) != 0 ? posted.Dequeue() : posted.Peek();
            return true;
        }

        public static bool TranslateMessage(ref MSG msg) => true;

        public static IntPtr DispatchMessage(ref MSG msg)
        {
            var control = Control.FromHandle(msg.hwnd);
            if (control != null)
            {
                var m = Message.Create(msg.hwnd, (int)msg.message, msg.wParam, msg.lParam);
                WndProc.Invoke(control, new object[] { m });
            }
            if (msg.message == WM_INPUT) inputs.Remove((int)msg.lParam);
            return IntPtr.Zero;
        }
    }
}
