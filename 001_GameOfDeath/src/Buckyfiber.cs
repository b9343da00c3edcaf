/*
 * Runs one rule step for a buckyfiber cell in a cell grid. ProcessCell branches on the cell's
 * state and, for each outcome, stages type, state, modifier and colour through the cached GDUtils
 * delegates, then commits them against a target cell through the shared registers->changes list.
 * Growing cells spread through GrowToCell and then mature. Antibody and germ cells pick a random
 * neighbour and hand off to one of the four Move methods. Charged cells count up, then notify the
 * game and pop. GetChargeColor and GetChargePulseColor derive display colours, and GetDelegate
 * exposes ProcessCell as a Rule.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GameOfDeath;

public partial class Buckyfiber
{
    /// <summary>
    /// 1000/60 equals 100/6, about 16.67, so dividing a roll in 1..100 by it gives 0..6; a roll of
    /// 50 gives 2.99, which truncates to 2.
    /// </summary>
    float directionRangeFactor = 1000 / 60f;
    protected int[] sort = { 0, 1, 2, 3, 4, 5 };
    protected int inhibitionMask = 0x488;
    protected int antibodyFriendlyMask = 0b11110;

    /// <summary>
    /// Each Set call stages one field, and the CommitChange that follows applies that group of
    /// staged fields to the cell it is given.
    /// </summary>
    private static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp,
               SetChangeType = GDUtils.setChangeTypeOp,
               SetChangeState = GDUtils.setChangeStateOp,
               SetChangeModifier = GDUtils.setChangeModifierOp;

    private static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;

    public static NeighborsFastDelegate GetOrthoNeighborsFast = GDUtils.orthoNeighborsFastOp;

    private static int counter = 0;

    public unsafe Rule GetDelegate()
    {
        // Wraps ProcessCell so the engine can call it once per cell.
        return new Rule(ProcessCell);
    }

    /// <summary>
    /// Growing fibre (modifier = how far it still grows) spreads into every neighbour that does
    /// not inhibit it and matures; past FragThreshold a growing cell only pulses. Antibodies and
    /// germs step in a random direction along mature fibre or into plain membrane. A charged cell
    /// builds charge in its modifier and, past FragThreshold, bursts into frags ("ChargedBuckyHatched")
    /// and pops; a popped cell empties.
    /// </summary>
    public unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
    {
        GDCell nbrCell;
        int direction;
        switch (cell.cellState)
        {
            case (int)BuckyfiberStates.Growing:
                // Only the colour changes and the state stays Growing, so the cell keeps pulsing
                // on every later step instead of spreading.
                if (cell.cellModifier > (int)BuckyfiberConstants.FragThreshold)
                {
                    SetChangeColor(GetChargePulseColor(cell, cell.cellModifier), registers->changes);
                    CommitChange(cell, registers->changes);
                    break;
                }
                // Each ring passes on modifier - 1, so range shrinks outward: modifier 3 gives
                // neighbours 2, their neighbours 1, then 0, which no longer spreads.
                if (cell.cellModifier > 0)
                {
                    for (direction = 0; direction < 6; direction++)
                    {
                        // A neighbour whose type shares any bit with inhibitionMask is not grown
                        // into.
                        if ((neighbors[direction].cellType & inhibitionMask) == 0)
                            GrowToCell(neighbors[direction], registers, cell.cellModifier - 1);
                    }
                }
                // This runs whether or not the cell spread, so a cell with modifier 0 matures at
                // once.
                SetChangeType(128, registers->changes);
                SetChangeState((int)BuckyfiberStates.Mature, registers->changes);
                SetChangeColor((int)CellColors.BuckyfiberMature, registers->changes);
                CommitChange(cell, registers->changes);
                break;
            case (int)BuckyfiberStates.Antibody:
            case (int)BuckyfiberStates.Germ:
                // As Membrane does: Random() in 1..100 over 100/6 picks one of six neighbours.
                direction = (int)(GDUtils.Random() / directionRangeFactor);
                // Only a roll of exactly 100 yields 6, which would index past the six neighbours.
                if (direction == 6) { direction = 5; }
                nbrCell = neighbors[direction];
                bool antibody = cell.cellState == (int)BuckyfiberStates.Antibody;
                if (nbrCell.cellType == (int)CellTypes.Buckyfiber && nbrCell.cellState == (int)BuckyfiberStates.Mature)
                {
                    if (antibody) MoveAntibodyToBuckyfiber(nbrCell, cell, registers->changes);
                    else MoveGermToBuckyfiber(nbrCell, cell, registers->changes);
                }
                else if (nbrCell.cellType == (int)CellTypes.Membrane && nbrCell.cellState == (int)MembraneStates.Normal)
                {
                    if (antibody) MoveAntibodyToMembrane(nbrCell, cell, registers->changes);
                    else MoveGermToMembrane(nbrCell, cell, registers->changes);
                }
                // If the neighbour is neither mature fibre nor normal membrane, nothing is
                // committed and the cell stays where it is.
                break;
            case (int)BuckyfiberStates.Charged:
                if (cell.cellModifier > (int)BuckyfiberConstants.FragThreshold)
                {
                    SimpleEngine.SEMessage msg = new SimpleEngine.SEMessage();
                    msg.name = "ChargedBuckyHatched";
                    msg.args = SimpleEngine.SECore.NextArgArray;
                    // The message carries the cell's voxel position as a Vector3 in args[0].
                    msg.args[0] = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
                    GDUtils.gameReactor.game.MessageReceived(msg);
                    SetChangeState((int)BuckyfiberStates.Popping, registers->changes);
                    SetChangeColor((int)CellColors.BuckyfiberPopping, registers->changes);
                    CommitChange(cell, registers->changes);
                    break;
                }
                // The modifier rises by one per step, and the colour is computed from that new
                // value so both stay in step.
                SetChangeModifier(cell.cellModifier + 1, registers->changes);
                SetChangeColor(GetChargeColor(cell.cellModifier + 1), registers->changes);
                CommitChange(cell, registers->changes);
                break;
            case (int)BuckyfiberStates.Popping:
                // Popping clears all four fields, so the cell empties one step after it bursts.
                SetChangeType(0, registers->changes);
                SetChangeState(0, registers->changes);
                SetChangeModifier(0, registers->changes);
                SetChangeColor(0, registers->changes);
                CommitChange(cell, registers->changes);
                break;
        }
    }

    static public int GetChargeColor(int modifier)
    {
        // 65025 is 255 squared, so the factor falls quadratically from 1 at modifier 0 to 0 at
        // 255; modifier 128 gives 127²/65025 ≈ 0.248, which becomes a gray level of 42.
        float aFlt = (255f - modifier) * (255f - modifier) / 65025f;
        int grayLvl = (int)(170f * aFlt);
        // The upper three bytes are fixed, and the gray level fills the low byte.
        return unchecked((int)0xAAAAAA00) | grayLvl;
    }

    static public int GetChargePulseColor(GDCell cell, int modifier)
    {
        // Masking before the unsigned shift yields the top byte as 0..255, without sign extension.
        int A = (int)((uint)(cell.voxel.color & 0xFF000000) >> 24); // alpha
        int grayPart = (cell.voxel.color & 0x000000FF);

        // The alpha byte doubles as a direction flag: 0xAA darkens and anything else brightens.
        // Starting at 0x77 with 0xAA, the gray goes 99, 79, 59, 39, 19, then clamps to 1 and
        // switches to 0xAB. It then climbs 21, 41 and on, until 121 clamps to 0x77 and switches
        // back.
        if (A == 0xAA)
        {
            grayPart -= 20;
            if (grayPart < 1)
            {
                grayPart = 0x01;
                A = 0xAB;
            }

        } else
        {
            grayPart += 20;
            if (grayPart > 0x77)
            {
                grayPart = 0x77;
                A = 0xAA;
            }
        }
        // The shift is done in long because an A of 0x80 or more would overflow int, and the
        // unchecked cast wraps the result into a negative int.
        return unchecked((int)(((long)(A) << 24)
            | (0xAA << 16) | (0x55 << 8) | grayPart));
    }

    public static unsafe void GrowToCell(GDCell cell, RuleRegisters* registers, int modifier)
    {
        // Seed cells are never overwritten by growth.
        if (cell.cellType == (int)CellTypes.Seed)
            return;

        SetChangeType(128, registers->changes);
        SetChangeState(1, registers->changes);
        SetChangeColor(-1, registers->changes);
        SetChangeModifier(modifier, registers->changes);
        CommitChange(cell, registers->changes);
    }

    public unsafe void MoveAntibodyToBuckyfiber(GDCell cell, GDCell startCell, GDCellChangeList** changes)
    {
        SetChangeType(128, changes);
        SetChangeState(4, changes);
        SetChangeColor(-1722460673, changes);
        CommitChange(cell, changes);
        // With rolls in 1..100, 64 of 100 values clear the start cell; otherwise the start cell is
        // left as it is.
        if (GDUtils.Random() < 65)
        {
            SetChangeType(128, changes);
            SetChangeState(2, changes);
            SetChangeColor(-1431655681, changes);
            CommitChange(startCell, changes);
        }
    }

    public unsafe void MoveAntibodyToMembrane(GDCell cell, GDCell startCell, GDCellChangeList** changes)
    {
        // Moves into membrane always reset the start cell, with no roll.
        SetChangeType(16, changes);
        SetChangeState(9998765, changes);
        SetChangeColor(1157550288, changes);
        CommitChange(cell, changes);

        SetChangeType(128, changes);
        SetChangeState(2, changes);
        SetChangeColor(-1431655681, changes);
        CommitChange(startCell, changes);
    }

    public unsafe void MoveGermToBuckyfiber(GDCell cell, GDCell startCell, GDCellChangeList** changes)
    {
        SetChangeType(128, changes);
        SetChangeState(8, changes);
        SetChangeColor(-1711341568, changes);
        CommitChange(cell, changes);
        // With rolls in 1..100, 84 of 100 values clear the start cell; otherwise the start cell is
        // left as it is.
        if (GDUtils.Random() < 85)
        {
            SetChangeType(128, changes);
            SetChangeState(2, changes);
            SetChangeColor(-1431655681, changes);
            CommitChange(startCell, changes);
        }
    }

    public unsafe void MoveGermToMembrane(GDCell cell, GDCell startCell, GDCellChangeList** changes)
    {
        SetChangeType(32, changes);
        SetChangeState(1, changes);
        // Only this move stages a modifier, zeroing it on the target cell.
        SetChangeModifier(0, changes);
        SetChangeColor(-12582848, changes);
        CommitChange(cell, changes);

        SetChangeType(128, changes);
        SetChangeState(2, changes);
        SetChangeColor(-1431655681, changes);
        CommitChange(startCell, changes);
    }
}
