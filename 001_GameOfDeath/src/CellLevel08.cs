/*
 * Sets up and runs one level of the cell game: a membrane tube holding three circuit boxes wired
 * up by nanite jigs, three extra tubes, a small seed pod and a larger germ pod, then a
 * germ-spawning loop and per-frame win/loss checks. PreloadThreaded loads the cutscene panels and
 * builds both CS07 and introScript. PlayIntro queues CS07, whose last step queues introScript;
 * introScript pauses play for the tutorial, resumes it, and queues gameScriptSpawn, which only
 * BuildScripts (called from BuildLevel) creates. The spawn loop runs through MessageReceived,
 * shortening the spawn pause and re-queuing the same script until the level is terminated.
 * UpdateState compares cell counts with the thresholds set in InitializeHUD, and End removes the
 * level's scripts and voice clip.
 */
using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SimpleEngine;

using GameOfDeath;

using CellGame;
using CellLib;


/// <summary>
/// Overrides on CellLevel for this level; game is cast to Cell wherever Cell-only members such as
/// screenCurrent, ShowSubtitle or SpawnGerm are needed.
/// </summary>
public class CellLevel08 : CellLevel
{
    /// <summary>
    /// Center of the small seed pod, kept as a field because FillSeedPod runs once per cell inside
    /// FillEllipsoid and measures each cell's distance from it, so it must be assigned before that
    /// fill.
    /// </summary>
    private GDVector3Int seedPodCenter;
    /// <summary>
    /// Center of the germ pod, read by FillSeedPodGerms in the same way and assigned just before
    /// its fill.
    /// </summary>
    private GDVector3Int seedPodCenterGerms;

    /// <summary>
    /// Tutorial and hint sequence, queued by the final step of CS07; End removes it from the
    /// process host if it is still there.
    /// </summary>
    public SEProcess introScript;
    /// <summary>
    /// Cutscene process; BuildCutScene returns early once it is non-null, so it is built only once.
    /// </summary>
    public SEProcess CS07;

    /// <summary>
    /// Spawn loop: a pause, then a "SpawnAGerm" message to this level; MessageReceived re-queues it
    /// after each spawn.
    /// </summary>
    public SEProcess gameScriptSpawn;

    /// <summary>
    /// Shared with gameScriptSpawn; MessageReceived rewrites its duration after every spawn, and
    /// because the same process is queued again, the new value governs the next wait.
    /// </summary>
    private SEPauser spawnPauser;
    /// <summary>
    /// Fixed part of the spawn delay, counted down by one per spawn until it reaches zero.
    /// </summary>
    private int spawnFixedDelay;

    private Texture2D tex_01_01;
    private Texture2D tex_02_01;
    private Texture2D tex_03_01;
    private Texture2D tex_04_01;
    private Texture2D tex_04_02;
    private Texture2D tex_05_01;
    private Texture2D tex_05_02;

    /// <summary>
    /// Pixel data sampled by FillMembrane to tint each membrane cell.
    /// </summary>
    private Color[,] limbicPixels;

    /// <summary>
    /// Fixes the level name, orders text and level tuning values, and stops the circuit HUD from
    /// driving dynamic music.
    /// </summary>
    public CellLevel08(GDGame _game)
        : base(_game)
    {
        this.Name = "Lev08";

        hudOrders = CellGame.Resources.Strings.OrdersLev08;

        budFormationChance2 = 25;

        cancerInitialSproutChance2 = 88;

        hudCircuitDrivesDynamicMusic = false;
    }

    public override void Preload()
    {
        // Loaded before base.Preload because FillMembrane reads this array, so it has to exist
        // before any membrane is filled.
        limbicPixels = GDUtils.LoadTextureData("Textures/BrownGround");

        base.Preload();
    }

    public override void PreloadThreaded()
    {
        base.PreloadThreaded();

        // Panels go into the scratch content manager and must be loaded before BuildCutScene,
        // which reads their widths.
        tex_01_01 = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS07/CS07_Page01_Panel01");
        tex_02_01 = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS07/CS07_Page02_Panel01");
        tex_03_01 = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS07/CS07_Page03_Panel01");
        tex_04_01 = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS07/CS07_Page04_Panel01");
        tex_04_02 = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS07/CS07_Page04_Panel02");
        tex_05_01 = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS07/CS07_Page05_Panel01");
        tex_05_02 = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS07/CS07_Page05_Panel02");

        // Built here, after the textures load; it also sets the black overlay fully opaque, which
        // the fade script below later clears.
        BuildCutScene();

        // fade script
        SEProcess fadeScript = game.black.GetFadeOutScript(1000);

        Texture2D tutTex = SimpleEngine.SECore.contentScratch.Load<Texture2D>("Textures/Tutorials/Tutorial_Lev08");
        SEWidgetBox tutImage = new SEWidgetBox(game.spriteBatch, tutTex);
        tutImage.Listeners.Add(game);
        // Scales the tutorial image to the screen height minus 120. Example: screen height 720,
        // texture 1600x1200 gives boxScale 600/1200 = 0.5, so an 800x600 box centered on
        // screenCenter.
        float boxScale = (float)(game.screenHeight - 120) / (float)(tutTex.Height);
        tutImage.Extent = new Rectangle(screenCenter.X - (int)(boxScale * (float)(tutTex.Width)) / 2, screenCenter.Y - (int)(boxScale * (float)(tutTex.Height)) / 2, (int)(boxScale * (float)(tutTex.Width)), (int)(boxScale * (float)(tutTex.Height)));

        // The "Okay" label sits 26 below the image and starts at alpha 0, so only the show
        // script's fade makes it visible.
        SEWidgetText okayText = new SEWidgetText(game.spriteBatch, ((Cell)game).uiFontSmallTitle);
        okayText.Listeners.Add(game);
        okayText.Text = CellGame.Resources.Strings.Okay;
        okayText.Color = Color.Red;
        okayText.Center = new Vector2((float)(screenCenter.X), (float)(tutImage.Extent.Bottom + 26));
        okayText.Alpha = 0;

        // Each label is placed with GetMappedPoint from a point pair, the box extent and boxScale,
        // so the labels track the box when it is rescaled.
        SEWidgetText helpVisualAmount = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Lev08_Nano_Amount, GetMappedPoint(293, 231, tutImage.Extent, boxScale), GDDirection.Right, tutImage.Extent);
        SEWidgetText helpVisualWin = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Lev08_Nano_Win, GetMappedPoint(99, 285, tutImage.Extent, boxScale), GDDirection.Left, tutImage.Extent);
        SEWidgetText helpVisualBarrier = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Lev08_Barrier, GetMappedPoint(292, 382, tutImage.Extent, boxScale), GDDirection.Up, tutImage.Extent);
        SEWidgetText helpVisualTubules = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Lev08_Tubules, GetMappedPoint(229, 737, tutImage.Extent, boxScale), GDDirection.Left, tutImage.Extent);
        SEWidgetText helpVisualNano = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Lev08_Nano, GetMappedPoint(949, 558, tutImage.Extent, boxScale), GDDirection.Right, tutImage.Extent);

        // One fade time is shared by every tutorial element, so they appear and disappear
        // together.
        int displayFadeTime = 500;

        // All fade-ins are bundled into one process with an SEProcessSynchronizerStatic processor,
        // so introScript adds the whole set as a single step.
        SEProcess showTutorialScript = new SEProcess();
        showTutorialScript.Processor = new SEProcessSynchronizerStatic();
        showTutorialScript.Add(tutImage.GetFadeInScript(displayFadeTime));
        showTutorialScript.Add(okayText.GetFadeInScript(displayFadeTime));
        showTutorialScript.Add(helpVisualAmount.GetFadeInScript(displayFadeTime));
        showTutorialScript.Add(helpVisualWin.GetFadeInScript(displayFadeTime));
        showTutorialScript.Add(helpVisualBarrier.GetFadeInScript(displayFadeTime));
        showTutorialScript.Add(helpVisualTubules.GetFadeInScript(displayFadeTime));
        showTutorialScript.Add(helpVisualNano.GetFadeInScript(displayFadeTime));

        // Mirror of the show script, fading every element back out as one step once the player
        // confirms.
        SEProcess hideTutorialScript = new SEProcess();
        hideTutorialScript.Processor = new SEProcessSynchronizerStatic();
        hideTutorialScript.Add(tutImage.GetFadeOutScript(displayFadeTime));
        hideTutorialScript.Add(okayText.GetFadeOutScript(displayFadeTime));
        hideTutorialScript.Add(helpVisualAmount.GetFadeOutScript(displayFadeTime));
        hideTutorialScript.Add(helpVisualWin.GetFadeOutScript(displayFadeTime));
        hideTutorialScript.Add(helpVisualBarrier.GetFadeOutScript(displayFadeTime));
        hideTutorialScript.Add(helpVisualTubules.GetFadeOutScript(displayFadeTime));
        hideTutorialScript.Add(helpVisualNano.GetFadeOutScript(displayFadeTime));

        // text scripts
        SEProcess phase01HintScript = GetHelpTextScript(new string[] { CellGame.Resources.Strings.Hint, CellGame.Resources.Strings.Hint_Lev08_A0, CellGame.Resources.Strings.Hint_Lev08_A1, CellGame.Resources.Strings.Hint_Lev08_A2 }, new Color[] { Color.LightYellow, Color.White, Color.White, Color.White });

        // Single-line help text, shown after the tutorial on every run, unlike the hint above.
        SEProcess phase01HelpScript = GetHelpTextScript(new string[] { CellGame.Resources.Strings.Help_Lev08_A0 }, new Color[] { Color.LightYellow });

        // Intro runs as a queued sequence: pause and show help, wait for the player, resume play,
        // fade in the board, then play the voice.
        introScript = new SEProcess();
        introScript.Type = 1;

        // Pauses play, switches to the Help screen and marks the voice as playing; it also starts
        // the spawn loop here, so gameScriptSpawn must already exist from BuildScripts.
        introScript.Add(new SEDelegator(delegate(Object o)
        {
            game.GameState = GameState.Paused;
            ((Cell)game).screenCurrent = CellScreens.Help;
            voicePlaying = true;

            game.processHost.Add(gameScriptSpawn);
        }));

        // The hint is shown only when the previous level was this one and lastLevelRepeats is
        // exactly 1, so it appears on that one repeat and not on later ones.
        if ((((Cell)game).lastLevel == this.name) && (((Cell)game).lastLevelRepeats == 1))
        {
            introScript.Add(phase01HintScript);
        }
        // A one-second wait before the tutorial, then GetPauserWaitForUser holds the sequence
        // until the player responds, and only after that does the tutorial hide.
        introScript.Add(new SEPauser(1000));
        introScript.Add(showTutorialScript);
        introScript.Add(GetPauserWaitForUser());
        introScript.Add(hideTutorialScript);
        introScript.Add(phase01HelpScript);

        // Returns to play once the help text is done; the music starts here because StartMusic is
        // a no-op for this level.
        introScript.Add(new SEDelegator(delegate(Object o)
        {
            voicePlaying = false;
            // Sets the last voice finish time 5000 ahead of now, keeping it clear of the present
            // for that long after play resumes.
            voiceLastFinishTime = SECore.now + 5000;
            game.GameState = GameState.Playing;
            ((Cell)game).screenCurrent = CellScreens.Playing;

            SetDefaultSong();
        }));


        introScript.Add(new SEPauser(1000));
        // Fades the black overlay out over 1000, after the overlay was made opaque in
        // BuildCutScene.
        introScript.Add(fadeScript);

        introScript.Add(new SEDelegator(delegate(Object o)
        {
            StartGameplay();
        }));

        // Waits 4000 before the intro voice, which was loaded into scratch at the end of this
        // method and is unloaded in End.
        introScript.Add(new SEPauser(4000));

        introScript.Add(new SEDelegator(delegate(Object o)
        {
            PlayComputerVoice("Voice/Level08/08_intro");
        }));

        game.audioManager.LoadSoundScratch("Voice/Level08/08_intro");
    }

    #region InitializeHUD
    /// <summary>
    /// Sets HUD display flags and win/loss thresholds; several limits come from the model's current
    /// counts, so the result depends on the board built by BuildLevel.
    /// </summary>
    public override void InitializeHUD()
    {
        // cancer display
        hudCancerDraw = true;
        hudCancerShowWinning = true;
        hudCancerBeingScored = true;

        hudCancerState = HUDState.Won;

        // circuit display
        hudCircuitDraw = true;
        hudCircuitShowWinning = true;
        hudCircuitBeingScored = true;

        // The loss limit is the starting circuit count plus 10. Example: 6000 circuits at start
        // gives a limit of 6010, while a win needs 6500 or fewer.
        circuitThresholdLose = game.gameReactor.model.CountCellsOfType((int)CellTypes.Circuit) + 10;
        circuitThresholdWin = 6500;
        circuitThresholdNearlyGone = 7000;

        // These three limits are far above the others, so those HUD stages are set well out of the
        // way of the win and loss values.
        circuitThresholdInvading = 20000;
        circuitThresholdOvergrown = 20002;
        circuitThresholdCritical = 20004;

        circuitThresholdLosingRegion = 0;
        circuitThresholdWinningRegion = 400;

        // seed display
        seedThresholdLose = game.gameReactor.model.CountCellsOfType((int)CellTypes.Seed) - game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, -15658735) + 10;
        // The seed loss limit (and start) is all seeds minus those in the -15658735 state, plus
        // 10; a win needs 25 seeds or fewer.
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin = 25;
        seedThresholdLosingRegion = 0;
        hudSeedDraw = true;

        // membrane display
        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        // The membrane win value equals its starting count, so the level begins at its membrane
        // target.
        membraneThresholdWin = membraneThresholdStart;
        membraneThresholdWinningRegion = 0;
        hudMembraneDraw = true;

        // Losing 10000 or fewer membrane cells ends the level in UpdateState; the weakened,
        // damaged and fine levels above are HUD stages.
        membraneThresholdLose = 10000;
        membraneThresholdLosingRegion = 2997;

        membraneThresholdNearlyGone = 14000;

        membraneThresholdWeakened = 22000;
        membraneThresholdDamaged = 27000;
        membraneThresholdFine = 32000;

        base.InitializeHUD();
    }
    #endregion

    public override void Start(long now)
    {
        // Base start runs first; the tool flags, paused state and Help screen then override it so
        // the game stays paused until introScript resumes it.
        base.Start(now);

        ((Cell)game).hasBuckyfiber = true;
        ((Cell)game).hasBullets = true;
        ((Cell)game).hasCutter = true;

        game.GameState = GameState.Paused;
        ((Cell)game).screenCurrent = CellScreens.Help;

        // The cancer HUD is forced to Won again after base.Start. The enemy seed count that
        // follows adds the germ-pod state to the shell state both pods share, so the rare seeds
        // from FillSeedPod are not counted.
        hudCancerState = HUDState.Won;

        ((Cell)game).EnemySeedCount = game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, -16777216) + game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, -15658735);
    }

    public override void StartMusic()
    {
        // Music is started by SetDefaultSong inside introScript instead.
        return;
    }

    public override void PlayIntro()
    {
        // Starts the cutscene; its last step queues introScript, so the tutorial always follows
        // CS07.
        game.processHost.Add(CS07);
    }

    public void StartGameplay()
    {
    }


    /// <summary>
    /// Lays out the cutscene panels and builds CS07 as one timed sequence of fades, pauses and
    /// subtitles.
    /// </summary>
    public void BuildCutScene()
    {
        // Runs before the null check, so every call leaves the black overlay opaque even when CS07
        // already exists.
        game.black.Alpha = 255;

        if (CS07 != null) return;

        // Pages four and five show two panels side by side, scaled and centered. Example: scale
        // 0.5, widths 800 and 600, screenCenter.X 640: pageFourHalfWidth = 640-350 = 290,
        // pageFourLeftEnd = 690, pageFourRightBegin = 990.
        int panelsBottom, pageFourWidth, pageFourDrawWidth, pageFourHalfWidth, pageFourLeftEnd, pageFourRightBegin, pageFiveWidth, pageFiveDrawWidth, pageFiveHalfWidth, pageFiveLeftEnd, pageFiveRightBegin;
        panelsBottom = drawRect.Y + drawRect.Height;
        pageFourWidth = tex_04_01.Width + tex_04_02.Width;
        pageFourDrawWidth = (int)(this.scale * pageFourWidth);
        pageFourHalfWidth = screenCenter.X - pageFourDrawWidth / 2;
        pageFourLeftEnd = (int)(pageFourHalfWidth + tex_04_01.Width * this.scale);
        pageFourRightBegin = (int)(pageFourLeftEnd + tex_04_02.Width * this.scale);
        pageFiveWidth = tex_05_01.Width + tex_05_02.Width;
        pageFiveDrawWidth = (int)(this.scale * pageFiveWidth);
        pageFiveHalfWidth = screenCenter.X - pageFiveDrawWidth / 2;
        pageFiveLeftEnd = (int)(pageFiveHalfWidth + tex_05_01.Width * this.scale);
        pageFiveRightBegin = (int)(pageFiveLeftEnd + tex_05_02.Width * this.scale);

        SEWidgetBox page01_panel01 = new SEWidgetBox(game.spriteBatch, tex_01_01);
        page01_panel01.Listeners.Add(game);
        // Single-panel pages use GetPanelExtentCentered, while the two-panel pages below build
        // their rectangles from the values above.
        page01_panel01.Extent = GetPanelExtentCentered(tex_01_01);
        // Each panel gets a higher layer than the one before, from 1001 to 1007.
        page01_panel01.Layer = 1001;

        SEWidgetBox page02_panel01 = new SEWidgetBox(game.spriteBatch, tex_02_01);
        page02_panel01.Listeners.Add(game);
        page02_panel01.Extent = GetPanelExtentCentered(tex_02_01);
        page02_panel01.Layer = 1002;

        SEWidgetBox page03_panel01 = new SEWidgetBox(game.spriteBatch, tex_03_01);
        page03_panel01.Listeners.Add(game);
        page03_panel01.Extent = GetPanelExtentCentered(tex_03_01);
        page03_panel01.Layer = 1003;

        SEWidgetBox page04_panel01 = new SEWidgetBox(game.spriteBatch, tex_04_01);
        page04_panel01.Listeners.Add(game);
        // Left panel runs from pageFourHalfWidth to pageFourLeftEnd, and the right panel continues
        // from there to pageFourRightBegin, both using drawRect's full height.
        page04_panel01.Extent = new Rectangle(pageFourHalfWidth, drawRect.Y, pageFourLeftEnd - pageFourHalfWidth, panelsBottom - drawRect.Y);
        page04_panel01.Layer = 1004;

        SEWidgetBox page04_panel02 = new SEWidgetBox(game.spriteBatch, tex_04_02);
        page04_panel02.Listeners.Add(game);
        page04_panel02.Extent = new Rectangle(pageFourLeftEnd, drawRect.Y, pageFourRightBegin - pageFourLeftEnd, panelsBottom - drawRect.Y);
        page04_panel02.Layer = 1005;

        SEWidgetBox page05_panel01 = new SEWidgetBox(game.spriteBatch, tex_05_01);
        page05_panel01.Listeners.Add(game);
        page05_panel01.Extent = new Rectangle(pageFiveHalfWidth, drawRect.Y, pageFiveLeftEnd - pageFiveHalfWidth, panelsBottom - drawRect.Y);
        page05_panel01.Layer = 1006;

        SEWidgetBox page05_panel02 = new SEWidgetBox(game.spriteBatch, tex_05_02);
        page05_panel02.Listeners.Add(game);
        page05_panel02.Extent = new Rectangle(pageFiveLeftEnd, drawRect.Y, pageFiveRightBegin - pageFiveLeftEnd, panelsBottom - drawRect.Y);
        page05_panel02.Layer = 1007;

        // fade scripts
        SEProcess fadeInScriptPage04 = new SEProcess();
        // This group fades both page four panels out together over 500; the page five group does
        // the same later.
        fadeInScriptPage04.Processor = new SEProcessSynchronizerStatic();
        fadeInScriptPage04.Add(page04_panel01.GetFadeOutScript(500));
        fadeInScriptPage04.Add(page04_panel02.GetFadeOutScript(500));

        SEProcess fadeInScriptPage05 = new SEProcess();
        fadeInScriptPage05.Processor = new SEProcessSynchronizerStatic();
        fadeInScriptPage05.Add(page05_panel01.GetFadeOutScript(500));
        fadeInScriptPage05.Add(page05_panel02.GetFadeOutScript(500));

        CS07 = new SEProcess();
        CS07.Type = 1;

        // Pauses play, shows the CS07 screen and marks the voice as playing before the narration
        // starts.
        CS07.Add(new SEDelegator(delegate(Object obj)
        {
            game.GameState = GameState.Paused;
            ((Cell)game).screenCurrent = CellScreens.CS07;

            voicePlaying = true;
        }));
        CS07.Add(new SEDelegator(delegate(Object obj)
        {
            // The narration starts at the top of the sequence and plays across all the panel fades
            // that follow.
            game.audioManager.Play("Voice/CS07/CS07");
        }));
        CS07.Add(new SEPauser(1000));

        // Page one fades in over 2500 and holds for 4000 before page four's panels appear one
        // after the other.
        CS07.Add(page01_panel01.GetFadeInScript(2500));

        CS07.Add(new SEPauser(4000));

        CS07.Add(page01_panel01.GetFadeOutScript(500));
        CS07.Add(page04_panel01.GetFadeInScript(500));
        CS07.Add(new SEPauser(1250));
        CS07.Add(page04_panel02.GetFadeInScript(500));

        // The subtitle lasts 4000 and the pause after it is 4500, so it clears before page four
        // fades out.
        CS07.Add(new SEDelegator(delegate(Object obj)
        {
            ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS07A, 4000);
        }));

        CS07.Add(new SEPauser(4500));

        CS07.Add(fadeInScriptPage04);
        CS07.Add(page02_panel01.GetFadeInScript(500));
        CS07.Add(new SEPauser(1500));

        // Page three fades in before page two fades out, so the two overlap briefly.
        CS07.Add(page03_panel01.GetFadeInScript(500));

        CS07.Add(page02_panel01.GetFadeOutScript(500));

        CS07.Add(new SEPauser(1500));

        CS07.Add(page03_panel01.GetFadeOutScript(500));

        CS07.Add(page05_panel01.GetFadeInScript(500));

        CS07.Add(new SEPauser(4500));

        CS07.Add(page05_panel02.GetFadeInScript(500));

        CS07.Add(new SEPauser(1000));

        CS07.Add(new SEDelegator(delegate(Object obj)
        {
            ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS07B, 4000);
        }));

        CS07.Add(new SEPauser(4500));

        CS07.Add(fadeInScriptPage05);

        // Last step: hands over to the tutorial sequence.
        CS07.Add(new SEDelegator(delegate(Object obj)
        {
            game.processHost.Add(introScript);
        }));
    }

    #region Buid Scripts
    /// <summary>
    /// Creates the spawn loop; the first germ comes after the initial 3000 pause, later waits are
    /// set in MessageReceived.
    /// </summary>
    public void BuildScripts()
    {
        spawnPauser = new SEPauser(3000);
        gameScriptSpawn = new SEProcess();
        gameScriptSpawn.Add(spawnPauser);
        // The message sender closes the loop by sending "SpawnAGerm" back to this level.
        gameScriptSpawn.Add(new SEMessageSender(this, "SpawnAGerm"));

        // Starting value for the fixed part of later delays, counted down per spawn.
        spawnFixedDelay = 15;
    }
    #endregion

    /// <summary>
    /// Builds the board in order: main membrane tube, three circuit boxes, nanite wiring,
    /// insulation, three extra tubes, then the two pods, moving the load screen bar as it goes.
    /// </summary>
    public override void BuildLevel()
    {
        // Runs first so gameScriptSpawn exists before introScript queues it.
        this.BuildScripts();

        game.skybox = new SESkyBox(game.Content, "skyboxes\\Fireflies");

        SECore.DefaultInstancedModel.AmbientLight = new Vector4(-0.05f, 0.05f, -0.05f, 1);
        ambientThrobColor = new Vector3(0.05f, 0.15f, 0.05f);
        whiteThrobColor = new Vector3(.15f, .15f, .15f);
        ((Cell)game).LoadScreenMove(0.3f);

        // Make a huge thing to connect to
        int[] boardSize = game.BoardSize;

        // place the blob
        // Make a huge ellipsoid that opens to the right (flipper)
        GDShapeFlipperArgs flipper = new GDShapeFlipperArgs();
        // Tube start sits on the top Z layer. Example: width 120 gives center X 60-40 = 20 and
        // radii of 12.
        flipper.startEllipsis.center = new GDVector3Int((boardSize[0] / 2) - (boardSize[0] / 3), (boardSize[1] / 2) + 15, boardSize[2]);
        flipper.startEllipsis.rShort = (int)((float)(boardSize[0]) * 0.1f);
        flipper.startEllipsis.rLong = (int)((float)(boardSize[0]) * 0.1f);
        flipper.startEllipsis.thickness = 3;
        flipper.startEllipsis.orientation = new Vector3(0, -.2f, -1);
        flipper.startEllipsis.function = this.FillMembrane;
        // Depth plus 5 so the tube runs through the whole board depth.
        flipper.distance = boardSize[2] + 5;
        flipper.offsetVector = new Vector3(7, -3, 0);
        flipper.startEllipsis.rLongFunction = new SEFunctionSquishCylinder();
        flipper.startEllipsis.rShortFunction = new SEFunctionSquishCylinder();
        SEFunctionSine sineFunction = new SEFunctionSine();
        sineFunction.Cycles = 0.5f;
        sineFunction.Coeff = 7f;
        // A half-cycle sine with coefficient 7 scales offsetVector along the tube, bending it
        // sideways.
        flipper.functionOffsetAttenuation = sineFunction;
        GDUtils.DrawFlipper(flipper);
        ((Cell)game).LoadScreenMove(0.4f);

        // start the ccircuits
        Vector3 orientation = flipper.startEllipsis.orientation;
        // Normalized so the distances below are measured in board units along the tube axis.
        orientation.Normalize();
        Vector3 start;
        // Box half-size is 1.1 times the short radius. Example: rShort 12 gives 13, so each box is
        // 27 wide in X and Y.
        int thicknessAdjust = (int)((float)(flipper.startEllipsis.rShort) * 1.1f);
        GDVector3Int begin;
        GDVector3Int end;
        GDVector3Int dimensions;

        // structure based twisting
        float distance1 = boardSize[2] * 0.12f;
        start = (Vector3)flipper.startEllipsis.center + orientation * distance1;
        // Same weight the tube uses at that depth, so the box follows the tube's sideways bend.
        // Example: depth 100 gives distance1 12 and weight 12/105.
        float weight1 = distance1 / flipper.distance;
        GDVector3Int v = new GDVector3Int(start + flipper.offsetVector.Value * flipper.functionOffsetAttenuation.Value(weight1));
        dimensions = new GDVector3Int(thicknessAdjust, thicknessAdjust, 0);
        begin = v - dimensions;
        end = v + dimensions;
        // Boxes are flat in Z, so the end Z is raised by 2 to give them thickness.
        GDUtils.FillBox(this.FillCicuitStructure, new GDVector3Int(begin.X, begin.Y, begin.Z), new GDVector3Int(end.X, end.Y, end.Z + 2));

        // structure based twisting
        float distance2 = boardSize[2] * 0.24f;
        start = (Vector3)flipper.startEllipsis.center + orientation * distance2;
        float weight2 = distance2 / flipper.distance;
        GDVector3Int v2 = new GDVector3Int(start + flipper.offsetVector.Value * flipper.functionOffsetAttenuation.Value(weight2));
        GDVector3Int begin2 = v2 - dimensions;
        GDVector3Int end2 = v2 + dimensions;
        GDUtils.FillBox(this.FillCicuitStructure, new GDVector3Int(begin2.X, begin2.Y, begin2.Z), new GDVector3Int(end2.X, end2.Y, end2.Z + 2));


        ((Cell)game).LoadScreenMove(0.45f);

        // structure based twisting
        float distance3 = boardSize[2] * 0.85f;
        start = (Vector3)flipper.startEllipsis.center + orientation * distance3;
        float weight3 = distance3 / flipper.distance;
        GDVector3Int v3 = new GDVector3Int(start + flipper.offsetVector.Value * flipper.functionOffsetAttenuation.Value(weight3));
        GDVector3Int begin3 = v3 - dimensions;
        GDVector3Int end3 = v3 + dimensions;
        GDUtils.FillBox(this.FillCicuitStructure, new GDVector3Int(begin3.X, begin3.Y, begin3.Z), new GDVector3Int(end3.X, end3.Y, end3.Z + 2));

        ((Cell)game).LoadScreenMove(0.5f);

        // Wires for the first box enter at an X right of its center by half the thickness.
        int startX = v.X + thicknessAdjust / 2;
        CellEnemyNanite nanite = ((Cell)game).GetEnemyNanite();
        EnemyNaniteJigArgs jigArgs = new EnemyNaniteJigArgs();
        // -1 for both spike locations; the same args object is reused for all six jigs.
        jigArgs.spikeOnWire1Location = -1;
        jigArgs.spikeOnWire2Location = -1;

        // Runs from just inside the low Y edge of the reaction area along +Y, then turns toward -X
        // just before the box.
        jigArgs.startPos = new Vector3(startX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, v.Z + 1);
        jigArgs.startOrientation = new Vector3(0, 1, 0);
        jigArgs.turnPosition = new Vector3(startX, begin.Y - 1, v.Z + 1);
        jigArgs.turnOrientation = new Vector3(-1, 0, 0);
        // Length covers from startX to one cell left of the box. Example: startX 26, begin.X 7
        // gives 20.
        jigArgs.jigLength = startX - (begin.X - 1);
        nanite.DrawAJig(jigArgs, false);

        // Mirror wire from the high Y edge along -Y, turning toward +X just past the box.
        jigArgs.startPos = new Vector3(startX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, v.Z + 1);
        jigArgs.startOrientation = new Vector3(0, -1, 0);
        jigArgs.turnPosition = new Vector3(startX, end.Y + 1, v.Z + 1);
        jigArgs.turnOrientation = new Vector3(1, 0, 0);
        jigArgs.jigLength = end.X + 1 - startX;
        nanite.DrawAJig(jigArgs, false);

        // The second box is wired along X instead, from both X edges of the reaction area.
        int startY = v2.Y + thicknessAdjust / 2;

        jigArgs.startPos = new Vector3(game.gameReactor.reactor.ReactionAreaStart.X + 1, startY, v2.Z + 1);
        jigArgs.startOrientation = new Vector3(1, 0, 0);
        jigArgs.turnPosition = new Vector3(begin2.X - 1, startY, v2.Z + 1);
        jigArgs.turnOrientation = new Vector3(0, -1, 0);
        jigArgs.jigLength = startY - (begin2.Y - 1);
        nanite.DrawAJig(jigArgs, false);

        jigArgs.startPos = new Vector3(game.gameReactor.reactor.ReactionAreaEnd.X - 1, startY, v2.Z + 1);
        jigArgs.startOrientation = new Vector3(-1, 0, 0);
        jigArgs.turnPosition = new Vector3(end2.X + 1, startY, v2.Z + 1);
        jigArgs.turnOrientation = new Vector3(0, 1, 0);
        jigArgs.jigLength = end2.Y + 1 - startY;
        nanite.DrawAJig(jigArgs, false);

        // The third box's wires enter left of its center, unlike the first box.
        startX = v3.X - thicknessAdjust / 2;

        jigArgs.startPos = new Vector3(startX, game.gameReactor.reactor.ReactionAreaStart.Y + 1, v3.Z + 1);
        jigArgs.startOrientation = new Vector3(0, 1, 0);
        jigArgs.turnPosition = new Vector3(startX, begin3.Y - 1, v3.Z + 1);
        jigArgs.turnOrientation = new Vector3(-1, 0, 0);
        jigArgs.jigLength = startX - (begin3.X - 1);
        nanite.DrawAJig(jigArgs, false);

        jigArgs.startPos = new Vector3(startX, game.gameReactor.reactor.ReactionAreaEnd.Y - 1, v3.Z + 1);
        jigArgs.startOrientation = new Vector3(0, -1, 0);
        jigArgs.turnPosition = new Vector3(startX, end3.Y + 1, v3.Z + 1);
        jigArgs.turnOrientation = new Vector3(1, 0, 0);
        jigArgs.jigLength = end3.X + 1 - startX;
        nanite.DrawAJig(jigArgs, false);

        ((Cell)game).LoadScreenMove(0.6f);

        // create the inverted isolator that connects to the circuits to the wall
        this.InsulateCircuits();
        ((Cell)game).LoadScreenMove(0.7f);


        //tree of life scene:
        flipper = new GDShapeFlipperArgs();
        // A second flipper, reused for three thin tubes with two joints each.
        flipper.startEllipsis.center = new GDVector3Int((int)((double)(boardSize[0]) * 0.3f), (int)((double)(boardSize[1]) * 0.4f), boardSize[2]);
        flipper.startEllipsis.rShort = 2;
        flipper.startEllipsis.rLong = 2;
        flipper.startEllipsis.thickness = 2;
        flipper.startEllipsis.longAxisOffset = 0f;
        flipper.startEllipsis.function = this.FillMembrane;
        sineFunction = new SEFunctionSine();
        sineFunction.Cycles = 0.25f;
        sineFunction.Coeff = 7f;
        flipper.offsetVector = new Vector3(7, -3, 0);
        flipper.functionOffsetAttenuation = sineFunction;


        GDShapeJointArgs joint1 = new GDShapeJointArgs();
        GDShapeJointArgs joint2 = new GDShapeJointArgs();
        // Both joints blend over 80% of the board depth but have different tube lengths.
        joint1.blendDistance = (int)(((float)boardSize[2]) * 0.8f);
        joint1.newFlipper = flipper;
        joint1.newFlipper.distance = (int)(((float)boardSize[2] )* 6f);

        joint2.blendDistance = (int)(((float)boardSize[2]) * 0.8f);
        joint2.newFlipper = flipper;
        joint2.newFlipper.distance = (int)(((float)boardSize[2]) * 0.6f);

        // Arrays are indexed per tube, so all must have the same length as lengths.
        int[] lengths =                new int[] {(int)((float)boardSize[2] * 0.5f), 
                                                  (int)((float)boardSize[2] * 0.4f), 
                                                  (int)((float)boardSize[2] * 0.5f)};

        GDVector3Int[] starts =    new GDVector3Int[] { 
                                                new GDVector3Int((int)((float)boardSize[0]*0.6f), (int)((float)boardSize[1]*0.35f),boardSize[2]),
                                                new GDVector3Int((int)((float)boardSize[0]*-0.1f), (int)((float)boardSize[1]*0.9f), boardSize[2]),
                                                new GDVector3Int((int)((float)boardSize[0]*0.45f), (int)((float)boardSize[1]*0.6f),0) };

        Vector3[] orientations =     new Vector3[] {  new Vector3(0, 0, -1), 
                                                      new Vector3(0, 0, -1), 
                                                      new Vector3(0, 0, 1) };

        Vector3[] orient1 =     new Vector3[] {  new Vector3(-0.7f, -0.8f, -1), 
                                                      new Vector3(-0.7f, -0.7f, -1), 
                                                      new Vector3(-0.4f, -0.6f, 1) };


        Vector3[] orient2 =     new Vector3[] {  new Vector3(0.5f, 0.2f, -1), 
                                                      new Vector3(-0.6f, 0.7f, -1), 
                                                      new Vector3(-0.3f, 0.3f, 1) };


        Vector3[] offsets =            new Vector3[] {  new Vector3(7, -3 , 0), 
                                                        new Vector3(7, -3, 0), 
                                                        new Vector3(7, 3, 0) };

        // Each pass moves the load bar. Example with three tubes: 0.767, 0.833, then 0.9.
        for (int s = 0; s < lengths.Length; s++)
        {
            flipper.distance = lengths[s];
            flipper.offsetVector = offsets[s];
            flipper.startEllipsis.center = starts[s];
            flipper.startEllipsis.orientation = orientations[s];
            joint1.newFlipper.startEllipsis.orientation = orient1[s];
            joint2.newFlipper.startEllipsis.orientation = orient2[s];
            GDUtils.DrawTube(flipper, new GDShapeJointArgs[2] { joint1, joint2});
            ((Cell)game).LoadScreenMove(0.7f + 0.2f * ((float)(s + 1) / (float)lengths.Length));
        }

        // Center is stored first because FillSeedPod reads it for every cell of this radius-5
        // ellipsoid.
        seedPodCenter = new GDVector3Int((int)((double)(boardSize[0]) * 0.1f), (int)((double)(boardSize[1]) * 0.4f), (int)((double)(boardSize[2]) * 0.4f));
        GDUtils.FillEllipsoid(this.FillSeedPod, seedPodCenter, 5, 5, 5);

        // The germ pod is larger, radius 9, and filled by FillSeedPodGerms around this center.
        seedPodCenterGerms = new GDVector3Int((int)((double)(boardSize[0]) * 0.8f), (int)((double)(boardSize[1]) * 0.75f), (int)((double)(boardSize[2]) * 0.6f));
        GDUtils.FillEllipsoid(this.FillSeedPodGerms, seedPodCenterGerms, 9, 9, 9);
        ((Cell)game).LoadScreenMove(1.0f);

        return;
    }

    /// <summary>
    /// Tints a membrane cell from a random pixel of limbicPixels, then forces alpha 32 and green
    /// 255; the packed color goes into both the modifier and the voxel color.
    /// </summary>
    public override void FillMembrane(GDCell cell)
    {
        // Both indices come from GDUtils.Random(100), so whatever it returns must be a valid index
        // into the texture data.
        Color color = limbicPixels[GDUtils.Random(100), GDUtils.Random(100)];

        color.A = (byte)(32);
        color.G = (byte)(255);
        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = 0;
        cell.cellModifier = (int)color.PackedValue;
        cell.voxel.color = (int)color.PackedValue;
    }

    /// <summary>
    /// Makes every cell a seed; most take the shell state, and a few cells 2 to 4 from the center
    /// become a distinct seed.
    /// </summary>
    public virtual void FillSeedPod(GDCell cell)
    {
        float distance = (float)System.Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X) + (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y) + (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));
        // Rounded distances pick the odds. Example: offset (2,2,2) gives 3.46, rounded to 3,
        // chance 6; offset (3,3,0) gives 4.24, rounded to 4, chance 3; other shells get 0.
        distance = (float)System.Math.Round(distance);
        int chance = 0;
        if (distance == 2 || distance == 3)
        {
            chance = 6;
        }
        if (distance == 4)
        {
            chance = 3;
        }
        // Cells whose roll is under the chance get the special state; the rest get the shell state
        // that Start and InitializeHUD count.
        int percent = GDUtils.Random();
        if (percent < chance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = -12320700;
            cell.cellModifier = -65281;
            cell.voxel.color = -12320700;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = -15658735;
            cell.cellModifier = -16777216;
            cell.voxel.color = -15658735;
        }
    }

    /// <summary>
    /// Same shell rule as FillSeedPod with far higher odds: 100 at distances 2 to 3 and 50 at 4,
    /// using the germ-pod center.
    /// </summary>
    public virtual void FillSeedPodGerms(GDCell cell)
    {
        float distance = (float)System.Math.Sqrt((cell.voxel.X - seedPodCenterGerms.X) * (cell.voxel.X - seedPodCenterGerms.X) + (cell.voxel.Y - seedPodCenterGerms.Y) * (cell.voxel.Y - seedPodCenterGerms.Y) + (cell.voxel.Z - seedPodCenterGerms.Z) * (cell.voxel.Z - seedPodCenterGerms.Z));
        distance = (float)System.Math.Round(distance);
        int chance = 0;
        if (distance == 2 || distance == 3)
        {
            chance = 100;
        }
        if (distance == 4)
        {
            chance = 50;
        }
        int percent = GDUtils.Random();
        if (percent < chance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = -16777216;
            cell.cellModifier = -65536;
            cell.voxel.color = -16777216;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = -15658735;
            cell.cellModifier = -16777216;
            cell.voxel.color = -15658735;
        }
    }

    #region UpdateState
    /// <summary>
    /// Per-frame outcome check after the base update; the first matching rule ends the level and
    /// returns.
    /// </summary>
    public override void UpdateState()
    {
        base.UpdateState();

        // No checks while paused, so the tutorial and cutscene cannot end the level.
        if (game.GameState == GameState.Paused)
        {
            return;
        }

        // No membrane entry at all counts as membrane failure.
        if (!counts.ContainsKey((int)CellTypes.Membrane))
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;

            End();
            return;
        }

        // Zero entries are added so the indexing below finds a key when no such cells exist.
        if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
        {
            counts.Add((int)CellTypes.JumpingCancer, 0);
        }

        if (!counts.ContainsKey((int)CellTypes.Seed))
        {
            counts.Add((int)CellTypes.Seed, 0);
        }

        // Membrane loss is checked before cancer, so it wins when both hold.
        if ((counts[(int)CellTypes.Membrane] <= membraneThresholdLose))
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;

            End();
            return;
        }

        if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.CancerOverrun;

            End();
            return;
        }

        // All three counts must be at or below their targets. Example: 20 seeds, 6000 circuits and
        // cancer at its limit win.
        if ( (counts[(int)CellTypes.Seed] <= seedThresholdWin) &&
             (counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin) &&
             (counts[(int)CellTypes.Circuit] <= circuitThresholdWin))
        {
            DoneMessage = "LevelWon";
            CallData = CellLevelWonReason.Lev8Done;

            End();
            return;
        }

    }
    #endregion

    /// <summary>
    /// Disables the base voice behavior for the circuit fight.
    /// </summary>
    public override void UpdateVoiceForCircuitFight()
    {
        return;
    }

    /// <summary>
    /// Removes this level's scripts if they are still queued, unloads the intro voice, then ends
    /// through the base.
    /// </summary>
    public override void End()
    {
        if (game.processHost.Processables.Contains(introScript))
        {
            game.processHost.Remove(introScript);
        }
        if (game.processHost.Processables.Contains(gameScriptSpawn))
        {
            game.processHost.Remove(gameScriptSpawn);
        }

        game.audioManager.UnloadSound("Voice/Level08/08_intro");

        base.End();
    }

    #region MessageReceived
    /// <summary>
    /// Drives the spawn loop; the base class handles the message first.
    /// </summary>
    public override void MessageReceived(SEMessage message)
    {
        base.MessageReceived(message);

        switch (message.name)
        {
            case "SpawnAGerm":

                // do the spawn
                this.SpawnRandomGerm();
                // The cleanup step is sent delayed rather than done inline.
                SECore.SendMessageDelayed("FinishSpawningAGerm", this);
                break;

            case "FinishSpawningAGerm":

                // clean up
                SECore.messagePool.Return((SEMessageSender)message.callData);
                // Next wait is a random part times 100 plus spawnFixedDelay times 1000. Example:
                // roll 40 with delay 15 gives 19000; later spawns drop by 1000 each until only the
                // random part is left.
                spawnPauser.duration = (GDUtils.Random() * 100) + (spawnFixedDelay * 1000);

                // we count down to 0 then reset the timer to random between 0 and 10
                if (spawnFixedDelay > 0)
                {
                    spawnFixedDelay--;
                }
                // Re-queues the same process so the loop continues until the level is terminated.
                if (!terminated)
                    game.processHost.Add(gameScriptSpawn);
                break;

        }
    }
    #endregion

    /// <summary>
    /// Spawns a germ on the far X side of the board at a random Y and Z inside the reaction area.
    /// </summary>
    public void SpawnRandomGerm()
    {
        // Y and Z are offset from the reaction area start by a random amount up to its size.
        int z = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Z - game.gameReactor.reactor.ReactionAreaStart.Z) + game.gameReactor.reactor.ReactionAreaStart.Z;
        int y = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Y - game.gameReactor.reactor.ReactionAreaStart.Y) + game.gameReactor.reactor.ReactionAreaStart.Y;
        // X is fixed two cells in from the board's far edge, and the germ moves at -8 in X with
        // small random Y and Z drift divided by 20.
        Vector3 position = new Vector3((float)(game.BoardSize[0] - 2), y, z);
        ((Cell)game).SpawnGerm(position, new Vector3(-8, GDUtils.Random2() / 20f, GDUtils.Random3() / 20f));   
    }
}
