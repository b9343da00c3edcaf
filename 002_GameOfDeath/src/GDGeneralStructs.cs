/*
 * Plain data holders: a region bounded by start and end indices, and per-cell position, scale,
 * alpha and color values, each with a changed flag.
 */
namespace GameOfDeath
{
	using SimpleEngine;

	public struct GDRegion
	{
		public GDIndex Start;
		public GDIndex End;

		public GDRegion(GDIndex _start, GDIndex _end)
		{
			Start = _start;
			End = _end;
		}
	}

	public class GDCellValues
	{
		public bool scaleChanged;
		public bool colorChanged;
		public bool alphaChanged;
		public bool positionChanged;

		public Microsoft.Xna.Framework.Vector3 position;
		public Microsoft.Xna.Framework.Vector3 scale;
		public int alpha;
		public int color;
	}
}
