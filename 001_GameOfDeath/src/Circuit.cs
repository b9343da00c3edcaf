using Microsoft.Xna.Framework;
using GameOfDeath;
using SimpleEngine;
using Cell = CellGame.Cell;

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
}
