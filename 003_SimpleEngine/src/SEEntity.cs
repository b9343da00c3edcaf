using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace SimpleEngine
{
	/// <summary>
	/// SEEntity encapsulates a positioned/rotated/scaled/colored SEObject as an instance in 3-space.
	/// </summary>
	public class SEEntity : SEObject
	{
		protected SEObject sourceObj;


		/// <summary>
		/// Alpha held in the top byte of the last colour assigned through Color; it is the
		/// full-opacity value that Alpha scales down from.
		/// </summary>
		protected byte originalAlpha;


		/// <summary>
		/// SEEntity constructor.
		/// </summary>
		/// <param name="o">An SEObject</param>
		/// <param name="pos">X, Y, Z Position</param>
		/// <param name="rot">X, Y, Z Rotation</param>
		/// <param name="scl">X, Y, Z Scaling</param>
		public SEEntity(SEObject o, Vector3 pos, Vector3 rot, Vector3 scl)
		{
			//   The constructor saves the position of the instance.
			sourceObj = o;
			position = pos;
			lastSetPosition = pos;
			rotation = rot;
			scale = scl;
			//   The alpha value is initialized at 255.
			alpha = 255;
		}
		/// <summary>
		/// Replaces the source SEObject.
		/// </summary>
		/// <param name="o">The SEObject being copied</param>
		public void SetObject(SEObject o)
		{
			sourceObj = o;
		}
		public override void ReloadResources()
		{
			sourceObj.ReloadResources();
		}
		/// <summary>
		/// Direct render call for SEEntity.
		/// </summary>
		public override void Render()
		{
			//   Call the Render() function of the Object with the correct
			//   world matrix transformations.
			//   Also track the alpha value.
			sourceObj.Render(position, rotation, scale, color);
		}
		public override void Move(Vector3 delta)
		{
			position += delta;
		}
		public override int Alpha
		{
			get
			{
				return alpha;
			}
			set
			{
				alpha = value;
				BlendAlphaValues();
			}
		}
		/// <summary>
		/// Scales the stored alpha by alpha/255 and writes it into the top byte of color. For
		/// example, originalAlpha 200 with alpha 128 gives (200/255)*128 = 100.
		/// </summary>
		public void BlendAlphaValues()
		{
			//  Procedure for color:
			byte currentAlpha = (byte)((originalAlpha/255f) * alpha);
			// Clearing the top byte first keeps the addition from carrying into or mixing with the
			// old alpha.
			color &= 0xffffff;
			color += (currentAlpha << 24);
		}
		public override int Color
		{
			get { 	   
				//responsibility of 'get' is to blend alpha as requested
				if (alpha != 255)
				{
					// While faded, the getter reports the unfaded colour, so reading Color and
					// writing it back does not compound the fade.
					return ((color & 0xffffff) + (originalAlpha << 24));
				}
				return color;
			}
			set
			{
				color = value;
				// The assigned alpha becomes the new reference for fading, and the fade is then
				// reapplied on top of it.
				originalAlpha = (byte)((color & 0xFF000000) >> 24);
				if (alpha != 255)
				{
					BlendAlphaValues();
				}
			}
		}
	}
}
