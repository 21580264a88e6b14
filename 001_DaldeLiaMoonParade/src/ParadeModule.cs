using System;
using System.Drawing;

namespace DaldeLia.MoonParade {
    // One dream scene in the Moon Parade playlist.
    // Init() once, then Update() + Draw() every frame with a dt in seconds.
    internal abstract class ParadeModule {
        /// <summary>
        /// Set by Init; Update and Draw read these, so Init must run first.
        /// </summary>
        protected int W, H;
        protected Random Rng;

        public abstract string Name { get; }

        /// <summary>
        /// Subclasses that override Init must call this first, because their own setup reads W, H
        /// and Rng.
        /// </summary>
        public virtual void Init(int w, int h, Random rng) { W = w; H = h; Rng = rng; }

        /// <summary>
        /// dt is the frame step in seconds; every motion is scaled by it, so speeds are in pixels
        /// per second.
        /// </summary>
        public abstract void Update(float dt, float time);

        public abstract void Draw(Graphics g);
    }
}
