/*
 * Pools five line effects and hands out HUD effects in round-robin order, so up to five can
 * animate at once. Each Start call takes the next slot, remembers it as the last effect and
 * advances the index, wrapping back to the first slot. A sixth start restarts the first slot even
 * if it is still drawing. Shed, implode and implode-burst first stop the previous effect if it is
 * still active, but a burst does not, so bursts can overlap. The colour and rectangle setters push
 * their values to every pooled effect, and segments read them when they spawn, so set them before
 * starting an effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;
using GameOfDeath;

namespace CellLib
{
    public class CellHUDEffectManager
    {
        #region variables
        protected SpriteBatch spriteBatch;
        protected Texture2D texture;

        /// <summary>
        /// Fixed pool of line effects; curEffect is the index of the next one to start, from 0 to
        /// 4.
        /// </summary>
        private CellHUDLineEffect[] lineEffects;
        private int curEffect;
        /// <summary>
        /// Holds only the most recently started effect; Stop and the Start methods reach no other.
        /// </summary>
        private CellHUDLineEffect lastLineEffect;
        protected Color baseColor = Color.White;
        protected Color winColor = Color.White;
        protected Rectangle baseRect = new Rectangle();
        #endregion

        #region Public Properties
        public Color BaseColor
        {
            get { return baseColor; }
            set
            {
                baseColor = value;
                foreach (CellHUDLineEffect line in lineEffects)
                {
                    line.BaseColor = baseColor;
                }
            }
        }
        public Color WinColor
        {
            get { return winColor; }
            set
            {
                winColor = value;
                foreach (CellHUDLineEffect line in lineEffects)
                {
                    line.WinColor = winColor;
                }
            }
        }
        public Rectangle BaseRect
        {
            get { return baseRect; }
            set
            {
                baseRect = value;
                foreach (CellHUDLineEffect line in lineEffects)
                {
                    line.BaseRect = baseRect;
                }
            }
        }
        #endregion

        /// <summary>
        /// Every pooled effect shares this sprite batch and texture.
        /// </summary>
        public CellHUDEffectManager(SpriteBatch _spriteBatch, Texture2D _texture)
        {
            spriteBatch = _spriteBatch;
            texture = _texture;

            lineEffects = new CellHUDLineEffect[5];
            for (int i = 0; i < lineEffects.Length; i++)
                lineEffects[i] = new CellHUDLineEffect(spriteBatch, texture);
        }

        #region Effects
        public void StartBurst()
        {
            lastLineEffect = lineEffects[curEffect];
            // Burst does not stop the previous effect, so several bursts can play together.
            lineEffects[curEffect++].StartBurst();
            if (curEffect >= lineEffects.Length)
                curEffect = 0;
        }

        public void StartShed()
        {
            // An effect whose State is None may still be fading its segments; only effects in an
            // active state are stopped.
            if (lastLineEffect != null && lastLineEffect.State != CellHUDEffectState.None)
                lastLineEffect.Stop();

            lastLineEffect = lineEffects[curEffect];
            lineEffects[curEffect++].StartShed();
            if (curEffect >= lineEffects.Length)
                curEffect = 0;
        }

        public void StartImplode()
        {
            if (lastLineEffect != null && lastLineEffect.State != CellHUDEffectState.None)
                lastLineEffect.Stop();

            lastLineEffect = lineEffects[curEffect];
            lineEffects[curEffect++].StartImplode();
            if (curEffect >= lineEffects.Length)
                curEffect = 0;
        }

        public void StartImplodeBurst()
        {
            if (lastLineEffect != null && lastLineEffect.State != CellHUDEffectState.None)
                lastLineEffect.Stop();

            lastLineEffect = lineEffects[curEffect];
            lineEffects[curEffect++].StartImplodeBurst();
            if (curEffect >= lineEffects.Length)
                curEffect = 0;
        }

        /// <summary>
        /// Stops only the last started effect; earlier ones keep running until their segments
        /// expire.
        /// </summary>
        public void Stop()
        {
            if (lastLineEffect != null)
                lastLineEffect.Stop();
        }

        public void Draw()
        {
            for (int i = 0; i < lineEffects.Length; i++)
            {
                // Finished effects are skipped; each effect clears its own Drawing flag in its
                // Draw once no segment is left.
                if (lineEffects[i].Drawing)
                    lineEffects[i].Draw();
            }
        }

        public void Update()
        {
            for (int i = 0; i < lineEffects.Length; i++)
            {
                if (lineEffects[i].Drawing)
                    lineEffects[i].Update();
            }
        }
        #endregion
    }
}
