/*
 * Shows a fixed apology and instructions, plus the error text passed to the constructor, on a
 * full-screen 1280x720 display. Update polls the keyboard and the first two gamepads each frame.
 * Escape or either Start button exits, and E opens a prefilled mail message through the system
 * shell, waits a second, then exits. Draw lays out the fixed lines at 20-pixel steps inside the
 * title-safe area and wraps the error text with WrapText.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Text;
using System.Threading;

namespace SimpleEngine
{
	public class SEExceptionGame : Game
	{
		readonly string BadNews;
		SpriteBatch batch;
		SpriteFont font;

		public SEExceptionGame(string _badNews)
		{
			GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			graphics.IsFullScreen = true;
			IsMouseVisible = true;
			BadNews = _badNews;
			Content.RootDirectory = "Content";
		}


		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			// Create a new SpriteBatch, which can be used to draw textures.
			batch = new SpriteBatch(GraphicsDevice);
			// The sprite font is loaded from the "Font" asset under the Content root set in the
			// constructor, and Draw uses it for every line.
			font = Content.Load<SpriteFont>("Font");
		}


		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			GamePadState gpState1 = GamePad.GetState(PlayerIndex.One);
			GamePadState gpState2 = GamePad.GetState(PlayerIndex.Two);
			KeyboardState keyState = Keyboard.GetState();
			// Allows the game to exit
			if (keyState.IsKeyDown(Keys.Escape) || gpState1.Buttons.Start == ButtonState.Pressed || gpState2.Buttons.Start == ButtonState.Pressed)
				Exit();

			if (keyState.IsKeyDown(Keys.E))
			{
				SendEmail();
				// Blocks the game thread for one second between launching the mail handler and
				// calling Exit.
				Thread.Sleep(1000);
				Exit();
			}

			base.Update(gameTime);
		}


		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);
			int labelX = GraphicsDevice.Viewport.TitleSafeArea.X+10;
			int labelY = GraphicsDevice.Viewport.TitleSafeArea.Y+10;
			int x = labelX + 10;

			Vector2 v0  = new Vector2(x, labelY);
			Vector2 v1  = new Vector2(x, labelY+20);
			Vector2 v2  = new Vector2(x, labelY+40);
			Vector2 v3  = new Vector2(x, labelY+60);
			Vector2 v4  = new Vector2(x, labelY+80);
			Vector2 v5  = new Vector2(x, labelY+100);
			Vector2 v6  = new Vector2(x, labelY+120);
			Vector2 v7  = new Vector2(x, labelY+140);
			// The wider 25-pixel gap sets the send prompt apart. The error text then starts at
			// labelX, 10 pixels left of the fixed lines.
			Vector2 v8  = new Vector2(x, labelY+165);
			Vector2 vn  = new Vector2(labelX, labelY+190);

			batch.Begin();
			batch.DrawString(font, "Our apologies.  Something very bad happened.", v0, Color.LightGreen);
			batch.DrawString(font, "You are invited to communicate the following information", v1, Color.LightGreen);
			batch.DrawString(font, "to bugs@selvotix.com, in the hope that it will", v2, Color.LightGreen);
			batch.DrawString(font, "help us avoid this situation in the future.  The most", v3, Color.LightGreen);
			batch.DrawString(font, "interesting information for us is the exception name and", v4, Color.LightGreen);
			batch.DrawString(font, "topmost 2-3 function names and line numbers, if available.", v5, Color.LightGreen);
			batch.DrawString(font, "Also, please let us know the game and platform that had the", v6, Color.LightGreen);
			batch.DrawString(font, "problem.  Thanks!", v7, Color.LightGreen);
			batch.DrawString(font, "               Press E to send email.", v8, Color.LightSalmon);
			// The wrap width is the title-safe width minus 20, leaving a 10-pixel margin on each
			// side of the error text.
			batch.DrawString(font,  WrapText(font, BadNews, GraphicsDevice.Viewport.TitleSafeArea.Width-20), vn, Color.White);
			batch.End();
			base.Draw(gameTime);
		}
		public string WrapText(SpriteFont spriteFont, string text, float maxLineWidth)
		{
			// Splits only at backslashes and forward slashes, so file paths in the text become the
			// wrap points, and text with neither is one segment that is never broken. Rejoining
			// always uses "/", so backslashes come out as forward slashes and a trailing "/"
			// follows the last segment.
			string[] words = text.Split(new char[] { '\\', '/' });
			StringBuilder sb = new StringBuilder();
			float lineWidth = 0f;
			float spaceWidth = spriteFont.MeasureString("/").X;
			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);
				// A segment stays on the current line only while the line width plus the segment
				// stays under the limit. With limit 300, separator width 5 and segments 200 and
				// 120 wide, the first leaves lineWidth at 205. Then 205+120 ≥ 300, so the second
				// starts a new line with lineWidth 125. A segment wider than the limit still goes
				// on a line of its own, unbroken.
				if (lineWidth + size.X < maxLineWidth)
				{
					sb.Append(word + "/");
					lineWidth += size.X + spaceWidth;
				}
				else
				{
					sb.Append("\n" + word + "/");
					lineWidth = size.X + spaceWidth;
				}
			}
			return sb.ToString();
		}
		public void SendEmail()
		{
			// Only the body is percent-escaped, and a null error text yields an empty body.
			// SECore.GameName goes into the subject as is.
			string mailto = "mailto:bugs@selvotix.com?subject=Bug in game '"+SECore.GameName+"'"+"&body="+Uri.EscapeDataString(BadNews ?? "");
			// UseShellExecute hands the mailto URI to the operating system, which opens whatever
			// handler is registered for it.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(mailto) { UseShellExecute = true });
		}
	}
}
