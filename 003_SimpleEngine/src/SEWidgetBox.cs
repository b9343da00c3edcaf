/*
 * Draws a texture into Extent, with an optional solid border and source crop. Setting Extent
 * copies it into the source rectangle until SourceRectangle is set, which switches Draw to the
 * cropping overload. Draw does nothing at alpha 0, draws the border from SECore.texture first and
 * then the texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace SimpleEngine
{
	public class SEWidgetBox : SEWidget, ICropable
	{
		public Color borderColor = Color.Black;
		protected string text = "Button";
		protected Rectangle extent = new Rectangle(100,100,200,200);
		protected Texture2D texture;
		protected int borderWidth;
		protected Rectangle sourceRect;
		public bool cropSource = false;
		
		public virtual Texture2D Texture{
			get { return texture; }
			set { texture = value; }
		}
		
		public override Rectangle Extent {
			get { return extent; }
			// Once SourceRectangle has been set, cropSource stays true and later Extent changes
			// leave the source region alone.
			set { extent = value; if(!cropSource)
					sourceRect = extent;
			}
		}
		
		/**
		 * Method from: ICropable
		 */
		public virtual Rectangle SourceRectangle {
			get { return sourceRect; }
			set { cropSource = true; sourceRect = value; }
		}
		
		
		public int BorderWidth {
			get { return borderWidth; }
			set { borderWidth = value; SendMessage("PropertyChanged"); }
		}
		
		public Color BorderColor {
			get { return borderColor; }
			set { borderColor = value; SendMessage("PropertyChanged"); }
		}
		
		public SEWidgetBox (SpriteBatch _batch,Texture2D _texture) : base(_batch){
			
			Texture = _texture;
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
			if(color.A == 0)
				return;
			
			if(borderWidth > 0)
			{
				// Example: extent (100,100,200,200) with BorderWidth 2 gives (98,98,204,204), so a
				// 2-pixel ring stays visible around the texture.
				Rectangle b = new Rectangle(extent.X - borderWidth, extent.Y- borderWidth,
					extent.Width + 2*borderWidth,extent.Height + 2*borderWidth);
				// Multiplying by A/255 scales every channel including alpha, so a color with A =
				// 128 draws with alpha about 64.
				batch.Draw((Texture2D)SECore.texture, b,borderColor * ((float)borderColor.A/255f));
			}
			if(cropSource)
				batch.Draw(texture, extent, sourceRect,  color * ((float)color.A/255f));
			else
				batch.Draw(texture, extent, color * ((float)color.A/255f));
		}
	}
}
