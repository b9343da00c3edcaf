/*
 * Returns c + (coeff·sin(2π·Cycles·progress + Shift) + 1)/2, with Shift in radians; with the
 * defaults it starts at 0.5, peaks at 1 at progress 0.25 and ends at 0.5.
 */
using System;
namespace SimpleEngine
{
	public class SEFunctionSine : SEFunctionFloat
	{
		protected float cycles = 1f;
		protected float thetaConstant = (float)(Math.PI * 2f);
		protected float coeff = 1f;
		protected float c;
		protected float shift;
		
		public float Cycles
		{
			get { return cycles; }
			set { 
				cycles = value; 
				// The cached 2π·cycles keeps Value down to a single multiply before the sine.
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
		public float Shift
		{
			get { return shift; }
			set { shift = value; }
		}
		
		public SEFunctionSine ()
		{
		}
		
		public override float Value (float _percentDone) 
		{
			float theta = _percentDone * thetaConstant;
			return c + (coeff * (float)Math.Sin(theta + shift) + 1f)/2f;
		}
	}
}
