/*
 * Linear interpolation of a float: start + progress·difference.
 */
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionLine:SEFunctionFloat
		
	{
		public SEFunctionLine ()
		{
		}
		public override float Value (float _percentDone) 
		{
			return start + _percentDone * difference;
		}
	}
}
