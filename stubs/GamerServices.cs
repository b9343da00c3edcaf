// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Guide), which MonoGame lacks.
// Only Guide.ShowSignIn is used; there is no gamer profile service here, so it signs nobody in.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// Would show the sign-in panel for paneCount panes; signs nobody in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }
    }
}
