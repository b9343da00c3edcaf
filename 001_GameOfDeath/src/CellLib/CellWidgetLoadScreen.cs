/*
 * Draws the load screen as crosshair marks: one small cross for each level already reached, placed
 * over the X-ray image, and one central cross whose size and fade follow percentDone. The owner
 * drives progress through Update(float) and Start/End. Start resets progress to 0 and End forces
 * it to 1, and reaching 1 by either path stops the first instance of the body-move loop sound.
 * Mode chooses between a pulse that swells and returns and a cross that shrinks in from half the
 * screen height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using SimpleEngine;
using GameOfDeath;

namespace CellLib
{
    public class CellWidgetLoadScreen : SEWidget, IUpdatable
    {
        /// <summary>
        /// 0 selects the pulse animation in Draw; any other value selects the shrinking cross.
        /// </summary>
        public int Mode = 0;

        protected Texture2D texture;
        protected Cell game;
        public float percentDone;

        /// <summary>
        /// Base length in pixels of each cross bar before growth is added.
        /// </summary>
        private static int hashLength = 10;
        protected Rectangle extent = new Rectangle(100, 100, 200, 200);

        public CellWidgetLoadScreen(SpriteBatch _batch, Texture2D _texture)
            : base(_batch)
        {
            Texture = _texture;

            percentDone = 0f;
            // The global game must be a Cell; the cast throws otherwise.
            game = (Cell)GDUtils.game;
        }

        public virtual Texture2D Texture { get { return texture; } set { texture = value; } }
        public override Rectangle Extent { get { return extent; } set { extent = value; } }

        public override void Start(long now)
        {
            base.Start(now);
            percentDone = 0f;
        }

        public override void End()
        {
            base.End();
            percentDone = 1f;

            game.audioManager.Sounds["FX_UI_bodymoveloop"].Instances[0].Stop();
        }

        public override void HandleInput(GameTime gameTime)
        {

        }

        public override void Draw()
        {
            if (color.A == 0)
                return;

            Color baseColor = this.color;

            int gap = 3;
            // Level numbers start at 1, so the loop below draws one cross for each earlier level
            // and none on the first level.
            int levelNumber = game.saveGameNamesToNumbers[game.Level.Name] + 1;
            Rectangle xRayRegion = game.XRay.Extent;
            // Start points are in X-ray texture pixels; scaling by the height ratio and offsetting
            // by the extent maps them onto the screen.
            float xScale = (float)xRayRegion.Height / (float)game.tex_xray.Height;

            Color c = Color.Green;
            c.A = this.color.A;
            // Scales every channel by alpha, giving premultiplied colour; at alpha 128 both green
            // and alpha drop to about half.
            c *= (float)c.A / 255f;

            // Draw the completed bodies in the background
            for (int i = 1; i < levelNumber; i++)
            {
                Point center = new Point((int)(game.loadScreenStarts[i].X * xScale) + xRayRegion.X,
                    (int)(game.loadScreenStarts[i].Y * xScale) + xRayRegion.Y);
                DrawCross(center, 0, gap, c);
            }

            if (Mode == 0)
            {
                float p = percentDone - 0.5f;
                // This parabola is 0 at percentDone 0 and 1 and peaks at 0.25 at 0.5. At the peak,
                // growth is 15 and, for alpha 255, a is 255 - 191 = 64, so the cross swells and
                // dims mid-load and then returns.
                float seed = -p * p + 0.25f;
                int growth = (int)(60f * seed);
                int a = this.Color.A - (int)(seed * 3 * 255);
                if (a < 0)
                    a = 0;

                DrawCross(GDUtils.game.screenCenter, growth, gap, baseColor * ((float)a / 255f));
            }
            else
            {
                float p = 1f - percentDone;
                // At percentDone 0 the bars reach half the screen height and, for alpha 255, are
                // fully transparent; by 1 they shrink to base size at full alpha.
                int growth = (int)(p * game.screenHeight * .5f);
                int a = this.Color.A - (int)(p * 255);
                if (a < 0)
                    a = 0;
                DrawCross(GDUtils.game.screenCenter, growth, gap, baseColor * ((float)a / 255f));
            }
        }

        public void DrawCross(Point center, int growth, int gap, Color c)
        {
            // Each bar is 2 pixels thick and hashLength + growth long, and it starts gap +
            // growth/3 from the centre; with growth 15 and gap 3 the top bar runs from 33 to 8
            // pixels above the centre.
            Rectangle top = new Rectangle(center.X - 1,
                center.Y - gap - growth / 3 - hashLength - growth,
                2,
                hashLength + growth);
            Rectangle bottom = new Rectangle(center.X - 1,
                center.Y + gap + growth / 3,
                2,
                hashLength + growth);

            Rectangle left = new Rectangle(center.X - gap - growth / 3 - hashLength - growth,
                center.Y - 1,
                hashLength + growth,
                2);
            Rectangle right = new Rectangle(center.X + gap + growth / 3,
                center.Y - 1,
                hashLength + growth,
                2);

            batch.Draw(texture, top, c);
            batch.Draw(texture, bottom, c);
            batch.Draw(texture, left, c);
            batch.Draw(texture, right, c);
        }

        #region IUpdatable Members

        public void Update(float _percentDone)
        {
            this.percentDone = _percentDone;
            // Stops the loop sound once loading is reported complete, as End also does.
            if (percentDone >= 1f)
                game.audioManager.Sounds["FX_UI_bodymoveloop"].Instances[0].Stop();
        }

        #endregion
    }
}
