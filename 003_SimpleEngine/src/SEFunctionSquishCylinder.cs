/*
 * Fixed wobble around 1: 1 + 0.03·sin(13p) − 0.06·sin(5p), with nothing to configure; at p = 0 it
 * returns exactly 1.
 */
using System;
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionSquishCylinder : SEFunctionFloat
	{
		public SEFunctionSquishCylinder ()
		{
		}
		public override float Value (float _percentDone) 
		{
			return (float)(1d + 0.03 * Math.Sin(_percentDone * 13f)
				- 0.06 * Math.Sin(_percentDone * 5f));
		}
	}
}
