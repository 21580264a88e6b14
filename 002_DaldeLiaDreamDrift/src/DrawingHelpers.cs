/*
 * Provides small colour and GDI+ fill helpers shared by the scene modules: colour blending, alpha
 * setting, a radial glow, an edge-darkening vignette and a vertical background gradient. The fill
 * helpers create and dispose their brushes and paths within each call.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DaldeLia.DreamDrift
{
    /// <summary>The shared drawing library that makes it all look polished.</summary>
    internal static class DrawingHelpers
    {
        /// <summary>
        /// Blends linearly from a at t = 0 to b at t = 1, with t clamped into that range. The
        /// result is opaque because only R, G and B are passed on, and each channel is truncated
        /// toward zero.
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            if (t < 0f) t = 0f; if (t > 1f) t = 1f;
            return Color.FromArgb((int)(a.R + (b.R - a.R) * t),
                                  (int)(a.G + (b.G - a.G) * t),
                                  (int)(a.B + (b.B - a.B) * t));
        }

        public static Color WithAlpha(Color c, int alpha)
        {
            // Out-of-range alpha is clamped to 0–255 instead of being passed to Color.FromArgb,
            // which rejects such values.
            if (alpha < 0) alpha = 0; if (alpha > 255) alpha = 255;
            return Color.FromArgb(alpha, c.R, c.G, c.B);
        }

        /// <summary>A soft round glow that fades to transparent at the edges.</summary>
        public static void SoftBlob(Graphics g, float cx, float cy, float radius, Color color, int alpha)
        {
            using (GraphicsPath p = new GraphicsPath())
            {
                p.AddEllipse(cx - radius, cy - radius, radius * 2, radius * 2);
                using (PathGradientBrush b = new PathGradientBrush(p))
                {
                    b.CenterColor = WithAlpha(color, alpha);
                    b.SurroundColors = new Color[] { WithAlpha(color, 0) };
                    g.FillEllipse(b, cx - radius, cy - radius, radius * 2, radius * 2);
                }
            }
        }

        /// <summary>Darken the edges of the screen for a cinematic look.</summary>
        public static void Vignette(Graphics g, int w, int h, int strength)
        {
            using (GraphicsPath p = new GraphicsPath())
            {
                // The ellipse is twice the screen size and centred on it, so the centre stays
                // clear and even the corners lie inside it, receiving only part of the strength.
                p.AddEllipse(-w / 2, -h / 2, w * 2, h * 2);
                using (PathGradientBrush b = new PathGradientBrush(p))
                {
                    b.CenterColor = Color.FromArgb(0, 0, 0, 0);
                    b.SurroundColors = new Color[] { Color.FromArgb(strength, 0, 0, 0) };
                    g.FillRectangle(b, 0, 0, w, h);
                }
            }
        }

        /// <summary>Vertical two-colour background gradient.</summary>
        public static void FillVGradient(Graphics g, int w, int h, Color top, Color bottom)
        {
            using (LinearGradientBrush b = new LinearGradientBrush(new Rectangle(0, 0, w, h), top, bottom, LinearGradientMode.Vertical))
            {
                g.FillRectangle(b, 0, 0, w, h);
            }
        }
    }
}
