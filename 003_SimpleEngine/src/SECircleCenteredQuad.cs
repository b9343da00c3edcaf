/*
 * Builds a four-vertex textured quad centred on a point and sized from a diameter relative to the
 * viewport, then draws it as two indexed triangles from user memory. Reset stores the graphics
 * device and recomputes every vertex position and texture coordinate. The Diameter, Center and
 * CenterAndDiameter setters rewrite their fields and call Reset with the device it last stored, so
 * Reset(device) has to run once before those setters or Render. QuadVertex supplies the
 * position-plus-texture-coordinate layout the draw call consumes.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SimpleEngine
{
	public class SECircleCenteredQuad
	{
		GraphicsDevice device;
		VertexDeclaration decl;
		QuadVertex[] vertices;
		/// <summary>
		/// Indices 0,1,2 and 2,1,3 form two triangles that share the edge between vertices 1 and 2
		/// and together cover the quad.
		/// </summary>
		short[] indices = { 0, 1, 2, 2, 1, 3 };	// for the two draw calls
		float diameter;
		Vector3 center;
		public float Diameter { set { diameter = value; Reset(device); } }
		public Vector2 Center { set { center = new Vector3(value, 0); Reset(device); } }
		public Vector3 CenterAndDiameter { set { center = new Vector3(value.X, value.Y, 0); diameter = value.Z; Reset(device); } }

		public SECircleCenteredQuad()
		{
			diameter = 100;
			center = new Vector3(0, 0, 0);
			decl = new VertexDeclaration(QuadVertex.Elements);
			// These ±100 positions are replaced wholesale by Reset, which rewrites every position
			// and texture coordinate.
			vertices = new QuadVertex[] {
				new QuadVertex(new Vector3(-100, 100, 0) + center, new Vector2(0.0f, 0.0f)),
				new QuadVertex(new Vector3( 100, 100, 0) + center, new Vector2(1.0f, 0.0f)),
				new QuadVertex(new Vector3(-100,-100, 0) + center, new Vector2(0.0f, 1.0f)),
				new QuadVertex(new Vector3( 100,-100, 0) + center, new Vector2(1.0f, 1.0f))
			};
		}
		public void Reset(GraphicsDevice device)
		{
			this.device = device;
			// The extent is diameter*2 over the viewport size, and vertices sit at half of it on
			// either side of center. With Width 800 and diameter 100, X runs from center.X-0.125
			// to center.X+0.125. Center itself is added unscaled.
			float tempWidthHalf = (diameter * 2) / device.Viewport.Width;
			float tempHeightHalf = (diameter * 2) / device.Viewport.Height;

			vertices[0].Position.X = -tempWidthHalf / 2 + center.X;
			vertices[0].Position.Y = tempHeightHalf / 2 + center.Y;
			vertices[0].Position.Z = 0;
			vertices[0].Tex0.X = 0.0f;
			vertices[0].Tex0.Y = 0.0f;
			vertices[1].Position.X = tempWidthHalf / 2 + center.X;
			vertices[1].Position.Y = tempHeightHalf / 2 + center.Y;
			vertices[1].Position.Z = 0;
			vertices[1].Tex0.X = 1.0f;
			vertices[1].Tex0.Y = 0.0f;
			vertices[2].Position.X = -tempWidthHalf / 2 + center.X;
			vertices[2].Position.Y = -tempHeightHalf / 2 + center.Y;
			vertices[2].Position.Z = 0;
			vertices[2].Tex0.X = 0.0f;
			vertices[2].Tex0.Y = 1.0f;
			vertices[3].Position.X = tempWidthHalf / 2 + center.X;
			vertices[3].Position.Y = -tempHeightHalf / 2 + center.Y;
			vertices[3].Position.Z = 0;
			vertices[3].Tex0.X = 1.0f;
			vertices[3].Tex0.Y = 1.0f;
		}
		public void Dispose()
		{
			// Nulling decl makes a second Dispose call do nothing.
			if (decl != null)
			{
				decl.Dispose();
				decl = null;
			}
		}
		public void Render()
		{
			device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, 4, indices, 0, 2);
		}
	}
	struct QuadVertex : IVertexType
	{
		public Vector3 Position;
		public Vector2 Tex0;

		public QuadVertex(Vector3 p, Vector2 t)
		{
			Position = p;
			Tex0 = t;
		}

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}

		/// <summary>
		/// Offset 12 skips the Vector3 position, which is three 4-byte floats. Stride adds the two
		/// texture floats, for 20 bytes.
		/// </summary>
		public static VertexElement[] Elements = new VertexElement[]{
			new VertexElement(0,  VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
		};

		public static int Stride = (3 * 4) + (2 * 4);
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(new VertexElement[] {
			new VertexElement(0,  VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
		});

	}
}
