/*
 * Eases progress: A·p²/2 below 0.5, then a quadratic that continues with matching value and slope,
 * clamped to 1; the A setter refreshes the cached terms Value reads.
 */
using System;
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionAccelDecel:SEFunctionFloat
	{
		protected float acceleration = 1f;
		protected float halfA = 0.5f;
		protected float midY = 0.125f;
		protected float vMid = 0.5f;
		
		public float A {
			get { return acceleration; }
			set { 
				acceleration = value;
				// Constant part of all equations.
				halfA = acceleration / 2f;
				
				midY = halfA * 0.25f; //(0.5)^2
				vMid = halfA;
			}
		}

		public SEFunctionAccelDecel (){
			A = 2.0f; 
		}
	
		public override float Value (float _percentDone) 
		{
			if (_percentDone < 0.5f)
				return halfA * _percentDone * _percentDone;
			
			float delta = _percentDone - 0.5f;
			// With the default A = 2, p = 0.5 gives 0.25 and p = 1 gives 0.25 + 0.5 + 0.25 = 1.
			return Math.Min(1f,midY +  vMid * delta + halfA * delta * delta );
		}
	}

}
