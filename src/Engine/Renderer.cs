/*
 * Draws each frame of a target-shooting scene with fixed-function OpenGL: a 3D pass for the arena
 * box, cover blocks, target shadows, lit targets and particles, then a 2D pixel-space pass for
 * health bars, floating damage text, HUD panels, crosshair and phase overlays. Init must run once,
 * with a GL context current, before Draw; it chooses the arena palette, sets lasting GL state,
 * compiles the sphere and cylinder display lists and loads the text atlas. Resize only updates the
 * width, height and aspect that Draw and Project read. Project repeats Draw's camera rotation in
 * software so that 2D labels sit on 3D points. Screen sizes scale with U, the window height
 * divided by 1080.
 */
using System;
using Crimson.Aim.Core;

namespace Crimson.Aim.Engine
{
    sealed class Renderer
    {
        private readonly AimSettings set;
        public Renderer(AimSettings settings) { set = settings; }

        /// <summary>
        /// Parses "#RRGGBB" into an RGBA float array, with each channel divided by 255 and alpha
        /// taken from the argument. Null falls back to "#FFFFFF". An 8-digit string has its first
        /// two digits dropped, so "#80FF0000" is read as "FF0000". Any other length or a non-hex
        /// digit makes Convert.ToInt32 throw.
        /// </summary>
        public static float[] Hex(string hex, float a = 1f)
        {
            hex = (hex ?? "#FFFFFF").TrimStart('#');
            if (hex.Length == 8) hex = hex.Substring(2);
            int v = Convert.ToInt32(hex, 16);
            return new float[] { ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f, a };
        }

        int w, h;
        IntPtr quad;
        uint sphereList, cylList;
        TextAtlas text;
        /// <summary>
        /// Palette colours, each an RGBA array from Hex. They are filled by Init, and every draw
        /// method reads them, so nothing may draw before Init.
        /// </summary>
        float[] bg, floor, line, wall, accent, tc;
        double vfov, aspect;

        /// <summary>
        /// Palette colours and GL state set here last for the renderer's life, because Draw only
        /// toggles blend, fog, lighting and depth and does not set them again. An Arena value other
        /// than "grid" or "crimson" uses the default palette.
        /// </summary>
        public void Init(int width, int height, string fontFile)
        {
            w = width; h = height;
            switch (set.Arena)
            {
                case "grid":
                    bg = Hex("#3A4150"); floor = Hex("#4A5263");
                    line = Hex("#6B7488"); wall = Hex("#555E72"); accent = Hex("#FFFFFF"); break;
                case "crimson":
                    bg = Hex("#120508"); floor = Hex("#1A080C");
                    line = Hex("#3A111A"); wall = Hex("#1F0A0F"); accent = Hex("#FF2D4B"); break;
                default:
                    bg = Hex("#080A12"); floor = Hex("#0E121D");
                    line = Hex("#1B2235"); wall = Hex("#0F1420"); accent = Hex("#29E3FF"); break;
            }
            tc = Hex(set.TargetColor);

            GL.ClearColor(bg[0], bg[1], bg[2], 1f);
            GL.Enable(GL.DEPTH_TEST);
            GL.ShadeModel(GL.SMOOTH);
            GL.Enable(GL.NORMALIZE);
            GL.Hint(GL.PERSPECTIVE_CORRECTION_HINT, GL.NICEST);
            GL.Hint(GL.LINE_SMOOTH_HINT, GL.NICEST);
            GL.BlendFunc(GL.SRC_ALPHA, GL.ONE_MINUS_SRC_ALPHA);
            // Linear fog from 22 to 70 units in the background colour, so distant geometry fades
            // into the clear colour.
            GL.Fogi(GL.FOG_MODE, GL.LINEAR);
            GL.Fogf(GL.FOG_START, 22f);
            GL.Fogf(GL.FOG_END, 70f);
            GL.Fogfv(GL.FOG_COLOR, bg);
            GL.LightModelfv(GL.LIGHT_MODEL_AMBIENT, new float[] { 0.32f, 0.32f, 0.36f, 1f });
            GL.Lightfv(GL.LIGHT0, GL.DIFFUSE, new float[] { 0.95f, 0.95f, 0.95f, 1f });
            GL.Lightfv(GL.LIGHT0, GL.SPECULAR, new float[] { 0.9f, 0.9f, 0.9f, 1f });
            // The second light's colour is the accent scaled to 35%, which tints lit surfaces with
            // the arena's accent.
            GL.Lightfv(GL.LIGHT1, GL.DIFFUSE, new float[] { accent[0] * 0.35f, accent[1] * 0.35f, accent[2] * 0.35f, 1f });
            // With COLOR_MATERIAL enabled, GL.Color4 calls set the ambient and diffuse material,
            // so C() alone colours lit meshes.
            GL.ColorMaterial(GL.FRONT_AND_BACK, GL.AMBIENT_AND_DIFFUSE);
            GL.Materialfv(GL.FRONT_AND_BACK, GL.SPECULAR, new float[] { 0.55f, 0.55f, 0.55f, 1f });
            GL.Materialf(GL.FRONT_AND_BACK, GL.SHININESS, 48f);

            // The quadric is kept and used again by Shadows to draw its disks each frame.
            quad = GLU.NewQuadric();
            // GenLists(2) reserves two consecutive list ids: the unit sphere (radius 1) and a
            // cylinder of radius 1 and height 1 along +Z. Callers get their real sizes through
            // GL.Scaled.
            sphereList = GL.GenLists(2);
            cylList = sphereList + 1;
            GL.NewList(sphereList, GL.COMPILE);
            GLU.Sphere(quad, 1.0, 40, 28);
            GL.EndList();
            GL.NewList(cylList, GL.COMPILE);
            GLU.Cylinder(quad, 1.0, 1.0, 1.0, 32, 1);
            GL.EndList();

            text = new TextAtlas(fontFile);
            vfov = Sens.VerticalFov(set.Fov);
            // Math.Max(1, h) keeps the aspect finite when the height is 0, for example in a
            // minimised window.
            aspect = (double)w / Math.Max(1, h);
        }

        /// <summary>
        /// Only stores the size. The viewport and projection are rebuilt from these fields at the
        /// start of every Draw.
        /// </summary>
        public void Resize(int width, int height)
        {
            w = width; h = height;
            aspect = (double)w / Math.Max(1, h);
        }

        /// <summary>
        /// The order matters: opaque world geometry is drawn with depth writes, then blended
        /// shadows and particles with depth writes off. Depth testing is then disabled for the 2D
        /// pass, which uses a top-left-origin orthographic projection in pixels. DEPTH_TEST is
        /// enabled again at the end, because Init's state is assumed on the next call.
        /// </summary>
        public void Draw(Frame f)
        {
            GL.Viewport(0, 0, w, h);
            GL.Clear(GL.COLOR_BUFFER_BIT | GL.DEPTH_BUFFER_BIT);

            GL.MatrixMode(GL.PROJECTION);
            GL.LoadIdentity();
            // The near plane of 0.05 matches the cut-off in Project, so points Project rejects are
            // also clipped here.
            GLU.Perspective(vfov, aspect, 0.05, 220.0);
            GL.MatrixMode(GL.MODELVIEW);
            GL.LoadIdentity();
            // The camera sits at the origin with no translation. The view is a yaw about Y
            // followed by a pitch about X, and Project reproduces the same rotation.
            GL.Rotated(-f.Pitch, 1, 0, 0);
            GL.Rotated(f.Yaw, 0, 1, 0);
            // Light positions are given with w = 0 (directional) after the view rotation, so GL
            // fixes their directions in world space rather than to the camera.
            GL.Lightfv(GL.LIGHT0, GL.POSITION, new float[] { 0.35f, 0.9f, 0.55f, 0f });
            GL.Lightfv(GL.LIGHT1, GL.POSITION, new float[] { -0.4f, -0.2f, -0.8f, 0f });

            GL.Enable(GL.FOG);
            // Arena runs even without a scenario and then uses a default back-wall depth of -20.
            Arena(f.S);
            if (f.S != null)
            {
                foreach (Cover c in f.S.Covers) Box(c.Min, c.Max);
                Shadows(f.S);
                GL.Enable(GL.LIGHTING); GL.Enable(GL.LIGHT0); GL.Enable(GL.LIGHT1);
                GL.Enable(GL.COLOR_MATERIAL);
                // Only living targets are drawn. Lighting is on here so the display-list meshes
                // are shaded, while the flat arena quads stay unlit.
                foreach (Target t in f.S.Targets) if (t.Alive) TargetMesh(t);
                GL.Disable(GL.LIGHTING); GL.Disable(GL.COLOR_MATERIAL);
            }
            GL.Disable(GL.FOG);

            Effects(f);
            GL.Disable(GL.DEPTH_TEST);

            GL.MatrixMode(GL.PROJECTION);
            GL.LoadIdentity();
            GL.Ortho(0, w, h, 0, -1, 1);
            GL.MatrixMode(GL.MODELVIEW);
            GL.LoadIdentity();
            GL.Enable(GL.BLEND);

            if (f.S != null) Bars(f);
            Floaters(f);
            Hud(f);
            if (f.Phase == Phase.Playing || f.Phase == Phase.Countdown) Crosshair(f);
            Overlays(f);
            GL.Disable(GL.BLEND);
            GL.Enable(GL.DEPTH_TEST);
        }

        /// <summary>
        /// The room is a box from x = -26 to 26, from Scenario.Floor up to y = 10, and from the
        /// back wall at z = wz to the near side at z = 16. It is drawn as unlit quads, each face
        /// shaded by scaling one palette colour, followed by blended grid lines.
        /// </summary>
        void Arena(Scenario s)
        {
            double wz = s != null ? s.WallZ : -20;
            double fz = 16, x1 = -26, x2 = 26, y0 = Scenario.Floor, y1 = 10;
            GL.Begin(GL.QUADS);
            C(floor); GL.Vertex3(x1, y0, wz); GL.Vertex3(x2, y0, wz); GL.Vertex3(x2, y0, fz); GL.Vertex3(x1, y0, fz);
            C(wall); GL.Vertex3(x1, y0, wz); GL.Vertex3(x1, y1, wz); GL.Vertex3(x2, y1, wz); GL.Vertex3(x2, y0, wz);
            C(wall, 0.92f); GL.Vertex3(x1, y0, wz); GL.Vertex3(x1, y0, fz); GL.Vertex3(x1, y1, fz); GL.Vertex3(x1, y1, wz);
            GL.Vertex3(x2, y0, wz); GL.Vertex3(x2, y1, wz); GL.Vertex3(x2, y1, fz); GL.Vertex3(x2, y0, fz);
            // The ceiling uses the background colour made 10% brighter. C clamps each channel at
            // 1.
            C(bg, 1.1f); GL.Vertex3(x1, y1, wz); GL.Vertex3(x1, y1, fz); GL.Vertex3(x2, y1, fz); GL.Vertex3(x2, y1, wz);
            C(wall, 0.85f); GL.Vertex3(x1, y0, fz); GL.Vertex3(x2, y0, fz); GL.Vertex3(x2, y1, fz); GL.Vertex3(x1, y1, fz);
            GL.End();

            GL.Enable(GL.BLEND); GL.Enable(GL.LINE_SMOOTH);
            // Grid lines are blended and do not write depth. Together with the small offsets
            // (0.002 above the floor, 0.01 in front of the walls), this keeps them from z-fighting
            // with the faces they lie on.
            GL.DepthMask(false);
            GL.LineWidth(1.2f);
            GL.Begin(GL.LINES);
            C(line);
            // Floor lines run every 2 units: x from -26 to 26 gives 27 lines, and with wz = -20
            // the z loop gives 19 lines.
            for (double x = x1; x <= x2; x += 2) { GL.Vertex3(x, y0 + 0.002, wz); GL.Vertex3(x, y0 + 0.002, fz); }
            for (double z = wz; z <= fz; z += 2) { GL.Vertex3(x1, y0 + 0.002, z); GL.Vertex3(x2, y0 + 0.002, z); }
            double pz = wz + 0.01;
            // The back wall uses a finer 1-unit grid in both directions.
            for (double x = x1; x <= x2; x += 1) { GL.Vertex3(x, y0, pz); GL.Vertex3(x, y1, pz); }
            for (double y = y0; y <= y1; y += 1) { GL.Vertex3(x1, y, pz); GL.Vertex3(x2, y, pz); }
            for (double z = wz; z <= fz; z += 2) { GL.Vertex3(x1 + 0.01, y0, z); GL.Vertex3(x1 + 0.01, y1, z); GL.Vertex3(x2 - 0.01, y0, z); GL.Vertex3(x2 - 0.01, y1, z); }
            GL.End();
            GL.LineWidth(3f);
            GL.Begin(GL.LINES);
            // A brighter accent stripe, 3 px wide at 70% alpha, runs along the bottom edge of the
            // back wall.
            C(accent, 1f, 0.7f);
            GL.Vertex3(x1, y0 + 0.02, pz + 0.01); GL.Vertex3(x2, y0 + 0.02, pz + 0.01);
            GL.End();
            GL.LineWidth(1f);
            GL.DepthMask(true);
            GL.Disable(GL.LINE_SMOOTH); GL.Disable(GL.BLEND);
        }

        /// <summary>
        /// Draws one axis-aligned cover block from corner a to corner b, which expects a to be
        /// below and left of b on each axis. Five faces with outward normals are lit, and the
        /// bottom face is not drawn. An accent outline and a centre cross are then drawn just in
        /// front of the +Z face.
        /// </summary>
        void Box(Vec3 a, Vec3 b)
        {
            // The block colour is chosen by arena name with the same branches as Init's palette,
            // so any unknown name gets the default colour.
            float[] mid = Hex(set.Arena == "grid" ? "#7D879C" : set.Arena == "crimson" ? "#3A1620" : "#26324A");
            GL.Enable(GL.LIGHTING); GL.Enable(GL.LIGHT0); GL.Enable(GL.COLOR_MATERIAL);
            C(mid);
            GL.Begin(GL.QUADS);
            GL.Normal3(0, 0, 1); GL.Vertex3(a.X, a.Y, b.Z); GL.Vertex3(b.X, a.Y, b.Z); GL.Vertex3(b.X, b.Y, b.Z); GL.Vertex3(a.X, b.Y, b.Z);
            GL.Normal3(0, 0, -1); GL.Vertex3(a.X, a.Y, a.Z); GL.Vertex3(a.X, b.Y, a.Z); GL.Vertex3(b.X, b.Y, a.Z); GL.Vertex3(b.X, a.Y, a.Z);
            GL.Normal3(-1, 0, 0); GL.Vertex3(a.X, a.Y, a.Z); GL.Vertex3(a.X, a.Y, b.Z); GL.Vertex3(a.X, b.Y, b.Z); GL.Vertex3(a.X, b.Y, a.Z);
            GL.Normal3(1, 0, 0); GL.Vertex3(b.X, a.Y, a.Z); GL.Vertex3(b.X, b.Y, a.Z); GL.Vertex3(b.X, b.Y, b.Z); GL.Vertex3(b.X, a.Y, b.Z);
            GL.Normal3(0, 1, 0); GL.Vertex3(a.X, b.Y, a.Z); GL.Vertex3(a.X, b.Y, b.Z); GL.Vertex3(b.X, b.Y, b.Z); GL.Vertex3(b.X, b.Y, a.Z);
            GL.End();
            GL.Disable(GL.LIGHTING); GL.Disable(GL.COLOR_MATERIAL);

            GL.Enable(GL.BLEND);
            GL.LineWidth(2f);
            GL.Begin(GL.LINE_LOOP);
            C(accent, 1f, 0.55f);
            GL.Vertex3(a.X, a.Y, b.Z + 0.005); GL.Vertex3(b.X, a.Y, b.Z + 0.005); GL.Vertex3(b.X, b.Y, b.Z + 0.005); GL.Vertex3(a.X, b.Y, b.Z + 0.005);
            GL.End();
            GL.Begin(GL.LINES);
            C(accent, 1f, 0.25f);
            GL.Vertex3(a.X, (a.Y + b.Y) / 2, b.Z + 0.005); GL.Vertex3(b.X, (a.Y + b.Y) / 2, b.Z + 0.005);
            GL.Vertex3((a.X + b.X) / 2, a.Y, b.Z + 0.005); GL.Vertex3((a.X + b.X) / 2, b.Y, b.Z + 0.005);
            GL.End();
            GL.LineWidth(1f);
            GL.Disable(GL.BLEND);
        }

        /// <summary>
        /// Draws a blended dark disk on the floor under each living target. The disk grows and
        /// fades as the target rises.
        /// </summary>
        void Shadows(Scenario s)
        {
            GL.Enable(GL.BLEND);
            GL.DepthMask(false);
            foreach (Target t in s.Targets)
            {
                if (!t.Alive) continue;
                double r = (t.Kind == TargetKind.Bot) ? 0.45 : t.R;
                // Height is measured from the floor to the bottom of the target: a bot's position
                // is its feet, and a ball's position is its centre, so the ball's radius is
                // subtracted.
                double hgt = (t.Kind == TargetKind.Bot) ? t.Pos.Y - Scenario.Floor : (t.Pos.Y - t.R) - Scenario.Floor;
                // Alpha is 0.45 * max(0.1, 1 - height/6). At height 0 it is 0.45, at height 3 it
                // is 0.225, and from height 5.4 upward it stays at 0.045.
                float a = (float)(0.45 * Math.Max(0.1, 1 - hgt / 6.0));
                GL.PushMatrix();
                GL.Translated(t.Pos.X, -1.59, t.Pos.Z);
                // GLU.Disk lies in the XY plane, so rotating by -90° about X lays it flat on the
                // floor. Its radius grows by 5% per unit of height.
                GL.Rotated(-90, 1, 0, 0);
                GL.Color4(0f, 0f, 0f, a);
                GLU.Disk(quad, 0, r * (1 + hgt * 0.05), 28, 1);
                GL.PopMatrix();
            }
            GL.DepthMask(true);
            GL.Disable(GL.BLEND);
        }

        /// <summary>
        /// Flash brightens the target colour toward 1 for up to 0.12 s, covering at most 80% of the
        /// gap. For example, with tc[0] = 0.2 and full flash, the channel becomes 0.2 + 0.8 × 0.8 =
        /// 0.84.
        /// </summary>
        void TargetMesh(Target t)
        {
            float hf = (float)Math.Min(1, t.Flash / 0.12);
            float[] c = new float[] { tc[0] + (1 - tc[0]) * hf * 0.8f, tc[1] + (1 - tc[1]) * hf * 0.8f, tc[2] + (1 - tc[2]) * hf * 0.8f, 1 };
            // A ball is one scaled sphere centred on Pos. Every other kind is drawn as a standing
            // figure whose Pos is its feet.
            if (t.Kind == TargetKind.Ball)
            {
                C(c);
                GL.PushMatrix();
                GL.Translated(t.Pos.X, t.Pos.Y, t.Pos.Z);
                GL.Scaled(t.R, t.R, t.R);
                GL.CallList(sphereList);
                GL.PopMatrix();
                return;
            }
            // The body is a capsule: spheres at hip and chest cap a cylinder between them. The
            // -90° X rotation turns the list's +Z axis to +Y, and a Z scale of (chest - hip) makes
            // it reach exactly from hip to chest.
            Vec3 p = t.Pos;
            double r = Target.BodyRadius, hip = p.Y + r, chest = p.Y + Target.BodyTop;
            C(c, 0.82f);
            Sphere(p.X, hip, p.Z, r);
            Sphere(p.X, chest, p.Z, r);
            GL.PushMatrix();
            GL.Translated(p.X, hip, p.Z);
            GL.Rotated(-90, 1, 0, 0);
            GL.Scaled(r, r, chest - hip);
            GL.CallList(cylList);
            GL.PopMatrix();
            // A thin cylinder, 0.07 in radius and 0.4 tall, starts at the chest and runs up toward
            // the head.
            C(c, 0.6f);
            GL.PushMatrix();
            GL.Translated(p.X, chest, p.Z);
            GL.Rotated(-90, 1, 0, 0);
            GL.Scaled(0.07, 0.07, 0.4);
            GL.CallList(cylList);
            GL.PopMatrix();
            C(c, 1.08f);
            Sphere(p.X, p.Y + Target.HeadY, p.Z, Target.HeadRadius);
            // A flattened dark ellipsoid sits just above the head centre and 0.05 toward +Z.
            C(new float[] { 0.05f, 0.06f, 0.09f, 1 });
            GL.PushMatrix();
            GL.Translated(p.X, p.Y + Target.HeadY + 0.02, p.Z + 0.05);
            GL.Scaled(0.15, 0.05, 0.14);
            GL.CallList(sphereList);
            GL.PopMatrix();
        }
        void Sphere(double x, double y, double z, double r)
        {
            GL.PushMatrix();
            GL.Translated(x, y, z);
            GL.Scaled(r, r, r);
            GL.CallList(sphereList);
            GL.PopMatrix();
        }

        /// <summary>
        /// Particles are drawn additively (SRC_ALPHA, ONE) without depth writes, and they still
        /// depth-test against the world. The normal blend function is restored afterwards, because
        /// the HUD pass relies on it.
        /// </summary>
        void Effects(Frame f)
        {
            if (f.Particles.Count == 0) return;
            GL.Enable(GL.BLEND); GL.BlendFunc(GL.SRC_ALPHA, GL.ONE);
            GL.DepthMask(false);
            GL.Enable(GL.POINT_SMOOTH);
            foreach (Particle p in f.Particles)
            {
                // t is the life still remaining, from 1 down to 0, and it drives both alpha and
                // size. For example, Size 10 at half life on a 1080-pixel-high window gives 10 ×
                // 0.5 × 1 × 1.6 = 8 px, and the size never goes below 1 px.
                float t = (float)Math.Max(0, 1 - p.Age / p.Life);
                GL.PointSize(Math.Max(1f, p.Size * t * h / 1080f * 1.6f));
                GL.Begin(GL.POINTS);
                GL.Color4(p.R, p.G, p.B, t);
                GL.Vertex3(p.P.X, p.P.Y, p.P.Z);
                GL.End();
            }
            GL.Disable(GL.POINT_SMOOTH);
            GL.DepthMask(true);
            GL.BlendFunc(GL.SRC_ALPHA, GL.ONE_MINUS_SRC_ALPHA);
            GL.Disable(GL.BLEND);
        }

        /// <summary>
        /// Maps a world point to window pixels using the same yaw-then-pitch rotation and vertical
        /// field of view as Draw. It returns false for points behind the camera or closer than the
        /// 0.05 near plane. For example, with yaw and pitch at 0, the point (0, 0, -10) gives z2 =
        /// -10 and lands at (w/2, h/2).
        /// </summary>
        public bool Project(Frame f, Vec3 p, out float sx, out float sy)
        {
            double yr = f.Yaw * M.Deg, pr = -f.Pitch * M.Deg;
            double x1 = p.X * Math.Cos(yr) + p.Z * Math.Sin(yr);
            double z1 = -p.X * Math.Sin(yr) + p.Z * Math.Cos(yr);
            double y = p.Y;
            double y2 = y * Math.Cos(pr) - z1 * Math.Sin(pr);
            double z2 = y * Math.Sin(pr) + z1 * Math.Cos(pr);
            sx = sy = 0;
            if (z2 > -0.05) return false;
            double th = Math.Tan(vfov * M.Deg / 2), tw = th * aspect;
            sx = (float)((x1 / -z2 / tw * 0.5 + 0.5) * w);
            // The screen Y is flipped (0.5 - …) because the 2D pass puts y = 0 at the top of the
            // window.
            sy = (float)((0.5 - y2 / -z2 / th * 0.5) * h);
            return true;
        }

        /// <summary>
        /// Draws health bars only for living targets with MaxHp above 1. Each bar is anchored 2
        /// units above a bot's feet or 0.25 above a ball's top, and is skipped when that point does
        /// not project.
        /// </summary>
        void Bars(Frame f)
        {
            foreach (Target t in f.S.Targets)
            {
                if (!t.Alive || t.MaxHp <= 1) continue;
                Vec3 top = t.Kind == TargetKind.Bot ? new Vec3(t.Pos.X, t.Pos.Y + 2.0, t.Pos.Z) : new Vec3(t.Pos.X, t.Pos.Y + t.R + 0.25, t.Pos.Z);
                float sx, sy;
                if (!Project(f, top, out sx, out sy)) continue;
                float bw = 64 * h / 1080f, bh = 7 * h / 1080f;
                // Hp below 0 clamps to an empty bar. The fill fades from (1, 0.35, 0.35) when
                // empty to (0.2, 0.95, 0.35) when full, on top of a black backing rectangle that
                // is 1 px larger on each side.
                float frac = (float)Math.Max(0, t.Hp / t.MaxHp);
                Rect(sx - bw / 2 - 1, sy - 1, bw + 2, bh + 2, 0f, 0f, 0f, 0.6f);
                Rect(sx - bw / 2, sy, bw * frac, bh, 1f - (frac * 0.8f), 0.35f + frac * 0.6f, 0.35f, 0.95f);
            }
        }

        /// <summary>
        /// Damage numbers rise 1.1 units per second from where they spawned and fade to nothing
        /// over 0.7 s. Headshot numbers are 15% larger and use a distinct colour.
        /// </summary>
        void Floaters(Frame f)
        {
            if (!set.ShowDamage) return;
            foreach (Floater fl in f.Floaters)
            {
                Vec3 p = new Vec3(fl.P.X, fl.P.Y + fl.Age * 1.1, fl.P.Z);
                float sx, sy;
                if (!Project(f, p, out sx, out sy)) continue;
                float a = (float)Math.Max(0, 1 - fl.Age / 0.7);
                float px = 30 * h / 1080f * (fl.Head ? 1.15f : 1f);
                if (fl.Head) text.DrawShadow(fl.Text, sx, sy, px, 1f, 0.84f, 0.2f, a, 0.5f);
                else text.DrawShadow(fl.Text, sx, sy, px, 1f, 1f, 1f, a, 0.5f);
            }
        }

        /// <summary>
        /// UI scale factor: 1 at a height of 1080, about 0.667 at 720. Every HUD size is written in
        /// 1080p pixels and multiplied by it.
        /// </summary>
        float U { get { return h / 1080f; } }

        void Hud(Frame f)
        {
            if (f.S == null) return;
            float u = U;
            // During the countdown the timer shows the full round length; negative time is shown
            // as 0.
            // 125 s reads "2:05".
            double t = Math.Max(0, f.Phase == Phase.Countdown ? f.Duration : f.TimeLeft);
            string timer = string.Format("{0}:{1:00}", (int)t / 60, (int)t % 60);
            Rect(w / 2f - 120 * u, 18 * u, 240 * u, 74 * u, 0.02f, 0.03f, 0.06f, 0.55f);
            text.DrawShadow(timer, w / 2f, 22 * u, 46 * u, 1f, 1f, 1f, 1f, 0.5f);
            // The bar fills with elapsed time, so it is empty during the countdown (t = Duration).
            // A zero or negative Duration also gives an empty bar.
            float frac = f.Duration <= 0 ? 0 : (float)(1 - t / f.Duration);
            Rect(w / 2f - 110 * u, 80 * u, 220 * u, 4 * u, 1, 1, 1, 0.12f);
            Rect(w / 2f - 110 * u, 80 * u, 220 * u * frac, 4 * u, tc[0], tc[1], tc[2], 0.95f);

            Rect(26 * u, 18 * u, 300 * u, 92 * u, 0.02f, 0.03f, 0.06f, 0.55f);
            Rect(26 * u, 18 * u, 4 * u, 92 * u, tc[0], tc[1], tc[2], 1f);
            text.Draw((f.Progress != null ? f.Progress + "  |  " : "") + f.S.Name.ToUpperInvariant(), 44 * u, 26 * u, 18 * u, 0.6f, 0.65f, 0.75f, 1f);
            text.DrawShadow(f.S.FinalScore.ToString("N0"), 44 * u, 48 * u, 50 * u, 1f, 1f, 1f, 1f);

            // The right-hand panel widens from 270 to 400 scaled pixels to make room for the FPS
            // column.
            float pw = (set.ShowFps ? 400 : 270);
            Rect(w - (pw + 26) * u, 18 * u, pw * u, 92 * u, 0.02f, 0.03f, 0.06f, 0.55f);
            float rx = w - (pw + 6) * u;
            // Accuracy shows "-" until at least one shot is fired or one target expires, so a
            // round with no activity does not show a meaningless percentage.
            Label("ACCURACY", (f.S.Shots + f.S.Expired) == 0 ? "-" : (f.S.Accuracy * 100).ToString("0") + "%", rx, 26 * u);
            Label("KILLS", f.S.Kills.ToString(), rx + 140 * u, 26 * u);
            if (set.ShowFps) Label("FPS", ((int)f.Fps).ToString(), rx + 260 * u, 26 * u);
        }

        void Label(string k, string v, float x, float y)
        {
            float u = U;
            text.Draw(k, x, y, 15 * u, 0.48f, 0.52f, 0.62f, 1f);
            text.DrawShadow(v, x, y + 22 * u, 38 * u, 1f, 1f, 1f, 1f);
        }

        /// <summary>
        /// Crosshair sizes use U rounded to a whole number of at least 1, so bar lengths stay whole
        /// pixels. When Outline is set, a black pass 1 px larger on each side is drawn first and
        /// the coloured pass on top of it. The local Bars below hides the Bars(Frame) method inside
        /// this method.
        /// </summary>
        void Crosshair(Frame f)
        {
            Crosshair c = set.Crosshair;
            float[] col = Hex(c.Color);
            float cx = (float)Math.Round(w / 2.0), cy = (float)Math.Round(h / 2.0);
            float u = Math.Max(1f, (float)Math.Round(U));
            float len = c.Size * u, gap = c.Gap * u, th = c.Thickness * u;
            // Only "cross" and "fortnite" draw the four bars, only "circle" draws the ring, and
            // "dot" or the Dot flag draws the centre square. Any other style draws only the hit
            // marker.
            bool cross = c.Style == "cross" || c.Style == "fortnite";
            if (c.Outline)
            {
                if (cross && len > 0) Bars(1f, 0, 0, 0, 0.85f);
                if (c.Style == "circle") Ring(1f, 0, 0, 0, 0.85f);
                if (c.Dot || c.Style == "dot") Dot(1f, 0, 0, 0, 0.85f);
            }
            if (cross && len > 0) Bars(0f, col[0], col[1], col[2], 1);
            if (c.Style == "circle") Ring(0f, col[0], col[1], col[2], 1);
            if (c.Dot || c.Style == "dot") Dot(0f, col[0], col[1], col[2], 1);

            if (f.HitMarker > 0)
            {
                // The hit marker fades over its final 0.12 s. Its four diagonal strokes run from
                // radius a0 to a1 at 45° (0.707 ≈ cos 45°), starting outside the crosshair gap.
                // The headshot colour takes priority over the kill colour.
                float fl = (float)Math.Min(1, f.HitMarker / 0.12);
                float a0 = 9 * U + gap, a1 = a0 + 9 * U;
                float[] hc = f.HitHead ? new float[] { 1f, 0.84f, 0.2f } : f.HitKill ? new float[] { 1f, 0.25f, 0.30f } : new float[] { 1f, 1f, 1f };
                GL.Enable(GL.LINE_SMOOTH);
                GL.LineWidth(Math.Max(1.5f, 2.2f * U));
                GL.Begin(GL.LINES);
                GL.Color4(hc[0], hc[1], hc[2], fl);
                foreach (var s in new[] { (-1, -1), (1, -1), (-1, 1), (1, 1) })
                {
                    GL.Vertex2(cx + s.Item1 * a0 * 0.707, cy + s.Item2 * a0 * 0.707);
                    GL.Vertex2(cx + s.Item1 * a1 * 0.707, cy + s.Item2 * a1 * 0.707);
                }
                GL.End();
                GL.LineWidth(1f);
                GL.Disable(GL.LINE_SMOOTH);
            }

            void Bars(float extra, float r, float g, float b, float a)
            {
                // extra widens each bar by 2 × extra and lengthens it by extra at both ends, which
                // gives the outline its border.
                float t0 = th + extra * 2f;
                Rect(cx - gap - len - extra, cy - t0 / 2, len + extra * 2, t0, r, g, b, a);
                Rect(cx + gap - extra, cy - t0 / 2, len + extra * 2, t0, r, g, b, a);
                Rect(cx - t0 / 2, cy - gap - len - extra, t0, len + extra * 2, r, g, b, a);
                Rect(cx - t0 / 2, cy + gap - extra, t0, len + extra * 2, r, g, b, a);
            }
            void Dot(float extra, float r, float g, float b, float a)
            {
                // The dot is at least 2 px across even when Thickness is smaller.
                float d = Math.Max(2f, th) + extra * 2;
                Rect(cx - d / 2, cy - d / 2, d, d, r, g, b, a);
            }
            void Ring(float extra, float r, float g, float b, float a)
            {
                // The ring passes through the middle of where the bars would be, and is drawn as a
                // 48-segment line loop.
                float rad = gap + len * 0.5f;
                GL.Enable(GL.LINE_SMOOTH);
                GL.LineWidth(th + extra * 2);
                GL.Begin(GL.LINE_LOOP);
                GL.Color4(r, g, b, a);
                for (int i = 0; i < 48; i++)
                {
                    double ang = i * Math.PI * 2 / 48;
                    GL.Vertex2(cx + Math.Cos(ang) * rad, cy + Math.Sin(ang) * rad);
                }
                GL.End();
                GL.LineWidth(1f);
                GL.Disable(GL.LINE_SMOOTH);
            }
        }

        void Overlays(Frame f)
        {
            float u = U, cx = w / 2f, cy = h / 2f;
            // Each overlay returns early, so only one of countdown, pause or results is ever drawn.
            if (f.Phase == Phase.Countdown && f.S != null)
            {
                Rect(0, cy + 10 * u, w, 130 * u, 0.01f, 0.01f, 0.03f, 0.55f);
                // The countdown shows the ceiling of the remaining time, so 2.3 s shows "3" and
                // the display only changes when a whole second passes.
                int n = (int)Math.Ceiling(f.Countdown);
                text.DrawShadow(n.ToString(), cx, cy - 290 * u, 150 * u, tc[0], tc[1], tc[2], 1f, 0.5f);
                text.DrawShadow(f.S.Name.ToUpperInvariant(), cx, cy + 30 * u, 44 * u, 1f, 1f, 1f, 1f, 0.5f);
                text.Draw(Shorten(f.S.Blurb, 90), cx, cy + 88 * u, 21 * u, 0.62f, 0.67f, 0.78f, 1f, 0.5f);
                return;
            }
            if (f.Phase == Phase.Paused)
            {
                Rect(0, 0, w, h, 0.01f, 0.01f, 0.03f, 0.72f);
                text.DrawShadow("PAUSED", cx, cy - 110 * u, 80 * u, 1f, 1f, 1f, 1f, 0.5f);
                text.Draw("ESC  RESUME        R  RESTART        Q  QUIT TO MENU", cx, cy + 10 * u, 24 * u, 0.75f, 0.8f, 0.9f, 1f, 0.5f);
                return;
            }
            if (f.Phase == Phase.RoundEnd || f.Phase == Phase.Finished)
            {
                // Without a result there is nothing to summarise, so the results overlay is
                // skipped entirely.
                if (f.Last == null) return;
                Rect(0, 0, w, h, 0.01f, 0.01f, 0.03f, 0.74f);
                SessionResult r = f.Last;
                text.Draw(f.Phase == Phase.Finished ? "SESSION COMPLETE" : "ROUND COMPLETE", cx, cy - 230 * u, 24 * u, tc[0], tc[1], tc[2], 1f, 0.5f);
                text.DrawShadow(r.Score.ToString("N0"), cx, cy - 195 * u, 120 * u, 1f, 1f, 1f, 1f, 0.5f);
                if (f.NewBest) text.DrawShadow("NEW PERSONAL BEST!", cx, cy - 50 * u, 30 * u, 1f, 0.84f, 0.2f, 1f, 0.5f);
                else if (f.PrevBest > 0) text.Draw("BEST  " + f.PrevBest.ToString("N0"), cx, cy - 50 * u, 24 * u, 0.6f, 0.65f, 0.75f, 1f, 0.5f);
                float px = cx - 330 * u;
                Stat("ACCURACY", (r.Accuracy * 100).ToString("0.0") + "%", px, cy + 10 * u);
                Stat("KILLS", r.Kills.ToString(), px + 220 * u, cy + 10 * u);
                // The third stat shows reaction time when it is positive, and otherwise the
                // average kill time.
                Stat(r.ReactionMs > 0 ? "REACTION" : "AVG KILL TIME", (r.ReactionMs > 0 ? r.ReactionMs : r.AvgKillMs).ToString("0") + " ms", px + 440 * u, cy + 10 * u);
                // The next-round wait is rounded up with a minimum of 1, so it never shows "0s".
                if (f.Phase == Phase.RoundEnd && f.HasNext)
                    text.Draw("NEXT: " + f.NextName.ToUpperInvariant() + " IN " + Math.Max(1, (int)Math.Ceiling(f.NextIn)) + "s     |     SPACE  START NOW     ESC  STOP", cx, cy + 150 * u, 22 * u, 0.75f, 0.8f, 0.9f, 1f, 0.5f);
                else text.Draw("SPACE  PLAY AGAIN        ESC  BACK TO MENU", cx, cy + 150 * u, 24 * u, 0.75f, 0.8f, 0.9f, 1f, 0.5f);
            }
        }

        void Stat(string k, string v, float x, float y)
        {
            float u = U;
            Rect(x, y, 200 * u, 100 * u, 1, 1, 1, 0.05f);
            text.Draw(k, x + 100 * u, y + 14 * u, 16 * u, 0.5f, 0.55f, 0.65f, 1f, 0.5f);
            text.DrawShadow(v, x + 100 * u, y + 40 * u, 40 * u, 1f, 1f, 1f, 1f, 0.5f);
        }

        /// <summary>
        /// Cuts a string longer than n to n - 1 characters plus an ellipsis, so the result is
        /// exactly n characters long: 100 characters become 89 plus "…".
        /// </summary>
        static string Shorten(string s, int n) { return s.Length > n ? s.Substring(0, n - 1) + "…" : s; }

        /// <summary>
        /// Sets the current colour from a palette array with RGB scaled by mul and clamped at 1. A
        /// negative a keeps the array's own alpha, and any other value replaces it.
        /// </summary>
        static void C(float[] c, float mul = 1f, float a = -1f)
        {
            GL.Color4(Math.Min(1f, c[0] * mul), Math.Min(1f, c[1] * mul), Math.Min(1f, c[2] * mul), a < 0 ? c[3] : a);
        }
        /// <summary>
        /// Draws a filled pixel-space rectangle. It is only meaningful after Draw has set the
        /// orthographic projection, where (x, y) is the top-left corner.
        /// </summary>
        static void Rect(float x, float y, float w, float h, float r, float g, float b, float a)
        {
            GL.Color4(r, g, b, a);
            GL.Begin(GL.QUADS);
            GL.Vertex2(x, y); GL.Vertex2(x + w, y); GL.Vertex2(x + w, y + h); GL.Vertex2(x, y + h);
            GL.End();
        }
    }
}
