/*
 * Ages a cell by a random amount each tick and, while it lives, lets it convert its neighbours.
 * GetDelegate hands out ProcessCell as a Rule. ProcessCell writes the new state into
 * registers->temp1, and AttackCell reuses that value as the state of each neighbour it converts.
 * Each group of Set calls stages edits in registers->changes, and the CommitChange that follows
 * applies them.
 */
using System;
using GameOfDeath;

namespace CellGame
{
    public static class DaisyCutter
    {
        static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
        static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
        static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
        static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
        /// <summary>
        /// A neighbour whose cellType shares any set bit with this mask is never attacked.
        /// </summary>
        static int invulnerableMask = 1500;

        public static unsafe Rule GetDelegate()
        {
            return ProcessCell;
        }

        /// <summary>
        /// Indexes 0 to 5 of neighbors are attacked, so the array needs at least six entries.
        /// </summary>
        public static unsafe void ProcessCell(
            GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
        {
            // Integer division: a draw of 45 takes 2 off, so state 10 becomes 8 and the cell
            // survives, while reaching 0 or below clears it.
            registers->temp1 = cell.cellState - GDUtils.Random() / 20; 
            if (registers->temp1 > 0)
            {
                SetChangeType(4, registers->changes);
                SetChangeState(registers->temp1, registers->changes);
                CommitChange(cell, registers->changes);

                // attack if able
                AttackCell(neighbors[0], registers);
                AttackCell(neighbors[1], registers);
                AttackCell(neighbors[2], registers);
                AttackCell(neighbors[3], registers);
                AttackCell(neighbors[4], registers);
                AttackCell(neighbors[5], registers);
                return;
            }
            // disappear
            SetChangeType(0, registers->changes);
            SetChangeState(0, registers->changes);
            SetChangeColor(0, registers->changes);
            CommitChange(cell, registers->changes);
        }

        public static unsafe void AttackCell(GDCell cell, RuleRegisters* registers)
        {
            if ((cell.cellType & invulnerableMask) == 0) // don't attack the powerful cells
            {
                // Only draws below 40 convert the neighbour, to type 4 with the attacker's new
                // state.
                if (GDUtils.Random() < 40)
                {
                    SetChangeType(4, registers->changes);
                    SetChangeState(registers->temp1, registers->changes);
                    SetChangeColor(-1426063361, registers->changes);
                    CommitChange(cell, registers->changes);
                }
            }

        }
    }
}
