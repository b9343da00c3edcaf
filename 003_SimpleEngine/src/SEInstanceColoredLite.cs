using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SimpleEngine
{
    /// <summary>
    /// Packs one instance into a single Vector4. X holds the position, Y the RGB color, Z the
    /// emissive or light RGB, and W the top color byte (bits 0 to 7), the average weight (bits 8
    /// to 15) and alpha (bits 16 to 23).
    /// </summary>
    public struct SEInstanceColoredLite
    {
        public Vector4 instanceData;
        public float undoY;
        public float undoZ;
        public float undoW;

        /// <summary>
        /// undoW of -1 marks "no backup taken"; Restore sets it back to -1.
        /// </summary>
        public void Initialize() { undoW = -1.0f; }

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

        public Vector3 Position
        {
            // Each axis is 8 bits packed into X, so coordinates wrap modulo 256. For example,
            // (3,4,5) is stored as 3 + 4*256 + 5*65536 = 328707, which a float holds exactly.
            get { return new Vector3((int)instanceData.X & 0xff, ((int)instanceData.X & 0xff00)>>8, ((int)instanceData.X & 0xff0000)>>16); }
            set { 
                instanceData.X = ((int)value.X & 0xff) + (((int)value.Y & 0xff) << 8) + (((int)value.Z & 0xff) << 16); 
            }
        }

        public int Color
        {
            get { return (int)instanceData.Y | ((int)instanceData.W << 24); }

            set
            {
                // RGB goes to Y and the top byte goes into the low byte of W, leaving W's other
                // bits as they were.
                instanceData.Y = value & 0xffffff;
                instanceData.W = (uint)((int)((uint)(instanceData.W) & (uint)0xffffff00) | (int)((uint)value >> 24));
            }
        }

        public int Alpha
        {
            // Alpha occupies bits 16 to 23 of W.
            get { return ((int)instanceData.W & 0xff0000) >> 16; }
            set
            {
                instanceData.W = (int)instanceData.W & (~0xff0000) | (value << 16);
            }
        }

        public int Emissive
        {
            get { return (int)instanceData.Z; }
            set
            {
                instanceData.Z = value & 0xffffff;
            }
        }

        public Vector3 Scale
        {
            get { return new Vector3(1.0f, 1.0f, 1.0f); }
            set
            {
            }
        }

        public void Render()
        {
        }

        /// <summary>
        /// Saves Y, Z and W only; position in X is not part of the backup.
        /// </summary>
        public void Backup()
        {
            undoY = instanceData.Y;
            undoZ = instanceData.Z;
            undoW = instanceData.W;
        }

        public void Restore()
        {
            instanceData.Y = undoY;
            instanceData.Z = undoZ;
            instanceData.W = undoW;
            undoW = -1.0f;
        }

        /// <summary>
        /// Blends the source RGB into Z with a 16-bit weight newA = A*alpha. Each sum is taken back
        /// to 8 bits from bits 16 to 23. For example, A=255 and alpha=257 give newA 65535, so
        /// source R 200 yields 200*65535 = 0xC7FF37, which becomes R 0xC7 (199).
        /// </summary>
        public unsafe void ApplyLight(SEColorBytes* colorSource, int alpha)
        {
            uint old = (uint)instanceData.Z;
            uint oldR = (old & 0xFF0000) >> 16;
            uint oldG = (old & 0x00FF00) >> 8;
            uint oldB = (old & 0x0000FF);

            uint newA = colorSource->A * (uint)alpha;
            uint newAComp = 0xFFFF - newA;

            uint finalR = ((colorSource->R * newA) + (oldR * newAComp)) & 0xFF0000;
            uint finalG = (((colorSource->G * newA) + (oldG * newAComp)) & 0xFF0000) >> 8;
            uint finalB = (((colorSource->B * newA) + (oldB * newAComp)) & 0xFF0000) >> 16;

            instanceData.Z = (float) (finalR | finalG | finalB);
        }

        public unsafe void ApplyAverage(SEColorBytes* colorSource, int alpha)
        {
            // reverse engineer average by calculating a previous average of averages
            uint oldA = (uint)instanceData.W & 0xFF00;
            uint newA = colorSource->A * (uint)alpha;
            uint finalA = (newA + oldA) >> 8;
            // A zero combined weight clears the weight byte and the color instead of dividing by
            // it.
            if (finalA == 0)
            {
                instanceData.W = (int)instanceData.W & ~(0xFF00);
                instanceData.Y = 0; // Black anyway because no lights
                return;
            }
            if (finalA > 255)
            {
                finalA = 255;
            }

            uint old = (uint)instanceData.Y;
            uint oldR = (old & 0xFF0000) >> 16;
            uint oldG = (old & 0x00FF00) >> 8;
            uint oldB = (old & 0x0000FF);

            // Integer division: each weight is the share of the combined weight, scaled by 256.
            // The channels are then read from bits 8 to 15.
            uint oldWeight = oldA / ((newA + oldA) >> 8);
            uint newWeight = newA / ((newA + oldA) >> 8);

            uint finalR = oldR * oldWeight + colorSource->R * newWeight;
            uint finalG = oldG * oldWeight + colorSource->G * newWeight;
            uint finalB = oldB * oldWeight + colorSource->B * newWeight;
            // Clamps each channel to 16 bits so it cannot carry into the neighbouring channel when
            // packed below.
            if (finalR > 0xFFFF) { finalR = 0xFFFF; }
            if (finalG > 0xFFFF) { finalG = 0xFFFF; }
            if (finalB > 0xFFFF) { finalB = 0xFFFF; }
            instanceData.W = ((uint)(instanceData.W) & 0xFFFF00FF) | (finalA << 8);
            instanceData.Y = (int)(((finalR & 0xFF00) << 8) | (finalG & 0xFF00) | ((finalB & 0xFF00) >> 8));

        }
    }
}
