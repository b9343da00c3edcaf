/*
 * Returns the inverted parabola 1 − (2x − 1)² for x = start + progress·difference, which is 0 at x
 * = 0 and x = 1 and peaks at 1 when x = 0.5.
 */
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionBump : SEFunctionFloat
	{
		protected float slope = 1f;
		public float Slope
		{
			get { return slope; }
			set { slope = value; }
		}
		public SEFunctionBump ()
		{
		}
		public override float Value (float _percentDone) 
		{
			float x = start + _percentDone * difference;
			float xs = 2f * x - 1f;
			return (-xs*xs + 1f);
		}
	}
}
