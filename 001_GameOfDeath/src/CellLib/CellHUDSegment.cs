/*
 * Declares the HUD segment effect kinds and a mutable per-segment state struct holding timing,
 * alpha, colour fade and motion values. Copying the struct copies only the Rect array reference,
 * so the copies share one rectangle.
 */
using Microsoft.Xna.Framework;

namespace CellLib
{
    public enum CellHUDEffectState
    {
        Burst = 0,
        Implode = 1,
        ImplodeBurst = 2,
        Shed = 3,
        None = 4
    }

    public struct CellHUDSegmentState
    {
        public bool Drawing;
        public long TimeToDie;
        public float[] Rect;
        public float Alpha;
        public float AlphaFadeSpeed;
        public Color Color;
        public Color ColorStart;
        public Color ColorTarget;
        public float ColorCurrentPercent;
        public float ColorFadeSpeed;
        public Vector2 Velocity;
        public Vector2 ScaleSpeed;
        public float Drag;
    }
}
