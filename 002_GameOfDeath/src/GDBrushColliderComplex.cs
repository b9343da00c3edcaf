/*
 * Moves a brush with its own elapsed-time bookkeeping and samples its path in half-unit steps,
 * like the base collider, but with two switches that pick one of four loops. CollideWithAdjacent
 * tests the six orthogonal neighbours of each sampled cell instead of the cell itself.
 * CollideWithState also requires a matching cell state on the same cell that matched the type
 * mask. Every loop treats the border layer as out of world and ends there. A hit always sends the
 * collide message and ends only when AutoTerminate is set.
 */
using System;
using Microsoft.Xna.Framework;
using SimpleEngine;

namespace GameOfDeath
{
    public class GDBrushColliderComplex : GDBrushCollider
    {
        public static NeighborsFastDelegate GetOrthoNeighborsFast = GDUtils.orthoNeighborsFastOp;
        /// <summary>
        /// Hides the base class field of the same name, and Process reads only this one, so it has
        /// to be set through a reference typed as this class.
        /// </summary>
        public bool CollideWithAdjacent = false;
        public bool CollideWithState = false;
        /// <summary>
        /// Only used when CollideWithState is set; left at 0 it makes every state test fail, so
        /// nothing collides.
        /// </summary>
        public int StateCollisionMask;
        /// <summary>
        /// Buffer that the neighbour delegate refills at each sample; it is reused across steps and
        /// calls.
        /// </summary>
        protected GDCell[] neighborCells = new GDCell[6];

        public GDBrushColliderComplex(GDBrushModel _model, GDBrushModel _parent) : base(_model, _parent){}
        public GDBrushColliderComplex(GDBrushModel _model, GDBrushModel _parent, string _name) : base(_model, _parent, _name){}

        public override bool Process(long now)
        {
            Vector3 last = position;
            // Calls the mover's integration directly and skips GDBrushCollider.Process, so the
            // parent's collision walk does not run a second time. It returns true only when the
            // processable is already terminated.
            if (base.MoverProcessProxy(now))
                return true;
            if (terminated)
                return true;
            // Same half-unit stepping as the base class: the path from last to position is sampled
            // at 0, 0.5, 1 and so on, stopping once the distance reaches the length moved.
            Vector3 difference = position - last;
            float totalLength = difference.Length();
            difference.Normalize();
            difference = difference / 2.0f;
            Vector3 cur = last;
            // Four variants: neighbours or the cell itself, each with or without the state test.
            // They differ only in the hit condition and in whether Position is snapped.
            if (CollideWithAdjacent)
            {
                if (!CollideWithState)
                {
                    do
                    {
                        GDCell cell = parent.CellAt(cur);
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

                        {
                            bool collided = false;
                            // Neighbours are read from the game reactor's fast cell array rather
                            // than from parent. The sampled cell's own type is not tested in this
                            // branch.
                            GetOrthoNeighborsFast(ref cell, ref GDUtils.gameReactor.model.BrushData.fastCells, ref neighborCells);
                            for (int i = 0; i < 6; i++)
                            {
                                // The first matching neighbour is enough; the remaining ones are
                                // not examined.
                                if ((neighborCells[i].cellType & CollisionMask) != 0)
                                {
                                    collided = true;
                                    break;
                                }
                            }
                            if (collided)
                            {
                                // Position is snapped to the contact point only when the brush
                                // stops there; with AutoTerminate off it keeps going.
                                if (AutoTerminate)
                                    Position = cur;
                                SendMessage(collideMessage, cur);
                                if (AutoTerminate)
                                {
                                    End();
                                    return true;
                                }
                                return false;
                            }
                        }
                        cur += difference;
                    } while ((cur - last).Length() < totalLength);
                }
                else
                {
                    do
                    {
                        GDCell cell = parent.CellAt(cur);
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

                        {
                            bool collided = false;
                            GetOrthoNeighborsFast(ref cell, ref GDUtils.gameReactor.model.BrushData.fastCells, ref neighborCells);
                            for (int i = 0; i < 6; i++)
                            {
                                // Type and state must match on the same neighbour; a type match on
                                // one side and a state match on another do not count.
                                if (((neighborCells[i].cellType & CollisionMask) != 0) &&
                                    ((neighborCells[i].cellState & StateCollisionMask) != 0))
                                {
                                    collided = true;
                                    break;
                                }
                            }
                            if (collided)
                            {
                                if (AutoTerminate)
                                    Position = cur;
                                SendMessage(collideMessage, cur);
                                if (AutoTerminate)
                                {
                                    End();
                                    return true;
                                }
                                return false;
                            }
                        }
                        cur += difference;
                    } while ((cur - last).Length() < totalLength);
                }
            }
            else
            {
                // Tests the sampled cell itself. Unlike the base class there is no IgnoreMask
                // here, and Position is snapped to the hit point even when AutoTerminate is off.
                if (!CollideWithState)
                {
                    do
                    {
                        GDCell cell = parent.CellAt(cur);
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
                            // The brush is pulled back to the first colliding sample, so with
                            // AutoTerminate off it carries on from there on the next tick.
                            Position = cur;
                            SendMessage(collideMessage, cur);
                            if (AutoTerminate)
                            {
                                End();
                                return true;
                            }
                            return false;
                        }
                        cur += difference;
                    } while ((cur - last).Length() < totalLength);
                }
                else
                {
                    do
                    {
                        GDCell cell = parent.CellAt(cur);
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
                        else if (((cell.cellType & CollisionMask) != 0) &&
                            ((cell.cellState & StateCollisionMask) != 0))
                        {
                            Position = cur;
                            SendMessage(collideMessage, cur);
                            if (AutoTerminate)
                            {
                                End();
                                return true;
                            }
                            return false;
                        }
                        cur += difference;
                    } while ((cur - last).Length() < totalLength);
                }
            }
            // Reached only when every sample along the path was inside the world and matched
            // nothing.
            return false;
        }
    }
}
