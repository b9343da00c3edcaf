using Microsoft.Xna.Framework;
using GameOfDeath;
using SimpleEngine;

public partial class Circuit
{
	public static Vector3 circuitMeltPosition;

	/// <summary>
	/// Bit mask of cell kinds that can pulse: 32 + 4 + 2 + 1 = 39.
	/// </summary>
	private int pulsableMask = 39; // 32+ 4 + 2 + 1
	
	/// <summary>
	/// Bit mask of cell kinds that can melt: 256 + 32 + 8 + 2 + 1 = 299.
	/// </summary>
	private int meltableMask = 299; // 32+256 + 2 + 8 + 1

	/// <summary>
	/// Buffers reused by the rule for the 6 face neighbours and all 26 surrounding cells.
	/// </summary>
	protected GDCell[] neighborCells = new GDCell[6];
	protected GDCell[] allNeighborCells = new GDCell[26];

	private static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
	private static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
	private static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
	private static CellOpDelegate SetChangeModifier = GDUtils.setChangeModifierOp;
	private static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
	public static NeighborsFastDelegate GetOrthoNeighborsFast = GDUtils.orthoNeighborsFastOp;
	public static NeighborsFastDelegate GetAllNeighborsFast = GDUtils.allNeighborsFastOp;

	/// <summary>
	/// Shared across instances, so every circuit cell reads the same last melt message time.
	/// </summary>
	public static long lastCircuitMeltMessage = 0;

	public unsafe Rule GetDelegate()
	{
		return ProcessCell;
	}


	public Circuit()
	{
	}

	/// <summary>
	/// A pulse (state Fading, written hot by a nanite) cools by chargeSpeed each pass back to a
	/// plain wire at baseAlpha; while it is still above chargeThreshold it sets the singed wire
	/// beside it melting. A melting cell passes the melt to each meltable circuit cell beside it
	/// (StartMelting in 100) and is gone the next pass.
	/// </summary>
	public unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
	{
		int alpha = (int)((uint)cell.voxel.color >> 24) - (int)CircuitConstants.chargeSpeed;
		int i;
		switch (cell.cellState)
		{
			case (int)CircuitStates.Fading:
				if (alpha <= (int)CircuitConstants.baseAlpha)
				{
					SetChangeState((int)CircuitStates.Normal, registers->changes);
					SetChangeColor((int)CellColors.CircuitNormal, registers->changes);
					CommitChange(cell, registers->changes);
					break;
				}
				if (alpha > (int)CircuitConstants.chargeThreshold)
				{
					for (i = 0; i < 6; i++)
					{
						if (neighbors[i].cellType == (int)CellTypes.Circuit && neighbors[i].cellState == (int)CircuitStates.Singed)
							MeltCell(neighbors[i], registers);
					}
				}
				SetChangeColor((alpha << 24) | (cell.voxel.color & 0xFFFFFF), registers->changes);
				CommitChange(cell, registers->changes);
				break;
			case (int)CircuitStates.Melting:
				for (i = 0; i < 6; i++)
				{
					if (neighbors[i].cellType == (int)CellTypes.Circuit && (neighbors[i].cellState & meltableMask) != 0
						&& GDUtils.Random() <= (int)CircuitConstants.StartMelting)
						MeltCell(neighbors[i], registers);
				}
				SetChangeType(0, registers->changes);
				SetChangeState(0, registers->changes);
				SetChangeModifier(0, registers->changes);
				SetChangeColor(0, registers->changes);
				CommitChange(cell, registers->changes);
				break;
		}
	}

	/// <summary>
	/// Sets a circuit cell melting; the game plays the melt sound there, at most every 500 ms.
	/// </summary>
	private unsafe void MeltCell(GDCell cell, RuleRegisters* registers)
	{
		SetChangeState((int)CircuitStates.Melting, registers->changes);
		SetChangeColor((int)CellColors.CircuitMelting, registers->changes);
		CommitChange(cell, registers->changes);
		if (SECore.stopwatch.ElapsedMilliseconds > lastCircuitMeltMessage + 500)
		{
			lastCircuitMeltMessage = SECore.stopwatch.ElapsedMilliseconds;
			circuitMeltPosition = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
			SEMessage msg = new SEMessage();
			msg.name = "PlayCircuitMeltSound";
			GDUtils.gameReactor.game.MessageReceived(msg);
		}
	}
}
