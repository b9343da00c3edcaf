/*
 * Defines a cell game's behaviour: a test that decides whether a board cell is active, and a pass
 * that runs a type-specific rule delegate on each active cell in a block of cells. The constructor
 * registers both with the base game definition and prepares one set of rule delegates. The Threads
 * setter rebuilds those delegates so that each thread index has its own rule instances.
 * CellApplyRules picks the set for its thread argument and points each rule's output at a fixed
 * slot of the caller's change array, chosen by cell type.
 */
using CellGame;

namespace GameOfDeath
{
    public class CellGameDef : GDGameDef
    {
        /// <summary>
        /// Per-thread rule instances; slot i is the object whose delegate sits in slot i of the
        /// matching Rule array below.
        /// </summary>
        public Fade[] fadeObjs;
        public CancerBud[] cancerBudObjs;
        public JumpingCancer[] jumpingCancerObjs;
        public Buckyfiber[] buckyfiberObjs;
        public Membrane[] membraneObjs;
        public Corrosion[] corrosionObjs;
        public Circuit[] circuitObjs;
        public Seed[] seedObjs;

        /// <summary>
        /// Delegates indexed by thread number; CellApplyRules reads only the slot for its thread
        /// argument, so each array needs at least thread+1 entries.
        /// </summary>
        public Rule[] fades;
        public Rule[] cancerBuds;
        public Rule[] jumpingCancers;
        public Rule[] buckyfibers;
        public Rule[] membranes;
        public Rule[] corrosions;
        public Rule[] circuits;
        public Rule[] seeds;

        /// <summary>
        /// Single delegates shared by every thread, unlike the per-thread arrays above.
        /// </summary>
        public Rule malignancy;
        public Rule acid;
        public Rule daisyCutter;
        public Rule tCell;
        public Rule cancerBudAuto;

        /// <summary>
        /// These instances supply the slot-0 delegates built in the constructor; the Threads setter
        /// later replaces that slot with delegates from fresh instances.
        /// </summary>
        private Fade fadeRule = new Fade();
        private CancerBud cancerBudRule = new CancerBud();
        private JumpingCancer jumpingCancerRule = new JumpingCancer();
        private Buckyfiber buckyfiberRule = new Buckyfiber();
        private Circuit circuitRule = new Circuit();
        private Membrane membraneRule = new Membrane();
        private Corrosion corrosionRule = new Corrosion();
        private Seed seedRule = new Seed();

        /// <summary>
        /// Bit masks tested against cellType in CellIsCellActive; a type that overlaps both masks
        /// counts as always active, because that mask is tested first. Both are public static, so a
        /// change affects every instance.
        /// </summary>
        public static int deactivateMask = 2144;
        public static int alwaysActiveMask = 1684;

        /// <summary>
        /// Creates one slot in every per-thread array, so rule application for thread 0 works
        /// before Threads is ever set.
        /// </summary>
        public unsafe CellGameDef()
        {
            isCellActiveDelegate = CellIsCellActive;

            rulesOrder = new string[] { "Malignancy", "RedAcid", "DaisyCutter" };
            applyRulesDelegate = CellApplyRules;

            fadeObjs = new Fade[1];
            cancerBudObjs = new CancerBud[1];
            jumpingCancerObjs = new JumpingCancer[1];
            buckyfiberObjs = new Buckyfiber[1];
            membraneObjs = new Membrane[1];
            corrosionObjs = new Corrosion[1];
            circuitObjs = new Circuit[1];
            seedObjs = new Seed[1];

            fades = new Rule[1];

            cancerBuds = new Rule[1];
            jumpingCancers = new Rule[1];
            buckyfibers = new Rule[1];
            membranes = new Rule[1];
            corrosions = new Rule[1];
            circuits = new Rule[1];
            seeds = new Rule[1];

            fadeObjs[0] = new Fade();
            cancerBudObjs[0] = new CancerBud();
            jumpingCancerObjs[0] = new JumpingCancer();
            buckyfiberObjs[0] = new Buckyfiber();
            circuitObjs[0] = new Circuit();
            membraneObjs[0] = new Membrane();
            corrosionObjs[0] = new Corrosion();
            seedObjs[0] = new Seed();

            fades[0] = fadeRule.GetDelegate();

            cancerBuds[0] = cancerBudRule.GetDelegate();
            jumpingCancers[0] = jumpingCancerRule.GetDelegate();
            buckyfibers[0] = buckyfiberRule.GetDelegate();
            circuits[0] = circuitRule.GetDelegate();
            membranes[0] = membraneRule.GetDelegate();
            corrosions[0] = corrosionRule.GetDelegate();
            seeds[0] = seedRule.GetDelegate();

            malignancy = Malignancy.GetDelegate();
            acid = RedAcid.GetDelegate();
            daisyCutter = DaisyCutter.GetDelegate();
            tCell = TCell.GetDelegate();

            CancerBud rule = new CancerBud();
            cancerBudAuto = rule.GetDelegate();
        }

        /// <summary>
        /// Replaces every per-thread array with one of length value and fills each slot with a new
        /// instance and its bound delegate, discarding the previous objects. With value 0 the
        /// arrays are empty, and any later lookup by thread index throws.
        /// </summary>
        public override int Threads
        {
            set
            {
                base.Threads = value;
                fadeObjs = new Fade[value];
                fades = new Rule[value];
                cancerBudObjs = new CancerBud[value];
                cancerBuds = new Rule[value];
                jumpingCancerObjs = new JumpingCancer[value];
                jumpingCancers = new Rule[value];
                buckyfiberObjs = new Buckyfiber[value];
                buckyfibers = new Rule[value];
                membraneObjs = new Membrane[value];
                membranes = new Rule[value];
                corrosionObjs = new Corrosion[value];
                corrosions = new Rule[value];

                circuitObjs = new Circuit[value];
                circuits = new Rule[value];

                seedObjs = new Seed[value];
                seeds = new Rule[value];
                for (int i = 0; i < value; i++)
                {
                    fadeObjs[i] = new Fade();
                    cancerBudObjs[i] = new CancerBud();
                    jumpingCancerObjs[i] = new JumpingCancer();
                    buckyfiberObjs[i] = new Buckyfiber();
                    circuitObjs[i] = new Circuit();
                    membraneObjs[i] = new Membrane();
                    corrosionObjs[i] = new Corrosion();
                    seedObjs[i] = new Seed();

                    fades[i] = fadeObjs[i].GetDelegate();
                    cancerBuds[i] = cancerBudObjs[i].GetDelegate();
                    jumpingCancers[i] = jumpingCancerObjs[i].GetDelegate();
                    buckyfibers[i] = buckyfiberObjs[i].GetDelegate();
                    circuits[i] = circuitObjs[i].GetDelegate();
                    membranes[i] = membraneObjs[i].GetDelegate();
                    corrosions[i] = corrosionObjs[i].GetDelegate();
                    seeds[i] = seedObjs[i].GetDelegate();
                }
            }
        }


        /// <summary>
        /// Checks run in a fixed order and the first match decides: empty colour, then type 0x100,
        /// then the always-active mask, then the deactivate mask, then type 0x08, else active. In
        /// the deactivate-mask case, all six face neighbours are read, so i, j and k must each be
        /// at least 1 below the board's upper bound and above 0.
        /// </summary>
        public static bool CellIsCellActive(GDCell[][][] gameBoard, int i, int j, int k)
        {
            if (gameBoard[i][j][k].voxel.color == 0) { return false; };
            if (gameBoard[i][j][k].cellType == 0x100) { return false; };

            // cells which are always active
            if ((gameBoard[i][j][k].cellType & CellGameDef.alwaysActiveMask) != 0) { return true; }

            // cells which deactivates when they are in unperturbed inner bulk
            if ((gameBoard[i][j][k].cellType & CellGameDef.deactivateMask) != 0)
            {
                // unperturbed bulk of the structure
                if ((
                    gameBoard[i][j][k].cellType == gameBoard[i - 1][j][k].cellType) &&
                    (gameBoard[i - 1][j][k].cellType == gameBoard[i][j - 1][k].cellType) &&
                    (gameBoard[i][j - 1][k].cellType == gameBoard[i][j][k - 1].cellType) &&
                    (gameBoard[i][j][k - 1].cellType == gameBoard[i + 1][j][k].cellType) &&
                    (gameBoard[i + 1][j][k].cellType == gameBoard[i][j + 1][k].cellType) &&
                    (gameBoard[i][j + 1][k].cellType == gameBoard[i][j][k + 1].cellType))
                {
                    if (gameBoard[i][j][k].cellState == 1111123)
                        return true;
                    return false;
                }
                return true;
            }

            // A type-0x08 cell with any counted orthogonal neighbour stays active; with none, it
            // stays active only if its cellState is one of the two listed values.
            if (gameBoard[i][j][k].cellType == 0x08)
            {
                if (GDUtils.CountOrthoNeighbors(ref gameBoard[i][j][k], ref gameBoard, 0) == 0)
                {
                    if (gameBoard[i][j][k].cellState != unchecked((int)0xFF666666) && gameBoard[i][j][k].cellState != unchecked(0x66FF0000))
                    {
                        return false;
                    }
                    return true;
                }
                return true;
            }

            // Any cell that matches none of the checks above, including a nonzero type outside
            // both masks, counts as active.
            return true;
        }

        /// <summary>
        /// No per-cell data is built for this game.
        /// </summary>
        public override void ConstructCellData(GDCell cell)
        { }


        /// <summary>
        /// Visits only the inner cells of reactCells, indices 1 to Length-2 on each axis, so the
        /// outer layer serves solely as neighbours. Example: a block 10 long on an axis is walked
        /// from 1 to 8. Each handled type writes through its own slot, changes[0] to changes[8], so
        /// the array must hold at least nine entries.
        /// </summary>
        public unsafe void CellApplyRules(nint* changes, ref GDUberCell[][][] reactCells, GDViewChange** internalChanges, int thread)
        {
            GDUberCell[] setStack;
            int i, j, k;
            GDUberCell thisUberCell;
            GDCell thisCell;

            int initI = 1;
            int initJ = 1;
            int initK = 1;
            /* 
             * Bounded by 1 and cubebrush size(+1)
             */
            int endI = reactCells.Length - 2;
            int endJ = reactCells[0].Length - 2;
            int endK = reactCells[0][0].Length - 2;

            // The active map is in world coordinates, so each local index is shifted by the origin
            // voxel of reactCells[0][0][0] before lookup. The cast fails if the reactor's model is
            // not a GDBrushModel.
            bool[][][] m = ((GDBrushModel)GDUtils.gameReactor.model).active;
            
            // One register block is reused for every cell in this call; origin and internal change
            // list are set once, and only changes is re-pointed per cell type before each rule
            // call.
            RuleRegisters rr = new RuleRegisters();
            rr.originX = reactCells[0][0][0].cell.voxel.X;
            rr.originY = reactCells[0][0][0].cell.voxel.Y;
            rr.originZ = reactCells[0][0][0].cell.voxel.Z;
            rr.internalChangeList = internalChanges;

            Rule fade = fades[thread]; // setup needed due to slow volatile access on collection
            Rule includeCell = cancerBuds[thread];
            Rule excludeCell = jumpingCancers[thread];
            Rule growCell = buckyfibers[thread];
            Rule wall = membranes[thread];
            Rule corrode = corrosions[thread];
            Rule track = circuits[thread];
            Rule stem = seeds[thread];
            // Inclusive upper bounds, matching endI/endJ/endK computed as Length-2.
            for (i = initI; i <= endI; i++)
            {
                for (j = initJ; j <= endJ; j++)
                {
                    // Caching the row avoids repeating the two outer jagged-array lookups for
                    // every k.
                    setStack = reactCells[i][j];
                    for (k = initK; k <= endK; k++)
                    {
                        // Cells whose world position is not active in the brush model are skipped
                        // without running any rule.
                        if (m[i + rr.originX][j + rr.originY][k + rr.originZ])
                        {
                            thisUberCell = setStack[k];
                            thisCell = thisUberCell.cell;
                            // The switch matches the exact type value, not mask bits, so a type
                            // with several bits set reaches no case and falls to default.
                            switch (thisCell.cellType)
                            {
                                // Each case sets rr.changes first because the rule records its
                                // output through that pointer.
                                case 0x02://acid
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 0);
                                        acid(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                case 0x04://DaisyCutter
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 1);
                                        daisyCutter(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                case 0x08://stem
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 2);
                                        stem(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                case 0x20://jumping cancer
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 3);
                                        excludeCell(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                case 0x200:
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 4);
                                        corrode(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                case 0x10:
                                    {
                                        // Cells of type 0x10 with state 0 run no rule at all.
                                        if (thisCell.cellState != 0x0)
                                        {
                                            rr.changes = (GDCellChangeList**)(changes + 5);
                                            wall(thisCell, thisUberCell.neighbors, &rr);
                                        }
                                        break;
                                    }
                                case 0x80:
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 6);
                                        growCell(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                case 0x400:
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 7);
                                        track(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                case 0x40:
                                    {
                                        rr.changes = (GDCellChangeList**)(changes + 8);
                                        tCell(thisCell, thisUberCell.neighbors, &rr);
                                        break;
                                    }
                                // Types without a case, including 0x100, produce no changes.
                                default: { break; }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs no validation; the method body is empty.
        /// </summary>
        protected override void ValidateGame()
        {
            ;
        }
    }
}
