using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SimpleEngine;


namespace GameOfDeath
{

    /// <summary>
    /// The numeric values 0 to 5 equal the OrientationsArray slot that Initialize stores each
    /// direction's vectors in, and GetOrientation returns the slot matching each value.
    /// </summary>
    [Flags]
    public enum GDDirection
    {
        Front = 0,
        Back = 1,
        Left = 2,
        Right = 3,
        Up = 4,
        Down = 5
    }

    public delegate bool GDFilterForCellDelegate(ref GDCell cell);


    public static partial class GDUtils
    {
        /// <summary>
        /// Shared generator that Randomize draws from to shuffle the tables; it is seeded from the
        /// current clock ticks, so the shuffles usually differ between runs.
        /// </summary>
        public static System.Random random = new System.Random((int)DateTime.Now.Ticks);
        public static int r;
        /// <summary>
        /// Each table holds 5000 entries: the values 1 to 100, fifty times each, in shuffled order.
        /// Randomize builds exactly 100 × 50 values, so changing this size needs the loops there
        /// changed to match.
        /// </summary>
        private static int randomNumberArraySize = 5000;
        /// <summary>
        /// Highest index the Random* readers use before wrapping to 0, so reads cycle over entries
        /// 0 to 4905 and the entries after that are filled but not read.
        /// </summary>
        private static int randomNumberMaxIndex = 4905;
        /// <summary>
        /// Each cursor and table pair is an independent stream: Random and RandomSign share the
        /// first, Random2 and RandomSign2 the second, and Random3 and RandomSign3 the third, so
        /// drawing from one stream does not shift the others.
        /// </summary>
        private static int randomIndex;
        private static int[] randomNumbers;
        private static int randomIndex2;
        private static int[] randomNumbers2;
        private static int randomIndex3;
        private static int[] randomNumbers3;

        /// <summary>
        /// Left as constructed. Its companion cellChangeListAll sets all four change flags and is
        /// passed by DrawLineWithBrush and DrawLineWithBrushModInc so their composites write color,
        /// type, state and modifier.
        /// </summary>
        public static GDCellChangeList cellChangeListNull = new GDCellChangeList();
        public static GDCellChangeList cellChangeListAll = new GDCellChangeList() { colorChanged = true, cellTypeChanged = true, cellStateChanged = true, cellModifierChanged = true };
        /// <summary>
        /// Shared scratch list: DrawLineWithBrushModInc overwrites its flags and cellModifier on
        /// every call, so anything read from it reflects the last such call.
        /// </summary>
        public static GDCellChangeList cellChangeListScratch = new GDCellChangeList();
        /// <summary>
        /// Must be assigned before DrawSpackle and the two line-drawing methods run, since they
        /// read cells or bounds through this field; the other drawing methods go through
        /// game.gameReactor instead.
        /// </summary>
        public static GDReactorDynamic gameReactor;
        public static GDGame game;
        /// <summary>
        /// Replaced in Initialize by a cell whose voxel coordinates, color, type, state and
        /// modifier are all zero.
        /// </summary>
        public static GDCell nullCell = new GDCell();

        /// <summary>
        /// Maps each direction to a pair of vectors. Element 0 points along the direction and
        /// element 1 is a perpendicular up vector: +Y for the four horizontal directions, -Z for Up
        /// and +Z for Down.
        /// </summary>
        public static Dictionary<GDDirection, Vector3[]> Orientations;
        /// <summary>
        /// Holds the same arrays as Orientations, indexed by the numeric direction value; its six
        /// slots stay null until Initialize runs.
        /// </summary>
        public static Vector3[][] OrientationsArray = new Vector3[6][];


        /// <summary>
        /// Fills the random tables through Randomize and builds the orientation vectors. Calling it
        /// again reshuffles the tables and rebuilds nullCell and both orientation collections.
        /// </summary>
        public static void Initialize()
        {
            Randomize();

            // empty space
            nullCell = new GDCell();
            nullCell.voxel = new GDVoxel();
            nullCell.voxel.color = 0;
            nullCell.voxel.X = 0;
            nullCell.voxel.Y = 0;
            nullCell.voxel.Z = 0;
            nullCell.cellType = 0;
            nullCell.cellState = 0;
            nullCell.cellModifier = 0;

            Orientations = new Dictionary<GDDirection, Vector3[]>();
            Orientations[GDDirection.Front] = new Vector3[2];
            Orientations[GDDirection.Front][0] = new Vector3(0, 0, 1);
            Orientations[GDDirection.Front][1] = new Vector3(0, 1, 0);

            Orientations[GDDirection.Back] = new Vector3[2];
            Orientations[GDDirection.Back][0] = new Vector3(0, 0, -1);
            Orientations[GDDirection.Back][1] = new Vector3(0, 1, 0);

            Orientations[GDDirection.Left] = new Vector3[2];
            Orientations[GDDirection.Left][0] = new Vector3(-1, 0, 0);
            Orientations[GDDirection.Left][1] = new Vector3(0, 1, 0);

            Orientations[GDDirection.Right] = new Vector3[2];
            Orientations[GDDirection.Right][0] = new Vector3(1, 0, 0);
            Orientations[GDDirection.Right][1] = new Vector3(0, 1, 0);

            Orientations[GDDirection.Up] = new Vector3[2];
            Orientations[GDDirection.Up][0] = new Vector3(0, 1, 0);
            Orientations[GDDirection.Up][1] = new Vector3(0, 0, -1);

            Orientations[GDDirection.Down] = new Vector3[2];
            Orientations[GDDirection.Down][0] = new Vector3(0, -1, 0);
            Orientations[GDDirection.Down][1] = new Vector3(0, 0, 1);

            // These slots hold the same array objects as the dictionary entries, so a vector
            // edited through one is seen through the other.
            OrientationsArray[0] = Orientations[GDDirection.Front];
            OrientationsArray[1] = Orientations[GDDirection.Back];
            OrientationsArray[2] = Orientations[GDDirection.Left];
            OrientationsArray[3] = Orientations[GDDirection.Right];
            OrientationsArray[4] = Orientations[GDDirection.Up];
            OrientationsArray[5] = Orientations[GDDirection.Down];
        }

        /// <summary>
        /// Reads OrientationsArray by slot; values outside 0 to 5 fall back to Front's vectors. It
        /// returns the stored array itself, so a caller that writes into it changes the shared
        /// orientation.
        /// </summary>
        public static Vector3[] GetOrientation(GDDirection d)
        {
            switch (d)
            {
                case GDDirection.Front:
                    return OrientationsArray[0];
                case GDDirection.Back:
                    return OrientationsArray[1];
                case GDDirection.Left:
                    return OrientationsArray[2];
                case GDDirection.Right:
                    return OrientationsArray[3];
                case GDDirection.Up:
                    return OrientationsArray[4];
                case GDDirection.Down:
                    return OrientationsArray[5];
                default:
                    return OrientationsArray[0];
            }
        }


        /// <summary>
        /// Shuffles each table independently and then resets all three cursors. Each element is
        /// taken at a random position out of a list of the 5000 values and appended, which yields a
        /// permutation of that multiset. The arrays are allocated on the first call only and reused
        /// afterwards.
        /// </summary>
        public static void Randomize()
        {
            if (randomNumbers == null)
            {
                randomNumbers = new int[randomNumberArraySize];
            }
            if (randomNumbers2 == null)
            {
                randomNumbers2 = new int[randomNumberArraySize];
            }
            if (randomNumbers3 == null)
            {
                randomNumbers3 = new int[randomNumberArraySize];
            }

            List<Int32> temp = new List<int>(5000);
            List<Int32> temp2 = new List<int>(5000);
            List<Int32> temp3 = new List<int>(5000);

            int i = 0;
            int j = 0;
            // 100 values × 50 copies = 5000 entries per list, which must equal
            // randomNumberArraySize.
            for (i = 1; i <= 100; i++)
            {
                for (j = 0; j < 50; j++)
                {
                    temp.Add(i);
                    temp2.Add(i);
                    temp3.Add(i);
                }
            }

            int count = 0;
            int rand = 0;
            // Each removal shrinks the list by one, so the loop runs exactly 5000 times and count
            // ends at the array length.
            while (temp.Count > 0)
            {
                rand = random.Next(0, temp.Count);
                randomNumbers[count] = temp[rand];
                temp.RemoveAt(rand);
                count++;
            }

            count = 0;
            while (temp2.Count > 0)
            {
                rand = random.Next(0, temp2.Count);
                randomNumbers2[count] = temp2[rand];
                temp2.RemoveAt(rand);
                count++;
            }

            count = 0;
            while (temp3.Count > 0)
            {
                rand = random.Next(0, temp3.Count);
                randomNumbers3[count] = temp3[rand];
                temp3.RemoveAt(rand);
                count++;
            }

            temp = null;
            temp2 = null;
            temp3 = null;

            randomIndex = 0;
            randomIndex2 = 0;
            randomIndex3 = 0;
        }

        /// <summary>
        /// Advances the cursor before reading, so the first call after Randomize returns entry 1,
        /// and after entry 4905 it wraps to entry 0. Results run from 1 to 100, each about equally
        /// often across a full cycle.
        /// </summary>
        public static int Random()
        {
            randomIndex++;
            if (randomIndex > randomNumberMaxIndex)
            {
                randomIndex = 0;
            }
            return randomNumbers[randomIndex];
        }

        public static int Random2()
        {
            randomIndex2++;
            if (randomIndex2 > randomNumberMaxIndex)
            {
                randomIndex2 = 0;
            }
            return randomNumbers2[randomIndex2];
        }

        public static int Random3()
        {
            randomIndex3++;
            if (randomIndex3 > randomNumberMaxIndex)
            {
                randomIndex3 = 0;
            }
            return randomNumbers3[randomIndex3];
        }

        /// <summary>
        /// Maps a table value of 1 to 100 onto 0 to max - 1. percent is the span of table values
        /// per result. Subtracting just over 0.5 before rounding sends exact halves downward
        /// instead of leaving them to Math.Round's ties-to-even. With max 10, values 1 to 10 give
        /// 0, 11 to 20 give 1, and 91 to 100 give 9. A max above 100 still yields only 100 distinct
        /// results.
        /// </summary>
        public static int Random(int max)
        {
            int val = Random();
            double percent = 100.0 / (double)max;

            return (int)Math.Round( (val / percent) - 0.500000001 );
        }

        /// <summary>
        /// Consumes the same cursor and table as Random(). Integer division maps values 1 to 49 to
        /// -1 and values 50 to 99 to +1.
        /// </summary>
        public static int RandomSign()
        {
            randomIndex++;
            if (randomIndex > randomNumberMaxIndex)
            {
                randomIndex = 0;
            }
            return (int)((randomNumbers[randomIndex] / 50) * 2) - 1;
        }

        public static int RandomSign2()
        {
            randomIndex2++;
            if (randomIndex2 > randomNumberMaxIndex)
            {
                randomIndex2 = 0;
            }
            return (int)((randomNumbers2[randomIndex2] / 50) * 2) - 1;
        }

        public static int RandomSign3()
        {
            randomIndex3++;
            if (randomIndex3 > randomNumberMaxIndex)
            {
                randomIndex3 = 0;
            }
            return (int)((randomNumbers3[randomIndex3] / 50) * 2) - 1;
        }

        /// <summary>
        /// Splits the 1 to 100 range into equal bands, one per argument. With three arguments
        /// factor is about 33.3, so 1 to 33 pick the first, 34 to 66 the second and 67 to 99 the
        /// third; the clamp keeps 100 from indexing past the last. Needs at least one argument.
        /// </summary>
        public static string PickString( params string[]  args)
        {
            float factor = 100.0f / args.Length;
            int selection = (int)((float)Random() / factor);
      
            if (selection >= args.Length) selection = args.Length - 1;

            return args[selection];
        }

        /// <summary>
        /// Picks one of the first count entries through Random(count), which returns 0 to count -
        /// 1. A count larger than the array returns an empty string instead of indexing.
        /// </summary>
        public static string PickString(string[] args, int count)
        {
            if (count <= args.Length)
            {
                return args[Random(count)];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Zeroes type, state, modifier and voxel color but leaves the voxel coordinates, so the
        /// cell keeps its place on the board. FillNull does the same, and it is FillNull that
        /// DrawTweenedEllipses passes as a cell function.
        /// </summary>
        public static void NullCell(GDCell cell)
        {
            cell.cellType = 0;
            cell.cellState = 0;
            cell.cellModifier = 0;
            cell.voxel.color = 0;
        }


        /// <summary>
        /// Loads the named texture through SECore.contentScratch and returns a width × height array
        /// indexed [x, y].
        /// </summary>
        public static Color[,] LoadTextureData(string texName)
        {
            Texture2D tex = SECore.contentScratch.Load<Texture2D>(texName);
            Color[] colors1D = new Color[tex.Width * tex.Height];
            tex.GetData(colors1D);
            Color[,] colors2D = new Color[tex.Width, tex.Height];

            int index = 0;
            for (int x = 0; x < tex.Width; x++)
            {
                for (int y = 0; y < tex.Height; y++)
                {
                    // GetData returns pixels row by row, so pixel (x, y) sits at x + width × y in
                    // the flat array.
                    index = x + (tex.Width * y);
                    colors2D[x, y] = colors1D[index];

                    // flip red and blue channels
                    colors2D[x, y].R = colors1D[index].B;
                    colors2D[x, y].B = colors1D[index].R;
                }
            }
            return colors2D;
        }


        /// <summary>
        /// Builds the light ball cells, wraps them as brush data centred at size / 2 on each axis,
        /// and returns a brush model over that data.
        /// </summary>
        public static GDBrushModel GetLightBallModel(int _size, int _color, float _brightness)
        {
            GDBrushData brushData = GetLightBallData(_size, _color, _brightness);
            GDBrushModel brushModel = new GDBrushModel(brushData);

            return brushModel;
        }


        public static GDBrushData GetLightBallData(int _size, int _color, float _brightness)
        {
            int[,,] cells;
            cells = GetLightBallCells(_size, _color, _brightness);

            int center = _size / 2;
            GDVector3Int cellsCenter = new GDVector3Int(center, center, center);

            GDBrushData brushData = new GDBrushData(cells);
            brushData.Center = cellsCenter;

            return brushData;
        }

        /// <summary>
        /// Fills a cube of size³ cells with a sphere of radius size / 2 about cell (size/2, size/2,
        /// size/2). It compares squared distances, so no square root is taken. Cells outside get 0.
        /// Inside, the alpha byte falls linearly with squared distance, from 128 × _brightness at
        /// the centre to 0 at the rim, clamped to 0 to 255, over the caller's RGB.
        /// </summary>
        public static int[,,] GetLightBallCells(int _size, int _color, float _brightness)
        {
            int[,,] cells = new int[_size, _size, _size];

            // Drops the caller's alpha byte so only the computed brightness lands in the top byte.
            int kolor = _color & 0x00ffffff;
            int ss = _size / 2;
            int distanceSquare = (int)Math.Pow(ss, 2); ;
            int brightness;
            int distance;

            GDVector3Int center = new GDVector3Int(ss, ss, ss);

            for (int x = 0; x < _size; x++)
            {
                for (int y = 0; y < _size; y++)
                {
                    for (int z = 0; z < _size; z++)
                    {
                        distance = (int)(Math.Pow(x - center.X, 2) + Math.Pow(y - center.Y, 2) + Math.Pow(z - center.Z, 2));
                        if (distance > distanceSquare)
                        {
                            cells[x, y, z] = 0;
                        }
                        else
                        {
                            // Example: size 9 gives radius 4 and distanceSquare 16. With
                            // _brightness 1 the centre gets 128, a cell at squared distance 8 gets
                            // 64, and one at 16 gets 0.
                            brightness = (int)((128 - (((float)distance / (float)distanceSquare) * 128)) * _brightness);
                            brightness = Math.Max(0, brightness);
                            brightness = Math.Min(brightness, 255);
                            // Brightness values of 128 or more set the sign bit, so such cells are
                            // negative ints while still packed as ARGB.
                            cells[x, y, z] = (brightness << 24 | kolor);
                        }
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Same wrapping as GetLightBallModel, but over alpha ball cells with white as the base
        /// color.
        /// </summary>
        public static GDBrushModel GetAlphaBallModel(int _size, float _brightness)
        {
            int[,,] cells = GetAlphaBallCells(_size, _brightness);

            int center = _size / 2;
            GDVector3Int cellsCenter = new GDVector3Int(center, center, center);

            GDBrushData brushData = new GDBrushData(cells);
            brushData.Center = cellsCenter;

            GDBrushModel brushModel = new GDBrushModel(brushData);
            return brushModel;
        }

        public static GDBrushModel GetColoredAlphaBallModel(int _size, float _brightness, int _baseColor)
        {
            int[,,] cells = GetColoredAlphaBallCells(_size, _brightness, _baseColor);

            int center = _size / 2;
            GDVector3Int cellsCenter = new GDVector3Int(center, center, center);

            GDBrushData brushData = new GDBrushData(cells);
            brushData.Center = cellsCenter;

            GDBrushModel brushModel = new GDBrushModel(brushData);
            return brushModel;
        }


        /// <summary>
        /// Passes base color 0x00FFFFFF, so the cells carry white RGB and only the alpha varies.
        /// </summary>
        public static int[,,] GetAlphaBallCells(int _size, float _brightness)
        {
            return GetColoredAlphaBallCells(_size, _brightness, 0x00FFFFFF);
        }

        /// <summary>
        /// Unlike the other ball builders, this one uses size / 2 - 1 for both the radius and the
        /// centre, and it sets cells outside the sphere to -1 (every bit set) rather than 0.
        /// </summary>
        public static int[,,] GetColoredAlphaBallCells(int _size, float _brightness, int baseColor)
        {
            int[,,] cells = new int[_size, _size, _size];

            int ss = _size / 2 - 1;
            int distanceSquare = (int)Math.Pow(ss, 2);
            float normalDistance;
            int brightness;
            int distance;
            
            GDVector3Int center = new GDVector3Int(ss, ss, ss);
            


            for (int x = 0; x < _size; x++)
            {
                for (int y = 0; y < _size; y++)
                {
                    for (int z = 0; z < _size; z++)
                    {
                        distance = (int)(Math.Pow(x - center.X, 2) + Math.Pow(y - center.Y, 2) + Math.Pow(z - center.Z, 2));
                        if (distance > distanceSquare)
                        {
                            cells[x, y, z] = -1;
                        }
                        else
                        {
                            // Inside the sphere, alpha rises from 0 at the centre to 255 at the
                            // rim as 255 × normalDistance^_brightness, so _brightness acts as an
                            // exponent. normalDistance is the squared distance over the squared
                            // radius. Example: size 10 gives radius 4 and distanceSquare 16. A
                            // cell at squared distance 4 has normalDistance 0.25, which gives
                            // alpha 63 with exponent 1 and 15 with exponent 2.
                            normalDistance = (float)Math.Min(1, (float)distance / (float)distanceSquare);
                            brightness = (int)(float)(255 - ((1.0 - (Math.Pow(normalDistance, _brightness))) * 255));
                            brightness = Math.Max(0, brightness);
                            brightness = Math.Min(brightness, 255);

                            // baseColor is ORed in without masking, so any bits it has in the top
                            // byte merge with the computed alpha.
                            cells[x, y, z] = (brightness << 24 | baseColor);

                        }
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Solid sphere of radius size / 2 around cell (size/2, size/2, size/2): cells within it
        /// get baseColor unchanged, and all others get 0.
        /// </summary>
        public static int[,,] GetBallCells(int _size, int baseColor)
        {
            int[,,] cells = new int[_size, _size, _size];

            int ss = _size / 2;
            int distanceSquare = (int)Math.Pow(ss, 2);
  
            int distance;

            GDVector3Int center = new GDVector3Int(ss, ss, ss);

            for (int x = 0; x < _size; x++)
            {
                for (int y = 0; y < _size; y++)
                {
                    for (int z = 0; z < _size; z++)
                    {
                        distance = (int)(Math.Pow(x - center.X, 2) + Math.Pow(y - center.Y, 2) + Math.Pow(z - center.Z, 2));
                        if (distance > distanceSquare)
                        {
                            cells[x, y, z] = 0;
                        }
                        else
                        {
                            cells[x, y, z] = baseColor;
                        }
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// Same model construction as the other ball models, centred at size / 2 on each axis.
        /// </summary>
        public static GDBrushModel GetBallModel(int _size, int _color)
        {
            int[,,] cells = GetBallCells(_size, _color);

            int center = _size / 2;
            GDVector3Int cellsCenter = new GDVector3Int(center, center, center);

            GDBrushData brushData = new GDBrushData(cells);
            brushData.Center = cellsCenter;

            GDBrushModel brushModel = new GDBrushModel(brushData);
            return brushModel;
        }





        /// <summary>
        /// Writes all 26 cells of the 3×3×3 block around the cell into retList, which must hold at
        /// least 26 entries. Entries 0 to 6 use only minus offsets, 7 to 13 only plus offsets, and
        /// 14 to 25 mix signs. There is no bounds check, so the cell must lie at least one index
        /// inside every edge of the board.
        /// </summary>
        public static void GetAllNeighborsFast(ref GDCell cell, ref GDCell[][][] gameBoard, ref GDCell[] retList)
        {

            int x = cell.voxel.X;
            int y = cell.voxel.Y;
            int z = cell.voxel.Z;

            int xPlus = x + 1;
            int xMinus = x - 1;
            int yPlus = y + 1;
            int yMinus = y - 1;
            int zPlus = z + 1;
            int zMinus = z - 1;

            retList[0] = gameBoard[xMinus][y][z];
            retList[1] = gameBoard[x][yMinus][z];
            retList[2] = gameBoard[x][y][zMinus];
            retList[3] = gameBoard[xMinus][yMinus][z];
            retList[4] = gameBoard[xMinus][y][zMinus];
            retList[5] = gameBoard[x][yMinus][zMinus];
            retList[6] = gameBoard[xMinus][yMinus][zMinus];
            retList[7] = gameBoard[xPlus][y][z];
            retList[8] = gameBoard[x][yPlus][z];
            retList[9] = gameBoard[x][y][zPlus];
            retList[10] = gameBoard[xPlus][yPlus][z];
            retList[11] = gameBoard[xPlus][y][zPlus];
            retList[12] = gameBoard[x][yPlus][zPlus];
            retList[13] = gameBoard[xPlus][yPlus][zPlus];
            retList[14] = gameBoard[xPlus][yMinus][z];
            retList[15] = gameBoard[xMinus][yPlus][z];
            retList[16] = gameBoard[xPlus][y][zMinus];
            retList[17] = gameBoard[xMinus][y][zPlus];
            retList[18] = gameBoard[x][yPlus][zMinus];
            retList[19] = gameBoard[x][yMinus][zPlus];
            retList[20] = gameBoard[xPlus][yPlus][zMinus];
            retList[21] = gameBoard[xPlus][yMinus][zPlus];
            retList[22] = gameBoard[xMinus][yPlus][zPlus];
            retList[23] = gameBoard[xPlus][yMinus][zMinus];
            retList[24] = gameBoard[xMinus][yPlus][zMinus];
            retList[25] = gameBoard[xMinus][yMinus][zPlus];
        }

        /// <summary>
        /// Writes the six face neighbours. Slots 0, 1 and 2 are -x, -y and -z; slots 3, 4 and 5 are
        /// +x, +y and +z, so slots i and i + 3 lie on opposite sides. GetSproutVector relies on
        /// this pairing, and the two *Fast counters read these six slots. Like GetAllNeighborsFast,
        /// it needs the cell one index inside every board edge.
        /// </summary>
        public static void GetOrthoNeighborsFast(ref GDCell cell, ref GDCell[][][] gameBoard, ref GDCell[] retList)
        {
            int x = cell.voxel.X;
            int y = cell.voxel.Y;
            int z = cell.voxel.Z;

            retList[0] = gameBoard[x - 1][y][z];
            retList[1] = gameBoard[x][y - 1][z];
            retList[2] = gameBoard[x][y][z - 1];
            retList[3] = gameBoard[x + 1][y][z];
            retList[4] = gameBoard[x][y + 1][z];
            retList[5] = gameBoard[x][y][z + 1];
        }


        /// <summary>
        /// Counts the number of neighbors equal to the passed in type in an Orthogonal plane: Up, Down, Left, Right, Front, Back.
        /// Thus there are 6 Orthogonal neighbors, +x, -x, +y, -y, +z, -z
        /// </summary>
        public static int CountOrthoNeighbors(ref GDCell cell, ref GDCell[][][] gameBoard, int type)
        {
            // Reads x ± 1, y ± 1 and z ± 1 directly, so the cell must not be on the board's outer
            // layer.
            int count = 0;
            int x = cell.voxel.X;
            int y = cell.voxel.Y;
            int z = cell.voxel.Z;

            if (gameBoard[x - 1][y][z].cellType == type)
                count++;
            if (gameBoard[x + 1][y][z].cellType == type)
                count++;
            if (gameBoard[x][y - 1][z].cellType == type)
                count++;
            if (gameBoard[x][y + 1][z].cellType == type)
                count++;
            if (gameBoard[x][y][z - 1].cellType == type)
                count++;
            if (gameBoard[x][y][z + 1].cellType == type)
                count++;

            return count;
        }

        /// <summary>
        /// Counts exact type matches in slots 0 to 5, which hold the face neighbours only when the
        /// array was filled by GetOrthoNeighborsFast; this avoids a second board lookup when the
        /// neighbours are already gathered.
        /// </summary>
        public static int CountOrthoNeighborsFast(ref GDCell[] neighbors, int type)
        {
            int count = 0;

            if (neighbors[0].cellType == type)
                count++;
            if (neighbors[1].cellType == type)
                count++;
            if (neighbors[2].cellType == type)
                count++;
            if (neighbors[3].cellType == type)
                count++;
            if (neighbors[4].cellType == type)
                count++;
            if (neighbors[5].cellType == type)
                count++;

            return count;
        }

        /// <summary>
        /// Counts face neighbours whose type shares at least one set bit with mask. With mask 6,
        /// types 2, 4, 6 and 7 count, while types 1 and 8 do not.
        /// </summary>
        public static int CountOrthoNeighborsMask(ref GDCell cell, ref GDCell[][][] gameBoard, int mask)
        {
            int count = 0;
            int x = cell.voxel.X;
            int y = cell.voxel.Y;
            int z = cell.voxel.Z;

            if ((gameBoard[x - 1][y][z].cellType & mask) > 0)
                count++;
            if ((gameBoard[x + 1][y][z].cellType & mask) > 0)
                count++;
            if ((gameBoard[x][y - 1][z].cellType & mask) > 0)
                count++;
            if ((gameBoard[x][y + 1][z].cellType & mask) > 0)
                count++;
            if ((gameBoard[x][y][z - 1].cellType & mask) > 0)
                count++;
            if ((gameBoard[x][y][z + 1].cellType & mask) > 0)
                count++;

            return count;
        }

        /// <summary>
        /// Applies the same mask test as CountOrthoNeighborsMask to the six slots gathered by
        /// GetOrthoNeighborsFast.
        /// </summary>
        public static int CountOrthoNeighborsMaskFast(ref GDCell[] neighbors, int mask)
        {
            int count = 0;

            if ((neighbors[0].cellType & mask) > 0)
                count++;
            if ((neighbors[1].cellType & mask) > 0)
                count++;
            if ((neighbors[2].cellType & mask) > 0)
                count++;
            if ((neighbors[3].cellType & mask) > 0)
                count++;
            if ((neighbors[4].cellType & mask) > 0)
                count++;
            if ((neighbors[5].cellType & mask) > 0)
                count++;

            return count;
        }


  

        /// <summary>
        /// Picks a growth direction toward empty space. It refills retList with the face
        /// neighbours, then on each axis sets that component toward a side whose neighbour has type
        /// 0. A draw above 50 checks the minus side first, otherwise the plus side first, so when
        /// both sides are empty each is chosen about half the time. Every call advances the first
        /// random stream, and the fallback below advances all three.
        /// </summary>
        public static Vector3 GetSproutVector(ref GDCell cell, ref GDCell[][][] gameBoard, ref GDCell[] retList)
        {
            GetOrthoNeighborsFast(ref cell, ref gameBoard, ref retList);
           
            Vector3 vect = new Vector3(0);

            // Example: -x filled, +x empty, both y neighbours filled, -z empty and +z filled.
            // Either branch gives (1, 0, -1), because each axis has at most one empty side.
            if (Random() > 50)
            {
                if (retList[0].cellType == 0)
                {
                    vect.X = -1;
                }
                else if (retList[3].cellType == 0)
                {
                    vect.X = 1;
                }
                if (retList[1].cellType == 0)
                {
                    vect.Y = -1;
                }
                else if (retList[4].cellType == 0)
                {
                    vect.Y = 1;
                }
                if (retList[2].cellType == 0)
                {
                    vect.Z = -1;
                }
                else if (retList[5].cellType == 0)
                {
                    vect.Z = 1;
                }
            }
            else
            {
                if (retList[3].cellType == 0)
                {
                    vect.X = 1;
                }
                else if (retList[0].cellType == 0)
                {
                    vect.X = -1;
                }
                if (retList[4].cellType == 0)
                {
                    vect.Y = 1;
                }
                else if (retList[1].cellType == 0)
                {
                    vect.Y = -1;
                }
                if (retList[5].cellType == 0)
                {
                    vect.Z = 1;
                }
                else if (retList[2].cellType == 0)
                {
                    vect.Z = -1;
                }
            }

            // Reached only when all six face neighbours have a nonzero type, since any empty one
            // sets its axis above.
            if (vect.X == 0 && vect.Y == 0 && vect.Z == 0)
            {
                vect.X = RandomSign();
                vect.Y = RandomSign2();
                vect.Z = RandomSign3();
            }

            return vect;
        }

        // Adds color proportional to alpha of source 
        public static unsafe int AddLightToPixel(GDCompositionArgs* args)
        {
            uint tA = ((uint)args->colorTarget & 0xff000000) >> 24;
            uint tR = ((uint)args->colorTarget & 0x00ff0000) >> 16;
            uint tG = ((uint)args->colorTarget & 0x0000ff00) >> 8 ;
            uint tB = ((uint)args->colorTarget & 0x000000ff);

            uint sA = ((uint)args->colorSource & 0xff000000) >> 24;
            uint sR = ((uint)args->colorSource & 0x00ff0000) >> 16;
            uint sG = ((uint)args->colorSource & 0x0000ff00) >> 8;
            uint sB = ((uint)args->colorSource & 0x000000ff);
            
            // The weight is the source alpha times args->factor, a 16-bit fraction of full
            // strength: alpha 255 with factor 255 gives 65025 out of 65535.
            uint factor = sA * (uint)args->factor;
            // The new alpha is the target alpha plus the weight / 256, capped at 255 and placed in
            // the top byte.
            sA = Math.Min(((tA << 8) + factor) >> 8, 255) << 24;
            // antiFactor is the weight's complement in 16 bits. It stays non-negative while the
            // weight is at most 0xFFFF, which holds for any source alpha when args->factor is at
            // most 257.
            uint antiFactor = (0x00ffff) - factor;
            
            // Each sum is at most 255 × 0xFFFF, so its bits 16 to 23 hold the blended channel. Red
            // stays there, green shifts down 8 and blue down 16. Example: weight 65025, antiFactor
            // 510, source red 200 and target red 100 give 13,056,000, whose bits 16 to 23 are 199.
            sR = (sR * factor + tR * antiFactor) & 0x00ff0000;
            sG = ((sG * factor + tG * antiFactor) & 0x00ff0000) >> 8;
            sB = ((sB * factor + tB * antiFactor) & 0x00ff0000) >> 16;
                      
            return (int) (sA | sR | sG | sB);

        }

        // Adds color to pixel, clipping at max
        public static unsafe int AddColorToPixel(GDCompositionArgs *args)
        {
            // Each channel is summed separately and capped at 255, so no carry spills into the
            // next byte. Example: target red 200 plus source red 100 gives 255.
            int targetA = (int)(((uint)args->colorTarget & 0xff000000) >> 24);
            int targetR = ((args->colorTarget & 0x00ff0000) >> 16);
            int targetG = ((args->colorTarget & 0x0000ff00) >> 8);
            int targetB = ((args->colorTarget & 0x000000ff));

            int sourceA = (int)(((uint)args->colorSource & 0xff000000) >> 24);
            int sourceR = (args->colorSource & 0x00ff0000) >> 16;
            int sourceG = (args->colorSource & 0x0000ff00) >> 8;
            int sourceB = (args->colorSource & 0x000000ff);

            sourceA = Math.Min(sourceA + targetA, 255);
            sourceR = Math.Min(sourceR + targetR, 255);
            sourceG = Math.Min(sourceG + targetG, 255);
            sourceB = Math.Min(sourceB + targetB, 255);

            return (sourceA << 24 | sourceR << 16 | sourceG << 8 | sourceB);
        }

        /// <summary>
        /// Bitwise AND over all 32 bits, alpha included; the channels are not handled separately.
        /// </summary>
        public static unsafe int AndColorToPixel(GDCompositionArgs* args)
        {
            return args->colorTarget & args->colorSource;
        }

        /// <summary>
        /// Bitwise OR over all 32 bits, alpha included, so each channel can only gain bits.
        /// </summary>
        public static unsafe int OrColorToPixel(GDCompositionArgs* args)
        {
            return args->colorTarget | args->colorSource;
        }

        /// <summary>
        /// Subtracts source from target per channel, alpha included, floored at 0 so no borrow
        /// crosses into the next byte. Example: target green 40 minus source green 90 gives 0.
        /// </summary>
        public static unsafe int SubtractColorFromPixel(GDCompositionArgs* args)
        {
            int targetA = (int)(((uint)args->colorTarget & 0xff000000) >> 24);
            int targetR = (args->colorTarget & 0x00ff0000) >> 16;
            int targetG = (args->colorTarget & 0x0000ff00) >> 8;
            int targetB = (args->colorTarget & 0x000000ff);

            int sourceA = (int)(((uint)args->colorSource & 0xff000000) >> 24);
            int sourceR = (args->colorSource & 0x00ff0000) >> 16;
            int sourceG = (args->colorSource & 0x0000ff00) >> 8;
            int sourceB = (args->colorSource & 0x000000ff);

            sourceA = Math.Max(targetA - sourceA, 0);
            sourceR = Math.Max(targetR - sourceR, 0);
            sourceG = Math.Max(targetG - sourceG, 0);
            sourceB = Math.Max(targetB - sourceB, 0);

            return (sourceA << 24 | sourceR << 16 | sourceG << 8 | sourceB);
        }

        /// <summary>
        /// Adds colors both the same alpha or one the alpha of the other to brighten or darken the frag
        /// </summary>
        public static unsafe int AverageColorsInPixel(GDCompositionArgs *args)
        {
            // targetA is shifted only 16 bits, so it holds the target alpha × 256. That matches
            // the scale of the source alpha times args->factor, and newA brings their sum back to
            // a 0 to 255 scale.
            uint targetA = ((uint)(args->colorTarget & 0xff000000) >> 16);
            uint sourceA = ((uint)(args->colorSource & 0xff000000) >> 24);

            sourceA *= (uint)args->factor;
            uint newA = (sourceA + targetA) >> 8;
            // A combined alpha of 0 returns 0 (fully transparent black), which also keeps the
            // divisions below from dividing by zero.
            if (newA == 0)
                return 0;
            if (newA > 0xff)
                newA = 0xff;

            uint targetR = ((uint)(args->colorTarget & 0x00ff0000) >> 16);
            uint targetG = ((uint)(args->colorTarget & 0x0000ff00) >> 8);
            uint targetB = ((uint)(args->colorTarget & 0x000000ff));

            uint sourceR = ((uint)(args->colorSource & 0x00ff0000) >> 16);
            uint sourceG = ((uint)(args->colorSource & 0x0000ff00) >> 8);
            uint sourceB = ((uint)(args->colorSource & 0x000000ff));

            // factor1 and factor2 are each color's share of the new alpha in 1/256 units,
            // truncated by integer division. Channel sums are capped at 0xFFFF, and bits 8 to 15
            // become the channel. Example: target alpha 128, source alpha 128 and factor 128 give
            // targetA 32768, sourceA 16384, newA 192 and shares 170 and 85. Target red 90 and
            // source red 180 then give 30600, so red is 119. A source alpha of 0 leaves the target
            // channels unchanged.
            uint factor1 = targetA / newA;
            uint factor2 = sourceA / newA;
            sourceR = targetR * factor1 + sourceR * factor2;
            sourceR = sourceR > 0x00ffff ? 0x00ffff : sourceR;
            sourceG = targetG * factor1 + sourceG * factor2;
            sourceG = sourceG > 0x00ffff ? 0x00ffff : sourceG;
            sourceB = targetB * factor1 + sourceB * factor2;
            sourceB = sourceB > 0x00ffff ? 0x00ffff : sourceB;

            // Red moves from bits 8 to 15 up to bits 16 to 23, green already sits at bits 8 to 15,
            // and blue moves down to bits 0 to 7.
            return (int)(newA << 24) | (int)((sourceR & 0x00ffff00) << 8 | (sourceG & 0x00ffff00) | (sourceB & 0x00ffff00) >> 8);
        }

        /// <summary>
        /// Increases alpha by the factor
        /// </summary>
        public static unsafe int AddAlphaToPixel(GDCompositionArgs *args)
        {
            // Only the top byte changes and RGB is carried over. Example: alpha 200 plus factor
            // 100 caps at 255.
            int targetA = (int)(((uint)args->colorTarget & 0xff000000) >> 24);
            targetA = Math.Min(args->factor + targetA, 255);
            return (args->colorTarget & 0x00ffffff | targetA << 24);
        }

        /// <summary>
        /// Decreases alpha by the factor
        /// </summary>
        public static unsafe int SubtractAlphaFromPixel(GDCompositionArgs *args)
        {
            // Only the top byte changes. Example: alpha 30 minus factor 50 floors at 0.
            int targetA = (int)(((uint)args->colorTarget & 0xff000000) >> 24);
            targetA = Math.Max(targetA - args->factor, 0);
            return (args->colorTarget & 0x00ffffff | targetA << 24);
        }

        /// <summary>
        /// Null out Cell type, state, modifier
        /// </summary>
        /// <param name="cell"></param>
        public static void FillNull(GDCell cell)
        {
            // Same effect as NullCell; DrawTweenedEllipses assigns this method to args.function
            // when hollowing.
            cell.cellType = 0;
            cell.cellState = 0;
            cell.cellModifier = 0;
            cell.voxel.color = 0;
        }

        private static object locker = new object();

        /// <summary>
        /// Draws a branching tube. The flipper comes first, then each joint gets a solid bridge of
        /// interpolated rings from the flipper's last ring to the joint's start ellipse. All bridge
        /// shells are in place before any is hollowed. The second pass clears each bridge's inside,
        /// moves the joint flipper's start centre to where that bridge ends, and recurses.
        /// Recursion stops wherever joints is null.
        /// </summary>
        public static void DrawTube(GDShapeFlipperArgs args, GDShapeJointArgs[] joints)
        {
            // lastEllipse is the flipper's final ring and the start of every bridge leaving this
            // tube.
            GDShapeEllipsisArgs lastEllipse = DrawFlipper(args);


            if (joints != null)
            {
                for (int i = 0; i < joints.Length; i++)
                {
                    GDShapeEllipsisArgs ellipse = joints[i].newFlipper.startEllipsis;
                    DrawTweenedEllipses(lastEllipse, ellipse, joints[i].blendDistance, false);
                }


                for (int i = 0; i < joints.Length; i++)
                {
                    GDShapeEllipsisArgs ellipse = joints[i].newFlipper.startEllipsis;
                    GDShapeEllipsisArgs newEllipse = DrawTweenedEllipses(lastEllipse, 
                        ellipse, 
                        joints[i].blendDistance,
                        true);
                    joints[i].newFlipper.startEllipsis.center = newEllipse.center;
                    DrawTube(joints[i].newFlipper, joints[i].joints);
                }
            }
        }

        /// <summary>
        /// Takes distance steps, interpolating the radii and orientation linearly from start toward
        /// end with factor i / distance, so the end values themselves are never reached. The centre
        /// advances one voxel along the current normalized orientation each step; endEllipse's
        /// centre is not used. Non-hollow mode draws each ring outline with the start's function
        /// and thickness, while hollow mode clears the inside with FillNull at radii one smaller.
        /// Example: rLong 10 to 6 over distance 4 gives 10, 9, 8, 7.
        /// </summary>
        public static GDShapeEllipsisArgs DrawTweenedEllipses(GDShapeEllipsisArgs startEllipse,
                                                              GDShapeEllipsisArgs endEllipse,
                                                              Int32 distance, Boolean hollow)
        {
            Vector3 sOrient = startEllipse.orientation;
            Vector3 eOrient = endEllipse.orientation;
            Vector3 orientTraverse = (eOrient - sOrient);
            Vector3 orientIter = sOrient;

            Int32 sRLong = startEllipse.rLong;
            Int32 eRLong = endEllipse.rLong;
            Int32 rLongTraverse = eRLong - sRLong;
            float rLong = (float)sRLong;

            Int32 sRShort = startEllipse.rShort;
            Int32 eRShort = endEllipse.rShort;
            Int32 rShortTraverse = eRShort - sRShort;
            float rShort = (float)sRShort;

            Vector3 center = (Vector3)startEllipse.center;
            Vector3 normOrientIter = orientIter;
            normOrientIter.Normalize();

            GDShapeEllipsisArgs args = startEllipse;

            if (hollow)
            {
                args.function = FillNull;
                args.thickness = 1;
            }

            // With distance 0 or less nothing is drawn and the start arguments come back, carrying
            // FillNull and thickness 1 in hollow mode.
            for (Int32 i = 0; i < distance; i++)
            {
                float factor = (float)i / (float)distance;
                rShort = sRShort + rShortTraverse * factor;
                rLong = sRLong + rLongTraverse * factor;
                orientIter = sOrient + orientTraverse * factor;
                normOrientIter = orientIter;
                normOrientIter.Normalize();

                args.center = new GDVector3Int(center);
                args.orientation = orientIter;
                args.rShort = (Int32)Math.Round(rShort);
                args.rLong = (Int32)Math.Round(rLong);

                if (hollow)
                {
                    // Rings with a radius of 1 or less are not hollowed. The radii are restored
                    // afterwards, so the returned arguments hold the ring's own size.
                    if (args.rShort > 1 && args.rLong > 1)
                    {
                        args.rShort = args.rShort - 1;
                        args.rLong = args.rLong - 1;
                        FillEllipse(args);
                        args.rShort = args.rShort + 1;
                        args.rLong = args.rLong + 1;
                    }
                }
                else
                {
                    DrawEllipse(args);
                }


                // Moving after drawing means the returned centre is the last ring drawn, not one
                // step past it.
                center += normOrientIter;
            }

            return args;
        }

        /// <summary>
        /// Sweeps the start ellipse along its orientation in steps of 2/3 voxel for distance × 1.5
        /// steps, about distance voxels in all; distance 10 gives 15 rings. hypot runs from 0
        /// toward 1 and drives the optional curves: the sideways offset, the radius of each axis
        /// and the long-axis rotation. Radii are scaled from the starting values captured before
        /// the loop, so attenuation does not compound. Returns startEllipsis as the last step left
        /// it, with the last ring's centre.
        /// </summary>
        public static GDShapeEllipsisArgs DrawFlipper(GDShapeFlipperArgs args)
        {
            Vector3 orient = args.startEllipsis.orientation;
            orient.Normalize();
            orient *= 0.66666666666f;

            Int32 rLong = args.startEllipsis.rLong;
            Int32 rShort = args.startEllipsis.rShort;

            Vector3 center = (Vector3)args.startEllipsis.center;
            float hypot;
            for (Int32 i = 0; i < args.distance * 1.5f; i++)
            {
                hypot = (float)i / (args.distance * 1.5f);

                if (args.offsetVector != null)
                {
                    if (args.functionOffsetAttenuation != null)
                    {
                        // Without its own curve, the offset grows linearly with hypot, bending the
                        // path toward offsetVector by the end.
                        args.startEllipsis.center = new GDVector3Int(center + args.offsetVector.Value * args.functionOffsetAttenuation.Value(hypot));
                    }
                    else
                    {
                        args.startEllipsis.center = new GDVector3Int(center + args.offsetVector.Value * hypot);
                    }
                }
                else
                {
                    args.startEllipsis.center = new GDVector3Int(center);
                }
                if (args.functionAttenuationLong != null)
                {
                    float attenuate = args.functionAttenuationLong.Value(hypot);
                    args.startEllipsis.rLong = (int)(rLong * attenuate);
                }
                if (args.functionAttenuationShort != null)
                {
                    float attenuate = args.functionAttenuationShort.Value(hypot);
                    args.startEllipsis.rShort = (int)(rShort * attenuate);
                }

                if (args.functionAxisOffset != null)
                {
                    args.startEllipsis.longAxisOffset = args.functionAxisOffset.Value(hypot);
                }
     
                // The outline is drawn only while both radii exceed half the thickness, the same
                // test DrawEllipse applies.
                if (args.startEllipsis.rShort > (args.startEllipsis.thickness / 2) &&
                    args.startEllipsis.rLong > (args.startEllipsis.thickness / 2))
                {
                    DrawEllipse(args.startEllipsis);
                }

                // The fill is drawn one voxel inside the outline with thickness 1 and
                // fillFunction. Radii, thickness and function are then put back, so the next step
                // and the returned ellipse see the outline settings.
                if (args.fill && args.startEllipsis.rShort > 1 && args.startEllipsis.rLong > 1)
                {
                    Int32 tmpThickness = args.startEllipsis.thickness;
                    GDDelegateCell tmpFunction = args.startEllipsis.function;
                    args.startEllipsis.rShort = args.startEllipsis.rShort - 1;
                    args.startEllipsis.rLong = args.startEllipsis.rLong - 1;
                    args.startEllipsis.thickness = 1;
                    args.startEllipsis.function = args.fillFunction;
                    FillEllipse(args.startEllipsis);
                    args.startEllipsis.rShort = args.startEllipsis.rShort + 1;
                    args.startEllipsis.rLong = args.startEllipsis.rLong + 1;
                    args.startEllipsis.thickness = tmpThickness;
                    args.startEllipsis.function = tmpFunction;
                }
                center += orient;
            }

            return args.startEllipsis;
        }


        /// <summary>
        /// Fills a disc by drawing rMax concentric rings whose radii grow from 1 toward the given
        /// radii, rounding each. Example: rLong 5 and rShort 3 give rMax 5, steps 0.8 and 0.4, and
        /// rings (1,1), (2,1), (3,2), (3,2), (4,3). The do-while always draws at least one ring.
        /// </summary>
        public static void FillEllipse(GDShapeEllipsisArgs args)
        {
            Int32 rMax = 0;
            if (args.rLong > args.rShort)
            {
                rMax = args.rLong;
            }
            else
            {
                rMax = args.rShort;
            }

            // how many rings to make up
            float longStep = ((float)(args.rLong - 1)) / (float)rMax;
            float shortStep = ((float)(args.rShort - 1)) / (float)rMax;

            // fractions of a cell
            float targLong = 1;
            float targShort = 1;
            
            int count = 0;
            do
            {
                // round the voxel radii
                args.rLong = (Int32)Math.Round(targLong);
                args.rShort = (Int32)Math.Round(targShort);

                // draw the ellipse
                DrawEllipse(args);

                // increment our step indexes
                targLong += longStep;
                targShort += shortStep;

                count++;
            } while (count < rMax);
        }

        /// <summary>
        /// Rasterizes an elliptical ring by walking its perimeter and applying args.function to the
        /// board cell each point lands in. The ring is built flat in the XZ plane, turned about Y
        /// by longAxisOffset, then rotated so its normal follows args.orientation. A thickness t is
        /// drawn as 2t rings half a voxel apart, starting at radius r - t/2 with integer division:
        /// r 10 and t 4 give radii 8, 8.5 and so on up to 11.5.
        /// </summary>
        public static void DrawEllipse(GDShapeEllipsisArgs args)
        {
            // PI holds MathHelper.TwoPi, so the angle loop below covers a full turn.
            float PI = Microsoft.Xna.Framework.MathHelper.TwoPi;
            if (args.orientation == Vector3.Zero || 
                args.rShort == 0 || 
                args.rLong == 0 ||
                args.rShort <= args.thickness / 2 || 
                args.rLong <= args.thickness / 2)
                return;

            Int32 hThickness = (Int32)Math.Floor((double)args.rShort - (float)(args.thickness / 2));
            Int32 lThickness = (Int32)Math.Floor((double)args.rLong - (float)(args.thickness / 2));
            Int32 thickness = 0;
            float rShort = (float)hThickness;
            float rLong = (float)lThickness;

            // thickener
            while (thickness < args.thickness * 2)
            {
                // calculate mu: circumference of inner ring
                float mu =  3.14159265f * (3.0f * ((float)rLong + (float)rShort) - (float)Math.Sqrt((3.0f * (float)rLong + (float)rShort) * ((float)rLong + 3.0f * (float)rShort)));
                // mu is Ramanujan's perimeter approximation, so a step of 2π / mu radians moves
                // about one voxel along the ring; it is recomputed as each ring grows by half a
                // voxel.
                float step = PI / mu;

                Matrix orient = Matrix.Identity;

                // Up and Down keep the identity rotation, leaving the ring in the XZ plane.
                // Otherwise the rotation axis is Up × orientation. For downward-pointing
                // orientations the angle is computed against the vector with Y negated and used
                // with its sign, while upward ones use the absolute angle.
                if (args.orientation != Vector3.Up && args.orientation != Vector3.Down)
                {

                    if (args.orientation.Y < 0)
                    {
                        // as per http://answers.unity3d.com/questions/872655/forcing-rotation-axis-according-to-another-vector.html

                        Vector3 reverseOrient = new Vector3(args.orientation.X, -1 * args.orientation.Y , args.orientation.Z);
                        Vector3 reverseNormal = Vector3.Cross(Vector3.Up, reverseOrient);
                        reverseNormal.Normalize();
                        double reverseDelta = GetSignedAngleBetween2Vectors(Vector3.Up, reverseOrient, reverseNormal);
                        orient = Matrix.CreateFromAxisAngle(reverseNormal, (float)reverseDelta);
                    }
                    else
                    {
                        Vector3 normal = Vector3.Cross(Vector3.Up, args.orientation);
                        normal.Normalize();
                        float delta = (float)(Math.Abs(GetSignedAngleBetween2Vectors(Vector3.Up, args.orientation, normal)));
                        orient = Matrix.CreateFromAxisAngle(normal, delta);
                    }
                }
                // longOrient spins the ring within its own plane before it is tilted, which sets
                // where the long axis points.
                Matrix longOrient = Matrix.CreateRotationY(args.longAxisOffset);


                Vector3 startPoint = new Vector3(0, 0, 0);
                float iterLength = 0;

                while (iterLength <= PI)
                {
                    // When set, rLongFunction and rShortFunction scale each radius by the current
                    // angle, giving outlines other than a plain ellipse.
                    if (args.rLongFunction == null)
                    {
                        startPoint.X = rLong * (float)Math.Cos(iterLength);
                    }
                    else
                    {
                        startPoint.X = rLong * args.rLongFunction.Value(iterLength) * (float)Math.Cos(iterLength);
                    }
                    if (args.rShortFunction == null)
                    {
                        startPoint.Z = rShort * (float)Math.Sin(iterLength);
                    }
                    else
                    {
                        startPoint.Z = rShort * args.rShortFunction.Value(iterLength) * (float)Math.Sin(iterLength);
                    }

                    Vector3 start = (Vector3)args.center + Vector3.Transform(Vector3.Transform(startPoint, longOrient), orient);


                    // Points outside the padded bounds are skipped. Cells come from
                    // game.gameReactor.model, so game must be set before any ring is drawn.
                    if (game.gameReactor.reactor.InBoundsPadded(start))
                    {
                        GDCell cell = game.gameReactor.model.CellAt(start);
                        args.function(cell);
                    }

                    iterLength += step;
                }


                thickness++;
                rShort += 0.5f;
                rLong += 0.5f;
            }
        }

        /// <summary>
        /// Returns the angle between the first two vectors in radians, from the acos of their dot
        /// product, so 0 to π; equal inputs return 0 before any normalizing. The sign turns
        /// negative when Cross(From, Dest) has the same sign as the third vector on every axis
        /// where that vector is nonzero; exactly opposite vectors keep a positive π. Example: From
        /// Up, Dest (1,0,0) and third vector (0,0,-1) give the cross (0,0,-1), which matches, so
        /// the result is -π/2.
        /// </summary>
        public static double GetSignedAngleBetween2Vectors(Vector3 FromVector, Vector3 DestVector, Vector3 DestVectorsRight)
        {
            if (FromVector == DestVector)
                return 0.0; // No change

            FromVector.Normalize();
            DestVector.Normalize();
            DestVectorsRight.Normalize();

            float dotVec = Vector3.Dot(FromVector, DestVector);
            // Rounding after normalizing can push the dot product just past ±1, where Acos would
            // return NaN.
            dotVec = MathHelper.Clamp(dotVec, -1.0f, 1.0f);
            double Dangle = Math.Acos(dotVec);

            if (FromVector != -DestVector)
            {
                Vector3 ax = Vector3.Cross(FromVector, DestVector);
                if ((Math.Sign(ax.X) == Math.Sign(DestVectorsRight.X) || (DestVectorsRight.X == 0))
                    && (Math.Sign(ax.Y) == Math.Sign(DestVectorsRight.Y) || (DestVectorsRight.Y == 0))
                    && (Math.Sign(ax.Z) == Math.Sign(DestVectorsRight.Z) || (DestVectorsRight.Z == 0)))
                {
                    Dangle *= -1;
                }
            }

            return Dangle;
        }

        /// <summary>
        /// Applies function to a randomly chosen cell around center once per iteration, and cells
        /// may repeat. On each axis, a value in tenths below floor(sqrt(r)) is squared, so offsets
        /// cluster near the centre. Example: rX 16 gives sRx 4; Random(40) gives 0 to 39, so val is
        /// 0 to 3.9 and the offset 0 to 15 with a random sign. Any r below 4 gives an sR of 1, so
        /// val is at most 0.9 and that axis has no spread. Offsets are not clipped to the reaction
        /// area.
        /// </summary>
        public static void DrawSpackle(GDDelegateCell function, GDVector3Int center, Int32 rX, Int32 rY, Int32 rZ, Int32 iterations)
        {
            int sRx = (int)Math.Sqrt(rX);
            int sRy = (int)Math.Sqrt(rY);
            int sRz = (int)Math.Sqrt(rZ);

            GDVector3Int offset = new GDVector3Int();

            for (int i = 0; i < iterations; i++)
            {
                float val1 = ((float)Random(sRx * 10)) / 10.0f;
                float val2 = ((float)Random(sRy * 10)) / 10.0f;
                float val3 = ((float)Random(sRz * 10)) / 10.0f;

                offset.X = (int)(val1 * val1) * RandomSign();
                offset.Y = (int)(val2 * val2) * RandomSign2();
                offset.Z = (int)(val3 * val3) * RandomSign3(); ;

                function(gameReactor.model.CellAt(center + offset));
            }
        }

        /// <summary>
        /// Applies function to each board cell inside the axis-aligned ellipsoid (dx/rX)² +
        /// (dy/rY)² + (dz/rZ)² ≤ 1. Only its bounding box is scanned, clipped to the reaction area
        /// shrunk by one cell on each side. Example: with center (10,10,10) and radii (3,2,2),
        /// (12,11,11) scores 0.94 and (13,10,10) exactly 1, so both are filled, while (12,12,10)
        /// scores 1.44 and is not. A zero radius collapses that axis to the centre, where the score
        /// is NaN, so nothing is filled.
        /// </summary>
        public static void FillEllipsoid(GDDelegateCell function, GDVector3Int center, Int32 rX, Int32 rY, Int32 rZ)
        {
            // Indices are clipped below to the shrunken reaction area before this jagged array is
            // read.
            GDCell[][][] cells = game.gameReactor.model.BrushData.fastCells;

            Int32 xStart = game.gameReactor.reactor.ReactionAreaStart.X + 1;
            Int32 yStart = game.gameReactor.reactor.ReactionAreaStart.Y + 1;
            Int32 zStart = game.gameReactor.reactor.ReactionAreaStart.Z + 1;
            Int32 xEnd = game.gameReactor.reactor.ReactionAreaEnd.X - 1;
            Int32 yEnd = game.gameReactor.reactor.ReactionAreaEnd.Y - 1;
            Int32 zEnd = game.gameReactor.reactor.ReactionAreaEnd.Z - 1;

        
            Int32 xS = center.X - rX;
            Int32 yS = center.Y - rY;
            Int32 zS = center.Z - rZ;
            Int32 xE = center.X + rX;
            Int32 yE = center.Y + rY;
            Int32 zE = center.Z + rZ;

            if (xS < xStart) xS = xStart;
            if (yS < yStart) yS = yStart;
            if (zS < zStart) zS = zStart;
            if (xE > xEnd) xE = xEnd;
            if (yE > yEnd) yE = yEnd;
            if (zE > zEnd) zE = zEnd;
            
            int pX = 0;
            int pY = 0;
            int pZ = 0;
            GDVector3Int iter = new GDVector3Int();

            for (iter.X = xS; iter.X <= xE; iter.X++)
            {
                pX = (iter.X - center.X) * (iter.X - center.X);
                for (iter.Y = yS; iter.Y <= yE; iter.Y++)
                {
                    pY = (iter.Y - center.Y) * (iter.Y - center.Y);
                    for (iter.Z = zS; iter.Z <= zE; iter.Z++)
                    {
                        pZ = (iter.Z - center.Z) * (iter.Z - center.Z);
                        float dist = ((float)pX / (float)(rX * rX)) + ((float)pY / (float)(rY * rY)) + ((float)pZ / (float)(rZ * rZ));
                        if (dist <= 1)
                        {
                            function(cells[iter.X][iter.Y][iter.Z]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rasterizes a bilinear patch with corners u1, u2, v1 and v2, optionally rippled along its
        /// normal, and applies function to each sampled cell across thickness layers. Corners are
        /// clipped to the reaction area shrunk by one, then shifted back (thickness - 1) / 2 along
        /// the normal, and each layer sits one voxel further along. Both parameters step by 0.008,
        /// about 126 samples per edge. Waves are used only when all four arrays are non-null.
        /// </summary>
        public static void FillPlane(GDDelegateCell function, int thickness, 
                                     GDVector3Int u1, GDVector3Int u2, 
                                     GDVector3Int v1, GDVector3Int v2, 
                                     float[] magnitudesU, float[] frequenciesU, 
                                     float[] magnitudesV, float[] frequenciesV)
        {
            float TWOPI = Microsoft.Xna.Framework.MathHelper.TwoPi;
            bool useWaves = false;
            if (magnitudesU != null && frequenciesU != null && magnitudesV != null && frequenciesV != null)
            {
                useWaves = true;
            }
            else
            {
                magnitudesU = new float[0];
                frequenciesU = new float[0];
                magnitudesV = new float[0];
                frequenciesV = new float[0];
            }

            GDCell[][][] cells = game.gameReactor.model.BrushData.fastCells;

            GDIndex startIndex = game.gameReactor.reactor.ReactionAreaStart + new GDIndex(1,1,1);
            GDIndex endIndex = game.gameReactor.reactor.ReactionAreaEnd - new GDIndex(1,1,1);
            u1.Clip(startIndex, endIndex);
            u2.Clip(startIndex, endIndex);
            v1.Clip(startIndex, endIndex);
            v2.Clip(startIndex, endIndex);
            int halfps = (thickness - 1) / 2;

            Vector3 u1f = (Vector3)u1;
            Vector3 u2f = (Vector3)u2;
            Vector3 v1f = (Vector3)v1;
            Vector3 v2f = (Vector3)v2;

            Vector3 uvec = u2f - u1f;
            Vector3 vvec = v1f - u1f;
            Vector3 uvecCrossvvec = Vector3.Cross(uvec, vvec);
            uvecCrossvvec.Normalize();

            // offset is halfps along the unit normal. Thickness 5 gives halfps 2, so the layers
            // run from -2 to +2 voxels about the patch.
            Vector3 offset = halfps * uvecCrossvvec;
            Vector3 u10 = u1f - offset;
            Vector3 u20 = u2f - offset;
            Vector3 v10 = v1f - offset;
            Vector3 v20 = v2f - offset;

            // Only the lower bound is applied again after the shift; points past the upper end are
            // dropped later by the InBounds test.
            u10 = Vector3.Max(u10, (Vector3)startIndex);
            u20 = Vector3.Max(u20, (Vector3)startIndex);
            v10 = Vector3.Max(v10, (Vector3)startIndex);
            v20 = Vector3.Max(v20, (Vector3)startIndex);

            float[] triangentialFreqsU = new float[magnitudesU.Length];
            float[] triangentialFreqsV = new float[magnitudesV.Length];

            Vector3[] triangentialVectsU = new Vector3[magnitudesU.Length];
            Vector3[] triangentialVectsV = new Vector3[magnitudesV.Length];

            double val;
            float ss = 0.008f;

            // This loop runs over magnitudesU.Length but also indexes frequenciesU, magnitudesV
            // and frequenciesV, so each of those needs at least that many entries.
            for (int i = 0; i < magnitudesU.Length; i++)
            {
                triangentialFreqsU[i] = frequenciesU[i] * TWOPI;
                triangentialFreqsV[i] = frequenciesV[i] * TWOPI;
                triangentialVectsU[i] = uvecCrossvvec * magnitudesU[i];
                triangentialVectsV[i] = uvecCrossvvec * magnitudesV[i];
            }

            int index = 0;
            // 1 / 0.008 is 125, so each table has 135 slots per wave term, room for the roughly
            // 126 samples the float loop takes.
            int size = (int)((1.0f / ss)) + 10;
            Vector3[] parameterization1 = new Vector3[size * magnitudesU.Length];
            float u = 0;
            while (u <= 1.0f)
            {
                if (useWaves)
                {
                    for (int i = 0; i < magnitudesU.Length; i++)
                    {
                        // (i / 2) == (i / 2.0f) holds only for even i, so even terms use sine and
                        // odd terms cosine. Each term displaces the point along the normal by
                        // magnitude × sin or cos(2π × frequency × u).
                        if ((i / 2) == (i / 2.0f))
                        {
                            val = Math.Sin(triangentialFreqsU[i] * u);
                            parameterization1[index] = triangentialVectsU[i] * (float)val;
                        }
                        else
                        {
                            val = Math.Cos(triangentialFreqsU[i] * u);
                            parameterization1[index] = triangentialVectsU[i] * (float)val;
                        }
                        index++;
                    }
                }
                u += ss;
            }

            int index2 = 0;
            Vector3[] parameterization2 = new Vector3[size * magnitudesV.Length];
            float v = 0;
            while (v <= 1.0f)
            {
                if (useWaves)
                {
                    for (int i = 0; i < magnitudesV.Length; i++)
                    {
                        if ((i / 2) == (i / 2.0f))
                        {
                            val = Math.Sin(triangentialFreqsV[i] * v);
                            parameterization2[index2] = triangentialVectsV[i] * (float)val;
                        }
                        else
                        {
                            val = Math.Cos(triangentialFreqsV[i] * v);
                            parameterization2[index2] = triangentialVectsV[i] * (float)val;
                        }
                        index2++;
                    }

                }
                v += ss;
            }


            for (int k = 0; k < thickness; k++)
            {
                u1f = u10 + (uvecCrossvvec * (float)(k));
                u2f = u20 + (uvecCrossvvec * (float)(k));
                v1f = v10 + (uvecCrossvvec * (float)(k));
                v2f = v20 + (uvecCrossvvec * (float)(k));

                int param1Index = -1;
                int param1Count = 0;
                v = 0;
                while (v <= 1.0f)
                {
                    param1Index = param1Count;

                    // startPoint runs from u2 at v = 0 to u1 at v = 1, and endPoint from v2 to v1.
                    // inter runs from endPoint at u = 0 to startPoint at u = 1, so the corners are
                    // v2 at (u 0, v 0), u2 at (u 1, v 0), v1 at (u 0, v 1) and u1 at (u 1, v 1).
                    Vector3 startPoint = (v * u1f) + ((1.0f - v) * u2f);
                    Vector3 endPoint = (v * v1f) + ((1.0f - v) * v2f);

                    index2 = 0;
                    u = 0;
                    while (u <= 1.0f)
                    {
                        Vector3 inter = (u * startPoint) + ((1.0f - u) * endPoint);

                        if (useWaves)
                        {
                            // The U wave block is chosen by the current v row: every u step in the
                            // row re-reads the same block, and param1Count leaves the row pointing
                            // at the next block. The V block advances with each u step and
                            // restarts each row, so U terms vary along v and V terms along u.
                            param1Count = param1Index;
                            for (int y = 0; y < magnitudesU.Length; y++)
                            {
                                inter += parameterization1[param1Count];
                                param1Count++;
                            }

                            for (int y = 0; y < magnitudesV.Length; y++)
                            {
                                inter += parameterization2[index2];
                                index2++;
                            }
                        }

                        if (game.gameReactor.reactor.InBounds(inter))
                        {
                            // The casts truncate each coordinate toward zero. Neighbouring samples
                            // can land in the same cell, so function may run on a cell more than
                            // once.
                            function(cells[(int)inter.X][(int)inter.Y][(int)inter.Z]);
                        }
                        u += ss;
                    }

                    v += ss;
                }
            }
        }

        /// <summary>
        /// Stamps the brush in half-voxel steps from start toward end plus 0.49999 on each axis.
        /// Each stamp composites with Copy and every change flag at the integer position, clipped
        /// to the static gameReactor's ReactionAreaStartPlus and ReactionAreaEndMinus. The first
        /// stamp lands half a step past start, and the loop stops once the integer position equals
        /// end. When start equals end the offset has length about 0.87, under 1, so nothing is
        /// drawn.
        /// </summary>
        public static void DrawLineWithBrush(GDBrushModel model, GDVector3Int start, GDVector3Int end)
        {
            Vector3 fudge = new Vector3(0.49999f, 0.49999f, 0.49999f);

            Vector3 actEnd = (Vector3)(GDVector3Int)end + fudge;
            Vector3 actStart = (Vector3)(GDVector3Int)start;
            Vector3 diff = actEnd - actStart;

            // two steps between each voxel to add a little overlap
            float step = 1.0f/2.0f;

            if (diff.Length() < 1) return;
            diff.Normalize();
            diff = diff * step;

            Vector3 pos = (Vector3)start;
            GDVector3Int posInt;
            
            do
            {
                pos = pos + diff;
                posInt = new GDVector3Int(pos);
                model.Position = (Vector3)posInt;
                game.gameReactor.model.CompositeBrushImmediateNoCheck(model, GDUtils.cellChangeListAll, GDRenderOperation.Copy,
                                                                      false,
                                                                      (GDVector3Int)gameReactor.reactor.ReactionAreaStartPlus,
                                                                      (GDVector3Int)gameReactor.reactor.ReactionAreaEndMinus);
            } while (posInt != end);
        }

        /// <summary>
        /// Walks like DrawLineWithBrush, but each step composites twice over the full reaction
        /// area. The first pass uses every change flag. The second goes through
        /// cellChangeListScratch with only the modifier flag set, limited by targetMask, and writes
        /// the running counter as the modifier. Returns the next unused counter value, so chained
        /// calls keep numbering: startMod 10 with four steps stamps 10 to 13 and returns 14. A
        /// start equal to end draws nothing and returns startMod.
        /// </summary>
        public static int DrawLineWithBrushModInc(GDBrushModel model, GDVector3Int start, GDVector3Int end, int startMod, int targetMask)
        {
            Vector3 fudge = new Vector3(0.49999f, 0.49999f, 0.49999f);
            
            Vector3 actEnd = (Vector3)(GDVector3Int)end + fudge;
            Vector3 actStart = (Vector3)(GDVector3Int)start;
            Vector3 diff = actEnd - actStart;

            // two steps between each voxel to add a little overlap
            float step = 1.0f/2.0f;

            if (diff.Length() < 1) return startMod;
            diff.Normalize();
            diff = diff * step;

            Vector3 pos = (Vector3)start;
            GDVector3Int posInt;

            // These flags are set on the shared scratch list and stay set after the call returns.
            GDUtils.cellChangeListScratch.cellTypeChanged = false;
            GDUtils.cellChangeListScratch.cellStateChanged = false;
            GDUtils.cellChangeListScratch.cellModifierChanged = true;

            int mod = startMod;
            do
            {
                pos = pos + diff;
                posInt = new GDVector3Int(pos);
                model.Position = (Vector3)posInt;
                game.gameReactor.model.CompositeBrushImmediateNoCheck(model, GDUtils.cellChangeListAll, GDRenderOperation.Copy,
                                                                      false,
                                                                      (GDVector3Int)gameReactor.reactor.ReactionAreaStart,
                                                                      (GDVector3Int)gameReactor.reactor.ReactionAreaEnd);

                // The modifier is stored before the masked composite reads the scratch list;
                // incrementing first would skip startMod.
                GDUtils.cellChangeListScratch.cellModifier = mod;
                mod++;
                game.gameReactor.model.CompositeBrushImmediateMasked(model, GDUtils.cellChangeListScratch, targetMask, GDRenderOperation.Copy,
                                                                     false,
                                                                     (GDVector3Int)game.gameReactor.reactor.ReactionAreaStart,
                                                                     (GDVector3Int)game.gameReactor.reactor.ReactionAreaEnd);
            } while (posInt != end);

            return mod;
        }




        /// <summary>
        /// Applies function to every cell of the inclusive box; start (1,1,1) to end (2,2,2) gives
        /// 8 calls. Reversed bounds on any axis draw nothing. Both corners are clipped by the
        /// reactor, and if either still fails InBounds the whole box is skipped.
        /// </summary>
        public static void FillBox(GDDelegateCell function, GDVector3Int start, GDVector3Int end)
        {
            if(start.X > end.X || start.Y > end.Y || start.Z > end.Z)
            {
                return;
            }
            
            GDCell[][][] cells = game.gameReactor.model.BrushData.fastCells;


            start = game.gameReactor.reactor.Clip(start);
            end = game.gameReactor.reactor.Clip(end);

            if(!game.gameReactor.reactor.InBounds((Vector3)start) ||
                !game.gameReactor.reactor.InBounds((Vector3)end))
            {
                return;
            }


            for (int x = start.X; x <= end.X; x++)
            {
                for (int y = start.Y; y <= end.Y; y++)
                {
                    for (int z = start.Z; z <= end.Z; z++)
                    {
                        function(cells[x][y][z]);
                    }
                }
            }
        }

        /// <summary>
        /// Passes each position of the inclusive box to function without clipping or bounds checks,
        /// so positions outside the board are left to the callee.
        /// </summary>
        public static void FillBox(GDDelegateCoordinate function, GDVector3Int start, GDVector3Int end)
        {
            if (start.X > end.X || start.Y > end.Y || start.Z > end.Z)
            {
                return;
            }

            for (int x = start.X; x <= end.X; x++)
            {
                for (int y = start.Y; y <= end.Y; y++)
                {
                    for (int z = start.Z; z <= end.Z; z++)
                    {
                        function(new GDVector3Int(x, y, z));
                    }
                }
            }
        }



        /// <summary>
        /// The SetChange* methods fill the entry at the cursor and mark that field as changed;
        /// CommitChange then stamps the cell's position and moves the cursor to the next entry.
        /// WriteChangesCommon clears each flag once it has applied it.
        /// </summary>
        public static unsafe void SetChangeColor(int value, GDCellChangeList** lastChangePlusOne)
        {
            (**lastChangePlusOne).color = value;
            (**lastChangePlusOne).colorChanged = true;
        }

        public static unsafe void SetChangeType(int value, GDCellChangeList** lastChangePlusOne)
        {
            (**lastChangePlusOne).cellType = value;
            (**lastChangePlusOne).cellTypeChanged = true;
        }

        public static unsafe void SetChangeState(int value, GDCellChangeList** lastChangePlusOne)
        {
            (**lastChangePlusOne).cellState = value;
            (**lastChangePlusOne).cellStateChanged = true;
        }

        public static unsafe void SetChangeModifier(int value, GDCellChangeList** lastChangePlusOne)
        {
            (**lastChangePlusOne).cellModifier = value;
            (**lastChangePlusOne).cellModifierChanged = true;
        }

        /// <summary>
        /// Closes the entry by recording the cell's coordinates, then advances the shared cursor by
        /// one GDCellChangeList. The buffer must have room for that next entry before the following
        /// SetChange* call.
        /// </summary>
        public static unsafe void CommitChange(GDCell cell, GDCellChangeList** lastChangePlusOne)
        {
            (**lastChangePlusOne).x = cell.voxel.X;
            (**lastChangePlusOne).y = cell.voxel.Y;
            (**lastChangePlusOne).z = cell.voxel.Z;
            (*lastChangePlusOne)++;
        }

        // These are a bit faster for a tad bit additional space
        public unsafe static CompositeColorDelegate addColorToPixelOp = AddColorToPixel;
        public unsafe static CompositeColorDelegate subtractColorFromPixelOp = SubtractColorFromPixel;
        public unsafe static CompositeColorDelegate addAlphaToPixelOp = AddAlphaToPixel;
        public unsafe static CompositeColorDelegate subtractAlphaFromPixelOp = SubtractAlphaFromPixel;
        public unsafe static CompositeColorDelegate averageColorsInPixelOp = AverageColorsInPixel;
        public unsafe static CompositeColorDelegate addLightToPixelOp = AddLightToPixel;
        public unsafe static CompositeColorDelegate andColorToPixelOp = AndColorToPixel;
        public unsafe static CompositeColorDelegate orColorToPixelOp = OrColorToPixel;

  
        /// <summary>
        /// Kept in static fields so callers pass the same delegate objects each time. The
        /// SetChange* writers share the CellOpDelegate shape, and commitChangeOp closes the entry
        /// they fill.
        /// </summary>
        public unsafe static CellOpDelegate setChangeColorOp = SetChangeColor;
        public unsafe static CellOpDelegate setChangeTypeOp = SetChangeType;
        public unsafe static CellOpDelegate setChangeStateOp = SetChangeState;
        public unsafe static CellOpDelegate setChangeModifierOp = SetChangeModifier;
       

        public unsafe static CommitOpDelegate commitChangeOp = CommitChange;

        /// <summary>
        /// neighborsFastOp and allNeighborsFastOp both point at GetAllNeighborsFast, while
        /// orthoNeighborsFastOp fills only six slots.
        /// </summary>
        public static NeighborsFastDelegate neighborsFastOp = GetAllNeighborsFast;
        public static NeighborsFastDelegate orthoNeighborsFastOp = GetOrthoNeighborsFast;
        public static NeighborsFastDelegate allNeighborsFastOp = GetAllNeighborsFast;

        /// <summary>
        /// These counters read the board around a cell; the Fast pair below takes the six-slot
        /// array from orthoNeighborsFastOp instead.
        /// </summary>
        public static CountCellsDelegate countOrthoNeighborsOp = GDUtils.CountOrthoNeighbors;
        public static CountCellsDelegate countOrthoNeighborsMaskOp = GDUtils.CountOrthoNeighborsMask;

        public static CountCellsFastDelegate countOrthoNeighborsFastOp = GDUtils.CountOrthoNeighborsFast;
        public static CountCellsFastDelegate countOrthoNeighborsMaskFastOp = GDUtils.CountOrthoNeighborsMaskFast;
    }
}
