using System.Drawing;
using System.Drawing.Drawing2D;

namespace DaldeLia.MoonParade {
    // Small static helpers shared by every scene module.  We draw with plain
    // GDI+ primitives + a few cheap gradients so the screensaver stays light.
    internal static class Fx {
        // Linear colour interpolation between two colours.
        public static Color Lerp(Color a, Color b, float t) {
            // t is clamped to 0..1 so the channel maths never leaves 0..255; the result is always
            // opaque, since the alpha of a and b is dropped.
            if (t < 0f) t = 0f; if (t > 1f) t = 1f;
            return Color.FromArgb(
                (int)(a.R + (b.R - a.R) * t),
                (int)(a.G + (b.G - a.G) * t),
                (int)(a.B + (b.B - a.B) * t));
        }

        public static Color WithAlpha(Color c, int alpha) {
            // Out-of-range alpha is clamped rather than left to make Color.FromArgb throw, so
            // callers can pass sums such as alpha - 30 freely.
            if (alpha < 0) alpha = 0; if (alpha > 255) alpha = 255;
            return Color.FromArgb(alpha, c.R, c.G, c.B);
        }

        // One soft radial blob centred at (cx,cy).
        public static void SoftBlob(Graphics g, float cx, float cy, float radius, Color color, int alpha) {
            using (GraphicsPath gp = new GraphicsPath()) {
                gp.AddEllipse(cx - radius, cy - radius, radius * 2f, radius * 2f);
                using (PathGradientBrush pg = new PathGradientBrush(gp)) {
                    pg.CenterColor = WithAlpha(color, alpha);
                    // A single surround colour with zero alpha fades the blob to fully transparent
                    // at its rim.
                    pg.SurroundColors = new Color[] { WithAlpha(color, 0) };
                    g.FillEllipse(pg, cx - radius, cy - radius, radius * 2f, radius * 2f);
                }
            }
        }

        // A faint radial vignette over the whole canvas.
        public static void Vignette(Graphics g, int w, int h, int strength) {
            using (GraphicsPath gp = new GraphicsPath()) {
                // The ellipse is twice the canvas size and centred on it, so the whole rectangle
                // lies inside the gradient and the corners reach only part of the full strength.
                gp.AddEllipse(-w / 2, -h / 2, w * 2, h * 2);
                using (PathGradientBrush pg = new PathGradientBrush(gp)) {
                    pg.CenterColor = Color.FromArgb(0, 0, 0, 0);
                    // strength is passed straight to Color.FromArgb, so it must already be 0..255.
                    pg.SurroundColors = new Color[] { Color.FromArgb(strength, 0, 0, 0) };
                    g.FillRectangle(pg, 0, 0, w, h);
                }
            }
        }

        // Full-canvas two-colour vertical gradient.
        public static void FillVGradient(Graphics g, int w, int h, Color top, Color bottom) {
            using (LinearGradientBrush b = new LinearGradientBrush(
                new Rectangle(0, 0, w, h), top, bottom, LinearGradientMode.Vertical)) {
                g.FillRectangle(b, 0, 0, w, h);
            }
        }

        // A simple twinkling star (cheap: a small cross).
        public static void Star(Graphics g, float x, float y, float s, int tw) {
            // tw is an offset around 140; the alpha is held to 60..255, so a star never vanishes
            // completely.
            int a = 140 + tw; if (a > 255) a = 255; if (a < 60) a = 60;
            using (SolidBrush b = new SolidBrush(Color.FromArgb(a, 235, 240, 255))) {
                g.FillRectangle(b, x - s / 2f, y - 1, s, 2);
                g.FillRectangle(b, x - 1, y - s / 2f, 2, s);
            }
        }
    }
}
