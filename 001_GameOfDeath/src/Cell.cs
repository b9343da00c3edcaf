/*
 * Holds the Cell game's shared state as a partial class on GDGame: weapon flags and timers, audio
 * rules, music cues and tweeners, brush grids, object pools, and the scripts and widgets behind
 * menus, load screens and fades. The constructor sets engine values such as board size and update
 * rate, and it builds default save data before anything else runs. The cursor overrides keep a
 * separate reticle moving with the base cursor, and the position setter also moves a collider.
 * Initialize localizes the shared UI strings, loads the saved game, runs base setup, then creates
 * the music engine, fonts, scripts, load screen, reticle and music banks. It ends by entering the
 * title state behind an opaque black layer, queuing the intro script and starting threaded
 * initialization.
 */
#region Using clauses.
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using SimpleEngine;
using GameOfDeath;

using CellGame;
using CellLib;


using Microsoft.Xna.Framework.Input;

using CellGame.Resources;
using System.Globalization;

#endregion

public partial class Cell : GDGame
{
    

    #region Declaration fields

    /// <summary>
    /// Created with the label "LevelIsBuilt" as a field initializer, so it exists before the
    /// constructor body runs.
    /// </summary>
    public SEPauser levelIsBuiltPauserForCell = new SEPauser("LevelIsBuilt");

    /// <summary>
    /// Auto-implemented override, so the value lives in this class's own backing field and the base
    /// property's storage is bypassed; Initialize sets it to Title.
    /// </summary>
    public override GameState GameState
    {
        get;
        set;
    }

    // UI murge
    public CellScreens screenCurrent;
    public bool waitingForPurchase;

    public bool hasCutter;
    public bool hasBuckyfiber;
    /// <summary>
    /// Of the three weapon flags only hasBullets starts true; hasCutter and hasBuckyfiber begin at
    /// the default false.
    /// </summary>
    public bool hasBullets = true;

    protected CellWeapons lastWeapon;

    /// <summary>
    /// Each weapon timer pairs a last-use time with a duration: 125 for bullets, 500 for cutter
    /// bullets and 90 for bucky bursts, with the connect sound pairing 2000 the same way.
    /// </summary>
    protected long timeOfLastBullet;
    protected long bulletCoolDownDuration = 125;
    /// <summary>
    /// Static, unlike the timers around it, so one value is shared by every Cell instance and
    /// outlives any single instance.
    /// </summary>
    private static long lastAcidTime = 0;

    protected long timeOfLastCutterBullet;
    protected long cutterBulletCoolDownDuration = 500;

    protected long buckyBurstLastTime;
    protected long buckyBurstCooldown = 90;

    private long connectSoundLastTime;
    private long connectSoundCooldown = 2000;
    /// <summary>
    /// new Vector3() leaves all three components at 0, so the remembered position starts at the
    /// origin.
    /// </summary>
    private Vector3 connectSoundLastPosition = new Vector3();

    /// <summary>
    /// Four rows of two floats each; the first dimension fixes how many entries fit.
    /// </summary>
    public float[,] controllerLeftStickHistory = new float[4, 2];

    public bool waitingToLoadNextLevel;
    public bool waitingToStartGame;
    public bool waitingToSignIn;
    public bool waitingToGoBack;
    public bool storageDeviceChanged;
    public CellLevelWonReason lastWinReason;

    // special screens
    private bool cameraInClose;
    private bool cameraBeingClicked;
    private bool canPlayMembraneHitSound = true;
    private long lastMembraneHitSound;

    private long lastLoudCancerSprout;

    private long lastDaisyCutter;

    // Spikes

    public float spikeChargeCoeff = 75;
    private GDAudioRuleExternal wireBurnLoop;

    // Player Profile
    public string lastLevel;

    public int lastLevelRepeats;

    // Loudness hack
    private GDAudioRuleContinuous antibodyLow;
    private GDAudioRuleContinuous antibodyHigh;

    #endregion

    #region Music

    public AudioEngine musicEngine;
    public SoundBank musicSoundBank;
    public WaveBank musicWaveBank;
    public SEPool<SETweenerAudioEngine> musicTweeners;
    public Cue cueJumpToStart;
    public Cue cueCurrent;
    public long jumpTrackStartTime;
    public long jumpTrackNextTime;
    public string jumpSong;
    public int jumpFadeTime;
    public string curSong = "Silence";
    public double musicMeasureLength = 2051.2820512820513;

    public CellMusicState musicState;


    public CellMusicTarget duckSong = new CellMusicTarget();
    public float duckSongRestoration;
    /// <summary>
    /// The constructor derives duckSongRestoration as the reciprocal of this 0.95 factor, so
    /// changing this value changes both.
    /// </summary>
    public float duckSongAttenuation = 0.95f;

    public int failLevels = 5;
    public Dictionary<string, string[]> failSongNames = new Dictionary<string, string[]>();
    public float failSFXDropRate = 0.15f;

    public int numActiveMusicTweeners;
    /// <summary>
    /// Fixed array of 30 slots, allocated once with the object; it cannot grow beyond that size.
    /// </summary>
    public SETweenerAudioEngine[] activeMusicTweeners = new SETweenerAudioEngine[30];
    public Dictionary<string, CellMusicTarget> musicTargets;
    public List<string> musicGlobals;

    #endregion

    #region Sounds

    public GDSoundSequence cancerSproutSounds;
    public GDSoundSequence cancerEatSounds;
    public GDSoundSequence cancerSeedSounds;
    public GDSoundSequence cancerPenetrateSounds;
    public GDSoundSequence burnStartSounds;
    public GDSoundSequence antibodyEatSounds;
    public GDSoundSequence buckyHitSounds;
    public GDSoundSequence FX_electricboomSounds;
    public GDSoundSequence circuitHitSounds;
    public GDSoundSequence hitBoneSounds;
    public GDSoundSequence hitIneffectiveSounds;
    public GDSoundSequence membraneVulnerableSounds;
    public GDSoundSequence membraneHitSounds;
    public GDSoundSequence rotateSounds;
    public GDSoundSequence seedSplatSounds;
    public GDSoundSequence shootSounds;
    public GDSoundSequence structureMeltSounds;
    public GDSoundSequence purpleHitSounds;
    public GDSoundSequence germDieSounds;
    public GDSoundSequence BuckyBurstSounds;


    #endregion

    // Form/Corrode definitions
    private int chanceOfGermSpawn = 50;

    // Bullet definitions
    private GDBrushData bulletData;
    /// <summary>
    /// Only bulletCells, acidCells, cancerCells, formCells, corrosionCells and insulationRingCells
    /// are allocated here. The other grids start null and must be assigned before they are indexed,
    /// or a NullReferenceException follows.
    /// </summary>
    private int[,,] bulletCells = new int[1, 1, 4];
    private int[,,] germCells;
    private GDBrushData germData;
    private GDBrushData germLightData;
    private int[,,] sproutCells;
    private GDBrushData sproutData;
    private int[,,] juiceCells;
    private GDBrushData juiceData;
    private int[,,] blockCells;
    private GDBrushData blockData;
    private int[,,] burnCells;
    private GDBrushData burnData;
    private int[,,] spikeCells;
    private GDBrushData spikeData;
    private int[,,] fragCells;
    private GDBrushData fragData;
    private int[,,] buckyFragCells;
    private GDBrushData buckyFragData;
    private GDBrushModel spikePrototype;
    private int[,,] acidCells = new int[3,3,3];
    private GDBrushModel acidBrush;
    private GDBrushModel nullBrush;
    private int[,,] cancerCells = new int[3,3,3];
    private GDBrushModel cancerBrush;
    private GDBrushModel buckyInfectBrush;
    private GDBrushModel singeBrush;
    private int[,,] formCells = new int[5,5,5];
    private GDBrushModel formBrush;
    private GDBrushModel formBrushGerms;
    private int[,,] corrosionCells = new int[3,3,3];
    private GDBrushModel corrosionBrush;
    private int[,,] insulationRingCells = new int[3, 3, 3];

    // Bullet flash definitions
    public SEWidgetAnimation redFlash;
    public SEWidgetText savingGameText;
    public SEProcess savingGameTextDelayedFade;
    private SEProcess guideWarningFromMainMenuScript;
    private SEProcess helpTextScript;
    private SEWidgetText helpText;
    private SEPauser helpTextPauser;

    private GDLight[] bulletFlashes;
    private int bulletFlashesIndex;
    private GDLight[] muzzleFlashes;
    private int muzzleFlashesIndex;
    private SEPool<SEWidgetAnimation> fullScreenFlashes;
    private SEPool<GDLight> germLightPool;

    // Bullets
    private GDColliderStreaker[] bullets;
    private int bulletIndex;
    private GDColliderStreaker[] cutterBullets;
    private int cutterBulletIndex;
    private SEPool<GDSprout> jumpSproutPool;
    private SEPool<GDGerm> germPool;
    private SEPool<CellEnemyNanite> nanitePool;
    private SEPool<CellJuice> juicePool;
    private SEPool<GDStateBall> blockPool;
    private SEPool<CellCircuitSpike> spikePool;
    private SEPool<GDStateBall> burnPool;
    private SEPool<GDColliderStreaker> fragPool;
    private SEPool<GDColliderStreaker> buckyFragPool;
    /// <summary>
    /// Fourteen fixed velocities. The first six point along the axes with length 1.2. The last
    /// eight cover every sign combination of (±1, ±1, ±1), each of length √3 ≈ 1.73, so the
    /// diagonal entries are faster than the axis ones.
    /// </summary>
    private Vector3[] fragVelocities = { 
                                           new Vector3(0,0,1.2f),
                                           new Vector3(0,1.2f,0),
                                           new Vector3(1.2f,0,0),
                                           new Vector3(0,0,-1.2f),
                                           new Vector3(0,-1.2f,0),
                                           new Vector3(-1.2f,0,0),

                                           new Vector3(1,1,1),
                                           new Vector3(1,1,-1),
                                           new Vector3(1,-1,1),
                                           new Vector3(-1,1,1),
                                           new Vector3(-1,-1,1),
                                           new Vector3(-1,1,-1),
                                           new Vector3(1,-1,-1),
                                           new Vector3(-1,-1,-1),
                                       };
    public GDDirection cursorOrientation = GDDirection.Front;
    private GDBrushStreaker daisyCutterStreaker;
    private bool daisyCutterOn;

    // Buckyfiber
    private GDBrushStreaker buckyfiberStreaker;
    private GDBrushColliderComplex buckyfiberCollider;
    private bool buckyfiberOn;

    public int EnemySeedCount;
    public int juiceCount;
    public GDEntity cursorReticle;
    private GDVector3Int meltLocation;
    public long lastJuiceRemainder = 0;

    private int bulletExclusionMask = 3080;
    private int buckyBulletExclusionMask = 1160;
    private int formExclusionMask = 3096;
    private int singeExclusionMask = 2942;

    #region Screen widget definitions.
    // Level success/fail dialogs
    private SEWidgetDialogYesNo gameOverDialog;
    private SEProcess gameOverScript;
    private SEProcess returnToMainScript;
    private SEPauser waitForReturnToMainResponse;
    public SEWidgetMenu returnToMainMenu;

    private SEWidgetDialogYesNo newGameDialog;

    // Trial dialogs
    private SEWidgetDialogYesNo errorDialog;
    private SEProcess errorScript;
    private SEProcess deviceLostScript;

    private SEWidgetDialogYesNo upsellDialog;

    // Exit dialogs and scripts
    private SEProcess exitPreStartScript;
    private SEProcess exitStartScript;
    private SEProcess exitUpsellScript;
    private SEProcess exitAnimationScript;
    private SEPauser waitForYesNoResponse;

    //Intro dialogs and scripts
    private SEProcess introScript;
    private SEProcess introScriptEnd;
    private SEWidgetMenu introMenu;
    private SEProcess showIntroMenu;
    private SEProcess showIntroMenuFromBlack;
    private SEProcess showIntroMenuFromBlackLite;
    private SEProcess showIntroMenuFromBlackWait;
    private SEProcess showIntroMenuFromBlackEnd;
    private SEProcess showIntroMenuFromScene;

    private SEProcess instructionsScript;
    
    // Credits
    private SEProcess creditsScript;
    private SEProcess showCreditsFromMainMenu;
    public SEProcess showCreditsFromBlack;

    // Load Screen and Loads
    private SEProcess playScript;
    public SEProcess playSelectedLevelScript;
    private SEProcess levelLostScript;
    private SEProcess levelWonScript;
    private SEProcess levelWonScriptFinish;
    private SEProcess levelWonSciptDemoAddition;

    private SEProcess playTrialGameScript;
    private CellLoadScreen loadScreen;
    private SEProcess goToLoadScreenScript;
    private SEPauser waitForLoadResponse;
    private SEPauser waitForWinDialoguePauser;

    // Screen fade
    protected Texture2D gradientTexture;
    public SEWidgetBox[] gradient;
    public SEWidgetAnimation[] gradientAnimations;
    public SEMessageSender showBlack;
    public SEMessageSender hideBlack;
    public SEProcess fadeInBlack;
    public SEProcess fadeOutBlack;
    public SEProcess delayedFadeOutBlack;

    // Glitch
    public SEProcess glitchScript;
    public SEPauser glitchPauser1;
    public SEPauser glitchPauser2;
    public SEPauser glitchPauser3;
    public SEPauser glitchPauser4;
    public SEPauser glitchPauser5;
    public SEPauser glitchPauser6;

    public SpriteFont uiFontSmall;
    public SpriteFont uiFontSmallTitle;
    public SpriteFont uiFontHUD;
    public SpriteFont uiFontSymbol;

    // HUD effects
    public CellHUDEffectManager cancerHUDEffect1;
    public CellHUDEffectManager cancerHUDEffect2;
    public CellHUDEffectManager membraneHUDEffect1;
    public CellHUDEffectManager membraneHUDEffect2;
    public CellHUDEffectManager seedHUDEffect1;
    public CellHUDEffectManager seedHUDEffect2;
    public CellHUDEffectManager circuitHUDEffect1;
    public CellHUDEffectManager circuitHUDEffect2;

    // Intro Textures

    private Texture2D tex_torranix;
    private Texture2D tex_garvimex;
    private Texture2D tex_garberex;
    private Texture2D tex_QUAVEVEL;
    private Texture2D tex_emergence;
    private Texture2D tex_cell;

    private Texture2D tex_eva;
    private SEProcess CS14;
    private Texture2D tex_01_01;
    private Texture2D tex_01_02;
    private Texture2D tex_01_03;
    private Texture2D tex_02_01;

    public Texture2D tex_xray;
    public SEWidgetBox XRay;

    #endregion

    public CellSaveLoadState saveLoadState = CellSaveLoadState.Idle;
    public CellSaveGameData saveGameData;
    public Dictionary<string, int> saveGameNamesToNumbers;
    public Dictionary<string, string> saveGameLongNames;

    private bool loadScreenVisible = false;

    #region Load Screen Tweening

    private SEProcess loadScreenShow;
    private SEProcess loadScreenMove;
    private SEProcess loadScreenHide;
    private SETweenerSize loadScreenTweenSize;
    private SEPauser loadScreenHidePauser;
    private SEProcess loadScreenFadeIn;
    private SEProcess loadScreenOverlayFadeIn;
    private SEProcess loadScreenXRayFadeIn;

    public Point[] loadScreenStarts;
    public float[] loadScreenZooms;

    private Rectangle loadScreenTweenStartRect;
    private Rectangle loadScreenTweenEndRect;
    private Point loadScreenTweenDiffLoc;
    private float loadScreenTweenDiffZoom;
    private int loadScreenTweenDiffWidth;
    private int loadScreenTweenDiffHeight;
    private SEMessage msgLoadScreenShow;
    private SEMessage msgLoadScreenMove;
    private SEMessage msgLoadScreenHide;

    #endregion

    private CellWidgetLoadScreen loadScreenOverlay;
    private SETweenerUpdate loadScreenOverlayUpdater;
    private float loadScreenLastPercent;

    private SEProcess Tut01LoadScreenScript;

    private int circuitStatesToBlock = 35;
    private Fade fade = new Fade();

    public float titleMusicVolume = 0.5f;

    /// <summary>
    /// The sizes match one cell's face neighbors in a 3D grid (6) and all its surrounding cells (3
    /// × 3 × 3 − 1 = 26).
    /// </summary>
    private GDCell[] neighborsOrtho = new GDCell[6];
    private GDCell[] neighborsAll = new GDCell[26];
    /// <summary>
    /// Thirty string slots, allocated once per instance.
    /// </summary>
    public string[] staticStringArray = new string[30];
    private float Tut01XRayBase = 0.1f;
    private float Tut01XRayTop = 0.15f;

    // XRay

    public SETweenerAlphaPulse XRayAlphaPulseTweener;
    private SETweenerAlpha XRayAlphaTweener;
    private SEPauser XRayPauser;

    public SEProcess failureXRayOverlayScript;

    public SEProcess loadScreenXRayPulseScript;
    public SEProcess waitForFailureOverlayScript;
    /// <summary>
    /// Static, so one delegate is shared by every Cell instance.
    /// </summary>
    private static SEDelegate fl;

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public Cell()
    {
        // Set on the static SECore in the constructor body, so code that runs after construction
        // sees "Cell"; the base constructor has already run by this point and does not.
        SECore.GameName = "Cell";

        // Networking is off: networked is 0 and negotiation is false.
        networked = 0;
        negotiation = false;

        beadSeeThroughMask = 16;

        // Computed here because a field initializer cannot read another instance field. 1 / 0.95 ≈
        // 1.0526, so one attenuation step followed by one restoration step returns a level to
        // where it started (0.95 × 1.0526 ≈ 1).
        duckSongRestoration = 1 / duckSongAttenuation;

        // Three dimensions, 113 by 68 by 113; the first and third are equal.
        BoardSize = new int[] { 113, 68, 113 };

        // Runs during construction so the default save data is in place before Initialize calls
        // LoadGame.
        BuildDefaultSaveGameData();

        UpdateFrameRate = 13;

   }
    #endregion

#region Overloading model movement for streakers

    /// <summary>
    /// The getter reads cursor.model.Position directly instead of going through
    /// base.CursorPosition.
    /// </summary>
    public override Vector3 CursorPosition
    {
        get { return cursor.model.Position; }
        // Forwards to the base setter first, then copies the same value to the reticle model and
        // the buckyfiber collider, so all three share one point after every set.
        set
        { 
            base.CursorPosition = value;
            cursorReticle.model.Position = value;

            // Both cursorReticle and buckyfiberCollider must be assigned before the first set, or
            // this setter throws NullReferenceException.
            buckyfiberCollider.Position = value;
        }
    }
#endregion
#region Resetting the board

    /// <summary>
    /// The base call handles the cursor itself. The reticle is a separate entity, so it is parked
    /// at the fixed point (1000, 1000, 1000) to follow the cursor out.
    /// </summary>
    public override void MoveCursorOutOfWorld()
    {
        base.MoveCursorOutOfWorld();
        cursorReticle.model.Position = new Vector3(1000, 1000, 1000);
    }
#endregion
#region Hiding a showing the model

    /// <summary>
    /// Hides the reticle together with the base cursor so they never show apart; ShowCursor mirrors
    /// this.
    /// </summary>
    public override void HideCursor()
    {
        base.HideCursor();
        cursorReticle.Hide();
    }

    public override void ShowCursor()
    {
        base.ShowCursor();
        cursorReticle.Show();
    }
#endregion

    #region Initialize (sets up all widgets and models).
    /// <summary>
    /// Global initialization.
    /// </summary>
    protected override void Initialize()
    {
        // The culture is set first so the Strings values read on the next lines come from the
        // current culture's resources. Reversing the order would copy the text of whatever culture
        // was set before.
        Strings.Culture = CultureInfo.CurrentCulture;

        // The four labels are copied into SECore.Strings once, here. A later change to
        // Strings.Culture does not update these copies.
        SECore.Strings.Yes = Strings.Yes;
        SECore.Strings.No = Strings.No;
        SECore.Strings.Cancel = Strings.Cancel;
        SECore.Strings.Okay = Strings.Okay;

        // LoadGame runs before base.Initialize, so the loaded save state is in place for base
        // setup and every step after it.
        LoadGame();
        base.Initialize();
        // Runs only after base.Initialize has finished.
        InitializeWaitingForControllerState();

        // Music Engine        
        musicEngine = new AudioEngine("Content\\Audio\\Songs\\MusicMainPC.xgs");
        // Updated once right after the engine is created, before any sound or wave bank is
        // attached to it.
        musicEngine.Update();

        // The boot progress value rises to 80 here and to 90 after the fonts load.
        bootPercent = 80;

        #region Creating Widgets

        #region UI Fonts

        // Each font is loaded by asset name through the content manager; a missing asset makes
        // ContentManager.Load throw ContentLoadException at this point.
        uiFontSmall = Content.Load<SpriteFont>("UIFontSmall");
        uiFontSmallTitle = Content.Load<SpriteFont>("UISmallTitle");
        uiFontHUD = Content.Load<SpriteFont>("HUDFont");
        uiFontSymbol = Content.Load<SpriteFont>("SymbolFont");

        #endregion

        bootPercent = 90;

        

        #endregion

        // Scripts come first, then the load screen, then the reticle. The reticle must exist
        // before any later CursorPosition set, because that setter writes to cursorReticle.model.
        BuildScripts();
        BuildLoadScreen();
        BuildCursorReticle();

        // Load music wavebank
        
        musicSoundBank = new SoundBank(musicEngine, "Content\\Audio\\Songs\\Song Tracks PC.xsb");
        // Both banks are built on the musicEngine created above, so that engine must exist before
        // these two lines run.
        musicWaveBank = new WaveBank(musicEngine, "Content\\Audio\\Songs\\Song Tracks PC.xwb");

        // Show intro scene
        GameState = GameState.Title;
        // The black overlay is set to alpha 255 and started before the intro script is queued, so
        // the title begins from black.
        black.Alpha = 255;
        black.Start();
        // Nothing in Initialize assigns introScript, so it must already be set when this line
        // runs. Threaded initialization starts only after it, as the final step.
        processHost.Add(introScript);

        // Threading level loading

        base.StartThread(InitializeThreaded);
    }
    #endregion
}
