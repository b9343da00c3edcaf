/*
 * Builds and runs a marrow-themed level on the voxel board: it grows L-system marrow vines, sweeps
 * inert flipper slices and a diagonal barrier, draws buckyfiber and membrane lines, scatters
 * jumping-cancer clusters and fills three seed pods, then judges win or loss from cell counts on
 * each update. PreloadThreaded loads the cut-scene panels and builds two scripts: CS05, whose last
 * step queues introScript, and introScript, which shows help pages, returns to play, smoulders the
 * circuit box and queues a delayed voice hint. Fill callbacks passed to GDUtils helpers read
 * fields set earlier (bonePixels, the pod centres, circuitEnd), so those fields must be set before
 * the helpers run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using GameOfDeath;
using SimpleEngine;
using CellGame.Resources;

/// <summary>
/// Overrides the CellLevel hooks for one level; values stored in BuildLevel, such as the pod
/// centres and the circuit box, are read later by fill callbacks and scripted steps.
/// </summary>
public class CellLevel03 : CellLevel
{
    /// <summary>
    /// Centre of the main seed pod; FillSeedPod measures every voxel's distance from it, so it is
    /// assigned just before that pod's ellipsoid is filled.
    /// </summary>
    GDVector3Int seedPodCenter;
    /// <summary>
    /// Centres of the two cancer pods, read the same way by FillSeedPodCancer1 and
    /// FillSeedPodCancer2.
    /// </summary>
    GDVector3Int seedPodCenterCancer1;
    GDVector3Int seedPodCenterCancer2;

    /// <summary>
    /// Built in PreloadThreaded and queued by the last step of CS05; End removes it from the
    /// process host if it is still there.
    /// </summary>
    public SEProcess introScript;

    /// <summary>
    /// Pixel copy of the bone texture, filled in Preload; FillInert indexes it by voxel X and Y, so
    /// Preload must run before any inert fill.
    /// </summary>
    Color[] bonePixels;
    Texture2D boneTexture;

    /// <summary>
    /// Cut-scene process, built once by BuildCutScene and started by PlayIntro.
    /// </summary>
    public SEProcess CS05;

    /// <summary>
    /// Plays one voice line after a pause of 30000; it is only built in PreloadThreaded and starts
    /// when the final step of introScript adds it to the host.
    /// </summary>
    public SEProcess delayedHelpDialogue;

    /// <summary>
    /// Cut-scene panel textures; BuildCutScene reads their sizes, so they are loaded before it is
    /// called.
    /// </summary>
    Texture2D tex_01_01;
    Texture2D tex_01_02;
    Texture2D tex_01_03;

    /// <summary>
    /// Corners of the circuit-seed box filled in BuildLevel; circuitEnd is also where introScript
    /// later spackles smouldering circuit.
    /// </summary>
    GDVector3Int circuitStart;
    GDVector3Int circuitEnd;

    /// <summary>
    /// Sets the level name, the HUD orders text and two base-class chance values used by this
    /// level.
    /// </summary>
    public CellLevel03(GDGame _game)
        : base(_game)
    {
        Name = "Lev03";
        hudOrders = Strings.OrdersLev03;
        budFormationChance2 = 40;
        cancerInitialSproutChance2 = 88;
    }

    /// <summary>
    /// Loads the bone texture and copies its pixels into bonePixels before the base preload, so
    /// FillInert can sample colours from the array instead of the texture.
    /// </summary>
    public override void Preload()
    {
        boneTexture = SECore.contentScratch.Load<Texture2D>("Textures/bone");
        bonePixels = new Color[boneTexture.Width * boneTexture.Height];
        boneTexture.GetData(bonePixels);
        base.Preload();
    }

    public override void PreloadThreaded()
    {
        base.PreloadThreaded();

        // The delayed hint is a two-step process: a pause, then the voice line.
        delayedHelpDialogue = new SEProcess();
        delayedHelpDialogue.Add(new SEPauser(30000));
        delayedHelpDialogue.Add(new SEDelegator((o) =>
        {
            PlayScriptedLine("Voice/Level03/03_info1");
        }));


        // Fades the black overlay out; it is added to introScript after the help pages.
        SEProcess fadeOut = game.black.GetFadeOutScript(1000);
        
        // help1 carries the hint page and is added only under the condition below; help2 to help4
        // are always shown.
        SEProcess help1 = GetHelpTextScript(new string[] { Strings.Hint, Strings.Hint_Lev03_A0, Strings.Hint_Lev03_A1 }, 
            new Color[] { Color.LightYellow, Color.White, Color.White }
            );
        SEProcess help2 = GetHelpTextScript(new string[] { Strings.Help_Lev03_A0 },
            new Color[] { Color.LightYellow}
            );
        SEProcess help3 = GetHelpTextScript(new string[] { Strings.Help_Lev03_B0 },
            new Color[] { Color.LightYellow}
            );
        SEProcess help4 = GetHelpTextScript(new string[] { Strings.Help_Lev03_C0, Strings.Help_Lev03_C1_PC }, 
            new Color[] { Color.LightYellow, Color.White}
            );

        // Progressor-type script; its steps are added in the order they should play.
        introScript = new SEProcess();
        introScript.Type = SEProcessType.Progressor;
        // First step: switch to the help state and help screen and mark voice as playing before
        // any help page appears.
        introScript.Add(new SEDelegator((o) =>
        {
            game.GameState = GameState.Help;
            ((Cell)game).screenCurrent = CellScreens.Help;
            voicePlaying = true;
        }));
        // help1 is included only when the game's lastLevel equals name and lastLevelRepeats is
        // zero; otherwise the script goes straight to help2.
        if (((Cell)game).lastLevel == name && ((Cell)game).lastLevelRepeats == 0)
        {
            introScript.Add(help1);
        }
        
        introScript.Add(help2);
        introScript.Add(help3);
        introScript.Add(help4);

        // After the pages, clear voicePlaying, push voiceLastFinishTime 5000 past SECore.now,
        // restore the playing state and screen, and set the default song.
        introScript.Add(new SEDelegator((o) =>
        {
            voicePlaying = false;
            voiceLastFinishTime = SECore.now + 5000;
            game.GameState = GameState.Playing;
            ((Cell)game).screenCurrent = CellScreens.Playing;
            SetDefaultSong();
        }));

        introScript.Add(new SEPauser(1000));
        introScript.Add(fadeOut);
        // The lambda reads circuitEnd when it runs, not when it is created, so it uses the box
        // corner BuildLevel stored; FillSmoulder only alters cells that are already Circuit.
        introScript.Add(new SEDelegator((o) => {
            StartGameplay();
            GDUtils.DrawSpackle(FillSmoulder, circuitEnd, 4, 4, 4, 40);
        }));
        introScript.Add(new SEPauser(3000));
        // Last step: play the intro voice line and add delayedHelpDialogue, so its 30000 pause
        // counts from this moment.
        introScript.Add(new SEDelegator((o) =>
        {
            PlayScriptedLine("Voice/Level03/03_intro");
            game.processHost.Add(delayedHelpDialogue);
        }));



        // The panel textures must be loaded before BuildCutScene, which reads their heights and
        // widths.
        tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS05/CS05_PAGE01_PANEL01");
        tex_01_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS05/CS05_PAGE01_PANEL02");
        tex_01_03 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS05/CS05_PAGE01_PANEL03");
        // introScript is already assigned above; CS05's final step reads that field when it
        // executes.
        BuildCutScene();
        // Both level voice lines are loaded here and unloaded in End.
        game.audioManager.LoadSoundScratch("Voice/Level03/03_intro");
        game.audioManager.LoadSoundScratch("Voice/Level03/03_info1");

    }

    /// <summary>
    /// Sets the HUD thresholds; UpdateState later compares live counts with membraneThresholdLose,
    /// cancerThresholdLose, cancerThresholdWin and seedThresholdWin.
    /// </summary>
    public override void InitializeHUD()
    {
        cancerThresholdLose = 40000;
        cancerThresholdWin = 3000;

        cancerThresholdNearlyGone = 5000;
        cancerThresholdInvading = 10000;
        cancerThresholdOvergrown = 20000;
        cancerThresholdCritical = 32000;

        hudCancerDraw = true;
        hudCancerShowWinning = true;
        hudCancerBeingScored = true;

        // Seed loss threshold is the number of seed cells that are not dud-start seeds, plus 10;
        // for example 120 seeds of which 80 are duds gives 40 + 10 = 50. It counts the model as it
        // stands when this runs, and the start value is set equal to it.
        seedThresholdLose = game.gameReactor.model.CountCellsOfType((int)CellTypes.Seed) - game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)CellColors.DudSeedStart) + 10;
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin = 25;
        seedThresholdLosingRegion = 0;
        hudSeedDraw = true;
        hudSeedBeingScored = true;

        // Membrane start and win thresholds both equal the membrane cell count at this moment; the
        // loss and band thresholds are fixed numbers.
        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        membraneThresholdWin = membraneThresholdStart;
        membraneThresholdWinningRegion = 0;
        hudMembraneDraw = true;
        membraneThresholdLose = 30000;
        membraneThresholdLosingRegion = 4997;
        membraneThresholdNearlyGone = 35000;
        membraneThresholdWeakened = 40000;
        membraneThresholdDamaged = 48000;
        membraneThresholdFine = 58000;

        base.InitializeHUD();
    }

    /// <summary>
    /// Enables buckyfiber and bullets, disables the cutter, enters the help state and records the
    /// enemy seed count.
    /// </summary>
    public override void Start(long now)
    {
        base.Start(now);

        ((Cell)game).hasBuckyfiber = true;
        ((Cell)game).hasBullets = true;
        ((Cell)game).hasCutter = false;

        // The help state makes UpdateState return early until introScript switches to Playing.
        // EnemySeedCount below is green-start seeds plus dud-start seeds in the model.
        game.GameState = GameState.Help;
        ((Cell)game).screenCurrent = CellScreens.Help;
        ((Cell)game).EnemySeedCount = game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)CellColors.GreenSeedStart) + game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)CellColors.DudSeedStart);

    }

    public override void StartMusic()
    {
        
    }

    /// <summary>
    /// Starts the cut scene; CS05 is built in PreloadThreaded, so that must have run first.
    /// </summary>
    public override void PlayIntro()
    {
        game.processHost.Add(CS05);
    }

    public void StartGameplay()
    {
    }

    /// <summary>
    /// Lays out three panels and builds CS05 only while CS05 is null; later calls just reset the
    /// black overlay's alpha to 255.
    /// </summary>
    public void BuildCutScene() {
        game.black.Alpha = 255;
        if (CS05 == null)
        {
            // Panel one's bottom edge sits at dHeight, a share of safeArea.Y proportional to panel
            // one's height; e.g. heights 300 and 200 with safeArea.Y 500 give 500 * 300 / 500 =
            // 300, plus drawRect.Y.
            int totalHeight = tex_01_01.Height + tex_01_02.Height;

            int dHeight = drawRect.Y + (int)((((float)safeArea.Y)) * ((float)(tex_01_01.Height) / totalHeight));


            SEWidgetBox p01_01 = new SEWidgetBox(game.spriteBatch, tex_01_01);
            p01_01.Listeners.Add(game);
            p01_01.Layer = 1001;
            // x centres panel one on screenCenter.X using its scaled width; panel two uses the
            // same x and panel three is measured from it.
            int x = screenCenter.X - (int)(scale * tex_01_01.Width) / 2;
            p01_01.Extent = new Rectangle(x, dHeight - (int)((scale * tex_01_01.Height)), (int)(scale * tex_01_01.Width), (int)(scale * tex_01_01.Height));

            SEWidgetBox p01_02 = new SEWidgetBox(game.spriteBatch, tex_01_02);
            p01_02.Listeners.Add(game);
            p01_02.Layer = 1002;
            // Panel two starts at dHeight, directly below panel one's bottom edge.
            p01_02.Extent = new Rectangle(x, dHeight, (int)(scale * tex_01_02.Width), (int)(scale * tex_01_02.Height));

            SEWidgetBox p01_03 = new SEWidgetBox(game.spriteBatch, tex_01_03);
            p01_03.Listeners.Add(game);
            p01_03.Layer = 1003;
            // Panel three sits on the same row as panel two, shifted right by panel two's scaled
            // width.
            p01_03.Extent = new Rectangle((int)(x + (scale*tex_01_02.Width)), dHeight, (int)(scale*tex_01_03.Width), (int)(scale*tex_01_03.Height));

            // The three fade-outs are gathered into one process with SEProcessSynchronizerStatic
            // as its processor, so CS05 adds them as a single step.
            SEProcess fadeOutCutScene = new SEProcess();
            fadeOutCutScene.Processor = new SEProcessSynchronizerStatic();
            fadeOutCutScene.Add(p01_01.GetFadeOutScript(1000));
            fadeOutCutScene.Add(p01_02.GetFadeOutScript(1000));
            fadeOutCutScene.Add(p01_03.GetFadeOutScript(1000));

            CS05 = new SEProcess();
            CS05.Type = SEProcessType.Progressor;
            // Opens the cut scene: help state, CS05 screen, the CS05 voice track, and voicePlaying
            // set.
            CS05.Add(new SEDelegator((o) =>
            {
                game.GameState = GameState.Help;
                ((Cell)game).screenCurrent = CellScreens.CS05;
                game.audioManager.Play("Voice/CS05/CS05");
                voicePlaying = true;
            }));
            // Panels fade in one by one with pauses between them; the subtitle is shown just
            // before panel three fades in.
            CS05.Add(new SEPauser(2000));
            CS05.Add(p01_01.GetFadeInScript(1000));
            CS05.Add(new SEPauser(2000));
            CS05.Add(p01_02.GetFadeInScript(500));
            CS05.Add(new SEPauser(4000));
            CS05.Add(new SEDelegator((o) =>
            {
                ((Cell)game).ShowSubtitle(Strings.CS05A, 4000);
            }));
            CS05.Add(p01_03.GetFadeInScript(500));
            CS05.Add(new SEPauser(4000));
            CS05.Add(fadeOutCutScene);
            CS05.Add(new SEPauser(1000));
            // Hands over to introScript by adding it to the host; the field is read at that
            // moment.
            CS05.Add(new SEDelegator((o) =>
            {
                game.processHost.Add(introScript);
            }));
        }
    }

    /// <summary>
    /// Draws the whole board in phases: marrow, brush models, cancer clusters, circuit slices,
    /// barrier, bone and nerve lines, the circuit seed box and pods, then recolours growing fibres.
    /// LoadScreenMove is called with rising fractions between phases.
    /// </summary>
    public override void BuildLevel()
    {
        game.skybox = new SESkyBox(game.Content, "skyboxes\\Marrow");
        // A red-dominant ambient light and the throb colours set the scene's tint.
        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.4f, 0.07f, 0.07f, 1.0f);
        ambientThrobColor = new Vector3(0.55f, 0.1f, 0.1f);
        whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);
        ((Cell)game).LoadScreenMove(0.3f);

        int[] bSize = game.BoardSize;

        BuildMarrow();

        ((Cell)game).LoadScreenMove(0.5f);

        // Each brush model is a ball whose BuckyfiberMature-coloured cells become Buckyfiber
        // cells; this one and buckyField1 use state 2.
        GDBrushModel buckyField = GDUtils.GetBallModel(5, (int)CellColors.BuckyfiberMature);
        for (int bodyPartIndex = 0; bodyPartIndex < buckyField.BrushData.lengthX; bodyPartIndex++)
        {
            for (int k = 0; k < buckyField.BrushData.lengthY; k++)
            {
                for (int z = 0; z < buckyField.BrushData.lengthZ; z++)
                {
                    if (buckyField.BrushData.fastCells[bodyPartIndex][k][z].voxel.color == (int)CellColors.BuckyfiberMature)
                    {
                        buckyField.BrushData.fastCells[bodyPartIndex][k][z].cellType = (int)CellTypes.Buckyfiber;
                        buckyField.BrushData.fastCells[bodyPartIndex][k][z].cellState = 2;
                    }
                }
            }
        }


        GDBrushModel buckyField1= GDUtils.GetBallModel(5, (int)CellColors.BuckyfiberMature);
        for (int bodyPartIndex = 0; bodyPartIndex < buckyField1.BrushData.lengthX; bodyPartIndex++)
        {
            for (int k = 0; k < buckyField1.BrushData.lengthY; k++)
            {
                for (int z = 0; z < buckyField1.BrushData.lengthZ; z++)
                {
                    if (buckyField1.BrushData.fastCells[bodyPartIndex][k][z].voxel.color == (int)CellColors.BuckyfiberMature)
                    {
                        buckyField1.BrushData.fastCells[bodyPartIndex][k][z].cellType = (int)CellTypes.Buckyfiber;
                        buckyField1.BrushData.fastCells[bodyPartIndex][k][z].cellState = 2;
                    }
                }
            }
        }


        // buckyField2 is converted the same way and then gets two charged cells.
        GDBrushModel buckyField2 = GDUtils.GetBallModel(5, (int)CellColors.BuckyfiberMature);
        for (int bodyPartIndex = 0; bodyPartIndex < buckyField2.BrushData.lengthX; bodyPartIndex++)
        {
            for (int k = 0; k < buckyField2.BrushData.lengthY; k++)
            {
                for (int z = 0; z < buckyField2.BrushData.lengthZ; z++)
                {
                    if (buckyField2.BrushData.fastCells[bodyPartIndex][k][z].voxel.color == (int)CellColors.BuckyfiberMature)
                    {
                        buckyField2.BrushData.fastCells[bodyPartIndex][k][z].cellType = (int)CellTypes.Buckyfiber;
                        buckyField2.BrushData.fastCells[bodyPartIndex][k][z].cellState = 2;
                    }
                }
            }
        }

        // Marks the cell at the middle of X and Y on the far Z face, and then the one on the near
        // Z face, as Charged with charge colour 0.
        buckyField2.BrushData.fastCells[buckyField2.BrushData.lengthX / 2][buckyField2.BrushData.lengthY / 2][buckyField2.BrushData.lengthZ - 1].cellState = (int)BuckyfiberStates.Charged;
        buckyField2.BrushData.fastCells[buckyField2.BrushData.lengthX / 2][buckyField2.BrushData.lengthY / 2][buckyField2.BrushData.lengthZ - 1].voxel.color = Buckyfiber.GetChargeColor(0);

        buckyField2.BrushData.fastCells[buckyField2.BrushData.lengthX / 2][buckyField2.BrushData.lengthY / 2][0].cellState = (int)BuckyfiberStates.Charged;
        buckyField2.BrushData.fastCells[buckyField2.BrushData.lengthX / 2][buckyField2.BrushData.lengthY / 2][0].voxel.color = Buckyfiber.GetChargeColor(0);

        // Pillar brush: Growing state with modifier 0xFF (255). Since 255 exceeds 130,
        // RandomizeStuff later gives these cells pulse colours.
        GDBrushModel membranePillar = GDUtils.GetBallModel(5, (int)CellColors.BuckyfiberMature);
        for (int bodyPartIndex = 0; bodyPartIndex < membranePillar.BrushData.lengthX; bodyPartIndex++)
        {
            for (int k = 0; k < membranePillar.BrushData.lengthY; k++)
            {
                for (int z = 0; z < membranePillar.BrushData.lengthZ; z++)
                {
                    if (membranePillar.BrushData.fastCells[bodyPartIndex][k][z].voxel.color == (int)CellColors.BuckyfiberMature)
                    {
                        membranePillar.BrushData.fastCells[bodyPartIndex][k][z].cellType = (int)CellTypes.Buckyfiber;
                        membranePillar.BrushData.fastCells[bodyPartIndex][k][z].cellState = (int)BuckyfiberStates.Growing;
                        membranePillar.BrushData.fastCells[bodyPartIndex][k][z].cellModifier = 0xFF;
                    }
                }
            }
        }


        // Topper brush: Growing with modifier 140, also above the 130 cut-off in RandomizeStuff.
        GDBrushModel membraneTopper = GDUtils.GetBallModel(5, (int)CellColors.BuckyfiberMature);
        for (int bodyPartIndex = 0; bodyPartIndex < membraneTopper.BrushData.lengthX; bodyPartIndex++)
        {
            for (int k = 0; k < membraneTopper.BrushData.lengthY; k++)
            {
                for (int z = 0; z < membraneTopper.BrushData.lengthZ; z++)
                {
                    if (membraneTopper.BrushData.fastCells[bodyPartIndex][k][z].voxel.color == (int)CellColors.BuckyfiberMature)
                    {
                        membraneTopper.BrushData.fastCells[bodyPartIndex][k][z].cellType = (int)CellTypes.Buckyfiber;
                        membraneTopper.BrushData.fastCells[bodyPartIndex][k][z].cellState = (int)BuckyfiberStates.Growing;
                        membraneTopper.BrushData.fastCells[bodyPartIndex][k][z].cellModifier = 140;
                    }
                }
            }
        }

        //jumping cancers
        int jumpCount = 12;
        // Twelve clusters: X is 0.1 of the width plus GDUtils.Random of 0.6 of it, Y is
        // GDUtils.Random of the height, Z is 0.85 of the depth plus GDUtils.Random of 0.1 of it.
        for (int k = 0; k < jumpCount; k++)
        {
            GDVector3Int jumpCenter = new GDVector3Int(GDUtils.Random((int)(bSize[0] * 0.6f)) + (int)(bSize[0] * 0.1f), GDUtils.Random(bSize[1]), GDUtils.Random((int)(bSize[2] * 0.1f)) + (int)(bSize[2] * 0.85f));
            // Five jittered ellipsoids per cluster; each axis offset is Random()/25 - 2 in integer
            // maths (a roll of 60 gives 2 - 2 = 0), and each radius is 2 plus a roll divided by
            // 75.
            for (int jumpI = 0; jumpI < 5; jumpI++)
            {
                GDVector3Int movement = new GDVector3Int(GDUtils.Random() / 25 - 2, GDUtils.Random2() / 25 - 2, GDUtils.Random3() / 25 - 2);
                GDUtils.FillEllipsoid(FillJumpingCancer, jumpCenter+movement, 2 + (GDUtils.Random()/75), 2 + (GDUtils.Random2() / 75), 2 + (GDUtils.Random3() / 75));
            }
        }

        ((Cell)game).LoadScreenMove(0.6f);
        // First circuit: one flipper of inert, bone-coloured cells whose start ellipse is tilted
        // by a quarter turn and swept 1.2 times the board height, with a semicircle attenuation on
        // the long axis.
        GDShapeFlipperArgs args = new GDShapeFlipperArgs();
        args.fill = true;
        args.fillFunction = FillInert;
        GDVector3Int circuit1Start = new GDVector3Int(bSize[0] * 0.7f, bSize[1] * 0.4f, bSize[2] * 0.3f);
        args.startEllipsis.center = circuit1Start;
        args.startEllipsis.rShort = (int)(bSize[0] * 0.03f);
        args.startEllipsis.rLong = (int)(bSize[0] * 0.2f);
        args.startEllipsis.thickness = 1;
        float circuit1Rotation = MathHelper.PiOver4;
        args.startEllipsis.orientation = new Vector3(-0.35f * (float)Math.Cos(circuit1Rotation), 1, 0.35f * (float)Math.Sin(circuit1Rotation));
        args.startEllipsis.longAxisOffset = circuit1Rotation;
        args.startEllipsis.function = FillInert;
        args.distance = (int)(bSize[1] * 1.2f);
        SEFunctionSemicircle fSemi = new SEFunctionSemicircle();
        fSemi.C = 1.4f;
        fSemi.Coeff = -1.2f;
        fSemi.Cycles = 2.2f;
        fSemi.Start = 0.35f;
        args.functionAttenuationLong = fSemi;
        GDUtils.DrawFlipper(args);

        ((Cell)game).LoadScreenMove(0.65f);
        //more slices of the circuits
        float circuitOffset1 = 0.3f;
        float yFromOffset1offset = 0.07f;
        // Each further slice moves back along the rotated long axis: X falls and Z rises by 0.3 of
        // the width times cos or sin of PiOver4 per step, and Y drops 0.07 of the height. With
        // width 100 the step is about 21 voxels in X and Z.
        GDVector3Int circuit1Slice1 = new GDVector3Int(circuit1Start.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * bSize[0] * circuitOffset1, circuit1Start.Y - (bSize[1] * yFromOffset1offset), circuit1Start.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * bSize[0] * circuitOffset1);
        args.startEllipsis.center = circuit1Slice1;
        // args is reused, so only the centre changes; every slice keeps the same radii,
        // orientation and attenuation.
        GDUtils.DrawFlipper(args);

        GDVector3Int circuit1Slice2 = new GDVector3Int(circuit1Start.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * bSize[0] * circuitOffset1 * 2, circuit1Start.Y - (bSize[1] * yFromOffset1offset * 2), circuit1Start.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * bSize[0] * circuitOffset1 * 2);
        args.startEllipsis.center = circuit1Slice2;
        GDUtils.DrawFlipper(args);


        ((Cell)game).LoadScreenMove(0.7f);
        GDVector3Int circuit1Slice3 = new GDVector3Int(circuit1Start.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * bSize[0] * circuitOffset1 * 2, circuit1Start.Y - (bSize[1] * yFromOffset1offset * 2), circuit1Start.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * bSize[0] * circuitOffset1 * 2);
        args.startEllipsis.center = circuit1Slice3;
        GDUtils.DrawFlipper(args);

        ((Cell)game).LoadScreenMove(0.75f);
        //diagonal membrane that cuts the reaction
        GDShapeFlipperArgs marrowBarrier = new GDShapeFlipperArgs();
        // Barrier: a thin (rShort 2), wide flipper centred 15 above the first slice, with
        // squish-cylinder radius functions and line attenuations; its distance is the centre's Y
        // plus 8.
        marrowBarrier.fill = true;
        marrowBarrier.fillFunction = FillInert;
        marrowBarrier.startEllipsis.function = FillInert;
        marrowBarrier.startEllipsis.center = circuit1Slice1 + new GDVector3Int(0, 15, 0);
        marrowBarrier.startEllipsis.rShort = 2;
        marrowBarrier.startEllipsis.rLong = (int)(bSize[0] * 0.8f);
        marrowBarrier.startEllipsis.thickness = 1;
        marrowBarrier.startEllipsis.orientation = new Vector3(0.35f * (float)Math.Cos(circuit1Rotation) / 2, -1, -0.35f * (float)Math.Sin(circuit1Rotation) / 2);
        marrowBarrier.startEllipsis.longAxisOffset = circuit1Rotation;
        marrowBarrier.startEllipsis.rLongFunction = new SEFunctionSquishCylinder();
        marrowBarrier.startEllipsis.rShortFunction = new SEFunctionSquishCylinder();
        SEFunctionLine membraneShape = new SEFunctionLine();
        membraneShape.Start = 1;
        membraneShape.End = 4;
        marrowBarrier.functionAttenuationShort = membraneShape;
        SEFunctionLine membraneShape1 = new SEFunctionLine();
        membraneShape1.Start = 1;
        membraneShape1.End = 1.3f;
        marrowBarrier.functionAttenuationLong = membraneShape1;
        marrowBarrier.distance = marrowBarrier.startEllipsis.center.Y + 8;
        GDUtils.DrawFlipper(marrowBarrier);

        ((Cell)game).LoadScreenMove(0.8f);
        //bone decos
        GDVector3Int boneCenter = new GDVector3Int((float)circuit1Slice1.X, circuit1Slice1.Y - (bSize[1] * 0.35f), (float)circuit1Slice1.Z);
        // Carves an ellipsoid with FillNull around boneCenter, which lies 0.35 of the height below
        // the first slice.
        GDUtils.FillEllipsoid(FillNull, boneCenter, (int)(bSize[0] * 0.09f), (int)(bSize[0] * 0.12f), (int)(bSize[0] * 0.9f)); 
        GDVector3Int wbcPos = new GDVector3Int((bSize[0] * 0.9f), (bSize[1] * 0.15f), (bSize[2] * 0.4f));
        // Four jittered T-cell blobs at wbcPos, each radius 2 plus a roll divided by 33.
        for (int k = 0; k < 4; k++)
        {
            GDVector3Int movement = new GDVector3Int(GDUtils.Random() / 25 - 2, GDUtils.Random2() / 25 - 2, GDUtils.Random3() / 25 - 2);
            GDUtils.FillEllipsoid(FillTCell, wbcPos + movement, 2 + (GDUtils.Random() / 33), 2 + (GDUtils.Random2() / 33), 2 + (GDUtils.Random3() / 33));
        }
        // linesDrawCount is returned by each DrawLineWithBrushModInc call and fed into the next,
        // so it accumulates across every such line in this method.
        int linesDrawCount = 0;
        GDVector3Int toPos1 = new GDVector3Int((int)(bSize[0] * 0.4f), (int)(bSize[1] * 0.75f), 0);
        GDVector3Int toPos2 = new GDVector3Int((int)(bSize[0] * 0.4f), (int)(bSize[1] * 0.4f), (int)(bSize[2] * 0.15f));
        GDVector3Int toPos3 = new GDVector3Int((int)(bSize[0] * 0.4f), (int)(bSize[1] * 0.4f), (int)(bSize[2] * 0.25f));
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField2, toPos1, toPos2, linesDrawCount, 128);
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField2, toPos2, toPos3, linesDrawCount, 128);
        GDUtils.DrawSpackle(FillNull, toPos3, 4, 4, 8, 225);

        // Membrane route near the top: the pillar brush for the first segment, the topper brush
        // for the second, then a buckyfiber line to menbranePos4.
        GDVector3Int membraneStart = new GDVector3Int((int)(bSize[0] * 0.4f), (int)(bSize[1] * 0.9f), 0);
        GDVector3Int menbranePos1 = new GDVector3Int((int)(bSize[0] * 0.5f), (int)(bSize[1] * 0.9f), (int)(bSize[2] * 0.07f));
        GDVector3Int menbranePos2 = new GDVector3Int((int)(bSize[0] * 0.6f), (int)(bSize[1] * 0.9f), (int)(bSize[2] * 0.14f));
        GDVector3Int menbranePos3 = new GDVector3Int((int)(bSize[0] * 0.7f), (int)(bSize[1] * 0.9f), (int)(bSize[2] * 0.21f));
        GDVector3Int menbranePos4 = new GDVector3Int((int)(bSize[0] * 0.9f), (int)(bSize[1] * 0.9f), (int)(bSize[2] * 0.35f));

        GDUtils.DrawLineWithBrush(membranePillar, membraneStart, menbranePos1);
        GDUtils.DrawLineWithBrush(membraneTopper, menbranePos2, menbranePos3);
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField, menbranePos3, menbranePos4, linesDrawCount, 128);
        GDUtils.DrawSpackle(FillNull, toPos2, 4, 4, 4, 200);
        GDUtils.DrawSpackle(FillNull, toPos3, 4, 4, 4, 200);

        ((Cell)game).LoadScreenMove(0.9f);
        //bone
        boneCenter.Y = (int)(bSize[1] * 0.1f);
        // boneCenter.Y has just been moved to 0.1 of the height; the bone lines start at wbcPos
        // and run through bonePos1 toward points just either side of boneCenter.
        GDVector3Int boneStart = wbcPos;
        GDVector3Int bonePos1 = new GDVector3Int(boneCenter.X + bSize[0] * 0.19f, boneCenter.Y, boneCenter.Z + (int)(bSize[2] * 0.13f));
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField1, boneStart, bonePos1, linesDrawCount, 128);
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField1, bonePos1, new GDVector3Int(boneCenter.X + bSize[0] * 0.02f, boneCenter.Y, boneCenter.Z + (int)(bSize[2] * 0.02f)), linesDrawCount, 128);
        // nerve1 ends this line and starts the next ones; it is reassigned further down.
        GDVector3Int nerve1 = new GDVector3Int(boneCenter.X - bSize[0] * 0.10f, boneCenter.Y, boneCenter.Z - (int)(bSize[2] * 0.05f));
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField, new GDVector3Int(boneCenter.X - bSize[0] * 0.02f, boneCenter.Y, boneCenter.Z - (int)(bSize[2] * 0.02f)), nerve1, linesDrawCount, 128);

        GDUtils.DrawSpackle(FillNull, boneCenter, 8, 4, 8, 225);

        GDVector3Int nerve1_1 = new GDVector3Int(bSize[0] * 0.4f, (int)(bSize[1] * 0.4f), (int)(bSize[2] * 0.35f));
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField, nerve1, nerve1_1, linesDrawCount, 128);
        GDVector3Int nerve1_2 = new GDVector3Int(bSize[0] * 0.1f, (int)(bSize[1] * 0.4f), (int)(bSize[2] * 0.30f));
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField, nerve1_1 + new GDVector3Int(0, 6, 0), nerve1_2, linesDrawCount, 128);

        GDUtils.DrawSpackle(FillNull, nerve1_1, 5, 5, 5, 400);

        // nerve1 now marks a new junction near the top; the tubing points lie 2 above it and 2 to
        // either side in X.
        nerve1 = new GDVector3Int(bSize[0] * 0.6f, (int)(bSize[1] * 0.85f), (int)(bSize[2] * 0.45f));
        GDVector3Int nerveTubingCenter = nerve1 + new GDVector3Int(0, 2, 0);
        GDVector3Int nerveTubingLeft = nerve1 + new GDVector3Int(2, 0, 0);
        GDVector3Int nerveTubingRight = nerve1 - new GDVector3Int(2, 0, 0);
        // A pillar line drops from the top face at nerve1's X and Z to the centre point;
        // buckyfiber lines run left to the board edge and right to 0.3 of the width, each capped
        // by a short topper stub.
        GDUtils.DrawLineWithBrush(membranePillar, new GDVector3Int(nerve1.X, bSize[1], nerve1.Z), nerveTubingCenter);
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField, nerveTubingLeft, new GDVector3Int(bSize[0], nerve1.Y, nerve1.Z), linesDrawCount, 128);
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField, nerveTubingRight, new GDVector3Int((int)(bSize[0] * 0.3f), nerve1.Y, nerve1.Z), linesDrawCount, 128);

        GDUtils.DrawLineWithBrush(membraneTopper, nerveTubingRight, nerveTubingRight - new GDVector3Int(4, 0, 0));
        GDUtils.DrawLineWithBrush(membraneTopper, nerveTubingLeft, nerveTubingLeft + new GDVector3Int(4, 0, 0));

        GDUtils.DrawSpackle(FillNull, nerveTubingCenter, 3, 7, 3, 400);
        GDUtils.DrawSpackle(FillNull, nerveTubingLeft, 7, 3, 3, 400);
        GDUtils.DrawSpackle(FillNull, nerveTubingRight, 7, 3, 3, 400);

        // The circuit seed box spans from 3 behind nerve1 to 15 in front of it in Z; FillBox is
        // given FillCircuitSeed, which writes each position through WriteCellInstant.
        circuitStart = nerve1 - new GDVector3Int(0, 0, 3);
        circuitEnd = nerve1 + new GDVector3Int(0, 0, 15);
        GDUtils.FillBox(FillCircuitSeed, circuitStart, circuitEnd);


        // Left-side nerve: a vertical buckyfiber line at 0.25 width and 0.05 depth, spackled at
        // both ends and at 40% of the way up from the lower end, 2 voxels left.
        GDVector3Int nerveLeftSide = new GDVector3Int((int)(bSize[0] * 0.25f), (int)(bSize[1] * 0.75f), (int)(bSize[2] * 0.05f));
        GDVector3Int nerveLeftSideEnd = new GDVector3Int((int)(bSize[0] * 0.25f), (int)(bSize[1] * 0.3f), (int)(bSize[2] * 0.05f));
        linesDrawCount = GDUtils.DrawLineWithBrushModInc(buckyField, nerveLeftSide, nerveLeftSideEnd, linesDrawCount, 128);
        GDUtils.DrawSpackle(FillNull, nerveLeftSide, 4, 7, 4, 400);
        GDUtils.DrawSpackle(FillNull, nerveLeftSideEnd, 4, 7, 4, 400);
        GDUtils.DrawSpackle(FillNull, new GDVector3Int(nerveLeftSideEnd.X - 2, nerveLeftSideEnd.Y + (int)((nerveLeftSide.Y - nerveLeftSideEnd.Y) * 0.4f), nerveLeftSideEnd.Z), 4, 7, 4, 400);


        //seed pod
        seedPodCenter = new GDVector3Int((int)(bSize[0] * 0.5f), (int)(bSize[1] * 0.8f), (int)(bSize[2] * 0.9f));
        // seedPodCenter is assigned on the line above because FillSeedPod reads it for every
        // voxel; the same order holds for the two cancer pods.
        GDUtils.FillEllipsoid(FillSeedPod, seedPodCenter, 7, 7, 7);

        seedPodCenterCancer1 = new GDVector3Int((int)(bSize[0] * 0.4f), (int)(bSize[1] * 0.2f), (int)(bSize[2] * 0.85f));
        GDUtils.FillEllipsoid(FillSeedPodCancer1, seedPodCenterCancer1, 6, 6, 6);

        seedPodCenterCancer2 = new GDVector3Int((int)(bSize[0] * 0.1f), (int)(bSize[1] * 0.2f), (int)(bSize[2] * 0.65f));
        GDUtils.FillEllipsoid(FillSeedPodCancer2, seedPodCenterCancer2, 6, 6, 6);


        // Runs last so it sees the pillar and topper cells drawn above.
        RandomizeStuff();
        ((Cell)game).LoadScreenMove(1f);
    }

    /// <summary>
    /// Walks the reaction area with inclusive bounds on all three axes and gives each growing
    /// buckyfiber cell whose modifier is above 130 a new random pulse colour, so topper (140) and
    /// pillar (255) cells qualify.
    /// </summary>
    public void RandomizeStuff()
    {
        //randomize
        GDCell[][][] cellControl = game.gameReactor.model.BrushData.fastCells;
        // k, z and w index X, Y and Z of fastCells.
        for (int k = game.gameReactor.reactor.ReactionAreaStart.X; k <= game.gameReactor.reactor.ReactionAreaEnd.X; k++)
        {
            for (int z = game.gameReactor.reactor.ReactionAreaStart.Y; z <= game.gameReactor.reactor.ReactionAreaEnd.Y; z++)
            {
                for (int w = game.gameReactor.reactor.ReactionAreaStart.Z; w <= game.gameReactor.reactor.ReactionAreaEnd.Z; w++)
                {
                    if (cellControl[k][z][w].cellType == (int)CellTypes.Buckyfiber && cellControl[k][z][w].cellState == (int)BuckyfiberStates.Growing && cellControl[k][z][w].cellModifier > 130)
                    {
                        cellControl[k][z][w].voxel.color = GetRandomPulseColor();
                    }

                }
            }
        }
    }

    /// <summary>
    /// Builds a packed colour: the top byte is 170 or 171, chosen by GDUtils.Random() &lt; 50, ORed
    /// with two fixed constants and a low value from GDUtils.Random(115). Either top byte sets the
    /// sign bit, so the int result is negative.
    /// </summary>
    public static int GetRandomPulseColor()
    {
        int leftByte = 0;
        int rightByte = 0;
        if (GDUtils.Random() < 50)
        {
            leftByte = 170;
        }
        else
        {
            leftByte = 171;
        }
        rightByte = GDUtils.Random(115);
        return (leftByte << 24) | 11141120 | 21760 | rightByte;
    }

    /// <summary>
    /// Sets up the base class's L-system grid over the reaction area and grows vines with
    /// DrawMarrow: a first batch with one probability set, then edge and corner vines with every
    /// probability at 40.
    /// </summary>
    public void BuildMarrow() {
        LSystemInit();

        LSystemRadius = 3;
        // The grid starts one radius before the reaction area. Range per axis is (end - start -
        // radius) / (2 * radius - 2) + 2; e.g. reaction X from 0 to 99 with radius 3 gives start
        // -3 and 99 / 4 + 2 = 24 + 2 = 26.
        LSystemStart.X = game.gameReactor.reactor.ReactionAreaStart.X - LSystemRadius;
        LSystemStart.Y = game.gameReactor.reactor.ReactionAreaStart.Y - LSystemRadius;
        LSystemStart.Z = game.gameReactor.reactor.ReactionAreaStart.Z - LSystemRadius;
        LSystemRange.X = (game.gameReactor.reactor.ReactionAreaEnd.X - LSystemStart.X - LSystemRadius) / (LSystemRadius * 2 - 2) + 2;
        LSystemRange.Y = (game.gameReactor.reactor.ReactionAreaEnd.Y - LSystemStart.Y - LSystemRadius) / (LSystemRadius * 2 - 2) + 2;
        LSystemRange.Z = (game.gameReactor.reactor.ReactionAreaEnd.Z - LSystemStart.Z - LSystemRadius) / (LSystemRadius * 2 - 2) + 2;
        // In this first pass slot 3 is 0 and slot 2 is 80; the slots are assigned out of index
        // order but each is set exactly once.
        LSystemProbabilityVector[0] = 50;
        LSystemProbabilityVector[1] = 50;
        LSystemProbabilityVector[3] = 0;
        LSystemProbabilityVector[2] = 80;
        LSystemProbabilityVector[5] = 50;
        LSystemProbabilityVector[4] = 50;
        LSystemDrawFunction = DrawMarrow;
        // Vines are transformed by a 0.2 radian rotation about the (-1, 0, -1) axis.
        LSystemTransform = Matrix.CreateFromAxisAngle(new Vector3(-1, 0, -1), 0.2f);


        // Five rounds of two vines at random start cells: one near low X with Z in the first half
        // of the range, one with X in the first half at Y 3.
        for (int k = 0; k < 5; k++)
        {
            LSystemGrowVine(GDUtils.Random(3), GDUtils.Random(10), GDUtils.Random(LSystemRange.Z / 2), 9);
            LSystemGrowVine(GDUtils.Random(LSystemRange.X / 2), 3, GDUtils.Random(7), 7);
        }

        // One fixed vine at a fifth of the X range, Y 0 and four sevenths of the Z range.
        LSystemGrowVine(LSystemRange.X / 5, 0, LSystemRange.Z * 4 / 7, 6);

        LSystemProbabilityVector[0] = 40;
        LSystemProbabilityVector[1] = 40;
        LSystemProbabilityVector[3] = 40;
        LSystemProbabilityVector[2] = 40;
        LSystemProbabilityVector[5] = 40;
        LSystemProbabilityVector[4] = 40;

        // Second pass: vines anchored at grid corners and near the far X and Z edges at several
        // heights.
        LSystemGrowVine(0, LSystemRange.Y, 3, 5);
        LSystemGrowVine(0, 0, 0, 4);
        LSystemGrowVine(LSystemRange.X, LSystemRange.Y, LSystemRange.Z, 9);
        LSystemGrowVine(LSystemRange.X - 3, LSystemRange.Y, LSystemRange.Z - 3, 9);
        LSystemGrowVine(LSystemRange.X, 0, LSystemRange.Z, 12);
        LSystemGrowVine(LSystemRange.X - 10, 0, LSystemRange.Z - 10, 11);
        LSystemGrowVine(LSystemRange.X - 5, 10, LSystemRange.Z - 5, 11);
        LSystemGrowVine(LSystemRange.X - 3, 3, LSystemRange.Z - 3, 13);

        LSystemGrowVine(LSystemRange.X - 4, 0, LSystemRange.Z - 15, 7);
        LSystemGrowVine(LSystemRange.X - 4, 8, LSystemRange.Z - 10, 7);
        LSystemGrowVine(LSystemRange.X - 4, 15, LSystemRange.Z - 15, 7);
        LSystemGrowVine(LSystemRange.X - 4, LSystemRange.Y, LSystemRange.Z - 15, 10);
    }

    /// <summary>
    /// Membrane cells carry CellColors.Membrane as both modifier and voxel colour, with state Null.
    /// </summary>
    public override void FillMembrane(GDCell cell)
    {
        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = (int)CellStates.Null;
        cell.cellModifier = (int)CellColors.Membrane;
        cell.voxel.color = (int)CellColors.Membrane;
    }

    /// <summary>
    /// Plain mature buckyfiber with modifier 0 and state Null.
    /// </summary>
    public void FillBucky(GDCell cell)
    {
        cell.cellType = (int)CellTypes.Buckyfiber;
        cell.cellState = (int)CellStates.Null;
        cell.cellModifier = 0;
        cell.voxel.color = (int)CellColors.BuckyfiberMature;
    }

    /// <summary>
    /// Colours inert cells from the bone texture at the voxel's X and Y; the index is Y times the
    /// texture width plus X, so X must be below the width and Y below the height, and Z is ignored.
    /// </summary>
    public void FillInert(GDCell cell)
    {
        Color bg = bonePixels[cell.voxel.Y * boneTexture.Width + cell.voxel.X];
        cell.cellType = (int)CellTypes.Inert;
        cell.cellState = (int)CellStates.Null;
        cell.cellModifier = 0;
        cell.voxel.color = (int)bg.PackedValue;
    }

    /// <summary>
    /// Position-based fill for FillBox; writes a Circuit cell with the CircuitSeedStart colour
    /// straight into the reactor model.
    /// </summary>
    public void FillCircuitSeed(GDVector3Int pos)
    {
        GDUtils.gameReactor.model.WriteCellInstant(pos, (int)CellTypes.Circuit, 128, 0, (int)CellColors.CircuitSeedStart);
    }

    /// <summary>
    /// Only circuit cells change; anything else the spackle touches is left as it is. introScript
    /// calls it at circuitEnd.
    /// </summary>
    public void FillSmoulder(GDCell cell)
    {
        if (cell.cellType == (int)CellTypes.Circuit)
        {
            cell.cellState = (int)CircuitStates.Smouldering;
            cell.voxel.color = (int)CellColors.CircuitSmouldering;
            cell.cellModifier = 0;
        }
    }

    /// <summary>
    /// Picks each pod cell's seed kind by its rounded distance from seedPodCenter. Distances 2 and
    /// 3 get chance 90; 4 is first set to 90, then to 6 by the second test; 5 gets 6; everything
    /// else 0. A roll below the chance gives a green-start seed, otherwise a dud-start seed, so
    /// both branches make Seed cells.
    /// </summary>
    public virtual void FillSeedPod(GDCell cell)
    {

        float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X) +
            (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y) +
            (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));
        // Rounding lets the equality tests below match whole-number shells; e.g. a distance of 3.4
        // rounds to 3.
        distance = (float)Math.Round(distance);
        int BlackChance = 0;//it's never too late to be clever
        if (distance == 2.0f || distance == 3.0f || distance == 4.0f)
        {
            BlackChance = 90;
        }
        if (distance == 4.0f || distance == 5.0f)
        {
            BlackChance = 6;
        }
        int colorChance = GDUtils.Random();
        if (colorChance < BlackChance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.GreenSeedStart;
            cell.cellModifier = -65536;
            cell.voxel.color = -16777216;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.DudSeedStart;
            cell.cellModifier = -16777216;
            cell.voxel.color = -15658735;
        }
    }

    /// <summary>
    /// Same shell scheme around seedPodCenterCancer1, with chance 10 at distances 2 and 3 and 4 at
    /// distance 4; hits become jumping-start seeds, the rest dud-start seeds.
    /// </summary>
    public virtual void FillSeedPodCancer1(GDCell cell)
    {
        float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenterCancer1.X) * (cell.voxel.X - seedPodCenterCancer1.X) +
            (cell.voxel.Y - seedPodCenterCancer1.Y) * (cell.voxel.Y - seedPodCenterCancer1.Y) +
            (cell.voxel.Z - seedPodCenterCancer1.Z) * (cell.voxel.Z - seedPodCenterCancer1.Z));
        distance = (float)Math.Round(distance);
        int BlackChance = 0;//it's never too late to be clever
        if (distance == 2.0f || distance == 3.0f)
        {
            BlackChance = 10;
        }
        if (distance == 4.0f)
        {
            BlackChance = 4;
        }
        int colorChance = GDUtils.Random();
        if (colorChance < BlackChance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.JumpingStart;
            cell.cellModifier = -65281;
            cell.voxel.color = -12320700;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.DudSeedStart;
            cell.cellModifier = -16777216;
            cell.voxel.color = -15658735;
        }
    }

    /// <summary>
    /// Same as FillSeedPodCancer1 but centred on seedPodCenterCancer2.
    /// </summary>
    public virtual void FillSeedPodCancer2(GDCell cell)
    {
        float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenterCancer2.X) * (cell.voxel.X - seedPodCenterCancer2.X) +
            (cell.voxel.Y - seedPodCenterCancer2.Y) * (cell.voxel.Y - seedPodCenterCancer2.Y) +
            (cell.voxel.Z - seedPodCenterCancer2.Z) * (cell.voxel.Z - seedPodCenterCancer2.Z));
        distance = (float)Math.Round(distance);
        int BlackChance = 0;//it's never too late to be clever
        if (distance == 2.0f || distance == 3.0f)
        {
            BlackChance = 10;
        }
        if (distance == 4.0f)
        {
            BlackChance = 4;
        }
        int colorChance = GDUtils.Random();
        if (colorChance < BlackChance)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.JumpingStart;
            cell.cellModifier = -65281;
            cell.voxel.color = -12320700;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.DudSeedStart;
            cell.cellModifier = -16777216;
            cell.voxel.color = -15658735;
        }
    }   

    /// <summary>
    /// After the base update, decides win or loss from counts, except in the help state (cut scene
    /// and intro pages), when it returns at once.
    /// </summary>
    public override void UpdateState()
    {
        base.UpdateState();
        if (game.GameState == GameState.Help)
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
        // Missing cancer or seed entries are added as 0 so the comparisons below can index them;
        // with neither present the win test then passes.
        if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
        {
            counts.Add((int)CellTypes.JumpingCancer, 0);
        }
        if (!counts.ContainsKey((int)CellTypes.Seed))
        {
            counts.Add((int)CellTypes.Seed, 0);
        }

        // Checks run in order: membrane loss, cancer loss, win, each ending the level and
        // returning. A membrane count of 30000 loses because the test is <=; cancer at 40000 loses
        // because the test is >=.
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
        // Winning needs seeds at or below seedThresholdWin (25) and cancer at or below
        // cancerThresholdWin (3000); e.g. 25 seeds with 3000 cancer wins, 26 seeds does not.
        if (counts[(int)CellTypes.Seed] <= seedThresholdWin && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin)
        {
            DoneMessage = "LevelWon";
            CallData = CellLevelWonReason.ContainedAdequately;
            End();
        }
    }

    /// <summary>
    /// Stops introScript if the host still holds it, unloads the cut-scene and level voice sounds,
    /// then runs the base End.
    /// </summary>
    public override void End()
    {
        if (game.processHost.Processables.Contains(introScript))
        {
            game.processHost.Remove(introScript);
        }

        game.audioManager.UnloadSound("Voice/CS05/CS05");
        game.audioManager.UnloadSound("Voice/Level03/03_intro");
        game.audioManager.UnloadSound("Voice/Level03/03_info1");
        base.End();
    }
    public override void MessageReceived(SEMessage message)
    {
        base.MessageReceived(message);
    }

}
