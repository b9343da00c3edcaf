using CellLib;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;


public partial class Seed
{
    private object[][] messages;
    private int curMessage;

    public Seed()
    {
        // Each of the 100 rows starts as its own array of five boxed placeholder values, so rows
        // never share storage.
        this.messages = new object[100][];
        for (int i = 0; i < 100; i++)
        {
            messages[i] = new object[] { 0, 1, 2, 3, 4 };
        }
    }

    /// <summary>
    /// A new Rule delegate is built on every call; each one wraps this instance's ProcessCell.
    /// </summary>
    public unsafe GameOfDeath.Rule GetDelegate()
    {
        return new GameOfDeath.Rule(ProcessCell);
    }

    /// <summary>
    /// A seed keeps its kind in its state (its start colour) and its hatching colour in its
    /// modifier. Each pass every colour byte moves one step towards the hatching colour; once there
    /// the seed hatches: the game is sent "SeedHatched" with a copy of the cell, and the cell empties.
    /// </summary>
    public unsafe void ProcessCell(GDCell cell, GDCell[] neighbors, RuleRegisters* registers)
    {
        int color = cell.voxel.color;
        if (color != cell.cellModifier)
        {
            int next = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int c = (color >> shift) & 0xFF;
                next |= (c + System.Math.Sign(((cell.cellModifier >> shift) & 0xFF) - c)) << shift;
            }
            SetChangeColor(next, registers->changes);
            CommitChange(cell, registers->changes);
            return;
        }

        SEMessage msg = new SEMessage();
        msg.name = "SeedHatched";
        msg.args = messages[curMessage];
        msg.args[0] = new Vector3(cell.voxel.X, cell.voxel.Y, cell.voxel.Z);
        msg.callData = new GDCell(cell);
        curMessage = (curMessage + 1) % messages.Length;
        GDUtils.gameReactor.game.MessageReceived(msg);

        SetChangeType(0, registers->changes);
        SetChangeState(0, registers->changes);
        SetChangeModifier(0, registers->changes);
        SetChangeColor(0, registers->changes);
        CommitChange(cell, registers->changes);
    }

    /// <summary>
    /// These static fields are shared by all Seed instances and are bound once, when the type is
    /// initialised.
    /// </summary>
    private static CellOpDelegate SetChangeColor = GDUtils.setChangeColorOp;
    private static CellOpDelegate SetChangeType = GDUtils.setChangeTypeOp;
    private static CellOpDelegate SetChangeState = GDUtils.setChangeStateOp;
    private static CellOpDelegate SetChangeModifier = GDUtils.setChangeModifierOp;
    private static CommitOpDelegate CommitChange = GDUtils.commitChangeOp;
}
