/*
 * Drives an enemy nanite that grows a three-segment circuit "jig" in the reactor and then runs a
 * pulse back and forth along circuit wires. GrowAJig animates the jig through the prebuilt
 * jigScript, while DrawAJig writes the same wires instantly. Both use FillInArgs to supply random
 * defaults. When a jig finishes, PopulateJig or PopulateJigFromTo starts pulseScript, which moves
 * the collider along one segment. Each time the pulse ends, a PulseScriptDone message sets
 * nextPulsePending, and Process then calls NextPulse to choose the next wire. Collisions with
 * Melting or Blocked circuit cells arrive as EnemyNaniteCollided. They lead either to a two-step
 * delayed BounceBack, which reverses to the nearest marker, or to Hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameOfDeath;
using SimpleEngine;

namespace CellLib
{
    /// <summary>
    /// The nanite is a streaker, so its moving collider leaves a trail of cells behind it. The
    /// trail's cell type, state and colour are switched between jig mode and pulse mode by the two
    /// Configure methods.
    /// </summary>
    public class CellEnemyNanite : GDColliderStreaker
    {
        private const int PulseColor = unchecked((int)0xFFFF0000);
        private const int JigColor = 0x40FF0000;

        /// <summary>
        /// Multiplies orientation[0] to give the collider velocity when State becomes Growing.
        /// Setting State to Frozen sets this to 0, so a later Growing gives zero velocity until it
        /// is set again.
        /// </summary>
        public float speed = 4;

        /// <summary>
        /// Added to SECore.now to set nextTurnTime in Initialize and Show.
        /// </summary>
        public int DecisionDelay = 1000;
        private int counter;

        /// <summary>
        /// This nanite's current state.
        /// </summary>
        protected CellEnemyNaniteState state;
        /// <summary>
        /// Setting State has side effects on the collider and the streaker, not just the field.
        /// Direction must already be set, because Growing reads orientation[0].
        /// </summary>
        public CellEnemyNaniteState State
        {
            get { return state; }
            set
            {
                state = value;

                switch (state)
                {
                    case CellEnemyNaniteState.Growing:

                        // move the collider
                        (collider as GDBrushMover).Velocity = speed * orientation[0];

                        // Start Streaker if needed
                        if (game.processHost.Processables.Contains(collider) && !game.processHostLast.Processables.Contains(streaker))
                            game.processHostLast.Add(streaker);

                        break;

                    case CellEnemyNaniteState.Frozen:

                        // stop the nanite
                        speed = 0;

                        // stop the collider
                        (collider as GDBrushMover).Velocity = Vector3.Zero;

                        // Stop the streaker if needed.
                        if (game.processHost.Processables.Contains(collider) && game.processHostLast.Processables.Contains(streaker))
                            game.processHostLast.Remove(streaker);

                        break;

                    // Fertilizing changes only the field. PopulateJig, PopulateJigFromTo and the
                    // pulse code set it before starting pulseScript.
                    case CellEnemyNaniteState.Fertilizing:
                        break;
                }
            }
        }

        /// <summary>
        /// This nanite's current direction.
        /// </summary>
        protected GDDirection direction;
        /// <summary>
        /// The setter also recomputes orientation from GDUtils.GetOrientation, so code that depends
        /// on orientation must set Direction and not the field directly. The Rotate methods do
        /// this.
        /// </summary>
        public GDDirection Direction
        {
            get { return direction; }
            set 
            { 
                direction = value;
                orientation = GDUtils.GetOrientation(value);
            }
        }

        /// <summary>
        /// This nanite vector3 orientation translations.
        /// </summary>
        protected Vector3[] orientation;
        /// <summary>
        /// Set when a delayed BounceBack has been queued and cleared when BounceBack runs or the
        /// nanite is shown or hidden. While it is set, further collisions and PulseScriptDone are
        /// ignored.
        /// </summary>
        protected bool bounceBackPending;
        /// <summary>
        /// Both bounce messages are single reused instances. Only their position is rewritten
        /// before each delayed send.
        /// </summary>
        protected SEMessage bounceBackMessage;
        protected SEMessage bounceBackMessage2;

        /// <summary>
        /// jigScript holds the fixed step sequence built once by BuilStaticJigScript. pulseScript
        /// holds jigTweeners[0] only, so every pulse move works by rewriting that tweener's path
        /// and duration.
        /// </summary>
        public SEProcess jigScript = new SEProcess();
        public SEProcess pulseScript = new SEProcess();
        /// <summary>
        /// The jig script uses tweeners 0, 1 and 2 for its three segments. Tweener 0 is shared with
        /// pulseScript, so starting a pulse overwrites the first jig segment's path.
        /// </summary>
        public SETweenerPosition[] jigTweeners;

        /// <summary>
        /// Pulse duration per unit of distance. For example, a 20-cell move gives Duration = 20 ×
        /// 30 = 600.
        /// </summary>
        public float pulseSpeedFactor = 30f;
        /// <summary>
        /// Set by PulseScriptDone and consumed on the next Process call, which then calls
        /// NextPulse. It defers choosing the next pulse out of the message handler.
        /// </summary>
        protected bool nextPulsePending;

        /// <summary>
        /// Each sender carries a direction in message.args[0]. GrowAJigInternal fills it per
        /// segment, and PopulateJig reads it back for the last segment.
        /// </summary>
        public SEMessageSender[] jigDirectionMessages;

        /// <summary>
        /// NextPulse scans these six directions in this order and indexes them 0 to 5.
        /// </summary>
        public GDDirection[] directions = { GDDirection.Front, GDDirection.Back, GDDirection.Left, GDDirection.Right, GDDirection.Up, GDDirection.Down };

        private long nextTurnTime;

        /// <summary>
        /// Count of segments in the last grown jig, set to 3 by GrowAJigInternal. PopulateJig uses
        /// numLastJigSegments - 1 to find the final segment, so this must be set before PopulateJig
        /// runs.
        /// </summary>
        public int numLastJigSegments;

        /// <summary>
        /// These are scratch buffers for NextPulse candidates: cell, integer position and direction
        /// share the same index. They are reused on every call to avoid allocation, with room for
        /// 120 candidates.
        /// </summary>
        private GDCell[] cellList = new GDCell[120];
        private GDVector3Int[] positionsIntList = new GDVector3Int[120];
        private GDDirection[] directionList = new GDDirection[120];
        /// <summary>
        /// Only circuit cells in one of these states carry a pulse. Other states end the run in
        /// NextPulse.
        /// </summary>
        private int pulsableMask = (int)CircuitStates.Normal | (int)CircuitStates.Blocked | (int)CircuitStates.Melting | (int)CircuitStates.Fading;

        /// <summary>
        /// Wraps PopulateJig so it can be the last step of jigScript. The pulse then starts
        /// automatically when the grown jig is complete.
        /// </summary>
        public SEDelegator populateJigDelegator;

        /// <summary>
        /// writeMarkerMessages[0] to [3] hold the start, turn, final-turn and final-destination
        /// positions set by GrowAJigInternal.
        /// </summary>
        public SEMessageSender[] writeMarkerMessages;
        public SEMessageSender[] writeSpikeMessages;

        /// <summary>
        /// Index 0 belongs to the spike on the first wire and index 1 to the spike on the third
        /// wire. Each spikeOrientations entry holds the spike's facing in [0] and the wire
        /// direction in [1].
        /// </summary>
        public Vector3[] spikePositions;
        public GDDirection[] spikeDirections;
        public Vector3[][] spikeOrientations;

        /// <summary>
        /// Maps each direction to a unit Vector3. It turns a spike's GDDirection into the facing
        /// vector passed to SpawnSpike.
        /// </summary>
        public Dictionary<GDDirection, Vector3> facings;


        public CellEnemyNanite(GDGame _game, int[, ,] _cells, GDBrushModelDynamic _parentModel)
            : base(_game, _cells, _parentModel) { }

        public CellEnemyNanite(GDGame _game, int[, ,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
            : base(_game, _cells, _parentModel, _parentView) { }

        public CellEnemyNanite(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel)
            : base(_game, _model, _parentModel) { }

        public CellEnemyNanite(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
            : base(_game, _model, _parentModel, _parentView) { }

        #region GDGameEntity Overrides
        /// <summary>
        /// Initialize sets Direction before State because the Growing branch reads orientation[0].
        /// It then replaces the base collider, so the listener must be moved from the old collider
        /// to the new one.
        /// </summary>
        protected override void Initialize(GDBrushModelDynamic _parentModel)
        {
            base.Initialize(_parentModel);

            view.RenderOperation = GDRenderOperation.Copy;
            Direction = GDDirection.Front;
            nextTurnTime = SECore.now + DecisionDelay;
            State = CellEnemyNaniteState.Growing;
            AutoRemove = false;

            // This is removed before the collider is replaced so that the old collider no longer
            // reports to this nanite.
            collider.Listeners.Remove(this);

            // The replacement collider reacts only to Circuit cells in the Blocked or Melting
            // state. It reports those hits as EnemyNaniteCollided, which MessageReceived handles.
            GDBrushColliderComplex col = game.CreateBrushColliderComplex(model, parentModel) as GDBrushColliderComplex;
            collider = col;
            collider.Listeners.Add(this);
            col.CollisionMask = (int)CellTypes.Circuit;
            col.CollideWithState = true;
            col.StateCollisionMask = (int)CircuitStates.Blocked | (int)CircuitStates.Melting;
            col.CollideMessage = "EnemyNaniteCollided";
            // With AutoTerminate off, the collider keeps running after a collision, and the bounce
            // or hide logic decides what happens next.
            col.AutoTerminate = false;

            streaker.CellType = (int)CellTypes.Circuit;
            streaker.CellState = (int)CircuitStates.Fading;
            streaker.Color = PulseColor;
            streaker.ShouldClipToReactionArea = true;
            streaker.OverwriteCells = true;
            streaker.OverwriteMask = 1982;
            // ShouldClipToReactionArea with this region keeps the trail inside the reactor's
            // reaction area.
            streaker.ReactionArea = new GDRegion(game.gameReactor.reactor.ReactionAreaStart, game.gameReactor.reactor.ReactionAreaEnd);

            bounceBackMessage = new SEMessage();
            bounceBackMessage.name = "BounceBack";
            bounceBackMessage.position = Vector3.Zero;
            bounceBackMessage2 = new SEMessage();
            bounceBackMessage2.name = "BounceBack2";
            bounceBackMessage2.position = Vector3.Zero;

            // The tweeners move the collider itself. ProcessTargetImmediately is set on each one.
            jigTweeners = new SETweenerPosition[10];
            for (int i = 0; i < 10; i++)
            {
                jigTweeners[i] = new SETweenerPosition(collider);
                jigTweeners[i].ProcessTargetImmediately = true;
            }

            jigDirectionMessages = new SEMessageSender[10];
            for (int i = 0; i < 10; i++)
            {
                // The Front default is overwritten per segment by GrowAJigInternal before the
                // script runs.
                jigDirectionMessages[i] = new SEMessageSender(this, "SetDirection", GDDirection.Front);
            }
            writeMarkerMessages = new SEMessageSender[10];
            for (int i = 0; i < 10; i++)
            {
                writeMarkerMessages[i] = new SEMessageSender(this, "WriteMarker");
                // The marker message needs no args beyond a placeholder. Its target cell comes
                // from message.position, which GrowAJigInternal sets.
                writeMarkerMessages[i].message.args = new object[] { 0 };
            }
            writeSpikeMessages = new SEMessageSender[10];
            spikePositions = new Vector3[10];
            spikeDirections = new GDDirection[10];
            spikeOrientations = new Vector3[10][];
            for (int i = 0; i < 10; i++)
            {
                // Each spike sender carries its own index in args, which the WriteSpike handler
                // uses to look up spikePositions and spikeOrientations.
                writeSpikeMessages[i] = new SEMessageSender(this, "WriteSpike", i);
                spikePositions[i] = Vector3.Zero;
                spikeDirections[i] = GDDirection.Front;
                spikeOrientations[i] = new Vector3[2];
            }

            populateJigDelegator = new SEDelegator(o => PopulateJig());

            // The jig script is built once here. Later jigs only change the data inside the shared
            // senders and tweeners, not the script's structure.
            BuilStaticJigScript();

            pulseScript.Name = "PulseScript";
            pulseScript.DoneMessage = "PulseScriptDone";
            // Listening to pulseScript is what delivers PulseScriptDone back to MessageReceived,
            // which closes the pulse loop.
            pulseScript.Listeners.Add(this);
            pulseScript.EndAllWhenInterrupted = false;

            // pulseScript's single step is jigTweeners[0]. Every pulse move rewrites that tweener
            // and re-adds the script.
            pulseScript.Add(jigTweeners[0]);
            facings = new Dictionary<GDDirection, Vector3>();
            facings.Add(GDDirection.Front, Vector3.UnitZ);
            facings.Add(GDDirection.Back, -Vector3.UnitZ);
            facings.Add(GDDirection.Right, Vector3.UnitX);
            facings.Add(GDDirection.Left, -Vector3.UnitX);
            facings.Add(GDDirection.Up, Vector3.UnitY);
            facings.Add(GDDirection.Down, -Vector3.UnitY);

        }

        /// <summary>
        /// Show resets both pending flags so that a reused nanite does not carry a stale bounce or
        /// pulse over from a previous life.
        /// </summary>
        public override void Show()
        {
            base.Show();

            nextTurnTime = SECore.now + DecisionDelay;

            nextPulsePending = false;
            bounceBackPending = false;

            game.processHost.Add(this);

            game.processHostLast.Add(streaker);
        }

        /// <summary>
        /// Hide removes the nanite, streaker, pulse and jig scripts, and collider from their hosts
        /// and ends every tweener. Each removal is guarded by Contains where the item may be
        /// absent.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            bounceBackPending = false;
            nextPulsePending = false;

            game.processHost.Remove(this);

            game.processHostLast.Remove(streaker);
            if (game.processHostLast.Processables.Contains(pulseScript))
                game.processHostLast.Remove(pulseScript);
            if (game.processHost.Processables.Contains(jigScript))
                game.processHost.Remove(jigScript);

            foreach (SETweener t in jigTweeners)
            {
                t.End();
            }

            if (game.processHost.Processables.Contains(collider))
                game.processHost.Remove(collider);
        }

        #endregion

        /// <summary>
        /// Integer counterpart of the facings dictionary, used to step through grid cells in
        /// NextPulse and BounceBack. Unknown values fall back to Front (0,0,1).
        /// </summary>
        public GDVector3Int GetFacing(GDDirection d)
        {
            switch (d)
            {
                case GDDirection.Front:
                    return new GDVector3Int(0, 0, 1);
                case GDDirection.Back:
                    return new GDVector3Int(0, 0, -1);
                case GDDirection.Right:
                    return new GDVector3Int(1, 0, 0);
                case GDDirection.Left:
                    return new GDVector3Int(-1, 0, 0);
                case GDDirection.Up:
                    return new GDVector3Int(0, 1, 0);
                case GDDirection.Down:
                    return new GDVector3Int(0, -1, 0);
                default:
                    return new GDVector3Int(0, 0, 1);
            }
        }

        /// <summary>
        /// Pulse mode leaves a Fading trail in PulseColor. The pulse-mode check elsewhere tests for
        /// Fading to see whether this mode is already active.
        /// </summary>
        public void ConfigureStreakerForPulse()
        {
            streaker.CellType = (int)CellTypes.Circuit;
            streaker.CellState = (int)CircuitStates.Fading;
            streaker.Color = PulseColor;
        }

        /// <summary>
        /// Jig mode leaves Structure-state circuit cells in JigColor while a jig segment is being
        /// grown.
        /// </summary>
        public void ConfigureStreakerForJig()
        {
            streaker.CellType = (int)CellTypes.Circuit;
            streaker.CellState = (int)CircuitStates.Structure;
            streaker.Color = JigColor;
        }

        /// <summary>
        /// This is the animated path: FillInArgs fills any missing fields, then jigScript grows the
        /// three segments over time.
        /// </summary>
        public void GrowAJig(EnemyNaniteJigArgs args)
        {
            args = FillInArgs(args);

            GrowAJigInternal(args);
        }

        /// <summary>
        /// This is the instant path: FillInArgs fills any missing fields, then the wires are
        /// written immediately. populate chooses whether a pulse starts afterwards.
        /// </summary>
        public void DrawAJig(EnemyNaniteJigArgs args, bool populate)
        {
            args = FillInArgs(args);

            DrawAJigInternal(args, populate);
        }

        /// <summary>
        /// Zero or default fields in args are treated as "choose for me" and replaced with random
        /// values. Fields the caller supplied are kept. If the reaction area is too small for the
        /// jig, the method returns early with startPos still unset and the later defaults not
        /// applied.
        /// </summary>
        public EnemyNaniteJigArgs FillInArgs(EnemyNaniteJigArgs args)
        {
            if (args.jigLength == 0)
            {
                // A zero length becomes 5 plus a random amount from GDUtils.Random(6).
                args.jigLength = 5 + GDUtils.Random(6);
            }
            // A negative length is made positive, so the later placement arithmetic works with a
            // non-negative length.
            args.jigLength = Math.Abs(args.jigLength);

            if (args.startOrientation == Vector3.Zero)
            {
                args.startOrientation = GetRandomOrientation();
            }

            if (args.startPos == Vector3.Zero)
            {
                float x = 0;
                float y = 0;
                float z = 0;
                GDIndex RAStart = game.gameReactor.reactor.ReactionAreaStart;
                GDIndex RAEnd = game.gameReactor.reactor.ReactionAreaEnd;

                // The start point is kept away from the walls by twice the jig length plus 4. For
                // jigLength 5 this gives 14, so a 40-wide area leaves widthi = 26 for the random
                // offset.
                int safeDistance = (args.jigLength * 2) + 4;

                int widthi = RAEnd.X - RAStart.X - safeDistance;
                int heighti = RAEnd.Y - RAStart.Y - safeDistance;
                int depthi = RAEnd.Z - RAStart.Z - safeDistance;
                if (widthi < 1 || heighti < 1 || depthi < 1) { return args; }


                // The start is placed 2 cells inside the wall the jig grows away from. The other
                // two coordinates get length + 2 plus a random offset. For example, Front (+Z)
                // starts at RAStart.Z + 2, and Back starts at RAEnd.Z - 2.
                switch (GetDirection(args.startOrientation))
                {
                    case GDDirection.Front:

                        x = RAStart.X + args.jigLength + 2 + GDUtils.Random(widthi);
                        y = RAStart.Y + args.jigLength + 2 + GDUtils.Random(heighti);
                        z = RAStart.Z + 2;
                        break;
                    case GDDirection.Back:

                        x = RAStart.X + args.jigLength + 2 + GDUtils.Random(widthi);
                        y = RAStart.Y + args.jigLength + 2 + GDUtils.Random(heighti);
                        z = RAEnd.Z - 2;
                        break;
                    case GDDirection.Right:

                        z = RAStart.Z + args.jigLength + 2 + GDUtils.Random(depthi);
                        y = RAStart.Y + args.jigLength + 2 + GDUtils.Random(heighti);
                        x = RAStart.X + 2;
                        break;
                    case GDDirection.Left:

                        z = RAStart.Z + args.jigLength + 2 + GDUtils.Random(depthi);
                        y = RAStart.Y + args.jigLength + 2 + GDUtils.Random(heighti);
                        x = RAEnd.X - 2;
                        break;
                    case GDDirection.Up:

                        x = RAStart.X + args.jigLength + 2 + GDUtils.Random(widthi);
                        z = RAStart.Z + args.jigLength + 2 + GDUtils.Random(depthi);
                        y = RAStart.Y + 2;
                        break;
                    case GDDirection.Down:

                        x = RAStart.X + args.jigLength + 2 + GDUtils.Random(widthi);
                        z = RAStart.Z + args.jigLength + 2 + GDUtils.Random(depthi);
                        y = RAEnd.Y - 2;
                        break;
                }

                args.startPos = new Vector3(x, y, z);
            }

            if (args.turnOrientation == Vector3.Zero)
            {
                // The turn is chosen perpendicular to the start orientation by GetRandomTurn.
                args.turnOrientation = GetRandomTurn(args.startOrientation);
            }

            if (args.turnLocation <= 0)
            {
                // turnLocation is a fraction of the first segment's length, measured from the
                // start. It is at least 0.3 plus a random term scaled by the board size.
                args.turnLocation =
                    0.3f + GDUtils.Random() / (game.BoardSize[0] * 3f);
            }
            // Each spike is added only when the random roll is below 60. Its position is a
            // fraction, 0.3 or more, along its wire, and its direction is perpendicular to the
            // start orientation.
            if (args.spikeOnWire1Location == 0 && GDUtils.Random() < 60)
            {
                args.spikeOnWire1Location = 0.3f + ((GDUtils.Random() / 300f));
                args.spikeOnWire1Direction = GetDirection(GetRandomTurn(args.startOrientation));
            }
            if (args.spikeOnWire2Location == 0 && GDUtils.Random2() < 60)
            {
                args.spikeOnWire2Location = 0.3f + ((GDUtils.Random() / 300f));
                args.spikeOnWire2Direction = GetDirection(GetRandomTurn(args.startOrientation));
            }
            return args;
        }

        /// <summary>
        /// The script grows segment 0, writes the start and turn markers plus spike 0, grows
        /// segment 1, grows segment 2, and writes the end marker plus spike 1. A sound is played
        /// before each segment.
        /// </summary>
        protected void BuilStaticJigScript()
        {
            jigScript.Add(new SEDelegator(o => { game.audioManager.Play("CircuitDrawStart"); }));
            jigScript.Add(jigDirectionMessages[0]);
            jigScript.Add(jigTweeners[0]);
            jigScript.Add(writeMarkerMessages[0]);
            jigScript.Add(writeSpikeMessages[0]);
            jigScript.Add(writeMarkerMessages[1]);
            jigScript.Add(jigDirectionMessages[1]);
            jigScript.Add(new SEDelegator(o => { game.audioManager.Play("CircuitDrawStart"); }));
            jigScript.Add(jigTweeners[1]);
            jigScript.Add(writeMarkerMessages[2]);
            jigScript.Add(jigDirectionMessages[2]);
            jigScript.Add(new SEDelegator(o => { game.audioManager.Play("CircuitDrawStart"); }));
            jigScript.Add(jigTweeners[2]);
            jigScript.Add(writeMarkerMessages[3]);
            jigScript.Add(writeSpikeMessages[1]);
            // The pause plus the rewrite of the corner markers makes the Joint markers stick
            // after the streaker has passed over them.
            jigScript.Add(new SEPauser(100));
            jigScript.Add(writeMarkerMessages[0]);
            jigScript.Add(writeMarkerMessages[1]);
            jigScript.Add(writeMarkerMessages[2]);
            jigScript.Add(writeMarkerMessages[3]);
            jigScript.Add(writeMarkerMessages[0]);
            jigScript.Add(writeMarkerMessages[1]);
            jigScript.Add(writeMarkerMessages[2]);
            jigScript.Add(writeMarkerMessages[3]);
            // This last step hands the finished jig over to the pulse loop through PopulateJig.
            jigScript.Add(populateJigDelegator);
        }

        /// <summary>
        /// GrowAJigInternal computes the jig's corner points and writes them into the shared
        /// tweeners and senders. It then starts jigScript. The first and third segments are
        /// parallel to startOrientation, and the middle segment is jigLength long along
        /// turnOrientation.
        /// </summary>
        protected void GrowAJigInternal(EnemyNaniteJigArgs args)
        {
            // Truncating to an integer and adding 0.4999 moves a point near the centre of its
            // cell. For example, 12.8 becomes 12.4999, which still maps back to cell 12.
            args.startPos = new Vector3((int)args.startPos.X + 0.4999f, (int)args.startPos.Y + 0.4999f, (int)args.startPos.Z + 0.4999f);
            // The start is clamped to stay at least one cell inside the reaction area.
            args.startPos = Vector3.Clamp(args.startPos, (Vector3)game.gameReactor.reactor.ReactionAreaStart + (Vector3)new GDIndex(1, 1, 1), (Vector3)game.gameReactor.reactor.ReactionAreaEnd - (Vector3)new GDIndex(1, 1, 1));
            streaker.DontFollowLast();

            // set position
            (collider as GDBrushMover).Position = args.startPos;

            streaker.DontFollowLast();

            // set orientation
            Direction = GetDirection(args.startOrientation);

            ConfigureStreakerForJig();


            // A point 1000 units ahead, clamped 5 cells inside the area, is effectively the inner
            // wall in the growth direction. For example, starting at z 2.4999 heading +Z in an
            // area ending at 64 gives z 59.
            var destPos = args.startPos + (args.startOrientation * 1000f);

            destPos = Vector3.Clamp(destPos, (Vector3)game.gameReactor.reactor.ReactionAreaStart + (Vector3)new GDIndex(5, 5, 5), (Vector3)game.gameReactor.reactor.ReactionAreaEnd - (Vector3)new GDIndex(5, 5, 5));

            var outwardVector = destPos - args.startPos;
            var distanceToTravel = outwardVector.Length();

            var turnPosition = args.turnPosition;
            if (turnPosition == Vector3.Zero)
            {
                // With turnLocation 0.3 and a travel distance of about 56.5, the turn lands about
                // 17 cells from the start. It is then snapped to a cell centre.
                turnPosition = args.startPos + (args.startOrientation * (args.turnLocation * distanceToTravel));
            }
            turnPosition = new Vector3((int)turnPosition.X + 0.4999f, (int)turnPosition.Y + 0.4999f, (int)turnPosition.Z + 0.4999f);

            var turnVector = args.turnOrientation * (float)args.jigLength;
            var finalTurnPosition = turnPosition + turnVector;
            // The third segment ends the same turn offset away from destPos, so it runs parallel
            // to the first segment.
            var finalDestination = destPos + turnVector;

            if (SECore.ProcessHost.Processables.Contains(jigScript))
            {
                // A jig already in progress is ended before its shared tweeners and senders are
                // reconfigured. EndCurrentScript also makes sure the collider and streaker are
                // registered.
                EndCurrentScript();
            }

            ((SETweenerVector3)jigTweeners[0]).Path.Start = args.startPos;
            ((SETweenerVector3)jigTweeners[0]).Path.End = turnPosition;
            // Durations are 1500 for each long segment and 500 for the short turn segment.
            jigTweeners[0].Duration = 1500;

            // Each segment's direction is derived from its own path vector. SetDirection applies
            // it just before that segment's tweener runs.
            jigDirectionMessages[0].message.args[0] = GetDirection(((SETweenerVector3)jigTweeners[0]).Path.End - ((SETweenerVector3)jigTweeners[0]).Path.Start);

            writeMarkerMessages[0].message.position = args.startPos;
            if (args.spikeOnWire1Location > 0)
            {
                var outwardVector2 = turnPosition - args.startPos;
                var distanceToTravel2 = outwardVector2.Length();
                // The spike sits spikeOnWire1Location of the way along the first segment. With 0.3
                // on a 17-cell segment, that is about 5 cells from the start.
                var spikeStart = args.startPos + (args.startOrientation * (args.spikeOnWire1Location * distanceToTravel2));
                spikePositions[0] = spikeStart;
                spikeOrientations[0][0] = facings[args.spikeOnWire1Direction];
                spikeOrientations[0][1] = args.startOrientation;
                writeSpikeMessages[0].Name = "WriteSpike";
            }
            else writeSpikeMessages[0].Name = "Oogabooga";

            ((SETweenerVector3)jigTweeners[1]).Path.Start = turnPosition;
            ((SETweenerVector3)jigTweeners[1]).Path.End = finalTurnPosition;
            jigTweeners[1].Duration = 500;

            writeMarkerMessages[1].message.position = turnPosition;
            jigDirectionMessages[1].message.args[0] = GetDirection(((SETweenerVector3)jigTweeners[1]).Path.End - ((SETweenerVector3)jigTweeners[1]).Path.Start);

            ((SETweenerVector3)jigTweeners[2]).Path.Start = finalTurnPosition;
            ((SETweenerVector3)jigTweeners[2]).Path.End = finalDestination;
            jigTweeners[2].Duration = 1500;

            writeMarkerMessages[2].message.position = finalTurnPosition;
            jigDirectionMessages[2].message.args[0] = GetDirection(((SETweenerVector3)jigTweeners[2]).Path.End - ((SETweenerVector3)jigTweeners[2]).Path.Start);

            writeMarkerMessages[3].message.position = finalDestination;
            if (args.spikeOnWire2Location > 0)
            {
                var distanceToTravel2 = (finalDestination - finalTurnPosition).Length();
                // The second spike is measured along the third segment, from finalTurnPosition in
                // the start orientation.
                var spikeStart = finalTurnPosition + (args.startOrientation * (args.spikeOnWire2Location * distanceToTravel2));

                spikePositions[1] = spikeStart;
                spikeOrientations[1][0] = facings[args.spikeOnWire2Direction];
                spikeOrientations[1][1] = args.startOrientation;
                writeSpikeMessages[1].Name = "WriteSpike";
            }
            else writeSpikeMessages[1].Name = "Oogabooga";

            SECore.ProcessHost.Add(jigScript);
            // PopulateJig relies on this count to find the last segment's tweener and direction
            // sender.
            numLastJigSegments = 3;
        }

        /// <summary>
        /// DrawAJigInternal produces the same geometry as GrowAJigInternal, but writes the cells at
        /// once and leaves the collider at finalDestination. Here destPos is clamped only 1 cell
        /// inside the area and is snapped to a cell centre before the distances are taken.
        /// </summary>
        protected void DrawAJigInternal(EnemyNaniteJigArgs args, bool populate)
        {

            args.startPos = new Vector3((int)args.startPos.X + 0.4999f, (int)args.startPos.Y + 0.4999f, (int)args.startPos.Z + 0.4999f);
            args.startPos = Vector3.Clamp(args.startPos, (Vector3)game.gameReactor.reactor.ReactionAreaStart + (Vector3)new GDIndex(1, 1, 1), (Vector3)game.gameReactor.reactor.ReactionAreaEnd - (Vector3)new GDIndex(1, 1, 1));

            var destPos = args.startPos + (args.startOrientation * 1000f);

            destPos = Vector3.Clamp(destPos, (Vector3)game.gameReactor.reactor.ReactionAreaStart + (Vector3)new GDIndex(1, 1, 1), (Vector3)game.gameReactor.reactor.ReactionAreaEnd - (Vector3)new GDIndex(1, 1, 1));
            destPos = new Vector3((int)destPos.X + 0.4999f, (int)destPos.Y + 0.4999f, (int)destPos.Z + 0.4999f);

            var outwardVector = destPos - args.startPos;
            var distanceToTravel = outwardVector.Length();

            var turnPosition = args.turnPosition;
            if (turnPosition == Vector3.Zero)
            {
                turnPosition = args.startPos + (args.startOrientation * (args.turnLocation * distanceToTravel));
            }
            turnPosition = new Vector3((int)turnPosition.X + 0.4999f, (int)turnPosition.Y + 0.4999f, (int)turnPosition.Z + 0.4999f);

            var turnVector = args.turnOrientation * (float)args.jigLength;
            var finalTurnPosition = turnPosition + turnVector;
            var finalDestination = destPos + turnVector;
            // The wires are drawn in path order. The second wire rewrites its start cell, which is
            // the first wire's end, so every corner ends up as a Joint.
            DrawWire(args.startPos, turnPosition);
            DrawWire(turnPosition, finalTurnPosition);
            DrawWire(finalTurnPosition, finalDestination);
            // The four corner cells are rewritten with the Joint modifier. NextPulse and
            // BounceBack treat a circuit cell whose modifier is at least Joint as a stopping
            // point.
            GDUtils.gameReactor.model.WriteCellInstant(new GDVector3Int(finalDestination), (int)CellTypes.Circuit, (int)CircuitStates.Normal, (int)CircuitModifiers.Joint, JigColor);
            GDUtils.gameReactor.model.WriteCellInstant(new GDVector3Int(finalTurnPosition), (int)CellTypes.Circuit, (int)CircuitStates.Normal, (int)CircuitModifiers.Joint, JigColor);
            GDUtils.gameReactor.model.WriteCellInstant(new GDVector3Int(turnPosition), (int)CellTypes.Circuit, (int)CircuitStates.Normal, (int)CircuitModifiers.Joint, JigColor);
            GDUtils.gameReactor.model.WriteCellInstant(new GDVector3Int(args.startPos), (int)CellTypes.Circuit, (int)CircuitStates.Normal, (int)CircuitModifiers.Joint, JigColor);
            if (args.spikeOnWire1Location > 0)
            {
                var distanceToTravel2 = (turnPosition - args.startPos).Length();
                var spikeStart = args.startPos + (args.startOrientation * (args.spikeOnWire1Location * distanceToTravel2));

                spikePositions[0] = spikeStart;
                spikeOrientations[0][0] = facings[args.spikeOnWire1Direction];
                spikeOrientations[0][1] = args.startOrientation;
                writeSpikeMessages[0].Name = "WriteSpike";
                // Spike spawning is still sent through a WriteSpike message on processHost and not
                // called directly.
                game.processHost.Add(writeSpikeMessages[0]);
            }
            if (args.spikeOnWire2Location > 0)
            {
                var distanceToTravel2 = (finalDestination - finalTurnPosition).Length();
                var spikeStart = finalTurnPosition + (args.startOrientation * (args.spikeOnWire2Location * distanceToTravel2));

                spikePositions[1] = spikeStart;
                spikeOrientations[1][0] = facings[args.spikeOnWire2Direction];
                spikeOrientations[1][1] = args.startOrientation;
                writeSpikeMessages[1].Name = "WriteSpike";
                game.processHost.Add(writeSpikeMessages[1]);
            }
            // set position
            (collider as GDBrushMover).Position = finalDestination;

            streaker.DontFollowLast();

            if (populate)
            {
                // The pulse starts at the jig's far end and heads back along the third segment
                // toward finalTurnPosition.
                PopulateJigFromTo(finalDestination, finalTurnPosition);
            }
        }

        /// <summary>
        /// The walk takes unit steps along the normalized direction until the rounded cursor equals
        /// the end cell. This only lands on the end when the wire is axis-aligned. The two end
        /// cells are written last so they carry the Joint modifier.
        /// </summary>
        public void DrawWire(Vector3 start, Vector3 end)
        {
            var piece = end - start;
            piece.Normalize();
            var cursor = start;
            var intCursor = new GDVector3Int(cursor);

            var intStart = new GDVector3Int(start);
            var intEnd = new GDVector3Int(end);

            // The loop writes every cell from start up to, but not including, the end cell. Both
            // ends are then written with the Joint modifier.
            while (intCursor != intEnd)
            {
                GDUtils.gameReactor.model.WriteCellInstant(intCursor, (int)CellTypes.Circuit, (int)CircuitStates.Normal, 0, JigColor);
                cursor += piece;
                intCursor = new GDVector3Int(cursor);
            }
            GDUtils.gameReactor.model.WriteCellInstant(intStart, (int)CellTypes.Circuit, (int)CircuitStates.Normal, (int)CircuitModifiers.Joint, JigColor);
            GDUtils.gameReactor.model.WriteCellInstant(intEnd, (int)CellTypes.Circuit, (int)CircuitStates.Normal, (int)CircuitModifiers.Joint, JigColor);
        }

        /// <summary>
        /// PopulateJig starts the pulse by reversing the last grown segment. It begins at that
        /// segment's end and heads back to its start, using the opposite of the direction stored in
        /// that segment's sender.
        /// </summary>
        public void PopulateJig()
        {
            State = CellEnemyNaniteState.Fertilizing;


            if (game.processHostLast.Processables.Contains(pulseScript))
            {
                // A running pulse is ended before tweener 0 is reused, so the old move does not
                // continue with new path data.
                pulseScript.End();
            }

            Direction = GetOppositeDirection((GDDirection)jigDirectionMessages[numLastJigSegments - 1].message.args[0]);
            var start = ((SETweenerVector3)jigTweeners[numLastJigSegments - 1]).Path.End;
            var dest = ((SETweenerVector3)jigTweeners[numLastJigSegments - 1]).Path.Start;
            ((SETweenerVector3)jigTweeners[0]).Path.Start = start;
            ((SETweenerVector3)jigTweeners[0]).Path.End = dest;
            ((SETweenerVector3)jigTweeners[0]).Duration = (long)(Vector3.Distance(dest, start) * pulseSpeedFactor);

            game.processHostLast.Add(pulseScript);
        }
        /// <summary>
        /// PopulateJigFromTo is like PopulateJig but works from explicit points. Direction comes
        /// from GetDirection(end - start), so the points should differ on a single axis.
        /// </summary>
        public void PopulateJigFromTo(Vector3 start, Vector3 end)
        {
            State = CellEnemyNaniteState.Fertilizing;

            if (game.processHostLast.Processables.Contains(pulseScript))
            {
                pulseScript.End();
            }

            Direction = GetDirection(end - start);
            ((SETweenerVector3)jigTweeners[0]).Path.Start = start;
            ((SETweenerVector3)jigTweeners[0]).Path.End = end;
            ((SETweenerVector3)jigTweeners[0]).Duration = (long)(Vector3.Distance(end, start) * pulseSpeedFactor);
            game.processHostLast.Add(pulseScript);
        }

        /// <summary>
        /// This looks in every direction except straight back along the current heading. In each
        /// one it follows the run of pulsable circuit cells. Every marker cell in the run is a
        /// candidate, and so is the last cell of any run longer than 5. One candidate is picked at
        /// random. If there are none, the pulse reverses to the previous start.
        /// </summary>
        public void NextPulse()
        {
            // NextPulse works from the collider position rounded to the nearest cell and steps
            // outward one cell at a time using integer facings.
            GDBrushModel m = game.gameReactor.model as GDBrushModel;
            GDDirection oppositeDirection = GetOppositeDirection(Direction);

            int posCount = 0;

            for (int i = 0; i < 6; i++)
            {
                if (directions[i] != oppositeDirection)
                {
                    GDVector3Int facing = GetFacing(directions[i]);
                    Vector3 colliderPos = (collider as GDBrushMover).Position;
                    GDVector3Int pos = new GDVector3Int((int)Math.Round(colliderPos.X), (int)Math.Round(colliderPos.Y), (int)Math.Round(colliderPos.Z)) + facing;
                    GDCell cell = m.CellAt(pos);

                    if (cell.cellType == (int)CellTypes.Circuit)
                    {
                        int numJigsInDir = 0;
                        // The run continues only through Circuit cells whose state is in
                        // pulsableMask. The first other cell ends the run, and pos is then one
                        // past the run's last cell.
                        while (cell.cellType == (int)CellTypes.Circuit && (cell.cellState & pulsableMask) != 0)
                        {
                            numJigsInDir++;
                            if (cell.cellModifier >= (int)CircuitModifiers.Joint)
                            {
                                cellList[posCount] = cell;
                                positionsIntList[posCount] = pos;
                                directionList[posCount] = directions[i];
                                posCount++;
                            }
                            pos += facing;
                            cell = m.CellAt(pos);
                        }

                        if (numJigsInDir > 5)
                        {
                            // pos - facing is the last cell of the run. It counts as a candidate
                            // only for runs of 6 or more cells, so long plain wires can be
                            // followed to their end. For example, a run of 8 cells with one Joint
                            // at its third cell gives two candidates.
                            cellList[posCount] = m.CellAt(pos - facing);
                            positionsIntList[posCount] = pos - facing;
                            directionList[posCount] = directions[i];
                            posCount++;
                        }
                    }
                }
            }

            if (posCount > 0)
            {
                // Every candidate has an equal chance of being picked through
                // GDUtils.Random(posCount).
                int i = GDUtils.Random(posCount);
                PulseTo(directionList[i], positionsIntList[i]);
            }
            else
            {
                // Path.Start still holds the start of the pulse that just finished, so this sends
                // the pulse back where it came from.
                PulseTo(GetOppositeDirection(Direction), ((SETweenerVector3)jigTweeners[0]).Path.Start);
            }
        }

        /// <summary>
        /// This walks back opposite the current heading along circuit cells. The first cell that is
        /// not Melting becomes the collider's new position. The walk stops at the first marker cell,
        /// and the pulse is sent on to that cell. If no marker is found, the nanite hides.
        /// </summary>
        public void BounceBack(Vector3 position)
        {
            // BounceBack clears the flag first, so collisions are accepted again once this bounce
            // has been handled.
            bounceBackPending = false;

            GDBrushModel m = game.gameReactor.model as GDBrushModel;
            GDCell dest = null;
            // Without a non-Melting cell on the walk, destPos keeps the collision position passed
            // in.
            GDVector3Int destPos = new GDVector3Int(position);
            bool foundPlug = false;
            GDDirection oppositeDirection = GetOppositeDirection(Direction);
            GDVector3Int facing = GetFacing(oppositeDirection);
            Vector3 colliderPos = (collider as GDBrushMover).Position;
            GDVector3Int pos = new GDVector3Int((int)Math.Round(colliderPos.X), (int)Math.Round(colliderPos.Y), (int)Math.Round(colliderPos.Z)) + facing;
            GDCell cell = m.CellAt(pos);

            if (cell.cellType == (int)CellTypes.Circuit)
            {
                // The walk continues only over Circuit cells of any state and breaks at the first
                // Joint cell. pos then points at that marker cell.
                while (cell.cellType == (int)CellTypes.Circuit)
                {
                    if (!foundPlug && cell.cellState != (int)CircuitStates.Melting)
                    {
                        foundPlug = true;
                        destPos = pos;
                    }
                    if (cell.cellModifier >= (int)CircuitModifiers.Joint)
                    {
                        dest = cell;
                        break;
                    }
                    pos += facing;
                    cell = m.CellAt(pos);
                }

            }
            if (dest != null)
            {
                (collider as GDBrushMover).Position = destPos;
                streaker.DontFollowLast();
                // The pulse continues from the first usable cell toward the marker, heading
                // opposite to the old direction.
                PulseTo(oppositeDirection, pos);
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// PulseTo is the single place a pulse move starts. It sets Direction, then tweens the
        /// collider from its current position to destPos through tweener 0 in pulseScript.
        /// </summary>
        public void PulseTo(GDDirection destDirection, Vector3 destPos)
        {
            Direction = destDirection;
            Vector3 start = (collider as GDBrushMover).Position;
            Vector3 dest = destPos;
            ((SETweenerVector3)jigTweeners[0]).Path.Start = start;
            ((SETweenerVector3)jigTweeners[0]).Path.End = dest;
            ((SETweenerVector3)jigTweeners[0]).Duration = (long)(Vector3.Distance(dest, start) * pulseSpeedFactor);
            game.processHostLast.Add(pulseScript);
        }

        /// <summary>
        /// EndCurrentScript stops an in-progress jig and puts the collider and streaker back on
        /// their hosts if the script had left them off. The guards avoid adding them twice.
        /// </summary>
        public void EndCurrentScript()
        {
            jigScript.End();

            if (!SECore.ProcessHost.Processables.Contains(collider))
            {
                SECore.ProcessHost.Add(collider);
            }
            if (!game.processHostLast.Processables.Contains(streaker))
            {
                game.processHostLast.Add(streaker);
            }
        }

        #region SEProcessable Overrides

        /// <summary>
        /// The pending-pulse step runs only while base.Process reports not done.
        /// </summary>
        public override bool Process(long now)
        {
            bool done = base.Process(now);
            if (done)
                return done;

            if (nextPulsePending)
            {
                nextPulsePending = false;
                // The trail switches to pulse mode unless it is already Fading or a jig is still
                // growing.
                if (streaker.CellState != (int)CircuitStates.Fading && !SECore.ProcessHost.Processables.Contains(jigScript))
                {
                    ConfigureStreakerForPulse();
                }
                NextPulse();
            }

            return done;
        }
        #endregion

        #region AI code
        /// <summary>
        /// Returns one of the six XNA axis vectors. In XNA, Forward is -Z and Backward is +Z, so
        /// GetDirection maps them to Back and Front.
        /// </summary>
        public Vector3 GetRandomOrientation()
        {
            switch (GDUtils.Random(6))
            {
                case 0:
                    return Vector3.Up;
                case 1:
                    return Vector3.Down;
                case 2:
                    return Vector3.Forward;
                case 3:
                    return Vector3.Backward;
                case 4:
                    return Vector3.Left;
                case 5:
                    return Vector3.Right;
                default:
                    return Vector3.Forward;
            }
        }

        /// <summary>
        /// GetRandomTurn picks one of the four axis vectors perpendicular to the facing's first
        /// non-zero axis. A zero facing takes the last branch and gets an X or Y turn.
        /// </summary>
        public Vector3 GetRandomTurn(Vector3 facing)
        {
            int rand = GDUtils.Random(4);
            if (facing.X != 0)
            {
                switch (rand)
                {
                    case 0:
                        return Vector3.Up;
                    case 1:
                        return Vector3.Down;
                    case 2:
                        return Vector3.Forward;
                    case 3:
                        return Vector3.Backward;
                }
            }
            else if (facing.Y != 0)
            {
                switch (rand)
                {
                    case 0:
                        return Vector3.Left;
                    case 1:
                        return Vector3.Right;
                    case 2:
                        return Vector3.Forward;
                    case 3:
                        return Vector3.Backward;
                }
            }
            else
            {
                switch (rand)
                {
                    case 0:
                        return Vector3.Up;
                    case 1:
                        return Vector3.Down;
                    case 2:
                        return Vector3.Left;
                    case 3:
                        return Vector3.Right;
                }
            }
            return facing;
        }

        /// <summary>
        /// The first non-zero axis wins, in X, Y, Z order, and a zero vector maps to Front.
        /// Diagonal vectors are reduced to their X direction.
        /// </summary>
        public GDDirection GetDirection(Vector3 facing)
        {
            if (facing.X != 0)
            {
                if (facing.X > 0)
                    return GDDirection.Right;
                return GDDirection.Left;
            }
            else if (facing.Y != 0)
            {
                if (facing.Y > 0)
                    return GDDirection.Up;
                return GDDirection.Down;
            }
            else if (facing.Z != 0)
            {
                if (facing.Z > 0)
                    return GDDirection.Front;
                return GDDirection.Back;
            }
            return GDDirection.Front;
        }

        /// <summary>
        /// Unknown values map to Front.
        /// </summary>
        public GDDirection GetOppositeDirection(GDDirection dir)
        {
            switch (dir)
            {
                case GDDirection.Front:
                    return GDDirection.Back;
                case GDDirection.Back:
                    return GDDirection.Front;
                case GDDirection.Left:
                    return GDDirection.Right;
                case GDDirection.Right:
                    return GDDirection.Left;
                case GDDirection.Up:
                    return GDDirection.Down;
                case GDDirection.Down:
                    return GDDirection.Up;
                default:
                    return GDDirection.Front;
            }
        }

        /// <summary>
        /// This uses a fixed lookup table and goes through the Direction property, so orientation
        /// is recomputed.
        /// </summary>
        public void RotateLeftAligned()
        {
            switch (direction)
            {
                case GDDirection.Front:
                    Direction = GDDirection.Right; break;
                case GDDirection.Back:
                    Direction = GDDirection.Left; break;
                case GDDirection.Left:
                    Direction = GDDirection.Front; break;
                case GDDirection.Right:
                    Direction = GDDirection.Back; break;
                case GDDirection.Up:
                    Direction = GDDirection.Right; break;
                case GDDirection.Down:
                    Direction = GDDirection.Left; break;
            }
        }

        public void RotateRightAligned()
        {
            switch (direction)
            {
                case GDDirection.Front:
                    Direction = GDDirection.Left; break;
                case GDDirection.Back:
                    Direction = GDDirection.Right; break;
                case GDDirection.Left:
                    Direction = GDDirection.Back; break;
                case GDDirection.Right:
                    Direction = GDDirection.Front; break;
                case GDDirection.Up:
                    Direction = GDDirection.Left; break;
                case GDDirection.Down:
                    Direction = GDDirection.Right; break;
            }
        }

        /// <summary>
        /// Any horizontal direction becomes Up. Up becomes Back and Down becomes Front.
        /// </summary>
        public void RotateUpAligned()
        {
            switch (direction)
            {
                case GDDirection.Front:
                    Direction = GDDirection.Up; break;
                case GDDirection.Back:
                    Direction = GDDirection.Up; break;
                case GDDirection.Left:
                    Direction = GDDirection.Up; break;
                case GDDirection.Right:
                    Direction = GDDirection.Up; break;
                case GDDirection.Up:
                    Direction = GDDirection.Back; break;
                case GDDirection.Down:
                    Direction = GDDirection.Front; break;
            }
        }

        /// <summary>
        /// Any horizontal direction becomes Down. Up becomes Front and Down becomes Back.
        /// </summary>
        public void RotateDownAligned()
        {
            switch (direction)
            {
                case GDDirection.Front:
                    Direction = GDDirection.Down; break;
                case GDDirection.Back:
                    Direction = GDDirection.Down; break;
                case GDDirection.Left:
                    Direction = GDDirection.Down; break;
                case GDDirection.Right:
                    Direction = GDDirection.Down; break;
                case GDDirection.Up:
                    Direction = GDDirection.Front; break;
                case GDDirection.Down:
                    Direction = GDDirection.Back; break;
            }
        }
        #endregion

        #region SEMessageReceiver Overrides

        /// <summary>
        /// MessageReceived is the hub for script steps, delayed messages and collider reports. The
        /// base handler runs first for every message.
        /// </summary>
        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);

            SEMessageSender m;
            Vector3 p;
            switch (message.name)
            {
                case "TimeToDie":
                    SendMessage(doneMessage);
                    Hide();
                    break;
                case "SetDirection":
                    Direction = (GDDirection)message.args[0];
                    // While jigScript runs, each new segment uses jig trail settings. Otherwise
                    // the trail switches to pulse mode unless it is already Fading.
                    if (SECore.ProcessHost.Processables.Contains(jigScript))
                        ConfigureStreakerForJig();
                    else if (streaker.CellState != (int)CircuitStates.Fading)
                        ConfigureStreakerForPulse();
                    break;
                case "WriteMarker":
                    counter++;
                    var markerPos = new GDVector3Int(message.position);

                    // Markers outside the reactor bounds are skipped. Inside the bounds, a Joint
                    // circuit cell is written through WriteCell, not WriteCellInstant.
                    if (game.gameReactor.reactor.InBounds(markerPos))
                    {
                        var cell = (game.gameReactor.model as GDBrushModel).CellAt(markerPos);

                        GDUtils.gameReactor.model.WriteCell(markerPos, (int)CellTypes.Circuit, (int)CircuitStates.Normal, (int)CircuitModifiers.Joint, JigColor);
                    }
                    break;
                case "WriteSpike":
                    // The index is the one given to this sender in Initialize: 0 for the first
                    // wire and 1 for the third.
                    var index = (int)message.args[0];
                    ((Cell)game).SpawnSpike(spikePositions[index], spikeOrientations[index]);
                    break;
                case "DoNextPulse":
                    m = message.callData as SEMessageSender;
                    // The pooled sender that delivered this message is returned to
                    // SECore.messagePool before the message is acted on.
                    SECore.messagePool.Return(m);

                    if (streaker.CellState != (int)CircuitStates.Fading && !SECore.ProcessHost.Processables.Contains(jigScript))
                    {
                        ConfigureStreakerForPulse();
                    }
                    NextPulse();
                    break;
                case "BounceBack":
                    m = message.callData as SEMessageSender;
                    SECore.messagePool.Return(m);
                    // The bounce is relayed once more through a second delayed message, so
                    // BounceBack runs two delays after the collision.
                    bounceBackMessage2.position = message.position;
                    SECore.SendMessageDelayed(bounceBackMessage2, this);
                    break;
                case "BounceBack2":
                    m = message.callData as SEMessageSender;
                    SECore.messagePool.Return(m);
                    if (streaker.CellState != (int)CircuitStates.Fading && !SECore.ProcessHost.Processables.Contains(jigScript))
                    {
                        ConfigureStreakerForPulse();
                    }
                    p = message.position;
                    BounceBack(p);
                    break;
                case "EnemyNaniteCollided":
                    p = message.position;
                    var destCell = (game.gameReactor.model as GDBrushModel).CellAt(p);
                    // Hitting a Melting cell bounces the pulse and hitting a Blocked cell kills the
                    // nanite. Any other collision also bounces. bounceBackPending drops repeat
                    // collisions until the bounce has run.
                    if (destCell.cellState == (int)CircuitStates.Melting)
                    {
                        // A second collision reported before the queued bounce runs is dropped.
                        if (bounceBackPending)
                            break;

                        bounceBackPending = true;
                        // The running pulse is stopped before the bounce takes over the collider's
                        // movement.
                        if (game.processHostLast.Processables.Contains(pulseScript))
                            game.processHostLast.Remove(pulseScript);

                        bounceBackMessage.position = message.position;
                        SECore.SendMessageDelayed(bounceBackMessage, this);

                    }
                    else if (destCell.cellState == (int)CircuitStates.Blocked)
                    {
                        if (game.processHostLast.Processables.Contains(pulseScript))
                            game.processHostLast.Remove(pulseScript);
                        // Hide also takes down the collider, streaker and scripts.
                        Hide();
                    }
                    else
                    {
                        if (bounceBackPending)
                            break;

                        bounceBackPending = true;
                        if (game.processHostLast.Processables.Contains(pulseScript))
                            game.processHostLast.Remove(pulseScript);

                        bounceBackMessage.position = message.position;
                        SECore.SendMessageDelayed(bounceBackMessage, this);
                    }
                    break;
                case "PulseScriptDone":
                    // PulseScriptDone is ignored while a bounce or the next pulse is already
                    // pending. Otherwise the collider is stopped and Process picks the next pulse.
                    if (!bounceBackPending && !nextPulsePending)
                    {
                        (collider as GDBrushMover).Velocity = Vector3.Zero;
                        (collider as GDBrushMover).Acceleration = Vector3.Zero;
                        nextPulsePending = true;
                    }
                    break;
            }
        }
        #endregion        
    }
}
