/*
 * Declares delegate signatures for gathering cells, for counting cells of a type among neighbors
 * or on a 3D board, and for operations that write cell changes.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameOfDeath
{
    public delegate int CellListDelegate(ref GDCell[] retList);
    public delegate int CountCellsFastDelegate(ref GDCell[] neighbors, int type);
    public delegate void NeighborsFastDelegate(ref GDCell cell, ref GDCell[][][] gameBoard, ref GDCell[] retList);
    public delegate int CountCellsDelegate(ref GDCell cell, ref GDCell[][][] gameBoard, int type);

    /// <summary>
    /// The double pointer lets the callee advance the caller's change-list pointer.
    /// </summary>
    public unsafe delegate void CellOpDelegate(int type, GDCellChangeList** lastChangePlusOne);
    public unsafe delegate void CommitOpDelegate(GDCell cell, GDCellChangeList** lastChangePlusOne);
}
