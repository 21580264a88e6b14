/*
 * Animates an aquarium scene. Init fills fixed-size arrays of fish, bubbles, seaweed, light-ray
 * phases and jellyfish from the shared random source. Update moves them by dt seconds and wraps or
 * respawns whatever leaves the screen, and Draw paints them back to front over a water gradient,
 * ending with a vignette. Init must run before Update or Draw because every array is created
 * there, and ResetBubble reads W, H and Rng set by the base Init. The elements are structs held in
 * arrays, so each one is changed in place through its index. Update also saves the running time,
 * which Draw uses to animate the floor ripples.
 */
using System;
using System.Drawing;

namespace DaldeLia.DreamDrift
{
    /// <summary>
    /// A calming aquarium - colourful fish that swim with a wiggle and turn now and
    /// then, air bubbles rising and wobbling, swaying seaweed rooted at the bottom,
    /// soft drifting jellyfish, and shafts of light filtering down from the surface.
    /// </summary>
    internal class BubbleTankModule : DriftModule
    {
        /// <summary>
        /// Per-fish state. dir is +1 or -1 and multiplies both the horizontal motion and the
        /// mirrored parts of the drawing, size scales every drawn dimension, wiggle is a sine phase
        /// for the tail sway, and turnT counts down the seconds to the next chance of turning.
        /// </summary>
        struct Fish
        {
            public float x, y, speed, size; public int dir;
            public Color body, fin;
            public float wiggle, wiggleSpeed;
            public float turnT;
        }
        struct Bubble { public float x, y, radius, speed, wobble; }
        struct Weed { public float x, height, phase; public float segs; }
        struct Jelly { public float x, y, size, speed, phase; }

        /// <summary>
        /// Indexed by fish number modulo the array length, so with seven fish and seven colours
        /// each fish gets a different body colour.
        /// </summary>
        static readonly Color[] FishBodies = {
            Color.FromArgb(255, 150, 90),  Color.FromArgb(120, 200, 255),
            Color.FromArgb(255, 220, 120), Color.FromArgb(190, 140, 255),
            Color.FromArgb(140, 255, 170), Color.FromArgb(255, 140, 170),
            Color.FromArgb(120, 230, 220)
        };

        Fish[] fish;
        Bubble[] bubbles;
        Weed[] weeds;
        float[] rayPhase;
        Jelly[] jellies;
        float tNow;

        public override string Name { get { return "Bubble Tank"; } }

        public override void Init(int w, int h, Random rng)
        {
            base.Init(w, h, rng);
            fish = new Fish[7];
            for (int i = 0; i < fish.Length; i++)
            {
                fish[i].x = (float)(rng.NextDouble() * w);
                // Starts between 15% and 75% of the height, which on a 600-pixel screen is 90 to
                // 450.
                fish[i].y = (float)(h * 0.15 + rng.NextDouble() * h * 0.6);
                fish[i].dir = rng.NextDouble() < 0.5 ? 1 : -1;
                fish[i].speed = 30f + (float)(rng.NextDouble() * 55);
                fish[i].size = 0.7f + (float)(rng.NextDouble() * 0.9);
                Color b = FishBodies[i % FishBodies.Length];
                fish[i].body = b;
                // The fin colour is the body colour moved 35% toward white, so (255,150,90)
                // becomes (255,186,147).
                fish[i].fin = DrawingHelpers.Lerp(b, Color.White, 0.35f);
                fish[i].wiggle = (float)(rng.NextDouble() * 6.28);
                fish[i].wiggleSpeed = 5f + (float)(rng.NextDouble() * 4);
                fish[i].turnT = 4f + (float)(rng.NextDouble() * 10);
            }

            bubbles = new Bubble[26];
            // Passing true scatters the first bubbles over the whole height, so the tank starts
            // full instead of waiting for bubbles to rise from the bottom.
            for (int i = 0; i < bubbles.Length; i++) ResetBubble(i, true);

            weeds = new Weed[6];
            for (int i = 0; i < weeds.Length; i++)
            {
                // Spaces the six stalks evenly from 6% to 94% of the width in steps of 17.6%, then
                // jitters each by up to 15 pixels either way; on an 800-pixel screen the first
                // sits near 48 and the last near 752.
                weeds[i].x = w * (0.06f + (0.88f * i) / (weeds.Length - 1)) + (float)((rng.NextDouble() - 0.5) * 30);
                weeds[i].height = (float)(h * (0.18 + rng.NextDouble() * 0.22));
                weeds[i].phase = (float)(rng.NextDouble() * 6.28);
                // Kept as a float so that s / segs in Draw divides as floats; 7 segments give 8
                // curve points.
                weeds[i].segs = 7;
            }

            rayPhase = new float[4];
            for (int i = 0; i < rayPhase.Length; i++) rayPhase[i] = (float)(rng.NextDouble() * 6.28);

            jellies = new Jelly[3];
            for (int i = 0; i < jellies.Length; i++)
            {
                jellies[i].x = (float)(rng.NextDouble() * w);
                jellies[i].y = (float)(rng.NextDouble() * h);
                jellies[i].size = 0.7f + (float)(rng.NextDouble() * 0.8);
                jellies[i].speed = 10f + (float)(rng.NextDouble() * 16);
                jellies[i].phase = (float)(rng.NextDouble() * 6.28);
            }

            tNow = 0;
        }

        /// <summary>
        /// Places bubble i at a random x. With anywhere it picks any height; otherwise it starts 10
        /// pixels below the bottom edge so it rises into view. Radius is 2 to 9 pixels and rising
        /// speed 25 to 80 pixels per second.
        /// </summary>
        void ResetBubble(int i, bool anywhere)
        {
            bubbles[i].x = (float)(Rng.NextDouble() * W);
            bubbles[i].y = anywhere ? (float)(Rng.NextDouble() * H) : H + 10;
            bubbles[i].radius = 2f + (float)(Rng.NextDouble() * 7);
            bubbles[i].speed = 25f + (float)(Rng.NextDouble() * 55);
            bubbles[i].wobble = (float)(Rng.NextDouble() * 6.28);
        }

        public override void Update(float dt, float time)
        {
            tNow = time;

            for (int i = 0; i < fish.Length; i++)
            {
                fish[i].x += fish[i].dir * fish[i].speed * dt;
                fish[i].wiggle += fish[i].wiggleSpeed * dt;
                fish[i].turnT -= dt;
                // When the countdown runs out, a new 4 to 14 second interval is drawn, the fish
                // reverses with a 60% chance, and its height shifts by up to 30 pixels either way
                // before being clamped to 12%–78% of the screen height.
                if (fish[i].turnT <= 0)
                {
                    fish[i].turnT = 4f + (float)(Rng.NextDouble() * 10);
                    if (Rng.NextDouble() < 0.6) fish[i].dir *= -1;        // sometimes turns around
                    fish[i].y += (float)((Rng.NextDouble() - 0.5) * 60);  // drifts up or down
                    if (fish[i].y < H * 0.12f) fish[i].y = H * 0.12f;
                    if (fish[i].y > H * 0.78f) fish[i].y = H * 0.78f;
                }
                // The wrap margin scales with size. The drawn fish reaches 30·size behind its
                // centre, so at size 1 it wraps from W+60 to -60 only once it is fully off-screen,
                // and it re-enters from the far side still hidden.
                float pad = 60 * fish[i].size;
                if (fish[i].x > W + pad) fish[i].x = -pad;
                if (fish[i].x < -pad) fish[i].x = W + pad;
            }

            for (int i = 0; i < bubbles.Length; i++)
            {
                bubbles[i].y -= bubbles[i].speed * dt;
                bubbles[i].wobble += dt * 3;
                // Sideways drift is a sine velocity of at most 12 pixels per second, so bubbles
                // weave without straying far from their column.
                bubbles[i].x += (float)(Math.Sin(bubbles[i].wobble) * 12) * dt;
                // -12 lies beyond the largest radius of 9, so a bubble is out of view before it is
                // respawned below the bottom.
                if (bubbles[i].y < -12) ResetBubble(i, false);
            }

            for (int i = 0; i < jellies.Length; i++)
            {
                jellies[i].y -= jellies[i].speed * dt;
                jellies[i].phase += dt * 2.1f;
                // The sway uses 0.7 of the phase, so the drift runs slower than the dome pulse
                // that Draw derives from the same phase at three times its rate.
                jellies[i].x += (float)(Math.Sin(jellies[i].phase * 0.7) * 14) * dt;
                // A jelly wraps only after its tendrils have left the top, then comes back below
                // the bottom at a new x.
                if (jellies[i].y < -70 * jellies[i].size) { jellies[i].y = H + 60; jellies[i].x = (float)(Rng.NextDouble() * W); }
            }

            // Seaweed only advances its phase here; Draw turns that phase into the bend of each
            // stalk.
            for (int i = 0; i < weeds.Length; i++) weeds[i].phase += dt * 1.3f;
        }

        /// <summary>
        /// Draws one fish centred at (x, y), with every dimension multiplied by size. d = ±1
        /// mirrors the tail and the eye along x, so the tail trails behind and the eye sits at the
        /// front in the swimming direction. wig shifts the tail tips up and down by up to 4·size
        /// pixels. Fish is a struct, so f is a copy and nothing is written back.
        /// </summary>
        void DrawFish(Graphics g, Fish f)
        {
            float s = f.size;
            // Wiggle = lateral sway of the fish body/fins over time.
            float wig = (float)Math.Sin(f.wiggle) * 4 * s;

            int d = f.dir; // facing direction
            float cx = f.x, cy = f.y;

            using (SolidBrush body = new SolidBrush(f.body))
            using (SolidBrush fin = new SolidBrush(f.fin))
            {
                // Tail fin, behind.
                PointF[] tail = {
                    new PointF(cx - d * 16 * s, cy + wig * 0.4f),
                    new PointF(cx - d * 30 * s, cy - 10 * s + wig),
                    new PointF(cx - d * 30 * s, cy + 10 * s + wig)
                };
                // Drawn first so the body ellipse, which starts 18·size left of centre, covers the
                // tail's base at 16·size.
                g.FillPolygon(fin, tail);

                // Body - a flattened oval.
                g.FillEllipse(body, cx - 18 * s, cy - 10 * s, 36 * s, 20 * s);

                // Top fin.
                PointF[] topFin = {
                    new PointF(cx - 4 * s, cy - 9 * s),
                    new PointF(cx + 6 * s, cy - 18 * s),
                    new PointF(cx + 12 * s, cy - 8 * s)
                };
                g.FillPolygon(fin, topFin);

                // Two scale stripes hinted with a light translucent pen.
                using (Pen stripe = new Pen(DrawingHelpers.WithAlpha(Color.White, 90), 2 * s))
                {
                    g.DrawLine(stripe, cx - 4 * s, cy - 8 * s, cx - 4 * s, cy + 8 * s);
                    g.DrawLine(stripe, cx + 4 * s, cy - 8 * s, cx + 4 * s, cy + 8 * s);
                }

                // Eye - placed at the nose end.
                float ex = cx + d * 10 * s, ey = cy - 3 * s;
                g.FillEllipse(Brushes.White, ex - 3 * s, ey - 3 * s, 6 * s, 6 * s);
                // The pupil is shifted 1.2·size toward the facing side, so the fish looks the way
                // it swims.
                g.FillEllipse(Brushes.Black, ex - 1.2f * s + d * 1.2f * s, ey - 1.5f * s, 3 * s, 3 * s);
            }
        }

        /// <summary>
        /// Paint order sets the layering: water, rays, sand, seaweed, fish, bubbles, jellyfish,
        /// ripples, then the vignette over everything.
        /// </summary>
        public override void Draw(Graphics g)
        {
            // Water - teal top deepening to navy.
            DrawingHelpers.FillVGradient(g, W, H, Color.FromArgb(4, 40, 80), Color.FromArgb(2, 12, 34));

            // Sunlight shafts filtering down from the surface.
            for (int i = 0; i < rayPhase.Length; i++)
            {
                float sway = (float)Math.Sin(rayPhase[i]) * 30;
                // The four shafts start at 12%, 37%, 62% and 87% of the width and sway up to 30
                // pixels. Each quad is 70 pixels wide at the top and 110 at the bottom, leaning
                // right.
                float x = W * (0.12f + 0.25f * i) + sway;
                PointF[] ray = {
                    new PointF(x, -10), new PointF(x + 70, -10),
                    new PointF(x + 170, H), new PointF(x + 60, H)
                };
                // Alpha 14 keeps each shaft faint, and where shafts overlap they add up to
                // brighter bands.
                using (SolidBrush b = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(140, 200, 255), 14)))
                    g.FillPolygon(b, ray);
                // Advanced here by a fixed 0.004 per Draw call rather than in Update with dt, so
                // the sway rate follows how often the scene is painted.
                rayPhase[i] += 0.004f;
            }

            // Sandy floor.
            using (SolidBrush sand = new SolidBrush(Color.FromArgb(52, 48, 40)))
                g.FillRectangle(sand, 0, H - (int)(H * 0.1f), W, (int)(H * 0.1f) + 1);
            // The sand fills the bottom 10% of the height, with one extra pixel to cover rounding;
            // this 3-pixel lighter strip along its top edge marks the floor line.
            using (SolidBrush sand2 = new SolidBrush(Color.FromArgb(74, 68, 54)))
                g.FillRectangle(sand2, 0, H - (int)(H * 0.1f), W, 3);

            // Seaweed - segments wobbling from the bottom.
            for (int i = 0; i < weeds.Length; i++)
            {
                Weed w = weeds[i];
                // Stalks root at the top of the sand band, H minus 10%.
                float baseY = H - H * 0.1f;
                PointF[] pts = new PointF[(int)w.segs + 1];
                for (int s = 0; s <= w.segs; s++)
                {
                    float t = s / w.segs;
                    // The bend grows with t, so the root at t = 0 stays put and the tip sways up
                    // to 16 pixels. The t·2.4 term delays the phase up the stalk, so the sway
                    // travels like a wave.
                    float bend = (float)Math.Sin(w.phase + t * 2.4) * 16 * t;
                    pts[s] = new PointF(w.x + bend, baseY - w.height * t);
                }
                // The same points are stroked twice, first with a wide dark pen and then with a
                // narrow light one on top, giving an outlined stalk.
                using (Pen p = new Pen(Color.FromArgb(40, 140, 90), 7))
                    g.DrawCurve(p, pts);
                using (Pen p = new Pen(Color.FromArgb(70, 190, 120), 3))
                    g.DrawCurve(p, pts);
            }

            // Fish.
            for (int i = 0; i < fish.Length; i++) DrawFish(g, fish[i]);

            // Air bubbles - light rings with a tiny shine.
            for (int i = 0; i < bubbles.Length; i++)
            {
                Bubble b = bubbles[i];
                using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(180, 220, 255), 110), 1.5f))
                    g.DrawEllipse(p, b.x - b.radius, b.y - b.radius, b.radius * 2, b.radius * 2);
                g.FillEllipse(Brushes.White, b.x - b.radius * 0.35f, b.y - b.radius * 0.4f, b.radius * 0.35f, b.radius * 0.35f);
            }

            // Jellyfish - a pulsing dome with trailing tendrils.
            for (int j = 0; j < jellies.Length; j++)
            {
                Jelly k = jellies[j];
                // Pulse swings between 0.87 and 1.13 at three times the phase rate, so the dome
                // breathes; at size 1 its half-width w ranges from about 22.6 to 29.4 pixels.
                float pulse = 1 + 0.13f * (float)Math.Sin(k.phase * 3);
                float w = 26 * k.size * pulse;
                using (SolidBrush dome = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(255, 170, 220), 66)))
                    g.FillEllipse(dome, k.x - w, k.y - w * 0.8f, w * 2, w * 1.2f);
                using (SolidBrush dome2 = new SolidBrush(DrawingHelpers.WithAlpha(Color.FromArgb(255, 215, 245), 46)))
                    g.FillEllipse(dome2, k.x - w * 0.55f, k.y - w * 0.5f, w * 1.1f, w * 0.7f);
                using (Pen tendril = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(255, 180, 225), 85), 2f))
                {
                    for (int t = 0; t < 5; t++)
                    {
                        // Five tendrils spaced 0.35·w apart, spanning from 0.7·w left of centre to
                        // 0.7·w right.
                        float startX = k.x - w * 0.7f + t * (w * 0.35f);
                        PointF[] pts = new PointF[6];
                        for (int s = 0; s < 6; s++)
                        {
                            float seg = s / 5f;
                            // The sideways sine offset is scaled by seg, so each tendril's root
                            // stays fixed under the dome and only its lower part waves, by up to 9
                            // pixels; each tendril hangs 48·size pixels.
                            pts[s] = new PointF(startX + (float)Math.Sin(k.phase * 2 + t * 1.7 + seg * 3) * 9 * seg,
                                                k.y + w * 0.4f + seg * 48 * k.size);
                        }
                        g.DrawCurve(tendril, pts);
                    }
                }
            }

            // Light ripples over the floor.
            float surfaceY = H - H * 0.1f;
            using (Pen p = new Pen(DrawingHelpers.WithAlpha(Color.FromArgb(150, 220, 255), 36), 2f))
            {
                for (int k = 0; k < 3; k++)
                {
                    PointF[] pts = new PointF[40];
                    for (int i = 0; i < 40; i++)
                    {
                        // 40 points are spread evenly across the width, with i / 39 reaching 1 at
                        // the last point. Each of the three ripple lines sits 9 pixels lower than
                        // the one before, starting 10 below the floor line, and waves ±6 pixels
                        // with tNow so it moves over time.
                        float x = (i / 39f) * W;
                        pts[i] = new PointF(x, surfaceY + 10 + k * 9 +
                            (float)Math.Sin(x * 0.025 + tNow * 1.6 + k * 2.1) * 6);
                    }
                    g.DrawCurve(p, pts);
                }
            }

            // Drawn last so the darkened edges cover every other layer.
            DrawingHelpers.Vignette(g, W, H, 90);
        }
    }
}
