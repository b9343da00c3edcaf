/*
 * Sets up and runs level 12 of the cell game. Preload and PreloadThreaded load the membrane
 * texture and voice lines and build the intro and delayed-dialogue scripts. BuildLevel fills the
 * board with buds, two membrane walls and T-cell clusters, and creates the germ spawn script. The
 * intro's first step starts play, spawns five germs and starts the spawn and dialogue processes.
 * From then on, the spawn loop cycles through SpawnAGerm and FinishSpawningAGerm messages, and
 * UpdateState compares the cell counts with the HUD thresholds set in InitializeHUD to end the
 * level as won or lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleEngine;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class CellLevel12 : CellLevel
{
    public enum StrategyComment : int
    {
        None = 0,
        UseBuckyfibers,
        AimForGlows,
        TakingTooLong,
        QuickProgress
    }

    protected GDCellChangeList budChanges;

    /// <summary>
    /// Steps are added in this order: start play and the other processes, fade from black over 1000
    /// ms, pause 4000 ms, then play the intro line.
    /// </summary>
    public SEProcess introScript;
    public SEProcess delayedDialogue;
    public bool playedDestroyComment = false;
    public StrategyComment voiceLastStrategy = StrategyComment.None;

    /// <summary>
    /// Built in BuildScripts. It waits on spawnPauser and then sends "SpawnAGerm" to this level.
    /// MessageReceived adds it back to the process host after each germ, which makes it a loop.
    /// </summary>
    public SEProcess gameScriptSpawn;
    private SEPauser spawnPauser;

    /// <summary>
    /// Filled in Preload from the membrane texture and read by FillMembrane, indexed by cell X and
    /// Y.
    /// </summary>
    Color[] membranePixels;
    Texture2D membraneTexture;

    public CellLevel12(GDGame _game)
        : base(_game)
    {
        Name = "Lev12";
        hudOrders = CellGame.Resources.Strings.OrdersLev12;
        stats = game.Stats;

        budFormationChance2 = 45;

        budChanges.cellType = (int)CellTypes.JumpingCancer;
        budChanges.cellTypeChanged = true;
        budChanges.colorChanged = true;
        budChanges.color = JumpingCancer.GetBudColor(GDConstants.CANCERBUDJUMPFRAMES);
        budChanges.cellState = (int)JumpingCancerStates.Budding;
        budChanges.cellStateChanged = true;
        budChanges.cellModifierChanged = true;
        budChanges.cellModifier = GDConstants.CANCERBUDJUMPFRAMES;
    }

    public override void Preload()
    {
        // The pixel copy made here must exist before BuildLevel runs FillMembrane. Cells are
        // looked up at Y * Width + X, so membrane cells have to lie inside the texture's width and
        // height.
        membraneTexture = SECore.contentScratch.Load<Texture2D>("Textures/L01Membrane");
        membranePixels = new Color[membraneTexture.Width * membraneTexture.Height];
        membraneTexture.GetData<Color>(membranePixels);
        
        base.Preload();
    }

    public override void PreloadThreaded()
    {
        base.PreloadThreaded();

        introScript = new SEProcess();
        introScript.Type = SEProcessType.Progressor;
        // Runs first when the intro process starts. It switches to play, spawns five germs without
        // touching EnemySeedCount, and starts gameScriptSpawn and delayedDialogue. gameScriptSpawn
        // is only assigned in BuildScripts, so BuildLevel has to have run by then.
        introScript.Add(new SEDelegator(delegate(object o)
        {
            voicePlaying = false;
            voiceLastFinishTime = SECore.now + 5000;
            game.GameState = GameState.Playing;
            ((Cell)game).screenCurrent = CellScreens.Playing;
            SetDefaultSong();
            for (int i = 0; i < 5; i++)
            {
                SpawnRandomGerm();
            }
            game.processHost.Add(gameScriptSpawn);
            game.processHost.Add(delayedDialogue);
        }));
        introScript.Add(game.black.GetFadeOutScript(1000));
        introScript.Add(new SEPauser(4000));
        introScript.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level12/12_intro");
        }));

        delayedDialogue = new SEProcess();
        // The info line plays 50 seconds after this process is added.
        delayedDialogue.Add(new SEPauser(50000));
        delayedDialogue.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level12/12_info");
        }));

        // All three voice lines are loaded here and unloaded again in End.
        game.audioManager.LoadSoundScratch("Voice/Level12/12_intro");
        game.audioManager.LoadSoundScratch("Voice/Level12/12_info");
        game.audioManager.LoadSoundScratch("Voice/Level17/17_intro");
    }

    public override void InitializeHUD()
    {
        cancerThresholdLose = 50000;
        cancerThresholdWin = 6000;
        cancerThresholdNearlyGone = 8000;
        cancerThresholdInvading = 18000;
        cancerThresholdOvergrown = 30000;
        cancerThresholdCritical = 40000;
        hudCancerCenterPadding = 2500;
        hudCancerDraw = true;

        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        // The win mark sits just two cells above the membrane count taken when the HUD is
        // initialised.
        membraneThresholdWin = membraneThresholdStart + 2;
        membraneThresholdLose = 17000;
        membraneThresholdFine = 41000;
        membraneThresholdDamaged = 35000;
        membraneThresholdWeakened = 27000;
        membraneThresholdNearlyGone = 20000;
        membraneThresholdLosingRegion = 3997; // two lines of wiggle room for tip camera, 3 for overworld
        hudMembraneDraw = true;

        ((Cell)game).EnemySeedCount = 250;
        seedThresholdLose = 251;
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin = 25;
        seedThresholdLosingRegion = 0; // really, you should not be able to BE in the losing regions.
        hudSeedDraw = true;
        hudSeedCenterPadding = 50;
        hudSeedUseManualCount = true;

        seedThresholdWinningRegion = 15;
        seedThresholdLosingRegion = 0;

        hudCancerState = HUDState.Won; // no text, since there are no "You were supposed to destroy" after this
        
        base.InitializeHUD();
    }

    public override void Start(long now)
    {
        base.Start(now);

        ((Cell)game).hasBuckyfiber = true;
        ((Cell)game).hasBullets = true;
        ((Cell)game).hasCutter = true;

        playedDestroyComment = false;

        // spawnPauser is only created in BuildScripts, so Start depends on BuildLevel having run
        // first. The first spawn waits 3000 ms, and later ones use the random duration set in
        // MessageReceived.
        spawnPauser.duration = 3000;
        
        hudCancerState = HUDState.Won; // no text, since there are no "You were supposed to destroy" after this
    }

    public override void StartMusic()
    {
        // Leaves the black overlay fully opaque. The intro script's fade then reveals the board.
        game.black.Alpha = 255;
    }

    public override void PlayIntro()
    {
        game.processHost.Add(introScript);
    }

    public override void InitializeVoice()
    {
        base.InitializeVoice();
        voiceLastCancerSize = CellLevel.CancerSizeComment.None;
        voiceLastCancerFight = CellLevel.CancerFightComment.None;
        voiceLastMembraneSize = CellLevel.MembraneSizeComment.None;
        voiceLastStrategy = StrategyComment.None;
        cancerSamples.Clear();
        lastCancerSampleTime = 0;
        // Voice comments are spaced at least 30 seconds apart, in milliseconds.
        voiceCoolDown = 30 * 1000;
    }

    public override void BuildLevel()
    {
        base.BuildLevel();

        // Creates spawnPauser and gameScriptSpawn, which Start and the intro script both use
        // later.
        BuildScripts();

        game.skybox = new SESkyBox(game.Content, "skyboxes\\FleshGenericDark");
        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.05f, 0, 0, 1);

        ambientThrobColor = new Vector3(0.15f, 0.05f, 0.0f);
        whiteThrobColor = new Vector3(0.1f, 0.1f, 0.1f);

        ((Cell)game).LoadScreenMove(0.3f);
        int[] boardSize = game.BoardSize;
        GDCell[][][] cells = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;
        int rAreaXStart = game.gameReactor.reactor.ReactionAreaStart.X;
        int rAreaYStart = game.gameReactor.reactor.ReactionAreaStart.Y;
        int rAreaZStart = game.gameReactor.reactor.ReactionAreaStart.Z;
        int rAreaXEnd = game.gameReactor.reactor.ReactionAreaEnd.X;
        int rAreaYEnd = game.gameReactor.reactor.ReactionAreaEnd.Y;
        int rAreaZEnd = game.gameReactor.reactor.ReactionAreaEnd.Z;

        int rAreaXSize = rAreaXEnd - rAreaXStart;
        int rAreaZSize = rAreaZEnd - rAreaZStart;

        // Line of buds
        int i;
        int x, z;
        // Places 150 buds on the layer just above the reaction area's start in Y. The x offset is
        // measured from the start X, and z back from the end Z, each scaled by the area size
        // divided by 100.
        for (i = 0; i < 150; i++)
        {
            x = (int)(GDUtils.Random() * (((float)rAreaXSize) / 100.0f));
            z = (int)(GDUtils.Random2() * (((float)rAreaZSize) / 100.0f));
            FillBud(((GDBrushModel)game.gameReactor.model).CellAt(new GDVector3Int(rAreaXStart + x, rAreaYStart + 1, rAreaZEnd - z)));
        }

        // Wall
        ((Cell)game).LoadScreenMove(0.4f);

        float exitRightStart = (float)0.72;
        float exitRightFinish = (float)0.67;


        // First membrane wall, sloping in Y from 72% of the board height at the far Z edge to 67%
        // at Z 0, across the full X width.
        GDUtils.FillPlane(
            new GDDelegateCell(this.FillMembrane),
            2,
            new GDVector3Int(0, (int)(boardSize[1] * exitRightStart), boardSize[2]),
            new GDVector3Int(0, (int)(boardSize[1] * exitRightFinish), 0),
            new GDVector3Int(boardSize[0], (int)(boardSize[1] * exitRightStart), boardSize[2]),
            new GDVector3Int(boardSize[0], (int)(boardSize[1] * exitRightFinish), 0),
            new float[] { 0.0f, 2, 0.0f, 0.5f },
            new float[] { 0.5f, 3, 7, 4 },
            new float[] { 0.0f, 1, 0.0f, 0.5f },
            new float[] { 0.5f, 2, 3, 5 });



        ((Cell)game).LoadScreenMove(0.7f);
        // Second membrane wall, from 87% to 82% of the board height. It reaches 10 cells past each
        // X edge.
        GDUtils.FillPlane(
            new GDDelegateCell(this.FillMembrane),
            2,
            new GDVector3Int(-10, (int)(boardSize[1] * 0.87f), boardSize[2]),
            new GDVector3Int(-10, (int)(boardSize[1] * 0.82f), 0),
            new GDVector3Int(boardSize[0] + 10, (int)(boardSize[1] * 0.87f), boardSize[2]),
            new GDVector3Int(boardSize[0] + 10, (int)(boardSize[1] * 0.82f), 0),

            new float[] { 0.0f, 1, 0.0f, 0.5f, 0.1f, 0.5f },
            new float[] { 0.5f, 0.7f, 2, 1, 1, 0.5f },
            new float[] { 0.0f, 0.3f, 0.0f, 0.5f, 1, 0.5f },
            new float[] { 0.5f, 0.5f, 3, 5, 1, 0.5f });


        ((Cell)game).LoadScreenMove(0.9f);

        // Each of the three T-cell clusters is built from four ellipsoids. The integer sums
        // Random()/20 - 2 jitter each ellipsoid's centre, and its radii are 2 + Random()/25 per
        // axis.
        GDVector3Int tcell = new GDVector3Int((int)(boardSize[0] * 0.55f), (int)(boardSize[1] * 0.4f), (int)(boardSize[2] * 0.2f));
        int c;
        for (c = 0; c < 4; c++)
        {
            GDVector3Int adjust = new GDVector3Int(GDUtils.Random() / 20 - 2, GDUtils.Random2() / 20 - 2, GDUtils.Random3() / 20 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(this.FillTCell), tcell + adjust,
                2 + GDUtils.Random() / 25,
                2 + GDUtils.Random2() / 25,
                2 + GDUtils.Random3() / 25);
        }

        tcell = new GDVector3Int((int)(boardSize[0] * 0.65f), (int)(boardSize[1] * 0.35f), (int)(boardSize[2] * 0.75f));
        for (c = 0; c < 4; c++)
        {
            GDVector3Int adjust = new GDVector3Int(GDUtils.Random() / 20 - 2, GDUtils.Random2() / 20 - 2, GDUtils.Random3() / 20 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(this.FillTCell), tcell + adjust,
                2 + GDUtils.Random() / 25,
                2 + GDUtils.Random2() / 25,
                2 + GDUtils.Random3() / 25);
        }

        tcell = new GDVector3Int((int)(boardSize[0] * 0.3f), (int)(boardSize[1] * 0.9f), (int)(boardSize[2] * 0.45f));
        for (c = 0; c < 4; c++)
        {
            GDVector3Int adjust = new GDVector3Int(GDUtils.Random() / 20 - 2, GDUtils.Random2() / 20 - 2, GDUtils.Random3() / 20 - 2);
            GDUtils.FillEllipsoid(new GDDelegateCell(this.FillTCell), tcell + adjust,
                2 + GDUtils.Random() / 25,
                2 + GDUtils.Random2() / 25,
                2 + GDUtils.Random3() / 25);
        }

        ((Cell)game).LoadScreenMove(1);
    }

    // Add scripts, after processes are allowed
    public void BuildScripts()
    {
        spawnPauser = new SEPauser(3000);

        gameScriptSpawn = new SEProcess();
        gameScriptSpawn.Add(spawnPauser);
        gameScriptSpawn.Add(new SEMessageSender(this, "SpawnAGerm"));
    }


    public override void FillMembrane(GDCell cell)
    {
        // Forces the alpha to 17. The packed colour is then stored as both the modifier and the
        // voxel colour.
        Color color = membranePixels[cell.voxel.Y * membraneTexture.Width + cell.voxel.X];
        color.A = 17;

        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = (int)MembraneStates.Normal;
        cell.cellModifier = (int)color.PackedValue;
        cell.voxel.color = (int)color.PackedValue;

    }

    public void FillBud(GDCell cell)
    {
        // Buds are laid down as Seed (type 8) with one of four state and color pairs; a random value
        // under 10, 40 or 70 selects the first three, anything else the last.
        cell.cellType = (int)CellTypes.Seed;
        // Every bud gets the same modifier. Its state always equals its voxel colour.
        cell.cellModifier = -65281;
        int fuzz = GDUtils.Random();
        if (fuzz < 10)
        {
            cell.cellState = -1179410;
            cell.voxel.color = -1179410;
        }
        else if (fuzz < 40)
        {
            cell.cellState = -12320700;
            cell.voxel.color = -12320700;
        }
        else if (fuzz < 70)
        {
            cell.cellState = -14548958;
            cell.voxel.color = -14548958;
        }
        else
        {
            cell.cellState = -16711680;
            cell.voxel.color = -16711680;
        }
    }


    //###################################################################
    //      UPDATE
    //===================================================================
    public override void UpdateState()
    {
        base.UpdateState();

        // State checks are skipped while paused.
        if (game.GameState == GameState.Paused)
        {
            return;
        }

        // If no Membrane entry is left in counts, the level counts as lost before any indexer
        // lookup below can fail.
        if (!counts.ContainsKey((int)CellTypes.Membrane))
        {
            this.DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }
        else if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
        {
            // Adds a zero entry so the counts[JumpingCancer] lookups below cannot throw when no
            // jumping cancer exists.
            counts.Add((int)CellTypes.JumpingCancer, 0);
        }

        // The Level 17 intro line plays at most once per Start, the first time jumping cancer
        // passes 10000 cells.
        if (!playedDestroyComment && counts[(int)CellTypes.JumpingCancer] > 10000)
        {
            playedDestroyComment = true;
            PlayScriptedLine("Voice/Level17/17_intro");
        }

        // Lose criteria
        if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose)
        {
            this.DoneMessage = "LevelLost";
            this.CallData = CellLevelLostReason.MembraneFailed;
            End();
        }
        else if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
        {
            this.DoneMessage = "LevelLost";
            this.CallData = CellLevelLostReason.CancerOverrun;
            End();
        }
        else if (((Cell)game).EnemySeedCount <= seedThresholdWin && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin)
        {
            this.DoneMessage = "LevelWon";
            this.CallData = CellLevelWonReason.Lev12Done;
            End();
        }
    }

    public override void UpdateVoice()
    {
        base.UpdateVoice();
    }

    public override void End()
    {
        // Each process is removed only if it is still hosted. This stops the intro, dialogue and
        // spawn loop from running after the level ends.
        if (game.processHost.Processables.Contains(introScript))
        {
            game.processHost.Remove(introScript);
        }
        if (game.processHost.Processables.Contains(delayedDialogue))
        {
            game.processHost.Remove(delayedDialogue);
        }
        if (game.processHost.Processables.Contains(gameScriptSpawn))
        {
            game.processHost.Remove(gameScriptSpawn);
        }
        game.audioManager.UnloadSound("Voice/Level12/12_intro");
        game.audioManager.UnloadSound("Voice/Level12/12_info");
        game.audioManager.UnloadSound("Voice/Level17/17_intro");

        base.End();
    }

    public override void MessageReceived(SEMessage message)
    {
        base.MessageReceived(message);

        switch (message.name)
        {
            case "SpawnAGerm":
                ((Cell)game).EnemySeedCount--;
                if (((Cell)game).EnemySeedCount > this.seedThresholdWin)
                {
                    SpawnRandomGerm();

                }
                // The next step runs through a delayed message, not inline, so gameScriptSpawn is
                // only re-added in the FinishSpawningAGerm case.
                SECore.SendMessageDelayed("FinishSpawningAGerm", this);
                break;
            case "FinishSpawningAGerm":
                // callData carries the SEMessageSender that sent the message, and it is handed
                // back to the message pool here.
                SECore.messagePool.Return((SEMessageSender)message.callData);

                // Later spawns wait Random() * 15 instead of the initial 3000 ms.
                spawnPauser.duration = GDUtils.Random() * 15;
                // Once the level is terminated the loop is not restarted, so spawning ends with
                // the level.
                if (!terminated)
                    game.processHost.Add(gameScriptSpawn);
                break;
        }
    }


    public void SpawnRandomGerm()
    {
        // Picks x and z inside the reaction area and spawns one layer above its start in Y. The
        // launch velocity is 8 upward, with x and z offsets from Random(7) - 3.
        int z = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Z - game.gameReactor.reactor.ReactionAreaStart.Z) + game.gameReactor.reactor.ReactionAreaStart.Z;
        int x = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.X - game.gameReactor.reactor.ReactionAreaStart.X) + game.gameReactor.reactor.ReactionAreaStart.X;

        Vector3 spawn = new Vector3(x, game.gameReactor.reactor.ReactionAreaStart.Y + 1, z);
        ((Cell)game).SpawnGerm(spawn, new Vector3(
            GDUtils.Random(7) - 3,
            8,
            GDUtils.Random(7) - 3));
    }



}
