/*
 * Base for Vector3 paths over progress. Start and End are set first, then Setup computes
 * difference = End − Start, which subclasses combine with start in Value.
 */
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public abstract class SEFunctionVector3
	{
		protected static Vector3 defaultStart = new Vector3(0f,0f,0f);
		protected static Vector3 defaultEnd = new Vector3(1f,1f,1f);
		
		public Vector3 start;
		public Vector3 end;
		/// <summary>
		/// Starts as (1,1,1); only Setup replaces it, so call Setup after changing Start or End.
		/// </summary>
		protected Vector3 difference = new Vector3(1f,1f,1f);
		
		public Vector3 Start
		{
			get { return start; }
			set { start = value; }
		}
		public Vector3 End
		{
			get { return end; }
			set { end = value; }
		}
		public SEFunctionVector3 ()
		{
			// Defaults.
			start = defaultStart;
			end = defaultStart;
		}
		public virtual void Setup()
		{
			difference = end - start;
		}
		
		public abstract Vector3 Value(float _percentDone);
	}
}
