using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SimpleEngine;

namespace GameOfDeath
{
    /// <summary>
    /// The game's base: holds the world (the reactor board, brush models, views and reactors), the
    /// camera, cursor and input states, the process hosts and message queue, and the current level.
    /// GDGame.Loop.cs holds start-up, the frame loop, the level flow and drawing.
    /// </summary>
    public partial class GDGame : Microsoft.Xna.Framework.Game, IMessageReceiver
    {
        #region World
        public GDGameDef GameDef;
        public int[] BoardSize = new int[] { 64, 64, 64 };
        public GDReactorDynamic gameReactor;
        public Vector3 worldCenter;

        public Dictionary<string, GDBrushModel> brushModels = new Dictionary<string, GDBrushModel>();
        public List<GDBrushView> brushViews = new List<GDBrushView>();
        public List<GDBrushReactor> brushReactors = new List<GDBrushReactor>();
        #endregion

        #region Graphics
        public GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;
        public SEWidgetBox black;
        public Texture2D texture;
        public SpriteFont uiFont;
        public SpriteFont spriteFont;
        public int screenWidth = 1280;
        public int screenHeight = 720;
        public Point screenCenter;
        public Rectangle drawRect;
        public float scale = 1f;
        public Effect circleEffect;
        public SECircleCenteredQuad circleQuad;
        public SESkyBox skybox;
        /// <summary>
        /// "0" to "1000", so counts can be written without building strings each frame.
        /// </summary>
        public string[] numbers = new string[1001];
        public GraphicsDevice Device { get { return GraphicsDevice; } }
        public GraphicsDevice device { get { return GraphicsDevice; } }
        #endregion

        #region Camera, cursor and input
        public GDCamera camera;
        public GDEntity cursor;
        public GDEntity bead;
        public GDEntity cursorFadeZone;
        public int beadSeeThroughMask;
        public Point viewportCenter;

        public PlayerIndex PlayerOne = PlayerIndex.One;
        public MouseState mouseState;
        public KeyboardState keyboardState;
        public GamePadState gamePadState1;
        public KeyboardState lastKeyboardState;
        public GamePadState lastGamePadState1;
        public float gamePadStickSensitivity = 30f;
        public int lastScrollWheelValue;
        #endregion

        #region State, processes and messages
        protected GameState gameState = GameState.Inactive;
        protected GDLevel level;
        public bool levelIsBuilt;
        public SEPauser levelIsBuiltPauser = new SEPauser("LevelIsBuilt");
        public bool initialized;

        public SEProcess processHost;
        public SEProcess processHostLast = new SEProcess();
        /// <summary>
        /// Names of the processes that EndUnnecessaryProcesses leaves running.
        /// </summary>
        public List<string> PersistentProcesses = new List<string>();
        protected Queue<SEMessage> messageQueue = new Queue<SEMessage>();

        /// <summary>
        /// Cell automaton steps per second; updateTime is how long the last step took (ms).
        /// </summary>
        public int UpdateFrameRate = 15;
        public long updateTime;

        /// <summary>
        /// Widgets that have sent "WidgetShown" to the game and not yet "WidgetHidden"; drawn by Layer.
        /// </summary>
        public List<SEWidget> widgets = new List<SEWidget>();

        public GDAudioManager audioManager;
        public GDStats Stats;

        public int networked;
        public bool negotiation;
        #endregion

        public GDGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = screenWidth;
            graphics.PreferredBackBufferHeight = screenHeight;
            graphics.GraphicsProfile = GraphicsProfile.HiDef;
            Content.RootDirectory = "Content";
            // Everything is timed by SECore's stopwatch; one Update a frame keeps the menus' key
            // cooldowns (game time) in step with it when frames are slow.
            IsFixedTimeStep = false;
            for (int i = 0; i < numbers.Length; i++) numbers[i] = i.ToString();
        }

        #region Creating and registering brushes
        public virtual GDBrushModel CreateBrushModel(int[,,] cells)
        {
            return new GDBrushModel(new GDBrushData(cells));
        }

        /// <summary>
        /// The dynamic model gets the game's rules, which its reactor reads when it is built.
        /// </summary>
        public virtual GDBrushModelDynamic CreateBrushModelDynamic(int[,,] cells)
        {
            GDBrushData data = new GDBrushData(cells);
            data.GameDef = GameDef;
            return new GDBrushModelDynamic(data);
        }

        public virtual GDBrushView CreateBrushView(GDBrushModel model, GraphicsDevice _device)
        {
            return new GDBrushView(model, _device);
        }

        public virtual GDBrushView CreateChildView(GDBrushModel model, GDBrushView parentView)
        {
            return new GDBrushView(model, GraphicsDevice, parentView);
        }

        public virtual GDBrushReactor CreateBrushReactor(GDBrushModelDynamic model, int threads)
        {
            return new GDBrushReactor(model, threads);
        }

        public virtual GDBrushMover CreateBrushMover(GDBrushModel model)
        {
            return new GDBrushMover(model);
        }

        public virtual GDBrushCollider CreateBrushCollider(GDBrushModel model, GDBrushModelDynamic parentModel)
        {
            return new GDBrushCollider(model, parentModel);
        }

        public virtual GDBrushCollider CreateBrushColliderComplex(GDBrushModel model, GDBrushModelDynamic parentModel)
        {
            return new GDBrushColliderComplex(model, parentModel);
        }

        public void AddBrushModel(GDBrushModel model)
        {
            brushModels[model.Name] = model;
        }

        public void RemoveBrushModel(GDBrushModel model)
        {
            brushModels.Remove(model.Name);
        }

        /// <summary>
        /// Views are kept sorted by Layer: child views write into their parent in that order.
        /// </summary>
        public void AddBrushView(GDBrushView view)
        {
            lock (brushViews)
            {
                if (brushViews.Contains(view)) return;
                brushViews.Add(view);
                brushViews.Sort();
            }
        }

        public void RemoveBrushView(GDBrushView view)
        {
            lock (brushViews)
            {
                brushViews.Remove(view);
            }
        }

        public void AddBrushReactor(GDBrushReactor reactor)
        {
            if (!brushReactors.Contains(reactor)) brushReactors.Add(reactor);
        }

        public void RemoveBrushReactor(GDBrushReactor reactor)
        {
            brushReactors.Remove(reactor);
        }
        #endregion

        #region Cursor
        public virtual Vector3 CursorPosition
        {
            get { return cursor.model.Position; }
            set { cursor.model.Position = value; }
        }

        /// <summary>
        /// Parks the cursor and bead off the world (X of 10000 marks the bead parked).
        /// </summary>
        public virtual void MoveCursorOutOfWorld()
        {
            cursor.model.Position = new Vector3(10000f, 10000f, 10000f);
            bead.model.Position = new Vector3(10000f, 10000f, 10000f);
        }

        public virtual void MoveCursorToDefaultPosition()
        {
            CursorPosition = worldCenter;
            CheckCursorBounds();
        }

        public virtual void HideCursor()
        {
            cursor.Hide();
            bead.Hide();
            cursorFadeZone.Hide();
        }

        public virtual void ShowCursor()
        {
            cursor.Show();
            bead.Show();
            cursorFadeZone.Show();
        }

        /// <summary>
        /// Keeps the cursor inside the reaction area.
        /// </summary>
        public virtual void CheckCursorBounds()
        {
            GDBrushReactor reactor = gameReactor.reactor;
            Vector3 p = cursor.model.Position;
            Vector3 min = new Vector3(reactor.ReactionAreaStart.X, reactor.ReactionAreaStart.Y, reactor.ReactionAreaStart.Z);
            Vector3 max = new Vector3(reactor.ReactionAreaEnd.X, reactor.ReactionAreaEnd.Y, reactor.ReactionAreaEnd.Z);
            Vector3 clamped = Vector3.Clamp(p, min, max);
            if (clamped != p) CursorPosition = clamped;
        }

        /// <summary>
        /// The bead marks the first cell in the cursor's aim that is not see-through
        /// (beadSeeThroughMask holds the see-through cell types); with none it is parked.
        /// </summary>
        public virtual void UpdateSight()
        {
            Vector3 look = -cursor.model.Orientation[0];
            Vector3 p = cursor.model.Position;
            GDBrushReactor reactor = gameReactor.reactor;
            for (int i = 0; i < 200; i++)
            {
                p += look;
                if (!reactor.InBounds(p)) break;
                GDCell cell = gameReactor.model.CellAt(p);
                if (cell.cellType != 0 && (cell.cellType & beadSeeThroughMask) == 0)
                {
                    bead.model.Position = p;
                    return;
                }
            }
            bead.model.Position = new Vector3(10000f, 10000f, 10000f);
        }
        #endregion
    }
}
