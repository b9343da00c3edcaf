/*
 * Bumps a Vector3 out from start toward start + difference and back: progress maps to x in −1..1,
 * and the weight 1 − |x|^Power is 0 at both ends and 1 at progress 0.5.
 */
using System;
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionBumpVector3 : SEFunctionVector3
	{
		protected float power = 2;
		
		public float Power
		{
			get { return power; }
			set { power = value; }
		}
		
		public SEFunctionBumpVector3 ()
		{
		}
		public override Vector3 Value (float _percentDone) 
		{
			// Shift and scale the values to be form -1 to 1
			float x = 2f * _percentDone - 1f;
			float y = 0f;
			if (x >= 0f) 
				y = (float)Math.Pow(x,power);
			else 
				y = (float)Math.Pow(-x,power);
			return start + (-y + 1f) * difference;
		}
	}
}
