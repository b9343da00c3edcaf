/*
 * Holds one voxel's color and integer position, and a change that says whether that voxel is
 * drawn.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SimpleEngine;

namespace GameOfDeath{
    public struct GDVoxel {
        public int color;
        public int X, Y, Z;
    }
    public struct GDViewChange {
        public GDVoxel voxel;
        public bool draw;
    }
}
