/*
 * Names five display states with consecutive values from zero to four, not bit flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace GameOfDeath
{
    public enum HUDState
    {
        Normal = 0,
        Losing = 1,
        Winning = 2,
        Won = 3,
        Lost = 4
    }
}
