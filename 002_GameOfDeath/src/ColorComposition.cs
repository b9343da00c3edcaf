/*
 * Defines how a source and target color may be combined, the argument block for one such
 * combination, and a delegate that computes the resulting color from a pointer to it.
 */
using Microsoft.Xna.Framework;

namespace GameOfDeath{
    public enum GDRenderOperation : int {
        Copy = 0,
        Add = 1,
        Subtract = 2,
        Average = 3,
        AverageNotNull = 4,
        Light = 5,
        /// <summary>
        /// And and Or take the implicit values 6 and 7, continuing from Light.
        /// </summary>
        And,
        Or

    };

    public unsafe delegate int CompositeColorDelegate(GDCompositionArgs* args);

    public struct GDCompositionArgs {
        public int factor;
        public int colorSource;
        public int colorTarget;
        public GDVector3Int coords;
        public GDRenderOperation op;
    }

}
