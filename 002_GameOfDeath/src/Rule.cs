/*
 * Declares the per-cell rule signature, the register block a rule reads and writes through a
 * pointer, a cell paired with its rule, and delegates that apply rules for a given thread index or
 * test whether a board position is active.
 */
namespace GameOfDeath {
    public unsafe delegate void Rule(GDCell cell, GDCell[] neighbors, RuleRegisters* registers);

    public struct RuleRegisters {
        public unsafe GDCellChangeList** changes;
        public unsafe GDViewChange** internalChangeList;
        public int originX, originY, originZ;
        public int x, y, z;
        public int result, temp1, temp2, temp3, temp4;
    }

    public struct GDCellAutonomous {
        public GDUberCell cell;
        public Rule rule;
    }

    public unsafe delegate void RuleApplier(nint *changes, ref GDUberCell[][][] reactCells, GDViewChange** internalChanges, int thread);

    public delegate bool RuleIsCellActive(GDCell[][][] gameBoard, int i, int j, int k);
}
