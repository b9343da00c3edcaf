/*
 * Names the kinds of cell. Every kind except Null has its own single bit, so kinds can be combined
 * and tested with bitwise operators.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace GameOfDeath
{
    public enum CellTypes
    {
        Null = 0x0,
        Tumor = 0x1,
        Acid = 0x2,
        DaisyCutter = 0x4,
        Seed = 0x8,
        Membrane = 0x10,
        JumpingCancer = 0x20,
        TCell = 0x40,
        Buckyfiber = 0x80,
        Fade = 0x100,
        Corrosion = 0x200,
        Circuit = 0x400,
        Inert = 0x800
    }    
}
