/*
 * Animates a fly-through star field. Each star holds x and y in -1 to 1 and a depth that shrinks
 * every Update; ProjX and ProjY divide by that depth, so stars spread outward from the centre as
 * they approach and are recycled far away once too close. Update also drifts wrapping nebulae and
 * times a short-lived shooting star, which Draw paints as a fading streak after the nebulae and
 * star streaks. Init must run first, since it creates the arrays and sets W, H and Rng.
 */
using System;
using System.Drawing;

namespace DaldeLia.DreamDrift
{
    /// <summary>
    /// A night sky you fly through - hundreds of stars rushing toward you with
    /// colour tints, drifting nebulae behind them, and the occasional
    /// shooting star streaking across.
    /// </summary>
    internal class StarfallModule : DriftModule
    {
        struct Star { public float X, Y, Depth, ScreenX, ScreenY; public Color Tint; }
        struct Nebula { public float X, Y, Radius, VelocityX, VelocityY; public Color TintColor; }

        Star[] stars;
        Nebula[] nebs;
        /// <summary>
        /// shootT counts down to the next launch, and shootLife is the seconds the current shooting
        /// star stays visible.
        /// </summary>
        float shootT, shootX, shootY, shootVX, shootVY, shootLife;

        public override string Name { get { return "Starfall"; } }

        public override void Init(int w, int h, Random rng)
        {
            base.Init(w, h, rng);
            stars = new Star[300];
            for (int i = 0; i < stars.Length; i++) ResetStar(i, true);

            nebs = new Nebula[4];
            Color[] nc = { Color.FromArgb(120, 60, 200), Color.FromArgb(0, 160, 170), Color.FromArgb(200, 60, 150), Color.FromArgb(60, 80, 220) };
            for (int i = 0; i < nebs.Length; i++)
            {
                nebs[i].X = (float)(rng.NextDouble() * w);
                nebs[i].Y = (float)(rng.NextDouble() * h);
                nebs[i].Radius = 140 + (float)(rng.NextDouble() * 220);
                nebs[i].VelocityX = (float)((rng.NextDouble() - 0.5) * 9);
                nebs[i].VelocityY = (float)((rng.NextDouble() - 0.5) * 7);
                nebs[i].TintColor = nc[i % nc.Length];
            }
            shootT = 2f;
            shootLife = 0f;
        }

        void ResetStar(int i, bool anywhere)
        {
            stars[i].X = (float)(Rng.NextDouble() * 2 - 1);
            stars[i].Y = (float)(Rng.NextDouble() * 2 - 1);
            // Recycled stars start far away, at depth 0.85 to 1, so they reappear small near the
            // centre; initial stars take any depth from 0.25 to 1.
            stars[i].Depth = anywhere ? (float)(0.25 + Rng.NextDouble() * 0.75) : (float)(0.85 + Rng.NextDouble() * 0.15);
            double r = Rng.NextDouble();
            stars[i].Tint = r < 0.7 ? Color.FromArgb(150, 160, 255)
                          : r < 0.85 ? Color.FromArgb(255, 210, 140)
                          : Color.FromArgb(140, 240, 255);
            stars[i].ScreenX = ProjX(i);
            stars[i].ScreenY = ProjY(i);
        }

        float ProjX(int i)
        {
            // The focal length is 0.9 of the shorter side. On 800×600 it is 540, so a star at X =
            // 0.2 and depth 0.5 lands at 400 + 0.2·540/0.5 = 616.
            float focal = Math.Min(W, H) * 0.9f;
            return W / 2f + stars[i].X * focal / stars[i].Depth;
        }

        float ProjY(int i)
        {
            float focal = Math.Min(W, H) * 0.9f;
            return H / 2f + stars[i].Y * focal / stars[i].Depth;
        }

        public override void Update(float dt, float time)
        {
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].ScreenX = ProjX(i);
                stars[i].ScreenY = ProjY(i);

                // Depth shrinks faster when far and slower when near: at depth 1 it loses 0.27 per
                // second, at 0.1 only 0.072.
                stars[i].Depth -= dt * (0.05f + stars[i].Depth * 0.22f);
                if (stars[i].Depth <= 0.04f) ResetStar(i, false);
            }

            // Shooting star.
            shootT -= dt;
            // A launch needs the timer expired and no star in flight. The angle is 27° to 63°
            // downward, the speed 0.9 to 1.4 times the longer side, and the direction left or
            // right; the timer then restarts at 3 to 8 seconds.
            if (shootT <= 0 && shootLife <= 0)
            {
                shootLife = 0.9f;
                shootX = (float)(Rng.NextDouble() * W);
                shootY = (float)(Rng.NextDouble() * H * 0.5);
                float ang = (float)(Math.PI * (0.15 + Rng.NextDouble() * 0.2));
                float sp = Math.Max(W, H) * (0.9f + (float)Rng.NextDouble() * 0.5f);
                shootVX = (float)Math.Cos(ang) * sp * (Rng.NextDouble() < 0.5 ? 1 : -1);
                shootVY = (float)Math.Sin(ang) * sp * 0.6f;
                shootT = (float)(3 + Rng.NextDouble() * 5);
            }
            if (shootLife > 0)
            {
                shootLife -= dt;
                shootX += shootVX * dt;
                shootY += shootVY * dt;
            }

            for (int i = 0; i < nebs.Length; i++)
            {
                nebs[i].X += nebs[i].VelocityX * dt;
                nebs[i].Y += nebs[i].VelocityY * dt;
                // Wrapping one radius past each edge lets a nebula's glow leave fully before it
                // reappears opposite.
                if (nebs[i].X < -nebs[i].Radius) nebs[i].X = W + nebs[i].Radius;
                if (nebs[i].X > W + nebs[i].Radius) nebs[i].X = -nebs[i].Radius;
                if (nebs[i].Y < -nebs[i].Radius) nebs[i].Y = H + nebs[i].Radius;
                if (nebs[i].Y > H + nebs[i].Radius) nebs[i].Y = -nebs[i].Radius;
            }
        }

        public override void Draw(Graphics g)
        {
            g.FillRectangle(Brushes.Black, 0, 0, W, H);
            Color top = Color.FromArgb(8, 4, 24), bot = Color.FromArgb(16, 8, 44);
            DrawingHelpers.FillVGradient(g, W, H, top, bot);

            // Nebulae.
            for (int i = 0; i < nebs.Length; i++)
                DrawingHelpers.SoftBlob(g, nebs[i].X, nebs[i].Y, nebs[i].Radius, nebs[i].TintColor, 44);

            // Stars with a tail reaching back toward their farther projection.
            for (int i = 0; i < stars.Length; i++)
            {
                float sx = ProjX(i), sy = ProjY(i);

                // Near stars get bigger and whiter.
                float z = stars[i].Depth * 1.7f; if (z > 1) z = 1;
                // The tail starts where the star projects at 1.7 times its depth, capped at 1. In
                // the example above this gives 400 + 0.2·540/0.85 ≈ 527, a streak of about 89
                // pixels.
                float focal = Math.Min(W, H) * 0.9f;
                float psx = W / 2f + stars[i].X * focal / z;
                float psy = H / 2f + stars[i].Y * focal / z;

                // near runs from 0 at depth 1 to 0.96 at the recycle depth; it whitens the tint by
                // near² and raises alpha from 90 toward 248.
                float near = 1f - stars[i].Depth;
                Color c = DrawingHelpers.Lerp(stars[i].Tint, Color.White, near * near);
                int alpha = (int)(90 + 165 * near);
                using (Pen p = new Pen(DrawingHelpers.WithAlpha(c, alpha), 1 + (int)(near * 2)))
                {
                    g.DrawLine(p, psx, psy, sx, sy);
                }
            }

            // Shooting star.
            if (shootLife > 0)
            {
                // The streak fades over the 0.9-second life; its tail marks where the star was
                // 0.09 seconds earlier.
                float t = Math.Min(1, shootLife / 0.9f);
                float tx = shootX - shootVX * 0.09f, ty = shootY - shootVY * 0.09f;
                using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(150, 180, 255), (int)(70 * t)), 7))
                    g.DrawLine(p, shootX, shootY, tx, ty);
                using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(190, 210, 255), (int)(150 * t)), 3))
                    g.DrawLine(p, shootX, shootY, tx, ty);
                using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.White, (int)(230 * t)), 1.5f))
                    g.DrawLine(p, shootX, shootY, tx, ty);
            }

            DrawingHelpers.Vignette(g, W, H, 100);
        }
    }
}
