/*
 * Animates and paints a twilight scene: twinkling stars, a fixed moon, a two-layer ridge skyline,
 * a periodic shooting star and fourteen lanterns that rise, sway and glow. Init fills the arrays
 * and scatters lanterns over the whole height. Update lifts the lanterns and sends any that clear
 * the top back below the bottom; it also advances star phases and runs the shooting-star
 * countdown. Draw paints the sky, stars, moon, skyline, shooting star, lanterns and vignette in
 * that order, so the lanterns sit in front of the skyline.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DaldeLia.MoonParade {
    // Scene 1 — "Lantern Rise": a twilight sky over a dark skyline, a big soft moon,
    // floating glowing lanterns drifting upward with a slow sway, plus the occasional
    // shooting star for a bit of zest.
    internal class LanternRiseModule : ParadeModule {
        /// <summary>
        /// Hue only picks between two glow colours; phase drives both the sway and the flicker
        /// offset.
        /// </summary>
        private struct Lantern { public float x, y, speed, swayAmp, swayFreq, phase, size, hue; }
        private struct Star { public float x, y, s, tw, twSpeed; }

        private Lantern[] lanterns;
        private Star[] stars;
        /// <summary>
        /// shootT counts down to the next shooting star; shootLife holds the seconds left of the
        /// current one, which is drawn only while it is positive.
        /// </summary>
        private float shootT, shootX, shootY, shootVX, shootVY, shootLife;

        public override string Name { get { return "Lantern Rise"; } }

        public override void Init(int w, int h, Random rng) {
            base.Init(w, h, rng);
            stars = new Star[110];
            for (int i = 0; i < stars.Length; i++) {
                stars[i].x = (float)rng.NextDouble() * w;
                stars[i].y = (float)rng.NextDouble() * (h * 0.75f);
                stars[i].s = 2f + (float)rng.NextDouble() * 4f;
                // tw starts as a whole number in 0..254 and is then advanced as a float phase that
                // wraps at 160π.
                stars[i].tw = rng.Next(255);
                stars[i].twSpeed = 30f + (float)rng.NextDouble() * 90f;
            }
            lanterns = new Lantern[14];
            // Passing true spreads the first lanterns over the screen instead of queuing them all
            // below it.
            for (int i = 0; i < lanterns.Length; i++) ResetLantern(i, true);
            // The first shooting star comes 4–10 s after start.
            shootT = 4f + (float)rng.NextDouble() * 6f;
        }

        private void ResetLantern(int i, bool anywhere) {
            lanterns[i].x = (float)Rng.NextDouble() * W;
            // With anywhere, y falls in [-100, H+100); otherwise a lantern starts 60–180 px below
            // the bottom and rises into view.
            lanterns[i].y = anywhere ? (float)Rng.NextDouble() * (H + 200) - 100f : H + 60 + (float)Rng.NextDouble() * 120f;
            lanterns[i].speed = 14f + (float)Rng.NextDouble() * 26f;
            lanterns[i].swayAmp = 12f + (float)Rng.NextDouble() * 30f;
            lanterns[i].swayFreq = 0.4f + (float)Rng.NextDouble() * 0.7f;
            lanterns[i].phase = (float)Rng.NextDouble() * 6.28f;
            lanterns[i].size = 22f + (float)Rng.NextDouble() * 40f;
            lanterns[i].hue = (float)Rng.NextDouble();
        }

        public override void Update(float dt, float time) {
            for (int i = 0; i < lanterns.Length; i++) {
                lanterns[i].y -= lanterns[i].speed * dt;
                lanterns[i].phase += lanterns[i].swayFreq * dt;
                // A lantern is recycled once it is 90 px above the top edge, and it restarts from
                // below the bottom.
                if (lanterns[i].y < -90f) ResetLantern(i, false);
            }
            for (int i = 0; i < stars.Length; i++) {
                stars[i].tw += stars[i].twSpeed * dt;
                // The wrap keeps tw bounded. At the 0.05 scale used in Draw, 160π is 8π radians,
                // so the sine is continuous across the wrap.
                if (stars[i].tw > 160f * (float)Math.PI) stars[i].tw -= 160f * (float)Math.PI;
            }
            shootT -= dt;
            // When the countdown expires it restarts at 5–14 s and launches a streak. The streak
            // starts in the left 70% and top 30% and moves right and down for 0.9 s.
            if (shootT <= 0f) {
                shootT = 5f + (float)Rng.NextDouble() * 9f;
                shootX = (float)Rng.NextDouble() * W * 0.7f;
                shootY = (float)Rng.NextDouble() * H * 0.3f;
                shootVX = 260f + (float)Rng.NextDouble() * 200f;
                shootVY = 90f + (float)Rng.NextDouble() * 60f;
                shootLife = 0.9f;
            }
            if (shootLife > 0f) {
                shootLife -= dt;
                // shootLife can end slightly below zero, which Draw treats as gone.
                shootX += shootVX * dt; shootY += shootVY * dt;
            }
        }

        private void DrawLantern(Graphics g, Lantern l, double time) {
            // Sway offsets only the drawn x; the stored x stays fixed while the lantern rises.
            float sway = (float)Math.Sin(l.phase) * l.swayAmp;
            float cx = l.x + sway, cy = l.y;
            float s = l.size;
            Color glow;
            // A hue below 0.5 gives orange, otherwise pink, so roughly half of each.
            if (l.hue < 0.5f) { glow = Color.FromArgb(255, 170, 90); }
            else { glow = Color.FromArgb(255, 130, 140); }
            // outer halo
            Fx.SoftBlob(g, cx, cy, s * 1.7f, glow, 70);
            // lantern cage: a rounded rect with vertical bars
            float bw = s * 0.78f, bh = s;
            RectangleF bod = new RectangleF(cx - bw / 2f, cy - bh / 2f, bw, bh);
            using (GraphicsPath gp = new GraphicsPath()) {
                // The corner radius is 0.32 of the width. The arcs at 180, 270, 0 and 90 degrees
                // trace the corners clockwise from top-left, and CloseFigure joins them.
                float r = bw * 0.32f;
                gp.AddArc(bod.X, bod.Y, r * 2f, r * 2f, 180f, 90f);
                gp.AddArc(bod.Right - r * 2f, bod.Y, r * 2f, r * 2f, 270f, 90f);
                gp.AddArc(bod.Right - r * 2f, bod.Bottom - r * 2f, r * 2f, r * 2f, 0f, 90f);
                gp.AddArc(bod.X, bod.Bottom - r * 2f, r * 2f, r * 2f, 90f, 90f);
                gp.CloseFigure();
                // flickering radial gradient inside
                float flick = 0.9f + 0.1f * (float)Math.Sin(time * 7f + l.phase * 3f);
                // Alpha, red and green scale with flick, while blue stays at 120.
                Color cIn = Color.FromArgb((int)(255f * flick), (int)(glow.R * flick), (int)(glow.G * flick), 120);
                Color cOut = Color.FromArgb(200, Color.FromArgb(120, 60, 40));
                using (PathGradientBrush pg = new PathGradientBrush(gp)) {
                    pg.CenterColor = cIn;
                    pg.SurroundColors = new Color[] { cOut };
                    g.FillPath(pg, gp);
                }
                // bars
                using (Pen bar = new Pen(Color.FromArgb(120, 90, 40, 20), 1.5f)) {
                    // With bw=39 the five bars are 7.5 px apart, so the outer pair sits 15 px from
                    // centre, inside the 19.5 half-width. Each bar is inset 3 px at the top and
                    // bottom.
                    for (int k = -2; k <= 2; k++) {
                        float bx = cx + k * bw / 5.2f;
                        g.DrawLine(bar, bx, bod.Y + 3, bx, bod.Bottom - 3);
                    }
                }
            }
            // lantern top/bottom caps
            using (SolidBrush cap = new SolidBrush(Color.FromArgb(90, 50, 25))) {
                // The 5 px caps straddle the cage's top and bottom edges.
                g.FillRectangle(cap, cx - bw * 0.22f, bod.Y - 4, bw * 0.44f, 5);
                g.FillRectangle(cap, cx - bw * 0.22f, bod.Bottom - 1, bw * 0.44f, 5);
            }
            // flame dot
            Fx.SoftBlob(g, cx, cy + bh * 0.18f, s * 0.28f, Color.FromArgb(255, 230, 160), 200);
        }

        public override void Draw(Graphics g) {
            // sky gradient: deep indigo at top -> dark teal at bottom
            Fx.FillVGradient(g, W, H, Color.FromArgb(12, 10, 40), Color.FromArgb(28, 60, 70));
            // stars
            foreach (Star s in stars) {
                int tw = (int)(127 + 128 * Math.Sin(s.tw * 0.05));
                Fx.Star(g, s.x, s.y, s.s, tw - 140);
            }
            // moon (top-right area, slightly off-centre)
            float mx = W * 0.8f, my = H * 0.18f;
            // The moon radius is 7.5% of the smaller side, so 81 px at a height of 1080.
            float moonR = Math.Min(W, H) * 0.075f;
            Fx.SoftBlob(g, mx, my, moonR * 2.6f, Color.FromArgb(220, 225, 200), 60);
            using (SolidBrush mb = new SolidBrush(Color.FromArgb(225, 228, 205)))
                g.FillEllipse(mb, mx - moonR, my - moonR, moonR * 2f, moonR * 2f);
            using (SolidBrush cr = new SolidBrush(Color.FromArgb(200, 205, 180))) {
                g.FillEllipse(cr, mx - moonR * 0.5f, my - moonR * 0.3f, moonR * 0.35f, moonR * 0.35f);
                g.FillEllipse(cr, mx + moonR * 0.15f, my + moonR * 0.35f, moonR * 0.22f, moonR * 0.22f);
            }
            // distant skyline silhouette (two layers of ridges)
            for (int layer = 0; layer < 2; layer++) {
                // The ridges sit at 78% and 87% of the height; the second is darker and painted
                // later, so it lies in front.
                float ridgeY = H * (0.78f + layer * 0.09f);
                Color col = layer == 0 ? Color.FromArgb(18, 22, 55) : Color.FromArgb(10, 14, 36);
                using (SolidBrush sb = new SolidBrush(col)) {
                    // The nine points are: bottom-left, the left edge at ridge height, six peaks
                    // at sevenths of the width, and bottom-right.
                    PointF[] poly = new PointF[9];
                    poly[0] = new PointF(0, H);
                    poly[1] = new PointF(0, ridgeY);
                    for (int i = 0; i < 6; i++) {
                        float px = W * (i + 1) / 7f;
                        // Peak heights are deterministic, so the skyline is identical every frame.
                        // For layer 0 and i=1, (20 + 37 % 70) = 57, scaled by 1080/400 = 2.7,
                        // gives about 154 px above the ridge.
                        float py = ridgeY - (20 + (i * 37 + layer * 53) % 70) * (H / 400f);
                        poly[2 + i] = new PointF(px, py);
                    }
                    poly[8] = new PointF(W, H);
                    g.FillPolygon(sb, poly);
                }
            }
            // shooting star
            if (shootLife > 0f) {
                // Opacity fades linearly from 1 to 0 over the 0.9 s life.
                float a = shootLife / 0.9f;
                using (Pen pen = new Pen(Color.FromArgb((int)(220 * a), 255, 255, 255), 2f)) {
                    // The tail trails back along the velocity by 0.25 s of travel; at vx 300 it is
                    // 75 px long.
                    g.DrawLine(pen, shootX, shootY, shootX - shootVX * 0.25f, shootY - shootVY * 0.25f);
                }
            }
            // lanterns
            double time = (uint)Environment.TickCount / 1000.0;
            foreach (Lantern l in lanterns) DrawLantern(g, l, time);

            Fx.Vignette(g, W, H, 90);
        }
    }
}
