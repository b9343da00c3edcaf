using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SimpleEngine;

namespace GameOfDeath
{
    /// <summary>
    /// Start-up, the frame loop, the level flow and drawing.
    /// </summary>
    public partial class GDGame
    {
        protected int mainThreadId;
        protected GDLevel pendingLevel;
        protected Thread levelBuildThread;
        protected long lastReactionTime;
        private int[] drawOrder = new int[3];

        #region Start-up
        /// <summary>
        /// Sets up the engine's statics and the process hosts; base.Initialize then runs LoadContent.
        /// </summary>
        protected override void Initialize()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            SECore.Initialize();
            GDUtils.Initialize();
            GDUtils.game = this;
            SECore.Device = GraphicsDevice;

            // SECore's host also runs the delayed message senders and widget flashes.
            processHost = SECore.ProcessHost;
            processHost.Processor = new SEProcessSynchronizer();
            processHostLast.Processor = new SEProcessSynchronizer();
            processHost.Start();
            processHostLast.Start();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            texture = new Texture2D(GraphicsDevice, 1, 1);
            texture.SetData(new Color[] { Color.White });
            SECore.texture = texture;
            SECore.contentScratch = new ContentManager(Services, Content.RootDirectory);

            screenWidth = GraphicsDevice.Viewport.Width;
            screenHeight = GraphicsDevice.Viewport.Height;
            screenCenter = new Point(screenWidth / 2, screenHeight / 2);
            viewportCenter = screenCenter;
            // 1024x576 artwork is fitted into a 16:9 area 60 px narrower and 40 px lower than the screen.
            Point safeArea = new Point(screenWidth - 60, screenHeight - 40);
            if (safeArea.X / 1024.0f > safeArea.Y / 576.0f) safeArea.X = (int)(safeArea.Y * 16.0f / 9.0f);
            else safeArea.Y = (int)(safeArea.X * 9.0f / 16.0f);
            scale = Math.Min(safeArea.X / 1024.0f, safeArea.Y / 576.0f);
            drawRect = new Rectangle((screenWidth - safeArea.X) / 2, (screenHeight - safeArea.Y) / 2, safeArea.X, safeArea.Y);

            uiFont = Content.Load<SpriteFont>("uiFont");
            spriteFont = uiFont;
            black = new SEWidgetBox(spriteBatch, texture);
            black.Extent = new Rectangle(0, 0, screenWidth, screenHeight);
            black.Color = Color.Black;
            black.Listeners.Add(this);

            circleEffect = Content.Load<Effect>("Effects/Circle");
            circleQuad = new SECircleCenteredQuad();
            circleQuad.Reset(GraphicsDevice);
            SECore.DefaultInstancedModel = Content.Load<SEInstancedModel>("Models/InstancedCube");

            worldCenter = new Vector3(BoardSize[0] / 2, BoardSize[1] / 2, BoardSize[2] / 2);
            gameReactor = new GDReactorDynamic(this, new int[BoardSize[0], BoardSize[1], BoardSize[2]], 1);
            // World coordinates are the board's cell indices: the board's centre cell sits at its
            // centre, and its view packs each cell's index as its position.
            gameReactor.model.Position = worldCenter;
            gameReactor.view.Origin = Vector3.Zero;
            GDUtils.gameReactor = gameReactor;
            gameReactor.Show();

            cursorFadeZone = new GDEntity(this, GDUtils.GetAlphaBallModel(12, 2f), gameReactor.view);
            cursorFadeZone.view.ShouldWriteAlpha = false;
            cursorFadeZone.view.RenderOperation = GDRenderOperation.And;
            cursorFadeZone.view.Layer = 900;
            bead = new GDEntity(this, GDUtils.GetBallModel(3, unchecked((int)0xFFFFFFFF)), gameReactor.view);
            bead.view.Layer = 1000;
            bead.model.Position = new Vector3(10000f, 10000f, 10000f);
            cursor = new GDEntity(this, new int[,,] { { { unchecked((int)0xFFFFFFFF) } } }, gameReactor.view);
            cursor.model.OrientationEnabled = true;
            cursor.view.Layer = 1001;
            cursor.model.Position = worldCenter;

            camera = new GDCameraFollowing(this, screenWidth, screenHeight);
            Stats = new GDStats(this);
            audioManager = new GDAudioManager(this);
            audioManager.ContentRoot = "Audio/";
            foreach (IProcessable p in new IProcessable[] { camera, Stats, audioManager })
            {
                PersistentProcesses.Add(p.Name);
                processHost.Add(p);
            }
        }

        /// <summary>
        /// Picks the first connected gamepad as player one (the keyboard and mouse always work too).
        /// </summary>
        protected virtual void InitializeWaitingForControllerState()
        {
            PlayerOne = PlayerIndex.One;
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
            {
                if (GamePad.GetState(p).IsConnected) { PlayerOne = p; break; }
            }
        }

        public void StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Drops the scratch sounds and everything loaded through SECore.contentScratch.
        /// </summary>
        public void FlushScratchContent()
        {
            audioManager.FlushScratchContent();
            SECore.contentScratch.Unload();
        }

        public virtual void QuitGame()
        {
            Exit();
        }
        #endregion

        #region Frame loop
        protected override void Update(GameTime gameTime)
        {
            SECore.lastTime = SECore.now;
            SECore.now = SECore.stopwatch.ElapsedMilliseconds;
            SECore.elapsedTime = (int)(SECore.now - SECore.lastTime);
            long now = SECore.now;

            lastKeyboardState = keyboardState;
            lastGamePadState1 = gamePadState1;
            mouseState = Mouse.GetState();
            keyboardState = Keyboard.GetState();
            gamePadState1 = GamePad.GetState(PlayerOne);

            GDLevel next = Interlocked.Exchange(ref pendingLevel, null);
            if (next != null) Level = next;
            if (levelBuildThread != null && !levelBuildThread.IsAlive)
            {
                levelBuildThread = null;
                FinishLevelLoad();
            }

            SEMessage[] queued;
            lock (messageQueue)
            {
                queued = messageQueue.ToArray();
                messageQueue.Clear();
            }
            foreach (SEMessage message in queued) ProcessQueuedMessage(message);

            if (Pressed(Keys.Escape) || Pressed(Buttons.Start) || Pressed(Buttons.Back)) HandleEscape();
            if (GameState == GameState.Playing) HandleInput(now);
            SEWidget[] shown;
            lock (widgets) shown = widgets.ToArray();
            foreach (SEWidget widget in shown) widget.HandleInput(gameTime);

            if (processHost.Process(now)) processHost.Start(now);
            if (level != null && levelIsBuilt && GameState != GameState.Paused) level.Process(now);
            if (levelIsBuilt) UpdateWorld(now);
            if (processHostLast.Process(now)) processHostLast.Start(now);

            base.Update(gameTime);
        }

        public bool Pressed(Keys key)
        {
            return keyboardState.IsKeyDown(key) && !lastKeyboardState.IsKeyDown(key);
        }

        public bool Pressed(Buttons button)
        {
            return gamePadState1.IsButtonDown(button) && !lastGamePadState1.IsButtonDown(button);
        }

        /// <summary>
        /// The player's controls while Playing (weapons); filled by the game.
        /// </summary>
        public virtual void HandleInput(long now)
        {
        }

        /// <summary>
        /// Escape, Start or Back was pressed; the game opens its pause menu here.
        /// </summary>
        public virtual void HandleEscape()
        {
        }

        /// <summary>
        /// Runs the rules UpdateFrameRate times a second (not while Paused), applies the queued cell
        /// writes every frame and brings the views up to date, roots before the children that write
        /// into them.
        /// </summary>
        protected virtual void UpdateWorld(long now)
        {
            if (GameState != GameState.Paused && now - lastReactionTime >= 1000 / UpdateFrameRate)
            {
                lastReactionTime = now;
                long start = SECore.stopwatch.ElapsedMilliseconds;
                foreach (GDBrushReactor reactor in brushReactors.ToArray())
                {
                    Parallel.For(0, reactor.Threads, t => reactor.DoReactionBuffered(t));
                }
                FlushUpdateQueues();
                updateTime = SECore.stopwatch.ElapsedMilliseconds - start;
            }
            else
            {
                FlushUpdateQueues();
            }

            GDBrushView[] views;
            lock (brushViews) views = brushViews.ToArray();
            foreach (GDBrushView view in views) if (view.parent == null) view.Update();
            foreach (GDBrushView view in views) if (view.parent != null) view.Update();
        }

        /// <summary>
        /// Writes the queued rule changes and cell writes into the boards and hands them to the views.
        /// </summary>
        public void FlushUpdateQueues()
        {
            foreach (GDBrushReactor reactor in brushReactors.ToArray())
            {
                reactor.brushModel.FlushChangeLists();
                reactor.brushModel.PublishChangeLists();
            }
        }
        #endregion

        #region State and messages
        public virtual GameState GameState
        {
            get { return gameState; }
            set { gameState = value; }
        }

        /// <summary>
        /// Keeps the list of shown widgets, and notes the thread that built the current level.
        /// </summary>
        public virtual void MessageReceived(SEMessage message)
        {
            switch (message.name)
            {
                case "WidgetShown":
                    lock (widgets)
                    {
                        SEWidget widget = message.from as SEWidget;
                        if (widget != null && !widgets.Contains(widget)) widgets.Add(widget);
                    }
                    break;
                case "WidgetHidden":
                    lock (widgets) widgets.Remove(message.from as SEWidget);
                    break;
                case "LevelBuilt":
                    if (message.from == level && Environment.CurrentManagedThreadId != mainThreadId)
                        levelBuildThread = Thread.CurrentThread;
                    break;
            }
        }

        /// <summary>
        /// Messages from other threads are queued and handled on the game thread in Update.
        /// </summary>
        public void QueueMessage(SEMessage message)
        {
            lock (messageQueue)
            {
                messageQueue.Enqueue(message);
            }
        }

        public virtual void ProcessQueuedMessage(SEMessage message)
        {
            if (message.name == "LevelIsBuilt") levelIsBuiltPauser.MessageReceived(message);
        }
        #endregion

        #region Levels
        /// <summary>
        /// Setting a level ends the old one and the processes not named in PersistentProcesses,
        /// then preloads the new one, which builds itself on a worker thread. A level set from
        /// another thread is switched to on the game thread's next update.
        /// </summary>
        public GDLevel Level
        {
            get { return level; }
            set
            {
                if (Environment.CurrentManagedThreadId != mainThreadId)
                {
                    pendingLevel = value;
                    return;
                }
                if (level != null)
                {
                    level.Listeners.Remove(this);
                    level.End();
                }
                levelIsBuilt = false;
                levelBuildThread = null;
                EndUnnecessaryProcesses();
                ResetPools();
                level = value;
                level.Listeners.Add(this);
                level.Preload();
            }
        }

        /// <summary>
        /// Runs on the game thread once the level's build thread has ended.
        /// </summary>
        protected virtual void FinishLevelLoad()
        {
            levelIsBuilt = true;
            RestoreNecessaryEntities();
            FinalizeLevelLoad();
            StartCurrentLevel();
            SEMessage message = default(SEMessage);
            message.name = "LevelIsBuilt";
            QueueMessage(message);
        }

        public void EndUnnecessaryProcesses()
        {
            foreach (SEProcess host in new SEProcess[] { processHost, processHostLast })
            {
                foreach (IProcessable p in host.Processables.ToArray())
                {
                    if (!PersistentProcesses.Contains(p.Name)) host.Remove(p);
                }
            }
        }

        /// <summary>
        /// Empties the board and takes every brush off the world; RestoreNecessaryEntities puts the
        /// game's own back once the next level is built.
        /// </summary>
        public virtual void ClearGameBoard()
        {
            gameReactor.model.Clear();
            lock (brushViews) brushViews.Clear();
            brushModels.Clear();
            brushReactors.Clear();
            gameReactor.view.Refresh();
        }

        public virtual void RestoreNecessaryEntities()
        {
            gameReactor.Show();
            if (camera.cameraFadeZone != null) camera.cameraFadeZone.Show();
            // Not ShowCursor: a game's override may show more (Cell's reticle), which the game's own
            // RestoreNecessaryEntities registers itself.
            if (!level.hideSprites)
            {
                cursor.Show();
                bead.Show();
                cursorFadeZone.Show();
            }
            foreach (IProcessable p in new IProcessable[] { camera, Stats, audioManager })
            {
                if (!processHost.Processables.Contains(p)) processHost.Add(p);
            }
        }

        /// <summary>
        /// Writes what the build queued and redraws the board from the new cells.
        /// </summary>
        public virtual void FinalizeLevelLoad()
        {
            FlushUpdateQueues();
            gameReactor.view.Refresh();
        }

        public virtual void StartCurrentLevel()
        {
            audioManager.Mute = level.muteVolume;
            level.Start(SECore.stopwatch.ElapsedMilliseconds);
            level.StartFinalize();
        }

        /// <summary>
        /// The game's pools of reusable entities are emptied between levels.
        /// </summary>
        public virtual void ResetPools()
        {
        }
        #endregion

        #region Drawing
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            if (levelIsBuilt)
            {
                Matrix view = camera.camera.View;
                Matrix projection = camera.camera.Projection;
                if (skybox != null)
                {
                    Matrix skyView = view;
                    skyView.Translation = Vector3.Zero;
                    GraphicsDevice.BlendState = BlendState.Opaque;
                    GraphicsDevice.DepthStencilState = DepthStencilState.None;
                    GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                    skybox.View = skyView;
                    skybox.Projection = projection;
                    skybox.Render();
                }
                DrawCells(view, projection);
            }

            spriteBatch.Begin();
            DrawHUD();
            SEWidget[] shown;
            // black fades the world and HUD under it; other widgets of its layer go over it.
            lock (widgets) shown = widgets.OrderBy(w => w.Layer).ThenBy(w => w == black ? 0 : 1).ToArray();
            foreach (SEWidget widget in shown) widget.Draw();
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Queues every drawn cell of the root views into the instanced cube model. Cells are not
        /// depth-tested, so they go from far to near: the axis the camera looks along most is the
        /// outer loop, and each axis runs away from the far side.
        /// </summary>
        protected virtual void DrawCells(Matrix view, Matrix projection)
        {
            SEInstancedModel model = SECore.DefaultInstancedModel;
            Vector4[] data = model.instanceData;
            Vector3 look = camera.camera.Look;
            float[] lookAxes = { Math.Abs(look.X), Math.Abs(look.Y), Math.Abs(look.Z) };
            int[] order = { 0, 1, 2 };
            Array.Sort(lookAxes.ToArray(), order);
            Array.Reverse(order);
            bool[] forward = { look.X < 0, look.Y < 0, look.Z < 0 };

            model.QueueInitialize(0);
            int count = 0;
            GDBrushView[] views;
            lock (brushViews) views = brushViews.ToArray();
            foreach (GDBrushView brushView in views)
            {
                if (brushView.parent != null) continue;
                SEInstanceColoredLite[][][] entities = brushView.entities;
                bool[][][] drawCell = brushView.drawCell;
                int[] length = { entities.Length, entities[0].Length, entities[0][0].Length };
                int[] c = drawOrder;
                for (int a = 0; a < length[order[0]]; a++)
                {
                    c[order[0]] = forward[order[0]] ? a : length[order[0]] - 1 - a;
                    for (int b = 0; b < length[order[1]]; b++)
                    {
                        c[order[1]] = forward[order[1]] ? b : length[order[1]] - 1 - b;
                        for (int d = 0; d < length[order[2]]; d++)
                        {
                            c[order[2]] = forward[order[2]] ? d : length[order[2]] - 1 - d;
                            if (drawCell[c[0]][c[1]][c[2]] && count < data.Length)
                            {
                                data[count++] = entities[c[0]][c[1]][c[2]].instanceData;
                            }
                        }
                    }
                }
            }
            model.dataIndexY = count;
            model.QueueFinish(view, projection);
        }

        /// <summary>
        /// The level's HUD, once the level is built.
        /// </summary>
        public virtual void DrawHUD()
        {
            if (level != null && levelIsBuilt) level.Draw();
        }
        #endregion
    }
}
