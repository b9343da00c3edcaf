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
}
