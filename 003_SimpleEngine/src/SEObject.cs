/*
 * Holds an object's position, rotation, scale and colour values, and keeps a cached world
 * transform in step with them. Scale and rotation are combined into scaleTimesRotation, and each
 * setter for position, rotation or scale rebuilds transform from that cache plus a translation.
 * Subclasses such as SEInstanceColored override Position, the colour properties and Render to pack
 * the values into instance data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SimpleEngine
{
    public class SEObject : ITranslatable
    {
        protected GraphicsDevice device;
        protected ContentManager content;

        /// <summary>
        /// Writing these public fields directly leaves transform unchanged; only the property
        /// setters rebuild it.
        /// </summary>
        public Vector3 position = new Vector3(0, 0, 0);
        protected Vector3 lastSetPosition = new Vector3(0, 0, 0);
        public Vector3 rotation = new Vector3(0, 0, 0);
        public Vector3 scale = new Vector3(1, 1, 1);
        /// <summary>
        /// This is the cached product of scale and yaw-pitch-roll. Position's setter reuses it, so
        /// a move costs only one translation multiply.
        /// </summary>
        protected Matrix scaleTimesRotation;
        protected Matrix transform;
        protected Vector3 nowhere = new Vector3(10000, 10000, 10000);
        public int color = 0x19999999;
        public int alpha = 0xFF;
        protected int emissive = 0;

        public SEObject()
        {
            device = SECore.Device;

			// Yaw comes from rotation.Y, pitch from rotation.X and roll from rotation.Z. With
			// XNA's row-vector matrices, S*R*T scales first, then rotates, then translates.
			scaleTimesRotation = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
			transform = scaleTimesRotation * Matrix.CreateTranslation(position);
        }

        public GraphicsDevice Device
        {
            get { return device; }
            set { device = value; }
        }

        virtual public Matrix Transform
        {
            get { return transform; }
            // A transform set here is replaced by the next Position, Rotation or Scale assignment.
            set { transform = value; }
        }

        virtual public Vector3 Scale 
        { 
            get { return scale; } 
            set 
            {
                scale = value; 
				scaleTimesRotation = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
				transform = scaleTimesRotation * Matrix.CreateTranslation(position);
            } 
        }

        // Position, Rotation, and Scale being set or changed require a new transform
        virtual public Vector3 Position 
        { 
            get { return position; } 
            set 
            {
                position = value; 
				transform = scaleTimesRotation * Matrix.CreateTranslation(position);
            } 
        }

        virtual public Vector3 Rotation 
        { 
            get { return rotation; } 
            set 
            {
                rotation = value; 
				scaleTimesRotation = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
				transform = scaleTimesRotation * Matrix.CreateTranslation(position);
            }
        }

        virtual public int Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        virtual public int Color
        {
            get { return color; }
            set { color = value; }
        }

        virtual public int Emissive
        {
            get { return emissive; }
            set { emissive = value; }
        }

        virtual public void Render() { }
        virtual public void ReloadResources() { }

        // Render *with* a transform, ignoring all locals
        // Used for setting up the rotation centers
        virtual public void Render(Vector3 pos, Vector3 rot, Vector3 scl, int color) { }

        virtual public void Move(Vector3 delta)
        {
            position += delta;
        }

        virtual public void SetDraw(bool b)
        {
            // Only X is compared with nowhere, so any object whose X is 10000 counts as hidden.
            // For example, at (5,0,2), SetDraw(false) saves (5,0,2) and moves the object to
            // (10000,10000,10000). A second SetDraw(false) keeps the saved value, and
            // SetDraw(true) restores (5,0,2).
            if (b)
            {
                // Redraw at last position on its lastSetPosiiton. 
                if (position.X == nowhere.X)
                {
                    position = lastSetPosition;
                }
            }
            else
            {
                // Hide in its store for later retreival
                if (position.X != nowhere.X)
                {
                    lastSetPosition = position;
                    position = nowhere;
                }
            }
        }
	}
}
