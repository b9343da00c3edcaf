/*
 * Supplies a cell rule for red acid. Each processed acid cell resets itself to type 0. Then,
 * carrying a state one lower, it writes type 2 cells with a fixed color into qualifying cells
 * among its six neighbors. On a travel roll it also takes empty neighbors; otherwise it takes only
 * neighbors whose type shares a bit with reactionMask.
 */
using System;
using GameOfDeath;

public static class RedAcid
{
	public static unsafe Rule GetDelegate()
	{
		return new Rule(RedAcid.ProcessCell);
	}

	public static unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
	{
		// The acid cell's own reset to type 0, color 0 and modifier 0 is committed before any
		// neighbor is written.
		RedAcid.SetChangeType(0, (*registers).changes);
        RedAcid.SetChangeColor(0, (*registers).changes);
		RedAcid.SetChangeModifier(0, (*registers).changes);
		RedAcid.CommitChange(cell, (*registers).changes);
		// At state 0 or below, a draw under 70 stops the cell here. Otherwise it carries on with
		// cellState - 1, which can go negative.
		if (cell.cellState <= 0 && GDUtils.Random() < 70)
		{
			return;
		}
		// Example: a cell at state 3 writes state 2 into each neighbor it attacks.
		int cellState = cell.cellState - 1;
		// travelChance is 30 and is compared against its own GDUtils.Random() draw.
		bool travel = GDUtils.Random() < RedAcid.travelChance;
        GDCell neighbor;
		if (travel)
		{
			//spreads into the enemy and into any open space available
			neighbor = neighbors[0];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0 || neighbor.cellType == 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[1];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0 || neighbor.cellType == 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[2];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0 || neighbor.cellType == 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[3];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0 || neighbor.cellType == 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[4];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0 || neighbor.cellType == 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[5];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0 || neighbor.cellType == 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
				return;
			}
		}
		else
		{ 
            //attacks the enemy
			neighbor = neighbors[0];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[1];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[2];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[3];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[4];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
			neighbor = neighbors[5];
			if ((neighbor.cellType & RedAcid.reactionMask) != 0)
			{
				RedAcid.AttackCell(cellState, neighbor, (*registers).changes);
			}
		}
	}

	/// <summary>
	/// Stages type 2, state lifeLeft, modifier 0 and the fixed color, then commits them against the
	/// target neighbor.
	/// </summary>
	public static unsafe void AttackCell(int lifeLeft, GDCell cell, GDCellChangeList** changes)
	{
		RedAcid.SetChangeType(2, changes);
        RedAcid.SetChangeState(lifeLeft, changes);
        RedAcid.SetChangeModifier(0, changes);
        RedAcid.SetChangeColor(unchecked((int)0x80FFF600), changes);
        RedAcid.CommitChange(cell, changes);
    }

	private static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
    private static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
    private static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
    private static CellOpDelegate SetChangeModifier = GDUtils.setChangeModifierOp;
	private static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
	/// <summary>
	/// 33 has the bits 1 and 32 set, and a neighbor type with either bit is attacked in both
	/// branches.
	/// </summary>
	private static int reactionMask = 33;
	private static int travelChance = 30;
}
