/*
 * Runs a cellular rule in which a corrosion cell weakens each step and may convert neighboring
 * jumping-cancer cells. ProcessCell treats the cell's modifier as its strength. At 4 or less, or
 * with six orthogonal corrosion neighbors, the cell is cleared to all zeros. Otherwise a random
 * draw against a strength-based threshold lets it convert jumping-cancer neighbors at one less
 * strength, and the cell drops by 4. Each write fills the shared change register and then commits
 * it to a target cell, with GetColor mapping strength to a color ramp.
 */
using System;
using GameOfDeath;

public class Corrosion
{
    /// <summary>
    /// Spread thresholds indexed by modifier/40, so stronger cells get larger thresholds; e.g.
    /// modifier 100 gives index 2 and threshold 80.
    /// </summary>
    protected int[] spreadProbabilities = { 70, 75, 80, 85, 92, 96, 98, 100 };
    protected int[] colors = {   unchecked((int)0x05550000),
                                 unchecked((int)0xFF880000),
                                 unchecked((int)0xFF993300),
                                 unchecked((int)0xFFBB5510),
                                 unchecked((int)0xFFDD7716),
                                 unchecked((int)0xFFFF8819),
                                 unchecked((int)0xFFFF9922),
                                 unchecked((int)0xFFFF9922) 
                             };

    /// <summary>
    /// Each Set delegate writes one field into registers-&gt;changes and CommitChange applies those
    /// fields to a cell, so sets must come before the commit.
    /// </summary>
    private static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;                                                                                                                                                            
    private static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
    private static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
    private static CellOpDelegate SetChangeModifier = GDUtils.setChangeModifierOp;
    private static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
    public static NeighborsFastDelegate GetOrthoNeighborsFast = GDUtils.orthoNeighborsFastOp;
    public static CountCellsFastDelegate CountOrthoNeighbors = GDUtils.countOrthoNeighborsFastOp;

    /// <summary>
    /// Start and end ARGB channels of the linear ramp in GetColor; the diff values are derived once
    /// from them.
    /// </summary>
    private static int startA = 5,
                       startR = 85,
                       startG = 0,
                       startB = 0,
                       endA = 255,
                       endR = 255,
                       endG = 153,
                       endB = 34,
                       diffA = endA - startA,
                       diffR = endR - startR,
                       diffG = endG - startG,
                       diffB = endB - startB;

    public unsafe Rule GetDelegate()
    {
        return new Rule(this.ProcessCell);
    }

    public unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
    {
        int mod = cell.cellModifier;

        // e.g. modifier 10 decays to 6, then 2, and the cell is cleared on the next call.
        if (mod <= 4 || CountOrthoNeighbors(ref neighbors, (int)CellTypes.Corrosion) == 6)
        {
            SetChangeColor(0, registers->changes);
            SetChangeType(0, registers->changes);
            SetChangeState(0, registers->changes);
            SetChangeModifier(0, registers->changes);
            CommitChange(cell, registers->changes);
            return;
        }
            
        int i = mod / 40;

        if (GDUtils.Random() < spreadProbabilities[i])
        {
            for (int n = 0; n < 6; ++n)
            {
                if (neighbors[n].cellType == (int)CellTypes.JumpingCancer) 
                {
                    SetChangeType((int)CellTypes.Corrosion, registers->changes);
                    SetChangeModifier(mod - 1, registers->changes);
                    SetChangeColor(GetColor(mod - 1), registers->changes);
                    CommitChange(neighbors[n], registers->changes);
                }
            }
        }

        SetChangeType((int)CellTypes.Corrosion, registers->changes);
        SetChangeColor(GetColor(mod - 4), registers->changes);
        SetChangeModifier(mod - 4, registers->changes);
        CommitChange(cell, registers->changes);
    }

    public int GetColor(int modifier)
    {
        // Modifier 140 reaches the end color; e.g. 70 gives i=0.5 and channels a=130, r=170, g=76,
        // b=17.
        float i = modifier/140f;
        int a = startA + (int)(diffA*i);
        int r = startR + (int)(diffR*i);
        int g = startG + (int)(diffG*i);
        int b = startB + (int)(diffB*i);
        return a << 24 | r << 16 | g << 8 | b;
    }
}
