using Microsoft.Xna.Framework;

namespace GameOfDeath {
    /// <summary>
    /// Integer board position or direction. A struct with int fields only, so it can sit in
    /// structs that are used through pointers (GDCompositionArgs).
    /// </summary>
    public struct GDVector3Int {
        public int X, Y, Z;

        public GDVector3Int(int x, int y, int z) {
            X = x; Y = y; Z = z;
        }

        /// <summary>
        /// The float constructors truncate each component toward zero, as an (int) cast does.
        /// </summary>
        public GDVector3Int(Vector3 v) {
            X = (int)v.X; Y = (int)v.Y; Z = (int)v.Z;
        }

        public GDVector3Int(float x, float y, float z) {
            X = (int)x; Y = (int)y; Z = (int)z;
        }

        public GDVector3Int(GDVector3Int v) {
            X = v.X; Y = v.Y; Z = v.Z;
        }

        /// <summary>
        /// 0, 1, 2 = X, Y, Z.
        /// </summary>
        public int this[int i] {
            get { return i == 0 ? X : (i == 1 ? Y : Z); }
            set { if (i == 0) { X = value; } else if (i == 1) { Y = value; } else { Z = value; } }
        }

        /// <summary>
        /// Clamps in place to min..max, both inclusive.
        /// </summary>
        public void Clip(GDVector3Int min, GDVector3Int max) {
            X = X < min.X ? min.X : (X > max.X ? max.X : X);
            Y = Y < min.Y ? min.Y : (Y > max.Y ? max.Y : Y);
            Z = Z < min.Z ? min.Z : (Z > max.Z ? max.Z : Z);
        }

        public GDVector3Int Cross(GDVector3Int v) {
            return new GDVector3Int(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        public static GDVector3Int operator +(GDVector3Int a, GDVector3Int b) {
            return new GDVector3Int(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static GDVector3Int operator -(GDVector3Int a, GDVector3Int b) {
            return new GDVector3Int(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Each component is divided and truncated toward zero, e.g. (start + end) / 2 is the middle cell.
        /// </summary>
        public static GDVector3Int operator /(GDVector3Int a, float d) {
            return new GDVector3Int(a.X / d, a.Y / d, a.Z / d);
        }

        public static bool operator ==(GDVector3Int a, GDVector3Int b) {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(GDVector3Int a, GDVector3Int b) {
            return !(a == b);
        }

        public override bool Equals(object obj) {
            return obj is GDVector3Int && this == (GDVector3Int)obj;
        }

        public override int GetHashCode() {
            return (X * 73856093) ^ (Y * 19349663) ^ (Z * 83492791);
        }

        public static implicit operator Vector3(GDVector3Int v) {
            return new Vector3(v.X, v.Y, v.Z);
        }
    }
}
