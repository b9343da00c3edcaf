namespace GameOfDeath
{
	using System;
	using System.Xml.Serialization;
	using SimpleEngine;
	
	/// <summary>
	/// GDBrushData :: Engine for cubic arrays.
	/// 
	/// Holds a cubic array of cells with their colors, the per-cell ARGB
	/// channels and the game definition applied to the cells.
	/// 
	/// </summary>
	public class GDBrushData : SEProcessable
    {
        public GDCell[][][] fastCells;                              // 3-dimensional array of coordinates in 3d space and their corresponding color value
		public SEColorBytes[][][] colorBytes;						// ARGB channels of individual cells as bytes
		public int lengthX, lengthY, lengthZ;

        #region Public properties

        public GDVector3Int Center
        {
            get { return center; }
            set { center = value; SendMessage("CenterChanged"); }
        }

        public GDCell[][][] FastCells
        {
            get { return fastCells; }
            set { fastCells = value; }
        }

        public GDGameDef gameDef;
        public GDGameDef GameDef
        {
            get { return gameDef; }
            set
            {                
                gameDef = value;
                // Every cell is passed to the new game definition so it can set up per-cell data.
                // A null game definition skips that but still sends the change message.
                if (gameDef != null)
                {
                    for (int i = 0; i < lengthX; i++)
                    {
                        for (int j = 0; j < lengthY; j++)
                        {
                            for (int k = 0; k < lengthZ; k++)
                            {
                                gameDef.ConstructCellData(fastCells[i][j][k]);
                            }
                        }
                    }
                }
                SendMessage("GameDefChanged");
            }
        }
        #endregion Public properties

        public GDVector3Int center = new GDVector3Int();

        #region Constructor methods

        /// <summary>
        /// GDBrushData Int32 array based constructor
        /// </summary>
        /// <param name="_cells">Colors of the cells</param>
        public GDBrushData(int[, ,] _cells)
		{
            lengthX = _cells.GetLength(0);
            lengthY = _cells.GetLength(1);
            lengthZ = _cells.GetLength(2);
			// The centre is found by integer halving, so a length of 5 gives 2.
			center = new GDVector3Int(lengthX / 2, lengthY / 2, lengthZ / 2);
			fastCells = CreateFastArray(lengthX, lengthY, lengthZ);

            for (int i = 0; i < lengthX; i++)
			for (int j = 0; j < lengthY; j++)
            for (int k = 0; k < lengthZ; k++)
			{
                fastCells[i][j][k] = new GDCell();
                GDCell c = fastCells[i][j][k];
                c.voxel.color = _cells[i, j, k];
                c.voxel.X = i; 
                c.voxel.Y = j; 
                c.voxel.Z = k;
            }

			CalculateColorBytes();
		}

        /// <summary>
        /// GDBrushData Int32 array based constructor
        /// </summary>
        /// <param name="_cells">Colors of the cells</param>
        /// <param name="calculateColors">Whether to calculate the color bytes</param>
        public GDBrushData(int[, ,] _cells, bool calculateColors)
        {
			lengthX = _cells.GetLength(0);
            lengthY = _cells.GetLength(1);
            lengthZ = _cells.GetLength(2);
            center = new GDVector3Int(lengthX / 2, lengthY / 2, lengthZ / 2);
            fastCells = CreateFastArray(lengthX, lengthY, lengthZ);

            for (int i = 0; i < lengthX; i++)
                for (int j = 0; j < lengthY; j++)
                    for (int k = 0; k < lengthZ; k++)
                    {
                        fastCells[i][j][k] = new GDCell();
                        GDCell c = fastCells[i][j][k];
                        c.voxel.color = _cells[i, j, k];
                        c.voxel.X = i;
                        c.voxel.Y = j;
                        c.voxel.Z = k;
                    }

			if (calculateColors) 	{ CalculateColorBytes(); }
        }
        
		public GDCell[][][] CreateFastArray(int maxX, int maxY, int maxZ)
		{
            GDCell[][][] fastCells;

            fastCells = new GDCell[maxX][][];
            for (int i = 0; i < maxX; i++)
            {
                fastCells[i] = new GDCell[maxY][];
                for (int j = 0; j < maxY; j++)
                {
                    fastCells[i][j] = new GDCell[maxZ];
                }
            }

            return fastCells;
		}

		/// <summary>
		/// GDBrushData GDCell array based constructor
		/// </summary>
		/// <param name="_cells">Cells to copy</param>
		public GDBrushData(GDCell[][][] _cells)
        {
			lengthX = _cells.Length;
            // Sizes are taken from the first row and plane, so the input must be a full
            // rectangular cube.
            lengthY = _cells[0].Length;
            lengthZ = _cells[0][0].Length;
            center = new GDVector3Int(lengthX / 2, lengthY / 2, lengthZ / 2);
            fastCells = CreateFastArray(lengthX, lengthY, lengthZ);
            for (int i = 0; i < lengthX; i++)
                for (int j = 0; j < lengthY; j++)
                    for (int k = 0; k < lengthZ; k++)
                    {
                        // The cells are copied, not shared. The copy constructor leaves processed
                        // at false.
                        fastCells[i][j][k] = new GDCell(_cells[i][j][k]);
                    }
			CalculateColorBytes();
		}

        /// <summary>
        /// GDBrushData GDBrushData constructor
        /// </summary>
        /// <param name="_brushData">Brush data to copy</param>
        public GDBrushData(GDBrushData _brushData)
        {
            GDCell[][][] cells;
            cells = _brushData.fastCells;
            lengthX = cells.Length;
            lengthY = cells[0].Length;
            lengthZ = cells[0][0].Length;
            fastCells = CreateFastArray(lengthX, lengthY, lengthZ);
            name = _brushData.name;
            center = _brushData.center;

            for (int i = 0; i < lengthX; i++)
                for (int j = 0; j < lengthY; j++)
                    for (int k = 0; k < lengthZ; k++)
                    {
                        fastCells[i][j][k] = new GDCell(cells[i][j][k]);
                    }
            // The GameDef property is used rather than the field so that per-cell data is built
            // for the copied cells.
            GameDef = _brushData.gameDef;
			CalculateColorBytes();
        }

		/// <summary>
		/// CalculateColorBytes
		/// 
		/// Calculates the ARGB channels of colors as bytes for easier XNA 
		/// interaction with voxels.  Assumes the data is already loaded before
		/// it is called.
		/// </summary>
		public void CalculateColorBytes()
		{
            uint color;

			colorBytes = new SEColorBytes[lengthX][][];
			for (int i = 0; i < lengthX; i++)
			{
                colorBytes[i] = new SEColorBytes[lengthY][];
				for (int j = 0; j < lengthY; j++)
				{
					colorBytes[i][j] = new SEColorBytes[lengthZ];
					for (int k = 0; k < lengthZ; k++)
					{
						// The colour is read as packed ARGB; for example, 0x80FF0000 gives A=128,
						// R=255, G=0, B=0.
						color = (uint)fastCells[i][j][k].voxel.color;
						colorBytes[i][j][k].A = ((color & 0xFF000000) >> 24);
						colorBytes[i][j][k].R = ((color & 0xFF0000) >> 16);
						colorBytes[i][j][k].G = ((color & 0xFF00) >> 8);
						colorBytes[i][j][k].B = (color & 0xFF);
					}
				}
			}
		}

        #endregion Constructor methods
    }
}
