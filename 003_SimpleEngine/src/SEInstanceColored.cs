using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SimpleEngine
{
    /// <summary>
    /// Draws by passing two Vector4s to a shared instance queue instead of issuing its own draw.
    /// Setters keep those vectors in step with the fields.
    /// </summary>
    public class SEInstanceColored : SEObject
    {
        public SEInstancedModel model;
        public Vector4 instanceData;
        public Vector4 instanceData2;

        // Render uses two vertex streams with
        // instance data:
        //      0.x, 0.y, 0.x, scale
        //      1.# 1.# red,   green, blue,  aValue
        //      2.# 2.# x,     y,     z,     0
        //      3.# 3.# x,     y,     z,     unused
        // where scale 0 means don't draw at all.
        // 1. 'Source' color shines at 100% aValue. When aValue=1, the
        // enspot reaches full intensity with no ambient.
        // 2. 'Ambient' color shines at whatever aValue/255 is and is the
        // 'lower limit of brightness' of the object:
        // I. transparency: 255 means that the enspot plays a second role:
        // at the same time it is emitting light, it is also reflecting
        // a little bit of light, thereby it takes on color roles
        // recessively as aValue recedes.
        // 3. emissive, since the aValue represents the amount of a color
        // that is going to shine over its area, it can be added to the 
        // color emitted by each enspot.
        // II. lighting: transparent emit starts to cover over ambient,
        // and emissive goes to zero. At transparency 0, ambient drops
        // by aValue and source shows across all fragments.
        // 5. Projection could be limited to 0, 1 and -1 just as much for
        // ambient as for source and emit
        // The intention here is that an instance isn't just a cube
        // or, for that matter, just a cube with lighting.
        //

        override public Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                instanceData.X = position.X;
                instanceData.Y = position.Y;
                instanceData.Z = position.Z;
                transform = scaleTimesRotation * Matrix.CreateTranslation(position);
            }
        }

        override public int Color
        {
            get { return color; }
            set
            {
                color = value;
                // Low 24 bits of color go to instanceData.W and the top byte is scaled by alpha
                // into instanceData2.W. For the default 0x19999999, W gets 0x999999; with alpha
                // 128 the top byte 0x19 becomes 25*128/255, about 12.5.
                instanceData.W = color & 0xFFFFFF;
                if (alpha < 255)
                {
                    instanceData2.W = ((color >> 24) & 0xFF) * alpha / 255.0f; ;
                }
                else
                {
                    instanceData2.W = (color >> 24) & 0xFF;
                }
            }
        }

        override public int Alpha
        {
            get { return alpha; }
            set
            {
                alpha = value;
                // Uses the current color field, so setting Color before Alpha still updates the
                // value when Alpha is set.
                instanceData2.W = ((color >> 24) & 0xFF) * alpha / 255.0f;
            }
        }

        override public int Emissive
        {
            get { return emissive; }
            set
            {
                emissive = value;
                // Low 24 bits go to X and the top byte goes to Y.
                instanceData2.X = emissive & 0xFFFFFF;
                instanceData2.Y = (emissive >> 24) & 0xFF;
            }
        }

        public SEInstanceColored()
        {
            model = SECore.DefaultInstancedModel;
            // The delegate is copied at construction, so a later change to
            // SECore.queueInstanceDelegate does not affect existing instances.
            queueInstanceDelegate = SECore.queueInstanceDelegate;

            // Recover old color, only on creation.
            instanceData.X = position.X;
            instanceData.Y = position.Y;
            instanceData.Z = position.Z;
            instanceData.W = color & 0xFFFFFF;
        }
        public SEInstancedModel Model
        {
            get { return model; }
            set { model = value; }
        }

        public QueueInstanceDelegate queueInstanceDelegate;
        override public void Render()
        {
            queueInstanceDelegate(instanceData, instanceData2);
        }
    }
}
