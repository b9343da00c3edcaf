/*
 * Draws a sky sphere model whose mesh parts all use the "SkySphere" effect, with a cube texture
 * named by the caller. The constructor loads the assets and seeds the effect's projection and view
 * matrices. The Projection and View setters push new matrices into the effect, and Render draws
 * each mesh with whatever values were last set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SimpleEngine
{
	public class SESkyBox : SEObject
	{
		private Model skySphere;
		private Effect skySphereEffect;
		private Matrix projectionMatrix;
		private Matrix viewMatrix;
		
		public Matrix Projection
		{
			get { return projectionMatrix; }
			set { projectionMatrix = value; skySphereEffect.Parameters["ProjectionMatrix"].SetValue(projectionMatrix); }
		}
		public Matrix View
		{
			get { return viewMatrix; }
			set { viewMatrix = value;skySphereEffect.Parameters["ViewMatrix"].SetValue(viewMatrix); }
		}
		public SESkyBox(ContentManager c, string tex)
		{
			content = c;
			float aspectRatio = (float)640/480;
			// Starts with a 45-degree field of view, a fixed 640/480 aspect ratio, and near and
			// far planes at 1 and 10000 until Projection is assigned.
			projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1, 10000);
			viewMatrix = Matrix.Identity;
			skySphereEffect = content.Load<Effect>("SkySphere");
			TextureCube skyBoxTexture = content.Load<TextureCube>(tex);
			skySphere = content.Load<Model>("SphereHighPoly");
			skySphereEffect.Parameters["SkyboxTexture"].SetValue(skyBoxTexture);
			skySphereEffect.Parameters["ProjectionMatrix"].SetValue(projectionMatrix);
			skySphereEffect.Parameters["ViewMatrix"].SetValue(viewMatrix);
			foreach (ModelMesh mesh in skySphere.Meshes)
			{
				foreach (ModelMeshPart meshPart in mesh.MeshParts)
				{
					meshPart.Effect = skySphereEffect;
				}
			}
		}
		public override void ReloadResources()
		{ }
		public override void Render()
		{
			for (int index = 0; index < skySphere.Meshes.Count; index++)
			{
				skySphere.Meshes[index].Draw();
			}
		}
	}
}
