/*
 * Runs level 10 of the cell game: it fills the board with membrane planes, two circuit cubes with
 * seed pods inside, and clusters of T-cells, and it sets the HUD thresholds that the win and loss
 * checks read. Play runs in a chain of scripts on game.processHost. The CS08 cutscene queues
 * introScript, which queues the radiate and spawn scripts; the radiate script in turn queues
 * delayedInfo, which starts the glitch loop and the voice lines. The spawn, glitch and radiation
 * steps reach this object as messages through MessageReceived, where the spawn and glitch loops
 * queue themselves again. UpdateState checks the cell counts for a win or a loss, and End removes
 * any scripts still queued.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SimpleEngine;
using GameOfDeath;
using CellLib;

public class CellLevel10 : CellLevel
{
    /// <summary>
    /// Centre of the first seed pod. BuildLevel sets it before filling the pod, because
    /// FillSeedPod1 reads it for every cell.
    /// </summary>
    GDVector3Int seedPodCenter1;
    GDVector3Int seedPodCenter2;

    /// <summary>
    /// Built in PreloadThreaded and queued as the last step of CS08. It hands the game back to play
    /// and then starts the radiate and spawn scripts.
    /// </summary>
    public SEProcess introScript;
    /// <summary>
    /// Built in BuildCutScene. After a 10000 ms wait it triggers the radiation and then queues
    /// delayedInfo.
    /// </summary>
    public SEProcess gameScriptRadiate;
    /// <summary>
    /// Built in BuildScripts. It waits on spawnPauser and then sends SpawnAJig, and
    /// FinishSpawningAJig queues it again.
    /// </summary>
    public SEProcess gameScriptSpawn;
    /// <summary>
    /// Number of jigs spawned so far. FinishSpawningAJig stops requeuing the spawn script once this
    /// reaches 20.
    /// </summary>
    public int numJigsDrawn = 0;
    /// <summary>
    /// Created in BuildScripts, so BuildLevel must run before Start, which writes its duration.
    /// </summary>
    SEPauser spawnPauser;
    /// <summary>
    /// Upper bound of the random part of each later spawn wait, which is 2000 +
    /// Random(jigSpawnDelay) ms.
    /// </summary>
    public int jigSpawnDelay = 10000;

    public SEProcess gameScriptGlitch;
    SEPauser glitchPauser;
    /// <summary>
    /// Upper bound of the random wait between glitches, reset in Start.
    /// </summary>
    public int glitchSpawnDelay = 17500;

    /// <summary>
    /// Cutscene script, built only once in BuildCutScene and queued by PlayIntro.
    /// </summary>
    public SEProcess CS08;
    /// <summary>
    /// Timed chain of voice lines, which also starts the glitch loop after 4000 ms. It is queued by
    /// gameScriptRadiate.
    /// </summary>
    public SEProcess delayedInfo;    

    Texture2D tex_01_01;

    Texture2D tex_02_01;
    Texture2D tex_02_02;

    Texture2D tex_03_01;
    Texture2D tex_03_02;

    /// <summary>
    /// Membrane colour table indexed [Z, Y] by FillMembrane and FillMembraneInverted.
    /// </summary>
    Color[,] membranePixels;
    float songVolume;

    public CellLevel10(GDGame _game)
        : base(_game)
    {
        Name = "Lev10";
        hudOrders = CellGame.Resources.Strings.OrdersLev10;
         
        budFormationChance2 = 50;
        cancerInitialSproutChance2 = 88;

        voiceActive = false;
    }

    public override void Preload()
    {
        // Loaded here because the membrane fill delegates index this array, so it must exist
        // before the membrane planes are built.
        membranePixels = GDUtils.LoadTextureData("Textures/membrane_horiz");
        base.Preload();
    }

    public override void PreloadThreaded()
    {
        base.PreloadThreaded();

        // Its closures read gameScriptRadiate and gameScriptSpawn only when they run. Both scripts
        // must therefore exist by the time CS08 finishes.
        introScript = new SEProcess();
        introScript.Type = SEProcessType.Destroy;
        introScript.Add(new SEDelegator(delegate(object o)
        {
            game.GameState = GameState.Cutscene;
            ((Cell)game).screenCurrent = CellScreens.Help;
            voicePlaying = true;
        }));
        introScript.Add(new SEDelegator(delegate(object o)
        {
            // Voice lines are held off for 5000 ms after the help screen closes, through
            // voiceLastFinishTime.
            voicePlaying = false;
            voiceLastFinishTime = SECore.now + 5000;
            game.GameState = GameState.Playing;
            ((Cell)game).screenCurrent = CellScreens.Playing;
            SetDefaultSong();
        }));
        // After 1000 ms, the black overlay that StartMusic made opaque fades out over 2000 ms, and
        // only then do the gameplay scripts start.
        introScript.Add(new SEPauser(1000));
        introScript.Add(game.black.GetFadeOutScript(2000));
        introScript.Add(new SEDelegator(delegate(object o)
        {
            StartGameplay();
            game.processHost.Add(gameScriptRadiate);
            game.processHost.Add(gameScriptSpawn);
        }));

        delayedInfo = new SEProcess();

        // Timed from when gameScriptRadiate queues this script. The glitch loop starts at 4000 ms,
        // the first voice line plays at 9000 ms, and the others play at 13000, 23000, 29000, 69000
        // and 119000 ms.
        delayedInfo.Add(new SEPauser(4000));
        delayedInfo.Add(new SEDelegator(delegate(object o)
        {
            game.processHost.Add(gameScriptGlitch);
        }));

        delayedInfo.Add(new SEPauser(5000));
        delayedInfo.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level11/11_info2");
        }));

        delayedInfo.Add(new SEPauser(4000));
        delayedInfo.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level10/10_info1");
        }));

        delayedInfo.Add(new SEPauser(10000));
        delayedInfo.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level10/10_info2");
        }));

        delayedInfo.Add(new SEPauser(6000));
        delayedInfo.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level10/10_info3");
        }));

        // The 40000 ms and 50000 ms gaps put 10_info5 before 10_info4, in the order they are added
        // here.
        delayedInfo.Add(new SEPauser(40000));
        delayedInfo.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level10/10_info5");
        }));

        delayedInfo.Add(new SEPauser(50000));
        delayedInfo.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level10/10_info4");
        }));
        
        // Loaded ahead so that each PlayScriptedLine in delayedInfo has its sound ready. End
        // unloads the five Level10 lines.
        game.audioManager.LoadSoundScratch("Voice/Level10/10_info1");
        game.audioManager.LoadSoundScratch("Voice/Level10/10_info2");
        game.audioManager.LoadSoundScratch("Voice/Level10/10_info3");
        game.audioManager.LoadSoundScratch("Voice/Level10/10_info4");
        game.audioManager.LoadSoundScratch("Voice/Level10/10_info5");

        game.audioManager.LoadSoundScratch("Voice/Level11/11_info2");

        // The panel textures must be loaded before BuildCutScene, which reads their widths to lay
        // out the panels.
        tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS08/CS08_Page01_Panel01");

        tex_02_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS08/CS08_Page02_Panel01");
        tex_02_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS08/CS08_Page02_Panel02");

        tex_03_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS08/CS08_Page03_Panel01");
        tex_03_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS08/CS08_Page03_Panel02");

        // Runs last, after the textures it sizes its widgets from are loaded.
        BuildCutScene();
    }

    public override void InitializeHUD()
    {
        //cancer hud
        cancerThresholdLose = 50000;
        // UpdateState ends the level as lost when the JumpingCancer count reaches 50000. That
        // count must be at most 20000 for a win.
        cancerThresholdWin = 20000;

        cancerThresholdNearlyGone = 25000;
        cancerThresholdInvading = 35000;
        cancerThresholdOvergrown = 40000;
        cancerThresholdCritical = 45000;

        cancerThresholdWinningRegion = 2000;
        cancerThresholdLosingRegion = 4000;

        hudCancerDraw = true;
        hudCancerShowWinning = true;
        hudCancerBeingScored = true;

        //circuit hud
        circuitThresholdLose = 50000;
        // The win check compares counts[1024] against this value.
        circuitThresholdWin = 30000;

        circuitThresholdLosingRegion = 000;
        circuitThresholdWinningRegion = 1000;

        circuitThresholdNearlyGone = 33000;
        circuitThresholdInvading = 38000;
        circuitThresholdOvergrown = 41000;
        circuitThresholdCritical = 45000;

        hudCircuitDraw = true;
        hudCircuitDrivesDynamicMusic = false;

        //seed hud
        seedThresholdLose = (game.gameReactor.model.CountCellsOfType((int)CellTypes.Seed) -
                            game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, -15658735)) + 10;
        // The lose level and the start level are the seed cells not left in the unpicked state
        // that FillSeedPod writes, plus 10. For example, 500 seed cells with 380 unpicked give
        // 130. This counts the built board, so BuildLevel must already have filled it.
        seedThresholdStart = seedThresholdLose;
        // A win needs 20 or fewer seed cells, together with the cancer and circuit conditions in
        // UpdateState.
        seedThresholdWin = 20;
        seedThresholdLosingRegion = 0;
        hudSeedDraw = true;

        //membrane hud
        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        // Five more membrane cells than the board starts with.
        membraneThresholdWin = membraneThresholdStart + 5;
        membraneThresholdWinningRegion = 0;

        // Reaching 10000 or fewer membrane cells loses the level in UpdateState.
        membraneThresholdLose = 10000;
        membraneThresholdLosingRegion = 2997;

        membraneThresholdNearlyGone = 13000;
        membraneThresholdWeakened = 18000;
        membraneThresholdDamaged = 23000;
        membraneThresholdFine = 26000;

        hudMembraneDraw = true;

        // Set before base.InitializeHUD, which runs last so that it sees every threshold assigned
        // above.
        hudCancerState = HUDState.Won;

        base.InitializeHUD();
    }

    public override void Start(long now)
    {
        base.Start(now);
        // These counters and durations are reset so that a restarted level again waits 90000 ms
        // before the first jig. FinishSpawningAJig and FinishGlitch overwrite the pauser durations
        // on every cycle.
        numJigsDrawn = 0;

        jigSpawnDelay = 10000;
        numJigsDrawn = 0;

        // spawnPauser is created in BuildScripts, so this needs BuildLevel to have run.
        spawnPauser.duration = 90000;

        glitchSpawnDelay = 17500;
        
        ((Cell)game).hasBuckyfiber = true;
        ((Cell)game).hasBullets = true;
        ((Cell)game).hasCutter = true;

        // All three tools are granted here. RadiateWorld later takes away bullets and the cutter.
        hudCancerState = HUDState.Won;

        // While the state is Cutscene, UpdateState skips every win and loss check.
        game.GameState = GameState.Cutscene;
        ((Cell)game).screenCurrent = CellScreens.Help;
    }

    public override void StartMusic()
    {
        // Starts no music. It only makes the black overlay opaque, and introScript later fades it
        // out.
        game.black.Alpha = 255;
    }

    public override void PlayIntro()
    {
        // CS08 exists only after BuildCutScene has run from PreloadThreaded.
        game.processHost.Add(CS08);
    }

    public void StartGameplay()
    {

    }

    public void BuildCutScene()
    {
        // The guard below builds the cutscene and the gameplay scripts only on the first call.
        // Later calls just blacken the screen.
        game.black.Alpha = 255;
        if (CS08 == null)
        {
            
            SEWidgetBox panel1 = new SEWidgetBox(game.spriteBatch, tex_01_01);
            panel1.Listeners.Add(game);
            panel1.Extent = GetPanelExtentCentered(tex_01_01);
            // Panel 1 uses a fixed layer. The overlay and later panels are stacked relative to the
            // first gradient widget.
            panel1.Layer = 1001;

            SEWidgetBox black = new SEWidgetBox(game.spriteBatch, game.texture);
            black.Extent = new Rectangle(0, 0, game.screenWidth, game.screenHeight);
            black.Color = Color.Black;
            black.Listeners.Add(game);
            // The black cover sits one layer above this base, and the four second-page widgets
            // take the next four layers so that each later panel draws above the earlier ones.
            int layer = ((Cell)game).gradient[0].Layer + 500;
            black.Layer = layer + 1;

            // Each pair of panels sits side by side, centred on the screen at the current scale.
            // For example, widths of 400 and 600 at scale 1.5 give 1500 px in total; with a centre
            // of 960 the left panel spans 210 to 810 and the right panel spans 810 to 1710. Both
            // span drawRect vertically.
            int harrowTop = this.drawRect.Y + this.drawRect.Height;
            int harrowWidth = this.tex_02_01.Width + this.tex_02_02.Width;
            int harrowRealWidth = (int)(this.scale * harrowWidth);
            int harrowLeft = this.screenCenter.X - harrowRealWidth / 2;
            int harrowRight = (int)(harrowLeft + this.tex_02_01.Width * this.scale);
            int harrowRegHarLeft = (int)(harrowRight + this.tex_02_02.Width * this.scale);
            SEWidgetBox harrow1 = new SEWidgetBox(game.spriteBatch, tex_02_01);
            harrow1.Listeners.Add(game);
            harrow1.Extent = new Rectangle(harrowLeft, this.drawRect.Y, harrowRight - harrowLeft, harrowTop - this.drawRect.Y);
            harrow1.Layer = layer + 2;
            SEWidgetBox harrow2 = new SEWidgetBox(game.spriteBatch, tex_02_02);
            harrow2.Listeners.Add(game);
            harrow2.Extent = new Rectangle(harrowRight, this.drawRect.Y, harrowRegHarLeft - harrowRight, harrowTop - this.drawRect.Y);
            harrow2.Layer = layer + 3;

            int secondImgWidth = this.tex_03_01.Width + this.tex_03_02.Width;
            int secondImgRealWidth = (int)(this.scale * secondImgWidth);
            int secondImgLeft = this.screenCenter.X - secondImgRealWidth / 2;
            int secondImgRight = (int)(secondImgLeft + this.tex_03_01.Width * this.scale);
            int secondImgRegHarLeft = (int)(secondImgRight + this.tex_03_02.Width * this.scale);
            SEWidgetBox secondImg1 = new SEWidgetBox(game.spriteBatch, tex_03_01);
            secondImg1.Listeners.Add(game);
            // The third-page panels reuse the second page's bottom edge, so all four panels share
            // the height of drawRect.
            secondImg1.Extent = new Rectangle(secondImgLeft, this.drawRect.Y, secondImgRight - secondImgLeft, harrowTop - this.drawRect.Y);
            secondImg1.Layer = layer + 4;
            SEWidgetBox secondImg2 = new SEWidgetBox(game.spriteBatch, tex_03_02);
            secondImg2.Listeners.Add(game);
            secondImg2.Extent = new Rectangle(secondImgRight, this.drawRect.Y, secondImgRegHarLeft - secondImgRight, harrowTop - this.drawRect.Y);
            secondImg2.Layer = layer + 5;

            SEProcess fade_page_1 = new SEProcess();
            fade_page_1.Type = SEProcessType.Destroy;
            // The cover is made transparent and started before its fade-in, so it rises from alpha
            // 0 while panel 1 fades out under the same synchronizer.
            fade_page_1.Add(new SEDelegator(delegate(object o)
            {
                black.Alpha = 0;
                black.Start();
            }));
            SEProcess panel1Fade = new SEProcess();
            panel1Fade.Processor = new SEProcessSynchronizerStatic();
            panel1Fade.Add(panel1.GetFadeOutScript(500));
            panel1Fade.Add(black.GetFadeInScript(500));
            panel1Fade.Type = SEProcessType.Destroy;
            fade_page_1.Add(panel1Fade);
            fade_page_1.Add(new SEPauser(2000));
            // 2000 ms after the cross-fade, the cover is cleared and ended, which uncovers the
            // second-page panels that CS08 fades in meanwhile.
            fade_page_1.Add(new SEDelegator(delegate(object o)
            {
                black.Alpha = 0;
                black.End();
            }));

            SEProcess harrowFade = new SEProcess();
            harrowFade.Type = SEProcessType.Destroy;
            harrowFade.Processor = new SEProcessSynchronizerStatic();
            harrowFade.Add(harrow1.GetFadeOutScript(500));
            harrowFade.Add(harrow2.GetFadeOutScript(500));

            SEProcess secondImgFade = new SEProcess();
            secondImgFade.Type = SEProcessType.Destroy;
            secondImgFade.Processor = new SEProcessSynchronizerStatic();
            secondImgFade.Add(secondImg1.GetFadeOutScript(3500));
            secondImgFade.Add(secondImg2.GetFadeOutScript(3500));

            ((Cell)game).gradient[0].SourceRectangle = new Rectangle(80, 200, 120, 100);
            ((Cell)game).gradient[0].Extent = panel1.Extent;
            ((Cell)game).gradient[0].Color = Color.Red;
            ((Cell)game).gradientAnimations[0].alphaTweener.Duration = 2500;
            ((Cell)game).gradientAnimations[0].flashFunction.Start = 0.0f;
            ((Cell)game).gradientAnimations[0].flashFunction.Coeff = 0.6f;

            CS08 = new SEProcess();
            CS08.Type = SEProcessType.Destroy;

            CS08.Add(new SEDelegator(delegate(object o)
            {
                // Coming from Lev09, the red flash fades over 3000 ms and the song eases to the
                // light loop. Otherwise the flash is cleared at once.
                if (((Cell)game).lastLevel == "Lev09")
                {
                    ((Cell)game).redFlash.fadeOutTweener.Duration = 3000;
                    ((Cell)game).redFlash.FadeOut();
                    ((Cell)game).SetSongTarget("PulseLoopLight", 2500);
                }
                else
                {
                    ((Cell)game).redFlash.widget.Alpha = 0;
                }

                game.GameState = GameState.Cutscene;
                ((Cell)game).screenCurrent = CellScreens.CS08;
                voicePlaying = true;

                ((Cell)game).FadeOutUnneededMusic();
            }));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                game.audioManager.Play("Voice/CS08/CS08");
            }));
            // Panel 1 fades in over 2500 ms while the voice track plays.
            CS08.Add(panel1.GetFadeInScript(2500));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).SetSongJumpTarget("CutSceneMoodTrack", 1);
            }));
            CS08.Add(new SEPauser(4000));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).SetSongTarget("CutSceneMoodTrack", 4000);
                ((Cell)game).FadeOutUnneededMusic();

                ((Cell)game).gradientAnimations[0].Flash();
            }));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS08A, 4000);
            }));
            CS08.Add(new SEPauser(3750));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).gradientAnimations[0].Flash();
            }));
            CS08.Add(new SEPauser(1000));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                // Queued on the host rather than added as a step, so CS08 keeps running and fades
                // in the harrow panels while page 1 is being covered.
                game.processHost.Add(fade_page_1);
            }));
            CS08.Add(new SEPauser(500));
            CS08.Add(harrow2.GetFadeInScript(500));
            CS08.Add(new SEPauser(3750));
            CS08.Add(harrow1.GetFadeInScript(1500));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS08B, 4000);
            }));
            CS08.Add(new SEPauser(4250));
            // Added as a step, so the third-page panels wait until both harrow panels have faded
            // out.
            CS08.Add(harrowFade);
            CS08.Add(secondImg1.GetFadeInScript(500));
            CS08.Add(new SEPauser(6000));
            CS08.Add(secondImg2.GetFadeInScript(500));
            CS08.Add(new SEPauser(3500));
            CS08.Add(secondImgFade);
            CS08.Add(new SEPauser(1000));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS08C, 6000);
            }));
            // After subtitle C there is an 8000 ms pause, and then introScript returns the game to
            // play.
            CS08.Add(new SEPauser(8000));
            CS08.Add(new SEDelegator(delegate(object o)
            {
                game.processHost.Add(introScript);
            }));

            SEProcess delayedRadiation = new SEProcess();
            delayedRadiation.Add(new SEPauser(1500));
            // The radiation lands 1500 ms after the pulse sound, about 500 ms after the red flash.
            delayedRadiation.Add(new SEMessageSender(this, "RadiateWorld"));

            ((Cell)game).redFlash.alphaTweener.Duration = 2500;
            ((Cell)game).redFlash.flashFunction.Start = 0.2f;
            ((Cell)game).redFlash.flashFunction.Coeff = 0.9f;

            gameScriptRadiate = new SEProcess();
            gameScriptRadiate.Add(new SEPauser(10000));
            gameScriptRadiate.Add(new SEDelegator(delegate(object o)
            {
                game.processHost.Add(delayedRadiation);
                
                game.audioManager.Play("RadiationPulse");
            }));
            gameScriptRadiate.Add(new SEPauser(1000));
            gameScriptRadiate.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).redFlash.Flash();
                game.processHost.Add(delayedInfo);
            }));
        }
    }

    public override void BuildLevel()
    {
        // BuildScripts runs first so that spawnPauser and the spawn and glitch scripts exist
        // before Start or introScript use them.
        BuildScripts();

        game.skybox = new SESkyBox(game.Content, "skyboxes\\TissueGeneral");

        // Ambient and throb colours for this level.
        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.2f, 0.1f, 0.1f, 1);
        ambientThrobColor = new Vector3(0.35f, 0.2f, 0.2f);
        whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);
        ((Cell)game).LoadScreenMove(0.3f);

        int[] size = game.BoardSize;
        GDCell[][][] matrix = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;

        GDDelegateCell memFiller = new GDDelegateCell(FillMembraneInverted);
        int memWidth = 2;

        GDVector3Int membranePlaneAnchor = new GDVector3Int((int)(size[0] * 0.2f), (int)(size[1] * 0.77f), (int)size[2]);
        GDVector3Int membranePlaneDirection = new GDVector3Int((int)(size[0] * 0.4f), (int)(size[1] * 0.49f), 0);
        GDVector3Int membranePlaneEdge = new GDVector3Int(0, 0, size[2]);
        GDVector3Int membranePlaneAnchor2 = new GDVector3Int((int)(size[0] * -0.1f), 0, 0);
        // The first membrane plane uses the mirrored colour lookup. The two planes that follow use
        // FillMembrane.
        GDUtils.FillPlane(memFiller, memWidth, membranePlaneAnchor, membranePlaneDirection, membranePlaneEdge, membranePlaneAnchor2,
            new float[] { 0, 2.0f, 0, 0.5f },
            new float[] { 0.5f, 3.0f, 7.0f, 4 },
            new float[] { 0, 1.0f, 0, 0.5f },
            new float[] { 0.5f, 2.0f, 3.0f, 5 });

        ((Cell)game).LoadScreenMove(0.6f);

        memFiller = new GDDelegateCell(FillMembrane);
        memWidth = 2;

        membranePlaneAnchor = new GDVector3Int((int)(size[0] * 0.19f), (int)(size[1] * 0.77f), (int)size[2]);
        membranePlaneDirection = new GDVector3Int((int)(size[0] * 0.39f), (int)(size[1] * 0.49f), 0);
        GDVector3Int membranePlaneAnchor3 = new GDVector3Int((int)(size[0] * 0.55f), 0, (int)size[2]);
        GDVector3Int membranePlaneEdge2 = new GDVector3Int((int)(size[0] * 0.35f), 0, 0);
        GDUtils.FillPlane(memFiller, memWidth, membranePlaneAnchor, membranePlaneDirection, membranePlaneAnchor3, membranePlaneEdge2,
            new float[] { 0, 2.0f, 0, 0.5f },
            new float[] { 0.5f, 3.0f, 7.0f, 4 },
            new float[] { 0, -2.0f, 0, 0.5f },
            new float[] { 0.5f, 2.0f, 3.0f, 5 });

        ((Cell)game).LoadScreenMove(0.7f);

        memFiller = new GDDelegateCell(FillMembrane);
        memWidth = 2;

        GDVector3Int membranePlaneCorner1 = new GDVector3Int(0, size[1], size[2]);
        GDVector3Int membranePlaneCorner2 = new GDVector3Int((int)(size[0] * 0.05f), size[1], 0);
        GDVector3Int membranePlaneCorner3 = new GDVector3Int((int)(size[0] * 0.20f), (int)(size[1] * 0.75f), size[2]);
        GDVector3Int membranePlaneCorner4 = new GDVector3Int((int)(size[0] * 0.40f), (int)(size[1] * 0.45f), 0);

        GDUtils.FillPlane(memFiller, memWidth, membranePlaneCorner1, membranePlaneCorner2, membranePlaneCorner3, membranePlaneCorner4,
            new float[] { 0, 2.0f, 0, 0.5f },
            new float[] { 0.5f, 3.0f, 7.0f, 4 },
            new float[] { 0, 1.0f, 0, 0.5f },
            new float[] { 0.5f, 2.0f, 3.0f, 5 });

        ((Cell)game).LoadScreenMove(0.8f);

        //build circuit zones
        int minRad = (int)(size[0] * 0.23f);
        int halfMinRad = minRad / 2;


        GDVector3Int midCircuit = new GDVector3Int((int)(minRad * 3.5f), (int)(minRad * 1.4f), (int)(minRad * 1.7f));
        BuildCircuitCube(new GDDelegateCell(FillCicuitStructure), midCircuit, minRad, 1);

        GDVector3Int bottomCircuit = new GDVector3Int((int)(minRad * 3.5f), (int)(minRad * 1f), (int)(minRad * 3.5f));
        BuildCircuitCube(new GDDelegateCell(FillCicuitStructure), bottomCircuit, minRad, 1);

        // Runs after both cubes are built and before the seed pods are filled into them.
        InsulateCircuits();

        // Set before FillEllipsoid, which calls FillSeedPod1 and FillSeedPod2, because those read
        // these centres.
        seedPodCenter1 = midCircuit;
        seedPodCenter2 = bottomCircuit;

        // With halfMinRad = 11 the pod radius is 9. Cells at a rounded distance of 9 fall outside
        // every threshold band in FillSeedPod and are always left unpicked.
        GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod1),
            seedPodCenter1, halfMinRad - 2, halfMinRad - 2, halfMinRad - 2);

        GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod2),
            seedPodCenter2, halfMinRad - 2, halfMinRad - 2, halfMinRad - 2);

        ((Cell)game).LoadScreenMove(0.9f);

        //build TCells

        GDVector3Int tCellCenter1 = new GDVector3Int((int)(size[0] * 0.1f), (int)(size[1] * 0.5f), (int)(size[2] * 0.2f));
        GDVector3Int tCellCenter2 = new GDVector3Int((int)(size[0] * 0.58f), (int)(size[1] * 0.3f), (int)(size[2] * 0.35f));
        GDVector3Int tCellCenter3 = new GDVector3Int((int)(size[0] * 0.9f), (int)(size[1] * 0.2f), (int)(size[2] * 0.1f));
        GDVector3Int tCellCenter4 = new GDVector3Int((int)(size[0] * 0.9f), (int)(size[1] * 0.9f), (int)(size[2] * 0.85f));
        GDVector3Int tCellCenter5 = new GDVector3Int((int)(size[0] * 0.1f), (int)(size[1] * 0.58f), (int)(size[2] * 0.7f));

        int minRad2 = 35;
        int halfMinRad2 = 30;

        // Four passes over five centres fill 20 jittered ellipsoids. If Random() returns 75, the
        // jitter is 75/30 - 2 = 0 and the radius is 2 + 75/35 = 4 in integer division.
        for (int i = 0; i < 4; i++)
        {
            GDVector3Int jit = new GDVector3Int(GDUtils.Random() / halfMinRad2 - 2, GDUtils.Random2() / halfMinRad2 - 2, GDUtils.Random3() / halfMinRad2 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillTCell),
            tCellCenter1 + jit, 2 + GDUtils.Random() / minRad2, 2 + GDUtils.Random2() / minRad2, 2 + GDUtils.Random3() / minRad2);
            jit = new GDVector3Int(GDUtils.Random() / halfMinRad2 - 2, GDUtils.Random2() / halfMinRad2 - 2, GDUtils.Random3() / halfMinRad2 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillTCell),
            tCellCenter2 + jit, 2 + GDUtils.Random() / minRad2, 2 + GDUtils.Random2() / minRad2, 2 + GDUtils.Random3() / minRad2);
            jit = new GDVector3Int(GDUtils.Random() / halfMinRad2 - 2, GDUtils.Random2() / halfMinRad2 - 2, GDUtils.Random3() / halfMinRad2 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillTCell),
            tCellCenter3 + jit, 2 + GDUtils.Random() / minRad2, 2 + GDUtils.Random2() / minRad2, 2 + GDUtils.Random3() / minRad2);
            jit = new GDVector3Int(GDUtils.Random() / halfMinRad2 - 2, GDUtils.Random2() / halfMinRad2 - 2, GDUtils.Random3() / halfMinRad2 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillTCell),
            tCellCenter4 + jit, 2 + GDUtils.Random() / minRad2, 2 + GDUtils.Random2() / minRad2, 2 + GDUtils.Random3() / minRad2);
            jit = new GDVector3Int(GDUtils.Random() / halfMinRad2 - 2, GDUtils.Random2() / halfMinRad2 - 2, GDUtils.Random3() / halfMinRad2 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillTCell),
            tCellCenter5 + jit, 2 + GDUtils.Random() / minRad2, 2 + GDUtils.Random2() / minRad2, 2 + GDUtils.Random3() / minRad2);
        }

        ((Cell)game).LoadScreenMove(1);
    }

    public void BuildScripts()
    {
        // The first spawn waits 90000 ms. FinishSpawningAJig later shortens this pauser's
        // duration.
        spawnPauser = new SEPauser(90000);
        spawnPauser.Type = SEProcessType.Destroy;
        gameScriptSpawn = new SEProcess();
        gameScriptSpawn.Add(spawnPauser);
        gameScriptSpawn.Add(new SEMessageSender(this, "SpawnAJig"));

        numJigsDrawn = 0;

        // The first glitch fires 1000 ms after delayedInfo queues this script. Later waits come
        // from glitchSpawnDelay.
        glitchPauser = new SEPauser(1000);
        gameScriptGlitch = new SEProcess();
        gameScriptGlitch.Add(glitchPauser);
        gameScriptGlitch.Add(new SEMessageSender(this, "Glitch"));
    }

    public override void FillMembrane(GDCell cell)
    {
        // Alpha is forced to 34, and the packed colour is stored both as the cell modifier and as
        // the voxel colour.
        Color col = membranePixels[cell.voxel.Z, cell.voxel.Y];
        col.A = (byte)34;

        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = 0;
        cell.cellModifier = (int)col.PackedValue;
        cell.voxel.color = (int)col.PackedValue;
    }

    public void FillMembraneInverted(GDCell cell)
    {
        // Mirrors the Y lookup around 100, so this plane's colours run opposite to FillMembrane's.
        Color col = membranePixels[cell.voxel.Z, 100 - cell.voxel.Y];
        col.A = (byte)34;

        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = 0;
        cell.cellModifier = (int)col.PackedValue;
        cell.voxel.color = (int)col.PackedValue;
    }

    public virtual void FillSeedPod1(GDCell cell)
    {
        FillSeedPod(cell, seedPodCenter1);
    }

    public virtual void FillSeedPod2(GDCell cell)
    {
        FillSeedPod(cell, seedPodCenter2);
    }

    /// <summary>
    /// Every cell in the ellipsoid becomes a Seed. The rounded distance from the centre sets the
    /// chance of a cell being picked: 70 at distances 2 to 4, 50 at 5 and 6, 15 at 7 and 8, and 0
    /// at the centre, at 1 and at 9 or more.
    /// </summary>
    public virtual void FillSeedPod(GDCell cell, GDVector3Int seedPodCenter)
    {
        float dist = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X) +
                               (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y) +
                               (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));
        // Rounding lets the equality checks below match whole distances. For example, 3.4 becomes
        // 3, which gives a threshold of 70.
        dist = (float)Math.Round(dist);
        int threshold = 0;

        if (dist == 2 || dist == 3 || dist == 4)
        {
            threshold = 70;
        }
        if (dist == 5 || dist == 6)
        {
            threshold = 50;
        }
        if (dist == 7 || dist == 8)
        {
            threshold = 15;
        }

        int randNum = GDUtils.Random();
        if (randNum < threshold)
        {
            // Only picked cells within distance 4 can take this first state, and only when two
            // further rolls also pass.
            if (dist < 5 && GDUtils.Random2() < 2 && GDUtils.Random3() < 50)
            {
                cell.cellType = (int)CellTypes.Seed;
                cell.cellState = -16711680;
                cell.cellModifier = (int)CellColors.JumpingEnd;
                cell.voxel.color = -16711680;
            }
            else
            {
                cell.cellType = (int)CellTypes.Seed;
                cell.cellState = -16777216;
                cell.cellModifier = (int)CellColors.GreenSeedEnd;
                cell.voxel.color = -16777216;
            }
        }
        else
        {
            // This is the unpicked state that InitializeHUD subtracts from the seed count.
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = -15658735;
            cell.cellModifier = -16777216;
            cell.voxel.color = -15658735;
        }
    }

    public override bool Process(long now)
    {
        // The level counts as finished when either the base process or this level's own terminated
        // flag says so.
        bool termed = base.Process(now);
        if (terminated || termed)
        {
            return true;
        }
        return false;
    }

    public override void UpdateState()
    {
        base.UpdateState();

        // No win or loss is decided while a cutscene runs.
        if (game.GameState == GameState.Cutscene)
            return;

        // A missing Membrane entry is treated as all membrane gone, and the level is lost.
        if (!counts.ContainsKey((int)CellTypes.Membrane))
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }

        // Zero entries are added so that the comparisons below have a count to read when no cells
        // of that type exist.
        if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
        {
            counts.Add((int)CellTypes.JumpingCancer, 0);
        }

        if (!counts.ContainsKey((int)CellTypes.Seed))
        {
            counts.Add((int)CellTypes.Seed, 0);
        }

        // Both loss checks come before the win check, so an update that meets a loss and the win
        // conditions ends as a loss.
        if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose)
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

        // A win needs all three counts at or below their win thresholds at once.
        if (counts[(int)CellTypes.Seed] <= seedThresholdWin && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin && counts[1024] <= circuitThresholdWin)
        {
            DoneMessage = "LevelWon";
            CallData = CellLevelWonReason.Lev10Done;
            End();
        }
    }

    public override void End()
    {
        // Only scripts still queued are removed. The spawn and glitch loops are stopped too, so a
        // return still in flight queues neither again.
        if (game.processHost.Processables.Contains(introScript))
        {
            game.processHost.Remove(introScript);
        }
        if (game.processHost.Processables.Contains(delayedInfo))
        {
            game.processHost.Remove(delayedInfo);
        }
        if (game.processHost.Processables.Contains(gameScriptRadiate))
        {
            game.processHost.Remove(gameScriptRadiate);
        }
        if (game.processHost.Processables.Contains(gameScriptSpawn))
        {
            game.processHost.Remove(gameScriptSpawn);
        }
        if (game.processHost.Processables.Contains(gameScriptGlitch))
        {
            game.processHost.Remove(gameScriptGlitch);
        }

        // Only the Level10 voice lines are unloaded here, and base.End runs after the scripts are
        // removed.
        game.audioManager.UnloadSound("Voice/Level10/10_info1");
        game.audioManager.UnloadSound("Voice/Level10/10_info2");
        game.audioManager.UnloadSound("Voice/Level10/10_info3");
        game.audioManager.UnloadSound("Voice/Level10/10_info4");
        game.audioManager.UnloadSound("Voice/Level10/10_info5");

        base.End();
    }

    public override void MessageReceived(SEMessage message)
    {
        // The base class handles the message first, and then this level's own names are matched.
        base.MessageReceived(message);
        switch (message.name)
        {
            case "RadiateWorld":
                RadiateWorld();
                break;
            case "SpawnAJig":
                CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
                EnemyNaniteJigArgs args = new EnemyNaniteJigArgs();
                // Z starts 6 cells in from the low face. Y starts 15 cells in from the low face,
                // offset by a random amount that shrinks with the board edge.
                args.startPos.Z = GDUtils.Random(game.BoardSize[2] - 12) + 6;
                args.startPos.Y = GDUtils.Random(game.BoardSize[1] - 26) + 15;
                // Half the jigs start at X = 1 heading right and the rest start at the far X face
                // heading left; every jig then turns down.
                if (GDUtils.Random() < 50)
                {
                    args.startPos.X = 1;
                    args.startOrientation = Vector3.Right;
                    args.turnOrientation = Vector3.Down;
                }
                else
                {
                    args.startPos.X = game.BoardSize[0] - 1;
                    args.startOrientation = Vector3.Left;
                    args.turnOrientation = Vector3.Down;
                }
                enemy.Show();
                enemy.GrowAJig(args);
                numJigsDrawn++;
                // The follow-up message decides whether to requeue the spawn script.
                SECore.SendMessageDelayed("FinishSpawningAJig", this);
                break;

            case "FinishSpawningAJig":
                // Spawning stops after 20 jigs or with the level. Below that, the pauser is rearmed
                // for a random 2000 to 2000+jigSpawnDelay ms and the same spawn script is queued
                // again. The first wait is 90000 ms.
                if (numJigsDrawn < 20)
                {
                    SECore.messagePool.Return((SEMessageSender)message.callData);
                    spawnPauser.duration = 2000 + GDUtils.Random(jigSpawnDelay);
                    if (!terminated)
                        game.processHost.Add(gameScriptSpawn);
                }
                break;

            case "Glitch":
                ((Cell)game).RunGlitchScript();
                SECore.SendMessageDelayed("FinishGlitch", this);
                break;

            case "FinishGlitch":
                SECore.messagePool.Return((SEMessageSender)message.callData);
                // The glitch loop has no count limit; it stops with the level. Each cycle waits
                // Random(glitchSpawnDelay) ms, so with the 17500 default a wait can be near zero.
                glitchPauser.duration = GDUtils.Random(glitchSpawnDelay);
                if (!terminated)
                    game.processHost.Add(gameScriptGlitch);
                break;
        }
    }

    /// <summary>
    /// Bullets and the cutter are taken away, and circuit cells on a sparse grid inside the
    /// reaction area are switched to state 4.
    /// </summary>
    public void RadiateWorld()
    {
        ((Cell)game).hasBullets = false;
        ((Cell)game).hasCutter = false;

        // The walk stays one cell inside the reaction area on every side. For example, a start of
        // 0 and an end of 20 become 1 and 19.
        int startX = game.gameReactor.reactor.ReactionAreaStart.X + 1;
        int startY = game.gameReactor.reactor.ReactionAreaStart.Y + 1;
        int startZ = game.gameReactor.reactor.ReactionAreaStart.Z + 1;

        int endX = game.gameReactor.reactor.ReactionAreaEnd.X - 1;
        int endY = game.gameReactor.reactor.ReactionAreaEnd.Y - 1;
        int endZ = game.gameReactor.reactor.ReactionAreaEnd.Z - 1;

        GDCell[][][] matrix = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;
        // A stride of 3 on each axis visits about one cell in 27. With the bounds 1 and 19, x
        // takes 1, 4, 7, 10, 13 and 16.
        for (int z = startZ; z < endZ; z += 3)
        {
            for (int y = startY; y < endY; y += 3)
            {
                for (int x = startX; x < endX; x += 3)
                {
                    GDCell cell = matrix[x][y][z];

                    if (cell.cellType == (int)CellTypes.Circuit)
                    {
                        cell.cellState = 4;
                        cell.cellModifier = 35;
                    }
                }
            }
        }
    }
}
