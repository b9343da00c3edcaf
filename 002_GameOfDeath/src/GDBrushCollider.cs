/*
 * Moves a brush through the base mover each tick, then checks the straight path it just travelled
 * against the parent model's cells. The path is sampled in half-unit steps from the old position
 * toward the new one, so a fast brush cannot jump over a one-voxel wall. Reaching the border layer
 * sends the out-of-world message and ends the processable. Hitting a masked cell type sends the
 * collide message, and ends it only when that type is not ignored and AutoTerminate is set.
 */
using System;
using Microsoft.Xna.Framework;
using SimpleEngine;

namespace GameOfDeath
{
    public class GDBrushCollider : GDBrushMover
    {
        public GDBrushModel parent; // the brushes parent, its container, usually the reactor, or possibly a gel. its the thing that houses me.
        /// <summary>
        /// Bit mask tested against each sampled cell's type; with the default 0 no cell type
        /// collides and only the border test can stop the brush.
        /// </summary>
        public int CollisionMask = 0;
        public bool CollideWithAdjacent = false;
        public int IgnoreMask = 0;
        public bool AutoTerminate = true;
        protected string collideMessage = "Collided";
        protected string outOfWorldMessage = "OutOfWorld";
        public static NeighborsFastDelegate GetOrthoNeighborsFast = GDUtils.orthoNeighborsFastOp;
        protected GDCell[] s = new GDCell[6];

        public GDBrushCollider(GDBrushModel _model, GDBrushModel _parent) : base(_model)
        {
            parent = _parent;
        }
        public GDBrushCollider(GDBrushModel _model, GDBrushModel _parent, string _name) : base(_model, _name)
        {
            parent = _parent;
        }

        public virtual string CollideMessage
        {
            get { return collideMessage; }
            set { collideMessage = value; }
        }
        public virtual string OutOfWorldMessage
        {
            get { return outOfWorldMessage; }
            set { outOfWorldMessage = value; }
        }

        /// <summary>
        /// Returns true once the processable is finished. Example: a move of 2 units samples at
        /// distances 0, 0.5, 1 and 1.5 from the old position. The loop stops when the distance
        /// reaches 2, so the new position's own cell is left for the next tick's first sample.
        /// </summary>
        public override bool Process(long now)
        {
            Vector3 last = position;
            base.Process(now);
            if (terminated)
                return true;
            Vector3 difference = position - last;
            float totalLength = difference.Length();
            difference.Normalize();
            difference = difference / 2.0f;
            Vector3 cur = last;
            do
            {
                GDCell cell = parent.CellAt(cur);
                // Layer 0 and layer length-1 count as outside the world, so with lengthX 64 only
                // voxels 1 to 62 are inside on that axis.
                if (cell.voxel.X <= 0 ||
                    cell.voxel.Y <= 0 ||
                    cell.voxel.Z <= 0 ||
                    cell.voxel.X >= (parent.BrushData.lengthX - 1) ||
                    cell.voxel.Y >= (parent.BrushData.lengthY - 1) ||
                    cell.voxel.Z >= (parent.BrushData.lengthZ - 1))
                {
                    SendMessage(outOfWorldMessage);
                    End();
                    return true;
                }
                else if ((cell.cellType & CollisionMask) != 0)
                {
                    // An ignored type, or AutoTerminate off, still reports the hit but leaves the
                    // brush at its already advanced position and keeps it running.
                    if ((cell.cellType & IgnoreMask) == 0 && AutoTerminate)
                    {
                        Position = cur;
                        SendMessage(collideMessage, cur);
                        End();
                        return true;
                    }
                    else
                    {
                        SendMessage(collideMessage, cur);
                        return false;
                    }
                }
                cur += difference;
            } while ((cur - last).Length() < totalLength);
            return false;
        }
    }
}
