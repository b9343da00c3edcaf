/*
 * Integer (X, Y, Z) board index with componentwise add and subtract. It turns into a Vector3 only
 * by an explicit cast, but into a GDVector3Int implicitly, because both hold the same three ints.
 */
using Microsoft.Xna.Framework;

namespace GameOfDeath {
    /// <summary>
    /// Integer index into the board, used for reaction areas and regions.
    /// </summary>
    public struct GDIndex {
        public int X, Y, Z;

        public GDIndex(int x, int y, int z) {
            X = x; Y = y; Z = z;
        }

        /// <summary>
        /// Sums are unchecked by default, so an overflowing component wraps around instead of
        /// throwing.
        /// </summary>
        public static GDIndex operator +(GDIndex a, GDIndex b) {
            return new GDIndex(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static GDIndex operator -(GDIndex a, GDIndex b) {
            return new GDIndex(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static explicit operator Vector3(GDIndex i) {
            return new Vector3(i.X, i.Y, i.Z);
        }

        public static implicit operator GDVector3Int(GDIndex i) {
            return new GDVector3Int(i.X, i.Y, i.Z);
        }
    }
}
