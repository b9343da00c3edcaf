/*
 * Defines game state flags and a timing record.
 */
using Microsoft.Xna.Framework;

namespace GameOfDeath {
    public enum GameState {
        /// <summary>
        /// Playing 1, UI 2 and the shifted values use separate bits, so states can be combined;
        /// Inactive 0 sets none.
        /// </summary>
        Inactive = 0, Playing = 1, UI = 2, Morphing = (1 << 2), Paused = (1 << 3), Title = (1 << 4),
        Help = (1 << 5), Cutscene = (1 << 6), GameWon = (1 << 7), GameOver = (1 << 8)
    }

    public struct PerformanceRecord {
        public int timeElapsed;
        public long timeStamp;
    }
}
