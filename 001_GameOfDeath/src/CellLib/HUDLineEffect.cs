/*
 * Animates one HUD line effect as a pool of up to 130 rectangular segments that drift, stretch,
 * fade and shift colour, all relative to BaseRect. A Start method sets State and either spawns a
 * batch of segments at once (burst, implode-burst) or lets Update spawn more on a random timer
 * (shed, implode). Update advances every live segment by the time elapsed since its last call, and
 * Draw renders them and clears Drawing once none are left. Stop only sets State to None and fades
 * the segments out, so the effect keeps drawing until they die. Spawning writes over the next pool
 * slot in ring order, even if that segment is still visible.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;
using GameOfDeath;

namespace CellLib
{
    /// <summary>
    /// None is the idle state; Burst has no per-frame spawning and only animates the segments
    /// spawned at its start.
    /// </summary>
    public enum CellHUDEffectState { None = 0, Burst, Shed, Implode, ImplodeBurst };

    /// <summary>
    /// Segments live in an array of structs, so fields must be written through segments[i] to
    /// change the stored element, because a copy would be lost. Rect holds x, y, width and height
    /// as floats so that slow motion can build up across frames.
    /// </summary>
    public struct CellHUDSegmentState
    {
        public float[] Rect;
        public Vector2 Velocity;
        public Vector2 ScaleSpeed;
        public float Drag;
        public float Alpha;
        public float AlphaFadeSpeed;
        public long TimeToDie;
        public Color Color;
        public Color ColorStart;
        public Color ColorTarget;
        public float ColorCurrentPercent;
        public float ColorFadeSpeed;
        public bool Drawing;
    }

    public class CellHUDLineEffect
    {
        #region variables
        protected SpriteBatch spriteBatch;
        protected Texture2D texture;

        #region Public
        /// <summary>
        /// True while any segment may be live; only Draw sets it back to false.
        /// </summary>
        public bool Drawing;
        public CellHUDEffectState State;
        #endregion

        protected CellHUDSegmentState[] segments = new CellHUDSegmentState[130];  // Size arrived at by testing what appears visually overwhelming
        public Color BaseColor = Color.White;
        public Color WinColor = Color.White;
        public Rectangle BaseRect = new Rectangle();

        /// <summary>
        /// Stopwatch milliseconds at the last Update, used to turn each frame into a time step in
        /// seconds.
        /// </summary>
        public long lastDrawTime;
        public long startTime;
        /// <summary>
        /// Next pool slot to spawn into; it wraps to 0 after 129.
        /// </summary>
        protected int curSegment;


        #endregion

        public CellHUDLineEffect(SpriteBatch _spriteBatch, Texture2D _texture)
        {
            spriteBatch = _spriteBatch;
            texture = _texture;

            // Struct elements start with a null Rect, so each one needs its own array before
            // spawning writes into it.
            for (int i = 0; i < segments.Length; i++)
                segments[i].Rect = new float[4];
        }

        public int burstNumFrags = 100;
        public int burstCurfragCount;
        public long burstLastFragTime = 0;

        public void StartBurst()
        {
            Drawing = true;
            State = CellHUDEffectState.Burst;
            lastDrawTime = SECore.stopwatch.ElapsedMilliseconds;
            burstLastFragTime = lastDrawTime;

            // create a group of the LARGE, fading segments
            for (int i = 0; i < 30; i++)
                SpawnBurstSegment(false);
        }

        public long nextShedTime;
        /// <summary>
        /// Spawns nothing here; Update adds two small burst segments each time nextShedTime passes.
        /// </summary>
        public void StartShed()
        {
            Drawing = true;
            State = CellHUDEffectState.Shed;
            lastDrawTime = SECore.stopwatch.ElapsedMilliseconds;
            nextShedTime = SECore.stopwatch.ElapsedMilliseconds;
        }

        public long nextImplodeTime;
        /// <summary>
        /// Spawns nothing here; Update adds four implode segments each time nextImplodeTime passes.
        /// </summary>
        public void StartImplode()
        {
            Drawing = true;
            State = CellHUDEffectState.Implode;
            lastDrawTime = SECore.stopwatch.ElapsedMilliseconds;
            nextImplodeTime = SECore.stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Spawns 80 converging segments at once; Update ends the effect 4000 ms after startTime.
        /// </summary>
        public void StartImplodeBurst()
        {
            Drawing = true;
            startTime = SECore.stopwatch.ElapsedMilliseconds;
            for (int i = 0; i < 80; i++)
                SpawnImplodeSegment();

            State = CellHUDEffectState.ImplodeBurst;
            lastDrawTime = SECore.stopwatch.ElapsedMilliseconds;
            nextImplodeTime = SECore.stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Live segments fade at 1 per second instead of being removed; a segment at full alpha
        /// becomes invisible after about one second of updates.
        /// </summary>
        public void Stop()
        {
            State = CellHUDEffectState.None;
            for (int i = 0; i < segments.Length; i++)
                if (segments[i].Drawing)
                    segments[i].AlphaFadeSpeed = -1;
        }

        public void SpawnBurstSegment(bool wimpy)
        {
            #region Movement
            // The segment moves left at 15 px/s. A wimpy segment gets a narrower vertical spread
            // and twice the drag, so it slows sooner. It lives 2000 ms and its alpha falls by 0.5
            // per second, reaching 0 just as it expires.
            if (wimpy)
            {
                segments[curSegment].Velocity = new Vector2(-15, (float)(GDUtils.Random() - 50));
                segments[curSegment].Drag = 0.8f;
            }
            else
            {
                segments[curSegment].Velocity = new Vector2(-15, (float)(GDUtils.Random() * 2 - 100));
                segments[curSegment].Drag = 0.4f;
            }
            #endregion

            #region Timing
            segments[curSegment].TimeToDie = SECore.stopwatch.ElapsedMilliseconds + 2000;
            #endregion

            #region Fading
            segments[curSegment].Alpha = 1f;
            segments[curSegment].AlphaFadeSpeed = -0.5f;
            #endregion

            #region Rect
            // For the randomized X, Width values
            int x = GDUtils.Random(BaseRect.Width);
            // Two random positions inside BaseRect.Width are sorted so that x is the left edge and
            // width is the right edge. With Width 200 and draws of 150 and 40, x becomes 40 and
            // the right edge 150, giving a segment 110 wide that starts 40 pixels in.
            int width = GDUtils.Random(BaseRect.Width);
            if (width < x)
            {
                int swap = width;
                width = x;
                x = swap;
            }

            segments[curSegment].Rect[0] = BaseRect.X + x;
            segments[curSegment].Rect[1] = BaseRect.Y;
            segments[curSegment].Rect[2] = width - x;
            segments[curSegment].Rect[3] = BaseRect.Height;
            #endregion

            #region Growth
            // Widens at 30 px/s, slowed by drag in Update.
            segments[curSegment].ScaleSpeed = new Vector2(30, 0);
            #endregion

            #region Color
            segments[curSegment].Color = WinColor;
            // The colour moves from WinColor toward black at 0.5 per second, counting only frames
            // that pass the random check in Update.
            segments[curSegment].ColorTarget = Color.Black;
            segments[curSegment].ColorStart = WinColor; // will be used for fading back and forth between base color and target color
            segments[curSegment].ColorCurrentPercent = 0f; // Ratio of color from the base and target colors
            segments[curSegment].ColorFadeSpeed = 0.5f;
            #endregion

            // Set this segment to drawing:
            segments[curSegment++].Drawing = true;
            // Wrapping reuses the oldest slot, so spawning more than 130 live segments overwrites
            // earlier ones.
            if (curSegment >= segments.Length)
                curSegment = 0;
        }

        public void SpawnImplodeSegment()
        {
            // Vertical offset from BaseRect.Y of at least 15 pixels, flipped above or below by a
            // second random draw; Update then pulls the segment back toward BaseRect.Y.
            int randomOffset = 15 + GDUtils.Random() / 3;
            if (GDUtils.Random() < 50)
                randomOffset *= -1;

            #region Timing
            segments[curSegment].TimeToDie = SECore.stopwatch.ElapsedMilliseconds + 4000;
            #endregion

            #region Fading
            // Fades in from invisible at 0.5 per second and lives 4000 ms.
            segments[curSegment].Alpha = 0f;
            segments[curSegment].AlphaFadeSpeed = 0.5f;
            #endregion

            #region Rect
            // For the randomized X, Width values
            int x = GDUtils.Random(BaseRect.Width);
            int width = GDUtils.Random(BaseRect.Width);
            if (width < x)
            {
                int swap = width;
                width = x;
                x = swap;
            }

            segments[curSegment].Rect[0] = BaseRect.X + x;
            segments[curSegment].Rect[1] = BaseRect.Y + randomOffset;
            segments[curSegment].Rect[2] = width - x;
            segments[curSegment].Rect[3] = BaseRect.Height;
            #endregion

            // Shrinks in width as it converges.
            segments[curSegment].ScaleSpeed = new Vector2(-30, 0);

            #region Color
            // Starts from WinColor with alpha 25 and moves toward WinColor at 1.5 per second. The
            // Color that Update builds from a Vector3 is opaque, so the low alpha lasts only until
            // the first fade step.
            Color colora = new Color((int)WinColor.R, (int)WinColor.G, (int)WinColor.B, 25);
            segments[curSegment].Color = colora;
            segments[curSegment].ColorTarget = WinColor;
            segments[curSegment].ColorStart = colora; // will be used for fading back and forth between base color and target color
            segments[curSegment].ColorCurrentPercent = 0f; // Ratio of color from the base and target colors
            segments[curSegment].ColorFadeSpeed = 1.5f;
            #endregion

            // Set this segment to drawing:
            segments[curSegment++].Drawing = true;
            if (curSegment >= segments.Length)
                curSegment = 0;
        }

        public void Draw()
        {
            if (Drawing)
            {
                bool anyDrawing = false;
                for (int i = 0; i < segments.Length; i++)
                {
                    if (segments[i].Drawing)
                    {
                        anyDrawing = true;
                        float[] rectangle = segments[i].Rect;
                        // Colour is scaled by Alpha, which gives premultiplied transparency.
                        spriteBatch.Draw(texture, new Rectangle((int)rectangle[0], (int)rectangle[1], (int)rectangle[2], (int)rectangle[3]), segments[i].Color * segments[i].Alpha);
                    }
                }
                if (!anyDrawing)
                    Drawing = false;
            }
        }

        public void Update()
        {
            long now = SECore.stopwatch.ElapsedMilliseconds;
            // Time step in seconds; 16 ms gives 0.016.
            float time = (now - lastDrawTime) / 1000f;
            lastDrawTime = SECore.stopwatch.ElapsedMilliseconds;

            switch (State)
            {
                case CellHUDEffectState.Implode:
                    if (SECore.stopwatch.ElapsedMilliseconds > nextImplodeTime)
                    {
                        // The next spawn comes after a random multiple of 5 ms.
                        nextImplodeTime = SECore.stopwatch.ElapsedMilliseconds + GDUtils.Random() * 5;
                        SpawnImplodeSegment();
                        SpawnImplodeSegment();
                        SpawnImplodeSegment();
                        SpawnImplodeSegment();
                    }
                    break;
                case CellHUDEffectState.Shed:
                    if (SECore.stopwatch.ElapsedMilliseconds > nextShedTime)
                    {
                        nextShedTime = SECore.stopwatch.ElapsedMilliseconds + GDUtils.Random() * 20;
                        SpawnBurstSegment(true);
                        SpawnBurstSegment(true);
                    }
                    break;
                case CellHUDEffectState.ImplodeBurst:
                    // Ends after 4000 ms, which matches the segment lifetime, and returns early so
                    // no segment moves on this frame.
                    if (now - startTime > 4000)
                    {
                        State = CellHUDEffectState.None;
                        Stop();
                        return;
                    }
                    break;
            }

            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i].Drawing)
                {
                    // Expired segments are dropped even if they are still visible.
                    if (now > segments[i].TimeToDie)
                    {
                        segments[i].Drawing = false;
                    }
                    else
                    {
                        if (State == CellHUDEffectState.Implode || State == CellHUDEffectState.ImplodeBurst)
                        {
                            // In the converging states, velocity is reset each frame from the
                            // distance to BaseRect.Y, plus 3 px/s so that the segment still gets
                            // within 2 pixels. A segment 30 pixels above moves down at 33 px/s.
                            float deltaY = BaseRect.Y - segments[i].Rect[1];
                            if (Math.Abs(deltaY) < 2)
                                segments[i].Drawing = false;
                            else if (deltaY < 0)
                                segments[i].Velocity = new Vector2(15, deltaY - 3);
                            else
                                segments[i].Velocity = new Vector2(15, deltaY + 3);
                        }
                        else
                        {
                            // Other states shrink velocity by drag; with drag 0.4 and a step of
                            // 0.016 s, 99.36 percent of the speed remains each frame.
                            segments[i].Velocity *= (1 - segments[i].Drag * time);
                        }

                        float[] rectangle = segments[i].Rect;
                        rectangle[0] += segments[i].Velocity.X * time;
                        rectangle[1] += segments[i].Velocity.Y * time;

                        segments[i].ScaleSpeed *= (1 - segments[i].Drag * time);
                        rectangle[2] += segments[i].ScaleSpeed.X * time;
                        rectangle[3] += segments[i].ScaleSpeed.Y * time;

                        segments[i].Alpha += segments[i].AlphaFadeSpeed * time;
                        if (segments[i].Alpha < 0f)
                            segments[i].Alpha = 0f;
                        if (segments[i].Alpha > 1f)
                            segments[i].Alpha = 1f;

                        // The colour advances only on frames that pass the random check, so a fade
                        // runs slower than ColorFadeSpeed; ColorCurrentPercent stops at 1.
                        if (segments[i].ColorFadeSpeed > 0 && GDUtils.Random() < 50)
                        {
                            segments[i].ColorCurrentPercent += segments[i].ColorFadeSpeed * time;
                            if (segments[i].ColorCurrentPercent > 1f)
                                segments[i].ColorCurrentPercent = 1f;
                            Vector3 start = segments[i].ColorStart.ToVector3();
                            Vector3 target = segments[i].ColorTarget.ToVector3();
                            segments[i].Color = new Color((1 - segments[i].ColorCurrentPercent) * start + segments[i].ColorCurrentPercent * target);
                        }
                    }
                }
            }
        }
    }
}
