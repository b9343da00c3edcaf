/*
 * Sets up and runs a tutorial level in which cancer grows on one side of a textured membrane
 * sheet, and the level ends when either side crosses a count threshold. The constructor and
 * InitializeHUD set tuning and gauge values. Preload reads a muscle texture into a pixel grid that
 * FillMembrane samples when BuildLevel lays the membrane, so Preload must run before the membrane
 * is built. PreloadThreaded builds the tutorial widgets, the intro script and the hint script.
 * PlayIntro starts the intro, and the intro's last step starts the hints. UpdateState compares
 * cell counts against the thresholds each update and calls End, which unloads the voice clips.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;
using GameOfDeath;

public class CellTutorial02 : GameOfDeath.CellLevel
{
	public SEProcess introScript;
	public SEProcess hintScript;
	/// <summary>
	/// Texture colours indexed [z, y]; FillMembrane reads them using the two extents stored below.
	/// </summary>
	Color[,] membranePixels;
	/// <summary>
	/// Ensures the membrane-damage voice line plays at most once per run; InitializeVoice clears
	/// it.
	/// </summary>
	bool cellWallLinePlayed = false;
	private int membraneTexMaxZ;
	private int membraneTexMaxY;

	public CellTutorial02(GDGame _game) : base(_game)
	{
		Name = "Tut02";

		hudOrders = CellGame.Resources.Strings.OrdersTut02;

		cancerInitialSproutTime = 18;
		cancerInitialSproutVariation = 0.5f;
		cancerInitialSproutChance2 = 85; // Give cancer a head start
		cancerInhibitionFactor = 94;
		budFormationChance2 = 7;
		sproutGestationTime = 2000;
		cancerSpeedInMembrane = 2;

		// InitializeHUD later assigns new values to several of these thresholds, so after it runs
		// those values are the ones in effect.
		cancerThresholdNearlyGone = 5000;
		cancerThresholdInvading = 13000;
		cancerThresholdOvergrown = 22000;
		cancerThresholdCritical = 32000;
		membraneThresholdNearlyGone = 12000;
		membraneThresholdWeakened = 14000;
		membraneThresholdDamaged = 17000;
		membraneThresholdFine = 20000;
	}

	public override void Preload()
	{
		// The first array dimension is treated as the Z extent and the second as the Y extent,
		// matching how FillMembrane indexes the grid.
		membranePixels = GDUtils.LoadTextureData("Textures/muscle1");
		membraneTexMaxZ = membranePixels.GetLength(0);
		membraneTexMaxY = membranePixels.GetLength(1);

		base.Preload();
	}

	public override void PreloadThreaded()
	{
		base.PreloadThreaded();

		// Create Widgets
		Texture2D tutorialSmall = SECore.contentScratch.Load<Texture2D>("Textures/Tutorials/Tutorial_Tut02");
		SEWidgetBox widgetBox2 = new SEWidgetBox(game.spriteBatch, tutorialSmall);
		widgetBox2.Listeners.Add(game);
		// Scales the tutorial image to the screen height less a 120 px margin; e.g. a 720 px
		// screen and a 1200 px image give scale2 = 0.5, and the box is centred by subtracting half
		// the scaled width and height.
		float scale2 = (game.screenHeight - 120) / (float)tutorialSmall.Height;
		widgetBox2.Extent = new Rectangle(screenCenter.X - (int)(scale2 * tutorialSmall.Width) / 2, screenCenter.Y - (int)(scale2 * tutorialSmall.Height) / 2, (int)(scale2 * tutorialSmall.Width), (int)(scale2 * tutorialSmall.Height));

		SEWidgetText okay = new SEWidgetText(game.spriteBatch, ((Cell)game).uiFontSmallTitle);
		okay.Listeners.Add(game);
		okay.Text = CellGame.Resources.Strings.Okay;
		okay.Color = Color.Red;
		// The Okay label sits 26 px below the scaled box, so it moves with the box if the scale
		// changes.
		okay.Center = new Vector2(screenCenter.X, widgetBox2.Extent.Bottom + 26);
		// Starts invisible; only the fade-in script below reveals it.
		okay.Alpha = 0;

		// Label anchors are given as image points and passed with the box extent and scale2, so
		// they are derived from the same sizing as the box.
		SEWidgetText help1 = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Tut01_Disease, GetMappedPoint(989, 463, widgetBox2.Extent, scale2), GDDirection.Left, widgetBox2.Extent);
		SEWidgetText help2 = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Tut02_Gauge_Membrane, GetMappedPoint(770, 77, widgetBox2.Extent, scale2), GDDirection.Left, widgetBox2.Extent);
		SEWidgetText help3 = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Tut02_Membrane_Dies, GetMappedPoint(770, 147, widgetBox2.Extent, scale2), GDDirection.Left, widgetBox2.Extent);
		SEWidgetText help4 = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Tut02_Membrane, GetMappedPoint(770, 283, widgetBox2.Extent, scale2), GDDirection.Left, widgetBox2.Extent);
		SEWidgetText help5 = GetTutorialText(CellGame.Resources.Strings.Help_X3D, GetMappedPoint(640, 880, widgetBox2.Extent, scale2), GDDirection.Down, widgetBox2.Extent);

		// One 500 ms duration is shared by every fade in and fade out.
		int time = 500;
		SEProcess seStartWidgets = new SEProcess();
		seStartWidgets.Processor = new SEProcessSynchronizerStatic();
		seStartWidgets.Add(widgetBox2.GetFadeInScript(time));
		seStartWidgets.Add(okay.GetFadeInScript(time));
		seStartWidgets.Add(help1.GetFadeInScript(time));
		seStartWidgets.Add(help2.GetFadeInScript(time));
		seStartWidgets.Add(help3.GetFadeInScript(time));
		seStartWidgets.Add(help4.GetFadeInScript(time));
		seStartWidgets.Add(help5.GetFadeInScript(time));

		SEProcess seFinishWidgets = new SEProcess();
		seFinishWidgets.Processor = new SEProcessSynchronizerStatic();
		seFinishWidgets.Add(widgetBox2.GetFadeOutScript(time));
		seFinishWidgets.Add(okay.GetFadeOutScript(time));
		seFinishWidgets.Add(help1.GetFadeOutScript(time));
		seFinishWidgets.Add(help2.GetFadeOutScript(time));
		seFinishWidgets.Add(help3.GetFadeOutScript(time));
		seFinishWidgets.Add(help4.GetFadeOutScript(time));
		seFinishWidgets.Add(help5.GetFadeOutScript(time));

		// Always built, but only queued when the player is replaying this level (see the lastLevel
		// check).
		SEProcess seHintA = GetHelpTextScript(new string[] {
			CellGame.Resources.Strings.Hints,
			CellGame.Resources.Strings.Hint_Tut02_A0,
			CellGame.Resources.Strings.Hint_Tut02_A1
		}, new Color[] {
			Color.LightYellow,
			Color.White,
			Color.White
		});

		SEProcess seHelpA = GetHelpTextScript(new string[] {
			CellGame.Resources.Strings.Help_Tut02_A0
		}, new Color[] {
			Color.LightYellow
		});

		SEProcess seHelpB = GetHelpTextScript(new string[] {
			CellGame.Resources.Strings.Help_Tut02_B0,
			CellGame.Resources.Strings.Help_Tut02_B1_PC,
			CellGame.Resources.Strings.Alternatives,
			CellGame.Resources.Strings.Help_Tut02_B2_PC
		}, new Color[] {
			Color.LightBlue,
			Color.White,
			Color.LightBlue,
			Color.White
		});

		SEProcess seHelpC = GetHelpTextScript(new string[] {
			CellGame.Resources.Strings.Help_Tut02_C0,
			CellGame.Resources.Strings.Help_Tut02_C1
		}, new Color[] {
			Color.LightBlue,
			Color.White
		});

		// Create intro
		introScript = new SEProcess();
		introScript.Type = SEProcessType.Destroy;

		// Set up initial buffered view showing tutorial
		introScript.Add(new SEDelegator(delegate(object o)
		{
			// Keeps the game in the Help state while the widgets show; Start sets the same state,
			// so play does not run before the intro releases it.
			game.GameState = GameState.Help;
			((Cell)game).screenCurrent = CellScreens.Help;
		}));

		introScript.Add(new SEPauser(1000)); // Delay to allow screen to draw

		introScript.Add(seStartWidgets);

		// The widgets stay up until the player responds; only then do they fade out.
		introScript.Add(GetPauserWaitForUser());

		introScript.Add(seFinishWidgets);

		// Extra hints are shown only when the previous level equals this one, i.e. on a retry.
		if (((Cell)game).lastLevel == name)
		{
			introScript.Add(seHintA);
		}
		introScript.Add(seHelpA);
		introScript.Add(seHelpB);

		introScript.Add(new SEDelegator(delegate(object o)
		{
			// Clears the voice flag but places the last finish time 5000 ms ahead of now.
			voicePlaying = false;
			voiceLastFinishTime = SECore.now + 5000;
			game.GameState = GameState.Playing;
			((Cell)game).screenCurrent = CellScreens.Playing;
			SetDefaultSong();
		}));

		// Add black fade out to play script
		introScript.Add(game.black.GetFadeOutScript(2000));

		// Add pause
		introScript.Add(new SEPauser(1000));

		introScript.Add(new SEDelegator(delegate(object o)
		{
			// The hint timer starts only here, after the fade from black and the pause. Its delays
			// add up, so the four hints appear about 3000, 15000, 23000 and 35000 ms after it
			// starts, each lasting 5000 ms.
			game.processHost.Add(hintScript);
			PlayComputerVoice("Voice/Tut02/Tut02_intro");
		}));

		// These are the two clips this level plays; End unloads the same two paths.
		game.audioManager.LoadSoundScratch("Voice/Tut02/Tut02_intro");
		game.audioManager.LoadSoundScratch("Voice/Tut02/tut02_help1");

		// Create Hint Timer
		hintScript = new SEProcess();

		hintScript.Add(new SEPauser(3000));
		hintScript.Add(new SEDelegator(delegate(object o)
		{
			((Cell)game).ShowHelpText(CellGame.Resources.Strings.Help_X3A, 5000);
		}));
		hintScript.Add(new SEPauser(12000));
		hintScript.Add(new SEDelegator(delegate(object o)
		{
			((Cell)game).ShowHelpText(CellGame.Resources.Strings.Help_X3B, 5000);
		}));
		hintScript.Add(new SEPauser(8000));
		hintScript.Add(new SEDelegator(delegate(object o)
		{
			((Cell)game).ShowHelpText(CellGame.Resources.Strings.Hint_Tut02_A0, 5000);
		}));
		hintScript.Add(new SEPauser(12000));
		hintScript.Add(new SEDelegator(delegate(object o)
		{
			((Cell)game).ShowHelpText(CellGame.Resources.Strings.Help_X3D, 5000);
		}));
	}

	public override void InitializeHUD()
	{
		// Cancer loses the level at 40000 cells or more and the level is won at 2000 or fewer
		// (checked in UpdateState).
		cancerThresholdLose = 40000;
		cancerThresholdWin = 2000;
		cancerThresholdInvading = 10000;
		cancerThresholdOvergrown = 20000;
		cancerThresholdCritical = 32000;
		hudCancerDraw = true;

		// Counts membrane cells present now, so it relies on BuildLevel having laid the membrane.
		// With a start of 20000, the help line in UpdateState fires once the count drops below
		// 17000.
		membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
		membraneThresholdWinningRegion = 0;
		membraneThresholdWin = 17000;
		// The membrane loses the level at or below 10000 cells.
		membraneThresholdLose = 10000;
		membraneThresholdNearlyGone = 6000;
		membraneThresholdWeakened = 10000;
		membraneThresholdDamaged = 25000;
		membraneThresholdFine = 40000;
		membraneThresholdLosingRegion = 6997;
		hudMembraneDraw = true;

		base.InitializeHUD();
	}

	public override void Start(long now)
	{
		// The player gets bullets only; buckyfiber and cutter are turned off for this tutorial.
		base.Start(now);

		((Cell)game).hasBullets = true;
		((Cell)game).hasBuckyfiber = false;
		((Cell)game).hasCutter = false;

		// Start paused to ensure screen / UI are paused to load.
		game.GameState = GameState.Help;
		((Cell)game).screenCurrent = CellScreens.Help;
	}

	/// <summary>
	/// Left empty because music starts from SetDefaultSong when the intro hands over to play.
	/// </summary>
	public override void StartMusic()
	{
	}
	public override void PlayIntro()
	{
		// End removes this script again if it is still running.
		game.processHost.Add(introScript);
	}

	public override void InitializeVoice()
	{
		base.InitializeVoice();
		// Resetting here lets the membrane voice line play again when the level restarts.
		cellWallLinePlayed = false;
	}

	public override void BuildLevel()
	{
		base.BuildLevel();

		game.skybox = new SESkyBox(game.Content, "skyboxes\\FleshGeneric");

		SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.4f, 0.4f, 0.0f, 1);
		ambientThrobColor = new Vector3(0.55f, 0.55f, 0.05f);
		whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);

		((Cell)game).LoadScreenMove(0.2f);
		// Each load-screen step is followed by a 500 ms block of the calling thread, 1.5 s in
		// total.
		System.Threading.Thread.Sleep(500);

		int[] brs = game.BoardSize;
		GDBrushData brushData = ((GDBrushModel)game.gameReactor.model).BrushData;
		GDCell[][][] fastCells = brushData.fastCells;

		// Cancer is centred at 30% of the board's X and the middle of Y and Z, spread over 40% of
		// X and 90% of Y and Z. For a 100 x 64 x 64 board the centre is (30, 32, 32) and the span
		// is (40, 57, 57), giving X = 30 + Random(40) - 20.
		GDVector3Int jumpingCancerCenter = new GDVector3Int((int)(brs[0] * 0.3f), brs[1] / 2, brs[2] / 2);
		GDVector3Int jumpingCancerSpan = new GDVector3Int((int)(brs[0] * 0.4f), (int)(brs[1] * 0.9f), (int)(0.9f * brs[2]));
		int temp = cancerInitialSproutChance2;
		// 30 clusters here and 4 more in the second loop; each cluster is four jittered
		// ellipsoids, 136 ellipsoids in all.
		for (int i = 0; i < 30; i++)
		{
			GDVector3Int pt = new GDVector3Int(
				jumpingCancerCenter.X + GDUtils.Random(jumpingCancerSpan.X) - jumpingCancerSpan.X / 2,
				jumpingCancerCenter.Y + GDUtils.Random(jumpingCancerSpan.Y) - jumpingCancerSpan.Y / 2,
				jumpingCancerCenter.Z + GDUtils.Random(jumpingCancerSpan.Z) - jumpingCancerSpan.Z / 2);
			for (int j = 0; j < 4; j++)
			{
				GDVector3Int jc = new GDVector3Int(
					GDUtils.Random() / 25 - 2,
					GDUtils.Random2() / 25 - 2,
					GDUtils.Random3() / 25 - 2);
				// Each radius is 2 plus a random share, so no ellipsoid is thinner than 2 on any
				// axis.
				GDUtils.FillEllipsoid(FillJumpingCancer, pt + jc, 2 + GDUtils.Random() / 33, 2 + GDUtils.Random2() / 33, 2 + GDUtils.Random3() / 33);
			}
		}

		((Cell)game).LoadScreenMove(0.4f);
		System.Threading.Thread.Sleep(500);

		cancerInitialSproutChance2 = temp;
		for (int i = 0; i < 4; i++)
		{
			GDVector3Int pt = new GDVector3Int(
				jumpingCancerCenter.X + GDUtils.Random(jumpingCancerSpan.X) - jumpingCancerSpan.X / 2,
				jumpingCancerCenter.Y + GDUtils.Random(jumpingCancerSpan.Y) - jumpingCancerSpan.Y / 2,
				jumpingCancerCenter.Z + GDUtils.Random(jumpingCancerSpan.Z) - jumpingCancerSpan.Z / 2);
			for (int j = 0; j < 4; j++)
			{
				GDVector3Int jc = new GDVector3Int(
					GDUtils.Random() / 25 - 2,
					GDUtils.Random2() / 25 - 2,
					GDUtils.Random3() / 25 - 2);
				GDUtils.FillEllipsoid(FillJumpingCancer, pt + jc, 2 + GDUtils.Random() / 33, 2 + GDUtils.Random2() / 33, 2 + GDUtils.Random3() / 33);
			}
		}

		((Cell)game).LoadScreenMove(0.6f);
		System.Threading.Thread.Sleep(500);

		// The plane's four corners run from 25% and 35% of X at the high Y edge to 50% and 70% at
		// Y = 0, so the sheet slants across the board; each cell inside it is passed to
		// FillMembrane.
		GDUtils.FillPlane(this.FillMembrane, 3,
			new GDVector3Int((int)(brs[0] * 0.25f), brs[1], brs[2]),
			new GDVector3Int((int)(brs[0] * 0.35f), brs[1], 0),
			new GDVector3Int((int)(brs[0] * 0.5f), 0, brs[2]),
			new GDVector3Int((int)(brs[0] * 0.7f), 0, 0),
			new float[] { -20, 2, .5f, .5f }, new float[] { .5f, 3, 7, 4 },
			new float[] { -20, 1, .5f, .5f }, new float[] { .5f, 2, 3, 5 });
		((Cell)game).LoadScreenMove(1);
	}

	public override void FillMembrane(GDCell cell)
	{
		// The texture is sampled mirrored from the top corner; a voxel at Z or Y of 0 maps to the
		// last texel on that axis.
		int texZ = membraneTexMaxZ - 1 - cell.voxel.Z;
		int texY = membraneTexMaxY - 1 - cell.voxel.Y;
		// Requires the voxel's Z and Y to be below the texture extents, or the mirrored index goes
		// negative.
		Color c = membranePixels[texZ, texY];
		// The texture's alpha is replaced with a fixed 34; the packed colour is stored both as the
		// cell modifier and as the voxel colour.
		c.A = 34;
		cell.cellType = (int)CellTypes.Membrane;
		cell.cellState = 0;
		cell.cellModifier = (int)c.PackedValue;
		cell.voxel.color = (int)c.PackedValue;
	}

	public override void UpdateState()
	{
		base.UpdateState();

		// No win or loss checks run during the intro or help screens.
		if (game.GameState == GameState.Help)
			return;

		if (!terminated)
		{
			// A missing cancer entry is recorded as zero, which meets the win threshold below
			// unless a loss is found first.
			if (!counts.ContainsKey((int)CellTypes.JumpingCancer)) { counts.Add((int)CellTypes.JumpingCancer, 0); }

			// No membrane entry means no membrane cells remain, so the level is lost at once.
			if (!counts.ContainsKey((int)CellTypes.Membrane))
			{
				DoneMessage = "LevelLost";
				CallData = CellLevelLostReason.MembraneFailed;
				End();
				return;
			}

			if (!cellWallLinePlayed && counts[(int)CellTypes.Membrane] < membraneThresholdStart - 3000)
			{
				cellWallLinePlayed = true;
				PlayScriptedLine("Voice/Tut02/tut02_help1");
			}

			// Losses are checked before the win, so the level is won only when the cancer and
			// membrane counts avoid both losing thresholds.
			if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
			{
				DoneMessage = "LevelLost";
				CallData = CellLevelLostReason.CancerOverrun;
				End();
				return;
			}

			if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose)
			{
				DoneMessage = "LevelLost";
				CallData = CellLevelLostReason.MembraneFailed;
				End();
				return;
			}

			if (counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin)
			{
				DoneMessage = "LevelWon";
				CallData = CellLevelWonReason.ContainedAdequately;
				End();
			}
		}
	}

	public override void UpdateVoice()
	{
		base.UpdateVoice();
	}

	public override void End()
	{
		// Covers the level ending while the intro is still queued or running.
		if (game.processHost.Processables.Contains(introScript)) { game.processHost.Remove(introScript); }

		game.audioManager.UnloadSound("Voice/Tut02/Tut02_intro");
		game.audioManager.UnloadSound("Voice/Tut02/tut02_help1");

		base.End();
	}

	public override void MessageReceived(SEMessage message)
	{
		base.MessageReceived(message);
	}
}
