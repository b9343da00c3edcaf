using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameOfDeath;

public partial class Fade {
    private static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
    private static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
    private static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
    private static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
    public CompositeColorDelegate subtractAlphaFromPixelOp = GDUtils.subtractAlphaFromPixelOp;

    public GDCompositionArgs args;

    /// <summary>
    /// The returned rule wraps ProcessCell, so the cached change delegates and args above are what
    /// each processed cell sees.
    /// </summary>
    public unsafe Rule GetDelegate() {
        return new Rule(ProcessCell);
    }

    /// <summary>
    /// A trail cell (type 0x100) counts its remaining passes in its state and loses an even share
    /// of its alpha on each; at the last pass it empties and leaves the autonomous list.
    /// </summary>
    public unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers) {
        // Something else took the cell over: leave it alone.
        if (cell.cellType != (int)CellTypes.Fade) {
            registers->result = GDConstants.NULLRULE;
            return;
        }
        if (cell.cellState <= 1) {
            SetChangeType(0, registers->changes);
            SetChangeState(0, registers->changes);
            SetChangeColor(0, registers->changes);
            CommitChange(cell, registers->changes);
            registers->result = GDConstants.NULLRULE;
            return;
        }
        args.colorTarget = cell.voxel.color;
        args.factor = (int)((uint)cell.voxel.color >> 24) / cell.cellState;
        fixed (GDCompositionArgs* a = &args) {
            SetChangeColor(subtractAlphaFromPixelOp(a), registers->changes);
        }
        SetChangeState(cell.cellState - 1, registers->changes);
        CommitChange(cell, registers->changes);
    }
}
