/*
 * Draws a string over five dark offset copies that form its shadow. Position is the text's
 * top-left until Center is set; after that it is the text's centre, and CalculateLayout moves
 * drawPosition back by half the measured size whenever Text, Font or Position changes. Extent
 * reports the measured text box at drawPosition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace SimpleEngine
{
	public class SEWidgetText : SEWidget
	{
		public Color backgroundColor = Color.Black;
		protected string text = "Button";
		protected SpriteFont font;
		public float shadowAlpha = 1f;
		protected bool centerUsed = false;
		
		public virtual SpriteFont Font {
			get { return font; }
			set { 
				font = value; 
				CalculateLayout(); 
				SendMessage("PropertyChanged");}}
		
		public virtual string Text{
			get { return text; }
			set { text = value; 
				CalculateLayout();
				SendMessage("PropertyChanged");}
		}
		
		public virtual Vector2 Center{
			get 
			{ 
				if(centerUsed)
					return new Vector2(position.X, position.Y);
				
				// Without Center set, Position is the top-left, so the centre is Position plus
				// half the measured text size.
				Vector2 size = font.MeasureString(text);
				return new Vector2(position.X + size.X/2f,position.Y + size.Y/2f);
			}
			// centerUsed is set before Position so that the Position setter's CalculateLayout
			// already centres the text.
			set { centerUsed = true; Position = new Vector3(value.X,value.Y,0f);}
		}
		
		public override Vector3 Position {
			get { return base.Position; }
			set { base.Position = value; CalculateLayout(); }
		}
		
		
		
		public SEWidgetText (SpriteBatch _batch, SpriteFont _font) : base(_batch){
			// The field is set directly, so no layout pass or PropertyChanged happens here.
			font = _font;
		}
		
		public virtual void CalculateLayout()
		{
			if(centerUsed)
			{
				Vector2 size = font.MeasureString(text);
				drawPosition.X = position.X - (size.X / 2f);
				drawPosition.Y = position.Y - (size.Y / 2f);
			}
		}
		
		public override void MessageReceived (SEMessage message)
		{
			base.MessageReceived (message);
			switch (message.name) {
			case "TouchTap":
				break;
			case "MouseClick":
				break;
			}
		}
		public override void HandleInput (GameTime gameTime)
		{
		}
		
		public override void Draw ()
		{
			float alpha = (float)color.A/255f;
			
			// The shadow is scaled by alpha twice and by shadowAlpha: at color alpha 128 it is
			// about backgroundColor·0.25·shadowAlpha.
			Color c = backgroundColor * alpha * alpha *shadowAlpha;
			
			// The five copies sit at (+1,+1), (−1,−1), (−1,+1), (+1,−1) and (+2,+2) from
			// drawPosition.
			batch.DrawString(font, text,  drawPosition - new Vector2(-1f,-1f), c);
			batch.DrawString(font, text,  drawPosition - new Vector2(1f,1f), c);
			batch.DrawString(font, text,  drawPosition + new Vector2(-1f,1f), c);
			batch.DrawString(font, text,  drawPosition + new Vector2(1f,-1f), c);
			batch.DrawString(font, text,  drawPosition + new Vector2(2f,2f), c); 			
			
			batch.DrawString(font, text, drawPosition, color * ((float)color.A/255f));
		}
		
		public override Rectangle Extent
		{
			get {
				Vector2 size = font.MeasureString(text);
				return new Rectangle((int)drawPosition.X, (int)drawPosition.Y, (int)size.X, (int)size.Y);
			}
		}
	}
}
