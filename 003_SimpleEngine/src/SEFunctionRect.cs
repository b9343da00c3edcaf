/*
 * Base for tweens that produce a Rectangle from progress. Callers set Start and End and then call
 * Setup, which stores End − Start per component in difference; subclasses read it in Value.
 */
using Microsoft.Xna.Framework;
namespace SimpleEngine
{
	public abstract class SEFunctionRect
	{
		protected static Rectangle defaultStart = new Rectangle(0,0,1,1);
		protected static Rectangle defaultEnd = new Rectangle(1,1,1,1);
		
		public Rectangle start;
		public Rectangle end;
		/// <summary>
		/// Starts as (1,1,1,1); Setup replaces it, so Setup must follow any change to Start or End.
		/// </summary>
		protected  Rectangle difference = new Rectangle(1,1,1,1);
		
		public Rectangle Start
		{
			get { return start; }
			set { start = value; }
		}
		public Rectangle End
		{
			get { return end; }
			set { end = value; }
		}
		public SEFunctionRect ()
		{
			// Defaults.
			start = defaultStart;
			end = defaultStart;
		}
		public virtual void Setup() {
			difference = new Rectangle(end.X - start.X,end.Y - start.Y,end.Width - start.Width,end.Height - start.Height);
		}
		
		public abstract Rectangle Value(float _percentDone);
	}
}
