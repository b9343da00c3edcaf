/*
 * Tumour rule that reads the shared board from the reactor's brush data instead of the neighbours
 * passed in. SpreadWhite locates the cell in that board and offers each of its six orthogonal
 * non-tumour cells to SpreadWhiteToPixel. SpreadWhiteToPixel rolls GDUtils.Random against a
 * per-type threshold and, on success, stages type, state and color and commits them to that
 * neighbour.
 */
using System;
using GameOfDeath;

namespace CellGame
{
    public static partial class Malignancy
    {
        static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
        static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
        static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
        static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;

        public static unsafe Rule GetDelegate()
        {
            return ProcessCell;
        }

        /// <summary>
        /// Tumour (type 1) grows white pixels into what borders it, with SpreadWhiteToPixel's odds.
        /// </summary>
        public static unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
        {
            SpreadWhite(cell, GDUtils.gameReactor.model.BrushData.fastCells, registers->changes);
        }

        /// <summary>
        /// Returns true at the first of the six orthogonal neighbours whose voxel color equals
        /// color. Each index must be at least 1 and below its dimension's last index, or the ±1
        /// lookups go out of range.
        /// </summary>
        public static bool BorderingColorOrtho(int color, GDCell[][][] board, int i, int j, int k)
        {
            if (board[i + 1][j][k].voxel.color == color)
                return true;
            if (board[i - 1][j][k].voxel.color == color)
                return true;
            if (board[i][j + 1][k].voxel.color == color)
                return true;
            if (board[i][j - 1][k].voxel.color == color)
                return true;
            if (board[i][j][k + 1].voxel.color == color)
                return true;
            if (board[i][j][k - 1].voxel.color == color)
                return true;

            return false;
        }

        public static unsafe void SpreadWhite(GDCell cell, GDCell[][][] gameBoard, GDCellChangeList** changes)
        {
            // Indices are the cell's voxel offset from the [0][0][0] cell. For example, origin X 5
            // and cell X 8 give i = 3, so neighbours at i 2 and 4 are checked. The cell must not
            // lie on the board's edge.
            int i = cell.voxel.X - gameBoard[0][0][0].voxel.X;
            int j = cell.voxel.Y - gameBoard[0][0][0].voxel.Y;
            int k = cell.voxel.Z - gameBoard[0][0][0].voxel.Z;

            // I row
            GDCell cellAt = gameBoard[i - 1][j][k];
            // Neighbours that are already type 1 are skipped.
            if (cellAt.cellType != 1) SpreadWhiteToPixel(cellAt, changes);
            cellAt = gameBoard[i + 1][j][k];
            if (cellAt.cellType != 1) SpreadWhiteToPixel(cellAt, changes);
            // J row
            cellAt = gameBoard[i][j - 1][k];
            if (cellAt.cellType != 1) SpreadWhiteToPixel(cellAt, changes);
            cellAt = gameBoard[i][j + 1][k];
            if (cellAt.cellType != 1) SpreadWhiteToPixel(cellAt, changes);
            // K row
            cellAt = gameBoard[i][j][k - 1];
            if (cellAt.cellType != 1) SpreadWhiteToPixel(cellAt, changes);
            cellAt = gameBoard[i][j][k + 1];
            if (cellAt.cellType != 1) SpreadWhiteToPixel(cellAt, changes);
        }


        public static unsafe void SpreadWhiteToPixel(GDCell cell, GDCellChangeList** changes)
        {
            int rand = GDUtils.Random();
            int rarity = 3;
            // Type 16 cells use threshold 20 instead of 3, so any draw that converts an ordinary
            // cell also converts them.
            if (cell.cellType == 16)
                rarity = 20;
            if (rand < rarity)
            {
                SetChangeType(1, changes);
                SetChangeState(3, changes);
                SetChangeColor(-3800833, changes);
                CommitChange(cell, changes);
            }
        }
    }
}
