/*
 * Names the six cube faces, numbered Front 0 through Bottom 5.
 */
namespace GameOfDeath {
    public enum GDFaceIndex {
        Front, Right, Back, Left, Top, Bottom
    }
}
