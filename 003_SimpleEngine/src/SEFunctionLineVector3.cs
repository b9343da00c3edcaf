/*
 * Interpolates a Vector3 as start + difference·progress, reaching end at progress 1 once Setup has
 * run.
 */
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public class SEFunctionLineVector3:SEFunctionVector3
		
	{
		public SEFunctionLineVector3 ()
		{
		}
		public override Vector3 Value (float _percentDone) 
		{
			return start + difference*_percentDone;
		}
	}
}
