/*
 * Plays a request's playlist of scenarios in a game window and returns one SessionResult per
 * finished round. Run creates the window, the OpenGL context, the Renderer and the Sound, then
 * either renders a single still to a PNG when a snapshot file is set, or registers raw mouse
 * input, captures the cursor and enters Loop. Each pass of Loop pumps window messages, turns
 * queued keys into phase changes in HandleKeys, advances the shared Frame in Step and draws it.
 * Phases run from Countdown to Playing to RoundEnd or Finished, and Paused can interrupt the first
 * two.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Crimson.Aim.Core;
using Crimson.Kit;

namespace Crimson.Aim.Engine
{
    /// <summary>
    /// Runs the playlist inside the game window: timer, mouse-look, input, the frame loop.
    /// Plays, then tells the launcher how it went.
    /// </summary>
    internal sealed class Session
    {
        /// <summary>
        /// Bit masks tested against the flags of each queued input event: LDown fires and starts
        /// holding, LUp ends the hold.
        /// </summary>
        const ushort LDown = 1, LUp = 2;

        readonly GameRequest req;
        readonly AimSettings set;
        GameForm form;
        IntPtr hdc, ctx;
        Renderer render;
        Sound sound;

        /// <summary>
        /// index is the playlist position of the current round; held and fireAcc drive automatic
        /// fire; quit ends Loop.
        /// </summary>
        int index;
        bool held, quit;
        double fireAcc;
        /// <summary>
        /// Phase to return to when a pause ends, so a pause during the countdown resumes the
        /// countdown.
        /// </summary>
        Phase pausedFrom = Phase.Playing;
        /// <summary>
        /// Seconds spent in RoundEnd, used for its 7-second auto-advance.
        /// </summary>
        double phaseTimer;
        /// <summary>
        /// Last whole second announced with a tick during the countdown.
        /// </summary>
        int lastTick;
        /// <summary>
        /// Tracks whether Capture has clipped and hidden the cursor, so a repeated call with the
        /// same value does nothing.
        /// </summary>
        bool captured;
        readonly Random rng = new Random();
        readonly Frame frame = new Frame();
        readonly List<SessionResult> results = new List<SessionResult>();

        public Session(GameRequest r) { req = r; set = r.Settings; }

        /// <summary>
        /// Runs the session from start to end and returns the accumulated results; everything
        /// acquired is released in the finally block, whether the loop ends normally or an
        /// exception escapes.
        /// </summary>
        public List<SessionResult> Run()
        {
            // Paired with timeEndPeriod(1) at the end of the finally block.
            W.timeBeginPeriod(1);
            try
            {
                form = new GameForm();
                Rectangle screen = req.Screen.IsEmpty ? Screen.PrimaryScreen.Bounds : req.Screen;
                // A snapshot always uses a 1600x900 window, whatever screen was requested.
                if (req.SnapshotFile != null) screen = new Rectangle(0, 0, 1600, 900);
                form.Bounds = screen;
                // Only a live session keeps the window on top.
                form.TopMost = req.SnapshotFile == null;
                form.Show();
                form.Activate();
                W.SetForegroundWindow(form.Handle);

                InitGl();
                render = new Renderer(set);
                render.Init(form.ClientSize.Width, form.ClientSize.Height, req.FontFile);
                // Volume 0 silences the snapshot run.
                sound = new Sound(req.SnapshotFile != null ? 0 : set.Volume);

                if (req.SnapshotFile != null)
                {
                    // The early return still passes through the finally block, which tears down
                    // the context and the window.
                    Snapshot();
                    return results;
                }

                // Raw mouse input is registered and the cursor captured before the first round is
                // set up and the loop begins.
                RegisterRaw(true);
                Capture(true);
                StartRound(0);
                Loop();
            }
            finally
            {
                // Unregistering is wrapped so a failure there cannot stop the rest of the cleanup;
                // Capture(false) does nothing unless the cursor was captured.
                try { RegisterRaw(false); } catch { }
                Capture(false);
                // The context is released from the thread before it is deleted.
                if (ctx != IntPtr.Zero) { GL.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero); GL.wglDeleteContext(ctx); }
                if (hdc != IntPtr.Zero && form != null) W.ReleaseDC(form.Handle, hdc);
                try { form?.Close(); form?.Dispose(); } catch { }
                sound?.Dispose();
                W.timeEndPeriod(1);
            }
            return results;
        }

        /// <summary>
        /// Picks a double-buffered RGBA pixel format with 24-bit depth for the window's device
        /// context, makes a new OpenGL context current on this thread, and sets vsync from FpsCap;
        /// failure at either of the first two steps throws with a message for the player.
        /// </summary>
        void InitGl()
        {
            hdc = W.GetDC(form.Handle);
            var pfd = new W.PIXELFORMATDESCRIPTOR
            {
                nSize = (ushort)Marshal.SizeOf(typeof(W.PIXELFORMATDESCRIPTOR)),
                nVersion = 1,
                dwFlags = W.PFD_DRAW_TO_WINDOW | W.PFD_SUPPORT_OPENGL | W.PFD_DOUBLEBUFFER,
                iPixelType = W.PFD_TYPE_RGBA,
                cColorBits = 32,
                cAlphaBits = 8,
                cDepthBits = 24,
            };
            int fmt = W.ChoosePixelFormat(hdc, ref pfd);
            if (fmt == 0 || !W.SetPixelFormat(hdc, fmt, ref pfd))
                throw new Exception("This PC could not start OpenGL (pixel format). Update your graphics driver.");
            ctx = GL.wglCreateContext(hdc);
            if (ctx == IntPtr.Zero || !GL.wglMakeCurrent(hdc, ctx))
                throw new Exception("This PC could not start OpenGL. Update your graphics driver.");

            IntPtr sp = GL.wglGetProcAddress("wglSwapIntervalEXT");
            // The swap-interval function is an extension looked up at run time; only pointer
            // values above 3 are taken as a real function, and otherwise vsync is left as it is.
            if (sp != IntPtr.Zero && sp.ToInt64() > 3)
            {
                var swap = (GL.SwapIntervalFn)Marshal.GetDelegateForFunctionPointer(sp, typeof(GL.SwapIntervalFn));
                // FpsCap -1 turns vsync on with interval 1; any other value turns it off and
                // leaves pacing to Cap.
                swap(set.FpsCap == -1 ? 1 : 0);
            }
            Host.Log("OpenGL: " + GL.GetString(GL.RENDERER) + " / " + GL.GetString(GL.VERSION));
        }

        // RawInput: the right way to read a mouse. The system merges WM_MOUSEMOVE at a fixed
        // rate; raw input is what the hardware reported, with nothing in between. It also keeps
        // flowing when the cursor is locked, which is the whole point of capturing it.
        void RegisterRaw(bool on)
        {
            var dev = new W.RAWINPUTDEVICE
            {
                UsagePage = 0x01, // generic desktop
                Usage = 0x02,     // mouse
                Flags = on ? 0u : W.RIDEV_REMOVE,
                Target = on ? form.Handle : IntPtr.Zero
            };
            W.RegisterRawInputDevices(new[] { dev }, 1, (uint)Marshal.SizeOf(typeof(W.RAWINPUTDEVICE)));
        }

        /// <summary>
        /// Clips the cursor to a tiny box at the window centre and hides it, or releases and shows
        /// it; before the form exists it does nothing.
        /// </summary>
        void Capture(bool on)
        {
            if (on == captured || form == null) return;
            captured = on;
            if (on)
            {
                Rectangle b = form.Bounds;
                // The box reaches one pixel each way from the centre: a window at 0,0 sized
                // 1600x900 gives Left 799, Top 449, Right 801, Bottom 451.
                var r = new W.RECT { Left = b.Left + b.Width / 2 - 1, Top = b.Top + b.Height / 2 - 1,
                                     Right = b.Left + b.Width / 2 + 1, Bottom = b.Top + b.Height / 2 + 1 };
                W.ClipCursor(ref r);
                Cursor.Hide();
            }
            else
            {
                W.UnclipCursor(IntPtr.Zero);
                Cursor.Show();
            }
        }

        // ----- rounds -----

        void StartRound(int i)
        {
            // Resets the Frame for playlist entry i: builds a fresh scenario scaled by the
            // weapon's SizeMul, seeds it from rng, restores its start view and enters a 3-second
            // countdown; used for the first round, for restarts with R, and for advancing.
            index = i;
            var scenario = Scenarios.Create(req.Scenarios[i]);
            scenario.SizeMul = GameWeapon.Get(set.Weapon).SizeMul;
            scenario.Begin(rng.Next());
            frame.S = scenario;
            frame.Yaw = scenario.StartYaw; frame.Pitch = scenario.StartPitch;
            frame.Duration = set.Duration; frame.TimeLeft = set.Duration;
            frame.Phase = Phase.Countdown; frame.Countdown = 3.0;
            // One above the first whole second, so the countdown's first frame, whose ceiling is
            // 3, plays a tick.
            lastTick = 4;
            // A label appears only for playlists of more than one entry; i = 1 in a three-entry
            // warm-up reads WARM-UP 2/3.
            frame.Progress = req.Scenarios.Length > 1
                ? (req.Warmup ? "WARM-UP " : "ROUND ") + (i + 1) + "/" + req.Scenarios.Length : null;
            frame.Particles.Clear(); frame.Floaters.Clear(); frame.HitMarker = 0;
            held = false; fireAcc = 0;
            // Input queued before the round began is dropped, along with held and the auto-fire
            // remainder.
            Input().Clear();
        }

        Queue<(int dx, int dy, ushort flags)> Input() { return form.Input; }

        /// <summary>
        /// Records the finished round, compares it with the stored best for its scenario, and moves
        /// to RoundEnd when another entry follows or to Finished after the last one.
        /// </summary>
        void EndRound()
        {
            var result = frame.S.Result(set.Duration, set.Cm360, true);
            results.Add(result);
            int prev;
            // A scenario with no stored best leaves prev at 0.
            req.Bests.TryGetValue(result.Scenario, out prev);
            frame.Last = result;
            frame.PrevBest = prev;
            // A new best is announced only over an existing positive best: prev 0 and score 500
            // stores 500 quietly, prev 400 and score 500 stores it and sets NewBest, and an equal
            // score changes nothing.
            frame.NewBest = result.Score > prev && prev > 0;
            if (result.Score > prev) req.Bests[result.Scenario] = result.Score;
            frame.HasNext = index + 1 < req.Scenarios.Length;
            // A separate scenario is created only to read the next entry's name.
            frame.NextName = frame.HasNext ? Scenarios.Create(req.Scenarios[index + 1]).Name : null;
            frame.Phase = frame.HasNext ? Phase.RoundEnd : Phase.Finished;
            phaseTimer = 0;
            sound.Play(sound.End);
        }

        // ----- the loop -----

        void Loop()
        {
            var sw = Stopwatch.StartNew();
            double prev = 0;
            double fpsTimer = 0; int fpsFrames = 0;

            // Runs until quit is set or the form is disposed; one pass is one frame.
            while (!quit && !form.IsDisposed)
            {
                Pump();
                double now = sw.Elapsed.TotalSeconds;
                // dt is capped at 50 ms, so a long stall advances the round by at most that much
                // in one step.
                double dt = Math.Min(0.05, now - prev);
                prev = now;
                fpsFrames++; fpsTimer += dt;
                // Fps is averaged over windows of at least half a second: 72 frames in 0.5 s gives
                // 144.
                if (fpsTimer >= 0.5) { frame.Fps = fpsFrames / fpsTimer; fpsFrames = 0; fpsTimer = 0; }

                // Lose focus mid-run and the clock stops; otherwise you come back to a dead round.
                if (!form.Active && (frame.Phase == Phase.Playing || frame.Phase == Phase.Countdown))
                {
                    pausedFrom = frame.Phase;
                    frame.Phase = Phase.Paused;
                    Capture(false);
                }

                HandleKeys();

                Step(dt);
                // A quit requested by a key in this pass skips drawing.
                if (quit) break;

                // Resize is skipped while the client area has no width.
                if (form.ClientSize.Width > 0) render.Resize(form.ClientSize.Width, form.ClientSize.Height);

                render.Draw(frame);
                W.SwapBuffers(hdc);

                // Pacing is measured from the time sampled at the start of this pass.
                Cap(sw, now);
            }
        }

        void Pump()
        {
            W.MSG m;
            // Dispatches every waiting message without blocking, before the pass reads the form's
            // key and input queues.
            while (W.PeekMessage(out m, IntPtr.Zero, 0, 0, W.PM_REMOVE)) { W.TranslateMessage(ref m); W.DispatchMessage(ref m); }
        }

        /// <summary>
        /// Waits out the rest of the frame budget when FpsCap is positive, sleeping in 1 ms steps
        /// until 1.5 ms before the target and then spinning for the remainder; with FpsCap 240 the
        /// target is frameStart plus about 4.17 ms, and 0 or -1 skip waiting.
        /// </summary>
        void Cap(Stopwatch sw, double frameStart)
        {
            if (set.FpsCap <= 0) return;
            double target = frameStart + 1.0 / set.FpsCap;
            while (sw.Elapsed.TotalSeconds < target - 0.0015) Thread.Sleep(1);
            while (sw.Elapsed.TotalSeconds < target) Thread.SpinWait(50);
        }

        /// <summary>
        /// Consumes every queued key; each key's meaning depends on the phase at the moment it is
        /// read, so Escape followed by Space in one pass pauses and then resumes.
        /// </summary>
        void HandleKeys()
        {
            while (form.KeysDown.Count > 0)
            {
                Keys k = form.KeysDown.Dequeue();
                switch (frame.Phase)
                {
                    case Phase.Countdown:
                    case Phase.Playing:
                        if (k == Keys.Escape) { pausedFrom = frame.Phase; frame.Phase = Phase.Paused; Capture(false); }
                        else if (k == Keys.R) StartRound(index);
                        break;
                    case Phase.Paused:
                        // Resuming returns to the phase paused from, recaptures and refocuses, and
                        // drops queued motion and the held button, so no jump or leftover fire
                        // follows.
                        if (k == Keys.Escape || k == Keys.Space) { frame.Phase = pausedFrom; Capture(true); W.SetForegroundWindow(form.Handle); Input().Clear(); held = false; }
                        else if (k == Keys.R) { StartRound(index); Capture(true); }
                        else if (k == Keys.Q) quit = true;
                        break;
                    case Phase.RoundEnd:
                        // RoundEnd is only entered when another entry exists, so index + 1 is in
                        // range here.
                        if (k == Keys.Space || k == Keys.Return) StartRound(index + 1);
                        else if (k == Keys.Escape) quit = true;
                        break;
                    case Phase.Finished:
                        // Space or Return replays from the first entry, and results from earlier
                        // passes stay in the list.
                        if (k == Keys.Space || k == Keys.Return) StartRound(0);
                        else if (k == Keys.Escape) quit = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Advances everything by dt: effects age in every phase, then the current phase applies
        /// its own rules and may switch phase.
        /// </summary>
        void Step(double dt)
        {
            double dpc = set.DegPerCount;
            // Particles and floaters age in every phase — a hit has to finish its pop.
            foreach (var p in frame.Particles) { p.Age += dt; p.V = p.V + new Vec3(0, -9.0 * dt, 0); p.P = p.P + p.V * dt; }
            // Particles fall with a constant downward 9 units per second squared, velocity updated
            // before position, and are removed once Age reaches Life.
            frame.Particles.RemoveAll(p => p.Age >= p.Life);
            foreach (var f in frame.Floaters) f.Age += dt;
            // Floaters last a fixed 0.7 seconds.
            frame.Floaters.RemoveAll(f => f.Age >= 0.7);
            if (frame.HitMarker > 0) frame.HitMarker -= dt;

            switch (frame.Phase)
            {
                case Phase.Countdown:
                {
                    // During the countdown the view can move, but click flags are discarded.
                    DrainLook(dpc);
                    frame.Countdown -= dt;
                    // The second on show is the ceiling: 2.4 s left shows 3, and 0.3 s shows 1.
                    int n = (int)Math.Ceiling(frame.Countdown);
                    // Each drop of the ceiling below lastTick plays a tick, so 3, 2 and 1 each
                    // sound once; 0 is excluded because the Go sound takes its place.
                    if (n < lastTick && n > 0) { sound.Play(sound.Tick); lastTick = n; }
                    if (frame.Countdown <= 0) { frame.Phase = Phase.Playing; sound.Play(sound.Go); held = false; }
                    break;
                }
                case Phase.Playing:
                {
                    // The scenario advances before this frame's input is applied.
                    frame.S.Tick(dt);
                    var q = Input();
                    while (q.Count > 0)
                    {
                        var (dx, dy, flags) = q.Dequeue();
                        Look(dx, dy, dpc);
                        // A press fires at once and restarts the accumulator, so the next
                        // automatic shot comes a full period later.
                        if ((flags & LDown) != 0) { held = true; fireAcc = 0; Shoot(); }
                        if ((flags & LUp) != 0) held = false;
                    }
                    // Holding in an automatic scenario fires every 1 / FireRate seconds and
                    // carries the remainder; at FireRate 10 with 16 ms frames, shots fall on every
                    // sixth or seventh frame, and the while loop allows several shots in one frame
                    // when the period is shorter than dt.
                    if (frame.S.Auto && held)
                    {
                        fireAcc += dt;
                        double period = 1.0 / frame.S.FireRate;
                        while (fireAcc >= period) { fireAcc -= period; Shoot(); }
                    }
                    // Hit events from this frame's shots become effects before the frame is drawn.
                    Drain();
                    frame.TimeLeft -= dt;
                    // TimeLeft is clamped to 0 so a negative time is never shown.
                    if (frame.TimeLeft <= 0) { frame.TimeLeft = 0; EndRound(); }
                    break;
                }
                case Phase.Paused:
                    Input().Clear(); // ignore motion while paused, so resume is smooth
                    break;
                case Phase.RoundEnd:
                    Input().Clear();
                    phaseTimer += dt;
                    // RoundEnd advances by itself after 7 seconds, and NextIn is the remaining
                    // wait shown for it.
                    frame.NextIn = 7.0 - phaseTimer;
                    if (phaseTimer > 7.0) StartRound(index + 1);
                    break;
                case Phase.Finished:
                    Input().Clear();
                    break;
            }
        }

        /// <summary>
        /// Applies queued motion to the view and ignores the button flags.
        /// </summary>
        void DrainLook(double dpc)
        {
            var q = Input();
            while (q.Count > 0) { var (dx, dy, _) = q.Dequeue(); Look(dx, dy, dpc); }
        }

        /// <summary>
        /// Turns counts into degrees with DegPerCount; positive dy lowers pitch, which stays within
        /// -89 to 89, and yaw wraps once into the -180 to 180 range, so 179 plus 3 becomes -178.
        /// </summary>
        void Look(int dx, int dy, double dpc)
        {
            frame.Yaw += dx * dpc; frame.Pitch = M.Clamp(frame.Pitch - dy * dpc, -89, 89);
            if (frame.Yaw > 180) frame.Yaw -= 360;
            if (frame.Yaw < -180) frame.Yaw += 360;
        }

        void Shoot()
        {
            // Every shot starts at the origin and points along the current view direction.
            frame.S.Fire(new Ray(Vec3.Zero, M.Forward(frame.Yaw, frame.Pitch)));
        }

        /// <summary>
        /// Turns the scenario's queued events into feedback: misses are skipped, hits set the hit
        /// marker and play a sound, kills add a burst of 18 particles in the target colour, and a
        /// floating label is added for each hit in automatic scenarios or only for headshots
        /// otherwise.
        /// </summary>
        void Drain()
        {
            var col = Renderer.Hex(set.TargetColor, 1f);
            while (frame.S.Events.Count > 0)
            {
                var e = frame.S.Events.Dequeue();
                if (e.Miss) continue;
                frame.HitMarker = 0.12;
                frame.HitHead = e.Head;
                frame.HitKill = e.Kill;
                if (e.Kill)
                {
                    sound.Play(e.Head ? sound.Head : sound.Kill);
                    for (int i = 0; i < 18; i++)
                    {
                        // The vertical part ranges from -0.2 to 0.8 before normalising, so bursts
                        // lean upward; speed is 2 to 6 and life 0.35 to 0.6 seconds.
                        Vec3 d = new Vec3(rng.NextDouble() - 0.5, rng.NextDouble() - 0.2, rng.NextDouble() - 0.5).Normalized;
                        frame.Particles.Add(new Particle {
                            P = e.Point, V = d * (2.0 + rng.NextDouble() * 4.0),
                            Life = 0.35 + rng.NextDouble() * 0.25,
                            R = col[0], G = col[1], B = col[2], Size = 7 + (float)rng.NextDouble() * 5 });
                    }
                }
                else sound.Play(e.Head ? sound.Head : sound.Hit);
                if (frame.S.Auto || e.Head)
                {
                    frame.Floaters.Add(new Floater {
                        P = e.Point, Text = frame.S.Auto ? e.Damage.ToString() : "HEADSHOT", Head = e.Head });
                }
                // At most 12 floaters are kept, and the oldest is dropped first.
                if (frame.Floaters.Count > 12) frame.Floaters.RemoveAt(0);
            }
        }

        // ----- screenshot of a representative frame -----
        void Snapshot()
        {
            // A fixed seed and 90 ticks of 1/60 s, 1.5 s in all, give the same scene on every run.
            var scenario = Scenarios.Create(req.Scenarios[0]);
            scenario.Begin(11);
            // Give the scene life before the photo: targets part-way through their flight,
            // and a round that already has numbers in it.
            for (int i = 0; i < 90; i++) scenario.Tick(1.0 / 60);
            frame.S = scenario; frame.Phase = Phase.Playing; frame.Duration = 60; frame.TimeLeft = 41.6;
            frame.Fps = 1240;
            frame.Progress = req.Warmup ? "WARM-UP 1/3" : null;
            // Aim at one real target and leave a shot behind it.
            var aimAt = scenario.Targets.FirstOrDefault(x => x.Alive);
            if (aimAt != null)
            {
                Vec3 at = aimAt.Kind == TargetKind.Bot ? new Vec3(aimAt.Pos.X + 1.2, aimAt.Pos.Y + 1.2, aimAt.Pos.Z) : aimAt.Pos + new Vec3(0.9, 0.3, 0);
                double y, p; M.Look(at, out y, out p); frame.Yaw = y; frame.Pitch = p;
                scenario.Score = 4200; scenario.Shots = 46; scenario.Hits = 41; scenario.Kills = 38;
                frame.Floaters.Add(new Floater { P = aimAt.Kind == TargetKind.Bot ? aimAt.Head : aimAt.Pos, Text = scenario.Auto ? "20" : "HEADSHOT", Head = !scenario.Auto, Age = 0.15 });
                for (int i = 0; i < 14; i++) frame.Particles.Add(new Particle { P = new Vec3(-1.3, 0.8, -10), V = Vec3.Zero, Life = 1, Age = 0.3, R = 1f, G = 0.18f, B = 0.29f, Size = 8f });
                // Settle them into a burst around the kill point.
                for (int i = 0; i < 14; i++) frame.Particles[i].P = new Vec3(-1.3 + Math.Cos(i) * 0.4, 0.8 + Math.Sin(i) * 0.4, -10);
                frame.HitMarker = 0.1;
            }
            // A second playlist entry of result or countdown picks the phase the still shows.
            if (req.Scenarios.Length > 1 && req.Scenarios[1] == "result") { frame.Phase = Phase.Finished; frame.Last = new SessionResult { Scenario = scenario.Id, Score = 24310, Accuracy = 0.912, Kills = 168, AvgKillMs = 356 }; frame.NewBest = true; frame.PrevBest = 23120; }
            if (req.Scenarios.Length > 1 && req.Scenarios[1] == "countdown") { frame.Phase = Phase.Countdown; frame.Countdown = 2.4; }

            int w = form.ClientSize.Width, h = form.ClientSize.Height;
            render.Resize(w, h);
            render.Draw(frame);
            // Finish waits for drawing to complete before the pixels are read.
            GL.Finish();
            // Four bytes per pixel, to match RGBA with unsigned bytes.
            var px = new byte[w * h * 4];
            GL.ReadPixels(0, 0, w, h, GL.RGBA, GL.UNSIGNED_BYTE, px);
            // OpenGL is bottom-up; PNG is top-down.
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[w * 4];
                for (int y = 0; y < h; y++)
                {
                    // Output row y comes from source row h - 1 - y.
                    Array.Copy(px, (h - 1 - y) * w * 4, row, 0, w * 4);
                    // Swaps bytes 0 and 2 of each pixel, turning RGBA byte order into the BGRA
                    // layout that Format32bppArgb stores, and forces full opacity.
                    for (int i = 0; i < row.Length; i += 4) { byte t = row[i]; row[i] = row[i + 2]; row[i + 2] = t; row[i + 3] = 255; }
                    // Rows are written at Scan0 plus y times Stride, since a bitmap row may be
                    // padded past w * 4 bytes.
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, w * 4);
                }
                bmp.UnlockBits(data);
                bmp.Save(req.SnapshotFile, ImageFormat.Png);
            }
        }
    }
}
