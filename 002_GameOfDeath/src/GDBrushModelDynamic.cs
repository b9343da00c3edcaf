/*
 * Keeps a 3D grid of cells together with the bookkeeping that lets cell changes be queued, applied
 * in bulk and turned into draw records. Changes reach the grid in one of two ways. Some are
 * written straight into the cells: CompositeBrush, the immediate composites and some WriteCell
 * overloads do this. Others become contiguous index ranges of GDCellChangeList entries:
 * AddChangeList, the buffered composites and the WriteCell slot region produce these.
 * FlushChangeLists and PublishChangeLists replay those ranges through WriteChangesCommon, which
 * updates cell fields, re-evaluates activity for changed cells and their six orthogonal
 * neighbours, and appends draw records to double-buffered arrays. Locks guard the record lists,
 * the overwrite array and the cell grid, and Initialize must run before anything else because it
 * allocates the buffers and neighbour tables.
 */
using SimpleEngine;

namespace GameOfDeath
{
    //Contains additional structures required to allow for physics
    public class GDBrushModelDynamic : GDBrushModel
    {
        /// <summary>
        /// Draw records filled by PublishChangeList, appended at cellsChangedCount with draw set to
        /// the cell's current active flag. Initialize sizes the array at a third of the cell count,
        /// and only ClearQueues resets the count in the code here.
        /// </summary>
        public GDViewChange[] cellsChanged;
        public int cellsChangedCount;
        /// <summary>
        /// First of two internal draw-record buffers. cellsChangedInternalCurrent picks which one
        /// WriteChangesCommon appends to (0 selects this one), while the other keeps the last
        /// finished batch. Each buffer has its own count and per-thread Start/End arrays.
        /// </summary>
        protected GDViewChange[] cellsChangedInternal;
        protected int cellsChangedInternalCount;
        protected int[] cellsChangedInternalStart;
        protected int[] cellsChangedInternalEnd;

        protected GDViewChange[] cellsChangedInternal2;
        protected int cellsChangedInternalCount2;
        protected int[] cellsChangedInternalStart2;
        protected int[] cellsChangedInternalEnd2;
        /// <summary>
        /// Always 0 or 1; only SwitchCellsChangedInternalBuffer flips it, and every
        /// CellsChangedInternal* property reads it to pick a buffer.
        /// </summary>
        protected int cellsChangedInternalCurrent;

        /// <summary>
        /// Autonomous-cell queues, also double buffered. With cellsAutonomousCurrent at 0,
        /// cellsAutonomous is the front (CellsAutonomous) and cellsAutonomous2 is the back
        /// (CellsAutonomousBuffer) that the Rule-taking WriteCell overloads append to.
        /// </summary>
        public GDCellAutonomous[] cellsAutonomous;
        public int cellsAutonomousCount;

        public GDCellAutonomous[] cellsAutonomous2;
        public int cellsAutonomousCount2;
        /// <summary>
        /// Always 0 or 1; flipped only by SwitchCellsAutonomousBuffer.
        /// </summary>
        public int cellsAutonomousCurrent;

        public bool updatingCellsAutonomous;

        /// <summary>
        /// Draw records added by every WriteCell overload at the moment of the call, before any
        /// flush. Each entry has draw set to true and carries the written color and coordinates.
        /// </summary>
        public GDViewChange[] cellsChangedImmediate;
        public int cellsChangedImmediateCount;

        /// <summary>
        /// One array of change entries split into regions. Composites fill slots upward from 0
        /// behind the currentOverwritePlusOne cursor, WriteCell fills slots from cellWriteStart
        /// (80% of the length), and a second region starts at cellWriteInternalStart (60%). Each
        /// slot's index field equals its position, so a copied entry can serve as a range bound.
        /// </summary>
        public GDCellChangeList[] changeListForOverwrites;
        /// <summary>
        /// Half-open range [cellWriteStart, cellWriteEnd) of pending WriteCell entries;
        /// FlushChangeLists applies it and sets the end back to the start.
        /// </summary>
        protected int cellWriteStart;
        protected int cellWriteEnd;
        protected int cellWriteInternalStart;
        protected int cellWriteInternalEnd;

        /// <summary>
        /// Copy of the slot just past the last composite entry. Only its index is used: it is the
        /// exclusive end of one composite range and the start of the next. PublishChangeLists,
        /// SwitchBuffers and ClearQueues reset it to slot 0.
        /// </summary>
        protected GDCellChangeList currentOverwritePlusOne;


        protected GDCell[] neighborCells = new GDCell[26];
        /// <summary>
        /// Six-entry scratch array that GetOrthoNeighborsFast fills in the neighbour-count methods.
        /// It belongs to the instance, so two counts running at once on one model would share it.
        /// </summary>
        protected GDCell[] neighborCellsOrtho = new GDCell[6];

        /// <summary>
        /// uberCells pairs every grid cell with its six-neighbour array. neighbors holds those same
        /// arrays indexed by position, but only for interior indices 1..length-2, so the outer-face
        /// rows stay null and face uber cells get no array.
        /// </summary>
        public GDUberCell[][][] uberCells;
        public GDCell[][][][] neighbors;

        /// <summary>
        /// Queue of cells whose activity WriteChangesCommon must re-evaluate after applying a
        /// range. GDCell.processed marks membership so that a cell is normally queued once per
        /// call.
        /// </summary>
        protected GDCell[] cellsToCheck;
        protected int cellsToCheckCount;
        protected GDCell[][] neighborsToCheck;


        /// <summary>
        /// Static delegates shared by all instances; the neighbour-count methods call the ortho one
        /// to fill neighborCellsOrtho.
        /// </summary>
        public static NeighborsFastDelegate GetOrthoNeighborsFast = GDUtils.orthoNeighborsFastOp;
        public static NeighborsFastDelegate GetAllNeighborsFast = GDUtils.neighborsFastOp;

        protected int numThreads;

        /// <summary>
        /// A pending half-open range [changeList.index, lastChangePlusOne.index) of sourceArray,
        /// plus the reaction area it may affect and the rule it belongs to. FlushChangeLists and
        /// PublishChangeLists replay rule 0 records first, then rule 1, and so on.
        /// </summary>
        protected struct CellChangeRecord
        {
            public GDCellChangeList[] sourceArray;
            public GDCellChangeList changeList;
            public GDCellChangeList lastChangePlusOne;
            public GDIndex reactionAreaStart;
            public GDIndex reactionAreaEnd;
            public int rule;
        };
        /// <summary>
        /// cellChangeRecordList holds ranges from AddChangeList. cellOverwriteRecordList holds
        /// composite ranges from AddOverwriteList, which always point into changeListForOverwrites.
        /// Each list is also used as its own lock object.
        /// </summary>
        protected System.Collections.Generic.List<CellChangeRecord> cellChangeRecordList =
                new System.Collections.Generic.List<CellChangeRecord>();
        protected System.Collections.Generic.List<CellChangeRecord> cellOverwriteRecordList =
                new System.Collections.Generic.List<CellChangeRecord>();

        // Public object to lock cell arrays of brushModel
        public object lockObject = new object();

        public GDBrushModelDynamic(GDBrushData _brushData)
            : base(_brushData)
	    {
            
	    }
        public GDBrushModelDynamic(GDBrushData _brushData, string _name)
            : base(_brushData, _name)
	    {
            
	    }


        public override void Initialize()
        {
            // Base initialisation runs first because the sizes below read the BrushData lengths
            // and brushData.fastCells.
            base.Initialize();

            cellChangeRecordList.Clear();
            cellOverwriteRecordList.Clear();

            // The overwrite array must exist before ClearQueues or any composite reads slot 0 for
            // the cursor.
            InitializeChangeList();

            // Buffer capacities are fixed fractions of the cell count. For a 16x16x16 grid, size
            // is 4096, which gives 1024 slots for the check queue and for each internal buffer,
            // 1365 for cellsChanged, and 409 for each autonomous array and the immediate array.
            // Nothing in the code here grows them later.
            int size = BrushData.lengthX * BrushData.lengthY * BrushData.lengthZ;
            cellsToCheck = new GDCell[size / 4];
            neighborsToCheck = new GDCell[size / 4][];

            cellsChanged = new GDViewChange[size / 3];
            cellsChangedCount = 0;

            cellsChangedInternal = new GDViewChange[size / 4];
            cellsChangedInternalCount = 0;

            cellsChangedInternal2 = new GDViewChange[size / 4];
            cellsChangedInternalCount2 = 0;

            cellsAutonomous = new GDCellAutonomous[size / 10];
            cellsAutonomousCount = 0;

            cellsAutonomous2 = new GDCellAutonomous[size / 10];
            cellsAutonomousCount2 = 0;

            cellsChangedImmediate = new GDViewChange[size / 10];
            cellsChangedImmediateCount = 0;

            // Set only after cellsChangedInternal is allocated, because the setter divides that
            // array's length among the threads.
            Threads = 1;

            // Every cell starts inactive. The write and composite methods then keep the active
            // grid and activeCellsCount in step with each other.
            active = new bool[BrushData.lengthX][][];
            for (int i = 0; i < BrushData.lengthX; i++)
            {
                active[i] = new bool[BrushData.lengthY][];
                for (int j = 0; j < BrushData.lengthY; j++)
                {
                    active[i][j] = new bool[BrushData.lengthZ];
                    for (int k = 0; k < BrushData.lengthZ; k++)
                    {
                        active[i][j][k] = false;
                    }
                }
            }

            GDCell[][][] cells = brushData.fastCells;

            //make uber cells
            uberCells = new GDUberCell[BrushData.lengthX][][];
            for (int i = 0; i < BrushData.lengthX; i++)
            {
                uberCells[i] = new GDUberCell[BrushData.lengthY][];
                for (int j = 0; j < BrushData.lengthY; j++)
                {
                    uberCells[i][j] = new GDUberCell[BrushData.lengthZ];
                    for (int k = 0; k < BrushData.lengthZ; k++)
                    {
                        // One wrapper per cell at every position, outer faces included; the face
                        // wrappers receive no neighbour array below.
                        GDUberCell uberCell = new GDUberCell();
                        uberCell.cell = cells[i][j][k];
                        uberCells[i][j][k] = uberCell;
                    }
                }
            }

            neighbors = new GDCell[BrushData.lengthX][][][];
            // The loops skip index 0 and length-1 on each axis, so every i±1, j±1 and k±1 lookup
            // stays inside the grid.
            for (int i = 1; i < BrushData.lengthX - 1; i++)
            {
                neighbors[i] = new GDCell[BrushData.lengthY][][];
                for (int j = 1; j < BrushData.lengthY - 1; j++)
                {
                    neighbors[i][j] = new GDCell[BrushData.lengthZ][];
                    for (int k = 1; k < BrushData.lengthZ - 1; k++)
                    {
                        // Slot order is -X, +X, -Y, +Y, -Z, +Z. The same array instance is stored
                        // both in the uber cell and in the neighbors grid.
                        GDCell[] thisNeighbors = new GDCell[6];
                        thisNeighbors[0] = cells[i - 1][j][k];
                        thisNeighbors[1] = cells[i + 1][j][k];
                        thisNeighbors[2] = cells[i][j - 1][k];
                        thisNeighbors[3] = cells[i][j + 1][k];
                        thisNeighbors[4] = cells[i][j][k - 1];
                        thisNeighbors[5] = cells[i][j][k + 1];

                        uberCells[i][j][k].neighbors = thisNeighbors;

                        neighbors[i][j][k] = thisNeighbors;
                    }
                }
            }

        }





        /// <summary>
        /// True when each coordinate lies in 0..length-1 on its axis; the outer-face cells count as
        /// in bounds.
        /// </summary>
        public bool InBounds(GDVector3Int p)
        {
            if (p.X >= 0 && p.X < brushData.lengthX &&
                 p.Y >= 0 && p.Y < brushData.lengthY &&
                 p.Z >= 0 && p.Z < brushData.lengthZ)
                return true;

            return false;
        }

        /// <summary>
        /// A positive value that differs from the current count reallocates the four per-thread
        /// Start/End arrays and places thread i's empty range at (i+1)*(length/(threads+1)). For
        /// example, 1024 internal slots and 2 threads give a step of 1024/3 = 341, so the ranges
        /// start at 341 and 682. Zero, a negative value or the current value changes nothing.
        /// </summary>
        public int Threads
        {
            get { return numThreads; }
            set
            {
                if (value > 0 && value != numThreads)
                {
                    numThreads = value;

                    // One entry per thread. The loop below sets each Start and End to the same
                    // value, so every thread's range begins empty.
                    cellsChangedInternalStart = new int[value];
                    cellsChangedInternalEnd = new int[value];

                    cellsChangedInternalStart2 = new int[value];
                    cellsChangedInternalEnd2 = new int[value];

                    int alloc = cellsChangedInternal.Length;
                    int thirds = alloc / (value + 1);
                    for (int i = 1; i <= value; i++)
                    {
                        cellsChangedInternalStart[i - 1] = i * thirds;
                        cellsChangedInternalEnd[i - 1] = i * thirds;

                        cellsChangedInternalStart2[i - 1] = i * thirds;
                        cellsChangedInternalEnd2[i - 1] = i * thirds;
                    }
                }
            }
        }

        /// <summary>
        /// The current internal buffer, which WriteChangesCommon appends draw records to. Its
        /// *Written counterpart below always returns the other buffer.
        /// </summary>
        public GDViewChange[] CellsChangedInternal
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternal;
                }
                else
                {
                    return cellsChangedInternal2;
                }
            }
        }

        /// <summary>
        /// The buffer not being written to, which holds the draw records finished before the last
        /// SwitchCellsChangedInternalBuffer.
        /// </summary>
        public GDViewChange[] CellsChangedInternalWritten
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternal2;
                }
                else
                {
                    return cellsChangedInternal;
                }
            }
        }

        /// <summary>
        /// Reads and writes the count of whichever buffer is current, so callers need not know
        /// which field is live.
        /// </summary>
        public int CellsChangedInternalCount
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternalCount;
                }
                else
                {
                    return cellsChangedInternalCount2;
                }
            }
            set
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    cellsChangedInternalCount = value;
                }
                else
                {
                    cellsChangedInternalCount2 = value;
                }
            }
        }

        /// <summary>
        /// Count of the Written buffer; its setter likewise writes the field that is not current.
        /// </summary>
        public int CellsChangedInternalCountWritten
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternalCount2;
                }
                else
                {
                    return cellsChangedInternalCount;
                }
            }
            set
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    cellsChangedInternalCount2 = value;
                }
                else
                {
                    cellsChangedInternalCount = value;
                }
            }
        }

        /// <summary>
        /// The per-thread Start and End arrays follow the same current/Written pairing as the
        /// buffers.
        /// </summary>
        public int[] CellsChangedInternalStart
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternalStart;
                }
                else
                {
                    return cellsChangedInternalStart2;
                }
            }
        }

        public int[] CellsChangedInternalStartWritten
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternalStart2;
                }
                else
                {
                    return cellsChangedInternalStart;
                }
            }
        }

        public int[] CellsChangedInternalEnd
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternalEnd;
                }
                else
                {
                    return cellsChangedInternalEnd2;
                }
            }
        }

        public int[] CellsChangedInternalEndWritten
        {
            get
            {
                if (cellsChangedInternalCurrent == 0)
                {
                    return cellsChangedInternalEnd2;
                }
                else
                {
                    return cellsChangedInternalEnd;
                }
            }
        }

        /// <summary>
        /// Flips which internal buffer is current, then empties the newly current one: its count
        /// goes to 0 and each thread's End goes back to its Start. The buffer just filled becomes
        /// the Written one, with its count untouched. PublishChangeLists calls this at the end of
        /// each publish.
        /// </summary>
        public void SwitchCellsChangedInternalBuffer()
        {
            if (cellsChangedInternalCurrent == 0)
            {
                cellsChangedInternalCurrent = 1;
            }
            else
            {
                cellsChangedInternalCurrent = 0;
            }

            CellsChangedInternalCount = 0;

            int[] start = CellsChangedInternalStart;
            int[] end = CellsChangedInternalEnd;
            for (int i = 0; i < numThreads; i++)
            {
                end[i] = start[i];
            }
        }

        /// <summary>
        /// Front autonomous array. The WriteCell overloads that take a Rule append to
        /// CellsAutonomousBuffer instead.
        /// </summary>
        public GDCellAutonomous[] CellsAutonomous
        {
            get
            {
                if (cellsAutonomousCurrent == 0)
                {
                    return cellsAutonomous;
                }
                else
                {
                    return cellsAutonomous2;
                }
            }
        }

        /// <summary>
        /// Back autonomous array, the one that gets appended to; its count is
        /// CellsAutonomousCountBuffer.
        /// </summary>
        public GDCellAutonomous[] CellsAutonomousBuffer
        {
            get
            {
                if (cellsAutonomousCurrent == 0)
                {
                    return cellsAutonomous2;
                }
                else
                {
                    return cellsAutonomous;
                }
            }
        }

        public int CellsAutonomousCount
        {
            get
            {
                if (cellsAutonomousCurrent == 0)
                {
                    return cellsAutonomousCount;
                }
                else
                {
                    return cellsAutonomousCount2;
                }
            }
            set
            {
                if (cellsAutonomousCurrent == 0)
                {
                    cellsAutonomousCount = value;
                }
                else
                {
                    cellsAutonomousCount2 = value;
                }
            }
        }

        public int CellsAutonomousCountBuffer
        {
            get
            {
                if (cellsAutonomousCurrent == 0)
                {
                    return cellsAutonomousCount2;
                }
                else
                {
                    return cellsAutonomousCount;
                }
            }
            set
            {
                if (cellsAutonomousCurrent == 0)
                {
                    cellsAutonomousCount2 = value;
                }
                else
                {
                    cellsAutonomousCount = value;
                }
            }
        }

        /// <summary>
        /// Zeroes the front count before flipping. The array that was front therefore returns as an
        /// empty back buffer, and the filled back buffer becomes the front. Example: with current
        /// 0, a front count of 5 and a back count of 3, after the call cellsAutonomous2 is the
        /// front with 3 entries and cellsAutonomous is the back with 0.
        /// </summary>
        public void SwitchCellsAutonomousBuffer()
        {
            CellsAutonomousCount = 0;
            if (cellsAutonomousCurrent == 0)
            {
                cellsAutonomousCurrent = 1;
            }
            else
            {
                cellsAutonomousCurrent = 0;
            }
        }


        /// <summary>
        /// Allocates one slot per 16 cells, plus one, and stamps each slot's index with its
        /// position. The extra slot means the array is never empty, so the cursor can always read
        /// slot 0. For a 16x16x16 grid that is 257 slots, with the WriteCell region starting at
        /// (int)(257*0.8) = 205 and the internal region at (int)(257*0.6) = 154.
        /// </summary>
        public void InitializeChangeList()
        {
            changeListForOverwrites = new GDCellChangeList[1 +
                   BrushData.lengthX * BrushData.lengthY * BrushData.lengthZ / 16];
            if (changeListForOverwrites.Length > 0)
            {
                // The entries are unmanaged structs (the pointer code below requires that), so
                // each index set here stays until a whole entry is copied over it; WriteCell
                // stamps the correct index before copying.
                changeListForOverwrites[0].index = 0;
                for (int i = 0; i < changeListForOverwrites.Length - 1; i++)
                {
                    changeListForOverwrites[i + 1].index = i + 1;
                }
            }

            currentOverwritePlusOne = changeListForOverwrites[0];

            cellWriteStart = (int)(changeListForOverwrites.Length * 0.8f);
            cellWriteEnd = cellWriteStart;

            cellWriteInternalStart = (int)(changeListForOverwrites.Length * 0.6f);
            cellWriteInternalEnd = cellWriteInternalStart;
        }

        /// <summary>
        /// Scans the whole main grid, outer faces included, and counts cells whose cellType equals
        /// type exactly. The two variants below also require an exact state or modifier match.
        /// </summary>
        public int CountCellsOfType(int type)
        {
            GDCell[][][] cells = BrushData.fastCells;
            int accumulator = 0;

            for (int i = 0; i < cells.Length; i++)
            {
                for (int j = 0; j < cells[i].Length; j++)
                {
                    for (int k = 0; k < cells[i][j].Length; k++)
                    {
                        if (cells[i][j][k].cellType == type)
                        {
                            accumulator++;
                        }
                    }
                }
            }

            return accumulator;
        }

        public int CountCellsOfTypeAndState(int type, int state)
        {
            GDCell[][][] cells = BrushData.fastCells;
            int accumulator = 0;

            for (int i = 0; i < cells.Length; i++)
            {
                for (int j = 0; j < cells[i].Length; j++)
                {
                    for (int k = 0; k < cells[i][j].Length; k++)
                    {
                        if (cells[i][j][k].cellType == type &&
                            cells[i][j][k].cellState == state)
                        {
                            accumulator++;
                        }
                    }
                }
            }

            return accumulator;
        }

        public int CountCellsOfTypeAndModifier(int type, int modifier)
        {
            GDCell[][][] cells = BrushData.fastCells;
            int accumulator = 0;

            for (int i = 0; i < cells.Length; i++)
            {
                for (int j = 0; j < cells[i].Length; j++)
                {
                    for (int k = 0; k < cells[i][j].Length; k++)
                    {
                        if (cells[i][j][k].cellType == type &&
                            cells[i][j][k].cellModifier == modifier)
                        {
                            accumulator++;
                        }
                    }
                }
            }

            return accumulator;
        }

        /// <summary>
        /// Fills neighborCellsOrtho through the static ortho delegate for the given cell, then
        /// counts how many of its six entries match both type and state exactly.
        /// </summary>
        public int CountNeighborsOfTypeAndState(GDCell cell, int type, int state)
        {
            GDCell[][][] cells = BrushData.fastCells;
            // The ref arguments let the delegate read the cell and the grid and fill the scratch
            // array; only that array's six entries are counted.
            GetOrthoNeighborsFast(ref cell, ref cells, ref neighborCellsOrtho);
            int accumulator = 0;

            for (int i = 0; i < neighborCellsOrtho.Length; i++)
            {
                if (neighborCellsOrtho[i].cellType == type
                    && neighborCellsOrtho[i].cellState == state)
                {
                    accumulator++;
                }
            }

            return accumulator;
        }

        public int CountNeighborsOfType(GDCell cell, int type)
        {
            GDCell[][][] cells = BrushData.fastCells;
            GetOrthoNeighborsFast(ref cell, ref cells, ref neighborCellsOrtho);
            int accumulator = 0;

            for (int i = 0; i < neighborCellsOrtho.Length; i++)
            {
                if (neighborCellsOrtho[i].cellType == type)
                {
                    accumulator++;
                }
            }

            return accumulator;
        }


        /// <summary>
        /// Records the range [changeList.index, lastChangePlusOne.index) of source without touching
        /// any cell. Nothing is applied until FlushChangeLists, FlushChangeListsBuffered or
        /// SwitchBuffers replays the record. The lock serialises adds from several threads.
        /// </summary>
        public void AddChangeList(GDCellChangeList[] source,
                                   GDCellChangeList changeList, GDCellChangeList lastChangePlusOne,
                                   GDIndex reactionAreaStart, GDIndex reactionAreaEnd, int _rule)
        {
            CellChangeRecord record;
            record.sourceArray = source;
            record.changeList = changeList;
            record.lastChangePlusOne = lastChangePlusOne;
            record.reactionAreaStart = reactionAreaStart;
            record.reactionAreaEnd = reactionAreaEnd;
            record.rule = _rule;

            lock (cellChangeRecordList)
            {
                cellChangeRecordList.Add(record);
            }
        }

        /// <summary>
        /// Like AddChangeList, but the record always targets changeListForOverwrites and is tagged
        /// rule 0. PublishChangeLists applies these records with makeActive set.
        /// </summary>
        public void AddOverwriteList(GDCellChangeList changeList,
                                   GDCellChangeList lastChangePlusOne,
                                   GDIndex reactionAreaStart, GDIndex reactionAreaEnd)
        {
            CellChangeRecord record;
            record.sourceArray = changeListForOverwrites;
            record.changeList = changeList;
            record.lastChangePlusOne = lastChangePlusOne;
            record.reactionAreaStart = reactionAreaStart;
            record.reactionAreaEnd = reactionAreaEnd;
            record.rule = 0;

            lock (cellOverwriteRecordList)
            {
                cellOverwriteRecordList.Add(record);
            }
        }

        /// <summary>
        /// Applies a range to the main grid; WriteChangesBuffered does the same against
        /// BrushDataBuffer.
        /// </summary>
        public void WriteChanges(GDCellChangeList[] sourceArray,
                                   GDCellChangeList firstChange, GDCellChangeList lastChangePlusOne,
                                   GDIndex reactionAreaStart, GDIndex reactionAreaEnd, bool makeActive)
        {
            WriteChangesCommon(sourceArray, firstChange, lastChangePlusOne,
                               reactionAreaStart, reactionAreaEnd, BrushData.fastCells, false, makeActive);
        }

        public void WriteChangesBuffered(GDCellChangeList[] sourceArray,
                                   GDCellChangeList firstChange, GDCellChangeList lastChangePlusOne,
                                   GDIndex reactionAreaStart, GDIndex reactionAreaEnd, bool copyFromBuffer, bool makeActive)
        {
            WriteChangesCommon(sourceArray, firstChange, lastChangePlusOne,
                               reactionAreaStart, reactionAreaEnd, BrushDataBuffer.fastCells, copyFromBuffer, makeActive);
        }

        //note: this function is only called once, per draw, so no need to optimize prematurely?
        public unsafe void WriteChangesCommon(GDCellChangeList[] _sourceArray,
                                   GDCellChangeList firstChange, GDCellChangeList lastChangePlusOne,
                                   GDIndex reactionAreaStart, GDIndex reactionAreaEnd, GDCell[][][] cells,
                                   bool copyFromBuffer, bool makeActive)
        {
            // Works in two passes. The first walks entries st..end-1, writes their changed fields
            // into the cells, optionally marks cells active, and queues cells whose activity may
            // change. The second re-runs the game's isCellActive rule on each queued cell and
            // emits a record only when the active flag flips. Records are appended after the
            // current internal buffer's existing count, so successive calls within one flush
            // accumulate.
            int i, j, k, a;
            RuleIsCellActive isActive = brushData.gameDef.isCellActiveDelegate;

            cellsToCheckCount = 0;

            //reaction area for the brush model
            int stx = reactionAreaStart.X;
            int sty = reactionAreaStart.Y;
            int stz = reactionAreaStart.Z;

            int edx = reactionAreaEnd.X;
            int edy = reactionAreaEnd.Y;
            int edz = reactionAreaEnd.Z;

            // Both bounds come from the index fields of the copied entries. An equal pair gives an
            // empty range, and the first loop then does nothing.
            int st = firstChange.index;
            int end = lastChangePlusOne.index;

            GDCell cell;
            GDUberCell uberCell;
            GDCell[] uberCellCells;

            //make a copy of the reference to the cellsChangedInternal buffer, because the original may be swapped out from another thread
            GDViewChange[] cellsChangedInternalSwipe = CellsChangedInternal;
            //for picking up where we left off
            int changesSwipeCount = CellsChangedInternalCount;

            // Pinning the array lets a pointer walk it and clear the changed flags in place, so a
            // later replay of the same range finds those fields already consumed. Taking the
            // address of element 0 needs an array with at least one element.
            fixed (GDCellChangeList* _sourceArrayPtr = &_sourceArray[0])
            {
                //need valid reference to int values
                GDCellChangeList* sourceArrayPtr = &_sourceArrayPtr[st];

                for (int idx = st; idx < end; idx++)
                {
                    i = sourceArrayPtr->x;
                    j = sourceArrayPtr->y;
                    k = sourceArrayPtr->z;

                    uberCell = uberCells[i][j][k];
                    cell = uberCell.cell;

                    // 2.5ms
                    //if it's outside our reaction area, then its visually inactive by definition
                    if (i <= stx || j <= sty || k <= stz ||
                         i >= edx || j >= edy || k >= edz)
                    {
                        // The reaction-area test is strict: with start (1,1,1) and end (15,15,15),
                        // only indices 2..14 pass. A cell outside the area is forced to type 0 and
                        // deactivated, but gets no draw record, and none of its entry's other
                        // changes are applied.
                        cell.cellType = 0;

                        if (active[i][j][k])
                        {
                            active[i][j][k] = false;
                            activeCellsCount--;
                        }
                    }
                    else
                    {
                        // 0.7ms
                        if (sourceArrayPtr->colorChanged)
                        {
                            // A color of 0 clears the cell's type. If the cell was active, it is
                            // queued so the second pass can turn it off.
                            if (sourceArrayPtr->color == 0)
                            {
                                cell.cellType = 0;

                                if (active[i][j][k])
                                {
                                    cell.processed = true;

                                    cellsToCheck[cellsToCheckCount] = cell;
                                    neighborsToCheck[cellsToCheckCount++] = uberCell.neighbors;
                                }

                                // The six neighbours are queued whether or not they are active,
                                // since isCellActive is re-run for each of them.
                                uberCellCells = uberCell.neighbors;
                                for (a = 0; a < 6; a++)
                                {
                                    if (!uberCellCells[a].processed)
                                    {
                                        uberCellCells[a].processed = true;

                                        cellsToCheck[cellsToCheckCount++] = uberCellCells[a];
                                    }
                                }
                            }
                        }


                        // 4.6ms
                        if (makeActive && !active[i][j][k])
                        {
                            // With makeActive set, as for overwrites, every in-area cell in the
                            // range becomes active whatever its color. The second pass can still
                            // turn it off if the cell was queued.
                            active[i][j][k] = true;
                            activeCellsCount++;
                        }


                        //writing
                        // 1.3ms
                        if (sourceArrayPtr->colorChanged)
                        {
                            // Each flag is cleared as its field is consumed. A color change on an
                            // active cell gets a draw record at once, so color updates show even
                            // when activity does not change.
                            sourceArrayPtr->colorChanged = false;
                            cell.voxel.color = sourceArrayPtr->color;

                            // 1.6ms
                            if (active[i][j][k])
                            {
                                cellsChangedInternalSwipe[changesSwipeCount].draw = true;
                                cellsChangedInternalSwipe[changesSwipeCount++].voxel = cell.voxel;
                            }
                        }

                        // 1.1ms
                        if (sourceArrayPtr->cellTypeChanged)
                        {
                            // A type change queues the cell itself and all six neighbours, each
                            // only once thanks to the processed flag.
                            sourceArrayPtr->cellTypeChanged = false;
                            cell.cellType = sourceArrayPtr->cellType;

                            if (!cell.processed)
                            {
                                cell.processed = true;

                                cellsToCheck[cellsToCheckCount++] = cell;
                            }

                            // 3.8ms
                            uberCellCells = uberCell.neighbors;
                            for (a = 0; a < 6; a++)
                            {
                                if (!uberCellCells[a].processed)
                                {
                                    uberCellCells[a].processed = true;

                                    cellsToCheck[cellsToCheckCount++] = uberCellCells[a];
                                }
                            }
                        }


                        // 0.5ms
                        if (sourceArrayPtr->cellStateChanged)
                        {
                            // State and modifier changes update the cell but queue nothing, so
                            // they never trigger an activity re-evaluation on their own.
                            sourceArrayPtr->cellStateChanged = false;
                            cell.cellState = sourceArrayPtr->cellState;
                        }


                        // 1.2ms
                        if (sourceArrayPtr->cellModifierChanged)
                        {
                            sourceArrayPtr->cellModifierChanged = false;
                            cell.cellModifier = sourceArrayPtr->cellModifier;
                        }
                    }

                    sourceArrayPtr++;
                }
            }


            // 11.3ms
            for (i = 0; i < cellsToCheckCount; i++)
            {
                // Clearing processed here lets the cell be queued again by the next call. The
                // cell's coordinates come from its voxel, and the same strict area test applies,
                // so queued neighbours on the area's edge are skipped.
                GDCell cellToCheck = cellsToCheck[i];
                cellToCheck.processed = false;

                a = cellToCheck.voxel.X;
                j = cellToCheck.voxel.Y;
                k = cellToCheck.voxel.Z;

                // 0.8ms
                //reaction area for the brush model
                if (a > stx && j > sty && k > stz &&
                     a < edx && j < edy && k < edz)
                {
                    // 8.8ms
                    if (isActive(cells, a, j, k))
                    {
                        // Only transitions produce records: inactive to active gives draw true,
                        // and active to inactive gives draw false. A cell that stays the same adds
                        // nothing. The rule is evaluated on the cells array passed in, which may
                        // be the main grid or the buffer.
                        if (!active[a][j][k])
                        {
                            active[a][j][k] = true;
                            activeCellsCount++;

                            cellsChangedInternalSwipe[changesSwipeCount].draw = true;
                            cellsChangedInternalSwipe[changesSwipeCount++].voxel = cellToCheck.voxel;
                        }
                    }
                    else
                    {
                        if (active[a][j][k])
                        {
                            active[a][j][k] = false;
                            activeCellsCount--;

                            cellsChangedInternalSwipe[changesSwipeCount].draw = false;
                            cellsChangedInternalSwipe[changesSwipeCount++].voxel = cellToCheck.voxel;
                        }
                    }
                }
            }

            //save new end
            CellsChangedInternalCount = changesSwipeCount;
        }


        /// <summary>
        /// Appends one record to cellsChanged for each entry of the range whose cell lies strictly
        /// inside the reaction area. The record's draw value is the cell's current active flag, so
        /// this must run after the range has been applied.
        /// </summary>
        public unsafe void PublishChangeList(GDCellChangeList[] _sourceArray,
                                   GDCellChangeList firstChange, GDCellChangeList lastChangePlusOne,
                                   GDIndex reactionAreaStart, GDIndex reactionAreaEnd)
        {
            int x, y, z;

            GDCell[][][] cells = BrushData.FastCells;

            //reaction area for the brush model
            int stx = reactionAreaStart.X;
            int sty = reactionAreaStart.Y;
            int stz = reactionAreaStart.Z;

            int edx = reactionAreaEnd.X;
            int edy = reactionAreaEnd.Y;
            int edz = reactionAreaEnd.Z;

            GDCell cell;
            int st = firstChange.index;
            int end = lastChangePlusOne.index;

            fixed (GDCellChangeList* _sourceArray2 = _sourceArray)
            {
                GDCellChangeList* sourceIndexed = &_sourceArray2[st];

                for (int idx = st; idx < end; idx++)
                {
                    // The entry's x, y and z select the cell; the bounds test then uses the cell's
                    // voxel coordinates.
                    cell = cells[sourceIndexed->x][sourceIndexed->y][sourceIndexed->z];
                    x = cell.voxel.X;
                    y = cell.voxel.Y;
                    z = cell.voxel.Z;

                    if (x > stx && y > sty && z > stz &&
                        x < edx && y < edy && z < edz)
                    {
                        cellsChanged[cellsChangedCount].draw = active[x][y][z];
                        cellsChanged[cellsChangedCount++].voxel = cell.voxel;
                    }

                    sourceIndexed++;
                }
            }
        }

        /// <summary>
        /// Applies all pending rule ranges and both WriteCell regions to the main grid without
        /// forcing activity. Locks are taken in this order: changeListForOverwrites, then
        /// brushData.fastCells, then cellChangeRecordList. The record list is not cleared here,
        /// because PublishChangeLists later uses it to emit draw records and then clears it.
        /// </summary>
        public void FlushChangeLists()
        {
            lock (changeListForOverwrites) //10ms
            {
                if (cellChangeRecordList.Count > 0)
                {
                    lock (brushData.fastCells) //4ms
                    {
                        lock (cellChangeRecordList)
                        {
                            // Records are replayed grouped by rule, keeping insertion order within
                            // each rule. A record whose rule lies outside 0..numRules-1 is never
                            // applied here.
                            for (int rule = 0; rule < BrushData.GameDef.numRules; rule++)
                            {
                                foreach (CellChangeRecord record in cellChangeRecordList)
                                {
                                    if (record.rule == rule)
                                    {
                                        WriteChanges(record.sourceArray, record.changeList, record.lastChangePlusOne,
                                                     record.reactionAreaStart, record.reactionAreaEnd, false);
                                    }
                                }
                            }
                        }
                    }
                }
                // Entries from WriteCell sit in [cellWriteStart, cellWriteEnd). With the 257-slot
                // array, three WriteCell calls move the end from 205 to 208. This block then
                // applies slots 205..207 over the area (1,1,1)-(length-1), which admits indices
                // 2..length-2, and returns the end to 205.
                if (cellWriteEnd != cellWriteStart)
                {
                    GDCellChangeList first = changeListForOverwrites[cellWriteStart];
                    GDCellChangeList last = changeListForOverwrites[cellWriteEnd];
                    WriteChanges(changeListForOverwrites, first, last,
                                 new GDIndex(1, 1, 1), new GDIndex(BrushData.lengthX - 1,
                                 BrushData.lengthY - 1, BrushData.lengthZ - 1), false);

                    cellWriteEnd = cellWriteStart;
                }
                // The internal region is applied the same way and then reset to its start.
                if (cellWriteInternalEnd != cellWriteInternalStart)
                {
                    GDCellChangeList first = changeListForOverwrites[cellWriteInternalStart];
                    GDCellChangeList last = changeListForOverwrites[cellWriteInternalEnd];
                    WriteChanges(changeListForOverwrites, first, last,
                                 new GDIndex(1, 1, 1), new GDIndex(BrushData.lengthX - 1,
                                 BrushData.lengthY - 1, BrushData.lengthZ - 1), false);

                    cellWriteInternalEnd = cellWriteInternalStart;
                }
            }
        }

        /// <summary>
        /// Finishes a frame. It applies composite overwrites with makeActive, publishes draw
        /// records for the pending rule ranges, clears both record lists, resets the composite
        /// cursor to slot 0, swaps the internal buffers and raises newData. The cursor may return
        /// to slot 0 only because the overwrite records that point into those slots were applied
        /// just above.
        /// </summary>
        public void PublishChangeLists()
        {
            int i;

            // Overwrite ranges are applied while holding the cell-grid lock and then the
            // overwrite-record lock, in that order.
            lock (brushData.fastCells)
            {
                lock (cellOverwriteRecordList)
                {
                    //overwritten cells are always made active
                    foreach (CellChangeRecord record in cellOverwriteRecordList)
                    {
                        WriteChanges(record.sourceArray, record.changeList, record.lastChangePlusOne,
                                     record.reactionAreaStart, record.reactionAreaEnd, true);
                    }
                }
            }

            // This publishing step reads cellChangeRecordList without its lock, and only for rule
            // ranges; overwrite ranges add no cellsChanged entries.
            for (i = 0; i < BrushData.GameDef.numRules; i++)
            {
                foreach (CellChangeRecord record in cellChangeRecordList)
                {
                    if (record.rule == i)
                    {
                        PublishChangeList(record.sourceArray, record.changeList, record.lastChangePlusOne,
                                          record.reactionAreaStart, record.reactionAreaEnd);
                    }
                }
            }

            // Clearing both lists here means each record is applied and published once; a record
            // added after this point waits for the next frame.
            cellChangeRecordList.Clear();
            cellOverwriteRecordList.Clear();

            currentOverwritePlusOne = changeListForOverwrites[0];

            // After the switch, the records written during this frame are reached through the
            // *Written properties, and the current buffer starts empty.
            SwitchCellsChangedInternalBuffer();

            newData = true;
        }


        //used for updating buffer brush model from changelists
        public void FlushChangeListsBuffered(bool copyFromBuffer)
        {
            // Replays every rule range into BrushDataBuffer in list order, not grouped by rule,
            // with makeActive false.
            lock (cellChangeRecordList)
            {
                foreach (CellChangeRecord record in cellChangeRecordList)
                {
                    WriteChangesBuffered(record.sourceArray, record.changeList, record.lastChangePlusOne,
                                 record.reactionAreaStart, record.reactionAreaEnd, copyFromBuffer, false);
                }
            }
        }


        //why is this not switching buffers, but switching buffers and loading changelist from main model?
        public void SwitchBuffers()
        {
            // Flips dataCurrent, then replays the pending rule ranges into BrushDataBuffer and
            // drops both record lists and the composite cursor. Queued overwrite records are
            // discarded here without being applied.
            if (dataCurrent == 0)
            {
                dataCurrent = 1;
            }
            else
            {
                dataCurrent = 0;
            }

            lock (cellChangeRecordList)
            {
                // FlushChangeListsBuffered locks cellChangeRecordList again; a C# lock is
                // re-entrant for the thread that already holds it.
                FlushChangeListsBuffered(true);
                cellChangeRecordList.Clear();
                cellOverwriteRecordList.Clear();

                currentOverwritePlusOne = changeListForOverwrites[0];
            }
        }



        //brush should be within our array
        public virtual void CompositeBrush(GDBrushModel brushModel, GDRenderOperation operation)
        {
            //fast cells
            GDCell[][][] brushCells = brushData.FastCells;
            // Copies only voxel colors from another brush into this model's main grid, immediately
            // and without change lists. Positions are world coordinates: this model spans
            // startPosition to startPosition+length-1, and the source spans its own StartPosition
            // to StartPosition+length-1.
            GDCell[][][] cellsToMergeArray = brushModel.BrushData.FastCells;

            //brush bound
            GDVector3Int brushStartBounds = new GDVector3Int(startPosition);
            // Inclusive world bounds of this model's grid.
            GDVector3Int brushEndBounds =
                new GDVector3Int(brushStartBounds.X + brushCells.Length - 1,
                                 brushStartBounds.Y + brushCells[0].Length - 1,
                                 brushStartBounds.Z + brushCells[0][0].Length - 1);

            //brush source clipped bound
            GDVector3Int brushSourceStart = new GDVector3Int(0, 0, 0);
            GDVector3Int brushSourceEnd = new GDVector3Int(0, 0, 0);

            //brush composite source bound
            GDVector3Int brushCompositeSourceStart = new GDVector3Int(brushModel.StartPosition);
            GDVector3Int brushCompositeSourceEnd =
                new GDVector3Int(brushCompositeSourceStart.X +
                                 cellsToMergeArray.Length - 1,
                                 brushCompositeSourceStart.Y +
                                 cellsToMergeArray[0].Length - 1,
                                 brushCompositeSourceStart.Z +
                                 cellsToMergeArray[0][0].Length - 1);


            //is the entire source array out of bounds?  then return
            if (brushCompositeSourceEnd.X < brushStartBounds.X ||
                brushCompositeSourceEnd.Y < brushStartBounds.Y ||
                brushCompositeSourceEnd.Z < brushStartBounds.Z ||
                brushCompositeSourceStart.X > brushEndBounds.X ||
                brushCompositeSourceStart.Y > brushEndBounds.Y ||
                brushCompositeSourceStart.Z > brushEndBounds.Z)
            {
                // Skipped when the two boxes do not overlap at all. A source that only touches a
                // face passes this test, but clipping then leaves start above end and the loops
                // write nothing.
                return;
            }


            //clip X
            if (brushCompositeSourceStart.X < brushStartBounds.X + 1)
            {
                // The written region is the overlap shrunk by one cell at each face of this model,
                // so the model's outer faces are never written. Example: this model at 0 with
                // length 16 spans 0..15; a source at 10 with length 8 spans 10..17, which is
                // clipped to 10..14.
                brushSourceStart.X = brushStartBounds.X + 1;
            }
            else
            {
                brushSourceStart.X = brushCompositeSourceStart.X;
            }

            //clip Y
            if (brushCompositeSourceStart.Y < brushStartBounds.Y + 1)
            {
                brushSourceStart.Y = brushStartBounds.Y + 1;
            }
            else
            {
                brushSourceStart.Y = brushCompositeSourceStart.Y;
            }

            //clip Z
            if (brushCompositeSourceStart.Z < brushStartBounds.Z + 1)
            {
                brushSourceStart.Z = brushStartBounds.Z + 1;
            }
            else
            {
                brushSourceStart.Z = brushCompositeSourceStart.Z;
            }

            //clip X
            if (brushCompositeSourceEnd.X > brushEndBounds.X - 1)
            {
                brushSourceEnd.X = brushEndBounds.X - 1;
            }
            else
            {
                brushSourceEnd.X = brushCompositeSourceEnd.X;
            }

            //clip Y
            if (brushCompositeSourceEnd.Y > brushEndBounds.Y - 1)
            {
                brushSourceEnd.Y = brushEndBounds.Y - 1;
            }
            else
            {
                brushSourceEnd.Y = brushCompositeSourceEnd.Y;
            }

            //clip Z
            if (brushCompositeSourceEnd.Z > brushEndBounds.Z - 1)
            {
                brushSourceEnd.Z = brushEndBounds.Z - 1;
            }
            else
            {
                brushSourceEnd.Z = brushCompositeSourceEnd.Z;
            }

            // Converts world coordinates to array indices. In the example, the target indices are
            // 10..14 and the source indices 0..4.
            GDVector3Int brushSourceStartCells = brushSourceStart - brushStartBounds;
            GDVector3Int brushSourceEndCells = brushSourceEnd - brushStartBounds;

            GDVector3Int brushSourceStartBrush = brushSourceStart - brushCompositeSourceStart;

            GDVector3Int target = new GDVector3Int(brushSourceStartCells.X,
                                                   brushSourceStartCells.Y,
                                                   brushSourceStartCells.Z);
            GDVector3Int source = new GDVector3Int(brushSourceStartBrush.X,
                                                   brushSourceStartBrush.Y,
                                                   brushSourceStartBrush.Z);

            target.X = brushSourceStartCells.X;
            source.X = brushSourceStartBrush.X;
            while (target.X <= brushSourceEndCells.X)
            {
                target.Y = brushSourceStartCells.Y;
                source.Y = brushSourceStartBrush.Y;
                while (target.Y <= brushSourceEndCells.Y)
                {
                    target.Z = brushSourceStartCells.Z;
                    source.Z = brushSourceStartBrush.Z;
                    while (target.Z <= brushSourceEndCells.Z)
                    {
                        GDCell source1 = cellsToMergeArray[source.X][source.Y][source.Z]; 
                        GDCell target1 = brushCells[target.X][target.Y][target.Z];

                       target1.voxel.color = source1.voxel.color;

                       // Every written cell is marked active regardless of its color, and no draw
                       // record is made.
                       if (!active[target.X][target.Y][target.Z])
                       {
                           active[target.X][target.Y][target.Z] = true;
                           activeCellsCount++;
                       }

                        target.Z++;
                        source.Z++;
                    }
                    target.Y++;
                    source.Y++;
                }
                target.X++;
                source.X++;
            }

            // No draw records are produced, so consumers learn of the change through newData.
            newData = true;
        }



        //with checking
        public virtual void CompositeBrushBuffered(GDBrushModel brushModel,
                                                   GDRenderOperation operation, bool copyFromBuffer)
        {
            // Picks the grid, then clips to local indices 1..length-3 on each axis (1..13 for
            // length 16) before delegating; the clipped method shifts these bounds by
            // startPosition.
            GDCell[][][] brushCells;

            if (copyFromBuffer)
            {
                brushCells = BrushDataBuffer.FastCells;
            }
            else
            {
                brushCells = BrushData.FastCells;
            }

            GDVector3Int clipStart = new GDVector3Int(1, 1, 1);
            GDVector3Int clipEnd = new GDVector3Int(brushCells.Length - 3,
                                                   brushCells[0].Length - 3,
                                                   brushCells[0][0].Length - 3);

            CompositeBrushBufferedClipped(brushModel, operation, copyFromBuffer, clipStart, clipEnd);
        }

        //no checking
        public virtual void CompositeBrushBufferedClipped(GDBrushModel brushModel,
                                                   GDRenderOperation operation, bool copyFromBuffer, GDVector3Int clipStart, GDVector3Int clipEnd)
        {
            // The clip bounds become world coordinates. The overlap test and the clipping below
            // are strict, so only positions strictly between clipStart and clipEnd are queued.
            clipStart = clipStart + startPosition;

            clipEnd = clipEnd + startPosition;


            GDCellChangeList oldCurrentOverwritePlusOne = currentOverwritePlusOne;
            int index = currentOverwritePlusOne.index;


            //fast cells
            GDCell[][][] brushCells;

            if (copyFromBuffer)
            {
                brushCells = BrushDataBuffer.FastCells;
            }
            else
            {
                brushCells = BrushData.FastCells;
            }

            GDCell[][][] cellsToMergeArray = brushModel.BrushData.FastCells;

            // Target indices are measured from startPosition+(1,1,1), so a world position p lands
            // in slot p - startPosition - 1 of brushCells.
            GDVector3Int overallStart = new GDVector3Int(1, 1, 1);

            //brush bound
            GDVector3Int brushStartBounds = new GDVector3Int(startPosition + overallStart);
            GDVector3Int brushEndBounds =
                new GDVector3Int(brushStartBounds.X + brushCells.Length - 3,
                                 brushStartBounds.Y + brushCells[0].Length - 3,
                                 brushStartBounds.Z + brushCells[0][0].Length - 3);

            //brush source clipped bound
            GDVector3Int brushSourceStart = new GDVector3Int(0, 0, 0);
            GDVector3Int brushSourceEnd = new GDVector3Int(0, 0, 0);

            //brush composite source bound
            GDVector3Int brushCompositeSourceStart = new GDVector3Int(brushModel.StartPosition);
            GDVector3Int brushCompositeSourceEnd =
                new GDVector3Int(brushCompositeSourceStart.X +
                                 cellsToMergeArray.Length - 1,
                                 brushCompositeSourceStart.Y +
                                 cellsToMergeArray[0].Length - 1,
                                 brushCompositeSourceStart.Z +
                                 cellsToMergeArray[0][0].Length - 1);


            //is the entire source array out of bounds?  then return
            //above, we account for the overwrite buffer
            if (brushCompositeSourceEnd.X <= clipStart.X ||
                brushCompositeSourceEnd.Y <= clipStart.Y ||
                brushCompositeSourceEnd.Z <= clipStart.Z ||
                brushCompositeSourceStart.X >= clipEnd.X ||
                brushCompositeSourceStart.Y >= clipEnd.Y ||
                brushCompositeSourceStart.Z >= clipEnd.Z)
            {
                return;
            }


            //clip X
            if (brushCompositeSourceStart.X <= clipStart.X)
            {
                // Example: with startPosition 0, clip 1..13 and a source at 5 with length 4, the
                // source spans 5..8 and keeps that whole range. That gives target indices 4..7 and
                // source indices 0..3. A source that starts at or before clipStart begins at
                // clipStart+1 instead.
                brushSourceStart.X = clipStart.X + 1;
            }
            else
            {
                brushSourceStart.X = brushCompositeSourceStart.X;
            }

            //clip Y
            if (brushCompositeSourceStart.Y <= clipStart.Y)
            {
                brushSourceStart.Y = clipStart.Y + 1;
            }
            else
            {
                brushSourceStart.Y = brushCompositeSourceStart.Y;
            }

            //clip Z
            if (brushCompositeSourceStart.Z <= clipStart.Z)
            {
                brushSourceStart.Z = clipStart.Z + 1;
            }
            else
            {
                brushSourceStart.Z = brushCompositeSourceStart.Z;
            }

            //clip X
            if (brushCompositeSourceEnd.X >= clipEnd.X)
            {
                brushSourceEnd.X = clipEnd.X - 1;
            }
            else
            {
                brushSourceEnd.X = brushCompositeSourceEnd.X;
            }

            //clip Y
            if (brushCompositeSourceEnd.Y >= clipEnd.Y)
            {
                brushSourceEnd.Y = clipEnd.Y - 1;
            }
            else
            {
                brushSourceEnd.Y = brushCompositeSourceEnd.Y;
            }

            //clip Z
            if (brushCompositeSourceEnd.Z >= clipEnd.Z)
            {
                brushSourceEnd.Z = clipEnd.Z - 1;
            }
            else
            {
                brushSourceEnd.Z = brushCompositeSourceEnd.Z;
            }

            GDVector3Int brushSourceStartCells = brushSourceStart - brushStartBounds;
            GDVector3Int brushSourceEndCells = brushSourceEnd - brushStartBounds;

            GDVector3Int brushSourceStartBrush = brushSourceStart - brushCompositeSourceStart;

            GDVector3Int target = new GDVector3Int(brushSourceStartCells.X,
                                                   brushSourceStartCells.Y,
                                                   brushSourceStartCells.Z);
            GDVector3Int source = new GDVector3Int(brushSourceStartBrush.X,
                                                   brushSourceStartBrush.Y,
                                                   brushSourceStartBrush.Z);


            // The cursor is read again once the lock is taken, so two composites running at once
            // each start at their own index.
            lock (changeListForOverwrites)
            {
                oldCurrentOverwritePlusOne = currentOverwritePlusOne;
                index = currentOverwritePlusOne.index;

                target.X = brushSourceStartCells.X;
                source.X = brushSourceStartBrush.X;
                while (target.X <= brushSourceEndCells.X)
                {
                    target.Y = brushSourceStartCells.Y;
                    source.Y = brushSourceStartBrush.Y;
                    while (target.Y <= brushSourceEndCells.Y)
                    {
                        target.Z = brushSourceStartCells.Z;
                        source.Z = brushSourceStartBrush.Z;
                        while (target.Z <= brushSourceEndCells.Z)
                        {
                            // Each cell in range takes one slot with all four changed flags set,
                            // so every field of the source cell, including type 0 or color 0,
                            // overwrites the target when the range is applied. Slots fill upward
                            // from the cursor, so the number of queued cells must fit below the
                            // regions that start at 60% and 80% of the array.
                            GDCell source1 = cellsToMergeArray[source.X][source.Y][source.Z];

                            changeListForOverwrites[index].colorChanged = true;
                            changeListForOverwrites[index].color = source1.voxel.color;

                            changeListForOverwrites[index].x = target.X;
                            changeListForOverwrites[index].y = target.Y;
                            changeListForOverwrites[index].z = target.Z;

                            changeListForOverwrites[index].cellTypeChanged = true;
                            changeListForOverwrites[index].cellType = source1.cellType;
                            changeListForOverwrites[index].cellStateChanged = true;
                            changeListForOverwrites[index].cellState = source1.cellState;
                            changeListForOverwrites[index].cellModifierChanged = true;
                            changeListForOverwrites[index].cellModifier = source1.cellModifier;

                            index++;

                            target.Z++;
                            source.Z++;
                        }
                        target.Y++;
                        source.Y++;
                    }
                    target.X++;
                    source.X++;
                }

                // The new cursor copy carries index as its index, so the recorded range is [old
                // index, index), which is empty when the loops write nothing. AddOverwriteList is
                // called inside this lock, so changeListForOverwrites is taken before
                // cellOverwriteRecordList.
                currentOverwritePlusOne = changeListForOverwrites[index];

                //cells are written by the buffer to the brush (which will be called on render thread usually)
                //that's were all the cell state and neighbor state changes are handled
                AddOverwriteList(oldCurrentOverwritePlusOne,
                                 currentOverwritePlusOne,
                                 new GDIndex(1, 1, 1),
                                 new GDIndex(BrushData.lengthX - 1,
                                             BrushData.lengthY - 1,
                                             BrushData.lengthZ - 1));
            }
        }

        //no checking
        public virtual void CompositeBrushBufferedMaskedClipped(GDBrushModel brushModel,
                                                  GDRenderOperation operation, int targetMask, int exclusionMask, 
                                                  bool copyFromBuffer, GDVector3Int clipStart, GDVector3Int clipEnd)
        {
            // Same as CompositeBrushBufferedClipped, except that a target cell is queued only if
            // its current type passes both masks; skipped cells use no slot.
            clipStart = clipStart + startPosition;

            clipEnd = clipEnd + startPosition;


            GDCellChangeList oldCurrentOverwritePlusOne = currentOverwritePlusOne;
            int index = currentOverwritePlusOne.index;


            //fast cells
            GDCell[][][] brushCells;

            if (copyFromBuffer)
            {
                brushCells = BrushDataBuffer.FastCells;
            }
            else
            {
                brushCells = BrushData.FastCells;
            }

            GDCell[][][] cellsToMergeArray = brushModel.BrushData.FastCells;

            GDVector3Int overallStart = new GDVector3Int(1, 1, 1);

            //brush bound
            GDVector3Int brushStartBounds = new GDVector3Int(startPosition + overallStart);
            GDVector3Int brushEndBounds =
                new GDVector3Int(brushStartBounds.X + brushCells.Length - 3,
                                 brushStartBounds.Y + brushCells[0].Length - 3,
                                 brushStartBounds.Z + brushCells[0][0].Length - 3);

            //brush source clipped bound
            GDVector3Int brushSourceStart = new GDVector3Int(0, 0, 0);
            GDVector3Int brushSourceEnd = new GDVector3Int(0, 0, 0);

            //brush composite source bound
            GDVector3Int brushCompositeSourceStart = new GDVector3Int(brushModel.StartPosition);
            GDVector3Int brushCompositeSourceEnd =
                new GDVector3Int(brushCompositeSourceStart.X +
                                 cellsToMergeArray.Length - 1,
                                 brushCompositeSourceStart.Y +
                                 cellsToMergeArray[0].Length - 1,
                                 brushCompositeSourceStart.Z +
                                 cellsToMergeArray[0][0].Length - 1);


            //is the entire source array out of bounds?  then return
            //above, we account for the overwrite buffer
            if (brushCompositeSourceEnd.X <= clipStart.X ||
                brushCompositeSourceEnd.Y <= clipStart.Y ||
                brushCompositeSourceEnd.Z <= clipStart.Z ||
                brushCompositeSourceStart.X >= clipEnd.X ||
                brushCompositeSourceStart.Y >= clipEnd.Y ||
                brushCompositeSourceStart.Z >= clipEnd.Z)
            {
                return;
            }


            //clip X
            if (brushCompositeSourceStart.X <= clipStart.X)
            {
                brushSourceStart.X = clipStart.X + 1;
            }
            else
            {
                brushSourceStart.X = brushCompositeSourceStart.X;
            }

            //clip Y
            if (brushCompositeSourceStart.Y <= clipStart.Y)
            {
                brushSourceStart.Y = clipStart.Y + 1;
            }
            else
            {
                brushSourceStart.Y = brushCompositeSourceStart.Y;
            }

            //clip Z
            if (brushCompositeSourceStart.Z <= clipStart.Z)
            {
                brushSourceStart.Z = clipStart.Z + 1;
            }
            else
            {
                brushSourceStart.Z = brushCompositeSourceStart.Z;
            }

            //clip X
            if (brushCompositeSourceEnd.X >= clipEnd.X)
            {
                brushSourceEnd.X = clipEnd.X - 1;
            }
            else
            {
                brushSourceEnd.X = brushCompositeSourceEnd.X;
            }

            //clip Y
            if (brushCompositeSourceEnd.Y >= clipEnd.Y)
            {
                brushSourceEnd.Y = clipEnd.Y - 1;
            }
            else
            {
                brushSourceEnd.Y = brushCompositeSourceEnd.Y;
            }

            //clip Z
            if (brushCompositeSourceEnd.Z >= clipEnd.Z)
            {
                brushSourceEnd.Z = clipEnd.Z - 1;
            }
            else
            {
                brushSourceEnd.Z = brushCompositeSourceEnd.Z;
            }

            GDVector3Int brushSourceStartCells = brushSourceStart - brushStartBounds;
            GDVector3Int brushSourceEndCells = brushSourceEnd - brushStartBounds;

            GDVector3Int brushSourceStartBrush = brushSourceStart - brushCompositeSourceStart;

            GDVector3Int target = new GDVector3Int(brushSourceStartCells.X,
                                                   brushSourceStartCells.Y,
                                                   brushSourceStartCells.Z);
            GDVector3Int source = new GDVector3Int(brushSourceStartBrush.X,
                                                   brushSourceStartBrush.Y,
                                                   brushSourceStartBrush.Z);


            lock (changeListForOverwrites)
            {
                oldCurrentOverwritePlusOne = currentOverwritePlusOne;
                index = currentOverwritePlusOne.index;
                target.X = brushSourceStartCells.X;
                source.X = brushSourceStartBrush.X;
                while (target.X <= brushSourceEndCells.X)
                {
                    target.Y = brushSourceStartCells.Y;
                    source.Y = brushSourceStartBrush.Y;
                    while (target.Y <= brushSourceEndCells.Y)
                    {
                        target.Z = brushSourceStartCells.Z;
                        source.Z = brushSourceStartBrush.Z;
                        while (target.Z <= brushSourceEndCells.Z)
                        {
                            GDCell source1 = cellsToMergeArray[source.X][source.Y][source.Z];
                            GDCell target1 = brushCells[target.X][target.Y][target.Z];

                            // A zero targetMask accepts any type; otherwise type & targetMask must
                            // be non-zero. A zero exclusionMask excludes nothing; otherwise type &
                            // exclusionMask must be zero. Example: with targetMask 6 and
                            // exclusionMask 4, type 4 is rejected (4 & 4 is not 0) but type 2 is
                            // accepted. The test reads the cell in brushCells, which
                            // copyFromBuffer selects.
                            if (targetMask == 0 || (((target1.cellType) & targetMask) != 0))
                            {
                                if (exclusionMask == 0 || (((target1.cellType) & exclusionMask) == 0))
                                {
                                    changeListForOverwrites[index].colorChanged = true;
                                    changeListForOverwrites[index].color = source1.voxel.color;

                                    changeListForOverwrites[index].x = target.X;
                                    changeListForOverwrites[index].y = target.Y;
                                    changeListForOverwrites[index].z = target.Z;

                                    changeListForOverwrites[index].cellTypeChanged = true;
                                    changeListForOverwrites[index].cellType = source1.cellType;
                                    changeListForOverwrites[index].cellStateChanged = true;
                                    changeListForOverwrites[index].cellState = source1.cellState;
                                    changeListForOverwrites[index].cellModifierChanged = true;
                                    changeListForOverwrites[index].cellModifier = source1.cellModifier;

                                    index++;
                                }
                            }

                            target.Z++;
                            source.Z++;
                        }
                        target.Y++;
                        source.Y++;
                    }
                    target.X++;
                    source.X++;
                }

                // As in the unmasked version, the recorded range is [old cursor, index); it is
                // empty when no target passed the masks.
                currentOverwritePlusOne = changeListForOverwrites[index];

                //cells are written by the buffer to the brush (which will be called on render thread usually)
                //that's were all the cell state and neighbor state changes are handled
                AddOverwriteList(oldCurrentOverwritePlusOne,
                                 currentOverwritePlusOne,
                                 new GDIndex(1, 1, 1),
                                 new GDIndex(BrushData.lengthX - 1,
                                             BrushData.lengthY - 1,
                                             BrushData.lengthZ - 1));

            }
        }

        //no checking
        //also no removal of current  state
        //e.g., in a cell, the area of the brush that is a cell will be overwritten
        //however, the space that the cell overwrote in the brush (previously NULL in the brush)
        //will be preserved
        public virtual void CompositeBrushImmediateMasked(GDBrushModel brushModel,
                                                  GDCellChangeList changes, int targetMask, GDRenderOperation operation, 
                                                  bool copyFromBuffer, GDVector3Int clipStart, GDVector3Int clipEnd)
        {
            //fast cells
            GDCell[][][] brushCells;

            // Writes straight into the grid, with no change list, activity update or draw record.
            // The values come from changes and are the same for every cell; only fields whose
            // changed flag is set are written.
            if (copyFromBuffer)
            {
                brushCells = BrushDataBuffer.FastCells;
            }
            else
            {
                brushCells = BrushData.fastCells;
            }

            GDCell[][][] cellsToMergeArray = brushModel.BrushData.FastCells;

            //brush composite source bound
            GDVector3Int brushCompositeSourceStart = new GDVector3Int(brushModel.StartPosition);
            GDVector3Int brushCompositeSourceEnd =
                new GDVector3Int(brushCompositeSourceStart.X +
                                 cellsToMergeArray.Length - 1,
                                 brushCompositeSourceStart.Y +
                                 cellsToMergeArray[0].Length - 1,
                                 brushCompositeSourceStart.Z +
                                 cellsToMergeArray[0][0].Length - 1);

            //is the entire source array out of bounds?  then return
            //above, we account for the overwrite buffer
            if (brushCompositeSourceEnd.X < clipStart.X ||
                brushCompositeSourceEnd.Y < clipStart.Y ||
                brushCompositeSourceEnd.Z < clipStart.Z ||
                brushCompositeSourceStart.X > clipEnd.X ||
                brushCompositeSourceStart.Y > clipEnd.Y ||
                brushCompositeSourceStart.Z > clipEnd.Z)
            {
                return;
            }

            // clipStart and clipEnd are used as given, with no startPosition shift, and the
            // clipped corner then serves directly as a brushCells index.
            brushCompositeSourceStart.Clip(clipStart, clipEnd);

            brushCompositeSourceEnd.Clip(clipStart, clipEnd);

            // sourceStart is the clipped corner relative to the source's StartPosition, which
            // gives the first source index.
            GDVector3Int sourceStart = brushCompositeSourceStart - brushModel.StartPosition;
            GDVector3Int target = new GDVector3Int(brushCompositeSourceStart.X,
                                                   brushCompositeSourceStart.Y,
                                                   brushCompositeSourceStart.Z);
            GDVector3Int source = new GDVector3Int(sourceStart.X,
                                                   sourceStart.Y,
                                                   sourceStart.Z);

            target.X = brushCompositeSourceStart.X;
            source.X = sourceStart.X;
            while (target.X <= brushCompositeSourceEnd.X)
            {
                target.Y = brushCompositeSourceStart.Y;
                source.Y = sourceStart.Y;
                while (target.Y <= brushCompositeSourceEnd.Y)
                {
                    target.Z = brushCompositeSourceStart.Z;
                    source.Z = sourceStart.Z;
                    while (target.Z <= brushCompositeSourceEnd.Z)
                    {
                        GDCell source1 = cellsToMergeArray[source.X][source.Y][source.Z];
                        GDCell target1 = brushCells[target.X][target.Y][target.Z];

                        //the source has a color if its not null
                        //so changes copy from the source
                        //but source color always equals the changes color
                        //but there is also a color change, so we are comparing source to target here
                        //so if there is a target
                        if (source1.voxel.color != 0)
                        {
                            // A cell is written only where the source cell's color is non-zero and
                            // the target's type shares a bit with targetMask. Unlike the masked
                            // overwrite, a zero targetMask writes nothing.
                            if ((((target1.cellType) & targetMask) != 0))
                            {
                                if (changes.cellTypeChanged)
                                {
                                    target1.cellType = changes.cellType;
                                }

                                if (changes.cellStateChanged)
                                {
                                    target1.cellState = changes.cellState;
                                }

                                if (changes.cellModifierChanged)
                                {
                                    target1.cellModifier = changes.cellModifier;
                                }

                                if (changes.colorChanged)
                                {
                                    target1.voxel.color = changes.color;
                                }
                            }
                        }

                        target.Z++;
                        source.Z++;
                    }
                    target.Y++;
                    source.Y++;
                }
                target.X++;
                source.X++;
            }
        }

        //no checking
        //also no removal of current  state
        //e.g., in a cell, the area of the brush that is a cell will be overwritten
        //however, the space that the cell overwrote in the brush (previously NULL in the brush)
        //will be preserved
        public virtual void CompositeBrushImmediateNoCheck(GDBrushModel brushModel,
                                                  GDCellChangeList changes,
                                                  GDRenderOperation operation,
                                                  bool copyFromBuffer, GDVector3Int clipStart, GDVector3Int clipEnd)
        {
            //fast cells
            GDCell[][][] brushCells;

            // Like CompositeBrushImmediateMasked but without the type mask. The values come from
            // each source cell, and changes only selects, through its flags, which fields are
            // copied.
            if (copyFromBuffer)
            {
                brushCells = BrushDataBuffer.FastCells;
            }
            else
            {
                brushCells = BrushData.fastCells;
            }

            GDCell[][][] cellsToMergeArray = brushModel.BrushData.FastCells;

            //brush composite source bound
            GDVector3Int brushCompositeSourceStart = new GDVector3Int(brushModel.StartPosition);
            GDVector3Int brushCompositeSourceEnd =
                new GDVector3Int(brushCompositeSourceStart.X +
                                 cellsToMergeArray.Length - 1,
                                 brushCompositeSourceStart.Y +
                                 cellsToMergeArray[0].Length - 1,
                                 brushCompositeSourceStart.Z +
                                 cellsToMergeArray[0][0].Length - 1);

            //is the entire source array out of bounds?  then return
            //above, we account for the overwrite buffer
            if (brushCompositeSourceEnd.X < clipStart.X ||
                brushCompositeSourceEnd.Y < clipStart.Y ||
                brushCompositeSourceEnd.Z < clipStart.Z ||
                brushCompositeSourceStart.X > clipEnd.X ||
                brushCompositeSourceStart.Y > clipEnd.Y ||
                brushCompositeSourceStart.Z > clipEnd.Z)
            {
                return;
            }

            brushCompositeSourceStart.Clip(clipStart, clipEnd);

            brushCompositeSourceEnd.Clip(clipStart, clipEnd);

            GDVector3Int sourceStart = brushCompositeSourceStart - brushModel.StartPosition;
            GDVector3Int target = new GDVector3Int(brushCompositeSourceStart.X,
                                                   brushCompositeSourceStart.Y,
                                                   brushCompositeSourceStart.Z);
            GDVector3Int source = new GDVector3Int(sourceStart.X,
                                                   sourceStart.Y,
                                                   sourceStart.Z);

            target.X = brushCompositeSourceStart.X;
            source.X = sourceStart.X;
            while (target.X <= brushCompositeSourceEnd.X)
            {
                target.Y = brushCompositeSourceStart.Y;
                source.Y = sourceStart.Y;
                while (target.Y <= brushCompositeSourceEnd.Y)
                {
                    target.Z = brushCompositeSourceStart.Z;
                    source.Z = sourceStart.Z;
                    while (target.Z <= brushCompositeSourceEnd.Z)
                    {
                        GDCell source1 = cellsToMergeArray[source.X][source.Y][source.Z];
                        GDCell target1 = brushCells[target.X][target.Y][target.Z];

                        // A source cell with color 0 leaves its target untouched, so only the
                        // brush's filled cells are stamped.
                        if (source1.voxel.color != 0)
                        {
                            if (changes.cellTypeChanged)
                            {
                                target1.cellType = source1.cellType;
                            }

                            if (changes.cellStateChanged)
                            {
                                target1.cellState = source1.cellState;
                            }

                            if (changes.cellModifierChanged)
                            {
                                target1.cellModifier = source1.cellModifier;
                            }

                            if (changes.colorChanged)
                            {
                                target1.voxel.color = source1.voxel.color;
                            }
                        }

                        target.Z++;
                        source.Z++;
                    }
                    target.Y++;
                    source.Y++;
                }
                target.X++;
                source.X++;
            }
        }


        /// <summary>
        /// Static scratch entry that WriteCellUnthreaded fills in place. All models share this one
        /// instance, so each call overwrites what the previous call left.
        /// </summary>
        protected static GDCellChangeList changeTmp;
        protected static CellChangeRecord recordTmp;

        //unthreaded calls
        public unsafe void WriteCell(GDVector3Int position, int type, int state, int modifier, int color)
        {
            // Builds a full change on the stack with every flag set and passes its address;
            // WriteCell(change*) then overwrites the index.
            GDCellChangeList change = default(GDCellChangeList);
            change.x = position.X;
            change.y = position.Y;
            change.z = position.Z;

            change.cellTypeChanged = true;
            change.cellType = type;
            change.cellStateChanged = true;
            change.cellState = state;
            change.cellModifierChanged = true;
            change.cellModifier = modifier;
            change.colorChanged = true;
            change.color = color;

            WriteCell(&change);
        }
        /// <summary>
        /// Same as WriteCell(position, ...), but it fills the static changeTmp, which must be
        /// pinned with fixed because it lives in a static field rather than on the stack.
        /// </summary>
        public unsafe void WriteCellUnthreaded(GDVector3Int position, int type, int state, int modifier, int color)
        {
            changeTmp.x = position.X;
            changeTmp.y = position.Y;
            changeTmp.z = position.Z;

            changeTmp.cellTypeChanged = true;
            changeTmp.cellType = type;
            changeTmp.cellStateChanged = true;
            changeTmp.cellState = state;
            changeTmp.cellModifierChanged = true;
            changeTmp.cellModifier = modifier;
            changeTmp.colorChanged = true;
            changeTmp.color = color;


            fixed (GDCellChangeList* changeTmpPtr = &changeTmp)
            {
                WriteCell(changeTmpPtr);
            }
        }

        /// <summary>
        /// Applies the values to the cell at once and also queues the same change. The next
        /// FlushChangeLists therefore reapplies it and updates activity and draw records for the
        /// cell and its neighbours.
        /// </summary>
        public void WriteCellInstant(GDVector3Int position, int type, int state, int modifier, int color)
        {
            GDCell cell = CellAt(position);
            cell.cellType = type;
            cell.cellState = state;
            cell.cellModifier = modifier;
            cell.voxel.color = color;

            WriteCell(position, type, state, modifier, color);
        }

        /// <summary>
        /// Stamps the entry with its slot index, copies it into the WriteCell region at
        /// cellWriteEnd, and adds a draw record with the new color and coordinates, even when the
        /// color is 0. The cell itself is untouched until FlushChangeLists applies the region.
        /// </summary>
        public unsafe void WriteCell(GDCellChangeList* change)
        {
            change->index = cellWriteEnd;
            changeListForOverwrites[cellWriteEnd++] = *change;

            cellsChangedImmediate[cellsChangedImmediateCount].draw = true;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.color = change->color;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.X = change->x;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.Y = change->y;
            cellsChangedImmediate[cellsChangedImmediateCount++].voxel.Z = change->z;
        }

        /// <summary>
        /// Queues the change like WriteCell(change*) and also applies each flagged field to the
        /// given cell at once, so reads before the flush already see the new values.
        /// </summary>
        public unsafe void WriteCell(GDCell cell, GDCellChangeList* change)
        {
            change->index = cellWriteEnd;
            changeListForOverwrites[cellWriteEnd++] = *change;

            if (change->colorChanged)
            {
                cell.voxel.color = change->color;
            }
            if (change->cellTypeChanged)
            {
                cell.cellType = change->cellType;
            }
            if (change->cellStateChanged)
            {
                cell.cellState = change->cellState;
            }
            if (change->cellModifierChanged)
            {
                cell.cellModifier = change->cellModifier;
            }

            cellsChangedImmediate[cellsChangedImmediateCount].draw = true;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.color = change->color;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.X = change->x;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.Y = change->y;
            cellsChangedImmediate[cellsChangedImmediateCount++].voxel.Z = change->z;
        }

        /// <summary>
        /// Applies the flagged fields to the uber cell's cell at once but queues no change entry,
        /// so activity is not re-evaluated. Instead, the cell and rule go into the back autonomous
        /// buffer and reach the front after SwitchCellsAutonomousBuffer. The draw record uses
        /// change-&gt;color even when colorChanged is false.
        /// </summary>
        public unsafe void WriteCell(GDCellChangeList* change, GDUberCell uberCell, Rule rule)
        {
            GDCell cell = uberCell.cell;

            if (change->colorChanged)
            {
                cell.voxel.color = change->color;
            }
            if (change->cellTypeChanged)
            {
                cell.cellType = change->cellType;
            }
            if (change->cellStateChanged)
            {
                cell.cellState = change->cellState;
            }
            if (change->cellModifierChanged)
            {
                cell.cellModifier = change->cellModifier;
            }


            CellsAutonomousBuffer[CellsAutonomousCountBuffer].cell = uberCell;
            CellsAutonomousBuffer[CellsAutonomousCountBuffer++].rule = rule;

            cellsChangedImmediate[cellsChangedImmediateCount].draw = true;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.color = change->color;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.X = change->x;
            cellsChangedImmediate[cellsChangedImmediateCount].voxel.Y = change->y;
            cellsChangedImmediate[cellsChangedImmediateCount++].voxel.Z = change->z;
        }

        /// <summary>
        /// Queues the uber cell and rule on the back autonomous buffer and adds a draw record from
        /// the cell's current voxel; no cell field changes.
        /// </summary>
        public void WriteCell(GDUberCell uberCell, Rule rule)
        {
            GDCell cell = uberCell.cell;

            CellsAutonomousBuffer[CellsAutonomousCountBuffer].cell = uberCell;
            CellsAutonomousBuffer[CellsAutonomousCountBuffer++].rule = rule;

            cellsChangedImmediate[cellsChangedImmediateCount].draw = true;
            cellsChangedImmediate[cellsChangedImmediateCount++].voxel = cell.voxel;
        }


        /// <summary>
        /// Empties the queues first, then zeroes every cell of the main grid, outer faces included,
        /// and marks every cell inactive. BrushDataBuffer is not touched, and no draw records are
        /// made for the cleared cells.
        /// </summary>
        public virtual void Clear()
        {
            ClearQueues();

            GDCell cell;
            GDCell[][][] cells = BrushData.fastCells;

            for (int i = 0; i < BrushData.lengthX; i++)
            {
                for (int j = 0; j < BrushData.lengthY; j++)
                {
                    for (int k = 0; k < BrushData.lengthZ; k++)
                    {
                        cell = cells[i][j][k];
                        cell.voxel.color = 0;
                        cell.cellType = 0;
                        cell.cellState = 0;
                        cell.cellModifier = 0;
                        // processed is cleared too, so the next WriteChangesCommon call can queue
                        // any cell.
                        cell.processed = false;
                        active[i][j][k] = false;
                    }
                }
            }

            activeCellsCount = 0;
        }

        /// <summary>
        /// Resets every count, cursor and record list to empty without touching any cell. Both
        /// internal buffers and both autonomous buffers are emptied, whichever is current. It reads
        /// the per-thread Start/End arrays and slot 0 of changeListForOverwrites, so Initialize
        /// must have run first.
        /// </summary>
        public virtual void ClearQueues()
        {
            cellsAutonomousCount = 0;
            cellsAutonomousCount2 = 0;
            cellsChangedImmediateCount = 0;

            newData = false;

            cellChangeRecordList.Clear();
            cellOverwriteRecordList.Clear();

            currentOverwritePlusOne = changeListForOverwrites[0];

            // Both WriteCell regions are emptied without being applied, so their pending entries
            // are dropped.
            cellWriteEnd = cellWriteStart;
            cellWriteInternalEnd = cellWriteInternalStart;

            cellsToCheckCount = 0;

            cellsChangedCount = 0;

            cellsChangedInternalCount = 0;
            cellsChangedInternalCount2 = 0;

            // The per-thread ranges of both internal buffers are emptied, as
            // SwitchCellsChangedInternalBuffer does for a single buffer.
            int[] start = cellsChangedInternalStart;
            int[] end = cellsChangedInternalEnd;
            for (int i = 0; i < numThreads; i++)
            {
                end[i] = start[i];
            }

            start = cellsChangedInternalStart2;
            end = cellsChangedInternalEnd2;
            for (int i = 0; i < numThreads; i++)
            {
                end[i] = start[i];
            }
        }
    }
}
