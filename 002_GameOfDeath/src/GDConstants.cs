namespace GameOfDeath
{
    public class GDConstants
    {
        /// <summary>
        /// Upper bound on the number of scripts.
        /// </summary>
        public const int MAX_SCRIPTS = 50;

        /// <summary>
        /// Frames a cancer bud counts down before it jumps, as JumpingCancer's own buds start.
        /// </summary>
        public const int CANCERBUDJUMPFRAMES = 300;

        /// <summary>
        /// Rule result that takes a cell off the autonomous list: its rule is not run on it again.
        /// </summary>
        public const int NULLRULE = -1;
    }
}
