/*
 * Builds a level whose board is a tumor cluster made of five overlapping spheres, and plays a
 * looping song over it. Start names the level and sets the skybox and a blue ambient light. It
 * then calls BuildLevel, starts the music, and recalculates all reactivities before refreshing the
 * view. Process stops the music once the level is terminated. Draw writes the song credit near the
 * lower-right corner of the window.
 */
using System;
using GameOfDeath;
using SimpleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace GameOfDeath
{
	public class TwoLevel02 : GDLevel
	{
		#region Private Variables
		private Song music;
		#endregion

		#region Methods (overloaded from SEProcessable)
		public override void Start(long now)
		{
			base.Start(now);

			Name = "TwoLevel02";

			game.skybox = new SESkyBox(game.Content, @"skyboxes\Lungs");

			//make sure the correct ambient lighting is on the model
			SEInstancedModel imodel = SECore.DefaultInstancedModel;
			imodel.AmbientLight = new Vector4(0, 0, .4f, 1);

			BuildLevel();

			//load and play songs
			music = game.Content.Load<Song>(@"Audio\Songs\SampleArtist");
			// Repeat and volume are set right after Play; the song keeps running until Process
			// sees terminated.
			MediaPlayer.Play(music);
			MediaPlayer.IsRepeating = true;
			MediaPlayer.Volume = .5f;

			//set all of the reactivities, and refresh the view
			game.gameReactor.reactor.CalculateReactivityAll();
			game.gameReactor.view.Refresh();
		}


		


		public void BuildLevel()
		{
			int[] size = game.BoardSize;

			GDCell[][][] cells = game.gameReactor.model.BrushData.fastCells;
			int reactMinX = game.gameReactor.reactor.ReactionAreaStart.X;
			int reactMinY = game.gameReactor.reactor.ReactionAreaStart.Y;
			int reactMinZ = game.gameReactor.reactor.ReactionAreaStart.Z;
			int reactMaxX = game.gameReactor.reactor.ReactionAreaEnd.X;
			int reactMaxY = game.gameReactor.reactor.ReactionAreaEnd.Y;
			int reactMaxZ = game.gameReactor.reactor.ReactionAreaEnd.Z;
			int ranNum;
			// Seeded from the clock ticks truncated to int, so each build is placed differently.
			Random rand = new Random((int)(System.DateTime.Now.Ticks));


			GDVector3Int offset = new GDVector3Int(size[0] / 2, size[1] / 2, size[2] / 2);

			GDVector3Int center1 = offset;
			// Satellite centers shift toward lower coordinates on every axis. Next(6) − 11 gives
			// −11 to −6, Next(10) − 19 gives −19 to −10, and Next(12) − 23 gives −23 to −12.
			GDVector3Int center2 = offset + new GDVector3Int(rand.Next(6) - 11, rand.Next(6) - 11, rand.Next(6) - 11);
			GDVector3Int center3 = offset + new GDVector3Int(rand.Next(6) - 11, rand.Next(6) - 11, rand.Next(6) - 11);
			GDVector3Int center4 = offset + new GDVector3Int(rand.Next(10) - 19, rand.Next(10) - 19, rand.Next(10) - 19);
			GDVector3Int center5 = offset + new GDVector3Int(rand.Next(12) - 23, rand.Next(12) - 23, rand.Next(12) - 23);

			for (int i = 0; i < size[0]; ++i)
			{
				for (int j = 0; j < size[1]; ++j)
				{
					for (int k = 0; k < size[2]; ++k)
					{
						// Cells on or beyond the reaction-area bounds are cleared. Both ends are
						// excluded, so only strictly interior cells can become tumor.
						if (i <= reactMinX || i >= reactMaxX || j <= reactMinY || j >= reactMaxY || k <= reactMinZ || k >= reactMaxZ)
						{
							cells[i][j][k].voxel.color = 0;
							continue;
						}
						GDVector3Int point = new GDVector3Int(i, j, k);

						if (InsideSphere(point, center1, 10) || InsideSphere(point, center2, 5) || InsideSphere(point, center3, 7)
							|| InsideSphere(point, center4, 12) || InsideSphere(point, center5, 4))
						{
							// Each tumor cell picks one of five colors at random; all of them get
							// type Tumor and state 1.
							ranNum = rand.Next(5);
							switch (ranNum)
							{
								case 0:
									cells[i][j][k].voxel.color = -14286840;
									cells[i][j][k].cellType = (int)CellTypes.Tumor;
									cells[i][j][k].cellState = 1;
									break;
								case 1:
									cells[i][j][k].voxel.color = -13631478;
									cells[i][j][k].cellType = (int)CellTypes.Tumor;
									cells[i][j][k].cellState = 1;
									break;
								case 2:
									cells[i][j][k].voxel.color = -12976115;
									cells[i][j][k].cellType = (int)CellTypes.Tumor;
									cells[i][j][k].cellState = 1;
									break;
								case 3:
									cells[i][j][k].voxel.color = -12451826;
									cells[i][j][k].cellType = (int)CellTypes.Tumor;
									cells[i][j][k].cellState = 1;
									break;
								case 4:
									cells[i][j][k].voxel.color = -11862000;
									cells[i][j][k].cellType = (int)CellTypes.Tumor;
									cells[i][j][k].cellState = 1;
									break;
							}
						}
						else
						{
							// Cells outside every sphere only have their color cleared; their type
							// and state are left unchanged.
							cells[i][j][k].voxel.color = 0;
						}
					}
				}
			}




		}

		/// <summary>
		/// Compares the squared distance with the squared radius, inclusive. A point offset (3, 4,
		/// 0) from a center of radius 5 gives 25 &lt;= 25, so it counts as inside.
		/// </summary>
		public bool InsideSphere(GDVector3Int point, GDVector3Int center, int radius)
		{
			GDVector3Int radip = (point - center);
			int distSqr = (radip.X * radip.X) + (radip.Y * radip.Y) + (radip.Z * radip.Z);
			if (distSqr <= radius * radius)
			{
				return true;
			}
			return false;
		}

		public override bool Process(long now)
		{

			// Returns true only once terminated is set, and stops the music first.
			if (terminated)
			{
				MediaPlayer.Stop();
				return true;
			}

			return false;
		}
		#endregion	
		#region Methods (overloaded from SEListener)
		public override void MessageReceived(SEMessage message)
		{
			base.MessageReceived(message);
			switch (message.name)
			{
				case "Done":
					break;
			}
		}
		#endregion
		#region Methods (overloaded from Game)
		#endregion
		#region Methods (overloaded from IDrawable)
		public override void Draw()
		{
			string sSong = "               Kamihamiha Comin'\n                       by\n                 SampleArtist\nhttp://artist.example/files/SampleArtist/24917";

			// The credit is anchored 500 pixels from the right edge and 140 from the bottom of the
			// window, drawn at scale 1.2.
			int xPos = game.Window.ClientBounds.Width - 500;
			int yPos = game.Window.ClientBounds.Height - 140;



			game.spriteBatch.DrawString(game.spriteFont, sSong, new Vector2(xPos, yPos), Color.White, 0, new Vector2(0), 1.2f, SpriteEffects.None, 0.5f);
		}
		#endregion
		#region Overridden Methods
		#endregion
		#region Constructors
		public TwoLevel02(GDGame _game)
			: base(_game)
		{
		}
		#endregion
	}
}
