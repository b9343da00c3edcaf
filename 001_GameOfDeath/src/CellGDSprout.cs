/*
 * A cancer sprout is a streaking collider that hatches, pulses and then flies through the reactor,
 * driven by a timed script that Show starts. The script fades it in, pulses its alpha, calls
 * ShowBase and Sprout to launch it, and after a growth timer sends SproutTimerDone to itself.
 * While hatching or pulsing, Process hides it as soon as the cell under it stops being jumping
 * cancer; while sprouting, it emits up to two CancerBifurcated messages at random times. When the
 * timer, the collider's done message or its out-of-world message arrives, it sends its done
 * message once, plays an end sound, may write one jumping-cancer bud next to where it stopped, and
 * hides.
 */
using System;
using System.Collections.Generic;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;

public partial class Cell
{
    public partial class GDSprout : GDColliderStreaker
    {
        /// <summary>
        /// Process uses this: only Sprouting enables bifurcation, and the other two states check
        /// the host cell every frame instead.
        /// </summary>
        public enum GDSproutState
        {
            Hatching,
            Pulsing,
            Sprouting
        }

        protected override void Initialize(GDBrushModelDynamic _parentModel)
        {
            base.Initialize(_parentModel);

            collider.CollisionMask = 3282;
            collider.IgnoreMask = 16;
            collider.AutoTerminate = true;

            // Script timeline in ms: 4000 fade-in, a 10000 cosine pulse of six cycles, a 300
            // pause, launch, 2000 growth, then SproutTimerDone, which is about 16300 ms from Show
            // to the timer message.
            hatchAlphaTweener = new SETweenerAlpha((Object)view, 4000, 0.0f, 1.0f);
            pulseFunction = new SEFunctionCosine();
            pulseFunction.Cycles = 6;
            pulseAlphaTweener = new SETweenerAlpha((Object)view);
            pulseAlphaTweener.Duration = 10000;
            pulseAlphaTweener.Function = pulseFunction;
            hatchPause = new SEPauser(300);
            growthTimer = new SEPauser(2000);
            messageSender = new SEMessageSender(this, "SproutTimerDone");

            script = new SEProcess();
            script.Add(new SEDelegator(
                (o) =>
                {
                    // The first step starts the view invisible and registers the sprout with the
                    // process host, so Process can watch the host cell during hatching.
                    state = GDSproutState.Hatching;
                    view.Alpha = 0;
                    game.AddBrushView(view);
                    game.processHost.Add(this);
                }));

            script.Add(hatchAlphaTweener);
            script.Add(new SEDelegator(
                (o) =>
                {
                    state = GDSproutState.Pulsing;
                }));

            script.Add(pulseAlphaTweener);
            script.Add(hatchPause);
            script.Add(new SEDelegator(
                (o) =>
                {
                    // The collider is shown only here, after hatching and pulsing, through
                    // ShowBase, because Show itself is overridden to start the script.
                    ShowBase(); Sprout();
                }));
            script.Add(growthTimer);
            script.Add(messageSender);
            script.Listeners.Add(this);

            // Same bud template as the germ's; its position, modifier and color are replaced
            // before each write in MessageReceived.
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
        /// Exposes the base Show, which the Show override below does not call.
        /// </summary>
        public void ShowBase()
        {
            base.Show();
        }

        /// <summary>
        /// Does not show the collider; it clears the done flag and starts the script, which shows
        /// the collider after hatching.
        /// </summary>
        public override void Show()
        {
            sproutDoneMessageSent = false;
            game.processHost.Add(script);

        }


        /// <summary>
        /// Each bifurcation time is now + 100 ms + Random()/75 of bifurcationPeriod; for example, a
        /// Random() of 37.5 with a period of 2000 gives now + 1100.
        /// </summary>
        public virtual void Sprout()
        {
            state = GDSproutState.Sprouting;
            bifurcated1 = false;
            bifurcated2 = false;
            bifurcateTime1 = SECore.now + 100 + (long)((GDUtils.Random() / 75f) * (float)bifurcationPeriod);
            bifurcateTime2 = SECore.now + 100 + (long)((GDUtils.Random() / 75f) * (float)bifurcationPeriod);
            sproutDoneMessageSent = false;
            // The sound depends on time since the last loud sprout: over 3000 ms plays the primary
            // volume and resets the clock, over 900 the secondary, over 300 the tertiary, and
            // otherwise nothing plays. Only the loud branch updates lastSproutTime, so after a
            // loud sprout at 10000, sprouts at 10500 and 11000 play tertiary and secondary.
            if (SECore.stopwatch.ElapsedMilliseconds - lastSproutTime > 3000)
            {
                lastSproutTime = SECore.stopwatch.ElapsedMilliseconds;
                ((Cell)game).cancerSproutSounds.PlayRandom3D(collider.Position, collider.Velocity, ((Cell)game).saveGameData.Settings.CancerSproutVolume);
            }
            else if (SECore.stopwatch.ElapsedMilliseconds - lastSproutTime > 900)
            {
                ((Cell)game).cancerSproutSounds.PlayRandom3D(collider.Position, collider.Velocity, ((Cell)game).saveGameData.Settings.CancerSproutSecondaryVolume);
            }
            else if (SECore.stopwatch.ElapsedMilliseconds - lastSproutTime > 300)
            {
                ((Cell)game).cancerSproutSounds.PlayRandom3D(collider.Position, collider.Velocity, ((Cell)game).saveGameData.Settings.CancerSproutTertiaryVolume);
            }
        }

        /// <summary>
        /// Skips hatching and pulsing by showing the collider and sprouting at once without
        /// starting the script, so no SproutTimerDone follows and the sprout ends through the
        /// collider's messages or Hide.
        /// </summary>
        public virtual void SproutImmediately()
        {
            base.Show();
            Sprout();
        }

        /// <summary>
        /// Removes the sprout and its script from the process host and sends doneMessage unless
        /// MessageReceived already did; the shared sproutDoneMessageSent flag limits listeners to
        /// one done message per Show or Sprout.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            game.processHost.Remove(this);
            game.processHost.Remove(script);

            if (!sproutDoneMessageSent)
            {
                SendMessage(doneMessage, this);
                sproutDoneMessageSent = true;
            }
        }

        public override bool Process(long now)
        {
            // Before sprouting, a sprout whose underlying cell is no longer jumping cancer is
            // hidden, for example when its host cell is cleared during hatching.
            if (state != GDSproutState.Sprouting)
            {
                cellTmp = game.gameReactor.model.CellAt(view.brushModel.Position);
                if (cellTmp.cellType != (int)CellTypes.JumpingCancer)
                    Hide();
            }
            else
            {
                // Each bifurcation fires once per Sprout because its flag blocks a repeat; the
                // message carries position, velocity and milliseconds since startTime.
                if (!bifurcated1 && now >= bifurcateTime1)
                {
                    bifurcated1 = true;
                    SendMessage("CancerBifurcated", model.Position, collider.Velocity, now - startTime);
                }
                if (!bifurcated2 && now >= bifurcateTime2)
                {
                    bifurcated2 = true;
                    SendMessage("CancerBifurcated", model.Position, collider.Velocity, now - startTime);
                }
            }      
            return base.Process(now);
        }

        /// <summary>
        /// Empty override, so the base End does not run for a sprout; teardown happens in Hide.
        /// </summary>
        public override void End()
        {
        }

        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);
            // Membrane hits only make sound. Over 18000 ms since the last counted impact also
            // triggers a level moan, over 5000 ms plays at full volume, and over 350 ms plays at
            // the secondary volume without resetting lastImpactTime; closer hits are silent.
            if (message.name == collider.CollideMessage)
            {
                Vector3 position = message.position;
                GDCell cell = game.gameReactor.model.CellAt(position);
                if (cell.cellType == (int)CellTypes.Membrane)
                {
                    if (SECore.stopwatch.ElapsedMilliseconds - lastImpactTime > 18000)
                    {
                        lastImpactTime = SECore.stopwatch.ElapsedMilliseconds;
                        ((Cell)game).cancerPenetrateSounds.PlayRandom3D(collider.Position, collider.Velocity, ((Cell)game).saveGameData.Settings.CancerPenetrateVolume);
                        ((CellLevel)game.Level).TriggerAppropriateMoan();
                    }
                    else if (SECore.stopwatch.ElapsedMilliseconds - lastImpactTime > 5000)
                    {
                        lastImpactTime = SECore.stopwatch.ElapsedMilliseconds;
                        ((Cell)game).cancerPenetrateSounds.PlayRandom3D(collider.Position, collider.Velocity, ((Cell)game).saveGameData.Settings.CancerPenetrateVolume);
                    }
                    else if (SECore.stopwatch.ElapsedMilliseconds - lastImpactTime > 350)
                    {
                        ((Cell)game).cancerPenetrateSounds.PlayRandom3D(collider.Position, collider.Velocity, ((Cell)game).saveGameData.Settings.CancerPenetrateSecondaryVolume);
                    }
                }
            }
            // Any of the three end signals ends the sprout; the flag stops a second signal, or the
            // later Hide, from repeating the done message, the sound and the bud.
            if (message.name == "SproutTimerDone" || message.name == collider.DoneMessage || message.name == collider.OutOfWorldMessage)
            {
                if (!sproutDoneMessageSent)
                {
                    SendMessage(doneMessage, this);
                    sproutDoneMessageSent = true;

                    if (game.GameState == GameState.Playing)
                    {
                        // lastLoudCancerSprout lives on the game, so across all sprouts only one
                        // end sound per 5000 ms plays at the loud volume, and the rest use the
                        // secondary volume.
                        if (((Cell)game).lastLoudCancerSprout < SECore.stopwatch.ElapsedMilliseconds - 5000)
                        {
                            ((Cell)game).lastLoudCancerSprout = SECore.stopwatch.ElapsedMilliseconds;
                            game.audioManager.Apply3D("cancer_sprout_end", collider.Position, Vector3.Zero);
                            game.audioManager.Play("cancer_sprout_end", ((Cell)game).saveGameData.Settings.CancerSproutEndVolume);
                        }
                        else
                        {
                            game.audioManager.Apply3D("cancer_sprout_end", collider.Position, Vector3.Zero);
                            game.audioManager.Play("cancer_sprout_end", ((Cell)game).saveGameData.Settings.CancerSproutEndSecondaryVolume);
                        }
                    }

                    // No bud is written on the title screen. The two-cell margin leaves room for
                    // the one-cell step below: with start 0 and end 64, x is 2 to 62 and the
                    // neighbour 1 to 63.
                    if (game.GameState != GameState.Title)
                    {
                        budCellChange.x = (int)collider.Position.X;
                        budCellChange.y = (int)collider.Position.Y;
                        budCellChange.z = (int)collider.Position.Z;
                        GDIndex reactionStart = GDUtils.gameReactor.reactor.ReactionAreaStart;
                        GDIndex reactionEnd = GDUtils.gameReactor.reactor.ReactionAreaEnd;
                        if (budCellChange.x > reactionStart.X + 1 &&
                            budCellChange.x < reactionEnd.X - 1 &&
                            budCellChange.y > reactionStart.Y + 1 &&
                            budCellChange.y < reactionEnd.Y - 1 &&
                            budCellChange.z > reactionStart.Z + 1 &&
                            budCellChange.z < reactionEnd.Z - 1)
                        {
                            GDBrushModelDynamic gameModel = GDUtils.gameReactor.model;
                            GDCell[][][] fastCells = gameModel.BrushData.fastCells;
                            GDUberCell[][][] uberCells = gameModel.uberCells;
                            int age;
                            Rule auto_rule = ((CellGameDef)((GDBrushModel)GDUtils.gameReactor.model).BrushData.GameDef).cancerBudAuto;

                            unsafe
                            {
                                fixed (GDCellChangeList* fcl = &budCellChange)
                                {
                                    // The step direction follows the sign of the velocity on each
                                    // axis, and a zero component counts as positive.
                                    int xDir = 1;
                                    int yDir = 1;
                                    int zDir = 1;

                                    if (collider.Velocity.X < 0)
                                        xDir = -1;

                                    if (collider.Velocity.Y < 0)
                                        yDir = -1;

                                    if (collider.Velocity.Z < 0)
                                        zDir = -1;

                                    // Random2 picks the axis: values up to 33 step along x, up to
                                    // 66 along y, otherwise along z. The bud is written only if
                                    // that neighbour is Null or already jumping cancer, and on the
                                    // level named Lev11 no bud is written.
                                    int axis = GDUtils.Random2();

                                    if (game.Level.Name != "Lev11")
                                    {
                                        if (axis <= 33)
                                        {
                                            fcl->x += xDir;
                                            if (fastCells[fcl->x][fcl->y][fcl->z].cellType == (int)CellTypes.Null || fastCells[fcl->x][fcl->y][fcl->z].cellType == (int)CellTypes.JumpingCancer)
                                            {
                                                age = (int)
                                                    (GDUtils.Random() * 20) +
                                                    600;

                                                fcl->cellModifier = age;
                                                fcl->color = JumpingCancer.GetBudColor(age);
                                                gameModel.WriteCell(fcl, uberCells[fcl->x][fcl->y][fcl->z], auto_rule);
                                            }
                                        }
                                        else if (axis <= 66)
                                        {
                                            fcl->y += yDir;
                                            if (fastCells[fcl->x][fcl->y][fcl->z].cellType == (int)CellTypes.Null || fastCells[fcl->x][fcl->y][fcl->z].cellType == (int)CellTypes.JumpingCancer)
                                            {
                                                age = (int)
                                                    (GDUtils.Random() * 20) +
                                                    600;

                                                fcl->cellModifier = age;
                                                fcl->color = JumpingCancer.GetBudColor(age);
                                                gameModel.WriteCell(fcl, uberCells[fcl->x][fcl->y][fcl->z], auto_rule);
                                            }
                                        }
                                        else
                                        {
                                            fcl->z += zDir;
                                            age = (int)
                                                (GDUtils.Random() * 20) +
                                                600;

                                            if (fastCells[fcl->x][fcl->y][fcl->z].cellType == (int)CellTypes.Null || fastCells[fcl->x][fcl->y][fcl->z].cellType == (int)CellTypes.JumpingCancer)
                                            {

                                                fcl->cellModifier = age;
                                                fcl->color = JumpingCancer.GetBudColor(age);
                                                gameModel.WriteCell(fcl, uberCells[fcl->x][fcl->y][fcl->z], auto_rule);
                                            }


                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Hide finds sproutDoneMessageSent already true here, so the done message is not
                // sent twice.
                Hide();
            }
        }
    }
}
