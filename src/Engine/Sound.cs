using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Crimson.Aim.Engine
{
    /// <summary>
    /// Sound effects, synthesised in code rather than shipped as files: every hit, kill and the
    /// session start/end tones are generated once as tiny PCM wavs and played with the Win32
    /// sound API (fast, fire-and-forget, no audio library to bundle or ship).
    /// </summary>
    internal sealed class Sound : IDisposable
    {
        /// <summary>
        /// Flag values passed straight to the Win32 PlaySound call; SndMemory means the first
        /// argument is an in-memory wav image rather than a file name.
        /// </summary>
        private const uint SndAsync = 0x0001;
        private const uint SndNoDefault = 0x0002;
        private const uint SndMemory = 0x0004;

        public byte[] Hit;
        public byte[] Kill;
        public byte[] Head;
        public byte[] Tick;
        public byte[] Go;
        public byte[] End;

        private readonly bool on;

        /// <summary>
        /// Every clip stays pinned while this Sound lives: an asynchronous PlaySound goes on
        /// reading it after the call returns, so the collector must not move it.
        /// </summary>
        private readonly GCHandle[] pins;

        public Sound(int volume)
        {
            // A volume of zero or below turns playback off entirely, but the clips are still
            // generated below.
            on = volume > 0;
            // Volume 60 gives a sample gain of 0.6; values above 100 push samples into the clamp
            // in Wav.
            double v = volume / 100.0;

            // A short, high blip: a confirmed hit.
            Hit = Wav(0.035, t => Tone(t, 2100, 0.035, 60) * 0.55, v);
            // Two rising sweeps layered together: an elimination.
            Kill = Wav(0.09, t => (Tone(t, 900 + 9000 * t, 0.09, 30) * 0.6) + (Tone(t, 1800 + 6000 * t, 0.09, 40) * 0.25), v);
            // A brighter, higher confirm for a headshot.
            Head = Wav(0.16, t => (Tone(t, 2600, 0.16, 18) * 0.5) + (Tone(t, 3900, 0.16, 25) * 0.25), v);
            // A soft, low tick.
            Tick = Wav(0.07, t => Tone(t, 660, 0.07, 30) * 0.45, v);
            // Round start: a single high "go" / round-end: a short two-note rise.
            Go = Wav(0.16, t => Tone(t, 1320, 0.16, 14) * 0.5, v);
            // The end cue switches notes at 0.18 s; the second note restarts its own clock at t -
            // 0.18 so it gets a fresh attack and decay.
            End = Wav(0.4, t => ((t < 0.18) ? Tone(t, 1046, 0.18, 10) : Tone(t - 0.18, 1568, 0.22, 9)) * 0.5, v);
            pins = Array.ConvertAll(new[] { Hit, Kill, Head, Tick, Go, End }, c => GCHandle.Alloc(c, GCHandleType.Pinned));
        }

        /// <summary>Stops whatever is still playing, then lets the clips go.</summary>
        public void Dispose()
        {
            W.PlaySound(null, IntPtr.Zero, 0);
            foreach (GCHandle p in pins)
                p.Free();
        }

        /// <summary>A sine tone that ducks over its length, attacks in three milliseconds and then dies out.</summary>
        private static double Tone(double t, double hz, double len, double decay)
        {
            // Ramps from 0 to 1 over the first three milliseconds, so the wave never jumps
            // straight to full level, which would click.
            double attack = Math.Min(1.0, t / 0.003);
            // The linear fade reaches zero exactly at len, so each clip ends on silence whatever
            // the exponential decay leaves.
            return Math.Sin(2 * Math.PI * hz * t) * Math.Exp(-decay * t) * attack * Math.Max(0.0, 1.0 - t / len);
        }

        private static byte[] Wav(double seconds, Func<double, double> f, double volume)
        {
            // Sample count at 44100 Hz mono; 0.035 s gives 1543 samples, or 3086 data bytes.
            int n = (int)(seconds * 44100);
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(new[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' });
                // RIFF chunk size is the file length minus 8: the 36 header bytes after it plus
                // the sample data.
                bw.Write(36 + n * 2);
                bw.Write(new[] { (byte)'W', (byte)'A', (byte)'V', (byte)'E', (byte)'f', (byte)'m', (byte)'t', (byte)' ' });
                bw.Write(16);
                bw.Write((short)1);           // PCM
                bw.Write((short)1);           // mono
                bw.Write(44100);
                // Byte rate = 44100 samples/s × 2 bytes per 16-bit mono sample.
                bw.Write(88200);
                // Block align: 2 bytes per sample frame.
                bw.Write((short)2);
                bw.Write((short)16);
                bw.Write(new[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a' });
                bw.Write(n * 2);
                for (int i = 0; i < n; i++)
                {
                    double t = i / 44100.0;
                    double s = f(t) * volume;
                    // Clamped to ±32767 so a mix of two tones over 1.0, or a high volume,
                    // saturates instead of wrapping round when cast to short.
                    bw.Write((short)Math.Max(-32767.0, Math.Min(32767.0, s * 32767)));
                }
                // The whole wav must stay in memory, and in place, for as long as an asynchronous
                // PlaySound may still be reading it; the constructor pins each clip.
                return ms.ToArray();
            }
        }

        public void Play(byte[] wav)
        {
            // Muted or missing clips are skipped silently.
            if (!on || wav == null)
                return;
            try
            {
                // Fire-and-forget: SndAsync returns immediately, and a new call cuts off any sound
                // still playing.
                W.PlaySound(wav, IntPtr.Zero, SndMemory | SndAsync | SndNoDefault);
            }
            catch { }
        }
    }

    /// <summary>
    /// The interface font, rendered once with GDI+ into a single texture so every
    /// screen, HUD number and title can be drawn with ordinary textured quads.
    /// </summary>
    internal sealed class TextAtlas
    {
        /// <summary>
        /// The texture is 1024×1024 RGBA; every glyph rectangle and UV below is relative to this
        /// size.
        /// </summary>
        private const int Size = 1024;
        /// <summary>
        /// Glyphs are baked at 64 px, and drawing scales them by height / Px.
        /// </summary>
        private const float Px = 64f;

        private uint tex;
        /// <summary>
        /// These arrays are indexed by a character's position in Chars, so they must match its
        /// length and order.
        /// </summary>
        private readonly RectangleF[] rects = new RectangleF[Chars.Length];
        private readonly float[] adv = new float[Chars.Length];
        private float lineH;

        private static readonly string Chars = Glyphs();

        private static string Glyphs()
        {
            var s = new System.Text.StringBuilder();
            // Printable ASCII from space through '~', so '?' is always present for the fallback in
            // Index.
            for (int i = 32; i <= 126; i++)
                s.Append((char)i);
            // A few extra symbols appended after ASCII; their positions follow on from index 95.
            s.Append("·…×°—");
            return s.ToString();
        }

        private static int Index(char ch)
        {
            // Characters outside the atlas are drawn as the '?' glyph.
            int i = Chars.IndexOf(ch);
            // Linear search per character; Chars is about a hundred entries long.
            return i >= 0 ? i : Chars.IndexOf('?');
        }

        /// <summary>Bakes the font into an RGBA bitmap and reports each glyph's rectangle and advance.</summary>
        public static byte[] Build(string fontFile, out RectangleF[] r, out float[] a, out float lh)
        {
            r = new RectangleF[Chars.Length];
            a = new float[Chars.Length];
            var fonts = new System.Drawing.Text.PrivateFontCollection();
            FontFamily family = null;
            try
            {
                if (fontFile != null && File.Exists(fontFile))
                {
                    fonts.AddFontFile(fontFile);
                    // A bad or unreadable font file falls through to the system fonts below.
                    family = fonts.Families[0];
                }
            }
            catch { }
            if (family == null)
            {
                // If Bahnschrift is not installed, the FontFamily constructor throws and Segoe UI
                // is used.
                try { family = new FontFamily("Bahnschrift"); } catch { family = new FontFamily("Segoe UI"); }
            }

            using (var font = new Font(family, Px, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var bmp = new Bitmap(Size, Size, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    // GenericTypographic avoids the extra padding GDI+ adds to measurements, so
                    // widths are close to the ink width.
                    var sf = StringFormat.GenericTypographic;
                    // Without this flag a lone space measures as zero width.
                    sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                    lh = font.GetHeight(g);

                    float x = 2, y = 2, rowH = lh + 4f;
                    for (int i = 0; i < Chars.Length; i++)
                    {
                        char ch = Chars[i];
                        string s = ch.ToString();
                        SizeF sz = g.MeasureString(s, font, 1000, sf);
                        // A space gets a fixed advance rather than its measured width.
                        float adv = Math.Max(1, sz.Width);
                        // Wraps to a new row when the glyph plus its padding would run past the
                        // texture edge. Rows are not checked against the bottom edge.
                        if (x + adv + 6 > Size)
                        {
                            x = 2;
                            y += rowH;
                        }
                        using (var br = new SolidBrush(Color.White))
                            g.DrawString(s, font, br, x + 2, y, sf);
                        // The rectangle is 4 px wider than the advance because the glyph was drawn
                        // 2 px to the right of x.
                        r[i] = new RectangleF(x, y, adv + 4, lh);
                        // A space gets a fixed advance of 64 × 0.28 ≈ 17.9 px instead of its
                        // measured width.
                        a[i] = (ch == ' ') ? Px * 0.28f : adv;
                        // Eight pixels of gap between glyphs keep linear and mipmap filtering from
                        // bleeding into neighbours.
                        x += adv + 8;
                    }
                }
                var data = bmp.LockBits(new Rectangle(0, 0, Size, Size), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var pixels = new byte[Size * Size * 4];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bmp.UnlockBits(data);
                // White text with the shape in the alpha, so one texture can tint any colour.
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    byte alpha = pixels[i + 3];
                    // Colour is forced to white and only coverage alpha is kept, so GL.Color4 in
                    // Draw sets the final colour.
                    pixels[i + 0] = 255;
                    pixels[i + 1] = 255;
                    pixels[i + 2] = 255;
                    pixels[i + 3] = alpha;
                }
                return pixels;
            }
        }

        public TextAtlas(string fontFile)
        {
            var pixels = Build(fontFile, out var r, out var a, out var lh);
            // Copied into the readonly fields because out parameters cannot be assigned to them
            // directly.
            Array.Copy(r, rects, r.Length);
            Array.Copy(a, adv, a.Length);
            lineH = lh;

            // Needs a current OpenGL context on this thread when constructed.
            uint[] tx = new uint[1];
            GL.GenTextures(1, tx);
            tex = tx[0];
            GL.BindTexture(GL.TEXTURE_2D, tex);
            // Trilinear minification keeps small HUD text from shimmering, and it needs the
            // mipmaps built below.
            GL.TexParameteri(GL.TEXTURE_2D, GL.TEXTURE_MIN_FILTER, GL.LINEAR_MIPMAP_LINEAR);
            GL.TexParameteri(GL.TEXTURE_2D, GL.TEXTURE_MAG_FILTER, GL.LINEAR);
            GL.TexParameteri(GL.TEXTURE_2D, GL.TEXTURE_WRAP_S, GL.CLAMP);
            GL.TexParameteri(GL.TEXTURE_2D, GL.TEXTURE_WRAP_T, GL.CLAMP);
            // Internal format 4 is RGBA. The mipmaps are built from the full 1024² bitmap.
            GLU.Build2DMipmaps(GL.TEXTURE_2D, 4, Size, Size, GL.RGBA, GL.UNSIGNED_BYTE, pixels);
        }

        /// <summary>Width a string would take at the given pixel height.</summary>
        public float Measure(string s, float height)
        {
            float scale = height / Px, x = 0;
            foreach (char ch in s)
            {
                int i = Index(ch);
                // Must use the same advance and extra 2%-of-height tracking as Draw, or alignment
                // will drift.
                x += adv[i] * scale + height * 0.02f;
            }
            return x;
        }

        /// <summary>
        /// Draws a string with its left edge at x and its cap top at y; align is 0 left, 0.5 centre, 1 right.
        /// The colour is multiplied over the white glyphs, so the same atlas serves every label.
        /// </summary>
        public void Draw(string s, float x, float y, float height, float r, float g, float b, float a, float align = 0f)
        {
            if (string.IsNullOrEmpty(s))
                return;

            float scale = height / Px;
            // align scales the measured width: 0.5 shifts left by half the width to centre the
            // text.
            x -= Measure(s, height) * align;

            GL.Enable(GL.TEXTURE_2D);
            GL.BindTexture(GL.TEXTURE_2D, tex);
            GL.Color4(r, g, b, a);
            GL.Begin(GL.QUADS);
            foreach (char ch in s)
            {
                int i = Index(ch);
                var rc = rects[i];
                // UVs are pixel rectangles divided by the atlas size; rows run top-down, matching
                // the bitmap scanline order.
                float u0 = rc.X / Size, v0 = rc.Y / Size, u1 = rc.Right / Size, v1 = rc.Bottom / Size;
                float w = rc.Width * scale, h = lineH * scale;
                GL.TexCoord(u0, v0); GL.Vertex2(x, y);
                GL.TexCoord(u1, v0); GL.Vertex2(x + w, y);
                GL.TexCoord(u1, v1); GL.Vertex2(x + w, y + h);
                GL.TexCoord(u0, v1); GL.Vertex2(x, y + h);
                x += adv[i] * scale + height * 0.02f;
            }
            GL.End();
            GL.Disable(GL.TEXTURE_2D);
        }

        /// <summary>Draws the string twice (offset dark behind) so it reads over a busy scene.</summary>
        public void DrawShadow(string s, float x, float y, float height, float r, float g, float b, float a, float align = 0f)
        {
            // Offset grows with size but never drops below 1.5 units, so the shadow stays visible
            // on small text.
            float off = Math.Max(1.5f, height * 0.05f);
            // The shadow is drawn first so the coloured text lands on top of it.
            Draw(s, x + off, y + off, height, 0f, 0f, 0f, a * 0.55f, align);
            Draw(s, x, y, height, r, g, b, a, align);
        }
    }
}
