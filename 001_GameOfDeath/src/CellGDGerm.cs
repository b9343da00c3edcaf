/*
 * A germ is a glowing projectile streaker that Fly launches through the reactor grid until its
 * collider reports a hit. It then reacts according to the kind of cell it struck. Membrane or
 * buckyfiber makes it bind: it stops, clears the cell it landed on, pulses its light, arms a
 * daisy-cutter sensor and starts a ten-second script whose GermInfected message composites a
 * membrane or buckyfiber brush at that spot. A daisy cutter, inert or seed cell, or leaving the
 * world hides it, and a jumping-cancer cell hides it and may plant a cancer bud. Hide tears down
 * the light, script and sensor however the germ ends.
 */
using System;
using System.Collections.Generic;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;

public partial class Cell
{
    /// <summary>
    /// Fly relaunches the same object, and materialCollidedWith carries the bound material from the
    /// collision handler to the later GermInfected step.
    /// </summary>
    public class GDGerm : GDColliderStreaker
    {
        public SEPauser infectPause;
        public SEMessageSender infectMessageSender;
        /// <summary>
        /// Runs infectPause and then infectMessageSender, so GermInfected arrives 10000 ms after
        /// the germ binds; it is added to the process host on binding and ended and removed in
        /// Hide.
        /// </summary>
        protected SEProcess infectScript;

        protected GDLight light;

        /// <summary>
        /// Added to the process host only while the germ is bound; a daisy cutter within radius 2
        /// then sends GermHitByDaisy to this germ.
        /// </summary>
        protected GDSensor daisySensor;

        public GDBrushModel membraneBrush;
        public GDBrushModel buckyfiberBrush;

        /// <summary>
        /// Masked write used for buckyfiber infection: it changes color and sets state 8 but leaves
        /// cell type and modifier as they are.
        /// </summary>
        protected GDCellChangeList changes;

        /// <summary>
        /// Set on binding to Membrane or Buckyfiber and read when GermInfected arrives to choose
        /// the brush; Fly resets it to Null.
        /// </summary>
        public int materialCollidedWith;

        /// <summary>
        /// Template for the jumping-cancer bud written when the germ hits a cancer cell; its
        /// position, modifier and color are overwritten before each write.
        /// </summary>
        protected GDCellChangeList budCellChange;

        protected static GDBrushData germLightData = GDUtils.GetLightBallData(15, unchecked((int)0xffff1111), 0.8f);

        public GDGerm(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel)
            : base(_game, _cells, _parentModel)
        {
        }

        public GDGerm(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
            : base(_game, _cells, _parentModel, _parentView)
        {
        }

        public GDGerm(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel)
            : base(_game, _model, _parentModel)
        {
        }

        public GDGerm(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
            : base(_game, _model, _parentModel, _parentView)
        {
        }

        protected override void Initialize(GDBrushModelDynamic _parentModel)
        {
            base.Initialize(_parentModel);

            Fade f = new Fade();

            view.RenderOperation = GDRenderOperation.Average;

            collider.CollisionMask = 2300;
            collider.CollideWithAdjacent = false;
            // Auto-termination and auto-removal are off, so a hit does not end the germ by itself;
            // the message handlers decide when to call Hide.
            collider.AutoTerminate = false;
            AutoRemove = false;
            collider.CollideMessage = "GermCollided";
            collider.DoneMessage = "GermDone";
            collider.OutOfWorldMessage = "GermOutOfWorld";
            collider.CallData = this;

            // The trail is Fade cells in the Budding state, driven by the Fade rule's delegate,
            // blended into the grid and not streaked to the edge.
            streaker.Color = 0x40ff0000;
            streaker.CellType = (int)CellTypes.Fade;
            streaker.CellState = (int)JumpingCancerStates.Budding;
            streaker.Rule = f.GetDelegate();
            streaker.ShouldBlend = true;
            streaker.ShouldStreakToEdge = false;

            // The light lives on the reactor's view at layer 400, and its alpha tween lasts 10000
            // ms with a six-cycle sine pulse, the same length as infectPause.
            light = new GDLight(GDUtils.game, new GDBrushModel(germLightData), GDUtils.game.gameReactor.view);
            light.view.Layer = 400;
            light.alphaTweener.Duration = 10000;
            ((SEFunctionSine)light.pulseFunction).Cycles = 6;

            daisySensor = new GDSensor(collider.BrushModel, (GDBrushModel)parentModel);
            daisySensor.CollideMessage = "GermHitByDaisy";
            daisySensor.CollisionMask = (int)CellTypes.DaisyCutter;
            daisySensor.Radius = 2;
            daisySensor.Listeners.Add(this);

            changes.cellType = (int)CellTypes.Null;
            changes.cellTypeChanged = false;
            changes.colorChanged = true;
            changes.color = unchecked((int)0x99ff0000);
            changes.cellStateChanged = true;
            changes.cellState = 8;
            changes.cellModifierChanged = false;
            changes.cellModifier = 0;

            infectPause = new SEPauser();
            infectPause.duration = 10000;
            SEMessage msg = new SEMessage();
            msg.name = "GermInfected";
            infectMessageSender = new SEMessageSender();
            infectMessageSender.Message = msg;
            infectMessageSender.Listeners.Add(this);

            infectScript = new SEProcess();
            infectScript.Add(infectPause);
            infectScript.Add(infectMessageSender);

            // Modifier 500 and its bud color are only defaults; the cancer branch replaces both
            // with a random age before writing.
            budCellChange.cellType = (int)CellTypes.JumpingCancer;
            budCellChange.cellState = (int)JumpingCancerStates.Budding;
            budCellChange.cellModifier = 500;
            budCellChange.color = JumpingCancer.GetBudColor(500);
            budCellChange.cellModifierChanged = true;
            budCellChange.cellTypeChanged = true;
            budCellChange.cellStateChanged = true;
            budCellChange.colorChanged = true;
        }

        /// <summary>
        /// Binding sets the collision mask to Null and records a material, so both are restored
        /// here and a reused germ collides like a fresh one.
        /// </summary>
        public virtual void Fly(Vector3 position, Vector3 velocity)
        {
            materialCollidedWith = (int)CellTypes.Null;
            collider.CollisionMask = 2300;
            collider.Velocity = velocity;
            collider.Position = position;
            Show();
        }

        public override void Show()
        {
            base.Show();
            collider.CollideWithAdjacent = false;
        }

        /// <summary>
        /// Ends and removes infectScript and removes the daisy sensor, so neither keeps running for
        /// a hidden germ, whichever handler caused the Hide.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            light.Hide();
            infectScript.End();
            game.processHost.Remove(infectScript);
            game.processHost.Remove(daisySensor);
        }

        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);

            if (message.name == "GermOutOfWorld")
            {
                Hide();
            }
            // The cell at the germ's model position decides the outcome; cell types not tested
            // below cause no action in this handler.
            if (message.name == "GermCollided")
            {
                GDCell[][][] fastCells = GDUtils.gameReactor.model.BrushData.fastCells;
                Vector3 position = model.Position;

                GDCell cell = game.gameReactor.model.CellAt(position);

                // Binding: zero velocity stops the germ and a Null collision mask stops further
                // hits while it waits for infection; the struck cell at its position is then
                // cleared to Null.
                if (cell.cellType == (int)CellTypes.Membrane || cell.cellType == (int)CellTypes.Buckyfiber)
                {
                    materialCollidedWith = cell.cellType;

                    // BIND!
                    collider.Velocity = new Vector3(0,0,0);
                    collider.CollisionMask = (int)CellTypes.Null;
                    game.processHost.Add(daisySensor);
                    light.model.Position = position;
                    light.Pulse();
                    GDUtils.game.processHost.Add(infectScript);

                    GDVector3Int cpVector = new GDVector3Int(position);
                    GDUtils.gameReactor.model.WriteCell(cpVector, (int)CellTypes.Null, (int)CellTypes.Null, 0, 0);
                }
                else if (cell.cellType == (int)CellTypes.DaisyCutter)
                {
                    ((Cell)game).germDieSounds.PlayRandom3D(collider.Position, Vector3.Zero);
                    Hide();
                }
                else if(cell.cellType == (int)CellTypes.JumpingCancer)
                {
                    Hide();

                    // A bud is attempted only when Random3 returns below 25; the germ hides either
                    // way.
                    if (GDUtils.Random3() < 25)
                    {
                        budCellChange.x = (int)collider.Position.X;
                        budCellChange.y = (int)collider.Position.Y;
                        budCellChange.z = (int)collider.Position.Z;
                        GDIndex reactionStart = GDUtils.gameReactor.reactor.ReactionAreaStart;
                        GDIndex reactionEnd = GDUtils.gameReactor.reactor.ReactionAreaEnd;
                        // The bud must lie at least two cells inside the reaction area on every
                        // axis: with ReactionAreaStart.X 0 and ReactionAreaEnd.X 64, x must be 2
                        // to 62.
                        if (budCellChange.x > reactionStart.X + 1 &&
                            budCellChange.x < reactionEnd.X - 1 &&
                            budCellChange.y > reactionStart.Y + 1 &&
                            budCellChange.y < reactionEnd.Y - 1 &&
                            budCellChange.z > reactionStart.Z + 1 &&
                            budCellChange.z < reactionEnd.Z - 1)
                        {
                            Rule auto_rule = ((CellGameDef)((GDBrushModel)GDUtils.gameReactor.model).BrushData.GameDef).cancerBudAuto;

                            // The age is 600 plus Random() times 20, truncated, and sets both the
                            // bud's modifier and its color.
                            int age = (int)
                                (GDUtils.Random() * 20) +
                                600;

                            unsafe
                            {
                                // fixed pins this object so the pointer to the budCellChange field
                                // stays valid while WriteCell writes the bud through it using the
                                // cancerBudAuto rule.
                                fixed (GDCellChangeList* fcl = &budCellChange)
                                {
                                    fcl->cellModifier = age;
                                    fcl->color = JumpingCancer.GetBudColor(age);

                                    game.gameReactor.model.WriteCell(fcl, game.gameReactor.model.uberCells[fcl->x][fcl->y][fcl->z], auto_rule);

                                    // The cell under the germ's model position also becomes a
                                    // budding jumping-cancer cell.
                                    GDUtils.gameReactor.model.WriteCell(new GDVector3Int(position), (int)CellTypes.JumpingCancer, (int)JumpingCancerStates.Budding, 0, 0);
                                }
                            }
                        }
                    }
                }
                else if (cell.cellType == (int)CellTypes.Inert || cell.cellType == (int)CellTypes.Seed)
                {
                    Hide();
                }
            }

            // Sent by daisySensor, which is active only while the germ is bound.
            if (message.name == "GermHitByDaisy")
            {
                ((Cell)game).germDieSounds.PlayRandom3D(collider.Position, Vector3.Zero);
                Hide();
            }

            // Arrives 10000 ms after binding. Shrinking the reaction area by cpVector (1,1,1) on
            // each side keeps the brush one cell away from its edges.
            if (message.name == "GermInfected")
            {
                GDVector3Int cpVector = new GDVector3Int(1,1,1);

                GDCell[][][] fastCells = GDUtils.gameReactor.model.BrushData.fastCells;
                Vector3 position = model.Position;
                GDVector3Int positionInt = new GDVector3Int(position);
                GDCell cell = fastCells[positionInt.X][positionInt.Y][positionInt.Z];

                // Membrane composites membraneBrush into the reactor buffer; any other bound
                // material uses buckyfiberBrush masked by changes with mask 128. A null brush only
                // skips the composite, and the germ hides in either case.
                if (materialCollidedWith == (int)CellTypes.Membrane)
                {
                    if (membraneBrush != null)
                    {
                        membraneBrush.Position = position;
                        GDUtils.gameReactor.model.CompositeBrushBufferedClipped(membraneBrush, GDRenderOperation.Average, false,
                                                                                        GDUtils.gameReactor.reactor.ReactionAreaStart + cpVector, GDUtils.gameReactor.reactor.ReactionAreaEnd - cpVector);
                        ((Cell)game).cancerPenetrateSounds.PlayRandom3D(position, Vector3.Zero);
                    }
                }
                else
                {
                    if (buckyfiberBrush != null)
                    {
                        buckyfiberBrush.Position = position;
                        game.gameReactor.model.CompositeBrushImmediateMasked(buckyfiberBrush, changes, 128, GDRenderOperation.Average, false,
                                                                                        game.gameReactor.reactor.ReactionAreaStart + cpVector, game.gameReactor.reactor.ReactionAreaEnd - cpVector);
                    }
                }

                Hide();
            }
        }
    }
}
