/*
 * Two tweeners drive the default instanced model's lighting. Each Update reads the Vector3 path at
 * the given progress and writes it as the ambient or the white light colour, with the fourth
 * component fixed at 1.
 */
using Microsoft.Xna.Framework;
using SimpleEngine;

namespace GameOfDeath
{
    public class SETweenerAmbientLight : SETweenerVector3
    {
        public SETweenerAmbientLight() : base(null){}    

        public override void Update(float _percentDone)
        {
            // The path's X, Y and Z become the light's first three components; nothing is clamped
            // here.
            Vector3 newPosition = path.Value(_percentDone);
            SECore.DefaultInstancedModel.AmbientLight = new Vector4(newPosition.X, newPosition.Y, newPosition.Z, 1.0f);
        }
    }
    public class SETweenerWhiteLight : SETweenerVector3
    {
        public SETweenerWhiteLight() : base(null){}    

        public override void Update(float _percentDone)
        {
            Vector3 newPosition = path.Value(_percentDone);
            SECore.DefaultInstancedModel.WhiteLight = new Vector4(newPosition.X, newPosition.Y, newPosition.Z, 1.0f);
        }
    }
}
