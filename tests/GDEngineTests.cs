/*
 * Drives the cell engine without a running game: neighbour counts and sprout direction on a small
 * board, per-channel colour compositing through pointer arguments, mapping world positions to
 * cells around a model's centre, and stats tallies. The static constructor initialises SECore and
 * GDUtils once, before any test runs. LineBoard builds a fresh 8×8×8 board for each test that
 * calls it, and the test then edits its cells in place through fastCells.
 */
using System.Runtime.CompilerServices;
using GameOfDeath;
using Microsoft.Xna.Framework;
using SimpleEngine;
using Xunit;

namespace CellTests
{
    public class GDEngineTests
    {
        static GDEngineTests()
        {
            SECore.Initialize();
            GDUtils.Initialize();
        }

        /// <summary>
        /// Opaque green as a signed int; the unchecked cast is needed because 0xff00ff00 is above
        /// int.MaxValue.
        /// </summary>
        const int Green = unchecked((int)0xff00ff00);

        /// <summary>A type-2 cell and three type-1 cells in a row along X.</summary>
        static GDBrushModelDynamic LineBoard()
        {
            GDBrushData data = new GDBrushData(new int[8, 8, 8]);
            data.GameDef = new GDGameDef();
            GDBrushModelDynamic model = new GDBrushModelDynamic(data);
            for (int x = 2; x <= 5; x++)
            {
                // x = 2 gets type 2 and x = 3..5 get type 1, so the line reads 2,1,1,1 along X at
                // y = z = 4.
                model.WriteCell(new GDVector3Int(x, 4, 4), x == 2 ? 2 : 1, 0, 0, Green);
            }
            // The tests read these cells back through fastCells after this flush.
            model.FlushChangeLists();
            return model;
        }

        [Fact]
        public void NeighbourCountsMatchTypeExactlyOrByMask()
        {
            GDBrushModelDynamic model = LineBoard();
            GDCell[][][] c = model.BrushData.fastCells;
            c[3][5][4].cellType = 3;
            GDCell cell = c[3][4][4];
            // Cell (3,4,4) has a type-2 neighbour at x−1, a type-1 neighbour at x+1 and a type-3
            // neighbour at y+1. An exact match on 1 finds only one of them. Mask 1 matches types 1
            // and 3, so it counts two. Mask 3 matches all three types, so it counts three.
            Assert.Equal(1, GDUtils.CountOrthoNeighbors(ref cell, ref c, 1));
            Assert.Equal(2, GDUtils.CountOrthoNeighborsMask(ref cell, ref c, 1));
            Assert.Equal(3, GDUtils.CountOrthoNeighborsMask(ref cell, ref c, 3));

            // A sprout grows towards the one empty side: +x, for the line's last cell once it is
            // walled in.
            c[5][3][4].cellType = c[5][5][4].cellType = c[5][4][3].cellType = c[5][4][5].cellType = 1;
            // One slot for each of the six orthogonal sides.
            GDCell[] neighbours = new GDCell[6];
            cell = c[5][4][4];
            // Cell (5,4,4) has type 1 at x−1 and on all four y and z sides, so +x is its only
            // empty side.
            Assert.Equal(Vector3.UnitX, GDUtils.GetSproutVector(ref cell, ref c, ref neighbours));
        }

        [Fact]
        public unsafe void ColourCompositingClampsEachChannel()
        {
            GDCompositionArgs a = new GDCompositionArgs();
            a.colorTarget = unchecked((int)0x80f01020);
            a.colorSource = unchecked((int)0x90203040);
            // Byte by byte, 80+90, f0+20, 10+30 and 20+40 give 110, 110, 40 and 60; each channel
            // over ff clamps to ff. Subtracting gives d0 for the red channel, and every negative
            // channel drops to 0.
            Assert.Equal(unchecked((int)0xffff4060), GDUtils.AddColorToPixel(&a));
            Assert.Equal(0x00d00000, GDUtils.SubtractColorFromPixel(&a));
            a.factor = 0x90;
            // Alpha 0x80 − 0x90 drops to 0, and the colour channels are unchanged.
            Assert.Equal(0x00f01020, GDUtils.SubtractAlphaFromPixel(&a));
            // Light on an opaque target keeps it opaque.
            a.colorTarget = unchecked((int)0xff000000);
            a.factor = 0xff;
            // The uint cast lets the shift return the top byte as 0..255.
            Assert.Equal(0xffu, (uint)GDUtils.AddLightToPixel(&a) >> 24);

            // An instance's averaged colour keeps the top byte its Color set.
            SEInstanceColoredLite instance = new SEInstanceColoredLite();
            instance.Color = 0x40112233;
            SEColorBytes light = new SEColorBytes { A = 0xff, R = 0x10, G = 0x10, B = 0x10 };
            instance.ApplyAverage(&light, 0xff);
            Assert.Equal(0x40101010, instance.Color);
        }

        [Fact]
        public void ModelMapsWorldPositionsThroughItsCentre()
        {
            int[,,] cells = new int[5, 5, 5];
            for (int i = 0; i < 5; i++) for (int j = 0; j < 5; j++) for (int k = 0; k < 5; k++) cells[i, j, k] = Green;
            GDBrushModel model = new GDBrushModel(new GDBrushData(cells));
            model.Position = new Vector3(10, 10, 10);

            // A 5-cell model centred at 10 starts at 10 − 2 = 8 and covers 8..12 on each axis.
            Assert.Equal(new GDVector3Int(8, 8, 8), model.StartPosition);
            Assert.Same(model.BrushData.fastCells[0][0][0], model.CellAt(new Vector3(8.9f, 8f, 8f)));
            Assert.Same(model.BrushData.fastCells[4][4][4], model.CellAt(new GDVector3Int(12, 12, 12)));
            // Positions outside 8..12, such as 13 here and 7 below, give a cell whose colour is 0.
            Assert.Equal(0, model.CellAt(new GDVector3Int(13, 12, 12)).voxel.color);
            Assert.Equal(0, model.CellAt(new GDVector3Int(7, 8, 8)).voxel.color);
        }

        [Fact]
        public void StatsCountColoursAndTypesAfterAFullPass()
        {
            GDBrushModelDynamic model = LineBoard();
            GDCell[][][] c = model.BrushData.fastCells;
            c[2][2][2].cellType = 8; c[2][2][2].cellModifier = -65536;
            c[3][2][2].cellType = 8; c[3][2][2].cellModifier = 0;
            c[4][2][2].cellType = 8; c[4][2][2].cellModifier = -65281;

            // GDGame is a MonoGame Game, whose constructor opens a window; GDStats only reads gameReactor.model.
            GDGame game = (GDGame)RuntimeHelpers.GetUninitializedObject(typeof(GDGame));
            game.gameReactor = (GDReactorDynamic)RuntimeHelpers.GetUninitializedObject(typeof(GDReactorDynamic));
            game.gameReactor.model = model;
            GDStats stats = new GDStats(game);
            stats.Active = true;
            stats.Process(0);
            Assert.Empty(stats.TypeCounts);
            // The first pass leaves TypeCounts empty, so the counts are read only after this
            // second pass.
            stats.Process(0);

            // The four green cells are the line; the three type-1 cells are x = 3..5.
            Assert.Equal(4, stats.ColorCounts[Green]);
            Assert.Equal(3, stats.TypeCounts[1]);
            Assert.Equal(2, stats.TypeCounts[8]);
        }
    }
}
