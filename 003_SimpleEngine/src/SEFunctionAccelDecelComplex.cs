using System;
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionAccelDecelComplex:SEFunctionFloat
	{
		protected float acceleration = 1f;
		protected float halfA = 0.5f;
		protected float midY = 0.125f;
		protected float vMid = 0.5f;
		
		protected float pivot = 0.5f; // Percentage of regular half A up .. before dropping
		protected float halfAccelEnd = 1f; // Acceleration of the second half of the equation
		protected float sign = 1f; // Either the equation climbs up .. then decelerates .. or it climbs down .. 
		protected float cycles = 1f;
		
		public float A 
		{
			get { return acceleration; }
			set { acceleration = value;}
		}
		public float Pivot
		{
			set { pivot = value; }
			get { return pivot; }
		}
		public float Sign
		{
			set { sign = value; }
			get { return sign; }
		}
		public float Cycles
		{
			get{ return cycles; }
			set { cycles = value; }
		}
		
		/// <summary>
		/// Recalculate runs only here, so changes to A, Pivot or Sign take effect on the next
		/// Setup.
		/// </summary>
		public override void Setup ()
		{
			base.Setup ();
			
			Recalculate();
		}
		
		protected void Recalculate()
		{
			// The first half of the operation comes from A/2 .. so we remember that.
			halfA = acceleration / 2f;
			
			// With A=2 and pivot 0.5: halfA=1, midY=0.25, vMid=1, and halfAccelEnd=0.5*1/0.5=1
			// when sign is 1.
			midY = halfA * pivot * pivot;
			vMid = acceleration * pivot;
			// A pivot of 1 divides by zero here.
			halfAccelEnd = sign * 0.5f * vMid / (1f - pivot); 	
		}
		
		public SEFunctionAccelDecelComplex ()
		{
			A = 2.0f;
		}
		
		public override float Value (float _percentDone)
		{
			int currCycle = 0;
			
			// Progress 1 is kept whole and treated as the end of the last cycle; multiplying and
			// taking the fraction would give 0 and restart the curve.
			if (_percentDone != 1f)
			{
				// We should exclude the case when we are at 1f .. in that case.. we are processing the last cycle and it should be of a complete type.
				_percentDone *= cycles;
				currCycle = (int)_percentDone;
				_percentDone -= currCycle;
			}
			else
				currCycle = (int)Math.Ceiling(cycles) - 1;
			
			// Each later cycle is scaled down: with 2 cycles the first is scaled by 1 and the
			// second by 0.5.
			float pMultiplier = (float)(cycles - currCycle) / cycles;
			
			if (_percentDone < pivot)
				return pMultiplier * halfA * _percentDone * _percentDone;
			
			float delta = _percentDone - pivot;
			
			if (sign > 0)
				return pMultiplier * Math.Min(1f,midY +  vMid * delta + halfAccelEnd * delta * delta );
			
			// With a negative sign Max keeps the result
			// from going below 0.
			return pMultiplier * Math.Max(0f,midY + halfAccelEnd * delta * delta );
		}
	}
}
