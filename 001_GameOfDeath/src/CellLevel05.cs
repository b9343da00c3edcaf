/*
 * Sets up a level whose board is built from L-system marrow vines, jumping-cancer masses and
 * tubes, two seed pods, bone-colored inert flippers and a few T cells, and derives HUD thresholds
 * from cell counts. Preload must run before BuildLevel because FillInert reads bonePixels.
 * PreloadThreaded builds introScript, which PlayIntro hands to the process host. Start puts the
 * game in Cutscene behind a fully opaque black layer; the intro script later switches to Playing
 * and fades that layer out. From then on UpdateState compares per-type cell counts with the
 * thresholds and ends the level as won or lost.
 */
using System;
using System.Collections.Generic;
using GameOfDeath;
using SimpleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

	public class CellLevel05 : CellLevel
	{

		
		#region Public Variables

		/// <summary>
		/// Series script built in PreloadThreaded; PlayIntro registers it with the process host and
		/// End removes it if it is still registered there.
		/// </summary>
		public SEProcess introScript;
		
		#endregion
		
		#region Private Drawing Variables
		
		/// <summary>
		/// Copy of the bone texture's pixels, row after row, read by FillInert at index Y * width +
		/// X.
		/// </summary>
		private Color[] bonePixels;
		private Texture2D boneTexture;
		/// <summary>
		/// Centers that FillSeedPod1 and FillSeedPod2 measure each cell's distance from; BuildLevel
		/// sets each one just before filling its pod.
		/// </summary>
		protected GDVector3Int seedPodCenter1;
		protected GDVector3Int seedPodCenter2;
		#endregion
		
		
		#region Constructors

		public CellLevel05(GDGame _game) : base(_game)
		{

			// SEProcessable variables
			Name = "Lev05";
			
			// HUD variables
			hudOrders = CellGame.Resources.Strings.OrdersLev05; 	

			budFormationChance2 = 30;
			cancerInitialSproutChance2 = 98;
			// Stays false until UpdateState first sees the jumping-cancer count at or below
			// cancerThresholdOvergrown.
			updateFailureSongs = false;
		}
		
		#endregion

		#region Methods (overloaded from SEProcessable)

		#endregion	
		
		#region Methods (overloaded from SEListener)
		
		// Preload resources which need to be accessed on the main thread
		// LoadContent/DXGraphicsDevice must occur on the main thread
		public override void Preload()
		{
			// GetData copies every texel into bonePixels, so FillInert can sample bone colors from
			// a plain array while the board is built.
			boneTexture = SECore.contentScratch.Load<Texture2D>("Textures/bone");
			bonePixels = new Color[boneTexture.Width*boneTexture.Height];
			boneTexture.GetData<Color>(bonePixels);

			base.Preload();
		}
		
		// Preload in the background thread, and place whatever preloading code here.
		public override void PreloadThreaded()
		{
			// The base preload runs first; the intro script is then assembled here, so PlayIntro
			// only has to register it.
			base.PreloadThreaded();
					
			// Create the script
			SEProcess FadeOut = game.black.GetFadeOutScript(1000);
			
			// Steps run in the order added: set Playing and the default song, pause 1000, fade the
			// black layer out, call StartGameplay, pause 4000, then play the intro voice line.
			introScript = new SEProcess();
			introScript.Type = SEProcessType.Series;
			
			// Begin Playing Level Music (Sting)
			introScript.Add(new SEDelegator(delegate(Object o)
			{
				// Clears the voice flag and sets voiceLastFinishTime 5000 ahead of SECore.now as
				// gameplay begins.
				voicePlaying = false;
				voiceLastFinishTime = SECore.now + 5000;
				game.GameState = GameState.Playing;
				((Cell)game).screenCurrent = CellScreens.Playing;
				SetDefaultSong();
								
			}));	
			introScript.Add(new SEPauser(1000));
			introScript.Add(FadeOut);
			introScript.Add(new SEDelegator(delegate(Object o)
			{
				StartGameplay();
			}));

			introScript.Add(new SEPauser(4000));
			
			introScript.Add(new SEDelegator(delegate(Object o)
			{
				PlayScriptedLine("Voice/Level04/04_intro");
			}));

			// The intro line is loaded into the scratch sound set here, well before the final
			// script step plays it.
			game.audioManager.LoadSoundScratch("Voice/Level04/04_intro");
		}


		/// <summary>
		/// The seed and membrane starting values are read from the model at call time, so they
		/// reflect the board as it is when this runs.
		/// </summary>
		public override void InitializeHUD()
		{
			//
			//  Level thresholds
			//
			//  0 always means no indicator shown

			cancerThresholdLose          = 120000;
			cancerThresholdWin           =    4000;

			cancerThresholdLosingRegion  =  10000;
			cancerThresholdWinningRegion =   2000;

			cancerThresholdNearlyGone    = 12000;
			cancerThresholdInvading      = 30000;
			cancerThresholdOvergrown     = 60000;
			cancerThresholdCritical      = 90000;

			hudCancerDraw = true;
			hudCancerShowWinning = true;
			hudCancerBeingScored = true;

			// The lose level is the count of seeds not in state 0xFF111111, plus 10. For example,
			// 200 seeds with 80 in that state give 130, which also becomes seedThresholdStart.
			seedThresholdLose            = game.gameReactor.model.CountCellsOfType((int)CellTypes.Seed) - game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, unchecked((int)0xFF111111)) + 10;
			
			seedThresholdStart = seedThresholdLose;
			seedThresholdWin = 25;

			seedThresholdLosingRegion = 0;

			hudSeedDraw = true;

			// The membrane win level equals the starting count, but UpdateState's win test only
			// needs the count to stay at or above membraneThresholdLose.
			membraneThresholdStart		 = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
			membraneThresholdWin         = membraneThresholdStart;

			hudMembraneDraw = true;
			membraneThresholdWinningRegion= 0;
			membraneThresholdLose        = 20000;
			membraneThresholdLosingRegion = 2997;
			membraneThresholdNearlyGone  = 23000;
			membraneThresholdWeakened    = 29000;
			membraneThresholdDamaged     = 33000;
			membraneThresholdFine        = 38000;

			// The base call runs after every threshold above is assigned.
			base.InitializeHUD();
			
		}

		/// <summary>
		/// The base start runs first. Besides the settings below, EnemySeedCount is set to the
		/// number of seeds in state 0xFF000000 plus those in state 0xFF111111.
		/// </summary>
		public override void Start(long now)
		{
			
			base.Start(now);


			
			// Fully opaque black hides the board until the intro script's fade-out step.
			game.black.Alpha = 255;
			
			// Reset player weapons
			((Cell)game).hasBuckyfiber = true;
			((Cell)game).hasBullets = true;
			((Cell)game).hasCutter = false;

			// While the state is Cutscene, UpdateState returns early, so no win or loss can fire
			// until the intro script switches to Playing.
			game.GameState = GameState.Cutscene;
			((Cell)game).screenCurrent = CellScreens.Help;

		

			((Cell)game).EnemySeedCount = (game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, unchecked((int)0xFF000000))
				+ game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, unchecked((int)0xFF111111)));


		}
	
	
		/// <summary>
		/// Left empty; music instead starts from the intro script's first step through
		/// SetDefaultSong.
		/// </summary>
		public override void StartMusic()
		{
			
		}


		public override void PlayIntro()
		{
			// Registers the script prebuilt in PreloadThreaded, so that preload must have run
			// first.
			game.processHost.Add(introScript);
		}

		/// <summary>
		/// Called by the intro script right after the fade-out; its body is empty.
		/// </summary>
		public void StartGameplay()
		{
		}
		#endregion


		/// <summary>
		/// Builds in stages and reports progress to the load screen at 0.3, 0.5, 0.7, 0.8, 0.9 and
		/// 1.
		/// </summary>
		public override void BuildLevel()
		{
			
			game.skybox = new SESkyBox(game.Content, @"skyboxes\TissueGeneral2");


			// Ambient light is slightly negative in green and blue, which tints the instanced
			// models toward red.
			SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.05f, -0.02f, -0.02f,1);
			ambientThrobColor = new Vector3(.20f, .05f, .05f);
			whiteThrobColor = new Vector3(.15f, .15f, .15f);

			((Cell)game).LoadScreenMove(0.3f);

			//Declare Variables
			int[] size = game.BoardSize;
			GDCell[][][] cells = game.gameReactor.model.BrushData.fastCells;

			BuildMarrow();

			((Cell)game).LoadScreenMove(0.5f);

			// A jumping-cancer ellipsoid centered at 1.2 board widths in X, floor level in Y and
			// 1.4 depths in Z. Its radii are one width, 0.8 height and one depth.
			GDUtils.FillEllipsoid(new GDDelegateCell(FillJumpingCancer),
                new GDVector3Int(size[0] * 1.2f, 0f, size[2] * 1.4f), 
                (int)(size[0] * 1), (int)(size[1] * 0.8f), (int)(size[2] * 1));

			((Cell)game).LoadScreenMove(0.7f);

			GDShapeFlipperArgs args;
			GDVector3Int center;
			float a;
			float d;
			float triLength;
			SEFunctionSemicircle widthFunction;

			// Five jumping-cancer tubes, each from a random start point and tilt, each with two
			// joint branches.
			for (int j = 0; j < 5; ++j)
			{
				args = new GDShapeFlipperArgs();
				args.fill = true;
				args.fillFunction = new GDDelegateCell(FillJumpingCancer);
                center = new GDVector3Int(size[0]-(size[0]*(GDUtils.Random()/250f)), size[1] * (GDUtils.Random()/1000f), 
					size[2]*(0.5f+GDUtils.Random2()/250f));
				args.startEllipsis.center = center;
				args.startEllipsis.orientation = new Vector3((GDUtils.Random()/500f-0.1f), (0.33f+GDUtils.Random2()/500f-0.1f), GDUtils.Random3()/500f);
				// Normalized after the random components are added, so the orientation is a unit
				// direction.
				args.startEllipsis.orientation.Normalize();
				args.startEllipsis.rShort = (int)(size[0]*0.15f);
				args.startEllipsis.rLong = (int)(size[0] * 0.18f);
				args.startEllipsis.thickness = 2;
				args.startEllipsis.function = new GDDelegateCell(FillJumpingCancer);
				args.distance = (int)(size[1]*0.6f);
                SEFunctionCosine heightFunction8 = new SEFunctionCosine();
                heightFunction8.C = .1f;
                heightFunction8.Cycles = .4f;
				args.functionAttenuationLong = heightFunction8;
				args.functionAttenuationShort = heightFunction8;

				GDShapeFlipperArgs jointArgs;
				jointArgs = new GDShapeFlipperArgs();
				jointArgs.fill = true;
				jointArgs.fillFunction = new GDDelegateCell(FillJumpingCancer);
				jointArgs.startEllipsis.orientation = args.startEllipsis.orientation;
				jointArgs.startEllipsis.rLong = (int)(size[0]*0.03f);
				jointArgs.startEllipsis.rShort = (int)(size[0]*0.03f);
				jointArgs.startEllipsis.function = new GDDelegateCell(FillJumpingCancer);
				jointArgs.functionOffsetAttenuation = new SEFunctionSine
				{
					Cycles = .3f, Coeff = 40
				};

				int side = GDUtils.Random(2) - 1;
				jointArgs.offsetVector = new Vector3(side * -0.33f + (GDUtils.Random()/500f-0.1f), GDUtils.Random2()/250f-0.2f, side * 0.33f - GDUtils.Random3()/500f);

				// Both joints share the same radii, a blend distance of 0.02 widths and a joint
				// length of a quarter board width. They differ only in the offsetVector re-rolled
				// between them.
				GDShapeJointArgs[] jarr = new GDShapeJointArgs[2];
				jarr[0].blendDistance = (int)(size[0]*0.02f);
				jarr[0].newFlipper = jointArgs;
				jarr[0].newFlipper.distance = (int)(size[0]*0.25f);

				side = GDUtils.Random(2) - 1;
				jointArgs.offsetVector = new Vector3(side * -0.33f + (GDUtils.Random()/500f-0.1f), GDUtils.Random2()/250f-0.2f, side * 0.33f - GDUtils.Random3()/500f);
				jarr[1].blendDistance = (int)(size[0]*0.02f);
				jarr[1].newFlipper = jointArgs;
				jarr[1].newFlipper.distance = (int)(size[0]*0.25f);

				GDUtils.DrawTube(args, jarr);
			}

			((Cell)game).LoadScreenMove(0.8f);

					// Each pod center is stored in its field before filling, because the fill
					// callback computes distances from it.
					seedPodCenter1 = new GDVector3Int((int)(size[0] * 0.9f), (int)(size[1] * 0.59f), (int)(size[2] * 0.9f));
			GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod1), seedPodCenter1, 5, 5, 5);

			seedPodCenter2 = new GDVector3Int((int)(size[0] * 0.55f), (int)(size[1] * 0.4f), (int)(size[2] * 0.7f));
			GDUtils.FillEllipsoid(new GDDelegateCell(FillSeedPod2), seedPodCenter2, 7, 7, 7);


			

			// First bone group: five flat flippers of inert cells. Each is tilted by a = π/6 about
			// its long axis and shaped along that axis by widthFunction.
			args = new GDShapeFlipperArgs();
			args.fill = true;
			args.fillFunction = new GDDelegateCell(FillInert);
			center = new GDVector3Int(size[0] * 0.7f, 0f, size[2] * 0.5f);
			args.startEllipsis.center = center;
			args.startEllipsis.rShort = (int)(size[0]*0.03f);
			args.startEllipsis.rLong = (int)(size[0] * 0.2f);
			args.startEllipsis.thickness = 1;
			a = (float)(Math.PI/6);
            args.startEllipsis.orientation = new Vector3((float)(-0.35 * Math.Cos(a)), 1, (float)(0.35 * Math.Sin(a)));
			args.startEllipsis.longAxisOffset = a;
			args.startEllipsis.function = new GDDelegateCell(FillInert);
			args.distance = (int)(size[1]*1.2f);
            widthFunction = new SEFunctionSemicircle();
            widthFunction.C = 1.4f;
            widthFunction.Coeff = -1.2f;
            widthFunction.Cycles = 2.2f;
            widthFunction.Start = .35f;
            args.functionAttenuationLong = widthFunction;
			GDUtils.DrawFlipper(args);	
				

			// Each following flipper shifts d board widths along the long-axis direction and
			// triLength heights down. With size[0] = size[1] = 100, cos(π/6) ≈ 0.866 and sin =
			// 0.5, this gives X −26, Z +15 and Y −7.
			d = 0.3f;
			triLength = .07f;
			args.startEllipsis.center = new GDVector3Int(
				center.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * size[0] * d,
				center.Y - size[1] * triLength,
				center.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * size[0] * d);
			GDUtils.DrawFlipper(args);

            // Cycles and Start change before the last three flippers of this group are drawn with
            // the same args.
            widthFunction.Cycles = 1.8f;
            widthFunction.Start = .2f;
                
			args.startEllipsis.center = new GDVector3Int(
				center.X + size[0] * 0.27f,
				(float)center.Y,
				center.Z + size[2] * 0.1f);
			GDUtils.DrawFlipper(args);

			// The base center moves to the third flipper, so the next two flippers step one and
			// two offsets from it rather than from the first.
			center = args.startEllipsis.center;
			args.startEllipsis.center = new GDVector3Int(
				center.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * size[0] * d,
				center.Y - size[1] * triLength,
				center.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * size[0] * d);
			GDUtils.DrawFlipper(args);

			args.startEllipsis.center = new GDVector3Int(
				center.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * size[0] * d * 2,
				center.Y - size[1] * triLength * 2,
				center.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * size[0] * d * 2);
			GDUtils.DrawFlipper(args);
				

			((Cell)game).LoadScreenMove(0.9f);

					
			// Second bone group near low Z. It has a long radius of 0.4 widths and a semicircle of
			// 0.7 cycles, and its two follow-up flippers drop twice as far in Y per step as the
			// first group's.
			args = new GDShapeFlipperArgs();
			args.fill = true;
			args.fillFunction = new GDDelegateCell(FillInert);
			center = new GDVector3Int(size[0] * 0.8f, 0f, size[2] * 0.15f);
			args.startEllipsis.center = center;
			args.startEllipsis.rShort = (int)(size[0] * 0.03f);
			args.startEllipsis.rLong = (int)(size[0] * 0.4f);
			args.startEllipsis.thickness = 1;
			a = (float)(Math.PI / 6);
            args.startEllipsis.orientation = new Vector3((float)(-0.35 * Math.Cos(a)), 1, (float)(0.35 * Math.Sin(a)));
			args.startEllipsis.longAxisOffset = a;
			args.startEllipsis.function = new GDDelegateCell(FillInert);
			args.distance = (int)(size[1] * 1.2f);
            widthFunction = new SEFunctionSemicircle();
            widthFunction.C = 1.4f;
            widthFunction.Coeff = -1.35f;
            widthFunction.Cycles = 0.7f;
            widthFunction.Start = .35f;
            args.functionAttenuationLong = widthFunction;
			GDUtils.DrawFlipper(args);
				

			d = 0.3f;
			triLength = .07f;
			args.startEllipsis.center = new GDVector3Int(
				center.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * size[0] * d,
				center.Y - size[1] * triLength * 2,
				center.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * size[0] * d);
			GDUtils.DrawFlipper(args);
				

			args.startEllipsis.center = new GDVector3Int(
				center.X - (float)Math.Cos(args.startEllipsis.longAxisOffset) * size[0] * d * 2,
				center.Y - size[1] * triLength * 4,
				center.Z + (float)Math.Sin(args.startEllipsis.longAxisOffset) * size[0] * d * 2);
			GDUtils.DrawFlipper(args);
				

			// Four small T-cell ellipsoids scattered around one center. Each gets a random offset
			// and radii of 2 plus a random share.
			GDVector3Int myCenter = new GDVector3Int(size[0] * 0.7f, size[1] * 0.15f, size[2] * 0.6f);
			GDVector3Int offset;
			for (int i = 0; i < 4; ++i)
			{
				offset = new GDVector3Int(GDUtils.Random() / 25 - 2, GDUtils.Random2() / 25 - 2, 
					GDUtils.Random3() / 25 - 2);
				GDUtils.FillEllipsoid(new GDDelegateCell(FillTCell), (myCenter + offset), 2+(GDUtils.Random()/33), 2+(GDUtils.Random2()/33), 
					2+(GDUtils.Random3()/33));
			}

			((Cell)game).LoadScreenMove(1);

		}
		/// <summary>
		/// Every cell in pod 1 becomes a seed. It takes state and color 0xFF000000 with modifier
		/// 0xFFFF0000 when GDUtils.Random() is below 100; otherwise it takes state and color
		/// 0xFF111111 with modifier 0xFF000000.
		/// </summary>
		public virtual void FillSeedPod1(GDCell cell)
		{

			float d = (float)Math.Sqrt((cell.voxel.X - seedPodCenter1.X) * (cell.voxel.X - seedPodCenter1.X)
				+ (cell.voxel.Y - seedPodCenter1.Y) * (cell.voxel.Y - seedPodCenter1.Y)
				+ (cell.voxel.Z - seedPodCenter1.Z) * (cell.voxel.Z - seedPodCenter1.Z));

			d = (float)(Math.Round(d));

			int rand = 100;
			int randChance = GDUtils.Random();
			if(randChance < rand)
			 {
			    cell.cellType = (int)CellTypes.Seed;
				cell.cellState = unchecked((int)0xFF000000);
				cell.cellModifier = unchecked((int)0xFFFF0000);
				cell.voxel.color = unchecked((int)0xFF000000);
			}

			else
			{
				cell.cellType = (int)CellTypes.Seed;
				cell.cellState = unchecked((int)0xFF111111);
				cell.cellModifier = unchecked((int)0xFF000000);
				cell.voxel.color = unchecked((int)0xFF111111);
			}		
		}

		/// <summary>
		/// The rounded distance from seedPodCenter2 sets the threshold: 70 at 2 to 4, 30 at 5, 0
		/// elsewhere. A cell at offset (3, 0, 4) has d = 5, so it gets state 0xFF000000 only when
		/// GDUtils.Random() is below 30; otherwise it gets state 0xFF111111.
		/// </summary>
		public virtual void FillSeedPod2(GDCell cell)
		{

			float d = (float)Math.Sqrt((cell.voxel.X - seedPodCenter2.X) * (cell.voxel.X - seedPodCenter2.X)
				+ (cell.voxel.Y - seedPodCenter2.Y) * (cell.voxel.Y - seedPodCenter2.Y)
				+ (cell.voxel.Z - seedPodCenter2.Z) * (cell.voxel.Z - seedPodCenter2.Z));

			d = (float)(Math.Round(d));

			int rand = 0;
			if (d == 2 || d == 3 || d == 4)
			{
				rand = 70;
			}
			if(d == 5)
			{
				rand = 30;
			}
			int randChance = GDUtils.Random();
			if (randChance < rand)
			{
				cell.cellType = (int)CellTypes.Seed;
				cell.cellState = unchecked((int)0xFF000000);
				cell.cellModifier = unchecked((int)0xFFFF0000);
				cell.voxel.color = unchecked((int)0xFF000000);
			}

			else
			{
				cell.cellType = (int)CellTypes.Seed;
				cell.cellState = unchecked((int)0xFF111111);
				cell.cellModifier = unchecked((int)0xFF000000);
				cell.voxel.color = unchecked((int)0xFF111111);
			}

		
		}

		/// <summary>
		/// Configures the L-system grid, grows six vines, then grows five more with a second
		/// probability set; DrawMarrow is the draw callback.
		/// </summary>
		public void BuildMarrow()
		{
			LSystemInit();
			LSystemRadius = 3;
			LSystemStart.X = game.gameReactor.reactor.ReactionAreaStart.X - LSystemRadius;
			LSystemStart.Y = game.gameReactor.reactor.ReactionAreaStart.Y - LSystemRadius;
			LSystemStart.Z = game.gameReactor.reactor.ReactionAreaStart.Z - LSystemRadius;
			// Range counts grid steps of 2 · radius − 2 = 4 cells. With ReactionAreaStart.X = 10
			// and End.X = 90, Start.X = 7 and Range.X = (90 − 7 − 3) / 4 + 2 = 22.
			LSystemRange.X = (game.gameReactor.reactor.ReactionAreaEnd.X - LSystemStart.X - LSystemRadius) / (LSystemRadius * 2 - 2) + 2;
			LSystemRange.Y = (game.gameReactor.reactor.ReactionAreaEnd.Y - LSystemStart.Y - LSystemRadius) / (LSystemRadius * 2 - 2) + 2;
			LSystemRange.Z = (game.gameReactor.reactor.ReactionAreaEnd.Z - LSystemStart.Z - LSystemRadius) / (LSystemRadius * 2 - 2) + 2;
			LSystemProbabilityVector[0] = 50;
			LSystemProbabilityVector[1] = 50;
			LSystemProbabilityVector[2] = 80;
			LSystemProbabilityVector[3] = 0;
			LSystemProbabilityVector[4] = 50;
			LSystemProbabilityVector[5] = 50;
			LSystemDrawFunction = new SEDelegateNoArgs(DrawMarrow);
			LSystemTransform = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 1), -0.2f);

			// The first batch starts from 0.4 of the X range upward, within GDUtils.Random(7) of
			// the top of the Y range.
			for (int i = 0; i < 6; ++i)
			{
				LSystemGrowVine((int)(LSystemRange.X * 0.4f) 
					+ GDUtils.Random((int)(LSystemRange.X * 0.5f)),
					(LSystemRange.Y) - GDUtils.Random(7), GDUtils.Random((int)(LSystemRange.Z * 0.5f)), 7);
			}

			LSystemProbabilityVector[0] = 30;
			LSystemProbabilityVector[1] = 80;
			LSystemProbabilityVector[2] = 40;
			LSystemProbabilityVector[3] = 40;
			LSystemProbabilityVector[4] = 50;
			LSystemProbabilityVector[5] = 50;
			// The second batch starts in the low X and low Y part of the grid, using the changed
			// probabilities.
			for (int i = 0; i < 5; ++i)
			{
				LSystemGrowVine(GDUtils.Random((int)(LSystemRange.X * 0.2f)),
					GDUtils.Random((int)(LSystemRange.Y * 0.4f)), GDUtils.Random((int)(LSystemRange.Z * 0.7f)), 7);
			}
		}

		/// <summary>
		/// Membrane cells get state 0 and 0x40404040 as both color and modifier.
		/// </summary>
		public override void FillMembrane(GDCell cell)
		{
			cell.cellType = (int)CellTypes.Membrane;
			cell.cellState = 0;
			cell.voxel.color = 0x40404040;
			cell.cellModifier = 0x40404040;
		}



		/// <summary>
		/// Needs Preload to have filled bonePixels, and a voxel with X below the texture width and
		/// Y below its height. With width 128, voxel (5, 2) reads index 261. Z is not used, so
		/// every depth layer gets the same colors.
		/// </summary>
		public void FillInert(GDCell cell)
		{

			Color myColor = bonePixels[cell.voxel.Y * boneTexture.Width + cell.voxel.X];
			cell.cellType = (int)CellTypes.Inert;
			cell.cellState = 0;
			cell.cellModifier = 0;
			cell.voxel.color = (int)myColor.PackedValue;
		}


		public override void UpdateState()
		{
			base.UpdateState();
			if (game.GameState == GameState.Cutscene)
			{
				return;
			}
			// With no membrane entry at all, the level is lost at once.
			if (!counts.ContainsKey((int)CellTypes.Membrane))
			{
				DoneMessage = "LevelLost";
				CallData = CellLevelLostReason.MembraneFailed;
				End();
				return;
			}
			// Missing cancer or seed entries are added as 0, so the comparisons below can index
			// them.
			if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
			{
				counts.Add((int)CellTypes.JumpingCancer, 0);
			}	
			if (!counts.ContainsKey((int)CellTypes.Seed))
			{
				counts.Add((int)CellTypes.Seed, 0);
			}		
			if (!updateFailureSongs && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdOvergrown)
			{
				updateFailureSongs = true;
			}
			// This loss ends the level without returning, so the checks below still run in the
			// same pass.
			if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose)
			{
				DoneMessage = "LevelLost";
				CallData = CellLevelLostReason.MembraneFailed;
				End();
			}
			if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
			{
				DoneMessage = "LevelLost";
				CallData = CellLevelLostReason.CancerOverrun;
				End();
				return;
			}
			// A win needs all three conditions at once: cancer at most 4000, membrane at least
			// 20000 and seeds at most 25.
			if (counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin && counts[(int)CellTypes.Membrane] >= membraneThresholdLose
				&& counts[(int)CellTypes.Seed] <= seedThresholdWin)
			{
				DoneMessage = "LevelWon";
				CallData = CellLevelWonReason.Lev5Done;
				End();

			}


		}

		public override void End()
		{
			// Removes the intro script if it is still registered, so the host no longer holds it
			// after the level ends.
			if (game.processHost.Processables.Contains(introScript))
			{
				game.processHost.Remove(introScript);
			}

			game.audioManager.UnloadSound("Voice/Level05/04_intro");

			base.End();
		}
		
		/// <summary>
		/// Passes every message straight to the base class.
		/// </summary>
		public override void MessageReceived(SEMessage message)
		{
			base.MessageReceived(message);
		}

		#region Methods (overloaded from Game)

		#endregion
	}
