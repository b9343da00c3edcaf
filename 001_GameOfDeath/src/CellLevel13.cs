/*
 * Runs one level of the cell game: it builds a voxel board of membrane sheets, three seed pods and
 * four small T-cell blobs, plays a three-panel cutscene, then a help and intro script, and spawns
 * waves of enemy nanite jigs until the level ends. Control is chained through SEProcess scripts:
 * PlayIntro adds CS10, whose last step adds introScript, which starts gameplay and, after a fade,
 * adds gameScriptSpawn and delayedDialogue. gameScriptSpawn pauses, then sends "SpawnAJig" back to
 * this level, and MessageReceived spawns a wave and re-adds the script with a new pause.
 * UpdateState checks cell counts against the thresholds set in InitializeHUD, and End removes the
 * scripts and unloads the voice clips that PreloadThreaded loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GameOfDeath;
using SimpleEngine;
using CellGame.Resources;
using CellLib;
using CellGame;
 
public class CellLevel13 : CellLevel
{
    // map block 1
    private GDVector3Int seedPodCenter;
    // map block 2
    private GDVector3Int seedPodCenter2;
    // map block 3
    private GDVector3Int seedPodCenter3;
    public SEProcess introScript;
    public SEProcess gameScriptSpawn;
    /// <summary>
    /// Pause step at the head of gameScriptSpawn. Start resets its duration to 10000, and
    /// MessageReceived lengthens it between waves.
    /// </summary>
    SEPauser spawnPauser;
    /// <summary>
    /// Number of waves spawned at the current circuitZ depth. SpawnEnemyWave also uses it to shift
    /// each new wave 5 cells lower in Y.
    /// </summary>
    int spawnCount;
    public SEProcess CS10; 
    public SEProcess delayedDialogue;
    /// <summary>
    /// Makes sure the 06_info1 line in UpdateState plays at most once per run.
    /// </summary>
    public bool successLinePlayed = false;
    /// <summary>
    /// Circuit count taken in InitializeHUD. The success line plays once the live count drops more
    /// than 1000 below it.
    /// </summary>
    private int circuitInitialCount;
    private Texture2D tex_01_01;
    private Texture2D tex_01_02;
    private Texture2D tex_01_03;
    /// <summary>
    /// Colour grid read by FillMembrane at [x, z] and by FillMembraneVertical at [x + z/3, y].
    /// Voxel coordinates used there must stay inside its bounds.
    /// </summary>
    private Color[,] membranePixels;
    /// <summary>
    /// Fraction of board depth where new waves appear. Start resets it to 0.78, and it steps down
    /// by 0.08 after every nine waves while it is above 0.37.
    /// </summary>
    private float circuitZ = 0.78f;
    public CellLevel13(GDGame _game) : base(_game) 
    {
        Name = "Lev13";
        hudOrders = Strings.OrdersLev13;     
        budFormationChance2 = 50;   
        cancerInitialSproutChance2 = 88;   
        // The first wave waits this long after introScript adds gameScriptSpawn. Later waves use
        // the longer durations set in MessageReceived.
        spawnPauser = new SEPauser(10000);
        gameScriptSpawn = new SEProcess();
        gameScriptSpawn.Add(spawnPauser);
        // The message goes to this level and is handled by the "SpawnAJig" case in
        // MessageReceived.
        gameScriptSpawn.Add(new SEMessageSender(this, "SpawnAJig"));
        subtitleColor = Color.DarkBlue;
        subtitleShadowColor = Color.AliceBlue;
    }

    public override void Preload()
    {
        // Loaded before base.Preload because both membrane fill functions index into this data, so
        // it must exist before any membrane is drawn.
        membranePixels = GDUtils.LoadTextureData("Textures/dendrites");
        
        base.Preload();
    }

    public override void PreloadThreaded()
    {
        base.PreloadThreaded();

SEProcess fadeoutScript = game.black.GetFadeOutScript(1000);
SEProcess helpTextScript = GetHelpTextScript(
    new string[] { 
        Strings.Help_X7A,
        Strings.Help_X7B,
        Strings.Help_X7C 
    },
    new Color[] {
        Color.LightYellow, 
        Color.White, 
        Color.White
    }
);
// When the localized Presents string has this value, the intro shows only the first help line
// instead of all three.
if (Strings.Presents == "präsentiert")
{
    helpTextScript =  GetHelpTextScript(
        new string[] { 
            Strings.Help_X7A
        },
       new Color[] {
           Color.LightYellow
       }
    );
}

        // Intro order: switch to the help screen, show the help text, start gameplay and switch to
        // Playing, pause 1000, fade out the black overlay, then start the spawn and dialogue
        // scripts.
        introScript = new SEProcess();
        introScript.Type = 1;
        introScript.Add(new SEDelegator(
            delegate(object o) { 
                game.GameState = GameState.Help;
                ((Cell)game).screenCurrent = CellScreens.Help;
                voicePlaying = true;
            }
        ));
        introScript.Add(helpTextScript);
        introScript.Add(new SEDelegator(
            delegate(object o) { 
                StartGameplay();
                voicePlaying = false;
                // Pushes the last-voice time 5000 past now, so voice timing that reads this field
                // treats the intro as having just finished speaking.
                voiceLastFinishTime = SECore.now + 5000; //compensate for intro
                game.GameState = GameState.Playing;
                ((Cell)game).screenCurrent = CellScreens.Playing;
                SetDefaultSong();
            }
        ));
        introScript.Add(new SEPauser(1000));
        introScript.Add(fadeoutScript);
        introScript.Add(new SEDelegator(
            delegate(object o) { 
                game.processHost.Add(gameScriptSpawn);
                // delayedDialogue is assigned further down. The delegate reads the field only when
                // it runs, so it adds the object built below, not the null that was there when the
                // delegate was made.
                game.processHost.Add(delayedDialogue);
            }
        ));

        // Timeline after it starts: the 13 intro line at 3000, the nanite name at 8000, the 14
        // intro line at 9500, help text B at 16500 and help text C at 22500.
        delayedDialogue = new SEProcess();
        delayedDialogue.Add(new SEPauser(3000));
        delayedDialogue.Add(new SEDelegator(
            delegate(object o) {
                PlayScriptedLine("Voice/Level13/13_intro");
            }
        ));
        delayedDialogue.Add(new SEPauser(5000));
        delayedDialogue.Add(new SEDelegator(
            delegate(object o) {
                PlayScriptedLine("Voice/Global/g_nanitename");
            }
        ));
        delayedDialogue.Add(new SEPauser(1500));
        delayedDialogue.Add(new SEDelegator(
            delegate(object o) {
                PlayScriptedLine("Voice/Level14/14_intro");
            }
        ));
        delayedDialogue.Add(new SEPauser(7000));
        delayedDialogue.Add(new SEDelegator(
            delegate(object o) {
                ((Cell)game).ShowHelpText(Strings.Help_X7B, 4000);
            }
        ));
        delayedDialogue.Add(new SEPauser(6000));
        delayedDialogue.Add(new SEDelegator(
            delegate(object o) {
                ((Cell)game).ShowHelpText(Strings.Help_X7C, 4000);
            }
        ));

        // These four clips are the ones End unloads. 06_info1 is played later by UpdateState.
        game.audioManager.LoadSoundScratch("Voice/Level13/13_intro");
        game.audioManager.LoadSoundScratch("Voice/Global/g_nanitename");
        game.audioManager.LoadSoundScratch("Voice/Level14/14_intro");
        game.audioManager.LoadSoundScratch("Voice/Level06/06_info1");

        // The panel textures must be loaded before BuildCutScene, which builds one widget box from
        // each.
        tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS10/CS10_PAGE01_PANEL01");
        tex_01_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS10/CS10_PAGE01_PANEL02");
        tex_01_03 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS10/CS10_PAGE01_PANEL03");
        
        BuildCutScene();
    }
 
    public override void InitializeHUD()
    {
        hudCancerDraw = true;
        hudCancerShowWinning = true;
        hudCancerBeingScored = true;
        cancerThresholdLose = 40000;
        cancerThresholdWin = 2000;
        cancerThresholdLosingRegion = 6000;
        cancerThresholdWinningRegion = 1000;
        cancerThresholdNearlyGone = 4000;
        cancerThresholdInvading = 9000;
        cancerThresholdOvergrown = 22000;
        cancerThresholdCritical = 32000;

        hudCircuitDraw = true;
        hudCircuitShowWinning = true;
        hudCircuitBeingScored = true;
        circuitThresholdLose = 20000;
        circuitThresholdWin = 2000;
        circuitThresholdNearlyGone = 4000;
        circuitThresholdInvading = 8000;
        circuitThresholdOvergrown = 10000;
        circuitThresholdCritical = 15000;
        circuitThresholdLosingRegion = 1000;
        circuitThresholdWinningRegion = 1000;
        // Counted from the board as it stands when the HUD is set up, so the success-line check in
        // UpdateState compares against the level as built.
        circuitInitialCount = game.gameReactor.model.CountCellsOfType((int)CellTypes.Circuit);

        // Counts seed cells that are not in the 0xFF111111 state that the seed-pod fill functions
        // use for plain filler, and adds 10. For example, 100 seed cells with 80 filler gives a
        // lose threshold of 30.
        seedThresholdLose = game.gameReactor.model.CountCellsOfType((int)CellTypes.Seed) -game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, unchecked((int)0xFF111111)) + 10;
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin = 25;
        seedThresholdLosingRegion = 0;
        seedThresholdWinningRegion = seedThresholdWin;
        hudSeedDraw = true;
        hudSeedShowWinning = true;
        hudSeedShowLosing = false;

        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        membraneThresholdWin = membraneThresholdStart;
        membraneThresholdWinningRegion = 0;
        membraneThresholdLose = 30000;
        membraneThresholdNearlyGone = 35000;
        membraneThresholdWeakened = 40000;
        membraneThresholdDamaged = 44000;
        membraneThresholdFine = 50000;
        membraneThresholdLosingRegion = 3000-3;
        hudMembraneDraw = true;

        // The cancer and seed HUD states are set to Won before base.InitializeHUD runs.
        hudCancerState = HUDState.Won;
        hudSeedState = HUDState.Won;

        base.InitializeHUD();
    }

    /// <summary>
    /// Resets the per-run fields so a restarted level repeats the same spawn schedule and success
    /// line.
    /// </summary>
    public override void Start(long now)
    {
        base.Start(now);
        //tools
        ((Cell)game).hasBuckyfiber = true;
        ((Cell)game).hasBullets = true;
        ((Cell)game).hasCutter = true;
        //modes
        hudCancerState = HUDState.Won;
        successLinePlayed = false;
        circuitZ = 0.78f;
        spawnCount = 0;
        // Undoes the longer pauses set by MessageReceived, so the first wave again waits 10000.
        spawnPauser.duration = 10000;
        game.GameState = GameState.Help;
        ((Cell)game).screenCurrent = CellScreens.Help;
    }
    /// <summary>
    /// Left empty so no music starts here. The intro script calls SetDefaultSong when gameplay
    /// begins.
    /// </summary>
    public override void StartMusic()
    {
    }
    public override void PlayIntro()
    {
        // CS10 is built in BuildCutScene during PreloadThreaded. Its last step adds introScript,
        // which continues the chain.
        game.processHost.Add(CS10);
    }

    #region Gameplay

    /// <summary>
    /// Draws nine jigs at once, each 5 cells higher in Y than the last, with turn points stepped by
    /// (5, 5, 0). The same args object is reused and only its two positions change on each pass.
    /// </summary>
    public void StartGameplay()
    {
        spawnCount = 0;

        int[] boardSize = game.BoardSize;
        EnemyNaniteJigArgs args = new EnemyNaniteJigArgs();
        args.spikeOnWire1Location = 0.4f;
        args.spikeOnWire1Direction = GDDirection.Down;            
        args.spikeOnWire2Location = 0.6f;
        args.spikeOnWire2Direction = GDDirection.Down;
   
        // On a 100-cube board the starts run from y 30 to y 70 at z 86, and the turn points run
        // from x 40 to x 80.
        Vector3 startPos = new Vector3(game.gameReactor.reactor.ReactionAreaStart.X + 10, boardSize[1] * 0.3f, boardSize[2] * 0.86f);
        Vector3 offsetVector = new Vector3(0f, 5f, 0f);
        Vector3 startTurnPos = new Vector3(boardSize[0] * 0.4f, boardSize[1] * 0.3f, boardSize[2] * 0.86f);
        Vector3 offsetTurnVector = new Vector3(5f, 5f, 0f);
        int jigLength = (int)(boardSize[1] * 0.12f);
        args.startOrientation = new Vector3(1f, 0f, 0f);
        args.turnOrientation = new Vector3(0f, -1f, 0f);
        args.jigLength = jigLength;
        for (int i=0; i<9; i++)
        {
            args.turnPosition = startTurnPos;
            args.startPos = startPos;
            CellEnemyNanite r = ((Cell)game).GetEnemyNanite();
            r.DrawAJig(args, true);
            r.Show();
            startPos += offsetVector;
            startTurnPos += offsetTurnVector;
        }
        //ASSERT: should be 9 enemies at this point
        InsulateCircuits();
    }

    /// <summary>
    /// Grows one jig from the far X edge of the reaction area, heading toward lower X, at the
    /// current circuitZ depth.
    /// </summary>
    public void SpawnEnemyWave()
    {
        int[] boardSize = game.BoardSize;
        int startX = game.gameReactor.reactor.ReactionAreaStart.X + 10;
        // spawnCount 0 gives +5, 1 gives 0 and 2 gives -5. On a board 100 high, wave 0 starts at y
        // 85 and wave 3 at y 70.
        int offsetStart = -(spawnCount - 1) * 5;
        int jiggerPosY = (int)(boardSize[1] * 0.8f + offsetStart);
        int jiggerPosZ = (int)(boardSize[2] * circuitZ);
        int direction;
        // direction is set to -1 here, so the start moves to ReactionAreaEnd.X - 1 and the start
        // orientation points along -X.
        direction = -1;
        if (direction == -1)
        {
            startX = game.gameReactor.reactor.ReactionAreaEnd.X - 1;
        }

        EnemyNaniteJigArgs args = new EnemyNaniteJigArgs();
        args.spikeOnWire1Location = 0.4f;
        args.spikeOnWire1Direction = GDDirection.Down;            
        args.spikeOnWire2Location = 0.6f;
        args.spikeOnWire2Direction = GDDirection.Down;
   
        Vector3 startPos = new Vector3(startX, jiggerPosY, jiggerPosZ);
        Vector3 offsetVector = new Vector3(0f, 5f, 0f);
        // Example with width 100, end X 99 and spawnCount 0: startX is 98 and the turn X is 98 -
        // 40 - 5 = 53.
        Vector3 startTurnPos = new Vector3(startX + direction * boardSize[0] * 0.4f - offsetStart, jiggerPosY, jiggerPosZ);
        Vector3 offsetTurnVector = new Vector3(5f * direction, 5f, 0f);
        int jigLength = (int)(boardSize[1] * 0.12f);
        args.startOrientation = new Vector3((float)direction, 0f, 0f);
        args.turnOrientation = new Vector3(0f, -1f, 0f);
        args.jigLength = jigLength;
        for (int i=0; i<1; i++)
        {
            GDUtils.Random(4);
            args.turnPosition = startTurnPos;
            args.startPos = startPos;
            CellEnemyNanite r = ((Cell)game).GetEnemyNanite();
            r.Show();
            r.GrowAJig(args);
            startPos += offsetVector;
            startTurnPos += offsetTurnVector;
        }
    }

    #endregion

    public void BuildCutScene()
    {
        // Runs on every call, so the screen starts fully black even when CS10 already exists.
        game.black.Alpha = 255;

        SEWidgetBox box1;
        SEWidgetBox box2;
        SEWidgetBox box3;
        // The cutscene is built only once. Later calls reuse the existing CS10 and its boxes.
        if (CS10 == null)
        {
            box1 = new SEWidgetBox(game.spriteBatch, tex_01_01);
            box1.Listeners.Add(game);
            box1.Extent = GetPanelExtentCentered(tex_01_01);
            box1.Layer = 1001;

            box2 = new SEWidgetBox(game.spriteBatch, tex_01_02);
            box2.Listeners.Add(game);
            box2.Extent = GetPanelExtentCentered(tex_01_02);
            box2.Layer = 1002;

            box3 = new SEWidgetBox(game.spriteBatch, tex_01_03);
            box3.Listeners.Add(game);
            box3.Extent = GetPanelExtentCentered(tex_01_03);
            // Layers 1001 to 1003 place each later panel above the earlier ones.
            box3.Layer = 1003;
            CS10 = new SEProcess();
            CS10.Type = 1;
            CS10.Add(new SEDelegator(
                delegate(object o) { 
                    game.GameState = GameState.Help;
                    ((Cell)game).screenCurrent = CellScreens.CS10;
                    voicePlaying = true;
                }
            ));
            CS10.Add(new SEDelegator(
                delegate(object o) { 
                    game.audioManager.Play("Voice/CS10/CS10");
                }
            ));
            // Panel timing: box1 fades in, box2 fades in as box1 fades out, box2 fades out slowly,
            // then box3 fades in and the subtitle appears 2000 later.
            CS10.Add(box1.GetFadeInScript(1500));
            CS10.Add(new SEPauser(1000));
            CS10.Add(box2.GetFadeInScript(500));
            CS10.Add(box1.GetFadeOutScript(500));
            CS10.Add(new SEPauser(2000));
            CS10.Add(box2.GetFadeOutScript(3000));
            CS10.Add(new SEPauser(4000));
            CS10.Add(box3.GetFadeInScript(500));
            CS10.Add(new SEPauser(2000)); // sync with cuttoff of speech
            CS10.Add(new SEDelegator(
                delegate(object o) { 
                    ((Cell)game).ShowSubtitle(Strings.CS10A, 4000);
                }
            ));
            CS10.Add(new SEPauser(3000));
            CS10.Add(box3.GetFadeOutScript(4000));
            CS10.Add(new SEPauser(8500));
            CS10.Add(new SEDelegator(
                delegate(object o) { 
                    // Last step of the cutscene, which hands control to the help and intro script.
                    game.processHost.Add(introScript);
                }
            ));
        }
    }

    public override void BuildLevel()
    {
        game.skybox = new SESkyBox(game.Content, "skyboxes\\Nowhere");
        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.0f,0.0f,0.1f,1f);
        ambientThrobColor = new Vector3(0.1f,0.1f,0.2f);
        whiteThrobColor = new Vector3(0.1f,0.1f,0.1f);
        ((Cell)game).LoadScreenMove(0.3f);
        
        int[] boardSize = game.BoardSize;
        // Board depth and width percentages below truncate to whole cells, because each step is
        // cast to int before it is multiplied.
        GDCell[][][] fastCells = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;

        //--- FLIPPERS ---

        GDShapeFlipperArgs flipperArgs = new GDShapeFlipperArgs();
        flipperArgs.startEllipsis.rShort = 5;
        flipperArgs.startEllipsis.rLong = 5;
        flipperArgs.startEllipsis.thickness = 2;
        flipperArgs.startEllipsis.longAxisOffset = 0;
        flipperArgs.startEllipsis.function = FillMembraneVertical;
        flipperArgs.distance = (int)(boardSize[1] * 1.2f);
        flipperArgs.offsetVector = new Vector3(7f, 7f, 0f);
        flipperArgs.functionOffsetAttenuation = new SEFunctionSine();
        ((SEFunctionSine)flipperArgs.functionOffsetAttenuation).Cycles = 3;
        flipperArgs.functionAttenuationLong = new SEFunctionLine();
        ((SEFunctionLine)flipperArgs.functionAttenuationLong).Start = 1;
        ((SEFunctionLine)flipperArgs.functionAttenuationLong).End = 0.6f;
        flipperArgs.functionAttenuationShort = new SEFunctionLine();
        ((SEFunctionLine)flipperArgs.functionAttenuationShort).Start = 1;
        ((SEFunctionLine)flipperArgs.functionAttenuationShort).End = 0.6f;
        // A 4 by 4 grid of 16 vertical membrane flippers. On a 100-wide board the X centres are 8,
        // 32, 56 and 80, each plus GDUtils.Random(10) jitter.
        float startX = boardSize[0] * 0.08f;
        float startZ = boardSize[2] * 0.08f;
        for (int x = 0; x < 4; x++)
        {
            for(int z = 0; z < 4 ; z++)
            {
                flipperArgs.startEllipsis.center = new GDVector3Int(
                    startX+x*(int)(boardSize[0]*0.24f)+GDUtils.Random(10),
                    0f,
                    startZ+z*(int)(boardSize[2]*0.24f)+GDUtils.Random(10));

                flipperArgs.startEllipsis.orientation = new Vector3(x*0.1f, 1, z*0.10f);
                flipperArgs.offsetVector = new Vector3(GDUtils.Random(11)-5,GDUtils.Random(11)-5,GDUtils.Random(11)-5);
                ((SEFunctionSine)flipperArgs.functionOffsetAttenuation).Cycles = 3+(GDUtils.Random(11)-5)*0.25f;
                GDUtils.DrawFlipper(flipperArgs);
            }
            ((Cell)game).LoadScreenMove(0.3f+0.1f*(x+1));
        }

        DrawBaseMembrane();
        
        // Each pod has its own fill function that reads its own centre field, so each centre is
        // assigned just before its FillEllipsoid call.
        seedPodCenter = new GDVector3Int(15, boardSize[1]-13, (int)(boardSize[2]* 0.55f));
        GDUtils.FillEllipsoid(FillSeedPod, seedPodCenter, 7, 7, 7);

        seedPodCenter2 = new GDVector3Int(boardSize[0]-22, boardSize[1]-17, 10);
        GDUtils.FillEllipsoid(FillSeedPod2, seedPodCenter2, 6, 6, 6);

        seedPodCenter3 = new GDVector3Int((int)(boardSize[0]* 0.85f), boardSize[1]-15, (int)(boardSize[2]* 0.5f));
        GDUtils.FillEllipsoid(FillSeedPod3, seedPodCenter3, 8, 8, 8);

        // Four small T-cell ellipsoids clustered near the back face (depth - 7), each centre and
        // radius jittered by GDUtils.Random, Random2 and Random3.
        GDVector3Int startOffset = new GDVector3Int(boardSize[0]/2, (int)(boardSize[1]*0.4f), boardSize[2]-7);
        for (int i=0; i<4; i++)
        {
            GDVector3Int localOffset = new GDVector3Int(GDUtils.Random()/25-2, GDUtils.Random2()/25-2, GDUtils.Random3()/25-2);
            GDUtils.FillEllipsoid(FillTCell, startOffset+localOffset, 2+GDUtils.Random()/33, 2+GDUtils.Random2()/33, 2+GDUtils.Random3()/33);
        }
        ((Cell)game).LoadScreenMove(1f);
    }

    /// <summary>
    /// Stacks wide horizontal membrane sheets centred just outside the board's low corner, with
    /// radii of 1.6 times the board size, then applies FillNull passes.
    /// </summary>
    public virtual void DrawBaseMembrane()
    {
        int[] boardSize = game.BoardSize;
        GDShapeFlipperArgs flipperArgs = new GDShapeFlipperArgs();
        flipperArgs.startEllipsis.center = new GDVector3Int((int)(boardSize[0]*-0.1f), (int)(boardSize[1]*-0.03f), (int)(boardSize[2]*-0.1f));
        flipperArgs.startEllipsis.rShort = (int)(boardSize[0] * 1.6f);
        flipperArgs.startEllipsis.rLong = (int)(boardSize[2] * 1.6f);
        flipperArgs.startEllipsis.thickness = 2;
        flipperArgs.startEllipsis.orientation = new Vector3(0f,1f,0f);
        flipperArgs.startEllipsis.longAxisOffset = 0;
        flipperArgs.startEllipsis.function = FillMembrane;

        flipperArgs.distance = (int)(boardSize[1] * 0.55f);
        flipperArgs.functionAttenuationLong = new SEFunctionLine();
        ((SEFunctionLine)flipperArgs.functionAttenuationLong).Start = 1;
        ((SEFunctionLine)flipperArgs.functionAttenuationLong).End = 0.02f;
        flipperArgs.functionAttenuationShort = new SEFunctionLine();
        ((SEFunctionLine)flipperArgs.functionAttenuationShort).Start = 1;
        ((SEFunctionLine)flipperArgs.functionAttenuationShort).End = 0.02f;
        Vector3 shift = new Vector3(1, 0, 1);        
        shift.Normalize();
        // The centre is converted to Vector3 so fractional diagonal steps can accumulate before
        // each conversion back to GDVector3Int.
        Vector3 startPos = (Vector3)flipperArgs.startEllipsis.center;
        Vector3 currentPos = startPos;
        int x = 3;
        for (int z=0; z<x; z++)
        {                
            currentPos += shift;
            flipperArgs.startEllipsis.center = new GDVector3Int(currentPos);
            GDUtils.DrawFlipper(flipperArgs);
        }
        // After the first loop, currentPos is start + 3*shift. Subtracting 3*shift - (0, 1, 0)
        // leaves start + (0, 1, 0), so the second row repeats the first row one cell higher.
        currentPos -= (shift*x-new Vector3(0,1,0));
        for (int z=0; z<x; z++)
        {                
            currentPos += shift;
            flipperArgs.startEllipsis.center = new GDVector3Int(currentPos);
            GDUtils.DrawFlipper(flipperArgs);
        }            
        currentPos = startPos;
        // The FillNull passes come after the membrane passes, so wherever they reach, FillNull is
        // the last function applied.
        flipperArgs.startEllipsis.function = FillNull;        
        flipperArgs.fill = true;
        flipperArgs.fillFunction = FillNull;
        flipperArgs.startEllipsis.center = new GDVector3Int(currentPos);
        GDUtils.DrawFlipper(flipperArgs);  
        // Covers the full width and depth for the lowest three Y layers.
        GDUtils.FillBox(FillNull, new GDVector3Int(0,0,0), new GDVector3Int(boardSize[0],3,boardSize[2]));
    }

    /// <summary>
    /// Tints the texture pixel at (x, z) by height. Each channel gets 3*y - 200 added and is
    /// clamped to 10..180. For example, R 150 at y 40 gives 70, and at y 10 it gives -20, which
    /// clamps to 10.
    /// </summary>
    public override void FillMembrane(GDCell cell)
    {
            // Color is a struct, so the changes below affect only this copy and leave
            // membranePixels untouched.
            Color pixel = membranePixels[cell.voxel.X,cell.voxel.Z];
            int upper = 180;
            int lower = 10;
            int newVal = pixel.R+(cell.voxel.Y)*3-200;
            if (newVal > upper) newVal = upper;
            if (newVal < lower) newVal = lower;
            pixel.R = (byte)(newVal);
            newVal = pixel.G+(cell.voxel.Y)*3-200;
            if (newVal > upper) newVal = upper;
            if (newVal < lower) newVal = lower;
            pixel.G = (byte)(newVal);
            newVal = pixel.B+(cell.voxel.Y)*3-200;
            if (newVal > upper) newVal = upper;
            if (newVal < lower) newVal = lower;
            pixel.B = (byte)(newVal);
            pixel.A = (byte)34;
            cell.cellType = (int)CellTypes.Membrane;
            cell.cellState = 0;
            // The packed tinted colour is stored both as the cell modifier and as the voxel
            // colour.
            cell.cellModifier = (int)pixel.PackedValue;
            cell.voxel.color = (int)pixel.PackedValue;
    }
    
    public void FillMembraneVertical(GDCell cell)
    {
            // Samples the texture on the vertical X/Y plane and shifts it by z/3 with integer
            // division, so z 7 shifts the sample by 2. The tint matches FillMembrane.
            Color pixel = membranePixels[cell.voxel.X + cell.voxel.Z/3, cell.voxel.Y];
            int upper = 180;
            int lower = 10;
            int newVal = pixel.R+(cell.voxel.Y)*3-200;
            if (newVal > upper) newVal = upper;
            if (newVal < lower) newVal = lower;
            pixel.R = (byte)(newVal);
            newVal = pixel.G+(cell.voxel.Y)*3-200;
            if (newVal > upper) newVal = upper;
            if (newVal < lower) newVal = lower;
            pixel.G = (byte)(newVal);
            newVal = pixel.B+(cell.voxel.Y)*3-200;
            if (newVal > upper) newVal = upper;
            if (newVal < lower) newVal = lower;
            pixel.B = (byte)(newVal);
            pixel.A = (byte)34;
            cell.cellType = (int)CellTypes.Membrane;
            cell.cellState = 0;
            cell.cellModifier = (int)pixel.PackedValue;
            cell.voxel.color = (int)pixel.PackedValue;
    }
    
    /// <summary>
    /// Every cell in the pod becomes Seed. Rounded distances 2 and 3 get chance 20 and distance 4
    /// gets 12; other distances keep chance 0. A cell becomes a marked seed (0xFF000000) when
    /// Random() falls below the chance, and plain filler (0xFF111111) otherwise.
    /// </summary>
    public virtual void FillSeedPod(GDCell cell)
    {
        float distance = (float)Math.Sqrt(
            (cell.voxel.X-seedPodCenter.X)*(cell.voxel.X-seedPodCenter.X)
            +(cell.voxel.Y-seedPodCenter.Y)*(cell.voxel.Y-seedPodCenter.Y)
            +(cell.voxel.Z-seedPodCenter.Z)*(cell.voxel.Z-seedPodCenter.Z));
        // Math.Round rounds halves to even, so a distance of 4.5 counts as 4 and 2.5 counts as 2.
        distance = (float)Math.Round(distance);
        int chance = 0;
        if (distance == 2.0f || distance == 3f)
        {
            chance = 20;
        }
        if (distance == 4f)
        {
            chance = 12;
        }

        int random = GDUtils.Random();
        if (random < chance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = unchecked((int)0xFF000000);
            cell.cellModifier = unchecked((int)0xFFFF0000);
            cell.voxel.color = cell.cellState;
            return;
        }

        cell.cellType = (int)CellTypes.Seed;
        cell.cellState = unchecked((int)0xFF111111);
        cell.cellModifier = unchecked((int)0xFF000000);
        cell.voxel.color = cell.cellState;
    }
    
    /// <summary>
    /// Same as FillSeedPod but around seedPodCenter2, and distance 5 also gets chance 12.
    /// </summary>
    public virtual void FillSeedPod2(GDCell cell)
    {
        float distance = (float)Math.Sqrt(
            (cell.voxel.X-seedPodCenter2.X)*(cell.voxel.X-seedPodCenter2.X)
            +(cell.voxel.Y-seedPodCenter2.Y)*(cell.voxel.Y-seedPodCenter2.Y)
            +(cell.voxel.Z-seedPodCenter2.Z)*(cell.voxel.Z-seedPodCenter2.Z));
        distance = (float)Math.Round(distance);
        int chance = 0;
        if (distance == 2.0f || distance == 3f)
        {
            chance = 20;
        }
        if (distance == 4f || distance == 5f)
        {
            chance = 12;
        }

        int random = GDUtils.Random();
        if (random < chance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = unchecked((int)0xFF000000);
            cell.cellModifier = unchecked((int)0xFFFF0000);
            cell.voxel.color = cell.cellState;
            return;
        }

        cell.cellType = (int)CellTypes.Seed;
        cell.cellState = unchecked((int)0xFF111111);
        cell.cellModifier = unchecked((int)0xFF000000);
        cell.voxel.color = cell.cellState;
    }
    
    /// <summary>
    /// Same as FillSeedPod2 but around seedPodCenter3.
    /// </summary>
    public virtual void FillSeedPod3(GDCell cell)
    {
        float distance = (float)Math.Sqrt(
            (cell.voxel.X-seedPodCenter3.X)*(cell.voxel.X-seedPodCenter3.X)
            +(cell.voxel.Y-seedPodCenter3.Y)*(cell.voxel.Y-seedPodCenter3.Y)
            +(cell.voxel.Z-seedPodCenter3.Z)*(cell.voxel.Z-seedPodCenter3.Z));
        distance = (float)Math.Round(distance);
        int chance = 0;
        if (distance == 2.0f || distance == 3f)
        {
            chance = 20;
        }
        if (distance == 4f || distance == 5f)
        {
            chance = 12;
        }

        int random = GDUtils.Random();
        if (random < chance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = unchecked((int)0xFF000000);
            cell.cellModifier = unchecked((int)0xFFFF0000);
            cell.voxel.color = cell.cellState;
            return;
        }

        cell.cellType = (int)CellTypes.Seed;
        cell.cellState = unchecked((int)0xFF111111);
        cell.cellModifier = unchecked((int)0xFF000000);
        cell.voxel.color = cell.cellState;
    }

    public override void UpdateState()
    {
        base.UpdateState();

        // No checks run while the help screen or cutscene is up.
        if (game.GameState == GameState.Help)
        {
            return;
        }
        // A missing membrane entry means none is counted, so the level is lost at once.
        if (!counts.ContainsKey((int)CellTypes.Membrane))
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;
            End();
        }
        else
        {
            // Missing counts are added as zero so the indexer lookups below find an entry.
            if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
            {
                counts.Add((int)CellTypes.JumpingCancer, 0);
            }
            if (!counts.ContainsKey((int)CellTypes.Seed))
            {
                counts.Add((int)CellTypes.Seed, 0);
            }
            if (!counts.ContainsKey((int)CellTypes.Circuit))
            {
                counts.Add((int)CellTypes.Circuit, 0);
            }
            // Example: with 12000 circuits at start, the line plays once the count drops below
            // 11000.
            if (!successLinePlayed && counts[(int)CellTypes.Circuit] < circuitInitialCount - 1000)
            {
                successLinePlayed = true;
                PlayScriptedLine("Voice/Level06/06_info1");                
            }
            // Loss checks come before the win check, so a tick that meets both a loss and the win
            // ends as lost.
            if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose)
            {
                DoneMessage = "LevelLost";
                CallData = CellLevelLostReason.MembraneFailed;
                End();
            }
            else if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
            {
                DoneMessage = "LevelLost";
                CallData = CellLevelLostReason.CancerOverrun;
                End();
            }
            else if (counts[(int)CellTypes.Circuit] >= circuitThresholdLose)
            {
                DoneMessage = "LevelLost";
                CallData = CellLevelLostReason.CircuitOverrun;
                End();
            }
            else if (counts[(int)CellTypes.Seed] <= seedThresholdWin && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin && counts[(int)CellTypes.Circuit] <= circuitThresholdWin)
            {
                DoneMessage = "LevelWon";
                CallData =  CellLevelWonReason.Lev13Done;
                End();
            }
        }
    }
    
    public override void End()
    {
        // Each script is removed only if the process host still holds it.
        if (game.processHost.Processables.Contains(introScript))
            game.processHost.Remove(introScript);
        if (game.processHost.Processables.Contains(delayedDialogue))
            game.processHost.Remove(delayedDialogue);
        if (game.processHost.Processables.Contains(gameScriptSpawn))
            game.processHost.Remove(gameScriptSpawn);
        // Unloads the same four clips that PreloadThreaded loaded.
        game.audioManager.UnloadSound("Voice/Level13/13_intro");
        game.audioManager.UnloadSound("Voice/Level14/14_intro");
        game.audioManager.UnloadSound("Voice/Global/g_nanitename");
        game.audioManager.UnloadSound("Voice/Level06/06_info1");
        base.End();
    }

    public override void MessageReceived(SEMessage message)
    {
        base.MessageReceived(message);
        switch (message.name)
        {
            case "SpawnAJig":
                // The wave is spawned first, then a delayed "FinishSpawningAJig" schedules the
                // next one.
                SpawnEnemyWave();
                SECore.SendMessageDelayed("FinishSpawningAJig", this);
                break;
            case "FinishSpawningAJig":
                // callData is cast to SEMessageSender, so this case expects that type there.
                SECore.messagePool.Return((SEMessageSender)message.callData);
                spawnCount++;
                if (spawnCount < 9)
                {
                    // The next wave waits 27000 plus GDUtils.Random(10000).
                    spawnPauser.duration = 25000 + 2000 + GDUtils.Random(10000);
                    // Keeps the script from being re-added after the level has ended.
                    if (!terminated)
                        game.processHost.Add(gameScriptSpawn);
                }
                else
                {
                    // circuitZ runs 0.78, 0.70, 0.62, 0.54, 0.46, 0.38 and 0.30, with nine waves
                    // at each depth. After nine waves at 0.30 the check fails and spawning stops,
                    // for 63 waves in all.
                    if (circuitZ > 0.37f)
                    {
                        spawnCount = 0;
                        circuitZ -= 0.08f;
                        spawnPauser.duration = 25000 + 2000 + GDUtils.Random(10000);
                        if (!terminated)
                            game.processHost.Add(gameScriptSpawn);
                    }
                }
                break;
        }
    }
}
