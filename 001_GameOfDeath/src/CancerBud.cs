/*
 * Runs a per-cell rule for jumping-cancer cells in a 3D cell grid, driven through the Rule
 * delegate that GetDelegate hands out. For each cell, ProcessCell checks its six orthogonal
 * neighbours and picks one outcome. The cell may do nothing, take on a neighbouring tumour, or
 * make its jump. Failing those, it grows a new bud into an empty neighbouring cell or counts down
 * where it is. The changes for the cell itself go through the change list in the registers and
 * CommitChange. A new bud goes into the neighbouring cell through the model's WriteCell, using the
 * budChanges struct this object keeps between calls.
 */
using GameOfDeath;

public class CancerBud
{
    /// <summary>
    /// Reused for every bud this instance writes. The constructor fixes its type, state and changed
    /// flags once, and ProcessCell only overwrites the modifier, colour and target coordinates
    /// before each WriteCell.
    /// </summary>
    protected GDCellChangeList budChanges;

    /// <summary>
    /// The GDUtils operations are cached in static delegate fields, so every call reuses the same
    /// delegate instances.
    /// </summary>
    private static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
    private static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
    private static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
    private static CellOpDelegate SetChangeModifier = GDUtils.setChangeModifierOp;
    private static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
    private static CountCellsFastDelegate CountOrthoNeighbors = GDUtils.countOrthoNeighborsFastOp;
    private static CountCellsFastDelegate CountOrthoNeighborsMask = GDUtils.countOrthoNeighborsMaskFastOp;
    private static NeighborsFastDelegate GetOrthoNeighborsFast = GDUtils.orthoNeighborsFastOp;

    private GDCell[] neighbors = new GDCell[6];

    /// <summary>
    /// ProcessCell is an instance method, so the returned Rule is bound to this object and its
    /// budChanges.
    /// </summary>
    public unsafe Rule GetDelegate() { return ProcessCell; }

    /// <summary>
    /// Passed as a mask to CountOrthoNeighborsMask. If any orthogonal neighbour matches it, the
    /// cell yields NULLRULE and does nothing this step.
    /// </summary>
    private static int harmfulStuffMask = 518;

    public CancerBud()
    {
        budChanges.cellType = (int)CellTypes.JumpingCancer;
        budChanges.cellTypeChanged = true;

        budChanges.colorChanged = true;
        budChanges.color = JumpingCancer.GetBudColor(GDConstants.CANCERBUDJUMPFRAMES);

        budChanges.cellState = (int)JumpingCancerStates.Budding;
        budChanges.cellStateChanged = true;

        budChanges.cellModifierChanged = true;
        budChanges.cellModifier = GDConstants.CANCERBUDJUMPFRAMES;
    }

    public unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
    {
        if (cell.cellType != (int)CellTypes.JumpingCancer)
        {
            registers->result = GDConstants.NULLRULE;
            return;
        }
        if (CountOrthoNeighborsMask(ref neighbors, harmfulStuffMask) > 0)
        {
            registers->result = GDConstants.NULLRULE;
            return;
        }
        // With no empty neighbour the method returns without writing registers->result, unlike the
        // two exits above.
        if (CountOrthoNeighbors(ref neighbors, (int)CellTypes.Null) == 0)
        {
            return;
        }

        int c;
        // A tumour in any of the six neighbours takes priority over jumping and budding. The cell
        // copies that neighbour's type, state, modifier and colour and stops at the first match.
        for (c = 0; c < 6; c++)
        {
            if (neighbors[c].cellType == (int)CellTypes.Tumor)
            {
                SetChangeType((int)CellTypes.Tumor, registers->changes);
                SetChangeState(neighbors[c].cellState, registers->changes);
                SetChangeModifier(neighbors[c].cellModifier, registers->changes);
                SetChangeColor(neighbors[c].voxel.color, registers->changes);
                CommitChange(cell, registers->changes);
                return;
            }
        }

        // cellModifier counts down the frames left before the jump. A modifier of 1 gives newJump
        // 0, so the cell jumps. A modifier of 5 gives 4, which is either passed to a new bud or
        // kept by this cell.
        int newJump = cell.cellModifier - 1;
        if (newJump <= 0)
        {
            // Jump!
            SetChangeType((int)CellTypes.JumpingCancer, registers->changes);
            SetChangeState((int)JumpingCancerStates.Mature, registers->changes);
            CommitChange(cell, registers->changes);
            // Reports the jump to the game as a "CancerJumped" message, with the cell position as
            // a Vector3 in args[0].
            SimpleEngine.SEMessage msg = new SimpleEngine.SEMessage();
            msg.name = "CancerJumped";
            msg.args = SimpleEngine.SECore.NextArgArray;
            msg.args[0] = new Microsoft.Xna.Framework.Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
            GDUtils.gameReactor.game.MessageReceived(msg);
            registers->result = GDConstants.NULLRULE;
            return;
        }

        int i;
        for (i = 0; i < 6; i++)
        {
            // Cells on the board's edge have no neighbour lists: no bud grows into them.
            if (neighbors[i].cellType == (int)CellTypes.Null && GDUtils.gameReactor.model.uberCells[neighbors[i].voxel.X][neighbors[i].voxel.Y][neighbors[i].voxel.Z].neighbors != null)
            {
                int numNeighbors = GDUtils.CountOrthoNeighborsFast(ref GDUtils.gameReactor.model.uberCells[neighbors[i].voxel.X][neighbors[i].voxel.Y][neighbors[i].voxel.Z].neighbors, (int)CellTypes.JumpingCancer);
                // The empty cell needs at least three jumping-cancer neighbours of its own before
                // a bud forms there.
                if (numNeighbors > 2)
                {
                    // All right! Transform into a bud!
                    SetChangeType((int)CellTypes.JumpingCancer, registers->changes);
                    SetChangeState((int)JumpingCancerStates.Mature, registers->changes);
                    SetChangeModifier(0, registers->changes);
                    SetChangeColor(-12582848, registers->changes);
                    CommitChange(cell, registers->changes);

                    // The bud inherits the decremented countdown, so each generation is one frame
                    // closer to jumping than its parent.
                    budChanges.cellModifier = newJump;
                    budChanges.color = JumpingCancer.GetBudColor(newJump);
                    budChanges.x = neighbors[i].voxel.X;
                    budChanges.y = neighbors[i].voxel.Y;
                    budChanges.z = neighbors[i].voxel.Z;
                    // budChanges is a field of a heap object, so it must be pinned with fixed
                    // before its address can be passed to WriteCell.
                    fixed (GDCellChangeList* changes = &budChanges)
                    {
                        GDUtils.gameReactor.model.WriteCell(
                            changes,
                            GDUtils.gameReactor.model.uberCells[neighbors[i].voxel.X][neighbors[i].voxel.Y][neighbors[i].voxel.Z],
                            ((CellGameDef)((GDBrushModel)GDUtils.gameReactor.model).BrushData.GameDef).cancerBudAuto);
                    }

                    registers->result = GDConstants.NULLRULE;
                    return;
                }
            }
        }

        // Free space is too tight; stay put
        SetChangeType((int)CellTypes.JumpingCancer, registers->changes);
        SetChangeState((int)JumpingCancerStates.Budding, registers->changes);
        SetChangeModifier(newJump, registers->changes);
        SetChangeColor(JumpingCancer.GetBudColor(newJump), registers->changes);
        CommitChange(cell, registers->changes);
    }

};
