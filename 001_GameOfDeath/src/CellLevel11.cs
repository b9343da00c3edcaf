/*
 * Runs level 11 of the cell game. It fills the board with three membrane planes coloured from a
 * texture and four seed-pod ellipsoids, then drives play through chained SEProcess scripts.
 * PlayIntro queues the CS09 cutscene, whose last step queues introScript. That script starts
 * gameplay, fades in from black, plays the intro line and queues delayedDialogue, which in turn
 * starts the repeating glitch loop and two later voice lines. The glitch loop passes control back
 * and forth between gameScriptGlitch and MessageReceived until the level is terminated. On each
 * update outside the cutscene, UpdateState compares cell counts against the thresholds set in
 * InitializeHUD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using GameOfDeath;

public class CellLevel11 : CellLevel {
    /// <summary>
    /// Upper bound given to GDUtils.Random when FinishGlitch re-arms glitchPauser, so every glitch
    /// after the first waits a fresh random time below this.
    /// </summary>
    public int glitchSpawnDelay = 20000;
    /// <summary>
    /// The four pod centers are set in BuildLevel before the ellipsoid fills run; FillSeedPod
    /// measures distance from them, and seedPodCenter3 also picks out the pod with the solid core.
    /// </summary>
    private GDVector3Int seedPodCenter1;
    private GDVector3Int seedPodCenter2;
    private GDVector3Int seedPodCenter3;
    private GDVector3Int seedPodCenter4;
    public SEProcess introScript;
    /// <summary>
    /// Queued by introScript's last step, so its pauses count from the moment the intro line
    /// starts.
    /// </summary>
    public SEProcess delayedDialogue;
    public SEProcess CS09;
    public bool playedDestroyComment;
    // Textures
    private Texture2D tex_01_01; // CS09_PAGE01_PANEL01
    private Texture2D tex_01_02; // CS09_PAGE01_PANEL02
    private Texture2D tex_01_03; // CS09_PAGE01_PANEL03
    private Texture2D tex_01_04; // CS09_PAGE01_PANEL04
    /// <summary>
    /// Reset to StrategyComment.None by InitializeVoice.
    /// </summary>
    public StrategyComment voiceLastStrategy;
    // script stuff
    public SEProcess gameScriptGlitch;
    /// <summary>
    /// Held as a field so FinishGlitch can change its duration before gameScriptGlitch is queued
    /// again; BuildScripts sets the first wait to 1000.
    /// </summary>
    private SEPauser glitchPauser;
    // lev11 specific
    private Color[] membranePixels;
    private Texture2D membraneTexture;
    public CellLevel11(GDGame _game)
        : base(_game) {
        Name = "Lev11";
        hudOrders = CellGame.Resources.Strings.OrdersLev11;
        voiceActive = false;
        stats = game.Stats;
        budFormationChance2 = 10;
    }

    public override void Preload() {
        membraneTexture = SECore.contentScratch.Load<Texture2D>("Textures/L01Membrane");
        // The buffer holds one Color per texel, Width times Height, which is the size GetData
        // needs to copy the whole texture.
        this.membranePixels = new Color[this.membraneTexture.Width * this.membraneTexture.Height];
        this.membraneTexture.GetData<Color>(this.membranePixels);
        base.Preload();
    }

    /// <summary>
    /// The cutscene textures are loaded just before BuildCutScene, because that method reads their
    /// widths and heights to lay out the panels.
    /// </summary>
    public override void PreloadThreaded() {
        base.PreloadThreaded();
        introScript = new SEProcess();
        introScript.Type = 1;
        // First intro step: builds the enemy nanites, returns GameState to Playing so UpdateState
        // resumes its checks, and sets voiceLastFinishTime five seconds past SECore.now.
        introScript.Add(
            new SEDelegator(
                delegate {
                    StartGameplay();
                    voicePlaying = false;
                    voiceLastFinishTime = SECore.now + 5000;
                    game.GameState = GameState.Playing;
                    ((Cell)game).screenCurrent = CellScreens.Playing;
                    SetDefaultSong();
                }
            )
        );
        // Fades the black overlay out over 1000; StartMusic left that overlay fully opaque.
        introScript.Add(
            game.black.GetFadeOutScript(1000)
        );
        introScript.Add(
            new SEPauser(4000)
        );
        // After a 4000 pause the intro line plays and the dialogue script is queued.
        introScript.Add(
            new SEDelegator(
            delegate {
                PlayScriptedLine("Voice/Level11/11_intro");
                game.processHost.Add(delayedDialogue);
            }
            )
        );

        // Timeline from the intro line: the glitch loop is queued at 5000, 11_info2 plays at about
        // 65000 and 11_info1 at about 105000, so info2 comes first.
        delayedDialogue = new SEProcess();
        delayedDialogue.Add(
            new SEPauser(5000)
        );
        delayedDialogue.Add(
            new SEDelegator(
            delegate {
                game.processHost.Add(gameScriptGlitch);
            }
            )
        );
        delayedDialogue.Add(
            new SEPauser(60000)
        );
        delayedDialogue.Add(
            new SEDelegator(
            delegate {
                PlayScriptedLine("Voice/Level11/11_info2");
            }
            )
        );
        delayedDialogue.Add(
            new SEPauser(40000)
        );
        delayedDialogue.Add(
            new SEDelegator(
            delegate {
                PlayScriptedLine("Voice/Level11/11_info1");
            }
            )
        );
        // These three clips are unloaded again in End.
        game.audioManager.LoadSoundScratch("Voice/Level11/11_intro");
        game.audioManager.LoadSoundScratch("Voice/Level11/11_info1");
        game.audioManager.LoadSoundScratch("Voice/Level11/11_info2");
        tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS09/CS09_PAGE01_PANEL01");
        tex_01_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS09/CS09_PAGE01_PANEL02");
        tex_01_03 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS09/CS09_PAGE01_PANEL03");
        tex_01_04 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS09/CS09_PAGE01_PANEL04");
        BuildCutScene();
    }

    public override void InitializeHUD() {
        // cancer tracker vars
        cancerThresholdLose = 50000;
        cancerThresholdWin = 6000;
        cancerThresholdNearlyGone = 8000;
        cancerThresholdInvading = 18000;
        cancerThresholdOvergrown = 30000;
        cancerThresholdCritical = 40000;
        hudCancerCenterPadding = 2500;
        hudCancerDraw = true;

        // membrane tracker vars
        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        // The win mark is two above the membrane count on the freshly built board; for example,
        // 30000 membrane cells give 30002.
        membraneThresholdWin = membraneThresholdStart + 2;
        membraneThresholdLose = 8000;
        membraneThresholdFine = 24000;
        membraneThresholdDamaged = 20000;
        membraneThresholdWeakened = 16000;
        membraneThresholdNearlyGone = 12000;
        membraneThresholdLosingRegion = 3997;
        hudMembraneDraw = true;

        // DNA tracker vars
        seedThresholdLose = game.gameReactor.model.CountCellsOfType((int)CellTypes.Seed) - game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)CellColors.DudSeedStart) + 10;
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin = 25;
        seedThresholdLosingRegion = 0;
        seedThresholdWinningRegion = 25;
        hudSeedDraw = true;
        hudSeedShowWinning = true;
        hudSeedShowLosing = false;

        // Set before the base call and set again in Start.
        hudCancerState = HUDState.Won;

        base.InitializeHUD();
    }
    /// <summary>
    /// Gives the player only the cutter, with spikes charged at the start through spikeChargeCoeff.
    /// </summary>
    public override void Start(long now) {
        base.Start(now);

        ((Cell)game).hasBuckyfiber = false;
        ((Cell)game).hasBullets = false;
        ((Cell)game).hasCutter = true;
        // charge spikes to start
        ((Cell)game).spikeChargeCoeff = 60;

        playedDestroyComment = false;
        hudCancerState = HUDState.Won;
    }
    /// <summary>
    /// Only makes the black overlay opaque; the song is chosen later by SetDefaultSong in
    /// introScript's first step.
    /// </summary>
    public override void StartMusic() {
        game.black.Alpha = 255;
    }
    /// <summary>
    /// Draws three nanite jigs that start at the top of the board, run down along Y and turn toward
    /// -X. On a 100×100×100 board the starts are (25,100,46), (20,100,46) and (15,100,46), the turn
    /// points are (25,40,46), (20,45,46) and (15,50,46), and each jig is 12 long.
    /// </summary>
    public virtual void StartGameplay() {
        int[] size = game.BoardSize;
        CellLib.EnemyNaniteJigArgs args = new CellLib.EnemyNaniteJigArgs();
        args.spikeOnWire1Location = 0.4f;
        args.spikeOnWire1Direction = GDDirection.Back;
        args.spikeOnWire2Location = 0.6f;
        args.spikeOnWire2Direction = GDDirection.Back;
        Vector3 currStart = new Vector3(size[0] * 0.25f, size[1], size[2] * 0.46f);
        Vector3 startIncrement = new Vector3(-5, 0, 0);
        Vector3 endStart = new Vector3(size[0] * 0.25f, size[1] * 0.4f, size[2] * 0.46f);
        Vector3 endIncrement = new Vector3(-5, 5, 0);
        int maxLength = (int)(size[1] * 0.12f);
        args.startOrientation = new Vector3(0, -1, 0);
        args.turnOrientation = new Vector3(-1, 0, 0);
        args.jigLength = maxLength;
        for (int i = 0; i < 3; i++) {
            args.turnPosition = endStart;
            args.startPos = currStart;
            CellLib.CellEnemyNanite jig = ((Cell)game).GetEnemyNanite();
            jig.DrawAJig(args, true);
            jig.Show();
            currStart += startIncrement;
            endStart += endIncrement;
        }
        InsulateCircuits();
    }


    public override void PlayIntro() {
        game.processHost.Add(CS09);
    }
    /// <summary>
    /// Lays out panels 1 to 3 side by side in a top row and panel 4 across their full width below.
    /// The null check makes the widgets and CS09 get built only once.
    /// </summary>
    public void BuildCutScene() {
        if (CS09 == null) {
            int imageHeight = tex_01_01.Height + tex_01_02.Height;
            int imageWidth = tex_01_01.Width + tex_01_02.Width + tex_01_03.Width;
            double scaleF = this.scale;
            int scaleWidth = (int)(scaleF * imageWidth);

            // x1 is used as a vertical coordinate: the top row ends at drawRect.Y plus safeArea.Y
            // scaled by panel 1's share of the combined height. With heights 300 and 200, that
            // share is 0.6. y1 is the bottom of drawRect.
            int x1 = this.drawRect.Y + (int)(this.safeArea.Y * ((float)tex_01_01.Height / (float)imageHeight));
            int y1 = this.drawRect.Y + this.drawRect.Height;
            int xBase1 = this.screenCenter.X - scaleWidth / 2;

            // The column edges are running sums of scaled widths, and each width is taken as the
            // difference of two edges, so neighbouring panels meet exactly. With scale 0.5, widths
            // 400, 300 and 500, and a center at 640, the edges are 340, 540, 690 and 940.
            int xBase2 = (int)(xBase1 + tex_01_01.Width * scaleF);
            int xBase3 = (int)(xBase2 + tex_01_02.Width * scaleF);
            int xBase4 = (int)(xBase3 + tex_01_03.Width * scaleF);

            // top left
            SEWidgetBox top1 = new SEWidgetBox(game.spriteBatch, tex_01_01);
            top1.Listeners.Add(game);
            top1.Layer = 1001;
            top1.Extent = new Rectangle(xBase1, this.drawRect.Y, xBase2 - xBase1, x1 - this.drawRect.Y);

            // top middle
            SEWidgetBox top2 = new SEWidgetBox(game.spriteBatch, tex_01_02);
            top2.Listeners.Add(game);
            top2.Layer = 1002;
            top2.Extent = new Rectangle(xBase2, this.drawRect.Y, xBase3 - xBase2, x1 - this.drawRect.Y);

            // top right
            SEWidgetBox bottom1 = new SEWidgetBox(game.spriteBatch, tex_01_03);
            bottom1.Listeners.Add(game);
            bottom1.Layer = 1003;
            bottom1.Extent = new Rectangle(xBase3, this.drawRect.Y, xBase4 - xBase3, x1 - this.drawRect.Y);

            // bottom
            SEWidgetBox bottom2 = new SEWidgetBox(game.spriteBatch, tex_01_04);
            bottom2.Listeners.Add(game);
            bottom2.Layer = 1004;
            bottom2.Extent = new Rectangle(xBase1, x1, xBase4 - xBase1, y1 - x1);

            // Gathers the four 1000 fade-outs into one CS09 step, run by an
            // SEProcessSynchronizerStatic processor.
            SEProcess fadeOutAll = new SEProcess();
            fadeOutAll.Processor = new SEProcessSynchronizerStatic();
            fadeOutAll.Add(top1.GetFadeOutScript(1000));
            fadeOutAll.Add(top2.GetFadeOutScript(1000));
            fadeOutAll.Add(bottom1.GetFadeOutScript(1000));
            fadeOutAll.Add(bottom2.GetFadeOutScript(1000));

            CS09 = new SEProcess();
            CS09.Type = 1;
            // Switching to GameState.Cutscene makes UpdateState return early, so the level cannot
            // be won or lost while the panels play.
            CS09.Add(
                new SEDelegator(
                delegate {
                    game.GameState = GameState.Cutscene;
                    ((Cell)game).screenCurrent = CellScreens.CS09;
                    game.audioManager.Play("Voice/CS09/CS09");
                    voicePlaying = true;
                }
                )
            );
            // Sequence: panel 1 fades in over 1000, pause 4000, subtitle shown for 8000, pause
            // 5000, panel 2, pause 8000, panel 3, pause 3000, panel 4, pause 5000, all fade out,
            // pause 1000.
            CS09.Add(
                top1.GetFadeInScript(1000)
            );
            CS09.Add(
                new SEPauser(4000)
            );
            CS09.Add(
                new SEDelegator(
                delegate {
                    ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS09A, 8000);
                }
                )
            );
            CS09.Add(
                new SEPauser(5000)
            );
            CS09.Add(
                top2.GetFadeInScript(500)
            );
            CS09.Add(
                new SEPauser(8000)
            );
            CS09.Add(
                bottom1.GetFadeInScript(500)
            );
            CS09.Add(
                new SEPauser(3000)
            );
            CS09.Add(
                bottom2.GetFadeInScript(500)
            );
            CS09.Add(
                new SEPauser(5000)
            );
            CS09.Add(
                fadeOutAll
            );
            CS09.Add(
                new SEPauser(1000)
            );
            // Hands control to introScript, which takes the game out of the cutscene state.
            CS09.Add(
                new SEDelegator(
                delegate {
                    game.processHost.Add(introScript);
                }
                )
            );
        }
    }
    public override void InitializeVoice() {
        base.InitializeVoice();
        voiceLastCancerSize = CancerSizeComment.None;
        voiceLastCancerFight = CancerFightComment.None;
        voiceLastMembraneSize = MembraneSizeComment.None;
        voiceLastStrategy = StrategyComment.None;

        // last state stuff
        cancerSamples.Clear();
        lastCancerSampleTime = 0;
        // 30 × 1000 gives a cooldown of 30000.
        voiceCoolDown = 30 * 1000;
    }
    /// <summary>
    /// BuildScripts runs first, so gameScriptGlitch already exists when delayedDialogue queues it.
    /// The three membrane planes sit at 0.95, 0.75 and 0.5 of the board height and all get the same
    /// parameter arrays; only the height and the third and fourth vectors change. LoadScreenMove
    /// advances the load screen between the steps.
    /// </summary>
    public override void BuildLevel() {
        base.BuildLevel();
        BuildScripts();

        // skybox
        game.skybox = new SESkyBox(game.Content, "skyboxes\\Lev11");

        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.025f, 0.05f, 0.05f, 1.0f);
        ambientThrobColor = new Vector3(0.1f, 0.2f, 0.2f);
        whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);

        ((Cell)game).LoadScreenMove(0.300f);
        int[] size = game.BoardSize;
        GDBrushData brushdata = game.gameReactor.model.BrushData;
        int startX = game.gameReactor.reactor.ReactionAreaStart.X;
        int startY = game.gameReactor.reactor.ReactionAreaStart.Y;
        int startZ = game.gameReactor.reactor.ReactionAreaStart.Z;
        int endX = game.gameReactor.reactor.ReactionAreaEnd.X;
        int endY = game.gameReactor.reactor.ReactionAreaEnd.Y;
        int endZ = game.gameReactor.reactor.ReactionAreaEnd.Z;
        GDUtils.FillPlane(new GDDelegateCell(FillMembrane), 2, new GDVector3Int((int)(size[0] * 0.8f), (int)(0.95f * size[1]), (int)(-0.2f * size[2])), new GDVector3Int((int)(1.2f * size[0]), (int)(0.95f * size[1]), (int)(0.2f * size[2])), 
            new GDVector3Int((int)(size[0] * 0.15f), 0, 0), new GDVector3Int(size[0], 0, (int)(size[2] * 0.9f)), 
            new float[] { 

                -1, 1, 0, 
                0.5f, 
                0.1f, 
                0.5f 
            }, 
            new float[] { 
                0.5f, 
                0.7f, 
                2, 
                1, 
                1, 
                0.5f 
            }, 
            new float[] { 
                -10, 
                0.3f, 
                0, 
                0.5f,
                1, 
                0.5f 
            }, 
            new float[] { 
                0.5f, 
                0.5f, 
                3, 
                5, 
                1, 
                0.5f 
            });

        {
            ((Cell)game).LoadScreenMove(0.500f);
            // plane 2
            GDUtils.FillPlane(new GDDelegateCell(FillMembrane), 2, new GDVector3Int((int)(size[0] * 0.8f), (int)(0.75f * size[1]), (int)(-0.2f * size[2])), new GDVector3Int((int)(1.2f * size[0]), (int)(0.75f * size[1]), (int)(0.2f * size[2])),
                new GDVector3Int((int)(size[0] * 0.35f), 0, 0), new GDVector3Int(size[0], 0, (int)(size[2] * 0.65f)),
                new float[] { 

                -1, 1, 0, 
                0.5f, 
                0.1f, 
                0.5f 
            }, 
            new float[] { 
                0.5f, 
                0.7f, 
                2, 
                1, 
                1, 
                0.5f 
            }, 
            new float[] { 
                -10, 
                0.3f, 
                0, 
                0.5f,
                1, 
                0.5f 
            }, 
            new float[] { 
                0.5f, 
                0.5f, 
                3, 
                5, 
                1, 
                0.5f 
            });
        }

        {
            ((Cell)game).LoadScreenMove(0.700f);
            // plane 3
            GDUtils.FillPlane(new GDDelegateCell(FillMembrane), 2, new GDVector3Int((int)(size[0] * 0.8f), (int)(0.5f * size[1]), (int)(-0.2f * size[2])), new GDVector3Int((int)(1.2f * size[0]), (int)(0.5f * size[1]), (int)(0.2f * size[2])),
                new GDVector3Int((int)(size[0] * 0.55f), 0, 0), new GDVector3Int(size[0], 0, (int)(size[2] * 0.45f)),
                 new float[] { 

                -1, 1, 0, 
                0.5f, 
                0.1f, 
                0.5f 
            }, 
            new float[] { 
                0.5f, 
                0.7f, 
                2, 
                1, 
                1, 
                0.5f 
            }, 
            new float[] { 
                -10, 
                0.3f, 
                0, 
                0.5f,
                1, 
                0.5f 
            }, 
            new float[] { 
                0.5f, 
                0.5f, 
                3, 
                5, 
                1, 
                0.5f 
            });
        }

        {
            ((Cell)game).LoadScreenMove(0.900f);
            // seed pods
            seedPodCenter1 = new GDVector3Int((int)(size[0] * 0.15f), (int)(size[1] * 0.3f), (int)(size[2] * 0.7f));
            seedPodCenter2 = new GDVector3Int((int)(size[0] * 0.55f), (int)(size[1] * 0.85f), (int)(size[2] * 0.8f));
            seedPodCenter3 = new GDVector3Int((int)(size[0] * 0.75f), (int)(size[1] * 0.8f), (int)(size[2] * 0.8f));
            seedPodCenter4 = new GDVector3Int((int)(size[0] * 0.30f), (int)(size[1] * 0.60f), (int)(size[2] * 0.74f));
            // Each FillSeedPodN reads its center field while its fill runs, so the centers are
            // assigned first. On a 100-unit board, pod 3 sits at (75,80,80) with radius 11.
            GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod1), seedPodCenter1, 8, 8, 8);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod2), seedPodCenter2, 8, 8, 8);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod3), seedPodCenter3, 11, 11, 11);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod4), seedPodCenter4, 5, 5, 5);
            ((Cell)game).LoadScreenMove(1.000f);
        }
    }
    /// <summary>
    /// The pauser goes into the process before the sender, so every pass waits and then sends
    /// "Glitch" to this level.
    /// </summary>
    public void BuildScripts() {
        glitchPauser = new SEPauser(1000);

        gameScriptGlitch = new SEProcess();
        gameScriptGlitch.Add(glitchPauser);
        gameScriptGlitch.Add(new SEMessageSender(this, "Glitch"));
    }
    /// <summary>
    /// Index is Y × texture width + X with no bounds check, so voxel X and Y must lie inside the
    /// texture. Alpha is forced to 17 before packing, and the packed value is stored in both
    /// cellModifier and voxel.color.
    /// </summary>
    public override void FillMembrane(GDCell cell) {
        Color pixel = this.membranePixels[cell.voxel.Y * this.membraneTexture.Width + cell.voxel.X];
        pixel.A = 17;
        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = 0;
        cell.cellModifier = (int)pixel.PackedValue;
        cell.voxel.color = (int)pixel.PackedValue;
    }
    public virtual void FillSeedPod1(GDCell cell) {
        FillSeedPod(cell, seedPodCenter1);
    }
    public virtual void FillSeedPod2(GDCell cell) {
        FillSeedPod(cell, seedPodCenter2);
    }
    public virtual void FillSeedPod3(GDCell cell) {
        FillSeedPod(cell, seedPodCenter3);
    }
    public virtual void FillSeedPod4(GDCell cell) {
        FillSeedPod(cell, seedPodCenter4);
    }
    /// <summary>
    /// Every filled cell becomes a Seed: green if the roll falls below the odds, otherwise a dud.
    /// The distance from the center is rounded, then turned into odds. Pod 3 gives 100 below 5.
    /// Otherwise distance 3 or 4 gives 70, distance 5 gives 15, and every other distance gives 0.
    /// For example, an offset of (3,4,0) rounds to 5, giving odds of 15, and the center of pods 1,
    /// 2 and 4 is always a dud.
    /// </summary>
    public virtual void FillSeedPod(GDCell cell, GDVector3Int seedPodCenter) {
        float dist = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X) + (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y) + (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));
        dist = (float)Math.Round(dist);
        int odds = 0;
        // Pod 3 is recognised by comparing the given center with seedPodCenter3.
        if(seedPodCenter == seedPodCenter3
            && dist < 5) {
            odds = 100;
        }
        else if(dist == 3 || dist == 4)
            odds = 70;
        if (dist == 5)
            odds = 15;


        int d100 = GDUtils.Random();
        if (d100 < odds) {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.GreenSeedStart;
            cell.cellModifier = (int)CellColors.GreenSeedEnd;
            cell.voxel.color = (int)CellColors.GreenSeedStart;
        }
        else {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.DudSeedStart;
            cell.cellModifier = (int)CellColors.DudSeedEnd;
            cell.voxel.color = (int)CellColors.DudSeedStart;
        }
        
    }

    /// <summary>
    /// Check order: skip while in the cutscene, then lose if no membrane count exists at all.
    /// Missing cancer or seed counts are filled in as 0 so the lookups below cannot fail. Then the
    /// membrane and cancer losses are checked before the win, so a board meeting both ends lost.
    /// Example: membrane 9000, cancer 5000 and seeds 20 win the level.
    /// </summary>
    public override void UpdateState() {
        base.UpdateState();
        if (game.GameState == GameState.Cutscene)
            return;
        if (!counts.ContainsKey((int)CellTypes.Membrane)) {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }
        if (!counts.ContainsKey((int)CellTypes.JumpingCancer)) {
            counts.Add((int)CellTypes.JumpingCancer, 0);
        }
        if (!counts.ContainsKey((int)CellTypes.Seed)) {
            counts.Add((int)CellTypes.Seed, 0);
        }
        if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose) {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }
        if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose) {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.CancerOverrun;
            End();
            return;
        }
        if (counts[(int)CellTypes.Seed] <= seedThresholdWin
            && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin) {
            DoneMessage = "LevelWon";
            CallData = CellLevelWonReason.Lev11Done;
            End();
        }
    }

    /// <summary>
    /// Adds nothing to the base voice update.
    /// </summary>
    public override void UpdateVoice() {
        base.UpdateVoice();
    }
    /// <summary>
    /// The scripts are taken off the host only if they are currently queued, because the level can
    /// end at any point in the intro or dialogue. The voice clips loaded in PreloadThreaded are
    /// unloaded here before the base cleanup.
    /// </summary>
    public override void End() {
        if (game.processHost.Processables.Contains(introScript)) {
            game.processHost.Remove(introScript);
        }
        if (game.processHost.Processables.Contains(delayedDialogue)) {
            game.processHost.Remove(delayedDialogue);
        }
        if (game.processHost.Processables.Contains(gameScriptGlitch)) {
            game.processHost.Remove(gameScriptGlitch);
        }
        game.audioManager.UnloadSound("Voice/Level11/11_intro");
        game.audioManager.UnloadSound("Voice/Level11/11_info1");
        game.audioManager.UnloadSound("Voice/Level11/11_info2");
        base.End();
    }

    /// <summary>
    /// "Glitch" runs the glitch script and schedules "FinishGlitch" through
    /// SECore.SendMessageDelayed. "FinishGlitch" hands the message's callData, cast to
    /// SEMessageSender, back to SECore.messagePool, re-arms glitchPauser with a random wait and
    /// queues gameScriptGlitch again unless the level has terminated, so the loop lasts until the
    /// level ends.
    /// </summary>
    public override void MessageReceived(SEMessage message) {
        base.MessageReceived(message);
        switch (message.name) {
            case "Glitch":
                ((Cell)game).RunGlitchScript();
                SECore.SendMessageDelayed("FinishGlitch", this);
                break;
            case "FinishGlitch":
                SECore.messagePool.Return((SEMessageSender)message.callData);
                // A new random wait below glitchSpawnDelay is drawn on every pass.
                glitchPauser.duration = GDUtils.Random(glitchSpawnDelay);
                if (!terminated)
                    game.processHost.Add(gameScriptGlitch);
                break;
        }
    }

    /// <summary>
    /// Picks a random X and Z inside the reaction area and places the germ one voxel above its
    /// lowest Y. The velocity has vertical component 8, and each horizontal component is
    /// GDUtils.Random(7) minus 3.
    /// </summary>
    public void SpawnRandomGerm() {
        int z = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Z - game.gameReactor.reactor.ReactionAreaStart.Z) + game.gameReactor.reactor.ReactionAreaStart.Z;
        int x = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.X - game.gameReactor.reactor.ReactionAreaStart.X) + game.gameReactor.reactor.ReactionAreaStart.X;
        Vector3 voxel = new Vector3(x, game.gameReactor.reactor.ReactionAreaStart.Y + 1, z);
        ((Cell)game).SpawnGerm(voxel, new Vector3(GDUtils.Random(7) - 3, 8, GDUtils.Random(7) - 3));
    }

    #region Comments
    /// <summary>
    /// Values stored in voiceLastStrategy; InitializeVoice resets it to None.
    /// </summary>
    public enum StrategyComment {
        None,
        UseBuckyfibers,
        AimForGlows,
        TakingTooLong,
        QuickProgress,
    }
    #endregion
}
