/*
 * A camera that keeps one projection fixed from construction, while View, Look and Face are worked
 * out from Position and Target on every read. SetTarget and SetFace take effect at once.
 */
using Microsoft.Xna.Framework;

namespace SimpleEngine
{
    /// <summary>
    /// A look-at camera: Position is the eye, Target the point it faces.
    /// </summary>
    public class SECamera : ITranslatable, IFaceable
    {
        public Matrix Projection;

        public SECamera(int width, int height)
        {
            // Aspect is width / height as a float, e.g. 1280 / 720 ≈ 1.78; near plane 1, far
            // 10000.
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)width / height, 1f, 10000f);
        }

        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }

        public Vector3 Face
        {
            get { return Target; }
        }

        public Vector3 Look
        {
            // If Position equals Target, the zero vector is normalized, which gives NaN
            // components.
            get { return Vector3.Normalize(Target - Position); }
        }

        public Matrix View
        {
            get { return Matrix.CreateLookAt(Position, Target, Vector3.Up); }
        }

        public void SetTarget(Vector3 target)
        {
            Target = target;
        }

        public void SetFace(Vector3 face)
        {
            Target = face;
        }
    }
}
