/*
 * Returns c + (coeff·cos(2π·Cycles·progress) + 1)/2, so with the defaults it starts at 1, dips to
 * 0 at progress 0.5 and is back to 1 at progress 1.
 */
using System;
namespace SimpleEngine
{
	public class SEFunctionCosine : SEFunctionFloat
	{
		protected float cycles = 1f;
		protected float thetaConstant = (float)(Math.PI * 2f);
		protected float coeff = 1f;
		protected float c;
		
		public float Cycles
		{
			get { return cycles; }
			set { 
				cycles = value; 
				// Caching 2π·cycles here spares Value that multiplication on every call.
				thetaConstant = (float)Math.PI * 2f * cycles;
			}
		}
		public float Coeff
		{
			get { return coeff; }
			set { coeff = value; }
		}
		public float C 
		{
			get { return c; }
			set { c = value; }
		}
		
		
		public SEFunctionCosine ()
		{
		}
		
		public override float Value (float _percentDone) 
		{
			float theta = _percentDone * thetaConstant;
			return c + (coeff * (float)Math.Cos(theta) + 1f)/2f;
		}
	}
}
