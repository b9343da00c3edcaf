/*
 * Names three weapon choices, numbered consecutively from zero rather than as bit flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace GameOfDeath
{
    public enum CellWeapons
    {
        Bullets = 0,
        Daisy = 1,
        Cutter = 2
    }
}
