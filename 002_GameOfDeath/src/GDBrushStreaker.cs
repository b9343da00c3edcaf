/*
 * Paints a line of cells into a dynamic brush model along the path the brush has moved since the
 * previous paint. Start records the starting cell. Each Process reads the brush's current
 * position, and StreakTo walks half-unit steps from the last voxel centre to the target voxel,
 * acting once on each newly entered cell. A cell is either written as a new cell (empty or
 * overwritable), blended with the brush's colour and state when it has the same type, or handed to
 * the swapper delegate. The property setters fill the change list that those writes use. The walk
 * runs only after the model's autonomous update has finished and while both autonomous-cell locks
 * are held.
 */
using System;
using Microsoft.Xna.Framework;
using SimpleEngine;


namespace GameOfDeath
{
    public class GDBrushStreaker : SEProcessable
    {
        protected GDBrushModel brushModel = null;
        protected GDBrushModelDynamic parentModel;
        public virtual GDBrushModel BrushModel
        {
            get { return brushModel; }
            set { brushModel = value; }
        }

        protected int cellState = 0;  //  default brushes to no age, i.e do not cycle etc.
        protected int cellType = 0;
        protected int cellModifier = 0;
        protected int color = 0x33FFAA00;
        protected Rule rule;

        protected bool overwriteCells = false;
        protected bool shouldBlend = false;
        /// <summary>
        /// Read only through its property here; StreakToEdge is the method that extends a streak
        /// outward.
        /// </summary>
        protected bool shouldStreakToEdge = true;
        protected GDRegion reactionArea;
        /// <summary>
        /// When set, cells outside the reaction area's inner box are walked over but left
        /// untouched.
        /// </summary>
        protected bool shouldClipToReactionArea;
        /// <summary>
        /// When set, each sample point is clamped into the reaction area before its cell is looked
        /// up.
        /// </summary>
        protected bool shouldConfineToReactionArea;
        protected bool shouldSwap;

        /// <summary>
        /// All bits are set, so every nonzero cell type matches.
        /// </summary>
        protected int overwriteMask = ~0; // set all bits to indicate all types are overwritable
        /// <summary>
        /// With all bits set, any nonzero cell type can be handed to the swapper once one is
        /// assigned.
        /// </summary>
        protected int swapMask = ~0; // set all bits to indicate all types are swappable
        protected GDDelegateCell swapper;
        protected CompositeColorDelegate addColorToPixelOp = GDUtils.addColorToPixelOp;
        protected CompositeColorDelegate averageColorInPixelOp = GDUtils.averageColorsInPixelOp;

        /// <summary>
        /// Start point of the next streak; it is refreshed from the brush after each walk that
        /// runs.
        /// </summary>
        protected Vector3 lastPosition;
        protected Vector3 newPosition;
        /// <summary>
        /// Half-unit step of the last streak that got past the length check; StreakToEdge reuses
        /// it.
        /// </summary>
        public Vector3 direction;
        protected Vector3 curPosition;
        protected Vector3 curOffset;

        protected GDCell cell;
        /// <summary>
        /// Cell handled at the previous sample, so consecutive samples in one voxel act on it only
        /// once.
        /// </summary>
        protected GDCell lastCell;

        /// <summary>
        /// Carries the brush values that WriteCell applies. The setters raise the matching changed
        /// flags, and the coordinates are overwritten for each cell just before the write.
        /// </summary>
        protected GDCellChangeList changes;
        /// <summary>
        /// Change list used only for blending. Start sets its colour and state flags, and each
        /// blend fills in the colour, state and coordinates.
        /// </summary>
        protected GDCellChangeList changesAddColor;
        protected GDCompositionArgs addColorArgs;

        public GDBrushStreaker(GDBrushModel _brushModel, GDBrushModelDynamic _parentModel)
        {
            brushModel = _brushModel;
            parentModel = _parentModel;
            name = "GDBrushStreaker_" + SECore.ObjectCounter;
            Initialize();
        }

        public GDBrushStreaker(GDBrushModel _brushModel, GDBrushModelDynamic _parentModel, string _name)
        {
            brushModel = _brushModel;
            parentModel = _parentModel;
            name = _name;
            Initialize();
        }

        /// <summary>
        /// Clears the change flags so that only properties set afterwards are applied by WriteCell.
        /// It also defaults the reaction area to the reactor's inner bounds.
        /// </summary>
        public void Initialize()
        {
            changes.cellTypeChanged = false;
            changes.colorChanged = false;
            changes.cellStateChanged = false;
            changes.cellModifierChanged = false;
            reactionArea = new GDRegion(GDUtils.gameReactor.reactor.reactionAreaStartPlusTwo, GDUtils.gameReactor.reactor.reactionAreaEndMinus);
        }

        public int CellState
        {
            get { return cellState; }
            set
            {
                cellState = value;
                changes.cellState = cellState;
                changes.cellStateChanged = true;
            }
        }
        public int CellModifier
        {
            get { return cellModifier; }
            set
            {
                cellModifier = value;
                changes.cellModifierChanged = true;
                changes.cellModifier = cellModifier;
            }
        }
        /// <summary>
        /// Also updates the composition source, so blending uses the new colour from then on.
        /// </summary>
        public int Color
        {
            get { return color; }
            set
            {
                color = value;
                changes.color = value;
                changes.colorChanged = true;
                addColorArgs.colorSource = color;
            }
        }

        public int CellType
        {
            get { return cellType; }
            set
            {
                cellType = value;
                changes.cellType = value;
                changes.cellTypeChanged = true;
            }
        }
        public Rule Rule
        {
            get { return rule; }
            set { rule = value; }
        }
        /// <summary>
        /// A null value turns swapping off; any other delegate turns it on.
        /// </summary>
        public GDDelegateCell Swapper
        {
            get { return swapper; }
            set
            {
                if (value != null)
                {
                    shouldSwap = true;
                    swapper = value;
                }
                else
                {
                    shouldSwap = false;
                    swapper = null;
                }
            }
        }
        public int SwapMask
        {
            get { return swapMask; }
            set { swapMask = value; }
        }
        public bool OverwriteCells
        {
            get { return overwriteCells; }
            set { overwriteCells = value; }
        }
        public int OverwriteMask
        {
            get { return overwriteMask; }
            set { overwriteMask = value; }
        }
        public bool ShouldBlend
        {
            get { return shouldBlend; }
            set { shouldBlend = value; }
        }
        public bool ShouldClipToReactionArea
        {
            get { return shouldClipToReactionArea; }
            set { shouldClipToReactionArea = value; }
        }
        public bool ShouldConfineToReactionArea
        {
            get { return shouldConfineToReactionArea; }
            set { shouldConfineToReactionArea = value; }
        }
        public GDRegion ReactionArea
        {
            get { return reactionArea; }
            set { reactionArea = value; }
        }
        public bool ShouldStreakToEdge
        {
            get { return shouldStreakToEdge; }
            set { shouldStreakToEdge = value; }
        }

        /// <summary>
        /// Moves the streak's start to the brush's current spot, so the next streak does not draw a
        /// line from where the brush used to be.
        /// </summary>
        public void DontFollowLast()
        {
            lastPosition = brushModel.Position;
            lastCell = parentModel.CellAt(lastPosition);       
        }

        /// <summary>
        /// Averaging uses factor 255 with the brush colour as source. The target colour is filled
        /// in for each blended cell.
        /// </summary>
        public override void Start(long now)
        {
            base.Start(now);
            lastPosition = brushModel.Position;
            lastCell = parentModel.CellAt(lastPosition);
            // the below vars will only be used for averaging composition:
            changesAddColor.colorChanged = true;
            changesAddColor.cellStateChanged = true;
            addColorArgs.op = GDRenderOperation.Average;
            addColorArgs.colorSource = color;
            addColorArgs.factor = 255;
        }

        /// <summary>
        /// Does not call the base Process; it only stops once terminated is already set, and it
        /// always returns false otherwise.
        /// </summary>
        public override bool Process(long now)
        {
            if (terminated)
                return true;
            newPosition = brushModel.Position;
            StreakTo();
            return false;
        }

        /// <summary>
        /// Paints toward an explicit target instead of the brush position. The next streak still
        /// starts from the brush's position, which is read at the end of the walk.
        /// </summary>
        public virtual void StreakTo(Vector3 _newPosition)
        {
            newPosition = _newPosition;
            StreakTo();
        }

        public virtual void StreakTo()
        {
            Vector3 pixelOffset = new Vector3(0.49999f, 0.49999f, 0.49999f); // offset so that when reactor.CellAt is called the float cast down to int value matches what it would be if model was centered in its voxel
            curPosition = lastPosition;

            // casts and offsets so that we start at the snapped center of the lastPosition's voxel
            curPosition = new Vector3((int)curPosition.X, (int)curPosition.Y, (int)curPosition.Z);
            // Start voxel is clamped to the interior 1 to length-2 on each axis. Example: an X of
            // -3.7 truncates to -3, becomes 1, then 1.49999 after the offset.
            if (curPosition.X < 1)
                curPosition.X = 1;
            if (curPosition.Y < 1)
                curPosition.Y = 1;
            if (curPosition.Z < 1)
                curPosition.Z = 1;
            if (curPosition.X >= parentModel.BrushData.lengthX - 1)
                curPosition.X = parentModel.BrushData.lengthX - 2;
            if (curPosition.Y >= parentModel.BrushData.lengthY - 1)
                curPosition.Y = parentModel.BrushData.lengthY - 2;
            if (curPosition.Z >= parentModel.BrushData.lengthZ - 1)
                curPosition.Z = parentModel.BrushData.lengthZ - 2;
            curPosition = curPosition + pixelOffset;
            GDVector3Int newPositionI = new GDVector3Int(newPosition);

            // Two different voxel centres are at least one unit apart, so a length under 1 means
            // the target is the start voxel. lastPosition is then left unchanged, and a slow brush
            // keeps streaking from the same start until it crosses a voxel.
            direction = (Vector3)newPositionI + pixelOffset - curPosition;
            if (direction.Length() < 1.0f)
                return;
            direction.Normalize();
            // Half-unit steps keep the walk from stepping over a voxel on a straight line.
            direction = direction / 2.0f;
            
            GDVector3Int start = new GDVector3Int(curPosition);
            GDVector3Int min = new GDVector3Int(1, 1, 1);
            GDVector3Int max = new GDVector3Int(parentModel.BrushData.lengthX - 2, parentModel.BrushData.lengthY - 2, parentModel.BrushData.lengthZ - 2);
            GDVector3Int end = newPositionI;
            end.Clip(min, max);
            // below checks to see if the direction vector will poll a voxel we do not want it to!
            if (end != newPositionI) // is clipped
            {
                if ((direction.X != 0.0f && direction.Y != 0.0f) ||
                    (direction.X != 0.0f && direction.Z != 0.0f) ||
                    (direction.Y != 0.0f && direction.Z != 0.0f))
                    return;
                else
                    newPositionI = end;
            }

            // Polls every millisecond until the model's autonomous update is idle before taking
            // the locks.
            while (parentModel.updatingCellsAutonomous)
                System.Threading.Thread.Sleep(1);

        if (start != newPositionI)
            {
                // Both autonomous cell collections stay locked for the whole walk, so other code
                // waiting on these locks waits until the streak ends.
                lock (parentModel.cellsAutonomous)
                { 
                lock (parentModel.cellsAutonomous2)
                {
                    unsafe
                    {
                        // Pins both change lists so WriteCell can take pointers to them. Fields
                        // assigned directly on changesAddColor below are seen through d, because
                        // it points at the same storage.
                        fixed (GDCellChangeList* c = &changes, d = &changesAddColor)
                        {
                            fixed (GDCompositionArgs* compo = &addColorArgs)
                            {
                                do
                                {
                                    // Steps before sampling, so the start voxel is skipped; it was
                                    // painted as the end voxel of the previous walk.
                                    curPosition = curPosition + direction;
                                    start = new GDVector3Int(curPosition);
                                    // Only the lookup is clamped; start is recomputed from the
                                    // unclamped point for the loop test, so the walk still stops
                                    // at the target.
                                    if (shouldConfineToReactionArea)
                                        start.Clip(reactionArea.Start, reactionArea.End);
                                    cell = parentModel.CellAt(start);
                                    if (cell != lastCell)
                                    {//this check is important! otherwise if brush slow or direction high magnitude, will just go off right away and never leaving cell
                                        // The inner box excludes Start+1 and End on each axis.
                                        // Example: with Start.X 10 and End.X 50, only X 12 to 49
                                        // is painted.
                                        if (!shouldClipToReactionArea ||
                                           (cell.voxel.X > reactionArea.Start.X + 1 &&
                                            cell.voxel.Y > reactionArea.Start.Y + 1 &&
                                            cell.voxel.Z > reactionArea.Start.Z + 1 &&
                                            cell.voxel.X < reactionArea.End.X &&
                                            cell.voxel.Y < reactionArea.End.Y &&
                                            cell.voxel.Z < reactionArea.End.Z))
                                        {
                                            // Writes when the cell is empty, or when overwriting
                                            // is on and the cell type shares a bit with the
                                            // overwrite mask.
                                            if (cell.cellType == 0 || (overwriteCells && ((cell.cellType & overwriteMask) != 0)))
                                            {
                                                cell.voxel.color = changes.color;
                                                // With a rule, the model's cell at the same
                                                // coordinates is passed along to WriteCell.
                                                if (rule != null)
                                                {
                                                    c->x = start.X;
                                                    c->y = start.Y;
                                                    c->z = start.Z;
                                                    parentModel.WriteCell(c, parentModel.uberCells[c->x][c->y][c->z], rule);
                                                }
                                                else
                                                {
                                                    c->x = start.X;
                                                    c->y = start.Y;
                                                    c->z = start.Z;
                                                    parentModel.WriteCell(c);
                                                }
                                            }
                                            else if (shouldBlend && cell.cellType == cellType)
                                            {
                                                // Blending writes the averaged colour and the
                                                // integer mean of the two states. Example: brush
                                                // state 4 and cell state 9 give 6.
                                                addColorArgs.colorTarget = cell.voxel.color;
                                                changesAddColor.color = averageColorInPixelOp(compo);
                                                changesAddColor.cellState = (cellState + cell.cellState) / 2;
                                                changesAddColor.x = cell.voxel.X;
                                                changesAddColor.y = cell.voxel.Y;
                                                changesAddColor.z = cell.voxel.Z;
                                                parentModel.WriteCell(d);
                                            }
                                            else if (shouldSwap && ((cell.cellType & swapMask) != 0))
                                            {
                                                // Swapping is tried only when neither a write nor a
                                                // blend applied.
                                                swapper(cell);
                                            }
                                        }
                                        // Updated even when the cell was skipped by the inner-box
                                        // test, so that cell is not re-tested on the next sample
                                        // in it.
                                        lastCell = cell;
                                    }
                                    if (shouldConfineToReactionArea)
                                        start = new GDVector3Int(curPosition);
                                } while (start != newPositionI);
                            }
                        }
                    }
                }
                }
            }
            // Taken from the brush rather than the target, so after StreakTo(pos) the next streak
            // starts at the brush.
            lastPosition = brushModel.Position;
        }

        /// <summary>
        /// Pushes the last direction (half a unit long) 100000 times, about 50000 units. The end is
        /// then clipped to the interior, so only an axis-aligned streak reaches the wall, while a
        /// diagonal one is dropped by the clip check.
        /// </summary>
        public virtual void StreakToEdge()
        {
            newPosition = lastPosition + (direction * 100000.0f);
            StreakTo();
        }
    }
}
