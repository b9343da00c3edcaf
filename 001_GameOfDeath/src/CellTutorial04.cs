/*
 * Builds and runs a tutorial level on a voxel board: two overlapping spherical membrane shells,
 * three T-cell ellipsoids, rows of jumping-cancer buds along two edges and a seed pod, followed by
 * a scripted intro and win and loss checks on cell counts. Preload fills the pixel array that
 * FillMembrane samples during BuildLevel. PreloadThreaded builds the intro and spawn processes,
 * which Start, PlayIntro and MessageReceived later queue. InitializeHUD reads counts off the built
 * model, so the board must be filled first. UpdateState ends the level through End, which removes
 * both processes and unloads the voice lines loaded in PreloadThreaded.
 */
using System;
using System.Collections.Generic;
using CellGame.Resources;
using GameOfDeath;
using SimpleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


public class CellTutorial04 : CellLevel
{

    /// <summary>
    /// Queued by the transition callback in Start, or by PlayIntro when not transitioning; End
    /// removes it if it is still queued.
    /// </summary>
    public SEProcess introScript = null;

    public float yOrientation = -1f;

    /// <summary>
    /// Change set that turns a cell into a budding jumping cancer with modifier 300 and the
    /// matching bud colour; the constructor fills it.
    /// </summary>
    protected GDCellChangeList budChanges;

    /// <summary>
    /// Shared by the seed-pod fill methods, which measure each cell's rounded distance from it;
    /// BuildLevel sets it just before calling FillEllipsoid.
    /// </summary>
    protected GDVector3Int seedPodCenter;

    /// <summary>
    /// Pause-then-send process: it waits for spawnPauser, then sends "SpawnAGerm" to this level.
    /// MessageReceived re-adds it after each germ.
    /// </summary>
    public SEProcess gameScriptSpawn;

    /// <summary>
    /// Shared with gameScriptSpawn, so changing its duration changes the next wait; Start resets it
    /// to 2000 and MessageReceived randomises it after each germ.
    /// </summary>
    private SEPauser spawnPauser;

    /// <summary>
    /// Pixel copy of the membrane texture, read row by row by FillMembrane using voxel X and Y.
    /// </summary>
    private Color[] membranePixels2;

    private Texture2D membraneTexture2;

    /// <summary>
    /// Each budChanges value is set together with its matching Changed flag; the type, colour,
    /// state and modifier describe the same budding cancer at modifier 300.
    /// </summary>
    public CellTutorial04(GDGame _game) : base(_game)
    {
        Name = "Tut04";
        hudOrders = Strings.OrdersTut04;
        budFormationChance2 = 35;
        cancerSpeedInMembrane = 3;
        budChanges.cellType = (int)CellTypes.JumpingCancer;
        budChanges.cellTypeChanged = true;
        budChanges.colorChanged = true;
        budChanges.color = JumpingCancer.GetBudColor(300);
        budChanges.cellState = (int)JumpingCancerStates.Budding;
        budChanges.cellStateChanged = true;
        budChanges.cellModifierChanged = true;
        budChanges.cellModifier = 300;
    }

    public override void Preload()
    {
        // Runs before base.Preload. GetData copies all Width * Height pixels into the array, so a
        // 256 by 256 texture gives 65,536 entries.
        membraneTexture2 = SECore.contentScratch.Load<Texture2D>("Textures/L01Membrane");
        membranePixels2 = new Color[membraneTexture2.Width * membraneTexture2.Height];
        membraneTexture2.GetData(membranePixels2);
        base.Preload();
    }

    public override void PreloadThreaded()
    {
        base.PreloadThreaded();
        SEProcess helpTextScript = GetHelpTextScript(
                          new string[] { Strings.Hint,
                                         Strings.Hint_Tut04_A0,
                                         Strings.Hint_Tut04_A1,
                                         Strings.Hint_Tut04_A2 },
                          new Color[] { Color.LightYellow,
                                        Color.White,
                                        Color.White,
                                        Color.White });

        introScript = new SEProcess();
        introScript.Type = 1;

        // The help pause and hint text are placed at the front only when the last level was this
        // one and its repeat count is exactly 1; otherwise the script begins at the resume step.
        if ((game as Cell).lastLevel == Name && (game as Cell).lastLevelRepeats == 1)
        {

            introScript.Add(new SEDelegator(delegate(object o)
            {
                game.GameState = GameState.Paused;
                (game as Cell).screenCurrent = CellScreens.Help;
            }));

            introScript.Add(helpTextScript);
        }

        // Resume step: it sets the song, clears voicePlaying, puts voiceLastFinishTime 5000 past
        // SECore.now, and switches state and screen to Playing.
        introScript.Add(new SEDelegator(delegate(object o)
        {
            SetDefaultSong();
            voicePlaying = false;
            voiceLastFinishTime = SECore.now + 5000;
            game.GameState = GameState.Playing;
            (game as Cell).screenCurrent = CellScreens.Playing;
        }));

        // Queued after the resume step: the black overlay fades out over 1000, then a 4000 pause,
        // then the intro voice line.
        introScript.Add(game.black.GetFadeOutScript(1000));
        introScript.Add(new SEPauser(4000));

       
        introScript.Add(new SEDelegator(delegate(object o)
        {
            PlayScriptedLine("Voice/Level01/01_intro");
        }));

        // Both voice lines are loaded into scratch audio here and unloaded in End; 01_info1 is the
        // transition line that Start plays.
        game.audioManager.LoadSoundScratch("Voice/Level01/01_intro");
        game.audioManager.LoadSoundScratch("Voice/Level01/01_info1");

        // Wait before the first germ; Start sets this same 2000 again on each start.
        spawnPauser = new SEPauser(2000);

        gameScriptSpawn = new SEProcess();
        gameScriptSpawn.Add(spawnPauser);
        gameScriptSpawn.Add(new SEMessageSender(this, "SpawnAGerm"));
    }



    public override void InitializeHUD()
    {
        // Cancer thresholds are compared by UpdateState against the type-32 count: at or below
        // 2500, with seeds also low, the level is won; at or above 40000 it is lost.
        hudCancerDraw = true;
        cancerThresholdLose    = 40000;
        cancerThresholdWin     = 2500;
        hudCancerCenterPadding = 2500;

        cancerThresholdNearlyGone = 5000;
        cancerThresholdInvading = 10000;
        cancerThresholdOvergrown = 20000;
        cancerThresholdCritical = 32000;

        // Membrane start and win values come from the live count of type-16 cells, so the board
        // must already be built. Win is start plus two, so 30000 at start gives 30002.
        membraneThresholdStart = game.gameReactor.model.CountCellsOfType(16);
        membraneThresholdWin =  membraneThresholdStart + 2;
        membraneThresholdWinningRegion = 0;
        hudMembraneDraw = true;
        membraneThresholdLose = 17000;

        membraneThresholdLosingRegion = 3997;
        membraneThresholdFine = 26000;
        membraneThresholdDamaged = 24000;
        membraneThresholdWeakened = 22000;
        membraneThresholdNearlyGone = 20000;

        // Live seeds plus 10: all type-8 cells minus those in the DudSeedStart state. For example,
        // 500 seeds with 420 duds gives 90, and that value also becomes the seed start.
        seedThresholdLose   = game.gameReactor.model.CountCellsOfType(8) - game.gameReactor.model.CountCellsOfTypeAndState(8, (int)(CellColors.DudSeedStart)) + 10;
        seedThresholdStart  = seedThresholdLose;
        seedThresholdWin    = 15;
        hudSeedDraw = true;
        seedThresholdWinningRegion = 15;
        seedThresholdLosingRegion = 0;

        // Set before base.InitializeHUD so the base sees the cancer meter as Won from the outset;
        // Start sets it again.
        hudCancerState = HUDState.Won;
        
        base.InitializeHUD();
    }

    public override void Start(long now)
    {
        // base.Start runs first. Then the tools are set (buckyfiber and bullets on, cutter off),
        // and the game is paused on the help screen until the intro's resume step.
        base.Start(now);
        (game as Cell).hasBuckyfiber = true;
        (game as Cell).hasBullets = true;
        (game as Cell).hasCutter = false;
        hudCancerState = HUDState.Won;
        game.GameState = GameState.Paused;
        (game as Cell).screenCurrent = CellScreens.Help;

        // Reset here because MessageReceived replaces the duration after each germ. EnemySeedCount
        // then sums seeds in the JumpingMatureStart and DudSeedStart states; JumpingMatureStart
        // has the same value as GreenSeedStart, so the green seeds placed by FillSeedPod are
        // counted.
        spawnPauser.duration = 2000;
        (game as Cell).EnemySeedCount = game.gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingMatureStart) + game.gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.DudSeedStart);

        // When arriving from the previous level, the transition line plays first and its callback
        // queues introScript; PlayIntro skips queuing in this case, so the script is not added by
        // both paths.
        if ((game as Cell).transitioningFromPreviousLevel)
        {
            PlayTransitionDialogue("Voice/Level01/01_info1", new SEDelegator(delegate(object o)
            {
                game.processHost.Add(introScript);
            }));
        }
    }

    /// <summary>
    /// Empty override, so no music starts here; the intro's resume step calls SetDefaultSong
    /// instead.
    /// </summary>
    public override void StartMusic()
    {
    }

    public override void SetDefaultSong()
    {
        (game as Cell).SetSongJumpTarget("Tut04Song", 1);
    }

    public override void PlayIntro()
    {
        if (!(game as Cell).transitioningFromPreviousLevel)
        {
            game.processHost.Add(introScript);
        }
    }

    public override void InitializeVoice()
    {
        base.InitializeVoice();
    }

    public override void BuildLevel()
    {
        // base.BuildLevel runs first. The triple loop then writes every board cell, and the buds
        // and the seed pod are placed on top afterwards.
        base.BuildLevel();

        game.skybox = new SESkyBox(game.Content, "skyboxes\\TeethGrayDark");
        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.01f, 0.01f, 0.01f, 1f);

        ambientThrobColor = new Vector3(0.05f, 0.15f, 0.05f);
        whiteThrobColor = new Vector3(0.1f, 0.1f, 0.1f);

        (game as Cell).LoadScreenMove(0.3f);

        int[] boardSize = game.BoardSize;
        GDCell[][][] fastCells = (game.gameReactor.model as GDBrushModel).BrushData.fastCells;

        // Bounds sit one cell inside the reaction area, and the test below is strict, so the
        // filled interior runs from ReactionAreaStart + 2 to ReactionAreaEnd - 2 on each axis.
        int xLow = game.gameReactor.reactor.ReactionAreaStart.X + 1;
        int yLow = game.gameReactor.reactor.ReactionAreaStart.Y + 1;
        int zLow = game.gameReactor.reactor.ReactionAreaStart.Z + 1;
        int xHigh = game.gameReactor.reactor.ReactionAreaEnd.X - 1;
        int yHigh = game.gameReactor.reactor.ReactionAreaEnd.Y - 1;
        int zHigh = game.gameReactor.reactor.ReactionAreaEnd.Z - 1;

        // Two overlapping sphere centres; the membrane is the band between radius 57 and 60 around
        // each.
        GDVector3Int orb1 = new GDVector3Int(70, -10, 10);
        GDVector3Int orb2 = new GDVector3Int(40, 5, -5);
        GDVector3Int buckyLoc = new GDVector3Int(40, 2, 85);
        GDVector3Int spikeLoc1 = new GDVector3Int(34, 2, 81);
        GDVector3Int spikeLoc2 = new GDVector3Int(36, 2, 87);
        for (int x = 0; x < boardSize[0]; x++)
        {
            for (int y = 0; y < boardSize[1]; y++)
            {
                for (int z = 0; z < boardSize[2]; z++)
                {
                    if (x > xLow && x < xHigh && y > yLow && y < yHigh && z > zLow && z < zHigh)
                    {
                        GDVector3Int currentLoc = new GDVector3Int(x, y, z);

                        // A cell is membrane if it lies in one sphere's 57–60 band and outside the
                        // other sphere's radius-57 interior. Where the shells cross, the walls
                        // that reach into the other chamber are cut away, leaving the two chambers
                        // joined.
                        if (     ((InsideSphere(currentLoc, orb1, 60) && !InsideSphere(currentLoc, orb1, 57))
                                && !InsideSphere(currentLoc, orb2, 57))
                             ||  ((InsideSphere(currentLoc, orb2, 60) && !InsideSphere(currentLoc, orb2, 57))
                                && !InsideSphere(currentLoc, orb1, 57)))
                        {
                            // membrane
                            FillMembrane(fastCells[x][y][z]);
                        }
                        else if (InsideEllipsoid(currentLoc, buckyLoc, 12, 5, 7) || InsideEllipsoid(currentLoc, spikeLoc1, 9, 4, 5) || InsideEllipsoid(currentLoc, spikeLoc2, 7, 6, 4))
                        {
                            // Cells in any of the three ellipsoids become T-cells with state 0 and
                            // the TCellCold colour. Membrane takes precedence where they overlap,
                            // because it is tested first.
                            fastCells[x][y][z].cellType = (int)CellTypes.TCell;
                            fastCells[x][y][z].cellState = 0;
                            fastCells[x][y][z].voxel.color = (int)CellColors.TCellCold;
                        }
                        else
                        {
                            // Everything else in the interior gets Null colour. Only the colour is
                            // written, so the cell type from base.BuildLevel is left as it was.
                            fastCells[x][y][z].voxel.color = (int)CellColors.Null;
                        }
                    }
                    else
                    {
                        // air
                        fastCells[x][y][z].voxel.color = (int)CellColors.Null;
                    }
                }
            }
            (game as Cell).LoadScreenMove(0.3f + 0.6f * ((float)x / (float)boardSize[0]));
        }
        
        // Bud spread covers the full interior width in x and y, but in z only 30% of zHigh, not of
        // zHigh - zLow; a zHigh of 100 gives 30.
        int xWidth = xHigh - xLow;
        int yWidth = yHigh - yLow;
        int zWidth = (int)((float)zHigh * 0.3f);
        for (int q = 0; q < 80; q++)
        {
            // The offset is Random() scaled by width / 100 and truncated; Random() 50 with xWidth
            // 120 gives 60. These 80 buds go on the plane z = zHigh - 1.
            int x = (int)((GDUtils.Random() * (xWidth / 100f)));
            int y = (int)((GDUtils.Random2() * (yWidth / 100f)));
            FillBud(((GDBrushModel)game.gameReactor.model).CellAt(new GDVector3Int(xLow + x, yLow + y, zHigh - 1)));
        }

        for (int q = 0; q < 55; q++)
        {
            // Second row: 55 buds on the plane y = yHigh - 1, reaching down in z from zHigh by up
            // to zWidth.
            int x = (int)((GDUtils.Random() * (xWidth / 100f)));
            int z = (int)((GDUtils.Random2() * (zWidth / 100f)));
            FillBud(((GDBrushModel)game.gameReactor.model).CellAt(new GDVector3Int(xLow + x, yHigh - 1, zHigh - z)));
        }

        // fill seed pod
        seedPodCenter = new GDVector3Int((int)((float)boardSize[0] * 0.5f), (int)((float)boardSize[1] * 0.65f), (int)((float)boardSize[2] * 0.85f));
        // seedPodCenter is set on the line above, before this call, because FillSeedPod reads it;
        // each cell FillEllipsoid passes in becomes a live or dud seed.
        GDUtils.FillEllipsoid(FillSeedPod, seedPodCenter, 9, 9, 9);

        (game as Cell).LoadScreenMove(1f);
    }

    /// <summary>
    /// Colour is read from the texture at index Y * Width + X, so X must be below the texture width
    /// and Y below its height; X 10, Y 3 on a 256-wide texture reads entry 778. The alpha byte is
    /// then forced to 17, and the packed value is stored as both modifier and colour.
    /// </summary>
    public override void FillMembrane(GDCell cell)
    {
        Color colorV4 = membranePixels2[cell.voxel.Y * membraneTexture2.Width + cell.voxel.X];
        colorV4.A = (byte)(17);
        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = (int)MembraneStates.Normal;
        cell.cellModifier = (int)colorV4.PackedValue;
        cell.voxel.color = (int)colorV4.PackedValue;
    }

    /// <summary>
    /// Rounds the distance from seedPodCenter to a whole shell and picks a cut-off for a live green
    /// seed: 70 for shells 2–4, 40 for shells 5–6, and 0 for any other shell. For example, 4.6
    /// rounds to 5, so a Random() below 40 makes that cell green.
    /// </summary>
    public virtual void FillSeedPod(GDCell cell)
    {
        float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X)
                      + (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y)
                      + (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));

            distance = (float)Math.Round(distance);
            int denom = 0;

        if (distance == 2 || distance == 3 || distance == 4)
        {
            denom = 70;
        }
        if (distance == 5 || distance == 6)
        {
            denom = 40;
        }

        int random = GDUtils.Random();
        if (random < denom)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.GreenSeedStart;
            cell.cellModifier = (int)CellColors.GreenSeedEnd;
            cell.voxel.color = (int)CellColors.GreenSeedStart;
        }
        else
        {
            // Dud seed: it starts at DudSeedStart and its modifier is DudSeedEnd.
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.DudSeedStart;
            cell.cellModifier = (int)CellColors.DudSeedEnd;
            cell.voxel.color = (int)CellColors.DudSeedStart;
        }
    }

    /// <summary>
    /// Smaller pod variant: shells 1–2 give a cut-off of 10 for a very-slow jumping seed, shell 3 a
    /// cut-off of 3 for a growing one, and shell 4 a cut-off of 3 with the default quick colour.
    /// Other shells use 0. Live seeds all end at JumpingEnd.
    /// </summary>
    public virtual void FillTinySeedPod(GDCell cell)
    {
        float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X)
                      + (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y)
                      + (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));

            distance = (float)Math.Round(distance);
            int denom = 0;
            int passColor = (int)CellColors.JumpingStartQuickly;

            if (distance == 1 || distance == 2)
            {
                denom = 10;
                passColor = (int)CellColors.JumpingStartVerySlowly;
            }
            if (distance == 3)
            {
                denom = 3;
                passColor = (int)CellColors.JumpingGrowing;
            }
            if (distance == 4)
            {
                denom = 3;
            }

        int random = GDUtils.Random();
        if (random < denom)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = passColor;
            cell.cellModifier = (int)CellColors.JumpingEnd;
            cell.voxel.color = passColor;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.DudSeedStart;
            cell.cellModifier = (int)CellColors.DudSeedEnd;
            cell.voxel.color = (int)CellColors.DudSeedStart;
        }
    }

    /// <summary>
    /// Like FillSeedPod with a tighter core: shells 1–2 use a cut-off of 100 and shell 3 a cut-off
    /// of 50 for a green seed; all other shells use 0.
    /// </summary>
    public virtual void FillTinySeedPodGerms(GDCell cell)
    {
        float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X)
                      + (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y)
                      + (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));

            distance = (float)Math.Round(distance);
            int denom = 0;

        if (distance == 1 || distance == 2)
        {
            denom = 100;
        }
        if (distance == 3)
        {
            denom = 50;
        }

        int random = GDUtils.Random();
        if (random < denom)
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.GreenSeedStart;
            cell.cellModifier = (int)CellColors.GreenSeedEnd;
            cell.voxel.color = (int)CellColors.GreenSeedStart;
        }
        else
        {
            cell.cellType = (int)CellTypes.Seed;
            cell.cellState = (int)CellColors.DudSeedStart;
            cell.cellModifier = (int)CellColors.DudSeedEnd;
            cell.voxel.color = (int)CellColors.DudSeedStart;
        }
    }

    /// <summary>
    /// Every bud is a seed with modifier JumpingEnd. One Random() picks its start colour by band:
    /// below 10 quickly, 10–39 normal (20 * 2 is 40), 40–69 slowly, and otherwise very slowly.
    /// Random() 45 gives JumpingStartSlowly.
    /// </summary>
    public void FillBud(GDCell cell)
    {
        cell.cellType = (int)CellTypes.Seed;
        cell.cellModifier = (int)CellColors.JumpingEnd;
        int random = GDUtils.Random();
        if (random < 10)
        {
            cell.cellState = (int)CellColors.JumpingStartQuickly;
            cell.voxel.color = (int)CellColors.JumpingStartQuickly;
        }
        else if (random < 20 * 2)
        {
            cell.cellState = (int)CellColors.JumpingStart;
            cell.voxel.color = (int)CellColors.JumpingStart;
        }
        else if (random < 70)
        {
            cell.cellState = (int)CellColors.JumpingStartSlowly;
            cell.voxel.color = (int)CellColors.JumpingStartSlowly;
        } 
        else
        {
            cell.cellState = (int)CellColors.JumpingStartVerySlowly;
            cell.voxel.color = (int)CellColors.JumpingStartVerySlowly;
        }
    }

    public override void UpdateState()
    {
        // base.UpdateState runs first. Nothing is checked while paused, so the help screen cannot
        // end the level.
        base.UpdateState();

        if (game.GameState == GameState.Paused)
        {
            return;
        }

        // No type-16 entry means no membrane is left: the level is lost at once and returns before
        // any indexing.
        if (!counts.ContainsKey(16))
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }

        // Missing type-32 or type-8 entries are added as 0, so the indexing below cannot throw and
        // an absent type counts as cleared.
        if (!counts.ContainsKey(32))
        {
            counts.Add(32, 0);
        }

        if (!counts.ContainsKey(8))
        {
            counts.Add(8, 0);
        }

        // The order sets priority: membrane loss is checked before the win, and the win before
        // cancer overrun. Membrane at 16000 loses even with seeds at 10 and cancer at 2000. A win
        // needs seeds at or below 15 and cancer at or below 2500.
        if (counts[16] <= membraneThresholdLose)
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.MembraneFailed;
            End();
        }
        else if (counts[8] <= seedThresholdWin && counts[32] <= cancerThresholdWin)
        {
            DoneMessage = "LevelWon";
            CallData = CellLevelWonReason.Tut4Done;
            End();
        }
        else if (counts[32] >= cancerThresholdLose)
        {
            DoneMessage = "LevelLost";
            CallData = CellLevelLostReason.CancerOverrun;
            End();
        }
    }

    public override void UpdateVoice()
    {
        base.UpdateVoice();
    }

    public override void End()
    {
        // Each removal is guarded by Contains, so a process that has finished or was never added
        // is skipped; base.End runs last.
        if (game.processHost.Processables.Contains(introScript))
        {
            game.processHost.Remove(introScript);
        }
        if (game.processHost.Processables.Contains(gameScriptSpawn))
        {
            game.processHost.Remove(gameScriptSpawn);
        }
        game.audioManager.UnloadSound("Voice/Level01/01_intro");
        game.audioManager.UnloadSound("Voice/Level01/01_info1");
        base.End();
    }

    public void SpawnRandomGerm()
    {
        // x and y are Random(span) offset by ReactionAreaStart, and z is BoardSize[2] - 2. The
        // germ gets a small sideways drift (Random3 and Random2 divided by 20) and a z speed of
        // -(Random(7) + 4), so it moves toward lower z.
        int x = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.X - game.gameReactor.reactor.ReactionAreaStart.X) + game.gameReactor.reactor.ReactionAreaStart.X;
        int y = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Y - game.gameReactor.reactor.ReactionAreaStart.Y) + game.gameReactor.reactor.ReactionAreaStart.Y;
        Vector3 pos = new Vector3(x, y, game.BoardSize[2] - 2);
        (game as Cell).SpawnGerm(pos,
            new Vector3(GDUtils.Random3() / 20f,
                        GDUtils.Random2() / 20f,
                        -GDUtils.Random(7) - 4));
    }

    public override void MessageReceived(SEMessage message)
    {
        // The base handles the message first. "SpawnAGerm" spawns one germ and sends
        // "FinishSpawningAGerm" through SendMessageDelayed. That second message returns the sender
        // in callData to the pool and sets a new wait before gameScriptSpawn is queued again.
        base.MessageReceived(message);

        switch (message.name)
        {
            case "SpawnAGerm":
                SpawnRandomGerm();
                SECore.SendMessageDelayed("FinishSpawningAGerm", this);
                break;
            case "FinishSpawningAGerm":
                SECore.messagePool.Return(message.callData as SEMessageSender);
                // Random() 20 gives a wait of 600 before the next germ.
                spawnPauser.duration = (GDUtils.Random() * 30);
                // Re-adding the same process repeats the pause-then-send cycle until the level ends.
                if (!terminated)
                    game.processHost.Add(gameScriptSpawn);
                break;
        }
    }
}
