/*
 * Abstract base for drawable, layered UI elements built on the process lifecycle. Starting a
 * widget announces WidgetShown and ending it announces WidgetHidden, and incoming Show, Hide,
 * Activate and Deactivate messages drive those changes. Widgets sort by Layer and carry a color
 * whose alpha the fade scripts tween; the script builders wrap a message sender and an alpha or
 * position tweener in an SEProcess.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace SimpleEngine
{
	public abstract class SEWidget : SEProcessable,IInteractable, ITranslatable, IComparable<SEWidget>, IFadable, ISizable
	{
		protected string name = "SEWidget" + SECore.ObjectCounter;
		
		protected Vector3 position = new Vector3(0f,0f,0f);
		/// <summary>
		/// 2D copy of position, refreshed by the Position setter and used by SEWidgetText as its
		/// drawing location.
		/// </summary>
		protected Vector2 drawPosition = new Vector2(0f,0f);
		
		public int Layer;
		protected bool active;
		protected PlayerIndex player;
		protected SpriteBatch batch;
		
		protected List<IMessageReceiver> listeners = new List<IMessageReceiver>();
		
		protected Color color = Color.White;
		
		public virtual bool Active { get { return active; } 
			set { active = value; }
		}
		
		public PlayerIndex Player {
			get { return player; }
			set { player = value; }
		}
		
		public virtual SpriteBatch Batch
		{
			get { return batch; }
			set { batch = value; }
		}
		public virtual Color Color {
			get { return color; }
			// Color changes notify listeners with PropertyChanged; the Alpha setter below does
			// not.
			set { color = value; SendMessage("PropertyChanged"); }
		}
		public virtual int Alpha {
			get { return color.A; }
			// The byte cast keeps only the low 8 bits in an unchecked context, so Alpha = 300
			// stores 44.
			set { color.A = (byte)value; }
		}
		
		public SEWidget (SpriteBatch _batch)
		{
			batch = _batch;
			this.Type = 1;
		}
		
		public override void Start (long now) {
			base.Start(now);
			SendMessage("WidgetShown");
		}
		public override void End(){
			// base.End sends the done message first, so listeners get Done and then WidgetHidden;
			// later End calls skip Done but still send WidgetHidden each time.
			base.End();
			SendMessage("WidgetHidden");
		}
		
		public override void MessageReceived(SEMessage message) {
			switch (message.name) {
			case "Show":
				Start();
				break;
			case "Hide":
				End();
				break;
			case "Activate":
				Active = true;
				break;
			case "Deactivate":
				Active = false;
				break;
			case "MouseClick":
				break;
			}
		}
		public virtual Vector3 Position
		{
			get{ return position;}
			set{ position = value; drawPosition = new Vector2(position.X,position.Y);}
		}
		public int CompareTo(SEWidget other)
		{
			// Orders widgets by ascending Layer; equal layers compare as 0.
			if(other.Layer > Layer)
				return -1;
			if(other.Layer < Layer)
				return 1;
		
			return 0;
		}
		public virtual void HandleInput(GameTime gameTime)
		{
		}
		
		public virtual void Draw()
		{
		}
		
		public virtual SEProcess GetFadeInScript(int duration)
		{
			return GetFadeInScript(duration,1f);
		}
		
		public virtual SEProcess GetFadeInScript(int duration, float alpha)
		{	
			// The Show sender is added ahead of the alpha tweener, while GetFadeOutScript adds its
			// Hide sender after its tweener.
			SEMessageSender mess = new SEMessageSender();
			mess.Listeners.Add(this);
			mess.message.name = "Show";
			
			SETweenerAlpha ape = new SETweenerAlpha(this);
			ape.Function.Start = 0f;
			ape.Function.End = alpha;
			ape.Duration = duration;
			
			SEProcess sep = new SEProcess();  
			sep.Add(mess);
			sep.Add(ape);
			sep.Type = 1;
			
			return sep;
		}
		
		public virtual SEProcess GetFadeOutScript(int duration)
		{
			return GetFadeOutScript(duration, 1f);
		}
		public virtual SEProcess GetFadeOutScript(int duration, float startAlpha)
		{
			SEMessageSender mess = new SEMessageSender();
			mess.Listeners.Add(this);
			mess.message.name = "Hide";
			
			SETweenerAlpha ape = new SETweenerAlpha(this);
			ape.Function.Start = startAlpha;
			ape.Function.End = 0f;
			ape.Duration = duration;
			
			SEProcess sep = new SEProcess();  
			sep.Add (ape);
			sep.Add (mess);
			sep.Type = 1;
			
			
			return sep;
		}
		
		public virtual SEProcess GetMoveScript(int duration, Vector3 startPoint, Vector3 destination)
		{
			
			SETweenerPosition stp = new SETweenerPosition(this);
			stp.Path.Start = startPoint;
			stp.Path.End = destination;
			stp.Duration = duration;
			
			
			SEProcess sep = new SEProcess();
			sep.Add(stp);
			
			return sep;
		}
		
		public virtual SEProcess GetMoveScript(int duration, Vector3 startPoint, Vector3 destination, 
			SEFunctionFloat function){

			SETweenerPosition stp = new SETweenerPosition(this);
			stp.Path.Start = startPoint;
			stp.Path.End = destination;
			stp.Duration = duration;
			// This overload also replaces the tweener's Function, so a custom float curve shapes
			// the move.
			stp.Function = function;
			
			
			SEProcess sep = new SEProcess();
			sep.Add(stp);
			
			return sep;
		}
		/// <summary>
		/// The default extent is a fixed 5000×5000 rectangle at the origin and assignments are
		/// ignored; SEWidgetBox and SEWidgetText override it.
		/// </summary>
		public virtual Rectangle Extent { 
			get { return new Rectangle(0,0,5000,5000); }
			set {}}
	}
}
