/*
 * Animates and paints a dusk scene of twinkling stars, a turning gear-rimmed moon, gear-shaped
 * clouds drifting at three depths and an airship that crosses at random intervals. Init fills the
 * star and cloud arrays and parks the airship off-screen. Update advances every angle, phase and
 * position by dt, recycles clouds that pass the right edge and decides when a crossing starts.
 * Draw only reads that state and paints back to front, from the sky gradient to the vignette, so
 * Init must run before the first Update or Draw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DaldeLia.MoonParade {
    // Scene 2 — "Clockwork Sky": a dusk sky with a moon made of brass gears that turns slowly,
    // painted gear-shaped clouds drifting by, and an airship slowly crossing the skyline.
    internal class ClockworkSkyModule : ParadeModule {
        /// <summary>
        /// Depth sets a cloud's size scale, speed, opacity and paint layer; phase drives its
        /// vertical bob.
        /// </summary>
        private struct Cloud { public float x, y, speed, size; public int depth; public float phase; }
        /// <summary>
        /// s is the star's arm length; tw is a twinkle phase that advances by twSpeed per second.
        /// </summary>
        private struct Star { public float x, y, s, tw, twSpeed; }

        private Cloud[] clouds;
        private Star[] stars;
        private float moonAngle;
        /// <summary>
        /// These only matter while shipActive is true; shipBob is a phase for the vertical bob.
        /// </summary>
        private float shipX, shipSpeed, shipBob;
        private bool shipActive;

        public override string Name { get { return "Clockwork Sky"; } }

        public override void Init(int w, int h, Random rng) {
            base.Init(w, h, rng);
            stars = new Star[90];
            for (int i = 0; i < stars.Length; i++) {
                stars[i].x = (float)rng.NextDouble() * w;
                stars[i].y = (float)rng.NextDouble() * (h * 0.7f);
                stars[i].s = 2f + (float)rng.NextDouble() * 3f;
                stars[i].tw = rng.Next(255);
                stars[i].twSpeed = 30f + (float)rng.NextDouble() * 80f;
            }
            clouds = new Cloud[7];
            for (int i = 0; i < clouds.Length; i++) {
                // With seven clouds this gives depths 0,1,2,0,1,2,0: three far clouds, two mid and
                // two near.
                clouds[i].depth = i % 3;                       // 0 far, 1 mid, 2 near
                // The base size of 34–76 is scaled by 1, 1.3 or 1.6 by depth, so a near cloud can
                // reach about 122.
                clouds[i].size = (34f + (float)rng.NextDouble() * 42f) * (1f + clouds[i].depth * 0.3f);
                // Starting x spans 200 px past each edge, so some clouds begin off-screen.
                clouds[i].x = (float)rng.NextDouble() * (w + 400) - 200f;
                clouds[i].y = (h * 0.12f) + (float)rng.NextDouble() * (h * 0.6f);
                // Speeds are 10, 24 or 38 px/s by depth, so nearer clouds move faster for
                // parallax.
                clouds[i].speed = (10 + clouds[i].depth * 14) * (rng.Next(2) == 0 ? 1 : 1);
                clouds[i].phase = (float)rng.NextDouble() * 6.28f;
            }
            moonAngle = 0f;
            shipActive = false;
            shipX = -300f;
        }

        public override void Update(float dt, float time) {
            // At 0.12 rad/s the gear ring makes one full turn about every 52 s.
            moonAngle += dt * 0.12f;
            for (int i = 0; i < clouds.Length; i++) {
                clouds[i].x += clouds[i].speed * dt;
                clouds[i].phase += dt * 0.5f;
                // A cloud is recycled only once x minus twice its size passes W. It then re-enters
                // at -2*size at a fresh height, so it slides back in from off-screen.
                if (clouds[i].x - clouds[i].size * 2 > W) {
                    clouds[i].x = -clouds[i].size * 2;
                    clouds[i].y = (H * 0.12f) + (float)Rng.NextDouble() * (H * 0.6f);
                }
            }
            for (int i = 0; i < stars.Length; i++) {
                stars[i].tw += stars[i].twSpeed * dt;
                if (stars[i].tw > 510f) stars[i].tw -= 510f;
            }
            // occasionally start an airship crossing
            if (!shipActive && Rng.NextDouble() < dt * 0.06) {
                shipActive = true;
                // At -260 the 180-wide envelope and the propeller at +92 are both still
                // off-screen.
                shipX = -260f;
                shipSpeed = 55f + (float)Rng.NextDouble() * 30f;
                shipBob = (float)Rng.NextDouble() * 6.28f;
            }
            if (shipActive) {
                shipX += shipSpeed * dt;
                shipBob += dt * 1.4f;
                // The exit margin matches the spawn margin; at W 1920 and 55–85 px/s, the 2440 px
                // trip takes about 29 to 44 s.
                if (shipX > W + 260) shipActive = false;
            }
        }

        // A gear moon: rotating teeth around the rim, then a shaded disc with craters.
        private void DrawGearMoon(Graphics g, float cx, float cy, float r) {
            int teeth = 24;
            // teeth (small trapezoids around the perimeter)
            using (SolidBrush tb = new SolidBrush(Color.FromArgb(176, 132, 62))) {
                for (int i = 0; i < teeth; i++) {
                    // The 24 teeth sit 15° apart and all share moonAngle, so the whole ring
                    // rotates together.
                    float ang = moonAngle + i * (float)Math.PI * 2f / teeth;
                    // Tooth centres lie at 1.12r; with r=100 that is 112 px out, and with ts=16
                    // the teeth poke past the rim. Only their positions rotate, because the
                    // trapezoid shape stays upright. They are painted before the halo and body, so
                    // the disc hides their inner parts.
                    float tx = cx + (float)Math.Cos(ang) * (r * 1.12f);
                    float ty = cy + (float)Math.Sin(ang) * (r * 1.12f);
                    float ts = r * 0.16f;
                    PointF[] tooth = new PointF[] {
                        new PointF(tx - ts, ty - ts * 0.6f),
                        new PointF(tx + ts, ty - ts * 0.6f),
                        new PointF(tx + ts * 0.7f, ty + ts * 0.8f),
                        new PointF(tx - ts * 0.7f, ty + ts * 0.8f)
                    };
                    g.FillPolygon(tb, tooth);
                }
            }
            // halo
            Fx.SoftBlob(g, cx, cy, r * 2.4f, Color.FromArgb(230, 200, 130), 55);
            // moon body
            using (GraphicsPath gp = new GraphicsPath()) {
                gp.AddEllipse(cx - r, cy - r, r * 2f, r * 2f);
                // The brush uses the same ellipse as the fill, so the light centre fades to the
                // darker rim.
                using (PathGradientBrush pg = new PathGradientBrush(gp)) {
                    pg.CenterColor = Color.FromArgb(240, 214, 150);
                    pg.SurroundColors = new Color[] { Color.FromArgb(150, 110, 55) };
                    g.FillEllipse(pg, cx - r, cy - r, r * 2f, r * 2f);
                }
            }
            // craters
            using (SolidBrush cr = new SolidBrush(Color.FromArgb(130, 95, 48))) {
                // The crater offsets are fixed relative to the centre, so the craters do not turn
                // with the teeth.
                g.FillEllipse(cr, cx - r * 0.45f, cy - r * 0.25f, r * 0.3f, r * 0.3f);
                g.FillEllipse(cr, cx + r * 0.1f, cy + r * 0.3f, r * 0.2f, r * 0.2f);
                g.FillEllipse(cr, cx + r * 0.35f, cy - r * 0.45f, r * 0.14f, r * 0.14f);
            }
            // faint inner ring
            using (Pen ring = new Pen(Color.FromArgb(110, 80, 38), 3f))
                g.DrawEllipse(ring, cx - r * 0.72f, cy - r * 0.72f, r * 1.44f, r * 1.44f);
        }

        // Gear puff cloud: a few overlapping blobs with gear teeth and hub dots.
        private void DrawGearCloud(Graphics g, Cloud c) {
            float s = c.size;
            // The cloud bobs ±8 px as its phase advances at 0.5 rad/s.
            float y = c.y + (float)Math.Sin(c.phase) * 8f;
            // Opacity rises from far to near: 105, 140 and 175.
            int alpha = c.depth == 0 ? 105 : (c.depth == 1 ? 140 : 175);
            Color top = Color.FromArgb(alpha, 78, 86, 134);
            Color bot = Color.FromArgb(alpha, 52, 58, 100);
            // Offsets and radii are fractions of size. Blob 4 is the largest and lowest and takes
            // the darker bottom colour.
            float[] dx = { -0.55f, -0.2f, 0.15f, 0.5f, 0.05f };
            float[] dy = { 0.10f, -0.18f, -0.25f, -0.05f, 0.22f };
            float[] rr = { 0.42f, 0.5f, 0.55f, 0.44f, 0.6f };
            for (int i = 0; i < dx.Length; i++) {
                using (SolidBrush b = new SolidBrush(i == 4 ? bot : top))
                    g.FillEllipse(b, c.x + dx[i] * s - rr[i] * s, y + dy[i] * s - rr[i] * s, rr[i] * s * 2f, rr[i] * s * 2f);
            }
            // gear teeth along the bottom
            using (SolidBrush tb = new SolidBrush(Color.FromArgb(alpha - 30, 40, 44, 80))) {
                int teeth = 9;
                for (int i = 0; i < teeth; i++) {
                    // With s=60, teeth start 33 px left of centre and step about 7.3 px. Each is
                    // 4.2 wide and sits 16.8 px below the bobbed y.
                    float tx = c.x - s * 0.55f + i * (s * 1.1f / teeth);
                    g.FillRectangle(tb, tx, y + s * 0.28f, s * 0.07f, s * 0.12f);
                }
            }
            using (SolidBrush hub = new SolidBrush(Color.FromArgb(alpha, 176, 132, 62))) {
                // Hub dots stay 5 px whatever the cloud's size.
                g.FillEllipse(hub, c.x - s * 0.3f, y - s * 0.1f, 5, 5);
                g.FillEllipse(hub, c.x + s * 0.25f, y + s * 0.05f, 5, 5);
            }
        }

        // A slow, silent airship drifting across.
        private void DrawAirship(Graphics g, double time) {
            // The ship rides at 30% of the height and bobs ±22 px at 1.4 rad/s.
            float cx = shipX, y = H * 0.30f + (float)Math.Sin(shipBob) * 22f;
            // envelope
            using (GraphicsPath gp = new GraphicsPath()) {
                gp.AddEllipse(cx - 90f, y - 34f, 180f, 68f);
                using (PathGradientBrush pg = new PathGradientBrush(gp)) {
                    pg.CenterColor = Color.FromArgb(196, 120, 90);
                    pg.SurroundColors = new Color[] { Color.FromArgb(120, 60, 50) };
                    g.FillEllipse(pg, cx - 90f, y - 34f, 180f, 68f);
                }
            }
            // ribs
            using (Pen rib = new Pen(Color.FromArgb(90, 45, 40), 4f)) {
                g.DrawLine(rib, cx - 40f, y - 30f, cx - 40f, y + 30f);
                g.DrawLine(rib, cx + 10f, y - 33f, cx + 10f, y + 33f);
            }
            // gondola
            using (SolidBrush gb = new SolidBrush(Color.FromArgb(70, 50, 36)))
                g.FillRectangle(gb, cx - 34f, y + 34f, 68f, 20f);
            // ropes
            using (Pen rope = new Pen(Color.FromArgb(60, 45, 30), 2f)) {
                g.DrawLine(rope, cx - 50f, y + 20f, cx - 28f, y + 34f);
                g.DrawLine(rope, cx + 50f, y + 20f, cx + 28f, y + 34f);
            }
            // spinning propeller at the envelope's end
            double spinAngle = time * 18f;
            using (Pen blade = new Pen(Color.FromArgb(200, 180, 140), 5f)) {
                // The propeller hub sits 2 px past the envelope's right end, whose half-width is
                // 90.
                float bx = cx + 92f;
                // One blade follows sin and the other cos of spinAngle, so as one shrinks the
                // other grows. This fakes a spin at 18 rad/s.
                g.DrawLine(blade, bx, y - (float)Math.Sin(spinAngle) * 22f, bx, y + (float)Math.Sin(spinAngle) * 22f);
                g.DrawLine(blade, bx - (float)Math.Cos(spinAngle) * 22f, y, bx + (float)Math.Cos(spinAngle) * 22f, y);
            }
            // red anti-collision lamp (blinks)
            if ((int)(time * 2f) % 2 == 0) Fx.SoftBlob(g, cx, y + 44f, 16f, Color.FromArgb(255, 80, 80), 220);
        }

        public override void Draw(Graphics g) {
            // sky gradient: deep indigo top -> dusky violet bottom
            Fx.FillVGradient(g, W, H, Color.FromArgb(10, 12, 44), Color.FromArgb(38, 30, 72));
            // stars
            foreach (Star s in stars) {
                // The value runs from -1 to 255; subtracting 140 cancels the 140 that Fx.Star
                // adds, so alpha follows the sine but is clamped to 60–255. For example, a sine of
                // -1 gives 60 and a sine of 1 gives 255.
                int tw = (int)(127 + 128 * Math.Sin(s.tw * 0.05));
                Fx.Star(g, s.x, s.y, s.s, tw - 140);
            }
            // the gear moon high up
            DrawGearMoon(g, W * 0.68f, H * 0.28f, Math.Min(W, H) * 0.135f);
            // far clouds first, then mid, then near (draw order)
            for (int depth = 0; depth < 3; depth++) {
                // Looping by depth paints far clouds first and near clouds last; the airship comes
                // after, so it passes in front of every cloud.
                foreach (Cloud c in clouds) if (c.depth == depth) DrawGearCloud(g, c);
            }
            // airship crossing
            double time = (uint)Environment.TickCount / 1000.0;
            // The time passed here is TickCount cast to uint, so it stays non-negative after the
            // counter wraps, and it is divided by 1000 to give seconds. Blade spin and lamp blink
            // take this wall-clock time, not Update's dt.
            if (shipActive) DrawAirship(g, time);

            // The vignette is painted last, so it darkens everything, the airship included.
            Fx.Vignette(g, W, H, 90);
        }
    }
}
