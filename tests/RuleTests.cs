/*
 * Unit tests drive the cell rules on a small brush with no game running, and one more test drives
 * a germ bud in the shared game. Each RuleTests instance builds a new CellGameDef and dynamic
 * model, points the static GDUtils.gameReactor at it through an uninitialized reactor and a
 * RuleGame, and so gathers rule messages in RuleGame.got. Cells are placed with Put and then
 * advanced in one of two ways: by passes of a one-thread GDBrushReactor (Run), or by calling a
 * single rule delegate directly (Step).
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using GameOfDeath;
using Microsoft.Xna.Framework;
using SimpleEngine;
using Xunit;

// GDUtils and SECore are static (random pools, orientation tables, gameReactor): test classes that
// initialise and use them must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("CellTests.GameCollectionFirst", "CellTests")]

namespace CellTests
{
    /// <summary>Takes what the rules tell the game; made without its constructor (no window).</summary>
    public class RuleGame : GDGame
    {
        /// <summary>
        /// Static, so every message sent to any uninitialized RuleGame lands in this one list; the
        /// RuleTests constructor clears it, so each test sees only its own messages.
        /// </summary>
        public static List<SEMessage> got = new List<SEMessage>();
        public override void MessageReceived(SEMessage message) { got.Add(message); }
    }

    /// <summary>
    /// The automaton as the game joins it: a CellGameDef with the nine rules Main installs, its
    /// CellApplyRules dispatching each cell by type, run by a one-thread GDBrushReactor.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Runs once before any RuleTests instance, so SECore and GDUtils are initialised before a
        /// constructor sets GDUtils.gameReactor.
        /// </summary>
        static RuleTests()
        {
            SECore.Initialize();
            // A stopwatch another test class has already started is kept; one is made only when
            // none exists.
            SECore.stopwatch = SECore.stopwatch ?? Stopwatch.StartNew();
            GDUtils.Initialize();
        }

        GDBrushModelDynamic model;
        /// <summary>
        /// Made lazily by the first Run, after the test has placed its cells.
        /// </summary>
        GDBrushReactor reactor;
        /// <summary>
        /// Caches the brush's fastCells, so asserts read a cell as c[x][y][z].
        /// </summary>
        GDCell[][][] c;

        public RuleTests()
        {
            GDGameDef def = new CellGameDef();
            def.rules[0] = RedAcid.GetDelegate();
            def.rules[1] = new Fade().GetDelegate();
            def.rules[2] = CellGame.DaisyCutter.GetDelegate();
            def.rules[3] = new CancerBud().GetDelegate();
            def.rules[4] = new JumpingCancer().GetDelegate();
            def.rules[5] = new Buckyfiber().GetDelegate();
            def.rules[6] = TCell.GetDelegate();
            def.rules[7] = new Membrane().GetDelegate();
            def.rules[8] = new Corrosion().GetDelegate();
            def.numRules = 9;
            // The board is 12 cells on each axis; tests place cells at about 4 to 8 on each axis,
            // so each test cell and its six neighbours lie inside the board.
            GDBrushData data = new GDBrushData(new int[12, 12, 12]);
            data.GameDef = def;
            model = new GDBrushModelDynamic(data);
            c = model.BrushData.fastCells;
            // GetUninitializedObject skips the constructors of the reactor and the game, so only
            // the fields set here (model, game, and later reactor) hold values.
            GDUtils.gameReactor = (GDReactorDynamic)RuntimeHelpers.GetUninitializedObject(typeof(GDReactorDynamic));
            GDUtils.gameReactor.model = model;
            GDUtils.gameReactor.game = (GDGame)RuntimeHelpers.GetUninitializedObject(typeof(RuleGame));
            RuleGame.got.Clear();
        }

        /// <summary>
        /// Writes one cell in the order type, state, modifier, colour; most tests vary only x along
        /// the row y = 4, z = 4.
        /// </summary>
        void Put(int x, int type, int state, int modifier, int color, int y = 4, int z = 4)
        {
            model.WriteCell(new GDVector3Int(x, y, z), type, state, modifier, color);
        }

        /// <summary>
        /// The first call flushes the changes that Put queued, and only then builds the reactor and
        /// hands it to gameReactor, so the reactor starts from the placed cells; Run(0) does only
        /// this setup, and later calls just run passes.
        /// </summary>
        void Run(int passes)
        {
            if (reactor == null)
            {
                model.FlushChangeLists();
                reactor = new GDBrushReactor(model, 1);
                GDUtils.gameReactor.reactor = reactor;
            }
            for (int i = 0; i < passes; i++)
                reactor.DoReaction();
        }

        /// <summary>Runs an autonomous rule once on a cell and writes its changes, as the model's autonomous list does.</summary>
        unsafe int Step(Rule rule, int x, int y = 4, int z = 4)
        {
            // Sixteen slots for the changes one rule call can emit; the rule moves last forward
            // through r.changes, so the entries from first up to last are the ones it wrote.
            GDCellChangeList[] list = new GDCellChangeList[16];
            GDUberCell u = model.uberCells[x][y][z];
            RuleRegisters r = new RuleRegisters();
            // fixed pins the array, so the pointers stay valid while the rule writes through them.
            fixed (GDCellChangeList* first = &list[0])
            {
                GDCellChangeList* last = first;
                r.changes = &last;
                rule(u.cell, u.neighbors, &r);
                for (GDCellChangeList* ch = first; ch < last; ch++)
                    model.WriteCell(ch);
            }
            // Flushed, so the cell arrays show the rule's changes before the test asserts on them.
            model.FlushChangeLists();
            // The rule's result register; CancerBudCountsDownThenJumps expects 0 while counting
            // and GDConstants.NULLRULE on the jump.
            return r.result;
        }

        [Fact]
        public void AcidTurnsWhatItTouchesIntoWeakerAcidAndEmpties()
        {
            // Acid of state 4 beside a type-1 cell: after one pass the acid cell is empty, and its
            // neighbour is acid of state 3.
            Put(4, 2, 4, 0, (int)CellColors.RedAcid);
            Put(5, 1, 1, 0, (int)CellColors.DarkPurple1);
            Run(1);
            Assert.Equal(0, c[4][4][4].cellType);
            Assert.Equal((2, 3), (c[5][4][4].cellType, c[5][4][4].cellState));
        }

        [Fact]
        public void DaisyCutterWeakensAndSparesMembrane()
        {
            Put(4, 4, 10, 0, (int)CellColors.WhiteAlphaAA);
            Put(5, 16, 0, (int)CellColors.Membrane, (int)CellColors.Membrane);
            Run(1);
            Assert.Equal(4, c[4][4][4].cellType);
            Assert.InRange(c[4][4][4].cellState, 5, 10);
            Assert.Equal(16, c[5][4][4].cellType);
        }

        [Fact]
        public void SeedRipensTowardsItsModifierThenHatchesAndEmpties()
        {
            // State and modifier take the DudSeedStart and DudSeedEnd values. The colour
            // 0xFF020202 is expected to become 0xFF010101 after one pass; two passes later the
            // cell is empty, and one SeedHatched message carries the old cell and its position.
            Put(4, 8, (int)CellColors.DudSeedStart, (int)CellColors.DudSeedEnd, unchecked((int)0xFF020202));
            Run(1);
            Assert.Equal(unchecked((int)0xFF010101), c[4][4][4].voxel.color);
            Run(2);
            Assert.Equal(0, c[4][4][4].cellType);
            SEMessage hatched = Assert.Single(RuleGame.got);
            Assert.Equal("SeedHatched", hatched.name);
            Assert.Equal((int)CellColors.DudSeedStart, ((GDCell)hatched.callData).cellState);
            Assert.Equal(new Vector3(4, 4, 4), hatched.args[0]);
        }

        [Fact]
        public void CancerBudSpreadsItsCountThenGrowsAndSettles()
        {
            // A growing bud with modifier 2; after one pass the centre and its six face neighbours
            // are Growing, 7 cells in all.
            Put(4, 32, (int)JumpingCancerStates.Growing, 2, unchecked((int)0xFF220022));
            Run(1);
            Assert.Equal(7, model.CountCellsOfTypeAndState(32, (int)JumpingCancerStates.Growing));
            // The centre, now enclosed by its own kind, rests (CellIsCellActive); the six around it grow.
            Run(1);
            Assert.Equal(6, model.CountCellsOfTypeAndState(32, (int)JumpingCancerStates.Mature));
            // With nothing complex beside them the grown cells switch to the rare open-space spread.
            Run(1);
            Assert.Equal(1, c[5][4][4].cellModifier);
        }

        [Fact]
        public void CancerBesideAnAntibodyStartsCorrosionThatEatsIt()
        {
            Put(4, 32, (int)JumpingCancerStates.Mature, 0, (int)CellColors.JumpingMature);
            Put(5, 16, (int)MembraneStates.Antibody, (int)CellColors.Membrane, (int)CellColors.MembraneAntibody);
            Run(1);
            Assert.Equal((int)CellTypes.Corrosion, c[5][4][4].cellType);
            // At most 60 passes are run while the cancer remains, so a stalled rule fails the
            // assert instead of looping.
            for (int i = 0; i < 60 && c[4][4][4].cellType == 32; i++)
                Run(1);
            Assert.NotEqual(32, c[4][4][4].cellType);
        }

        [Fact]
        public void CancerEatsPlainMembraneInTime()
        {
            Put(4, 32, (int)JumpingCancerStates.Mature, 0, (int)CellColors.JumpingMature);
            Put(5, 16, (int)MembraneStates.Normal, (int)CellColors.Membrane, (int)CellColors.Membrane);
            Run(1);
            // At most 2000 passes are run, because eating plain membrane is expected to take far
            // longer than corrosion.
            for (int i = 0; i < 2000 && c[5][4][4].cellType == 16; i++)
                Run(1);
            Assert.Equal((32, (int)JumpingCancerStates.Mature), (c[5][4][4].cellType, c[5][4][4].cellState));
        }

        [Fact]
        public void BuckyfiberGrowsAroundASeedAndMatures()
        {
            Put(4, 128, (int)BuckyfiberStates.Growing, 1, (int)CellColors.BuckyfiberGrowing);
            Put(5, 8, (int)CellColors.GreenSeedStart, (int)CellColors.GreenSeedEnd, (int)CellColors.GreenSeedStart);
            Run(2);
            Assert.Equal(6, model.CountCellsOfTypeAndState(128, (int)BuckyfiberStates.Mature));
            Assert.Equal(8, c[5][4][4].cellType);
        }

        [Fact]
        public void ChargedBuckyfiberBurstsPastTheFragThresholdAndPops()
        {
            // The charge starts exactly at FragThreshold. The first pass sends nothing; the second
            // sends ChargedBuckyHatched and sets Popping; the third empties the cell.
            int charge = (int)BuckyfiberConstants.FragThreshold;
            Put(4, 128, (int)BuckyfiberStates.Charged, charge, Buckyfiber.GetChargeColor(charge));
            Run(1);
            Assert.Empty(RuleGame.got);
            Run(1);
            Assert.Equal("ChargedBuckyHatched", Assert.Single(RuleGame.got).name);
            Assert.Equal(new Vector3(4, 4, 4), RuleGame.got[0].args[0]);
            Assert.Equal((int)BuckyfiberStates.Popping, c[4][4][4].cellState);
            Run(1);
            Assert.Equal(0, c[4][4][4].cellType);
        }

        [Fact]
        public void HotPulseMeltsSingedWireAndCoolPulseRestsAsWire()
        {
            Put(4, 1024, (int)CircuitStates.Fading, 0, (int)CellColors.CircuitHot);
            Put(5, 1024, (int)CircuitStates.Singed, 0, (int)CellColors.CircuitNormal);
            // A separate fading cell at y = 8 with its own colour, away from the pair at y = 4; it
            // is expected to settle as Normal wire with the normal colour while the singed wire
            // melts and then empties.
            Put(4, 1024, (int)CircuitStates.Fading, 0, 0x46FF0000, 8);
            Run(1);
            Assert.Equal((int)CircuitStates.Melting, c[5][4][4].cellState);
            Run(1);
            Assert.Equal(0, c[5][4][4].cellType);
            Assert.Equal(((int)CircuitStates.Normal, (int)CellColors.CircuitNormal), (c[4][8][4].cellState, c[4][8][4].voxel.color));
        }

        [Fact]
        public void CancerBudCountsDownThenJumps()
        {
            Rule bud = new CancerBud().GetDelegate();
            Put(4, 32, (int)JumpingCancerStates.Budding, 2, JumpingCancer.GetBudColor(2));
            // Flushed, so the written bud is in place before its rule is called directly without a
            // reactor.
            model.FlushChangeLists();
            // Modifier 2 counts down: the first call returns 0 and leaves 1; the second returns
            // NULLRULE, makes the cell Mature and sends one CancerJumped.
            Assert.Equal(0, Step(bud, 4));
            Assert.Equal(1, c[4][4][4].cellModifier);
            Assert.Equal(GDConstants.NULLRULE, Step(bud, 4));
            Assert.Equal((int)JumpingCancerStates.Mature, c[4][4][4].cellState);
            Assert.Equal("CancerJumped", Assert.Single(RuleGame.got).name);
        }

        [Fact]
        public void CancerBudTouchingTumourBecomesTumour()
        {
            Rule bud = new CancerBud().GetDelegate();
            // A bud with a count of 50 beside a type-1 cell; after one Step, the bud cell has that
            // cell's type and colour.
            Put(4, 32, (int)JumpingCancerStates.Budding, 50, JumpingCancer.GetBudColor(50));
            Put(5, 1, 1, 0, (int)CellColors.DarkPurple1);
            model.FlushChangeLists();
            Step(bud, 4);
            Assert.Equal((1, (int)CellColors.DarkPurple1), (c[4][4][4].cellType, c[4][4][4].voxel.color));
        }

        [Fact]
        public unsafe void ReactorRunsAQueuedTrailUntilItFadesOutOfTheList()
        {
            // Only builds the reactor, so the trail below is written with the reactor already in
            // place.
            Run(0);
            GDCellChangeList trail = new GDCellChangeList { x = 4, y = 4, z = 4, cellType = 256, cellTypeChanged = true,
                cellState = 2, cellStateChanged = true, color = unchecked((int)0x80FFFFFF), colorChanged = true };
            // Written together with the Fade delegate; the autonomous count after the first pass
            // is expected to be 1, which shows the cell was queued.
            model.WriteCell(&trail, model.uberCells[4][4][4], new Fade().GetDelegate());
            int[] queued = new int[3];
            for (int pass = 0; pass < 3; pass++)
            {
                // A pass here is thread 0's buffered reaction followed by flush and publish, so
                // CellsAutonomousCountBuffer reflects that pass. The expected trace: state 2 with
                // colour 0x80FFFFFF becomes state 1 with 0x40FFFFFF, then the cell empties, and
                // the counts read 1, 0, 0.
                reactor.DoReactionBuffered(0);
                model.FlushChangeLists();
                model.PublishChangeLists();
                queued[pass] = model.CellsAutonomousCountBuffer;
                if (pass == 0) Assert.Equal((1, 0x40FFFFFF), (c[4][4][4].cellState, c[4][4][4].voxel.color));
            }
            Assert.Equal(new[] { 1, 0, 0 }, queued);
            Assert.Equal((0, 0), (c[4][4][4].cellType, c[4][4][4].voxel.color));
        }
    }

    /// <summary>
    /// A germ that hits cancer leaves a bud that counts down to its jump (CancerBud); the reactor must
    /// not grow that countdown into the cells around it, or the cancer floods the board (title crash).
    /// </summary>
    [Collection("Game")]
    public class GermBudTests : GameTest
    {
        public GermBudTests(GameHost host) : base(host) { }

        [Fact]
        public void GermBudInCancerDoesNotSpreadItsCountdown()
        {
            int spread = -1, countdown = 0;
            game.Do(() =>
            {
                // Uses the live game's model and puts a Mature cancer cell at the board's centre.
                GDBrushModelDynamic model = game.gameReactor.model;
                Vector3 p = new Vector3(model.BrushData.lengthX / 2, model.BrushData.lengthY / 2, model.BrushData.lengthZ / 2);
                model.WriteCell(new GDVector3Int(p), 32, (int)JumpingCancerStates.Mature, 0, (int)CellColors.JumpingMature);
                game.FlushUpdateQueues();
                Cell.GDGerm germ = game.CreateGerm();
                germ.collider.Position = p;
                // Collisions are repeated, up to 100 times, until the centre's modifier is
                // non-zero, meaning a bud countdown has been set there.
                for (int i = 0; i < 100 && model.CellAt(p).cellModifier == 0; i++)
                    germ.MessageReceived(new SEMessage { name = "GermCollided" });
                countdown = model.CellAt(p).cellModifier;
                // One buffered reaction per reactor thread, then a flush, makes one full pass. The
                // count then looks for Growing cancer with modifier 500 or more, below the 600
                // minimum asserted for the countdown.
                for (int t = 0; t < game.gameReactor.reactor.Threads; t++)
                    game.gameReactor.reactor.DoReactionBuffered(t);
                game.FlushUpdateQueues();
                spread = model.BrushData.fastCells.SelectMany(a => a).SelectMany(a => a)
                    .Count(c => c.cellType == 32 && c.cellState == (int)JumpingCancerStates.Growing && c.cellModifier >= 500);
            }).Play();
            Assert.InRange(countdown, 600, 2600);
            Assert.Equal(0, spread);
        }
    }
}
