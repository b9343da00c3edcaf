using Microsoft.Xna.Framework;
using SimpleEngine;

namespace GameOfDeath {
    public delegate void GDDelegateCoordinate(GDVector3Int pos);
    public delegate void GDDelegateCell(GDCell cell);


    /// <summary>
    /// The rLongFunction and rShortFunction fields sit beside the fixed radii rLong and rShort.
    /// </summary>
    public struct GDShapeEllipsisArgs {
        public GDDelegateCell function;
        public int thickness;
        public GDVector3Int center;
        public Vector3 orientation;
        public float longAxisOffset;
        public int rLong;
        public int rShort;
        public SEFunctionFloat rLongFunction;
        public SEFunctionFloat rShortFunction;
    }
    /*
     * Ellipses are represented using two radii, the short and long radius.
     * Using this we can create an ellipses that 'flips' between two ellipses in 3D space
     * also supports attenuation per iteration
     */
    public struct GDShapeFlipperArgs {
        /// <summary>
        /// The flipper starts from this ellipse and travels distance steps along the offset.
        /// </summary>
        public GDShapeEllipsisArgs startEllipsis;
        public int distance;
        /// <summary>
        /// Nullable, so a missing offset can be told apart from a zero vector.
        /// </summary>
        public Vector3? offsetVector;
        public SEFunctionFloat functionOffsetAttenuation;
        public SEFunctionFloat functionAttenuationLong;
        public SEFunctionFloat functionAttenuationShort;
        public SEFunctionFloat functionAxisOffset;

        /// <summary>
        /// fillFunction is run for interior cells when fill is set.
        /// </summary>
        public bool fill;
        public GDDelegateCell fillFunction;
    }
    public struct GDShapeJointArgs {
        public int blendDistance;
        public GDShapeFlipperArgs newFlipper;
        /// <summary>
        /// Joints nest recursively, so each joint can carry its own child joints.
        /// </summary>
        public GDShapeJointArgs[] joints;


    }
}
