/*
 * Counts world cells by color and by cell type, spreading the work over several frames. Each
 * active Process call scans up to sliceSize x-slices of the reactor model's grid into a pair of
 * back buffers. When a pass covers every x, the buffers swap: ColorCounts and TypeCounts then
 * return the finished totals, the old totals are zeroed to take the next pass, and a NewStats
 * message is sent. Reset empties everything and restarts at slice 0.
 */
using System;
using System.Collections.Generic;
using SimpleEngine;

namespace GameOfDeath
{
    /// <summary>
    /// Collects quantitative information on the 3d world.
    /// </summary>
    public class GDStats : SEProcessable
    {
        /// <summary>
        /// The game the stats report to.
        /// </summary>
        protected GDGame game;

        /// <summary>
        /// Current stats buffer.
        /// </summary>
        protected int curCountBuffer = 0;

        /// <summary>
        /// Cell color count, the first stats buffer.
        /// </summary>
        protected Dictionary<int, int> cellColorCounts = new Dictionary<int, int>();

        /// <summary>
        /// The second cell color count stats buffer.
        /// </summary>
        protected Dictionary<int, int> cellColorCounts2 = new Dictionary<int, int>();

        /// <summary>
        /// Cell type count, the first stats buffer.
        /// </summary>
        protected Dictionary<int, int> cellTypeCounts = new Dictionary<int, int>();

        /// <summary>
        /// The second Cell type count stats buffer.
        /// </summary>
        protected Dictionary<int, int> cellTypeCounts2 = new Dictionary<int, int>();

        /// <summary>
        /// Current 3d array slice.
        /// </summary>
        private int curCountX = 0;

        /// <summary>
        /// Number of x-axis slices processed at one update.
        /// </summary>
        protected int sliceSize = 20;

        /// <summary>
        /// Toggle stats gathering.
        /// </summary>
        public bool Active;

        /// <summary>
        /// Temporary storage of all colors used in stats.
        /// </summary>
        private int[] keys = new int[20000];

        /// <summary>
        /// Gear up the statistics counter.
        /// </summary>
        public GDStats(GDGame _game)
        {
            // Stats start inactive because Active defaults to false.
            game = _game;

            Name = "GDStats_" + SECore.ObjectCounter;
        }

        /// <summary>
        /// Color counters in current use.
        /// </summary>
        public Dictionary<int, int> ColorCounts
        {
            get
            {
                // A value of 0 shows the first dictionaries and fills the second; 1 does the
                // reverse, so readers never see a half-counted pass.
                if (curCountBuffer == 0)
                {
                    return cellColorCounts;
                }
                else
                {
                    return cellColorCounts2;
                }
            }
        }

        /// <summary>
        /// Color counters currently being updated.
        /// </summary>
        public Dictionary<int, int> ColorCountsBuffer
        {
            get
            {
                if (curCountBuffer == 0)
                {
                    return cellColorCounts2;
                }
                else
                {
                    return cellColorCounts;
                }
            }
        }

        /// <summary>
        /// Type counters in current use.
        /// </summary>
        public Dictionary<int, int> TypeCounts
        {
            get
            {
                if (curCountBuffer == 0)
                {
                    return cellTypeCounts;
                }
                else
                {
                    return cellTypeCounts2;
                }
            }
        }

        /// <summary>
        /// Type counters currently being updated.
        /// </summary>
        public Dictionary<int, int> TypeCountsBuffer
        {
            get
            {
                if (curCountBuffer == 0)
                {
                    return cellTypeCounts2;
                }
                else
                {
                    return cellTypeCounts;
                }
            }
        }

        /// <summary>
        /// Swap the stats counters.
        /// </summary>
        protected virtual void SwitchCountBuffers()
        {
            // Flipping the index turns the buffers just filled into the ones that ColorCounts and
            // TypeCounts return.
            if (curCountBuffer == 0)
            {
                curCountBuffer = 1;
            }
            else
            {
                curCountBuffer = 0;
            }
        }

        /// <summary>
        /// Update stats.
        /// </summary>
        public override bool Process(Int64 now)
        {
            GDBrushData worldFastArray = game.gameReactor.model.BrushData;
            bool[][][] activeArray = game.gameReactor.model.active;

            if (Active)
            {
                // A pass is complete once the slice cursor reaches or passes the grid's x length,
                // and that call swaps and resets without counting anything. Worked example: with
                // lengthX 50 and sliceSize 20, three calls count x 0-19, 20-39 and 40-49, and the
                // fourth call sees 60 and swaps.
                if (curCountX >= worldFastArray.lengthX)
                {
                    SwitchCountBuffers();

                    //Clear new stats:
                    Dictionary<int, int> newCellColorCounts = ColorCountsBuffer;
                    // Keys are copied out first because writing through the indexer while
                    // enumerating Keys can invalidate that enumeration. Values are zeroed rather
                    // than removed, so every key seen before stays present with 0. The keys array
                    // holds 20000 entries, and a dictionary with more keys makes CopyTo throw.
                    newCellColorCounts.Keys.CopyTo(keys, 0);
                    for (int i = 0; i < newCellColorCounts.Values.Count; i++ )
                    {
                        newCellColorCounts[keys[i]] = 0;
                    }
                    Dictionary<int, int> newCellTypeCounts = TypeCountsBuffer;
                    newCellTypeCounts.Keys.CopyTo(keys, 0);
                    for (int i = 0; i < newCellTypeCounts.Values.Count; i++)
                    {
                        newCellTypeCounts[keys[i]] = 0;
                    }

                    // Sent after zeroing, when ColorCounts and TypeCounts already return the
                    // finished pass.
                    SendMessage("NewStats");

                    curCountX = 0;
                    return false;
                }

                GDCell[][][] mainFastArray = worldFastArray.fastCells;
                Dictionary<int, int> currentCellColorCounts = ColorCountsBuffer;
                Dictionary<int, int> currentCellTypeCounts = TypeCountsBuffer;

                int xStart = curCountX;
                // The cursor always advances by sliceSize while xEnd is clamped to the grid, so
                // the last slice of a pass may be narrower.
                curCountX += sliceSize;
                int xEnd = curCountX;
                if (xEnd > worldFastArray.lengthX)
                {
                    xEnd = worldFastArray.lengthX;
                }

                GDCell currentCell;
                int cellColor;
                int cellType;

                for (int x = xStart; x < xEnd; x++)
                {
                    for (int y = 0; y < worldFastArray.lengthY; y++)
                    {
                        for (int z = 0; z < worldFastArray.lengthZ; z++)
                        {
                            currentCell = mainFastArray[x][y][z];

                            cellColor = currentCell.voxel.color;
                            // Color 0 and type 0 are skipped, so they never get a key.
                            if (cellColor != 0)
                            {
                                if (currentCellColorCounts.ContainsKey(cellColor))
                                {
                                    currentCellColorCounts[cellColor]++;
                                }
                                else
                                {
                                    currentCellColorCounts.Add(cellColor, 1);
                                }
                            }


                            cellType = currentCell.cellType;
                            if (cellType != 0)
                            {
                                if (currentCellTypeCounts.ContainsKey(cellType))
                                {
                                    // For type 8, an existing entry grows only when cellModifier
                                    // equals one of two fixed values; every other type grows on
                                    // each matching cell.
                                    if (cellType != 8)
                                    {
                                        currentCellTypeCounts[cellType]++;
                                    }
                                    else
                                    {
                                        if (currentCell.cellModifier == -65281 || currentCell.cellModifier == -65536)
                                        {
                                            currentCellTypeCounts[cellType]++;
                                        }
                                    }
                                }
                                else
                                {
                                    currentCellTypeCounts.Add(cellType, 1);
                                }
                            }

                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reset statistics.
        /// </summary>
        public virtual void Reset()
        {
            // Unlike the zeroing at the end of a pass, this removes every key, and counting
            // restarts from slice 0 into the second buffers while the first ones are shown.
            cellColorCounts.Clear();
            cellColorCounts2.Clear();
            cellTypeCounts.Clear();
            cellTypeCounts2.Clear();

            curCountBuffer = 0;
            curCountX = 0;
        }
    }
}
