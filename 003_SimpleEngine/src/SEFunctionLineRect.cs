/*
 * Interpolates each Rectangle component from start by progress·difference; each scaled delta is
 * truncated by the int cast, so 0.5·3 adds 1.
 */
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionLineRect: SEFunctionRect
	{
		public SEFunctionLineRect ()
		{
		}
		public override Rectangle Value (float _percentDone) 
		{
			return new Rectangle(start.X + (int)(difference.X * _percentDone),start.Y + (int)(difference.Y * _percentDone),start.Width + (int)(difference.Width * _percentDone),start.Height+ (int)(difference.Height * _percentDone));
		}
	}
}
