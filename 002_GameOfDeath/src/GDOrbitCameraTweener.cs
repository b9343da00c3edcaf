/*
 * Bundles a position tweener, a face tweener and two circular path functions.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;

namespace GameOfDeath {
    /// <summary>
    /// Same member order as GDFaceIndex, so the two enums match by integer value.
    /// </summary>
    public enum GDCameraSide { Front, Right, Back, Left, Top, Bottom };

    public struct GDOrbitCameraTweener {
        public SETweenerPosition cameraOrbitTweener;
        public SETweenerFace cameraFaceTweener;

        public SEFunctionCircleVector3 circlePath, circlePathForFace;
    }
}
