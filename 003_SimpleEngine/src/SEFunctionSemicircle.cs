/*
 * Repeating upper semicircle: progress is mapped through start and difference, wrapped to 0..1 per
 * cycle, centred to −1..1, and returned as c + coeff·√(1 − θ²), peaking mid-cycle.
 */
using System;
namespace SimpleEngine
{
	public class SEFunctionSemicircle : SEFunctionFloat
	{
		protected float cycles = 1f;
		protected float coeff = 1f;
		protected float c;
		
		public float Cycles
		{
			get { return cycles; }
			set { 
				cycles = value; 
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
		
		
		public SEFunctionSemicircle ()
		{
		}
		
		public override float Value (float _percentDone) 
		{
			
			_percentDone = start + _percentDone * difference;
			
			// With Cycles 2 and a mapped input of 0.3: 0.6 % 1 = 0.6, so θ = 0.2 and √0.96 ≈ 0.98.
			float theta = (_percentDone * cycles % 1f - 0.5f) * 2f;
			
			return c + coeff * (float)Math.Sqrt(1f - theta*theta);
		}
	}
}
