/*
 * Sets up and runs one level of a cell game. It carves a funnel of membrane cells from a texture,
 * places three rectangular seed-cell boxes along the funnel's axis, and guards each box with a
 * pair of enemy nanite jigs plus three spiked jigs placed by board fractions. Control flows from
 * PlayIntro through the CS11 cutscene process, which queues introScript, which calls StartGameplay
 * and starts delayedDialogue. StartGameplay launches three looping scripts that send RespawnJigs,
 * RespawnWalls and SpawnGerm messages back to this level; MessageReceived handles them and
 * re-queues each script with a new delay while terminated is false. The needJig and needWall flags
 * are the shared state: EnemyNaniteDone sets them, and the AddJig and AddWall methods clear them,
 * while UpdateState compares cell counts with the thresholds from InitializeHUD to end the level.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameOfDeath;
using System.Collections.Generic;
using SimpleEngine;
using CellGame.Resources;

public class CellLevel15 : CellLevel
{
    /// <summary>
    /// Sets the level's name, its HUD orders text and a base-class bud formation value; board and
    /// script building happen later in Preload, PreloadThreaded and BuildLevel.
    /// </summary>
    public CellLevel15(GDGame _game) : base(_game)
    {
        this.Name       = "Lev15";
        hudOrders       = CellGame.Resources.Strings.OrdersLev15;
        budFormationChance2 = 40;
    }

    #region File members
    /// <summary>
    /// Centers that FillSeedPod and FillSeedPodGerms measure each cell's distance from.
    /// </summary>
    GDVector3Int seedPodCenter;
    GDVector3Int seedPodCenterGerms;
    #endregion

    #region Public members
    /// <summary>
    /// Processes run by the game's processHost. introScript and CS11 are built in PreloadThreaded
    /// and BuildCutScene, and the respawn and germ pauser/script pairs in BuildScripts. Each pauser
    /// is the first step of its script, so changing a pauser's duration changes the wait before
    /// that script's message is sent.
    /// </summary>
    public SEProcess   introScript;
    public SEPauser    respawnPauser;
    public SEProcess   respawnJigsScript;
    public SEPauser    respawnWallsPauser;
    public SEProcess   respawnWallsScript;
    public SEPauser    spawnGermPauser;
    public SEProcess   spawnGermScript;
    public SEProcess   CS11;
    public SEProcess   delayedDialogue;
    #endregion

    #region Private members
    /// <summary>
    /// Cutscene panel images loaded from the scratch content manager in PreloadThreaded and handed
    /// to the CS11 panel widgets.
    /// </summary>
    private Texture2D tex_01_01;
    private Texture2D tex_01_02;
    /// <summary>
    /// Pixel colors of the funnel texture, indexed [x, y]; FillMembrane reads it, so Preload must
    /// run before BuildLevel draws the funnel.
    /// </summary>
    private Color[,] membranePixels;
    /// <summary>
    /// A needJig flag is true from when that jig reports EnemyNaniteDone until AddJigToBox regrows
    /// it. A needWall flag is true from when either jig of its box reports done until AddWall
    /// refills the box, and RespawnWalls refills a box only once both of its needJig flags are
    /// false again.
    /// </summary>
    private bool      needJig1A;
    private bool      needJig1B;
    private bool      needJig2A;
    private bool      needJig2B;
    private bool      needJig3A;
    private bool      needJig3B;
    private bool      needWall1;
    private bool      needWall2;
    private bool      needWall3;
    #endregion

    #region Private members
    /// <summary>
    /// Offset added to voxel X and Y to look up membranePixels, set in Preload so the texture sits
    /// centered on the board.
    /// </summary>
    private GDVector3Int funnelShift=new GDVector3Int();
    /// <summary>
    /// Geometry of the three boxes, computed in BuildLevel: center, half-extent vector (Diff),
    /// clipped start and end corners, and the half size the extents derive from. StartGameplay and
    /// AddJigToBox route the jigs around each box from these, and AddWall places the slabs at the
    /// start corners.
    /// </summary>
    private GDVector3Int wallCenter1;
    private GDVector3Int wallDiff1;
    private GDVector3Int wallStart1;
    private GDVector3Int wallEnd1;
    private int          halfWallSize1;
    private GDVector3Int wallCenter2;
    private GDVector3Int wallDiff2;
    private GDVector3Int wallStart2;
    private GDVector3Int wallEnd2;
    private int          halfWallSize2;
    private GDVector3Int wallCenter3;
    private GDVector3Int wallDiff3;
    private GDVector3Int wallStart3;
    private GDVector3Int wallEnd3;
    private int          halfWallSize3;
    /// <summary>
    /// One-layer slabs of seed cells, one per box, sized in BuildLevel to the box's X and Y span;
    /// AddWall composites them back into the board.
    /// </summary>
    private GDBrushModel wallBrush1;
    private GDBrushModel wallBrush2;
    private GDBrushModel wallBrush3;

    /// <summary>
    /// Funnel shape settings; BuildLevel fills them, draws the flipper, then reuses
    /// startEllipsis.center, orientation and rLong to place and size the boxes.
    /// </summary>
    private GDShapeFlipperArgs args=new GDShapeFlipperArgs();
    #endregion





    #region Methods
    /// <summary>
    /// Loads the funnel texture before the base preload and works out how far to shift voxel
    /// coordinates so the texture's middle lines up with the board's middle.
    /// </summary>
    public override void Preload()
    {
        membranePixels = GDUtils.LoadTextureData(@"Textures/funnel");
        // Half the size difference per axis. Example: a texture 300 pixels wide on a board 256
        // wide gives (300 - 256) / 2 = 22, so voxel X 0 reads pixel 22; a texture narrower than
        // the board gives a negative shift.
        funnelShift.X = (membranePixels.GetLength(0) - game.BoardSize[0]) / 2;
        funnelShift.Y = (membranePixels.GetLength(1) - game.BoardSize[1]) / 2;
        
        base.Preload();
    }

    /// <summary>
    /// Builds the intro and delayed dialogue processes, loads the two level voice lines and the
    /// cutscene textures, then builds the cutscene. The base version runs first.
    /// </summary>
    public override void PreloadThreaded()
    {
        base.PreloadThreaded();
        //Preload assets on this thread
        SEProcess fadeOutScript = game.black.GetFadeOutScript(1000);
        SEProcess titleScript = GetHelpTextScript(new string[] { Strings.Help_Lev15_A0 }, new Color[] { Color.LightYellow });

        // Series process whose steps run in order: show the title help text in the Help state,
        // return to Playing, wait 1000, start gameplay and the dialogue timer, then fade the black
        // overlay out. CS11 adds it to the processHost as its last step.
        this.introScript = new SEProcess();
        this.introScript.Type = SEProcessType.Series;

        // Switches to the Help screen and marks a voice as playing while the title text shows.
        this.introScript.Add(new SEDelegator(delegate (object o)
        {
            this.game.GameState = GameOfDeath.GameState.Help;
            ((Cell)this.game).screenCurrent = CellScreens.Help;

            this.voicePlaying = true;
        }));

        this.introScript.Add(titleScript);

        this.introScript.Add(new SEDelegator(delegate (object o)
        {
            // Marks the voice finished and sets voiceLastFinishTime 5000 past SECore.now, then
            // returns the level to Playing with its default song.
            this.voicePlaying       = false;
            this.voiceLastFinishTime = SECore.now + 5000;
            this.game.GameState     = GameOfDeath.GameState.Playing;
            ((Cell)this.game).screenCurrent = CellScreens.Playing;
            this.SetDefaultSong();
        }));

        this.introScript.Add(new SEPauser(1000));
        // The delegate reads this.delayedDialogue when it runs, not when it is created, so it sees
        // the process assigned below even though that assignment comes after this Add.
        this.introScript.Add(new SEDelegator(delegate (object o)
        {
            this.StartGameplay();
            this.game.processHost.Add(this.delayedDialogue);
        }));
        // The fade out runs last, after gameplay has started.
        this.introScript.Add(fadeOutScript);

        // Waits 3000, plays the intro line, waits 45000 more, then plays the info line.
        // introScript adds it when gameplay starts, and End removes it if the host still holds it.
        this.delayedDialogue = new SEProcess();
        this.delayedDialogue.Add(new SEPauser(3000));
        this.delayedDialogue.Add(new SEDelegator(delegate (object o)
        {
            this.PlayScriptedLine(@"Voice/Level15/15_intro");
        }));
        this.delayedDialogue.Add(new SEPauser(45000));
        this.delayedDialogue.Add(new SEDelegator(delegate (object o)
        {
            this.PlayScriptedLine(@"Voice/Level15/15_info1");
        }));

        // Both voice lines are loaded into scratch here and unloaded in End.
        game.audioManager.LoadSoundScratch(@"Voice/Level15/15_intro");
        game.audioManager.LoadSoundScratch(@"Voice/Level15/15_info1");

        // scene rendering
        this.tex_01_01 = SECore.contentScratch.Load<Texture2D>(@"Textures/Scenes/CS11/CS11_Page01_Panel01");
        this.tex_01_02 = SECore.contentScratch.Load<Texture2D>(@"Textures/Scenes/CS11/CS11_Page01_Panel02");

        // Must follow the texture loads above, since the panel widgets are built from tex_01_01
        // and tex_01_02.
        this.BuildCutScene();
    }
    
    /// <summary>
    /// Sets the HUD flags and the win and lose thresholds, then calls the base version. UpdateState
    /// compares cell counts with the membrane, cancer and circuit lose values and the seed, cancer
    /// and circuit win values set here.
    /// </summary>
    public override void InitializeHUD()
    {
        //Some defaults that may be overridden
        hudCircuitDrivesDynamicMusic    =false;

        cancerThresholdLose =40000;
        cancerThresholdWin  = 3000;
        cancerThresholdLosingRegion                  =4000;
        cancerThresholdWinningRegion                 =1000;
        
        cancerThresholdNearlyGone                    =5000;
        cancerThresholdInvading                      = 10000;
        cancerThresholdOvergrown                     =18000;
        cancerThresholdCritical                      =25000;
        hudCancerDraw=true;
        hudCancerShowWinning=true;
        hudCancerBeingScored=true;
        hudCircuitDraw=true;
        hudCircuitShowWinning=true;
        hudCircuitBeingScored=true;

        circuitThresholdLosingRegion                =400;
        circuitThresholdWinningRegion               =400;
        
        circuitThresholdLose=20000;
        circuitThresholdWin=2500;
        circuitThresholdNearlyGone         =4000;
        circuitThresholdInvading           =14000;
        circuitThresholdOvergrown          =16000;
        circuitThresholdCritical           =19000;

        seedThresholdLose=2000;
        // The seed start value equals the lose value of 2000.
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin=25;

        seedThresholdLosingRegion=0;

        hudSeedDraw=true;

        // Counts the membrane cells on the board when this runs, so it must come after the funnel
        // has been drawn; the win value sits one above that count.
        membraneThresholdStart      = this.game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        membraneThresholdWin        = membraneThresholdStart+1;

        membraneThresholdWinningRegion=0;
        hudMembraneDraw            =true;

        membraneThresholdLose      = 30000;
        membraneThresholdLosingRegion = 5000;

        membraneThresholdNearlyGone = 37000;
        membraneThresholdWeakened  = 42000;
        membraneThresholdDamaged   = 46000;
        membraneThresholdFine      = 50000;

        // Doesn't change
        hudCancerState = HUDState.Won;
        hudSeedState   = HUDState.Won;

        // Base runs after these values are set, so it sees this level's thresholds.
        base.InitializeHUD();
    }
    


    /// <summary>
    /// Runs the base start, grants the three tools, clears every need flag and restores the timer
    /// durations, then puts the game in the Help state. It uses the pausers that BuildScripts
    /// creates, so BuildLevel must have run first.
    /// </summary>
    public override void Start(long now)
    {
        base.Start(now);

        ((Cell)game).hasBuckyfiber        = true;
        ((Cell)game).hasBullets           = true;
        ((Cell)game).hasCutter            = true;

        // Cancer and seed are shown as won for this level; set after base.Start so these are the
        // values left once it returns.
        hudCancerState = HUDState.Won;
        hudSeedState = HUDState.Won;

        needJig1A = false;
        needJig1B = false;
        needJig2A = false;
        needJig2B = false;
        needJig3A = false;
        needJig3B = false;
        needWall1 = false;
        needWall2 = false;
        needWall3 = false;

        // Initial waits: 10000 before the first jig and wall respawn checks and 300 before the
        // first germ, replacing the 100 given in BuildScripts.
        this.respawnPauser.       duration = 10000;
        this.respawnWallsPauser.  duration = 10000;
        this.spawnGermPauser.     duration = 300;


        // The game stays in Help until introScript switches it to Playing; UpdateState returns
        // early while in Help.
        game.GameState = GameOfDeath.GameState.Help;
        ((Cell)game).screenCurrent = CellScreens.Help;
    }

    /// <summary>
    /// Does nothing; introScript calls SetDefaultSong once play resumes.
    /// </summary>
    public override void StartMusic() { }

    /// <summary>
    /// Starts the CS11 cutscene, which then chains into introScript.
    /// </summary>
    public override void PlayIntro()
    {
        this.game.processHost.Add(CS11);
    }




    /// <summary>
    /// Clears the need flags, starts the three looping scripts, draws two jigs around each box and
    /// three spiked jigs, then calls InsulateCircuits. The box jigs get names and this level as
    /// listener, so their EnemyNaniteDone messages drive respawning.
    /// </summary>
    public void StartGameplay()
    {
        //Spawn the boundary jigs and walls

        needJig1A = false;
        needJig1B = false;
        needJig2A = false;
        needJig2B = false;
        needJig3A = false;
        needJig3B = false;
        needWall1 = false;
        needWall2 = false;
        needWall3 = false;

        // Each script waits on its pauser and then sends its message to this level;
        // MessageReceived re-adds it, so these loops repeat until the level is terminated.
        this.game.processHost.Add(respawnJigsScript);
        this.game.processHost.Add(respawnWallsScript);
        this.game.processHost.Add(spawnGermScript);





        //Boundary bumper jig 1
        int[] board = game.BoardSize;
        // Jig column X, a quarter of the box width right of center. Example: wallCenter1.X 128 and
        // halfWallSize1 32 give 128 + 16 = 144.
        int jigCenterX = wallCenter1.X + halfWallSize1 / 2;
        CellLib.EnemyNaniteJigArgs eArgs = new CellLib.EnemyNaniteJigArgs();

        // Spike locations of -1 for the initial box jigs; the regrown jigs in AddJigToBox use 0.4
        // or 0.6.
        eArgs.spikeOnWire1Location = -1;
        eArgs.spikeOnWire2Location = -1;
        
        CellLib.CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
        enemy.Name = "Jig1A";
        enemy.Listeners.Add(this);
        
        // Jig A runs +Y from one cell inside the reaction area start, turns at the row just before
        // the box's start Y, and heads -X, with Z one above the box center's Z.
        eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, wallCenter1.Z + 1);
        eArgs.startOrientation = new Vector3(0, 1, 0);
        eArgs.turnPosition = new Vector3(jigCenterX, wallStart1.Y - 1, wallCenter1.Z + 1);
        eArgs.turnOrientation = new Vector3(-1, 0, 0);
        // Length reaches one column before the box's start X. Example: jigCenterX 144 and
        // wallStart1.X 80 give 144 - 79 = 65.
        eArgs.jigLength = jigCenterX - (wallStart1.X - 1);
        
        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        enemy = ((Cell)game).GetEnemyNanite();
        enemy.Name = "Jig1B";
        enemy.Listeners.Add(this);
        
        // Jig B mirrors A: it runs -Y from one cell inside the reaction area end, turns just past
        // the box's end Y and heads +X.
        eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, wallCenter1.Z + 1);
        eArgs.startOrientation = new Vector3(0, -1, 0);
        eArgs.turnPosition = new Vector3(jigCenterX, wallEnd1.Y + 1, wallCenter1.Z + 1);
        eArgs.turnOrientation = new Vector3(1, 0, 0);
        // Example: wallEnd1.X 176 and jigCenterX 144 give 177 - 144 = 33, ending one column past
        // the box's end X.
        eArgs.jigLength = wallEnd1.X + 1 - jigCenterX;
        
        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        //Boundary bumper jig 2
        jigCenterX = wallCenter2.X + halfWallSize2 / 2;
        // A new args object per box; within a box, B overwrites each position, orientation and
        // length field that A set.
        eArgs = new CellLib.EnemyNaniteJigArgs();

        eArgs.spikeOnWire1Location = -1;
        eArgs.spikeOnWire2Location = -1;
        
        enemy = ((Cell)game).GetEnemyNanite();
        enemy.Name = "Jig2A";
        enemy.Listeners.Add(this);
        
        eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, wallCenter2.Z + 1);
        eArgs.startOrientation = new Vector3(0, 1, 0);
        eArgs.turnPosition = new Vector3(jigCenterX, wallStart2.Y - 1, wallCenter2.Z + 1);
        eArgs.turnOrientation = new Vector3(-1, 0, 0);
        eArgs.jigLength = jigCenterX - (wallStart2.X - 1);
        
        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        enemy = ((Cell)game).GetEnemyNanite();
        enemy.Name = "Jig2B";
        enemy.Listeners.Add(this);
        
        eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, wallCenter2.Z + 1);
        eArgs.startOrientation = new Vector3(0, -1, 0);
        eArgs.turnPosition = new Vector3(jigCenterX, wallEnd2.Y + 1, wallCenter2.Z + 1);
        eArgs.turnOrientation = new Vector3(1, 0, 0);
        eArgs.jigLength = wallEnd2.X + 1 - jigCenterX;
        
        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        //Boundary bumper jig 3
        jigCenterX = wallCenter3.X + halfWallSize3 / 2;
        eArgs = new CellLib.EnemyNaniteJigArgs();

        eArgs.spikeOnWire1Location = -1;
        eArgs.spikeOnWire2Location = -1;
        
        enemy = ((Cell)game).GetEnemyNanite();
        enemy.Name = "Jig3A";
        enemy.Listeners.Add(this);
        
        eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, wallCenter3.Z + 1);
        eArgs.startOrientation = new Vector3(0, 1, 0);
        eArgs.turnPosition = new Vector3(jigCenterX, wallStart3.Y - 1, wallCenter3.Z + 1);
        eArgs.turnOrientation = new Vector3(-1, 0, 0);
        eArgs.jigLength = jigCenterX - (wallStart3.X - 1);
        
        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        enemy = ((Cell)game).GetEnemyNanite();
        enemy.Name = "Jig3B";
        enemy.Listeners.Add(this);
        
        eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, wallCenter3.Z + 1);
        eArgs.startOrientation = new Vector3(0, -1, 0);
        eArgs.turnPosition = new Vector3(jigCenterX, wallEnd3.Y + 1, wallCenter3.Z + 1);
        eArgs.turnOrientation = new Vector3(1, 0, 0);
        eArgs.jigLength = wallEnd3.X + 1 - jigCenterX;
        
        enemy.DrawAJig(eArgs, true);
        enemy.Show();
        


        // "spikes on wire"
        eArgs.spikeOnWire1Location = 0.4f;
        eArgs.spikeOnWire1Direction = GDDirection.Right;
        eArgs.spikeOnWire2Location = 0.4f;
        eArgs.spikeOnWire2Direction = GDDirection.Right;

        // These jigs reuse the last box's args object, with the spike settings above replacing its
        // -1 values, and they get no Name and no listener, so their completion matches no case in
        // MessageReceived.
        enemy = ((Cell)game).GetEnemyNanite();
        // The spiked jigs are placed by fractions of the board size, not by the boxes. Example on
        // a 256 board: this one starts at (51.2, 256, 51.2), runs -Y, turns at Y 102.4 toward +Z
        // and has length (int)25.6 = 25.
        eArgs.startPos               = new Vector3(board[0] * 0.2f, board[1], board[2] * 0.2f);
        eArgs.startOrientation       = new Vector3(0,-1 , 0);
        eArgs.turnPosition           = new Vector3(eArgs.startPos.X, board[1] * 0.4f, eArgs.startPos.Z);
        eArgs.turnOrientation        = new Vector3(0, 0, 1);
        eArgs.jigLength              = (int)(board[2] * 0.1f);

        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        eArgs.spikeOnWire1Direction = GDDirection.Front;
        eArgs.spikeOnWire2Direction = GDDirection.Front;

        enemy                        = ((Cell)game).GetEnemyNanite();
        // Starts at X 0, runs +X to 0.4 of the board width, then turns -Y; the next one starts at
        // another Y and Z and turns at 0.45.
        eArgs.startPos               = new Vector3(0                , board[1] * 0.35f, board[2] * 0.2f);
        eArgs.startOrientation       = new Vector3(1, 0, 0);
        eArgs.turnPosition           = new Vector3(board[0] * 0.4f  , eArgs.startPos.Y, eArgs.startPos.Z);
        eArgs.turnOrientation        = new Vector3(0, -1, 0);
        eArgs.jigLength              = (int)(board[1] * 0.1f);

        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        eArgs.spikeOnWire1Direction = GDDirection.Down;
        eArgs.spikeOnWire2Direction = GDDirection.Down;

        enemy                        = ((Cell)game).GetEnemyNanite();
        eArgs.startPos               = new Vector3(0                , board[1] * 0.3f, board[2] * 0.3f);
        eArgs.startOrientation       = new Vector3(1, 0, 0);
        eArgs.turnPosition           = new Vector3(board[0] * 0.45f  , eArgs.startPos.Y, eArgs.startPos.Z);
        eArgs.turnOrientation        = new Vector3(0, -1, 0);
        eArgs.jigLength              = (int)(board[1] * 0.1f);

        enemy.DrawAJig(eArgs, true);
        enemy.Show();

        InsulateCircuits();
    }


    /// <summary>
    /// Regrows at most one jig of box 1 per call. It picks side A or B with GDUtils.Random(2) and
    /// acts only if that side is needed, so when only B is missing and A is picked, nothing happens
    /// until a later RespawnJigs.
    /// </summary>
    public void AddJigToBox1()
    {
        int jigCenterX = wallCenter1.X + halfWallSize1 / 2;

        CellLib.EnemyNaniteJigArgs eArgs = new CellLib.EnemyNaniteJigArgs();
        eArgs.spikeOnWire1Location = 0.4f;
        eArgs.spikeOnWire2Location = 0.4f;

        int which = GDUtils.Random(2);

        if (which == 0 && needJig1A)
        {
            CellLib.CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            enemy.Name = "Jig1A";
            enemy.Listeners.Add(this);

            eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, wallCenter1.Z + 1);
            eArgs.startOrientation = new Vector3(0, 1, 0);
            eArgs.turnPosition = new Vector3(jigCenterX, wallStart1.Y - 1, wallCenter1.Z + 1);
            eArgs.turnOrientation = new Vector3(-1, 0, 0);
            eArgs.jigLength = jigCenterX - (wallStart1.X - 1);

            // Called with GrowAJig here, where StartGameplay calls DrawAJig; the geometry matches
            // the StartGameplay jigs for this box.
            enemy.GrowAJig(eArgs);
            enemy.Show();
            
            // Clearing the flag lets RespawnWalls consider box 1 again once B is also back.
            needJig1A = false;
        }

        if (which == 1 && needJig1B)
        {
            CellLib.CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            enemy.Name = "Jig1B";
            enemy.Listeners.Add(this);
            eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, wallCenter1.Z + 1);
            eArgs.startOrientation = new Vector3(0, -1, 0);
            eArgs.turnPosition = new Vector3(jigCenterX, wallEnd1.Y + 1, wallCenter1.Z + 1);
            eArgs.turnOrientation = new Vector3(1, 0, 0);
            eArgs.jigLength = wallEnd1.X + 1 - jigCenterX;
            enemy.GrowAJig(eArgs);
            enemy.Show();

            needJig1B = false;
        }
    }

    /// <summary>
    /// Same as AddJigToBox1 for box 2, with spikes at 0.6 on both wires.
    /// </summary>
    public void AddJigToBox2()
    {
        int jigCenterX = wallCenter2.X + halfWallSize2 / 2;

        CellLib.EnemyNaniteJigArgs eArgs = new CellLib.EnemyNaniteJigArgs();
        eArgs.spikeOnWire1Location = 0.6f;
        eArgs.spikeOnWire2Location = 0.6f;

        int which = GDUtils.Random(2);

        if (which == 0 && needJig2A)
        {
            CellLib.CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            enemy.Name = "Jig2A";
            enemy.Listeners.Add(this);

            eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, wallCenter2.Z + 1);
            eArgs.startOrientation = new Vector3(0, 1, 0);
            eArgs.turnPosition = new Vector3(jigCenterX, wallStart2.Y - 1, wallCenter2.Z + 1);
            eArgs.turnOrientation = new Vector3(-1, 0, 0);
            eArgs.jigLength = jigCenterX - (wallStart2.X - 1);

            enemy.GrowAJig(eArgs);
            enemy.Show();

            needJig2A = false;
        }

        if (which == 1 && needJig2B)
        {
            CellLib.CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            enemy.Name = "Jig2B";
            enemy.Listeners.Add(this);

            eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, wallCenter2.Z + 1);
            eArgs.startOrientation = new Vector3(0, -1, 0);
            eArgs.turnPosition = new Vector3(jigCenterX, wallEnd2.Y + 1, wallCenter2.Z + 1);
            eArgs.turnOrientation = new Vector3(1, 0, 0);
            eArgs.jigLength = wallEnd2.X + 1 - jigCenterX;

            enemy.GrowAJig(eArgs);
            enemy.Show();

            needJig2B = false;
        }
    }

    /// <summary>
    /// Same as AddJigToBox1 for box 3, also with spikes at 0.6.
    /// </summary>
    public void AddJigToBox3()
    {
        int jigCenterX = wallCenter3.X + halfWallSize3 / 2;

        CellLib.EnemyNaniteJigArgs eArgs = new CellLib.EnemyNaniteJigArgs();
        eArgs.spikeOnWire1Location = 0.6f;
        eArgs.spikeOnWire2Location = 0.6f;

        int which = GDUtils.Random(2);

        if (which == 0 && needJig3A)
        {
            CellLib.CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            enemy.Name = "Jig3A";
            enemy.Listeners.Add(this);

            eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, wallCenter3.Z + 1);
            eArgs.startOrientation = new Vector3(0, 1, 0);
            eArgs.turnPosition = new Vector3(jigCenterX, wallStart3.Y - 1, wallCenter3.Z + 1);
            eArgs.turnOrientation = new Vector3(-1, 0, 0);
            eArgs.jigLength = jigCenterX - (wallStart3.X - 1);

            enemy.GrowAJig(eArgs);
            enemy.Show();

            needJig3A = false;
        }

        if (which == 1 && needJig3B)
        {
            CellLib.CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            enemy.Name = "Jig3B";
            enemy.Listeners.Add(this);

            eArgs.startPos = new Vector3(jigCenterX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, wallCenter3.Z + 1);
            eArgs.startOrientation = new Vector3(0, -1, 0);
            eArgs.turnPosition = new Vector3(jigCenterX, wallEnd3.Y + 1, wallCenter3.Z + 1);
            eArgs.turnOrientation = new Vector3(1, 0, 0);
            eArgs.jigLength = wallEnd3.X + 1 - jigCenterX;

            enemy.GrowAJig(eArgs);
            enemy.Show();

            needJig3B = false;
        }
    }


    /// <summary>
    /// Stamps the box 1 slab back into the board and clears needWall1. BuildLevel sets the slab's
    /// brush center to (0, 0, 0), so Position places its first cell at wallStart1.
    /// </summary>
    public void AddWall1()
    {
        wallBrush1.Position = wallStart1;
        // Composited with Add, clipped to the reaction area shrunk by one cell on every side.
        GDUtils.gameReactor.model.CompositeBrushBufferedMaskedClipped(wallBrush1, GDRenderOperation.Add, 0, 1024, false, GDUtils.gameReactor.reactor.ReactionAreaStart + new GDVector3Int(1, 1, 1), GDUtils.gameReactor.reactor.ReactionAreaEnd - new GDVector3Int(1, 1, 1));
        needWall1 = false;
    }

    /// <summary>
    /// Same as AddWall1 for box 2.
    /// </summary>
    public void AddWall2()
    {
        wallBrush2.Position = wallStart2;
        GDUtils.gameReactor.model.CompositeBrushBufferedMaskedClipped(wallBrush2, GDRenderOperation.Add, 0, 1024, false, GDUtils.gameReactor.reactor.ReactionAreaStart + new GDVector3Int(1, 1, 1), GDUtils.gameReactor.reactor.ReactionAreaEnd - new GDVector3Int(1, 1, 1));
        needWall2 = false;
    }

    /// <summary>
    /// Same as AddWall1 for box 3.
    /// </summary>
    public void AddWall3()
    {
        wallBrush3.Position = wallStart3;
        GDUtils.gameReactor.model.CompositeBrushBufferedMaskedClipped(wallBrush3, GDRenderOperation.Add, 0, 1024, false, GDUtils.gameReactor.reactor.ReactionAreaStart + new GDVector3Int(1, 1, 1), GDUtils.gameReactor.reactor.ReactionAreaEnd - new GDVector3Int(1, 1, 1));
        needWall3 = false;
    }
    

    /// <summary>
    /// Makes the black overlay fully opaque and, on the first call only, builds the CS11 series
    /// process from two panel widgets; later calls keep the existing CS11.
    /// </summary>
    public void BuildCutScene()
    {
        game.black.Alpha = 0xFF;

        if (CS11 == null)
        {
            var page01Panel01 = new SEWidgetBox(game.spriteBatch, tex_01_01);
            page01Panel01.Listeners.Add(game);
            page01Panel01.Extent = GetPanelExtentCentered(tex_01_01);
            page01Panel01.Layer = 1001;

            var page01Panel02 = new SEWidgetBox(game.spriteBatch, tex_01_02);
            page01Panel02.Listeners.Add(game);
            page01Panel02.Extent = GetPanelExtentCentered(tex_01_02);
            page01Panel02.Layer = 1002;


            CS11 = new SEProcess();
            CS11.Type = SEProcessType.Series;
            // Switches to the CS11 screen in the Help state and marks voice playing; introScript's
            // second delegate later clears the flag and returns to Playing.
            CS11.Add(new SEDelegator(delegate(object o)
            {
                this.game.GameState = GameOfDeath.GameState.Help;
                ((Cell)this.game).screenCurrent = CellScreens.CS11;

                this.voicePlaying = true;
            }));
            CS11.Add(new SEDelegator(delegate(object o)
            {
                this.game.audioManager.Play(@"Voice/CS11/CS11");
            }));
            // Timeline after the voice starts: wait 1000, fade panel one in over 1000, wait 1000,
            // show the subtitle for 4000, wait 6500, crossfade to panel two over 500 each, wait
            // 5500, fade panel two out over 1000.
            CS11.Add(new SEPauser(1000));
            CS11.Add(page01Panel01.GetFadeInScript(1000));
            CS11.Add(new SEPauser(1000));
            CS11.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).ShowSubtitle(Strings.CS11A, 4000);
            }));
            CS11.Add(new SEPauser(6500));
            CS11.Add(page01Panel02.GetFadeInScript(500));
            CS11.Add(page01Panel01.GetFadeOutScript(500));
            CS11.Add(new SEPauser(5500));
            CS11.Add(page01Panel02.GetFadeOutScript(1000));
            // The last step hands off to introScript, which carries the level into play.
            CS11.Add(new SEDelegator(delegate(object o)
            {
                this.game.processHost.Add(this.introScript);
            }));
        }
    }


    /// <summary>
    /// Builds the timer scripts, skybox and lighting, draws the funnel membrane, then lays out
    /// three seed boxes along the funnel axis and prepares one refill slab per box, advancing the
    /// load screen between stages.
    /// </summary>
    public override void BuildLevel()
    {
        // Creates the pausers that Start later reconfigures.
        this.BuildScripts();

        game.skybox = new SESkyBox(((Game)game).Content, @"skyboxes\PreBrain");
        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.03f, 0.06f, 0.2f, 1); 
        // circuit great turns blue
        ambientThrobColor = new Vector3(0.1f, 0.15f, 0.25f);
        whiteThrobColor = new Vector3(0.1f, 0.1f, 0.1f);

        //Tell the facade how far it is to ready for the first show. Each subsequent loads will further advance the screen.
        ((Cell)game).LoadScreenMove(0.3f);

        // center holds the board size, not a midpoint; the code takes fractions of it.
        int[] center = game.BoardSize;




        #region Tonsil draw
        //Main funnel shape
        int     distance        = center[2];
        // The ellipse sits in the middle of X and Y at the far Z face. Example on a 256 board:
        // center (128, 128, 256), rShort (int)20.48 = 20, rLong (int)38.4 = 38.
        args.startEllipsis.center    = new GDVector3Int((int)(center[0] * 0.5f),  (int)(center[1] * 0.5f),  center[2]);
        args.startEllipsis.rShort    = (int)(center[0] * 0.08f);
        args.startEllipsis.rLong     = (int)(center[0] * 0.15f);
        args.startEllipsis.thickness = 3; // not used after lerping started
        // Pointing -Z, the flipper runs from the far face toward lower Z over a distance of board
        // Z plus 5.
        args.startEllipsis.orientation = new Vector3(0, 0, -1);
        args.startEllipsis.longAxisOffset = 0.0f;
        // FillMembrane colors each cell of the shape from the funnel texture.
        args.startEllipsis.function  = FillMembrane;
        args.distance                = distance + 5;

        args.startEllipsis.rLongFunction    = new SEFunctionSquishCylinder();
        args.startEllipsis.rShortFunction   = new SEFunctionSquishCylinder();

        SEFunctionSine squishSine;
        squishSine = new SEFunctionSine();
        squishSine.Cycles = 0.37f;
        squishSine.Coeff  = 4.3f;
        squishSine.Shift  = -1.7f;
        squishSine.C      = 3;

        // The same sine function attenuates both radii along the length.
        args.functionAttenuationLong  = squishSine;
        args.functionAttenuationShort = squishSine;

        //Render flipper
        GDUtils.DrawFlipper(args);
        #endregion

        ((Cell)game).LoadScreenMove(0.7f);



        //Prepare the circuit box pattern

        //Center of box 1
        Vector3 axis = args.startEllipsis.orientation;
        // Unit axis along the funnel; each box center is the ellipse center moved along it by a
        // fraction of the board's Z size.
        axis.Normalize();

        // Box 1 half size is 85% of rLong; rLong 38 gives (int)32.3 = 32.
        halfWallSize1 = (int)((float)args.startEllipsis.rLong * 0.85f);

        Vector3 tPosition;
        // Example on a 256 board: dist1 is 30.72, so the center moves from Z 256 to about 225.
        float   dist1      = center[2] * 0.12f;
        tPosition     =  args.startEllipsis.center + axis * dist1;

        wallCenter1   = new GDVector3Int(tPosition);

        // The box is 1.5 times wider in X than in Y and flat in Z. Example: half size 32 gives a
        // diff of about (48, 32, 0), so the corners come to about (80, 96, 225) and (176, 160,
        // 225).
        wallDiff1     = new GDVector3Int(halfWallSize1 * 1.5f, halfWallSize1, 0);

        wallStart1    = wallCenter1 - wallDiff1;
        wallEnd1      = wallCenter1 + wallDiff1;

        // Corners are passed through reactor.Clip before they are stored and used.
        wallStart1    = game.gameReactor.reactor.Clip(wallStart1);
        wallEnd1      = game.gameReactor.reactor.Clip(wallEnd1);

        // Fills the box with FillCicuitStructure from start to end, extending Z by 2 so the box is
        // three layers deep.
        GDUtils.FillBox(FillCicuitStructure,
                        new GDVector3Int(wallStart1.X, wallStart1.Y, wallStart1.Z), 
                        new GDVector3Int(wallEnd1.X, wallEnd1.Y, wallEnd1.Z + 2));


        ((Cell)game).LoadScreenMove(0.8f);




        //Center of box 2
        halfWallSize2 = (int)((float)args.startEllipsis.rLong * 0.9f);

        // Boxes 2 and 3 repeat the same steps further along the axis and larger: 90% of rLong at
        // 0.20 of Z, then 115% at 0.35.
        float   dist2      = center[2] * 0.20f;
        tPosition     =  args.startEllipsis.center + axis * dist2;

        wallCenter2   = new GDVector3Int(tPosition);

        wallDiff2     = new GDVector3Int(halfWallSize2 * 1.5f, halfWallSize2, 0);

        wallStart2    = wallCenter2 - wallDiff2;
        wallEnd2      = wallCenter2 + wallDiff2;

        wallStart2    = game.gameReactor.reactor.Clip(wallStart2);
        wallEnd2      = game.gameReactor.reactor.Clip(wallEnd2);

        GDUtils.FillBox(FillCicuitStructure,
                        new GDVector3Int(wallStart2.X, wallStart2.Y, wallStart2.Z), 
                        new GDVector3Int(wallEnd2.X, wallEnd2.Y, wallEnd2.Z + 2));


        ((Cell)game).LoadScreenMove(0.9f);

        //Center of box 3
        halfWallSize3 = (int)((float)args.startEllipsis.rLong * 1.15f);

        float   dist3      = center[2] * 0.35f;
        tPosition     =  args.startEllipsis.center + axis * dist3;

        wallCenter3   = new GDVector3Int(tPosition);

        wallDiff3     = new GDVector3Int(halfWallSize3 * 1.5f, halfWallSize3, 0);

        wallStart3    = wallCenter3 - wallDiff3;
        wallEnd3      = wallCenter3 + wallDiff3;

        wallStart3    = game.gameReactor.reactor.Clip(wallStart3);
        wallEnd3      = game.gameReactor.reactor.Clip(wallEnd3);

        GDUtils.FillBox(FillCicuitStructure,
                        new GDVector3Int(wallStart3.X, wallStart3.Y, wallStart3.Z), 
                        new GDVector3Int(wallEnd3.X, wallEnd3.Y, wallEnd3.Z + 2));





        


        // Slab template one cell deep covering the box's X and Y span inclusive; corners 80..176
        // and 96..160 give 97 by 65 by 1.
        int[,,] template1 = new int[wallEnd1.X - wallStart1.X + 1, wallEnd1.Y - wallStart1.Y + 1, 1];
        GDBrushData brushData = new GDBrushData(template1);
        wallBrush1               = new GDBrushModel(brushData);
        for (int i = 0; i < template1.GetLength(0); i++)
            for (int j = 0; j < template1.GetLength(1); j++)
                for (int k = 0; k < template1.GetLength(2); k++)
                {
                    // Each slab cell becomes a seed cell with the CircuitSeedEnd modifier and a
                    // fixed state and color value.
                    wallBrush1.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.Seed;
                    wallBrush1.BrushData.fastCells[i][j][k].cellState = -1862270977;
                    wallBrush1.BrushData.fastCells[i][j][k].cellModifier = (int)CellColors.CircuitSeedEnd;
                    wallBrush1.BrushData.fastCells[i][j][k].voxel.color = -1862270977;
                }
        // A zero center makes Position the slab's first corner in AddWall.
        wallBrush1.BrushData.Center = new GDVector3Int(0, 0, 0);

        int[,,] template2 = new int[wallEnd2.X - wallStart2.X + 1, wallEnd2.Y - wallStart2.Y + 1, 1];
        brushData = new GDBrushData(template2);
        wallBrush2               = new GDBrushModel(brushData);
        for (int i = 0; i < template2.GetLength(0); i++)
            for (int j = 0; j < template2.GetLength(1); j++)
                for (int k = 0; k < template2.GetLength(2); k++)
                {
                    wallBrush2.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.Seed;
                    wallBrush2.BrushData.fastCells[i][j][k].cellState = -1862270977;
                    wallBrush2.BrushData.fastCells[i][j][k].cellModifier = (int)CellColors.CircuitSeedEnd;
                    wallBrush2.BrushData.fastCells[i][j][k].voxel.color = -1862270977;
                }
        wallBrush2.BrushData.Center = new GDVector3Int(0, 0, 0);

        int[,,] template3 = new int[wallEnd3.X - wallStart3.X + 1, wallEnd3.Y - wallStart3.Y + 1, 1];
        brushData = new GDBrushData(template3);
        wallBrush3               = new GDBrushModel(brushData);
        for (int i = 0; i < template3.GetLength(0); i++)
            for (int j = 0; j < template3.GetLength(1); j++)
                for (int k = 0; k < template3.GetLength(2); k++)
                {
                    wallBrush3.BrushData.fastCells[i][j][k].cellType = (int)CellTypes.Seed;
                    wallBrush3.BrushData.fastCells[i][j][k].cellState = -1862270977;
                    wallBrush3.BrushData.fastCells[i][j][k].cellModifier = (int)CellColors.CircuitSeedEnd;
                    wallBrush3.BrushData.fastCells[i][j][k].voxel.color = -1862270977;
                }
        wallBrush3.BrushData.Center = new GDVector3Int(0, 0, 0);

        ((Cell)game).LoadScreenMove(1);
    }

    /// <summary>
    /// Creates three two-step processes, each a pauser followed by a message sender aimed at this
    /// level. The senders fire RespawnJigs, RespawnWalls and SpawnGerm; MessageReceived handles
    /// them and re-adds the process after changing its pauser duration.
    /// </summary>
    public void BuildScripts()
    {
        //Walls and jigs come back in a mixed order...
        respawnPauser                   = new SEPauser(10000);
        respawnJigsScript               = new SEProcess();
        respawnJigsScript.Add(respawnPauser);
        respawnJigsScript.Add(new SEMessageSender(this, "RespawnJigs"));

        respawnWallsPauser              = new SEPauser(10000);
        respawnWallsScript              = new SEProcess();
        respawnWallsScript.Add(respawnWallsPauser);
        respawnWallsScript.Add(new SEMessageSender(this, "RespawnWalls"));

        // The 100 here is replaced by 300 in Start.
        spawnGermPauser                 = new SEPauser(100);
        spawnGermScript                 = new SEProcess();
        spawnGermScript.Add(spawnGermPauser);
        spawnGermScript.Add(new SEMessageSender(this, "SpawnGerm"));
    }



    /// <summary>
    /// Membrane fill callback for the funnel flipper: looks up the cell's texture pixel through
    /// funnelShift, forces its alpha to 34, and stores the packed color as both modifier and voxel
    /// color with state 0. Voxel X and Y plus the shift must fall inside the texture, or the array
    /// read throws.
    /// </summary>
    public override void FillMembrane(GDCell cell)
    {
        Color pixel = membranePixels[cell.voxel.X + funnelShift.X, cell.voxel.Y + funnelShift.Y];
        pixel.A = 34;

        cell.cellType    = (int)CellTypes.Membrane;
        cell.cellState = 0;
        cell.cellModifier = (int)pixel.PackedValue;
        cell.voxel.color = (int)pixel.PackedValue;
    }

    /// <summary>
    /// Seed fill that makes a speckled shell around seedPodCenter. The rounded distance picks a
    /// likelihood: 6 for radius 2 or 3, 3 for radius 4, 0 for any other. A GDUtils.Random() value
    /// below it gives one colored state and modifier, anything else the dark state with a black
    /// modifier; both branches keep type Seed and copy the state into the voxel color.
    /// </summary>
    public virtual void FillSeedPod(GDCell cell)
    {
        float radius = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X) +
                                     (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y) +
                                     (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));
        // Example: offset (2, 2, 1) gives sqrt(9) = 3, likelihood 6; offset (3, 2, 1) gives
        // sqrt(14), about 3.74, rounded to 4, likelihood 3.
        radius = (float)Math.Round(radius);
        float likelihood = 0;
        if (radius == 2 || radius == 3)
            likelihood = 6;
        if (radius == 4)
            likelihood = 3;

        int rgen = GDUtils.Random();
        if (rgen < likelihood)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = unchecked((int)0xff440044);
            cell.cellModifier = unchecked((int)0xffff00ff);
            cell.voxel.color = cell.cellState;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = unchecked((int)0xff111111); // dk dk gray
            cell.cellModifier = unchecked((int)0xff000000);
            cell.voxel.color = cell.cellState;
        }
    }

    /// <summary>
    /// Same shell scheme around seedPodCenterGerms, with likelihood 100 for radius 2 or 3 and 50
    /// for radius 4, and a different colored state and modifier.
    /// </summary>
    public virtual void FillSeedPodGerms(GDCell cell)
    {
        float radius = (float)Math.Sqrt((cell.voxel.X - seedPodCenterGerms.X) * (cell.voxel.X - seedPodCenterGerms.X) +
                                     (cell.voxel.Y - seedPodCenterGerms.Y) * (cell.voxel.Y - seedPodCenterGerms.Y) +
                                     (cell.voxel.Z - seedPodCenterGerms.Z) * (cell.voxel.Z - seedPodCenterGerms.Z));
        radius = (float)Math.Round(radius);
        float likelihood = 0;
        if (radius == 2 || radius == 3)
            likelihood = 100;
        if (radius == 4)
            likelihood = 50;

        int rgen = GDUtils.Random();
        if (rgen < likelihood)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = unchecked((int)0xff000000);
            cell.cellModifier = unchecked((int)0xffff0000);
            cell.voxel.color = cell.cellState;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = unchecked((int)0xff111111); // dk dk gray
            cell.cellModifier = unchecked((int)0xff000000);
            cell.voxel.color = cell.cellState;
        }
    }







    /// <summary>
    /// Ends the level once a lose or win condition holds. A missing membrane count loses first,
    /// missing counts for the other types are filled with zero, then the membrane, cancer and
    /// circuit lose checks run before the win check, so an update that meets both a lose and the
    /// win conditions ends as lost.
    /// </summary>
    public override void UpdateState()
    {
        //Always do base version
        base.UpdateState();
        
        // No checks while the help or cutscene screens hold the game in Help.
        if (game.GameState == GameOfDeath.GameState.Help) return;

        // No membrane entry at all is counted as total membrane loss.
        if (!counts.ContainsKey((int)CellTypes.Membrane))
        {
            DoneMessage  = "LevelLost";
            this.CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }

        // Zero entries keep the indexing below from throwing when a cell type is absent; an absent
        // type counts as zero for both lose and win.
        if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
        {
            counts.Add((int)CellTypes.JumpingCancer, 0);
        }
        if (!counts.ContainsKey((int)CellTypes.Circuit))
        {
            counts.Add((int)CellTypes.Circuit, 0);
        }
        if (!counts.ContainsKey((int)CellTypes.Seed))
        {
            counts.Add((int)CellTypes.Seed, 0);
        }

        // Membrane at or below 30000 cells loses.
        if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose) //Membrane lose
        {
            DoneMessage             = "LevelLost";
            this.CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }

        if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose) //Cancer lose
        {
            DoneMessage              = "LevelLost";
            this.CallData = CellLevelLostReason.CancerOverrun;
            End();
            return;
        }

        if (counts[(int)CellTypes.Circuit] >= circuitThresholdLose) //Circuit lose
        {
            DoneMessage              = "LevelLost";
            this.CallData = CellLevelLostReason.CircuitOverrun;
            End();
            return;
        }

        // Win needs all three at or under their limits. Example: seed 20 of 25, cancer 2900 of
        // 3000 and circuit 2500 of 2500 win; circuit 2501 does not.
        if (counts[(int)CellTypes.Seed] <= seedThresholdWin
         && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin
         && counts[(int)CellTypes.Circuit] <= circuitThresholdWin) //Win level
        {
            DoneMessage = "LevelWon";
            this.CallData = CellLevelWonReason.Lev15Done;
            this.End();
        }
    }


    /// <summary>
    /// Removes each of this level's processes that the host still holds, unloads the two voice
    /// lines loaded in PreloadThreaded, then runs the base end. The Finish message handlers re-add
    /// a script only while terminated is false.
    /// </summary>
    public override void End()
    {
        // The Contains check means Remove is called only for processes the host holds.
        if (game.processHost.Processables.Contains(introScript))
            game.processHost.Remove(introScript);

        if (game.processHost.Processables.Contains(delayedDialogue))
            game.processHost.Remove(delayedDialogue);
        if (game.processHost.Processables.Contains(respawnJigsScript))
            game.processHost.Remove(respawnJigsScript);
        if (game.processHost.Processables.Contains(respawnWallsScript))
            game.processHost.Remove(respawnWallsScript);
        if (game.processHost.Processables.Contains(spawnGermScript))
            game.processHost.Remove(spawnGermScript);

        game.audioManager.UnloadSound(@"Voice/Level15/15_intro");
        game.audioManager.UnloadSound(@"Voice/Level15/15_info1");

        base.End();
    }



    public override void MessageReceived(SEMessage message)
    {
        // Base handling runs first for every message, then this level's cases.
        base.MessageReceived(message);

        switch (message.name)
        {
            default:
                break;
            case "RespawnJigs":
            {
                //Build a random jig
                int rand = GDUtils.Random(3);

                // One box is chosen with GDUtils.Random(3) per message; if that box needs nothing,
                // this round does nothing even when another box does.
                if (rand == 0)
                    if (needJig1A || needJig1B)
                        AddJigToBox1();
                if (rand == 1)
                    if (needJig2A || needJig2B)
                        AddJigToBox2();
                if (rand == 2)
                    if (needJig3A || needJig3B)
                        AddJigToBox3();

                // Sends the finish message after a delay; its handler returns the sender to the
                // pool and re-queues the script.
                SECore.SendMessageDelayed("FinishRespawningJigs", this);
                break;
            }
            
            case "FinishRespawningJigs":
            {
                // message.callData holds the SEMessageSender that fired, returned to the pool
                // here.
                SECore.messagePool.Return((SEMessageSender)message.callData);
                // The next wait is 8000 plus GDUtils.Random(6000), replacing the 10000 set in
                // Start.
                respawnPauser.duration = 8000 + GDUtils.Random(6000);
                // Re-adding the script starts the loop again; once terminated is true the loop
                // stops.
                if (!terminated)
                    game.processHost.Add(respawnJigsScript);
                break;
            }

            case "RespawnWalls":
            {
                //Fill a random wall
                int rand = GDUtils.Random(3);

                // A box's wall is refilled only when it is flagged and both of its jigs have been
                // regrown.
                if (rand == 0)
                    if (needWall1 && !needJig1A && !needJig1B)
                        AddWall1();
                if (rand == 1)
                    if (needWall2 && !needJig2A && !needJig2B)
                        AddWall2();
                if (rand == 2)
                    if (needWall3 && !needJig3A && !needJig3B)
                        AddWall3();

                SECore.SendMessageDelayed("FinishRespawningWalls", this);
                break;
            } 

            case "FinishRespawningWalls":
            {
                SECore.messagePool.Return((SEMessageSender)message.callData);
                respawnWallsPauser.duration = 8000 + GDUtils.Random(6000);
                if (!terminated)
                    game.processHost.Add(respawnWallsScript);
                break;
            }

            // Only jigs with one of the six box names set flags; a done jig flags its own slot and
            // its box's wall.
            case "EnemyNaniteDone":
            {
                switch (message.from.Name)
                {
                    case "Jig1A":
                    {
                        needJig1A = true;
                        needWall1 = true;
                        break;
                    }

                    case "Jig1B":
                    {
                        needJig1B = true;
                        needWall1 = true;
                        break;
                    }

                    case "Jig2A":
                    {
                        needJig2A = true;
                        needWall2 = true;
                        break;
                    }

                    case "Jig2B":
                    {
                        needJig2B = true;
                        needWall2 = true;
                        break;
                    }

                    case "Jig3A":
                    {
                        needJig3A = true;
                        needWall3 = true;
                        break;
                    }

                    case "Jig3B":
                    {
                        needJig3B = true;
                        needWall3 = true;
                        break;
                    }
                }
                break;
            }

            // Spawns one germ now and schedules the finish step that re-queues the germ timer.
            case "SpawnGerm":
            {
                SpawnRandomGerm();
                SECore.SendMessageDelayed("FinishSpawningGerm", this);
                break;
            }

            case "FinishSpawningGerm":
            {
                SECore.messagePool.Return((SEMessageSender)message.callData);
                // The next germ wait is 4000 plus 80 times GDUtils.Random().
                spawnGermPauser.duration = 4000 + GDUtils.Random() * 80;
                if (!terminated)
                    game.processHost.Add(spawnGermScript);
                break;
            }
        }
    }



    /// <summary>
    /// Spawns a germ at Z 1 at a random X and Y inside the reaction area, passing a second vector
    /// of 5 minus Random2()/10, 5 minus Random3()/10, and 8.
    /// </summary>
    public void SpawnRandomGerm()
    {
        // The random range is the area width minus 20, shifted 10 in from the start. Example: area
        // X 0..256 gives GDUtils.Random(236) + 10, so a result in 0..235 lands between 10 and 245,
        // at least 10 cells from each edge.
        int randX = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.X - game.gameReactor.reactor.ReactionAreaStart.X - 20) + game.gameReactor.reactor.ReactionAreaStart.X + 10;
        int randY = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Y - game.gameReactor.reactor.ReactionAreaStart.Y - 20) + game.gameReactor.reactor.ReactionAreaStart.Y + 10;
        Vector3 loc = new Vector3(randX, randY, 1);
        ((Cell)game).SpawnGerm(loc, new Vector3(5 - GDUtils.Random2() / 10f, 5 - GDUtils.Random3() / 10f, 8));
    }
    #endregion
}
