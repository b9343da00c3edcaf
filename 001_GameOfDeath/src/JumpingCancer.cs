/*
 * Defines the rule for jumping-cancer cells in the cellular automaton. ProcessCell, wrapped by
 * GetDelegate as a Rule, reads a cell's state and writes changes for the cell and its six
 * neighbours through the shared GDUtils change operations. State 0 is a bud counting down in its
 * modifier and passing that countdown to neighbours. State 1 is grown cancer that eats into tissue
 * until it has no complex neighbours, and then spreads rarely into empty space. State 1111123 is a
 * forming seed that spreads formation and finally settles into one of three end results. Every
 * change sets values on a change list and then commits them to a cell, while static tuning values,
 * the cycling grow colour and the sound timers and positions are shared by all instances.
 */
using System;
using GameOfDeath;
using Microsoft.Xna.Framework;

public partial class JumpingCancer
{
    /// <summary>
    /// These thresholds are checked with "less than" against GDUtils random draws, so larger values
    /// make the event more likely.
    /// </summary>
    public static int budFormationChance1 = 2;
    public static int budFormationChance2 = 10;
    public static int seedDensity = 3;
    public static int formSpeed = 3;
    public static int formSpeed2 = 30;
    /// <summary>
    /// Growth inside tissue is skipped whenever Random() is at most this value, so higher values
    /// slow it. Growth also needs Random(cancerSpeedInMembrane) to return 0.
    /// </summary>
    public static int cancerInhibitionFactor = 92;
    public static int cancerSpeedInMembrane = 4;

    /// <summary>
    /// Opaque colour with red and blue at 64; IncrementGrowColor replaces it on its first call.
    /// </summary>
    protected static int growColor = (0x40 << 16) | 0x40 | unchecked((int)0xFF000000);
    protected static int growColorIndex = 0;

    /// <summary>
    /// Masks tested against neighbour cell types: AttackCell spares any type that has an
    /// inhibitionMask bit, and SpreadCancerToComplexPixel reacts only to types with reactionMask
    /// bits.
    /// </summary>
    protected int inhibitionMask = 0xC08;
    protected int reactionMask = 0x90;
    protected int complexEnvMask = 0xC98; //(i.e. the extra input if we're inside a complex cell)

    /// <summary>
    /// Template for a fresh bud, filled in by the constructor; only its position changes each time
    /// it is used.
    /// </summary>
    protected GDCellChangeList budChanges;
    protected static long lastEatTime = 0;

    // A static central position that any sound calls can use
    public static Vector3 corrosionPosition;

    /// <summary>
    /// Wraps ProcessCell in a Rule delegate bound to this instance.
    /// </summary>
    public unsafe GameOfDeath.Rule GetDelegate()
    {
        return new GameOfDeath.Rule(this.ProcessCell);
    }

    /// <summary>
    /// Shared change operations from GDUtils, held statically and used by every rule method.
    /// </summary>
    private static GameOfDeath.CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
    private static GameOfDeath.CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
    private static GameOfDeath.CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
    private static GameOfDeath.CellOpDelegate SetChangeModifier = GDUtils.setChangeModifierOp;
    private static GameOfDeath.CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
    private static GameOfDeath.CountCellsFastDelegate CountOrthoNeighborsMask = GDUtils.countOrthoNeighborsMaskFastOp;

    protected GameOfDeath.GDCell[] neighborCells = new GameOfDeath.GDCell[6];
    public static long lastCorrosionSound = 0;

    public JumpingCancer()
    {
        // The bud starts at full countdown 300 with GetBudColor(300), which is opaque black, and
        // every changed flag is set.
        this.budChanges.cellType = (int)CellTypes.JumpingCancer;
        this.budChanges.cellTypeChanged = true;
        this.budChanges.colorChanged = true;
        this.budChanges.color = GetBudColor(300);
        this.budChanges.cellState = 2;
        this.budChanges.cellStateChanged = true;
        this.budChanges.cellModifierChanged = true;
        this.budChanges.cellModifier = 300;
        // The sound timers and positions are static, so creating a new instance resets them for
        // all instances.
        lastCorrosionSound = 0;
        JumpingCancer.corrosionPosition = Vector3.Zero;
        cancerEatPosition = Vector3.Zero;
    }

    public static Vector3 cancerEatPosition;

    public unsafe void ProcessCell(
      GameOfDeath.GDCell cell,
      GameOfDeath.GDCell[] neighbors,
      GameOfDeath.RuleRegisters* registers)
    {

        switch (cell.cellState)
        {
            case 0:
                #region Bud, Growing
                // Bud countdown: the modifier drops by one each tick, and at 0 or below the bud
                // becomes grown cancer in the current grow colour.
                int bgCounter = cell.cellModifier - 1;
                if (bgCounter <= 0)  // If we should appear
                {
                    SetChangeType(32, (*registers).changes); // Type
                    SetChangeState(1, (*registers).changes); // State
                    SetChangeModifier(0, (*registers).changes); // Modifier
                    SetChangeColor(JumpingCancer.growColor, (*registers).changes); // Color
                    CommitChange(cell, (*registers).changes);
                    break;
                }
                else  // we're still a bud, so just count down
                {
                    SetChangeType(32, (*registers).changes);
                    SetChangeState(0, (*registers).changes);
                    SetChangeModifier(bgCounter, (*registers).changes);
                    // The bud commits its own lower count first, then offers that same count to
                    // all six neighbours through AttackCell.
                    CommitChange(cell, (*registers).changes);  // Update our own state
                    AttackCell(neighbors[0], registers, bgCounter);
                    AttackCell(neighbors[1], registers, bgCounter);
                    AttackCell(neighbors[2], registers, bgCounter);
                    AttackCell(neighbors[3], registers, bgCounter);
                    AttackCell(neighbors[4], registers, bgCounter);
                    AttackCell(neighbors[5], registers, bgCounter);
                    break;
                }
                #endregion

            case 1:
                #region Developed bud
                // Modifier 1 marks cancer that has left tissue. It spreads only when both random
                // checks pass, and then into each neighbour only after a further independent
                // check.
                if (cell.cellModifier == 1)
                {
                    if (GDUtils.Random() < 2 && GDUtils.Random3() < 30)
                    {
                        GameOfDeath.GDCellChangeList** budLists = (*registers).changes;
                        if (GDUtils.Random2() < 35)
                            this.SpreadCancerToPixel(neighbors[0], budLists);
                        if (GDUtils.Random2() < 35)
                            this.SpreadCancerToPixel(neighbors[1], budLists);
                        if (GDUtils.Random2() < 35)
                            this.SpreadCancerToPixel(neighbors[2], budLists);
                        if (GDUtils.Random2() < 35)
                            this.SpreadCancerToPixel(neighbors[3], budLists);
                        if (GDUtils.Random2() < 35)
                            this.SpreadCancerToPixel(neighbors[4], budLists);
                        if (GDUtils.Random2() < 35)
                            this.SpreadCancerToPixel(neighbors[5], budLists);
                    }
                }
                else
                {
                    // Any other modifier, including the 0 set on growth, is cancer inside tissue.
                    // It reacts with every neighbour, and once no orthogonal neighbour matches
                    // complexEnvMask it switches itself to modifier 1.
                    GDCellChangeList** formLists = (*registers).changes;

                    SpreadCancerToComplexPixel(neighbors[0], formLists);
                    SpreadCancerToComplexPixel(neighbors[1], formLists);
                    SpreadCancerToComplexPixel(neighbors[2], formLists);
                    SpreadCancerToComplexPixel(neighbors[3], formLists);
                    SpreadCancerToComplexPixel(neighbors[4], formLists);
                    SpreadCancerToComplexPixel(neighbors[5], formLists);

                    if (CountOrthoNeighborsMask(ref neighbors, complexEnvMask) == 0)
                    {
                        // Only the modifier is set before this commit.
                        SetChangeModifier(1, formLists);
                        CommitChange(cell, formLists);
                    }
                }
                break;
                #endregion

            case 1111123:
                #region Seed Cell, Forming
                // Formation advances only on ticks that pass this random check.
                if (GDUtils.Random() < 30)
                {
                    int mod = cell.cellModifier;
                    --mod;
                    // When the countdown finishes, the enemy seed count goes up and the cell
                    // settles into one of three type-8 results, chosen by seedDensity and by
                    // whether the colour's alpha byte is 253.
                    if (mod == 0)
                    {
                        ((Cell)GDUtils.game).EnemySeedCount++;

                        GameOfDeath.GDCellChangeList** seedChanges = (*registers).changes;
                        if (GDUtils.Random3() < JumpingCancer.seedDensity)
                        {
                            // Shifts the top byte down so the alpha can be compared as a value
                            // from 0 to 255.
                            int color = (int)(((uint)cell.voxel.color & 0xFF000000) >> 24);
                            if (color == 253)
                            {
                                SetChangeType(8, seedChanges);
                                SetChangeState(unchecked((int)0xFF000000), seedChanges);
                                SetChangeModifier(unchecked((int)0xFFFF0000), seedChanges);
                                SetChangeColor(unchecked((int)0xFF000000), seedChanges);
                                CommitChange(cell, seedChanges);
                            }
                            else
                            {
                                SetChangeType(8, seedChanges);
                                SetChangeState(unchecked((int)0xFF440044), seedChanges);
                                SetChangeModifier(unchecked((int)0xFFFF00FF), seedChanges);
                                SetChangeColor(unchecked((int)0xFF440044), seedChanges);
                                CommitChange(cell, seedChanges);
                            }
                        }
                        else
                        {
                            SetChangeType(8, seedChanges);
                            SetChangeState(unchecked((int)0xFF111111), seedChanges);
                            SetChangeModifier(unchecked((int)0xFF000000), seedChanges);
                            SetChangeColor(unchecked((int)0xFF111111), seedChanges);
                            CommitChange(cell, seedChanges);
                        }
                    }
                    else  // still formation in progress, spread formation to neighbors
                    {
                        // On this path the cell passes its lowered count and its own colour to its
                        // neighbours but does not commit the count for itself. Its own countdown
                        // therefore advances only on the other path.
                        if (GDUtils.Random2() < JumpingCancer.formSpeed)
                        {
                            if (GDUtils.Random2() < 35)
                            {
                                GameOfDeath.GDCellChangeList** budLists = (*registers).changes;
                                int color = cell.voxel.color;

                                this.SpreadFormationToPixel(neighbors[0], mod, color, budLists);
                                this.SpreadFormationToPixel(neighbors[1], mod, color, budLists);
                                this.SpreadFormationToPixel(neighbors[2], mod, color, budLists);
                                this.SpreadFormationToPixel(neighbors[3], mod, color, budLists);
                                this.SpreadFormationToPixel(neighbors[4], mod, color, budLists);
                                this.SpreadFormationToPixel(neighbors[5], mod, color, budLists);
                            }
                        }
                        else
                        {
                            GameOfDeath.GDCellChangeList** seedDevelopmentStepChanges = (*registers).changes;
                            SetChangeType(32, seedDevelopmentStepChanges);
                            SetChangeState(1111123, seedDevelopmentStepChanges);
                            SetChangeModifier(mod, seedDevelopmentStepChanges);
                            // The colour changes step by step as the countdown falls; see
                            // GetFormColor.
                            SetChangeColor(GetFormColor(cell.voxel.color, mod), seedDevelopmentStepChanges);
                            CommitChange(cell, seedDevelopmentStepChanges);
                        }
                    }
                }
                break;
                #endregion
        }
    }

    /// <summary>
    /// Ramp in red and blue only: a countdown of 300 or more gives black, 150 gives red and blue of
    /// 127, and 0 gives 255.
    /// </summary>
    public static int GetBudColor(int countdown)
    {
        if (countdown > 300)
            countdown = 300;

        float fraction = (300f - countdown) / 300f;
        int grey = (int)(255f * fraction);
        return unchecked((int)0xFF000000) | (grey << 16) | grey;
    }

    /// <summary>
    /// Keeps the alpha of color and blends red, green and blue from 95, 95, 189 at a countdown of
    /// 100 or more down to 17, 17, 0 at 0; a countdown of 50 gives 56, 56, 94.
    /// </summary>
    public static int GetFormColor(int color, int countdown)
    {
        int maxCountdown = 100;
        if (countdown > maxCountdown)
            countdown = maxCountdown;

        int elapsed = maxCountdown - countdown;
        float progress = (float)elapsed / (float)maxCountdown;
        float remaining = 1f - progress;

        int alpha = color & unchecked((int)0xFF000000);
        int red = (int)(95f * remaining + 17f * progress);
        int green = (int)(95f * remaining + 17f * progress);
        int blue = (int)(189f * remaining);
        return alpha | (red << 16) | (green << 8) | blue;
    }

    /// <summary>
    /// Steps growColorIndex around a 1500-step cycle, ignoring steps above 1500, and sets red and
    /// blue from a cosine between 32 and 96. Index 0 gives 96 and index 750 gives 32, and a step of
    /// 200 from 1400 wraps to 100.
    /// </summary>
    public static void IncrementGrowColor(int i)
    {
        if (i > 1500)
            return;

        growColorIndex += i;
        if (growColorIndex > 1500)
            growColorIndex -= 1500;

        float wave = 0.5f + (float)Math.Cos(growColorIndex / 1500f * 2f * Math.PI) / 2f;
        int red = (int)(32f + 64f * wave);
        int green = 0;
        int blue = (int)(32f + 64f * wave);
        growColor = unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue;
    }

    /// <summary>
    /// Only cells whose type shares no bit with inhibitionMask are turned into a bud, with the
    /// given countdown and a fixed colour.
    /// </summary>
    public unsafe void AttackCell(GameOfDeath.GDCell cell, GameOfDeath.RuleRegisters* registers, int modifier)
    {
        if ((cell.cellType & inhibitionMask) == 0)
        {
            SetChangeType(32, (*registers).changes);
            SetChangeState(0, (*registers).changes);
            SetChangeColor(unchecked((int)0xFF220022), (*registers).changes);
            SetChangeModifier(modifier, (*registers).changes);
            CommitChange(cell, (*registers).changes);
        }
    }

    /// <summary>
    /// Cancer in open space grows only into empty cells: now and then (budFormationChance1 and
    /// budFormationChance2) as a bud that counts down and jumps, otherwise as a grown cell in the
    /// current grow colour.
    /// </summary>
    public unsafe void SpreadCancerToPixel(GameOfDeath.GDCell cell, GameOfDeath.GDCellChangeList** changes)
    {
        if (cell.cellType != 0)
            return;
        if (GDUtils.Random() < budFormationChance1 && GDUtils.Random3() < budFormationChance2)
        {
            budChanges.x = cell.voxel.X;
            budChanges.y = cell.voxel.Y;
            budChanges.z = cell.voxel.Z;
            // budChanges is a field of a managed object, so it must be pinned with fixed before
            // its address can be passed.
            fixed (GameOfDeath.GDCellChangeList* bud = &budChanges)
            {
                // The bud is written straight into the model through WriteCell, using the brush's
                // cancerBudAuto setting, not through the change list.
                GDUtils.gameReactor.model.WriteCell(bud, GDUtils.gameReactor.model.uberCells[cell.voxel.X][cell.voxel.Y][cell.voxel.Z],
                    ((CellGameDef)((GDBrushModel)GDUtils.gameReactor.model).BrushData.GameDef).cancerBudAuto);
            }
            return;
        }
        GrowCancer(cell, changes);
    }

    /// <summary>
    /// Cancer inside tissue reacts only with membrane and buckyfiber (reactionMask). An antibody
    /// there turns into corrosion, which eats back into the cancer; plain tissue is eaten when it
    /// gets past cancerInhibitionFactor and, one time in cancerSpeedInMembrane, becomes cancer. The
    /// game plays the corrosion and eating sounds there, each at most every 500 ms.
    /// </summary>
    public unsafe void SpreadCancerToComplexPixel(GameOfDeath.GDCell cell, GameOfDeath.GDCellChangeList** changes)
    {
        if ((cell.cellType & reactionMask) == 0)
            return;
        long now = SimpleEngine.SECore.stopwatch.ElapsedMilliseconds;
        // One message object serves both sounds; only its name is set.
        SimpleEngine.SEMessage msg = new SimpleEngine.SEMessage();
        if (cell.cellState == (int)MembraneStates.Antibody || cell.cellState == (int)BuckyfiberStates.Antibody)
        {
            SetChangeType((int)CellTypes.Corrosion, changes);
            SetChangeState(0, changes);
            SetChangeModifier(140, changes);
            SetChangeColor((int)CellColors.Corrosion7, changes);
            CommitChange(cell, changes);
            // This 500 ms gate is static, so all cancer cells share one rate for the corrosion
            // sound.
            if (now > lastCorrosionSound + 500)
            {
                lastCorrosionSound = now;
                corrosionPosition = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                msg.name = "PlayCorrosionStartSound";
                GDUtils.gameReactor.game.MessageReceived(msg);
            }
            return;
        }
        // Growth happens only when Random() is greater than cancerInhibitionFactor and
        // Random(cancerSpeedInMembrane) returns 0.
        if (GDUtils.Random() <= cancerInhibitionFactor || GDUtils.Random(cancerSpeedInMembrane) != 0)
            return;
        GrowCancer(cell, changes);
        if (now > lastEatTime + 500)
        {
            lastEatTime = now;
            cancerEatPosition = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
            msg.name = "PlayCancerEatSound";
            GDUtils.gameReactor.game.MessageReceived(msg);
        }
    }

    /// <summary>The cell becomes growing cancer in the current grow colour.</summary>
    private unsafe void GrowCancer(GameOfDeath.GDCell cell, GameOfDeath.GDCellChangeList** changes)
    {
        SetChangeType(32, changes);
        SetChangeState(1, changes);
        SetChangeModifier(0, changes);
        SetChangeColor(JumpingCancer.growColor, changes);
        CommitChange(cell, changes);
    }

    public unsafe void SpreadFormationToPixel(GameOfDeath.GDCell cell, int modifier, int color, GameOfDeath.GDCellChangeList** changes)
    {
        // Formation spreads into any cell that is not already jumping cancer or circuit, after a
        // random check against formSpeed2, and carries the seed's countdown and colour.
        if (cell.cellType != (int)CellTypes.JumpingCancer && cell.cellType != (int)CellTypes.Circuit && GDUtils.Random() < formSpeed2)
        {
            SetChangeType(32, changes);
            SetChangeState(1111123, changes);
            SetChangeModifier(modifier, changes);
            SetChangeColor(color, changes);
            CommitChange(cell, changes);
        }
    }
}
