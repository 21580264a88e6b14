using System;
using System.Drawing;

namespace DaldeLia.DreamDrift
{
    /// <summary>
    /// One screensaver scene. The module builds a picture each frame and draws it.
    /// </summary>
    internal abstract class DriftModule
    {
        /// <summary>
        /// Screen size in pixels and the shared random source; set by Init before Update or Draw is
        /// ever called.
        /// </summary>
        protected int W, H;
        protected Random Rng;

        /// <summary>Name of the scene.</summary>
        public abstract string Name { get; }

        /// <summary>Sets up the scene for the given size.</summary>
        public virtual void Init(int w, int h, Random rng)
        {
            // Subclasses call this first, since their own setup reads W, H and Rng.
            W = w; H = h; Rng = rng;
        }

        /// <param name="dt">Seconds since the last frame.</param>
        /// <param name="time">Total seconds running.</param>
        public abstract void Update(float dt, float time);

        /// <summary>Paint the frame.</summary>
        public abstract void Draw(Graphics g);
    }
}
