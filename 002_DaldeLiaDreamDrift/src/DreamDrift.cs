using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DaldeLia.DreamDrift
{
    // =============================================================
    // MidnightRainModule — stormy skyline with lightning, rain on
    // water with ripples, and lit windows in the city.
    // =============================================================
    class MidnightRainModule : DriftModule
    {
        /// <summary>
        /// A rain streak: position in pixels, fall speed in pixels per second, and streak length.
        /// </summary>
        struct Drop { public float x, y, speed, len; }
        /// <summary>
        /// Ripples live in a fixed pool; live marks a slot in use, and a dead slot is free for the
        /// next splash.
        /// </summary>
        struct Ripple { public float x, y, r, maxR, alpha; public bool live; }
        /// <summary>
        /// Window grid per building; lit holds cols * rows flags in row-major order, read as lit[r
        /// * cols + c].
        /// </summary>
        struct Building { public float x, w, h; public int cols, rows; public bool[] lit; }

        Drop[] drops;
        Ripple[] ripples;
        float wind, windT;
        float boltT, boltAlpha;
        PointF[] boltPts;
        PointF[] boltPts2;
        float moonX, moonY;
        float tNow;
        Building[] city;

        public override string Name { get { return "Midnight Rain"; } }

        /// <summary>
        /// Sets up a fresh scene for a w by h surface; every array is rebuilt, so this can be
        /// called again after a resize.
        /// </summary>
        public override void Init(int w, int h, Random rng)
        {
            base.Init(w, h, rng);
            // Passing true scatters the first drops over the whole height, so the screen does not
            // start empty and fill from the top.
            drops = new Drop[320];
            for (int i = 0; i < drops.Length; i++) ResetDrop(i, true);
            ripples = new Ripple[40];
            for (int i = 0; i < ripples.Length; i++) ripples[i].live = false;
            wind = 60f; windT = 0f;
            // The first bolt comes 6 seconds in; later gaps are drawn at random in Update.
            boltT = 6f; boltAlpha = 0f;
            moonX = w * 0.78f; moonY = h * 0.18f;
            tNow = 0f;

            city = new Building[14];
            // Buildings are laid left to right from just off the left edge, each one gap past the
            // last; with 14 buildings the row usually runs past the right edge.
            float x = -20f;
            for (int i = 0; i < city.Length; i++)
            {
                city[i].w = (float)(50 + rng.NextDouble() * 90);
                city[i].h = (float)(36 + rng.NextDouble() * 120);
                city[i].x = x;
                x += city[i].w + (float)(6 + rng.NextDouble() * 26);
                // At least 2 columns and 2 rows, so the window spacing in Draw divides by at least
                // 1.
                city[i].cols = Math.Max(2, (int)(city[i].w / 16f));
                city[i].rows = Math.Max(2, (int)(city[i].h / 20f));
                city[i].lit = new bool[city[i].cols * city[i].rows];
                for (int k = 0; k < city[i].lit.Length; k++)
                    city[i].lit[k] = rng.NextDouble() < 0.42;
            }
        }

        /// <summary>
        /// anywhere true places the drop at any height; false starts it just above the top edge.
        /// Drops span 100 pixels past each side so wind drift does not leave bare edges.
        /// </summary>
        void ResetDrop(int i, bool anywhere)
        {
            drops[i].x = (float)(Rng.NextDouble() * (W + 200) - 100);
            drops[i].y = anywhere ? (float)(Rng.NextDouble() * H) : -20f;
            drops[i].speed = (float)(520 + Rng.NextDouble() * 380);
            drops[i].len = (float)(12 + Rng.NextDouble() * 16);
        }

        public override void Update(float dt, float time)
        {
            tNow = time;
            windT -= dt;
            // Every 5 to 13 seconds the wind picks a new strength between -90 and 130, so gusts
            // lean both ways with a bias to the right.
            if (windT <= 0f) { windT = (float)(5 + Rng.NextDouble() * 8); wind = (float)(-90 + Rng.NextDouble() * 220); }

            float waterY = H * 0.88f;
            for (int i = 0; i < drops.Length; i++)
            {
                drops[i].y += drops[i].speed * dt;
                drops[i].x += wind * dt * 0.6f;
                // A drop that reaches the water line splashes once and is recycled to the top.
                if (drops[i].y >= waterY)
                {
                    // spawn a ripple
                    for (int k = 0; k < ripples.Length; k++)
                    {
                        if (!ripples[k].live)
                        {
                            ripples[k].live = true;
                            ripples[k].x = drops[i].x;
                            // The ripple lands up to 20 pixels below the water line, spreading
                            // rings over the water band.
                            ripples[k].y = waterY + (float)(Rng.NextDouble() * 20);
                            ripples[k].r = 2f;
                            ripples[k].maxR = (float)(14 + Rng.NextDouble() * 22);
                            ripples[k].alpha = 130f;
                            break;
                        }
                    }
                    ResetDrop(i, false);
                }
                // Wraps sideways with a 20 pixel margin beyond the respawn point, so a drop moved
                // by the wrap is not wrapped straight back.
                if (drops[i].x > W + 120) drops[i].x = -100;
                if (drops[i].x < -120) drops[i].x = W + 100;
            }

            for (int k = 0; k < ripples.Length; k++)
            {
                if (!ripples[k].live) continue;
                ripples[k].r += 46f * dt;
                ripples[k].alpha -= 120f * dt;
                // A ripple ends at whichever comes first: full radius or faded out. Growing at 46
                // and fading at 120 per second, fading from 130 takes about 1.08 seconds, enough
                // to grow only to about 52, so the size cap usually decides.
                if (ripples[k].r >= ripples[k].maxR || ripples[k].alpha <= 0) ripples[k].live = false;
            }

            // lightning
            boltT -= dt;
            if (boltT <= 0f)
            {
                // The next bolt comes 7 to 21 seconds later.
                boltT = (float)(7 + Rng.NextDouble() * 14);
                boltAlpha = 150f;
                boltPts = BuildBolt(out boltPts2);
            }
            // Fades at 420 per second, so a flash starting at 150 lasts about 0.36 seconds.
            if (boltAlpha > 0f) boltAlpha -= 420f * dt;
        }

        /// <summary>
        /// Builds a jagged bolt from the top edge down to about 62% of the height, each step 30 to
        /// 90 pixels down with up to 45 pixels of sideways jitter. About 45% of bolts also get a
        /// shorter second fork, returned through second; otherwise second is null.
        /// </summary>
        PointF[] BuildBolt(out PointF[] second)
        {
            float x = (float)(Rng.NextDouble() * W);
            List<PointF> pts = new List<PointF>();
            float y = 0f;
            pts.Add(new PointF(x, y));
            // The loop always overshoots the limit by one step, so the last point sits below it.
            while (y < H * 0.62)
            {
                y += (float)(30 + Rng.NextDouble() * 60);
                x += (float)((Rng.NextDouble() - 0.5) * 90);
                pts.Add(new PointF(x, y));
            }
            second = null;
            if (Rng.NextDouble() < 0.45)
            {
                float x2 = (float)(Rng.NextDouble() * W);
                List<PointF> p2 = new List<PointF>();
                float y2 = 0f;
                p2.Add(new PointF(x2, y2));
                while (y2 < H * 0.5)
                {
                    y2 += (float)(36 + Rng.NextDouble() * 70);
                    x2 += (float)((Rng.NextDouble() - 0.5) * 110);
                    p2.Add(new PointF(x2, y2));
                }
                second = p2.ToArray();
            }
            return pts.ToArray();
        }

        public override void Draw(Graphics g)
        {
            // Layers are drawn back to front: sky, moon, hills, buildings, bolts, rain, water,
            // ripples, flash, fog, vignette.
            DrawingHelpers.FillVGradient(g, W, H, Color.FromArgb(6, 6, 18), Color.FromArgb(14, 14, 34));

            // moon glow + moon
            using (SolidBrush b = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(200, 210, 255), 18)))
                g.FillEllipse(b, moonX - 70, moonY - 70, 140, 140);
            g.FillEllipse(Brushes.PaleGoldenrod, moonX - 30, moonY - 30, 60, 60);
            using (SolidBrush cb = new SolidBrush(Color.FromArgb(210, 200, 160)))
            {
                g.FillEllipse(cb, moonX - 18, moonY - 12, 14, 14);
                g.FillEllipse(cb, moonX + 4, moonY + 8, 10, 10);
            }

            // skyline silhouette (big polygon)
            using (SolidBrush b = new SolidBrush(Color.FromArgb(10, 12, 26)))
            {
                // Low hills behind the buildings; their base is the same 0.88 height line used for
                // the water.
                PointF[] poly = new PointF[] {
                    new PointF(0, H * 0.88f),
                    new PointF(W * 0.20f, H * 0.72f),
                    new PointF(W * 0.45f, H * 0.88f),
                    new PointF(W * 0.70f, H * 0.76f),
                    new PointF(W, H * 0.88f),
                    new PointF(W, H),
                    new PointF(0, H)
                };
                g.FillPolygon(b, poly);
            }

            // lit windows on the buildings
            float groundY = H * 0.88f;
            for (int i = 0; i < city.Length; i++)
            {
                Building b = city[i];
                using (SolidBrush sb = new SolidBrush(Color.FromArgb(9, 10, 22)))
                    g.FillRectangle(sb, b.x, groundY - b.h, b.w, b.h);
                for (int r = 0; r < b.rows; r++)
                    for (int c = 0; c < b.cols; c++)
                    {
                        int idx = r * b.cols + c;
                        if (!b.lit[idx]) continue;
                        // occasional flicker off
                        if (((c * 7 + r * 13 + (int)(tNow * 1.5) + i * 5) % 23) == 0) continue;
                        // Spreads the columns evenly between 5 pixel margins; the Max guards a
                        // single column against division by zero.
                        float wx = b.x + 5 + c * (b.w - 10) / Math.Max(1, b.cols - 1);
                        float wy = groundY - b.h + 6 + r * (b.h - 12) / Math.Max(1, b.rows - 1);
                        using (SolidBrush wb = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(255, 205, 120), 150)))
                            g.FillRectangle(wb, wx, wy, 5f, 7f);
                    }
            }

            // lightning bolts
            if (boltAlpha > 0f && boltPts != null && boltPts.Length > 1)
            {
                using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(220, 230, 255), (int)Math.Max(0, boltAlpha)), 3f))
                    g.DrawLines(p, boltPts);
                if (boltPts2 != null && boltPts2.Length > 1)
                    using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(200, 215, 255), (int)Math.Max(0, boltAlpha * 0.7f)), 2f))
                        g.DrawLines(p, boltPts2);
            }

            // rain streaks
            float windLean = wind * 0.03f;
            using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(150, 180, 230), 105), 1.5f))
                for (int i = 0; i < drops.Length; i++)
                {
                    // The tail trails up from the drop and leans slightly with the wind.
                    g.DrawLine(p, drops[i].x, drops[i].y, drops[i].x - windLean * drops[i].len * 0.05f, drops[i].y - drops[i].len);
                }

            // water surface
            using (SolidBrush wb = new SolidBrush(Color.FromArgb(8, 10, 22)))
                g.FillRectangle(wb, 0, (int)groundY, W, H - (int)groundY);
            // ripples
            for (int i = 0; i < ripples.Length; i++)
            {
                if (!ripples[i].live) continue;
                using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(150, 190, 240), (int)Math.Max(0, ripples[i].alpha)), 1.5f))
                    g.DrawEllipse(p, ripples[i].x - ripples[i].r, ripples[i].y - ripples[i].r / 3, ripples[i].r * 2, ripples[i].r * 2 / 3);
            }

            if (boltAlpha > 0f)
            {
                // Brightens the whole frame while a bolt is visible, at a little under half the
                // bolt alpha.
                using (SolidBrush ob = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(200, 220, 255), (int)Math.Max(0, boltAlpha * 0.45f))))
                    g.FillRectangle(ob, 0, 0, W, H);
            }

            // low fog band
            for (int i = 0; i < 3; i++)
            {
                // Each fog blob slides right at its own speed and wraps across a span 440 pixels
                // wider than the screen, entering and leaving 220 pixels off each side.
                float fx = (tNow * (10 + i * 7) + i * 430) % (W + 440) - 220f;
                float fy = H * (0.66f + i * 0.07f);
                DrawingHelpers.SoftBlob(g, fx, fy, 130 + i * 40, Color.FromArgb(130, 140, 170), 15);
            }
            DrawingHelpers.Vignette(g, W, H, 110);
        }
    }

    // =============================================================
    // SkyHerdModule — llamas drifting through a starry aurora sky.
    // =============================================================
    class SkyHerdModule : DriftModule
    {
        /// <summary>
        /// dir is 1 for moving right and -1 for left; it also mirrors the drawing.
        /// </summary>
        struct Llama
        {
            public float x, y, speed, scale;
            public float bobPhase, bobAmp;
            public int dir;
            public Color coat;
            public float legPhase;
            public float blinkT;
        }
        struct Star { public float x, y, twinkle; }
        struct Cloud { public float x, y, speed, scale, alpha; }

        static readonly Color[] Coats = new Color[] {
            Color.FromArgb(235, 220, 195), Color.FromArgb(210, 180, 150),
            Color.FromArgb(245, 235, 215), Color.FromArgb(190, 160, 135)
        };

        Llama[] herd;
        Star[] stars;
        Cloud[] clouds;
        float moonX, moonY;
        float aurPhase;

        public override string Name { get { return "Sky Herd"; } }

        /// <summary>
        /// Same layout as the rain scene: all arrays are rebuilt from w, h and rng.
        /// </summary>
        public override void Init(int w, int h, Random rng)
        {
            base.Init(w, h, rng);
            herd = new Llama[6];
            for (int i = 0; i < herd.Length; i++) ResetLlama(i, true);
            stars = new Star[130];
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].x = (float)(rng.NextDouble() * w);
                stars[i].y = (float)(rng.NextDouble() * h * 0.75);
                stars[i].twinkle = (float)(rng.NextDouble() * 6.28);
            }
            clouds = new Cloud[5];
            for (int i = 0; i < clouds.Length; i++)
            {
                clouds[i].x = (float)(rng.NextDouble() * w);
                clouds[i].y = (float)(h * (0.1 + rng.NextDouble() * 0.5));
                clouds[i].speed = (float)(6 + rng.NextDouble() * 14);
                clouds[i].scale = (float)(0.7 + rng.NextDouble() * 1.1);
                clouds[i].alpha = (float)(26 + rng.NextDouble() * 30);
            }
            moonX = w * 0.2f; moonY = h * 0.2f;
            aurPhase = 0f;
        }

        void ResetLlama(int i, bool anywhere)
        {
            herd[i].dir = Rng.NextDouble() < 0.5 ? 1 : -1;
            herd[i].scale = (float)(0.55 + Rng.NextDouble() * 0.75);
            // Speed grows with scale, so smaller, farther llamas move slower.
            herd[i].speed = (float)(22 + Rng.NextDouble() * 40) * herd[i].scale;
            herd[i].y = (float)(H * (0.25 + Rng.NextDouble() * 0.50));
            // Respawned llamas start 120 pixels off the side they walk in from.
            herd[i].x = anywhere ? (float)(Rng.NextDouble() * W) : (herd[i].dir > 0 ? -120 : W + 120);
            herd[i].bobPhase = (float)(Rng.NextDouble() * 6.28);
            herd[i].bobAmp = (float)(6 + Rng.NextDouble() * 10);
            // The product is below Coats.Length because NextDouble is under 1, so the index stays
            // in range.
            herd[i].coat = Coats[(int)(Rng.NextDouble() * Coats.Length)];
            herd[i].legPhase = (float)(Rng.NextDouble() * 6.28);
            herd[i].blinkT = (float)(2 + Rng.NextDouble() * 5);
        }

        public override void Update(float dt, float time)
        {
            for (int i = 0; i < herd.Length; i++)
            {
                herd[i].x += herd[i].dir * herd[i].speed * dt;
                herd[i].bobPhase += dt * 2.2f;
                herd[i].legPhase += dt * 7f;
                herd[i].blinkT -= dt;
                // blinkT below zero means the eye is shut; after 0.14 seconds closed a new wait of
                // 2.5 to 7.5 seconds begins.
                if (herd[i].blinkT < -0.14f) herd[i].blinkT = (float)(2.5 + Rng.NextDouble() * 5);
                // Recycled only once fully off the far side, 130 pixels past the edge.
                if ((herd[i].dir > 0 && herd[i].x > W + 130) || (herd[i].dir < 0 && herd[i].x < -130)) ResetLlama(i, false);
            }
            for (int i = 0; i < clouds.Length; i++)
            {
                clouds[i].x += clouds[i].speed * dt;
                if (clouds[i].x > W + 220) clouds[i].x = -220;
            }
            for (int i = 0; i < stars.Length; i++) stars[i].twinkle += dt * 1.7f;
            aurPhase += dt * 0.28f;
        }

        /// <summary>
        /// Draws one llama at its position plus the bob offset; every size is multiplied by scale,
        /// and the tail, head, ear and eye are mirrored by dir.
        /// </summary>
        void DrawLlama(Graphics g, Llama l)
        {
            float s = l.scale;
            float bob = (float)Math.Sin(l.bobPhase) * l.bobAmp;
            float x = l.x, y = l.y + bob;
            int d = l.dir;
            // legs (two visible pairs)
            float lx = (float)Math.Sin(l.legPhase) * 5f * s;
            using (SolidBrush lb = new SolidBrush(l.coat))
            using (SolidBrush dk = new SolidBrush(DrawingHelpers.Lerp(l.coat, Color.Black, 0.25f)))
            using (SolidBrush tb = new SolidBrush(Color.FromArgb(0, 180, 170)))
            {
                // back legs
                g.FillRectangle(dk, x - 14 * s, y + 8 * s + lx * 0.4f, 5 * s, 14 * s);
                g.FillRectangle(dk, x - 4 * s, y + 8 * s - lx * 0.4f, 5 * s, 14 * s);
                // front legs
                g.FillRectangle(dk, x + 6 * s, y + 8 * s + lx * 0.4f, 5 * s, 14 * s);
                g.FillRectangle(dk, x + 14 * s, y + 8 * s - lx * 0.4f, 5 * s, 14 * s);
                // body
                g.FillRectangle(lb, x - 18 * s, y - 8 * s, 38 * s, 18 * s);
                g.FillEllipse(lb, x - 16 * s, y - 12 * s, 34 * s, 10 * s);
                // tail
                PointF[] tail = new PointF[] {
                    new PointF(x - d * 18 * s, y - 4 * s),
                    new PointF(x - d * 26 * s, y - 10 * s),
                    new PointF(x - d * 24 * s, y + 2 * s)
                };
                g.FillPolygon(lb, tail);
                // neck + head (long llama neck)
                float nx = x + d * 14 * s;
                g.FillRectangle(lb, nx - 3 * s, y - 26 * s, 9 * s, 20 * s);
                g.FillRectangle(lb, nx - 3 * s + (d > 0 ? 0 : -6 * s), y - 34 * s, 15 * s, 10 * s);
                // ear
                PointF[] ear = new PointF[] {
                    new PointF(nx + (d > 0 ? 2 : 4) * s, y - 34 * s),
                    new PointF(nx + (d > 0 ? 4 : 2) * s, y - 42 * s),
                    new PointF(nx + (d > 0 ? 8 : 0) * s, y - 34 * s)
                };
                g.FillPolygon(lb, ear);
                // snout
                g.FillRectangle(tb, nx - 4 * s, y - 22 * s, 11 * s, 4 * s);
                // nostril
                g.FillRectangle(tb, nx + (d > 0 ? 4 : -6) * s, y - 20 * s, 4 * s, 8 * s);
                // eye
                float eyeX = nx + (d > 0 ? 8 : -2) * s;
                if (l.blinkT < 0)
                {
                    using (Pen p = new Pen(Color.Black, 2 * s)) g.DrawLine(p, eyeX - 2 * s, y - 30 * s, eyeX + 2 * s, y - 30 * s);
                }
                else
                {
                    g.FillEllipse(Brushes.Black, eyeX - 1.5f * s, y - 31 * s, 3 * s, 3 * s);
                    g.FillEllipse(Brushes.White, eyeX - 1.5f * s, y - 31.8f * s, 1.4f * s, 1.4f * s);
                }
            }
        }

        public override void Draw(Graphics g)
        {
            DrawingHelpers.FillVGradient(g, W, H, Color.FromArgb(8, 8, 30), Color.FromArgb(30, 16, 60));

            // aurora bands
            Color[] ac = { Color.FromArgb(60, 255, 170), Color.FromArgb(150, 90, 255), Color.FromArgb(60, 200, 255) };
            for (int b = 0; b < 3; b++)
            {
                float ybase = H * (0.10f + b * 0.08f);
                // 52 points span the full width evenly; 51 in i / 51f makes the last one land on
                // the right edge.
                PointF[] band = new PointF[52];
                for (int i = 0; i < 52; i++)
                {
                    float px = (i / 51f) * W;
                    float py = ybase + (float)Math.Sin(i * 0.24f + aurPhase * (1f + b * 0.35f) + b * 2.1) * 30f - b * 24;
                    band[i] = new PointF(px, py);
                }
                // close the band into a ribbon by mirroring
                PointF[] poly = new PointF[104];
                for (int i = 0; i < 52; i++) poly[i] = band[i];
                for (int i = 0; i < 52; i++) poly[52 + i] = new PointF(band[51 - i].X, band[51 - i].Y + 100 + b * 34);
                using (LinearGradientBrush lb = new LinearGradientBrush(new Rectangle(0, 0, W, H), DrawingHelpers.WithAlpha(ac[b], 64), DrawingHelpers.WithAlpha(ac[b], 0), LinearGradientMode.Vertical))
                    g.FillPolygon(lb, poly);
            }

            // stars with twinkle + sparkles
            for (int i = 0; i < stars.Length; i++)
            {
                // Brightness runs from 0.10 to 1.0; only near the peak, above 0.93, does a star
                // get a cross sparkle.
                float a = 0.55f + 0.45f * (float)Math.Sin(stars[i].twinkle);
                int alpha = (int)(140 * a);
                using (SolidBrush sb = new SolidBrush(DrawingHelpers.WithAlpha(Color.White, alpha)))
                    g.FillRectangle(sb, stars[i].x, stars[i].y, 2, 2);
                if (a > 0.93f)
                {
                    float cx = stars[i].x + 1, cy = stars[i].y + 1, arm = 7f;
                    using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.White, (int)(190 * a)), 1.5f))
                    {
                        g.DrawLine(p, cx - arm, cy, cx + arm, cy);
                        g.DrawLine(p, cx, cy - arm, cx, cy + arm);
                    }
                }
            }

            // moon
            using (SolidBrush mb = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(220, 220, 255), 16)))
                g.FillEllipse(mb, moonX - 80, moonY - 80, 160, 160);
            g.FillEllipse(Brushes.GhostWhite, moonX - 34, moonY - 34, 68, 68);
            // A faint dark disc offset to the right over the moon suggests a partly shaded face.
            using (SolidBrush sb = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(8, 8, 30), 40)))
                g.FillEllipse(sb, moonX - 20, moonY - 34, 68, 68);

            // clouds (purple-tinted)
            for (int i = 0; i < clouds.Length; i++)
            {
                Cloud c = clouds[i];
                using (SolidBrush cb = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(90, 80, 140), (int)c.alpha)))
                {
                    float s = c.scale;
                    g.FillEllipse(cb, c.x, c.y, 150 * s, 46 * s);
                    g.FillEllipse(cb, c.x + 40 * s, c.y - 16 * s, 90 * s, 40 * s);
                    g.FillEllipse(cb, c.x + 90 * s, c.y + 6 * s, 100 * s, 36 * s);
                }
            }

            // Drawn last before the vignette so the llamas sit in front of the clouds.
            for (int i = 0; i < herd.Length; i++) DrawLlama(g, herd[i]);
            DrawingHelpers.Vignette(g, W, H, 95);
        }
    }
}
