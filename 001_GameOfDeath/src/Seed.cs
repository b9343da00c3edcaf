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
    public GameOfDeath.Rule GetDelegate()
    {
        return new GameOfDeath.Rule(ProcessCell);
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
