/*
 * Returns coeff·(1 − |2x − 1|^Power) + c for x = start + progress·difference: coeff + c at x =
 * 0.5, c at x = 0 and 1, with a flatter top as Power grows.
 */
using System;
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionBumpBetter : SEFunctionFloat
	{
		protected float power = 2;
		protected float c;
		protected float coeff = 1f;
		
		public float Power
		{
			get { return power; }
			set { power = value; }
		}
		public float C 
		{
			get { return c; }
			set { c = value; }
		}
		public float Coeff
		{
			get { return coeff; }
			set { coeff = value; }
		}
		public SEFunctionBumpBetter ()
		{
		}
		public override float Value (float _percentDone) 
		{
			float x = start + _percentDone * difference;
			float x2 = 2f * x - 1f;
			float rHS = 0f;
			// Raising the absolute value avoids Math.Pow on a negative base, which gives NaN for
			// fractional powers.
			if (x2 >= 0f) 
				rHS = (float)Math.Pow(x2,power);
			else 
				rHS = (float)Math.Pow(-x2,power);
			return coeff * (-rHS + 1f) + c;
		}
	}
}
