/*
 * Runs a training session on its own background STA thread and supplies the borderless window that
 * session works with. Game.Start refuses a second start while Running is set, runs the session,
 * then hands either the result list to Done or the exception message to Failed. GameForm's message
 * handler turns raw mouse reports into the Input queue and key presses into KeysDown, tracks focus
 * in Active, and suppresses the cursor and background erasing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Crimson.Aim.Core;

namespace Crimson.Aim.Engine;

public sealed class GameRequest
{
    public string[] Scenarios;
    public AimSettings Settings;
    public bool Warmup;
    public Dictionary<string,int> Bests = new();
    public Rectangle Screen;
    public string FontFile;
    public string SnapshotFile;
    public Action<List<SessionResult>> Done;
    public Action<string> Failed;
}

// A borderless window that reads raw mouse movement and key presses and never
// shows the cursor.
sealed class GameForm : Form
{
    /// <summary>
    /// Each entry is one raw mouse report: relative x and y movement plus the button transition
    /// flags; reports with no movement and no button change are not queued.
    /// </summary>
    public readonly Queue<(int dx,int dy,ushort flags)> Input = new();
    public readonly Queue<Keys> KeysDown = new();
    public bool Active = true;
    /// <summary>
    /// One 256-byte scratch buffer is reused for every raw input read and freed once in Dispose.
    /// </summary>
    IntPtr rawBuf = Marshal.AllocHGlobal(256);
    /// <summary>
    /// Size of the Win32 RAWINPUTHEADER: two 32-bit fields then two pointer-sized ones, so 16 bytes
    /// in a 32-bit process and 24 in a 64-bit one; the mouse data starts at this offset.
    /// </summary>
    static readonly int HeaderSize = 8 + 2*IntPtr.Size;

    public GameForm()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        BackColor = Color.Black;
        Text = "Crimson Aim Trainer";
        KeyPreview = true;
    }

    protected override CreateParams CreateParams
    {
        get { var cp = base.CreateParams; cp.ClassStyle |= 0x20; return cp; }   // CS_OWNDC
    }

    const int WM_INPUT = 0x00FF, WM_KEYDOWN = 0x0100, WM_SYSKEYDOWN = 0x0104;
    const int WM_ACTIVATEAPP = 0x001C, WM_SETCURSOR = 0x0020, WM_ERASEBKGND = 0x0014;

    protected override void WndProc(ref Message m)
    {
        switch (m.Msg)
        {
            case WM_INPUT:
            {
                uint size = 256;
                if (W.GetRawInputData(m.LParam, W.RID_INPUT, rawBuf, ref size, (uint)HeaderSize) != uint.MaxValue
                    && Marshal.ReadInt32(rawBuf) == W.RIM_TYPEMOUSE)
                {
                    // Offsets follow the RAWMOUSE layout: flags at 0, button transition flags at
                    // 4, relative X at 12 and relative Y at 16.
                    ushort flags = (ushort)Marshal.ReadInt16(rawBuf, HeaderSize);
                    ushort buttons = (ushort)Marshal.ReadInt16(rawBuf, HeaderSize + 4);
                    int lx = Marshal.ReadInt32(rawBuf, HeaderSize + 12);
                    int ly = Marshal.ReadInt32(rawBuf, HeaderSize + 16);
                    if ((flags & W.MOUSE_MOVE_ABSOLUTE) != 0) { lx = 0; ly = 0; }   // tablets: ignore
                    if (lx != 0 || ly != 0 || buttons != 0) Input.Enqueue((lx, ly, buttons));
                }
                break;                          // signal return so DefWindowProc cleans up
            }
            case WM_KEYDOWN: case WM_SYSKEYDOWN:
                // Returning here keeps key messages from the base handler, so they are only
                // queued.
                KeysDown.Enqueue((Keys)(int)m.WParam);
                return;
            case WM_ACTIVATEAPP:
                // A non-zero wParam means this app is being activated; zero means another app took
                // focus.
                Active = m.WParam != IntPtr.Zero;
                break;
            case WM_SETCURSOR:                  // the cursor is never shown
                Cursor.Current = null; m.Result = (IntPtr)1; return;
            case WM_ERASEBKGND:
                m.Result = (IntPtr)1; return;
        }
        base.WndProc(ref m);
    }

    protected override void Dispose(bool disposing)
    {
        if (rawBuf != IntPtr.Zero) { Marshal.FreeHGlobal(rawBuf); rawBuf = IntPtr.Zero; }
        base.Dispose(disposing);
    }
}

public static class Game
{
    public static bool Running { get; private set; }

    public static void Start(GameRequest req)
    {
        // A request made while a session runs is dropped, and neither callback fires.
        if (Running) return;
        Running = true;
        var thread = new System.Threading.Thread(() =>
        {
            List<SessionResult> results = null;
            string error = null;
            try { results = new Session(req).Run(); }
            catch (Exception ex)
            {
                error = ex.Message;
                // A failure while logging is swallowed so it cannot replace the error passed to
                // Failed.
                try { Kit.Host.Log(ex); } catch { }
            }
            finally { Running = false; }
            // Callbacks run on the game thread, after Running is already false.
            if (error != null) req.Failed?.Invoke(error);
            else req.Done?.Invoke(results);
        }) { IsBackground = true, Name = "Crimson game" };
        thread.SetApartmentState(System.Threading.ApartmentState.STA); // required for Show()
        thread.Start();
    }
}
