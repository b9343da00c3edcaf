/*
 * A state ball is a collider that, when shown, writes a cell state and/or modifier into the
 * reactor cells under its brush that match targetMask. It then fades in for 400 ms, stays lit for
 * 1000 ms, fades out over 3000 ms and sends TimeToDie to itself. UndoState reverts the write in
 * one of two ways: with SimpleUndo, a masked composite of changesUndo; otherwise, a restore of
 * per-cell values that Show snapshots before writing. Hide removes the fade script.
 */
using System.Collections.Generic;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;

public partial class Cell
{
    public partial class GDStateBall : GDCollider
    {
        /// <summary>
        /// WriteState and simple undo pass this mask to the masked composite, and full undo
        /// restores only cells whose type ANDed with it is not Null.
        /// </summary>
        protected int targetMask = unchecked((int)0x80000000);
        public int TargetMask
        {
            get
            {
                return targetMask;
            }
            set
            {
                targetMask = value;
            }
        }

        protected int cellState = 0;
        /// <summary>
        /// The setter records the value in changes and raises the flag in changesUndo, so the next
        /// WriteState writes it and simple undo reverts it.
        /// </summary>
        public int CellState
        {
            get
            {
                return cellState;
            }
            set
            {
                changes.cellStateChanged = true;
                changes.cellState = value;
                changesUndo.cellStateChanged = true;
            }
        }

        protected int cellModifier = 0;
        /// <summary>
        /// Same pattern as CellState, applied to the modifier.
        /// </summary>
        public int CellModifier
        {
            get
            {
                return cellModifier;
            }
            set
            {
                changes.cellModifierChanged = true;
                changes.cellModifier = value;
                changesUndo.cellModifierChanged = true;
            }
        }

        public bool WriteEveryFrame = false;

        /// <summary>
        /// Chooses the undo method. It should not change between Show and UndoState, because Show
        /// takes the snapshot only when this is false.
        /// </summary>
        public bool SimpleUndo = true;

        protected GDCellChangeList changes;
        /// <summary>
        /// Initialize sets its values to 0 and the setters raise only its flags, so simple undo
        /// writes 0 into whichever of state and modifier were set.
        /// </summary>
        protected GDCellChangeList changesUndo;

        /// <summary>
        /// Sized to the brush in Initialize and indexed from 0 at the clipped start corner, both
        /// when Show fills them and when UndoState reads them.
        /// </summary>
        protected int[,,] undoStates;
        protected int[,,] undoModifiers;

        protected SEProcess script;
        public SETweenerAlpha fadeInTweener;
        public SEPauser fullyLitPause;
        public SETweenerAlpha fadeOutTweener;

        public GDStateBall(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel)
            : base(_game, _cells, _parentModel)
        {
        }

        public GDStateBall(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
            : base(_game, _cells, _parentModel, _parentView)
        {
        }

        public GDStateBall(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel)
            : base(_game, _model, _parentModel)
        {
        }

        public GDStateBall(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
            : base(_game, _model, _parentModel, _parentView)
        {
        }

        protected override void Initialize(GDBrushModelDynamic _parentModel)
        {
            base.Initialize(_parentModel);

            view.RenderOperation = GDRenderOperation.Average;
            view.Alpha = 0;

            changes.cellType = 0;
            changes.cellTypeChanged = false;
            changes.colorChanged = false;
            changes.color = 0;
            changes.cellStateChanged = false;
            changes.cellState = 0;
            changes.cellModifierChanged = false;
            changes.cellModifier = 0;

            changesUndo.cellType = 0;
            changesUndo.cellTypeChanged = false;
            changesUndo.colorChanged = false;
            changesUndo.color = 0;
            changesUndo.cellStateChanged = false;
            changesUndo.cellState = 0;
            changesUndo.cellModifierChanged = false;
            changesUndo.cellModifier = 0;

            undoStates = new int[model.BrushData.lengthX, model.BrushData.lengthY, model.BrushData.lengthZ];
            undoModifiers = new int[model.BrushData.lengthX, model.BrushData.lengthY, model.BrushData.lengthZ];

            // Script: 400 ms fade-in, 1000 ms fully lit, 3000 ms fade-out, then TimeToDie to this
            // ball, 4400 ms in all.
            fadeInTweener = new SETweenerAlpha((object)view, 400, 0f, 1f);
            fullyLitPause = new SEPauser(1000);
            fadeOutTweener = new SETweenerAlpha((object)view, 3000, 1f, 0f);
            script = new SEProcess();
            script.Add(fadeInTweener);
            script.Add(fullyLitPause);
            script.Add(fadeOutTweener);
            script.Add(new SEMessageSender(this, "TimeToDie"));
        }

        public virtual void WriteState()
        {
            game.gameReactor.model.CompositeBrushImmediateMasked(model, changes, targetMask, GDRenderOperation.Average, false, game.gameReactor.reactor.ReactionAreaStart, game.gameReactor.reactor.ReactionAreaEnd);
        }

        public virtual void UndoState()
        {
            int li;

            int lj;

            int lk;

            int width = model.BrushData.lengthX;
            int height = model.BrushData.lengthY;
            int depth = model.BrushData.lengthZ;

            // The box runs from model.StartPosition to StartPosition plus size minus 1, clipped by
            // the reactor; for example, start (10,10,10) with a 5x5x5 brush ends at (14,14,14)
            // before clipping. It must match the box Show used, so the ball should not move
            // between Show and UndoState.
            GDVector3Int halfWidthInt = new GDVector3Int(model.StartPosition);
            GDVector3Int clippedStartInt = game.gameReactor.reactor.Clip(halfWidthInt);
            GDVector3Int clippedEndInt = halfWidthInt + new GDVector3Int(width - 1, height - 1, depth - 1);
            clippedEndInt = game.gameReactor.reactor.Clip(clippedEndInt);

            if (SimpleUndo)
            {
                game.gameReactor.model.CompositeBrushImmediateMasked(model, changesUndo, targetMask, GDRenderOperation.Average, false, game.gameReactor.reactor.ReactionAreaStart, game.gameReactor.reactor.ReactionAreaEnd);
            }
            else
            {
                li = 0;
                for (int i = clippedStartInt.X; i <= clippedEndInt.X; i++)
                {
                    lj = 0;
                    for (int j = clippedStartInt.Y; j <= clippedEndInt.Y; j++)
                    {
                        lk = 0;
                        for (int k = clippedStartInt.Z; k <= clippedEndInt.Z; k++)
                        {
                            // Restores only cells whose type matches targetMask, mirroring the
                            // masked write.
                            if ((((GDBrushModel)parentModel).BrushData.fastCells[i][j][k].cellType & targetMask) != (int)CellTypes.Null)
                            {
                                ((GDBrushModel)parentModel).BrushData.fastCells[i][j][k].cellState = undoStates[li, lj, lk];
                                ((GDBrushModel)parentModel).BrushData.fastCells[i][j][k].cellModifier = undoModifiers[li, lj, lk];
                            }
                            lk++;
                        }
                        lj++;
                    }
                    li++;
                }
            }
        }

        public override void Show()
        {
            base.Show();
            // The snapshot is taken before WriteState below, so it holds the pre-write state and
            // modifier of every cell in the box.
            if (!SimpleUndo)
            {
                int li;

                int lj;

                int lk;

                int width = model.BrushData.lengthX;
                int height = model.BrushData.lengthY;
                int depth = model.BrushData.lengthZ;

                GDVector3Int halfWidthInt = new GDVector3Int(model.StartPosition);
                GDVector3Int clippedStartInt = game.gameReactor.reactor.Clip(halfWidthInt);
                GDVector3Int clippedEndInt = halfWidthInt + new GDVector3Int(width - 1, height - 1, depth - 1);
                clippedEndInt = game.gameReactor.reactor.Clip(clippedEndInt);

                li = 0;
                for (int i = clippedStartInt.X; i <= clippedEndInt.X; i++)
                {
                    lj = 0;
                    for (int j = clippedStartInt.Y; j <= clippedEndInt.Y; j++)
                    {
                        lk = 0;
                        for (int k = clippedStartInt.Z; k <= clippedEndInt.Z; k++)
                        {
                            undoStates[li, lj, lk] = ((GDBrushModel)parentModel).BrushData.fastCells[i][j][k].cellState;
                            undoModifiers[li, lj, lk] = ((GDBrushModel)parentModel).BrushData.fastCells[i][j][k].cellModifier;
                            lk++;
                        }
                        lj++;
                    }
                    li++;
                }
            }
            // The script starts and the state is written in the same call, so the cells change at
            // once while the fade-in begins.
            RunScript();
            WriteState();
        }

        public virtual void RunScript()
        {
            game.processHost.Add(script);
        }

        public virtual void RemoveScript()
        {
            game.processHost.Remove(script);
        }

        /// <summary>
        /// Removes the fade script from the process host; the written cell state is not undone
        /// here.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            RemoveScript();
        }
    }
}
