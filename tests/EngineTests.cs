using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Crimson.Aim.Core;
using Crimson.Aim.Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Crimson.Aim.Tests
{
    public class EngineTests
    {
        public EngineTests() => Crimson.Kit.Host.DataDir = Path.Combine(Path.GetTempPath(), "crimson-tests-" + Guid.NewGuid());

        static void X(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        // What the game window shows, read back from the X screen: a green dot crosshair at the
        // centre in the countdown and in play, none on the round-end screens, and the countdown's
        // number in the target colour above the centre.
        enum Shown { NoCrosshair, Countdown, Play }

        static Shown Seen()
        {
            using (var bmp = new Bitmap(800, 450))
            {
                using (var g = Graphics.FromImage(bmp)) g.CopyFromScreen(0, 0, 0, 0, bmp.Size);
                Color c = bmp.GetPixel(400, 225);
                if (c.G < 200 || c.R > 80 || c.B > 80) return Shown.NoCrosshair;
                int red = 0;
                for (int y = 100; y < 170; y++)
                    for (int x = 360; x < 440; x++)
                    {
                        Color p = bmp.GetPixel(x, y);
                        if (p.R > 200 && p.G < 90 && p.B < 130) red++;
                    }
                return red > 100 ? Shown.Countdown : Shown.Play;
            }
        }

        static void WaitFor(Func<Shown, bool> shown, string what)
        {
            var sw = Stopwatch.StartNew();
            while (!shown(Seen()))
            {
                Assert.True(sw.Elapsed.TotalSeconds < 120, "the game never showed " + what);
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void PlayedPlaylist()
        {
            List<SessionResult> results = null;
            string error = null;
            var ended = new ManualResetEventSlim();
            var settings = new AimSettings { Duration = 4 };
            settings.Crosshair = new Crosshair { Style = "dot", Color = "#00FF00", Thickness = 6, Outline = false };
            Game.Start(new GameRequest
            {
                Scenarios = new[] { "spidershot", "spidershot" },
                Settings = settings,
                Screen = new Rectangle(0, 0, 800, 450),
                Done = r => { results = r; ended.Set(); },
                Failed = m => { error = m; ended.Set(); },
            });
            X("search --sync --name \"Crimson Aim Trainer\" windowfocus --sync");
            // Round 1: once play starts, the first target stands dead ahead.
            WaitFor(s => s == Shown.Play, "round 1's play");
            X("click 1");
            WaitFor(s => s == Shown.NoCrosshair, "round 1's end");
            X("key space");
            // Round 2: turned away from it, then a shot once play starts.
            WaitFor(s => s != Shown.NoCrosshair, "round 2");
            X("mousemove_relative 300 0");
            WaitFor(s => s == Shown.Play, "round 2's play");
            X("click 1");
            WaitFor(s => s == Shown.NoCrosshair, "the session's end");
            X("key Escape");
            Assert.True(ended.Wait(20000), "the session did not end");
            Assert.Null(error);
            Assert.Equal(2, results.Count);
            Assert.Equal((1, 1), (results[0].Shots, results[0].Hits));
            Assert.Equal((1, 0), (results[1].Shots, results[1].Hits));
        }

        // Where a clip lies, inverted: a plain address on the stack would itself keep the collector
        // from moving the clip.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static long At(Sound s) => ~Marshal.UnsafeAddrOfPinnedArrayElement(s.Hit, 0).ToInt64();

        [Fact]
        public void SoundClipsAreWholeWavsThatSaturateRatherThanWrap()
        {
            var hit = new Sound(60).Hit;
            // 0.035 s at 44100 Hz: 1543 samples after the 44-byte header.
            Assert.Equal(44 + 1543 * 2, hit.Length);
            Assert.Equal(hit.Length - 8, BitConverter.ToInt32(hit, 4));
            Assert.Equal(1543 * 2, BitConverter.ToInt32(hit, 40));
            // Far too loud: the tone flattens at full scale instead of wrapping round.
            var loud = new Sound(100000).Tick;
            int full = 0;
            for (int i = 44; i < loud.Length; i += 2) if (Math.Abs((int)BitConverter.ToInt16(loud, i)) == 32767) full++;
            Assert.True(full > (loud.Length - 44) / 2 * 0.8, full + " samples at full scale");
            // An asynchronous PlaySound goes on reading the clip after the call returns, so a
            // collection must not move it.
            var sound = new Sound(60);
            long at = At(sound);
            GC.Collect();
            Assert.Equal(at, At(sound));
        }

        [Fact]
        public void HexReadsColoursWithTheAlphaGiven()
        {
            Assert.Equal(new[] { 1f, 128 / 255f, 0f, 1f }, Renderer.Hex("#FF8000"));
            Assert.Equal(new[] { 1f, 128 / 255f, 0f, 0.5f }, Renderer.Hex("#20FF8000", 0.5f));
            Assert.Equal(new[] { 1f, 1f, 1f, 1f }, Renderer.Hex(null));
        }

        [Fact]
        public void Snapshot()
        {
            string file = Path.Combine(Path.GetTempPath(), "crimson-snap-" + Guid.NewGuid() + ".png");
            Assert.Equal(0, Crimson.Aim.UI.Program.Main(new[] { "--snapshot", file, "strafe" }));
            using (var bmp = new Bitmap(file))
            {
                var seen = new HashSet<int>();
                for (int y = 0; y < bmp.Height; y += 7)
                    for (int x = 0; x < bmp.Width; x += 7)
                        seen.Add(bmp.GetPixel(x, y).ToArgb());
                Assert.True(seen.Count > 50, seen.Count + " colours");
            }
        }
    }
}
