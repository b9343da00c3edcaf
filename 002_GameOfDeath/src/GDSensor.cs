/*
 * Scans a cube of cells around a stationary brush for any cell type in CollisionMask, only on
 * every frequency-th Process call. The cube is centred on the brush's cell in parent, spans Radius
 * voxels each way, and is clipped to the reactor's reaction area. Its cells are read from the game
 * reactor's fast cell array. The first hit sends the collide message with the brush position and
 * ends the sensor when AutoTerminate is set.
 */
using Microsoft.Xna.Framework;
using SimpleEngine;

namespace GameOfDeath
{
    public class GDSensor : SEProcessable
    {
        protected GDBrushModel brushModel = null;
        protected GDBrushModel parent = null; // the brushes parent, its container, usually the reactor, or possibly a gel. its the thing that houses me.

        public int CollisionMask = 0;
        protected int count = 0;
        public bool AutoTerminate = true;
        public int Radius = 1;

        /// <summary>
        /// Example: with 4 a scan runs on the 4th, 8th, 12th call. A value of 0 or below is never
        /// reached by the counter, which starts counting at 1.
        /// </summary>
        protected int frequency = 4;
        protected string collideMessage = "Collided";


        public GDSensor(GDBrushModel _model, GDBrushModel _parent)
        {
            brushModel = _model;
            parent = _parent;
        }
        public GDSensor(GDBrushModel _model, GDBrushModel _parent, string _name)
        {
            brushModel = _model;
            parent = _parent;
            Name = _name; 
        }

        public virtual string CollideMessage
        {
            get { return collideMessage; }
            set { collideMessage = value; }
        }
        public virtual int Frequency
        {
            get { return frequency; }
            set
            {
                // Restarts the count, so the first scan after a change waits a full new period.
                count = 0;
                frequency = value;
            }
        }

        public override void Start(long now)
        {
            base.Start(now);
            count = 0;
        }
        public override bool Process(long now)
        {
            base.Process(now);
            if (terminated)
                return true;
            count++;
            if (count == frequency)
            {
                count = 0;
                GDCell[][][] local = GDUtils.gameReactor.model.BrushData.fastCells;
                GDCell cell = parent.CellAt(brushModel.Position);
                // Radius 1 gives a 3 by 3 by 3 cube of 27 cells, before clipping.
                GDVector3Int start = new GDVector3Int(cell.voxel.X - Radius, cell.voxel.Y - Radius, cell.voxel.Z - Radius);
                GDVector3Int end = new GDVector3Int(cell.voxel.X + Radius, cell.voxel.Y + Radius, cell.voxel.Z + Radius);
                GDIndex rStart = GDUtils.gameReactor.reactor.ReactionAreaStart;
                GDIndex rEnd = GDUtils.gameReactor.reactor.ReactionAreaEnd;
                // A cube lying wholly outside the reaction area is not scanned for this period.
                if ((start.X > rEnd.X) ||
                    (start.Y > rEnd.Y) ||
                    (start.Z > rEnd.Z) ||
                    (end.X < rStart.X) ||
                    (end.Y < rStart.Y) ||
                    (end.Z < rStart.Z))
                    return false;
                // After the overlap test, clipping trims the cube to the part inside the reaction
                // area, with both bounds inclusive.
                start.Clip(rStart, rEnd);
                end.Clip(rStart, rEnd);
                for (int i = start.X; i <= end.X; i++)
                {
                    for (int j = start.Y; j <= end.Y; j++)
                    {
                        for (int k = start.Z; k <= end.Z; k++)
                        {
                            // Stops at the first match; with AutoTerminate off the sensor keeps
                            // running and reports again on a later scan.
                            if ((local[i][j][k].cellType & CollisionMask) != 0)
                            {
                                SendMessage(collideMessage, brushModel.Position);
                                if (AutoTerminate)
                                {
                                    End();
                                    return true;
                                }
                                return false;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
