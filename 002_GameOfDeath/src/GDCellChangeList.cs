namespace GameOfDeath{
    /// <summary>
    /// Values are single bits, so several change kinds can be combined in one mask.
    /// </summary>
    public enum GDChangeType : int {
        Color = 1, CellType = 2, CellState = 4, CellModifier = 8, Active = 16
    }


    /// <summary>
    /// The changed flags tell which request fields carry a value, since zero is also a valid value.
    /// </summary>
    public struct GDCellChangeList {
        //position of cell
        public int x, y, z;

        //change request
        public int color;
        public int cellType;
        public int cellState;
        public int cellModifier;

        //These allow for checks to see if the variable has been changed.
        // Multiple rules could be applied thus return new changes, making things messy.
        public bool colorChanged, cellTypeChanged, cellStateChanged, cellModifierChanged;

        /// <summary>
        /// index is never read or written by any of the shown code.
        /// </summary>
        public int index;
    }

   
}
