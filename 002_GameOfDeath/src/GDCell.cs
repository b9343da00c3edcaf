/*
 * Describes one cell of the cubic game board: a voxel plus integer type, state and modifier fields
 * and a processed flag, with a struct giving indexed access to six neighboring cells and a class
 * pairing a cell with a neighbor array.
 */
namespace GameOfDeath
{
    public struct GDCellNeighbors
    {
        public GDCell this[int index]
        {
            get
            {
                // Indices 0 to 5 map to left, right, down, up, back and front; any other index
                // reads as left, and a set with it is ignored.
                switch (index)
                {
                    case 0: return left;
                    case 1: return right;
                    case 2: return down;
                    case 3: return up;
                    case 4: return back;
                    case 5: return front;
                    default: return left;
                }
            }
            set
            {
                switch (index)
                {
                    case 0: left = value; break;
                    case 1: right = value; break;
                    case 2: down = value; break;
                    case 3: up = value; break;
                    case 4: back = value; break;
                    case 5: front = value; break;
                    default: break;
                }
            }
        }
        
        GDCell left;
        GDCell right;
        GDCell down;
        GDCell up;
        GDCell back;
        GDCell front;
    }

    public sealed class GDCell
    {
        public GDVoxel voxel;
        public int cellType;
        public int cellState;
        public int cellModifier;          
		public bool processed;

        public GDCell() { }

        /// <summary>
        /// Copy GDCell Constructor
        /// </summary>
        /// <param name="_cell"></param>
        public GDCell(GDCell _cell)
        {
            voxel = _cell.voxel;
            cellType = _cell.cellType;
            cellState = _cell.cellState;
            cellModifier = _cell.cellModifier;
        }
    }

    public class GDUberCell
    {
        public GDCell cell;
        public GDCell[] neighbors;
    }
}
