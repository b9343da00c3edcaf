/*
 * Holds a 3D brush of cells that is placed in the world around a position and can be turned into
 * any of 24 axis-aligned orientations. The brush's center cell lands on the integer position, so
 * startPosition is the world cell of the brush's [0][0][0] corner, and CellAt maps world cells
 * back into the brush array. When orientation is enabled, an unrotated copy is kept in
 * brushDataOriginal. Each orientation is built once from that copy, stored in a six-index cache
 * keyed by the up and front vectors, and swapped into brushData on demand. The rotation helpers
 * turn the two vectors, snap them to whole numbers and pass them to SetOrientationAligned, which
 * rebuilds a cache entry only when its flag is set.
 */
using System;
using SimpleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameOfDeath
{
    /// <summary>
    /// Model for a brush that can be painted on the world with
    /// the GDBrushController. Contains inactive cells, 
    /// and can also deal with orientation/rotation.
    /// </summary>
    public class GDBrushModel : SEProcessable, ITranslatable
    {
        /// <summary>
        /// Brush is 0 and Level is 1. The value is only stored in the public type field, and
        /// nothing in this class branches on it.
        /// </summary>
        public enum GDBrushType
        {
            Brush = 0,
            Level = 1
        }

        public GDBrushType type;
        /// <summary>
        /// Holds the cells currently painted: the unrotated data, or after SetOrientationAligned
        /// the cache entry for the current orientation. RecalculateCoordinates, CellAt and the
        /// orientation code use this field directly rather than the BrushData property.
        /// </summary>
        protected GDBrushData brushData;

        /// <summary>
        /// Second data slot chosen through dataCurrent. BrushData returns brushData while
        /// dataCurrent is 0 and this slot otherwise.
        /// </summary>
        protected GDBrushData brushData2;
        protected int dataCurrent = 0;

        /// <summary>
        /// Unrotated source for every cached orientation, so repeated turns never compound. It is
        /// copied from brushData when orientation is switched on, and again when new data is set
        /// while orientation is on.
        /// </summary>
        protected GDBrushData brushDataOriginal;
        /// <summary>
        /// Cache-like structure containing all previously calculated orientations and their data.
        /// Dimensions 1-3 are the X, Y and Z components of the up vector,
        /// dimensions 4-6 those of the front vector,
        /// each 0=negative, 1=none, 2=positive.
        /// </summary>
        protected GDBrushData[, , , , ,] orientationCache = new GDBrushData[3, 3, 3, 3, 3, 3];
        /// <summary>
        /// True marks a cache entry that must be rebuilt from brushDataOriginal before use. Every
        /// flag starts false; enabling orientation calls CleanOrientationCache, which sets the 24
        /// aligned ones to true.
        /// </summary>
        protected bool[, , , , ,] orientationCacheNeedsRecalculation = new bool[3, 3, 3, 3, 3, 3];

        protected bool orientationEnabled;
        
        protected Vector3 position = new Vector3(0, 0, 0);
        /// <summary>
        /// Index 0 is the up vector and index 1 the front vector. With this default pair, up ×
        /// front is (-1,0,0), so CalculateOrientationAligned reads every original axis forwards in
        /// place and the oriented copy equals the original.
        /// </summary>
        protected Vector3[] orientation = new Vector3[]{new Vector3(0,0,-1), new Vector3(0,-1,0)};

        /// <summary>
        /// This class only ever sets these change flags to true. Position and orientation start
        /// true, and newData becomes true in the constructor through the BrushData setter.
        /// </summary>
        public bool newOrientation = true;
        public bool newPosition = true;
        public bool newData = false;

        /// <summary>
        /// Message name that SetOrientation sends, and that SetOrientationAligned sends when it
        /// swaps in a cached entry.
        /// </summary>
        protected static String strOrientationChanged = "OrientationChanged";

        /// <summary>
        /// World cell where the brush's [0][0][0] cell lies, kept in step by
        /// RecalculateCoordinates.
        /// </summary>
        protected GDVector3Int startPosition;
        public int activeCellsCount;
        public bool[][][] active;

        /// <summary>
        /// Quarter turns about the world Y axis, used by RotateLeftAligned and RotateRightAligned;
        /// 270 degrees equals a quarter turn the other way. Worked example for the left matrix: up
        /// (0,0,-1) becomes (-1,0,0) after rounding.
        /// </summary>
        public Matrix LeftRotationMatrix= Matrix.CreateRotationY((float)Math.PI * 0.5f);
        public Matrix RightRotationMatrix = Matrix.CreateRotationY((float)Math.PI * 1.5f);

        /// <summary>
        /// Assigns the data through the BrushData setter, which sets newData and computes the start
        /// cell. Orientation is still off at this point, so no original copy is made.
        /// </summary>
        public GDBrushModel(GDBrushData _brushData)
        {
            BrushData = _brushData;

            name = "GDBrushModel_" + SECore.ObjectCounter;
            Initialize();
        }

        /// <summary>
        /// Same as the other constructor, but the caller chooses the name instead of the
        /// counter-based one.
        /// </summary>
        public GDBrushModel(GDBrushData _brushData, String _name)
        {
            BrushData = _brushData;

            name = _name;
            Initialize();
        }

        /// <summary>
        /// Registers this model as a listener of its brush data, which is how MessageReceived
        /// learns of center changes, and then places the brush. Both constructors call it last.
        /// </summary>
        public virtual void Initialize()
        {
            BrushData.Listeners.Add(this);
            RecalculateCoordinates();
        }

        /// <summary>
        /// Shifts the brush so its center cell lands on the position. Worked example: position
        /// (10,0,5) and center (2,1,2) give start (8,-1,3), and CellAt((10,0,5)) then reads brush
        /// cell [2][1][2].
        /// </summary>
        public void RecalculateCoordinates()
        {
            startPosition = new GDVector3Int(position);
            startPosition -= brushData.center;
        }

        public bool OrientationEnabled
        {
            get
            {
                return orientationEnabled;
            }
            set
            {
                // Only the change from off to on takes a fresh unrotated copy, adds this model to
                // that data's listeners and marks all 24 orientations stale. Setting true while
                // already on, or setting false, only stores the flag, and brushData keeps the
                // orientation it last had.
                if (!orientationEnabled)
                {
                    if (value)
                    {
                        brushDataOriginal = new GDBrushData(brushData);
                        brushData.Listeners.Add(this);

                        CleanOrientationCache();
                    }
                }
                orientationEnabled = value;
            }
        }

        public GDBrushData[, , , , ,] OrientationCache
        {
            get
            {
                return orientationCache;
            }
            set
            {
                // Installs a ready-made cache and clears the stale flag for all 24 aligned
                // orientations, so SetOrientationAligned uses the supplied entries as they are
                // instead of rebuilding them.
                orientationCache = value;
                //Lying flat:
                orientationCacheNeedsRecalculation[2, 1, 1, 1, 2, 1] = false;
                orientationCacheNeedsRecalculation[0, 1, 1, 1, 2, 1] = false;
                orientationCacheNeedsRecalculation[2, 1, 1, 1, 0, 1] = false;
                orientationCacheNeedsRecalculation[0, 1, 1, 1, 0, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 2, 1, 2, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 2, 1, 0, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 0, 1, 2, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 0, 1, 0, 1] = false;
                //Standing:
                orientationCacheNeedsRecalculation[1, 2, 1, 2, 1, 1] = false;
                orientationCacheNeedsRecalculation[1, 0, 1, 2, 1, 1] = false;
                orientationCacheNeedsRecalculation[1, 2, 1, 0, 1, 1] = false;
                orientationCacheNeedsRecalculation[1, 0, 1, 0, 1, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 2, 2, 1, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 0, 2, 1, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 2, 0, 1, 1] = false;
                orientationCacheNeedsRecalculation[1, 1, 0, 0, 1, 1] = false;
                //Rolled to one side:
                orientationCacheNeedsRecalculation[2, 1, 1, 1, 1, 2] = false;
                orientationCacheNeedsRecalculation[0, 1, 1, 1, 1, 2] = false;
                orientationCacheNeedsRecalculation[2, 1, 1, 1, 1, 0] = false;
                orientationCacheNeedsRecalculation[0, 1, 1, 1, 1, 0] = false;
                orientationCacheNeedsRecalculation[1, 2, 1, 1, 1, 2] = false;
                orientationCacheNeedsRecalculation[1, 0, 1, 1, 1, 2] = false;
                orientationCacheNeedsRecalculation[1, 2, 1, 1, 1, 0] = false;
                orientationCacheNeedsRecalculation[1, 0, 1, 1, 1, 0] = false;
            }
        }

        public GDBrushData BrushData
        {
            get
            {
                if (dataCurrent == 0)
                {
                    return brushData;
                }
                else
                {
                    return brushData2;
                }
            }
            set
            {
                // The setter always writes the brushData field, whatever dataCurrent selects for
                // the getter. With orientation on, the new data becomes the unrotated original and
                // every orientation is marked stale, but brushData stays unrotated until the next
                // SetOrientationAligned.
                newData = true;
                brushData = value;
                RecalculateCoordinates();

                if (orientationEnabled)
                {
                    brushDataOriginal = new GDBrushData(brushData);
                    CleanOrientationCache();
                }
            }
        }

        public GDBrushData BrushDataBuffer
        {
            get
            {
                // Returns whichever of the two slots BrushData does not return.
                if (dataCurrent == 0)
                {
                    return brushData2;
                }
                else
                {
                    return brushData;
                }
            }

            set {}
        }

        public GDVector3Int StartPosition 
        {
            get
            {
                return startPosition;
            }
        }

        public Vector3[] Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                // Each component is rounded to a whole number so slightly-off vectors can still
                // index the cache; while orientation is off, assignments do nothing. Math.Round
                // rounds halves to even, so 0.5 becomes 0 and 1.5 becomes 2, and each component
                // must round to -1, 0 or 1.
                if (orientationEnabled) {       
                    SetOrientationAligned(new Vector3((float)Math.Round(value[0].X), (float)Math.Round(value[0].Y), (float)Math.Round(value[0].Z)), new Vector3((float)Math.Round(value[1].X), (float)Math.Round(value[1].Y), (float)Math.Round(value[1].Z)));
                }
            }
        }

        public Vector3 Position 
        {
            get
            {
                return position;
            }
            set
            {
                // Only a real change sets newPosition and moves the start cell.
                if (position != value)
                {
                    newPosition = true;
                    position = value;
                    RecalculateCoordinates();
                }
            }
        }

        public GDCell CellAt(Vector3 _position)
        {
            // Casting to int truncates toward zero, so world x values of -0.5 and 0.9 both map to
            // cell 0.
            return CellAt(new GDVector3Int((int)_position.X, (int)_position.Y, (int)_position.Z));
        }

        public GDCell CellAt(GDVector3Int _position)
        {
            GDCell[][][] fastArray = brushData.fastCells;

            // Coordinates relative to the start cell index the brush array; outside its lengths,
            // GDUtils.nullCell is returned instead of indexing.
            int relX = _position.X - startPosition.X;
            int relY = _position.Y - startPosition.Y;
            int relZ = _position.Z - startPosition.Z;

            if (relX < 0  || relY < 0 || relZ < 0 || relX >= brushData.lengthX || relY >= brushData.lengthY || relZ >= brushData.lengthZ)
            {
                return GDUtils.nullCell;
            }

            return brushData.fastCells[_position.X - startPosition.X][_position.Y - startPosition.Y][_position.Z - startPosition.Z];
        }

        public void RotateLeftAligned()
        {
            if (!orientationEnabled)
            {
                return;
            }

            // Both vectors turn by the same matrix so they stay perpendicular. Rounding removes
            // float residue, such as a cosine of about -4e-8 at a quarter turn, before the values
            // become cache indices.
            Vector3 newY = Vector3.Transform(orientation[0], LeftRotationMatrix);
            Vector3 newZ = Vector3.Transform(orientation[1], LeftRotationMatrix);

            SetOrientationAligned(new Vector3((float)Math.Round(newY.X), (float)Math.Round(newY.Y), (float)Math.Round(newY.Z)), new Vector3((float)Math.Round(newZ.X), (float)Math.Round(newZ.Y), (float)Math.Round(newZ.Z)));
        }

        public void RotateRightAligned()
        {
            if (!orientationEnabled)
            {
                return;
            }

            // Same as RotateLeftAligned, with the opposite quarter turn.
            Vector3 newY = Vector3.Transform(orientation[0], RightRotationMatrix);
            Vector3 newZ = Vector3.Transform(orientation[1], RightRotationMatrix);

            SetOrientationAligned(new Vector3((float)Math.Round(newY.X), (float)Math.Round(newY.Y), (float)Math.Round(newY.Z)), new Vector3((float)Math.Round(newZ.X), (float)Math.Round(newZ.Y), (float)Math.Round(newZ.Z)));
        }

        public void RotateAligned(Matrix rotation)
        {
            if (!orientationEnabled)
            {
                return;
            }

            // Any matrix is accepted. A rounded pair outside the 24 aligned ones has no flagged
            // entry and, unless one was supplied through OrientationCache, no cached data, so
            // brushData stays as it was while orientation still stores the pair.
            Vector3 newY = Vector3.Transform(orientation[0], rotation);
            Vector3 newZ = Vector3.Transform(orientation[1], rotation);

            SetOrientationAligned(new Vector3((float)Math.Round(newY.X), (float)Math.Round(newY.Y), (float)Math.Round(newY.Z)), new Vector3((float)Math.Round(newZ.X), (float)Math.Round(newZ.Y), (float)Math.Round(newZ.Z)));
        }

        public void RotateDownAligned()
        {
            if (!orientationEnabled)
            {
                return;
            }

            // Turns both vectors a quarter turn about the world X axis by moving whole units
            // between Y and Z: +Y goes to -Z, -Y to +Z, +Z to +Y and -Z to -Y, and X is kept.
            // Worked example: up (0,1,0) with front (0,0,1) becomes up (0,0,-1) with front
            // (0,1,0).
            Vector3 vectY = orientation[0];
            Vector3 vectZ = orientation[1];

            float tempY = 0;
            float tempZ = 0;
            // Y is tested before Z, so a vector with both set keeps only the Y move. A vector
            // along X ends with Y and Z both zero.
            if (vectY.Y > 0)
            {
                tempZ = -1;
            }
            else if (vectY.Y < 0)
            {
                tempZ = 1;
            }
            else if (vectY.Z > 0)
            {
                tempY = 1;
            }
            else if (vectY.Z < 0)
            {
                tempY = -1;
            }
            
            vectY.Y = tempY;
            vectY.Z = tempZ;

            tempY = 0;
            tempZ = 0;
            if (vectZ.Y > 0)
            {
                tempZ = -1;
            }
            else if (vectZ.Y < 0)
            {
                tempZ = 1;
            }
            else if (vectZ.Z > 0)
            {
                tempY = 1;
            }
            else if (vectZ.Z < 0)
            {
                tempY = -1;
            }

            vectZ.Y = tempY;
            vectZ.Z = tempZ;
            SetOrientationAligned(vectY, vectZ);
        }

        public void RotateUpAligned()
        {
            if (!orientationEnabled)
            {
                return;
            }

            // Inverse of RotateDownAligned: +Y goes to +Z, -Y to -Z, +Z to -Y and -Z to +Y, so
            // applying one after the other returns the starting pair.
            Vector3 vectY = orientation[0];
            Vector3 vectZ = orientation[1];

            float tempY = 0;
            float tempZ = 0;
            if (vectY.Y > 0)
            {
                tempZ = 1;
            }
            else if (vectY.Y < 0)
            {
                tempZ = -1;
            }
            else if (vectY.Z > 0)
            {
                tempY = -1;
            }
            else if (vectY.Z < 0)
            {
                tempY = 1;
            }

            vectY.Y = tempY;
            vectY.Z = tempZ;

            tempY = 0;
            tempZ = 0;
            if (vectZ.Y > 0)
            {
                tempZ = 1;
            }
            else if (vectZ.Y < 0)
            {
                tempZ = -1;
            }
            else if (vectZ.Z > 0)
            {
                tempY = -1;
            }
            else if (vectZ.Z < 0)
            {
                tempY = 1;
            }

            vectZ.Y = tempY;
            vectZ.Z = tempZ;
            SetOrientationAligned(vectY, vectZ);
        }

        /// <summary>
        /// Stores any pair without touching the cache, so brushData keeps its current cells. The
        /// change message is sent even when the pair did not change.
        /// </summary>
        public void SetOrientation(Vector3 y, Vector3 z)
        {
            if (!orientationEnabled)
            {
                return;
            }

            if (y != orientation[0] || z != orientation[1])
            {
                orientation[0] = y;
                orientation[1] = z;
                newOrientation = true;
            }

            SendMessage(strOrientationChanged);
        }

        public void SetOrientationAligned(Vector3 y, Vector3 z)
        {
            if (!orientationEnabled)
            {
                return;
            }

            // The pair is stored before the cache lookup, so orientation reflects the request even
            // when no cached data exists for it.
            if (y != orientation[0] || z != orientation[1])
            {
                newOrientation = true;
                orientation[0] = y;
                orientation[1] = z;
            }

            GDVector3Int vectY = new GDVector3Int(y);
            GDVector3Int vectZ = new GDVector3Int(z);

            // Adding 1 to each component turns -1, 0 and 1 into the cache indices 0, 1 and 2; any
            // other component falls outside the 3-wide dimensions. Worked example: up (0,0,-1) and
            // front (0,-1,0) index [1,1,0,1,0,1].
            GDVector3Int offset = new GDVector3Int(1, 1, 1);

            GDVector3Int yy = vectY + offset;
            GDVector3Int zz = vectZ + offset;
            // A stale entry is rebuilt from brushDataOriginal first. If the entry is still
            // missing, brushData, the start cell and the listeners are left untouched.
            if (orientationCacheNeedsRecalculation[yy.X, yy.Y, yy.Z, zz.X, zz.Y, zz.Z])
            {
                CalculateOrientationAligned(vectY, vectZ);
            }
            if (orientationCache[yy.X, yy.Y, yy.Z, zz.X, zz.Y, zz.Z] != null)
            {
                // The cached data becomes the painted data, and the start cell is recomputed
                // because the rotated copy has its own center.
                brushData = orientationCache[yy.X, yy.Y, yy.Z, zz.X, zz.Y, zz.Z];

                RecalculateCoordinates();
                SendMessage(strOrientationChanged);
            }
        }

        /// <summary>
        /// Builds the rotated copy for one up/front pair. The up vector's axis reads original Z,
        /// the front vector's axis reads original Y, and the third axis reads original X. A
        /// negative component reads that source axis forwards from 0, and a positive one reads it
        /// backwards from its far end.
        /// </summary>
        public void CalculateOrientationAligned(GDVector3Int vectY, GDVector3Int vectZ)
        {
            if (!orientationEnabled)
            {
                return;
            }

            if (!IsValidOrientationAligned(vectY, vectZ))
            {
                String error = "CalculateOrientationAligned() - invalid orientation: " + vectY + ", " + vectZ + "\n";
                SECore.ErrorMessage(error);
            }

            GDVector3Int offset = new GDVector3Int(1, 1, 1);

            GDVector3Int yy = vectY + offset;
            GDVector3Int zz = vectZ + offset;

            // Each variable ending in X, Y or Z belongs to that output axis. The dir values hold
            // the source axis index (0=X, 1=Y, 2=Z), the dirRead values hold +1 or -1, the start
            // values hold the first source index read, and the reportedBrushMax values hold the
            // output length.
            int dirYX = 0;
            int dirYY = 1;
            int dirYZ = 2;

            int dirReadYX = 1;
            int dirReadYY = 1;
            int dirReadYZ = 1;

            int startYX = 0;
            int startYY = 0;
            int startYZ = 0;

            int reportedBrushMaxX = 0;
            int reportedBrushMaxY = 0;
            int reportedBrushMaxZ = 0;
            // Worked example: an up of (1,0,0) makes output X read original Z from lengthZ-1 down
            // to 0.
            if (vectY.X != 0)
            {
                dirYX = 2;
                reportedBrushMaxX = brushDataOriginal.lengthZ;

                if (vectY.X < 0)
                {
                    dirReadYX = 1; //Read left to right
                    startYX = 0;
                }
                else
                {
                    dirReadYX = -1; //Read right to left
                    startYX = reportedBrushMaxX - 1;
                }
            }
            else if (vectY.Y != 0)
            {
                dirYY = 2;
                reportedBrushMaxY = brushDataOriginal.lengthZ;

                if (vectY.Y < 0)
                {
                    dirReadYY = 1; //Read bottom to top
                    startYY = 0;
                }
                else
                {
                    dirReadYY = -1; //Read top to bottom
                    startYY = reportedBrushMaxY - 1;
                }
            }
            else if (vectY.Z != 0)
            {
                dirYZ = 2;
                reportedBrushMaxZ = brushDataOriginal.lengthZ;

                if (vectY.Z < 0)
                {
                    dirReadYZ = 1; //Read front to back
                    startYZ = 0;
                }
                else
                {
                    dirReadYZ = -1; //Read back to front
                    startYZ = reportedBrushMaxZ - 1;
                }
            }

            // Up and front lie on different axes, so this block fills a different output slot than
            // the up block, and the cross product below fills the third.
            if (vectZ.X != 0)
            {
                dirYX = 1;
                reportedBrushMaxX = brushDataOriginal.lengthY;

                if (vectZ.X < 0)
                {
                    dirReadYX = 1; //Read left to right
                    startYX = 0;
                }
                else
                {
                    dirReadYX = -1; //Read right to left
                    startYX = reportedBrushMaxX - 1;
                }
            }
            else if (vectZ.Y != 0)
            {
                dirYY = 1;
                reportedBrushMaxY = brushDataOriginal.lengthY;

                if (vectZ.Y < 0)
                {
                    dirReadYY = 1; //Read bottom to top
                    startYY = 0;
                }
                else
                {
                    dirReadYY = -1; //Read top to bottom
                    startYY = reportedBrushMaxY - 1;
                }
            }
            else if (vectZ.Z != 0)
            {
                dirYZ = 1;
                reportedBrushMaxZ = brushDataOriginal.lengthY;

                if (vectZ.Z < 0)
                {
                    dirReadYZ = 1; //Read front to back
                    startYZ = 0;
                }
                else
                {
                    dirReadYZ = -1; //Read back to front
                    startYZ = reportedBrushMaxZ - 1;
                }
            }

            // Taking the third axis as up × front keeps the result a rotation rather than a mirror
            // image. Worked example: up (1,0,0) and front (0,1,0) give (0,0,1). Output X then
            // reads original Z backwards, output Y reads original Y backwards, and output Z reads
            // original X backwards. The result measures lengthZ by lengthY by lengthX.
            GDVector3Int xVect = vectY.Cross(vectZ);
            if (xVect.X != 0)
            {
                dirYX = 0;
                reportedBrushMaxX = brushDataOriginal.lengthX;

                if (xVect.X < 0)
                {
                    dirReadYX = 1; //Read left to right
                    startYX = 0;
                }
                else
                {
                    dirReadYX = -1; //Read right to left
                    startYX = reportedBrushMaxX - 1;
                }
            }
            else if (xVect.Y != 0)
            {
                dirYY = 0;
                reportedBrushMaxY = brushDataOriginal.lengthX;

                if (xVect.Y < 0)
                {
                    dirReadYY = 1; //Read bottom to top
                    startYY = 0;
                }
                else
                {
                    dirReadYY = -1; //Read top to bottom
                    startYY = reportedBrushMaxY - 1;
                }
            }
            else if (xVect.Z != 0)
            {
                dirYZ = 0;
                reportedBrushMaxZ = brushDataOriginal.lengthX;

                if (xVect.Z < 0)
                {
                    dirReadYZ = 1; //Read front to back
                    startYZ = 0;
                }
                else
                {
                    dirReadYZ = -1; //Read back to front
                    startYZ = reportedBrushMaxZ - 1;
                }
            }

            // Allocates the output array with the rotated lengths.
            GDCell[][][] reportedBrushData = BrushData.CreateFastArray(reportedBrushMaxX, reportedBrushMaxY, reportedBrushMaxZ);

            int[] readCoords = new int[3];

            for (int yxCount = 0; yxCount < reportedBrushMaxX; yxCount++)
            {
                for (int yyCount = 0; yyCount < reportedBrushMaxY; yyCount++)
                {
                    for (int yzCount = 0; yzCount < reportedBrushMaxZ; yzCount++)
                    {
                        // Each output cell reads the original at the mapped coordinates. Worked
                        // example with up (1,0,0), front (0,1,0) and a 4x2x3 original: output
                        // [0][0][0] reads original [3][1][2], the far corner on every axis.
                        readCoords[dirYX] = startYX + dirReadYX * yxCount;
                        readCoords[dirYY] = startYY + dirReadYY * yyCount;
                        readCoords[dirYZ] = startYZ + dirReadYZ * yzCount;
                        
                        reportedBrushData[yxCount][yyCount][yzCount] = brushDataOriginal.fastCells[readCoords[0]][readCoords[1]][readCoords[2]];
                    }
                }
            }

            // The center moves with its cells: each component is taken from the source axis and
            // mirrored when that axis is read backwards. Worked example: a source length of 5 with
            // center 1, read backwards, gives 5 - 1 - 1 = 3.
            GDVector3Int newCenter = new GDVector3Int(0,0,0);
            newCenter[0] = brushDataOriginal.center[dirYX];
            newCenter[1] = brushDataOriginal.center[dirYY];
            newCenter[2] = brushDataOriginal.center[dirYZ];

            if (dirReadYX < 0)
            {
                newCenter[0] = reportedBrushMaxX - newCenter[0] - 1;
            }
            if (dirReadYY < 0)
            {
                newCenter[1] = reportedBrushMaxY - newCenter[1] - 1;
            }
            if (dirReadYZ < 0)
            {
                newCenter[2] = reportedBrushMaxZ - newCenter[2] - 1;
            }

            // The entry is replaced rather than edited, so if brushData still refers to the
            // previous entry, it keeps its old cells.
            orientationCache[yy.X, yy.Y, yy.Z, zz.X, zz.Y, zz.Z] = null;
            orientationCache[yy.X, yy.Y, yy.Z, zz.X, zz.Y, zz.Z] = new GDBrushData(reportedBrushData);
            orientationCache[yy.X, yy.Y, yy.Z, zz.X, zz.Y, zz.Z].Center = newCenter;
            // Clearing the flag lets later SetOrientationAligned calls reuse this copy until
            // CleanOrientationCache marks it stale again.
            orientationCacheNeedsRecalculation[yy.X, yy.Y, yy.Z, zz.X, zz.Y, zz.Z] = false;
        }

        /// <summary>
        /// Accepts a pair only when each vector has exactly one component of ±1 with the rest zero,
        /// and the two lie on different axes. That leaves 6 up directions times 4 perpendicular
        /// fronts: the same 24 pairs that CleanOrientationCache and PrecalculateOrientationCache
        /// cover. Example: (0,2,0) fails the magnitude test, and (1,0,0) with (-1,0,0) fails the
        /// shared-axis test.
        /// </summary>
        protected bool IsValidOrientationAligned(GDVector3Int vectY, GDVector3Int vectZ)
        {
            //Count zeroes within vectors
            int zeroCountY = 0;
            int zeroCountZ = 0;
            float absCountY = 0;
            float absCountZ = 0;
            for (int i = 0; i < 3; i++)
            {
                int tempA = vectY[i];
                int tempB = vectZ[i];

                if (vectY[i] == 0)
                {
                    zeroCountY++;
                }
                if (vectZ[i] == 0)
                {
                    zeroCountZ++;
                }

                absCountY += Math.Abs(vectY[i]);
                absCountZ += Math.Abs(vectZ[i]);
            }

            if (!(zeroCountY == 2 && zeroCountZ == 2 && absCountY == 1 && absCountZ == 1))
            {
                return false;
            }

            //X and Z can't be both not zero in another vector 
            //(aligned system needed for current transformations)
            if (Math.Abs(vectY.X) == 1 && Math.Abs(vectZ.X) == 1)
            {
                return false;
            }
            if (Math.Abs(vectY.Y) == 1 && Math.Abs(vectZ.Y) == 1)
            {
                return false;
            }
            if (Math.Abs(vectY.Z) == 1 && Math.Abs(vectZ.Z) == 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds all 24 aligned orientations from brushDataOriginal whatever their flags, so later
        /// turns only look up entries. Each call copies the whole brush, so this costs 24 full
        /// copies.
        /// </summary>
        public void PrecalculateOrientationCache()
        {
            if (!orientationEnabled)
            {
                return;
            }

            GDVector3Int vectY = new GDVector3Int();
            GDVector3Int vectZ = new GDVector3Int();

            // First up along ±X with front along ±Y, then up along ±Z with front along ±Y.
            vectY.X = 1;
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 1;
            vectZ.Z = 0;

            //Lying flat:
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = -1;
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 1;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 1;
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = -1;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = -1;
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = -1;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = 1;
            vectZ.X = 0;
            vectZ.Y = 1;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = -1;
            vectZ.X = 0;
            vectZ.Y = 1;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = 1;
            vectZ.X = 0;
            vectZ.Y = -1;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = -1;
            vectZ.X = 0;
            vectZ.Y = -1;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            //Standing upwards:
            vectY.X = 0;
            // Up along ±Y with front along ±X, then up along ±Z with front along ±X.
            vectY.Y = 1;
            vectY.Z = 0;
            vectZ.X = 1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = -1;
            vectY.Z = 0;
            vectZ.X = 1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = 1;
            vectY.Z = 0;
            vectZ.X = -1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = -1;
            vectY.Z = 0;
            vectZ.X = -1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = 1;
            vectZ.X = 1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = -1;
            vectZ.X = 1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = 1;
            vectZ.X = -1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = 0;
            vectY.Z = -1;
            vectZ.X = -1;
            vectZ.Y = 0;
            vectZ.Z = 0;
            CalculateOrientationAligned(vectY, vectZ);

            //Rolled to one side:
            vectY.X = 1;
            // Up along ±X with front along ±Z, then up along ±Y with front along ±Z.
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = 1;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = -1;
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = 1;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 1;
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = -1;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = -1;
            vectY.Y = 0;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = -1;
            CalculateOrientationAligned(vectY, vectZ);

            vectY.X = 0;
            vectY.Y = 1;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = 1;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 0;
            vectY.Y = -1;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = 1;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 0;
            vectY.Y = 1;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = -1;
            CalculateOrientationAligned(vectY, vectZ);
            vectY.X = 0;
            vectY.Y = -1;
            vectY.Z = 0;
            vectZ.X = 0;
            vectZ.Y = 0;
            vectZ.Z = -1;
            CalculateOrientationAligned(vectY, vectZ);

        }

        /// <summary>
        /// Marks only the 24 aligned entries stale and leaves the cached data in place. Each one is
        /// rebuilt from brushDataOriginal the next time SetOrientationAligned selects it or
        /// PrecalculateOrientationCache runs.
        /// </summary>
        protected void CleanOrientationCache()
        {
            //Lying flat:
            orientationCacheNeedsRecalculation[2, 1, 1, 1, 2, 1] = true;
            orientationCacheNeedsRecalculation[0, 1, 1, 1, 2, 1] = true;
            orientationCacheNeedsRecalculation[2, 1, 1, 1, 0, 1] = true;
            orientationCacheNeedsRecalculation[0, 1, 1, 1, 0, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 2, 1, 2, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 2, 1, 0, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 0, 1, 2, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 0, 1, 0, 1] = true;
            //Standing up:
            orientationCacheNeedsRecalculation[1, 2, 1, 2, 1, 1] = true;
            orientationCacheNeedsRecalculation[1, 0, 1, 2, 1, 1] = true;
            orientationCacheNeedsRecalculation[1, 2, 1, 0, 1, 1] = true;
            orientationCacheNeedsRecalculation[1, 0, 1, 0, 1, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 2, 2, 1, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 0, 2, 1, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 2, 0, 1, 1] = true;
            orientationCacheNeedsRecalculation[1, 1, 0, 0, 1, 1] = true;
            //Rolled to one side:
            orientationCacheNeedsRecalculation[2, 1, 1, 1, 1, 2] = true;
            orientationCacheNeedsRecalculation[0, 1, 1, 1, 1, 2] = true;
            orientationCacheNeedsRecalculation[2, 1, 1, 1, 1, 0] = true;
            orientationCacheNeedsRecalculation[0, 1, 1, 1, 1, 0] = true;
            orientationCacheNeedsRecalculation[1, 2, 1, 1, 1, 2] = true;
            orientationCacheNeedsRecalculation[1, 0, 1, 1, 1, 2] = true;
            orientationCacheNeedsRecalculation[1, 2, 1, 1, 1, 0] = true;
            orientationCacheNeedsRecalculation[1, 0, 1, 1, 1, 0] = true;
        }

        public override void MessageReceived(SEMessage message)
        {
            // Reacts only to messages whose sender's name matches the data that BrushData returns,
            // and recomputes the start cell for any such message.
            if (message.from.Name == BrushData.Name)
            {
                RecalculateCoordinates();

                if (orientationEnabled)
                {
                    // With orientation on, a CenterChanged message copies the painted data's
                    // center into the unrotated original, so orientations rebuilt afterwards start
                    // from that center.
                    if (message.name == "CenterChanged")
                    {
                        brushDataOriginal.Center = brushData.Center;
                    }
                }
            }
        }
    }
}
