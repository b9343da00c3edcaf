namespace GameOfDeath
{
    public class GDConstants
    {
        /// <summary>
        /// Upper bound on the number of scripts.
        /// </summary>
        public const int MAX_SCRIPTS = 50;
    }
}
