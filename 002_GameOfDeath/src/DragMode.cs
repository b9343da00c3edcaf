/*
 * Names two drag modes; Move is 0, so an unset DragMode means Move.
 */
namespace GameOfDeath {
    public enum DragMode {Move, Rotate};
}
