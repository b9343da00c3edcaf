/*
 * Builds and runs a level of hollow spherical chambers joined by tubes: it loads a membrane
 * texture, carves chambers, tubes, a seed pod and small blobs into the voxel board, sets HUD
 * thresholds, and decides win or loss from per-type cell counts. Control moves through scripted
 * processes: PlayIntro queues the CS04 cutscene, whose last step queues introScript. introScript
 * shows a tutorial panel and help texts, switches the game to Playing, then plays a voice line and
 * queues delayedHelpDialogue. PreloadThreaded builds all these scripts, so it must run before
 * PlayIntro. The fill callbacks read shared fields (membranePixels, alveoliCenters,
 * alveolisRadius, seedPodCenter) when they run, so BuildLevel sets each one before the
 * FillEllipsoid or DrawTube call that uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleEngine;
using GameOfDeath;
using CellGame.Resources;

/// <summary>
/// Most overrides call the base method and then apply this level's values. StartMusic does not call
/// it, because introScript starts the song through SetDefaultSong once play begins.
/// </summary>
public class CellLevel01 : CellLevel
{
	/// <summary>
	/// Built in PreloadThreaded and queued by the last step of CS04. End removes it from the
	/// process host if it is still registered.
	/// </summary>
	public SEProcess introScript;
	/// <summary>
	/// Set in BuildLevel to 12% of board width, truncated, so a width of 100 gives 12. FillAlveolis
	/// uses it for the shell test and for the texture row.
	/// </summary>
	protected int alveolisRadius;
	protected GDVector3Int seedPodCenter;
	/// <summary>
	/// Only indices 0–6 are written. BuildLevel fills all seven for the lower chambers, then
	/// overwrites 0 and 1 for the upper pair. FillAlveolis1–7 read the array when they run, so each
	/// write must come before the fill that needs it.
	/// </summary>
	protected GDVector3Int[] alveoliCenters = new GDVector3Int[9];
	/// <summary>
	/// Indexed [row, column] by FillMembrane and FillAlveolis. A voxel whose computed indices fall
	/// outside the array throws IndexOutOfRangeException inside those fills.
	/// </summary>
	private Color[,] membranePixels;

	/// <summary>
	/// Name is compared with lastLevel in PreloadThreaded to decide whether the first hint is
	/// shown.
	/// </summary>
	public CellLevel01 (GDGame _game) : base (_game)
	{
		Name = "Lev01";
		stats = game.Stats;
		budFormationChance2 = 45;
		hudOrders = Strings.OrdersLev01;
		subtitleColor = Color.DarkSlateGray;
		subtitleShadowColor = Color.Yellow;
		visualTutorialTextColor = new Color(1, 168, 1);
		visualTutorialTextBackgroundColor = Color.White;
	}

	#region Voice
	public enum StrategyComment
	{
		None,
		UseBuckyfibers,
		AimForGlows,
		TakingTooLong,
		QuickProgress
	};
	/// <summary>
	/// Reset to None by InitializeVoice each time voice state is initialized.
	/// </summary>
	public StrategyComment voiceLastStrategy;
	#endregion

	/// <summary>
	/// The texture data is loaded before base.Preload so it is ready when BuildLevel's fill
	/// callbacks index it.
	/// </summary>
	public override void Preload ()
	{
		membranePixels = GDUtils.LoadTextureData("Textures/L01Membrane");
		base.Preload ();
	}

	/// <summary>
	/// Built once by BuildCutScene and queued by PlayIntro. Its final step ends the last panel and
	/// hands control to introScript.
	/// </summary>
	public SEProcess CS04;
	private Texture2D tex_01_01, tex_01_02, tex_01_03, tex_01_04;
	/// <summary>
	/// Queued by introScript's last step. It waits 6 s, shows Help_X6A for 4 s, waits 8 s more,
	/// then shows Help_X6B.
	/// </summary>
	public SEProcess delayedHelpDialogue;
	/// <summary>
	/// Builds every script this level plays. The cutscene textures must load before BuildCutScene
	/// because it reads their sizes, and the voice clips loaded here are unloaded in End.
	/// </summary>
	public override void PreloadThreaded ()
	{
		base.PreloadThreaded ();

		#region Script for visual tutorial
		delayedHelpDialogue = new SEProcess ();
		delayedHelpDialogue.Add (new SEPauser (6000));
		delayedHelpDialogue.Add (new SEDelegator (o => { ((Cell)game).ShowHelpText(Strings.Help_X6A, 4000); }));
		delayedHelpDialogue.Add (new SEPauser (8000));
		delayedHelpDialogue.Add (new SEDelegator (o => { ((Cell)game).ShowHelpText(Strings.Help_X6B, 4000); }));
		// Fades game.black over 1000 ms. BuildCutScene sets black.Alpha to 255, so the play view
		// stays covered until introScript reaches this step.
		SEProcess introHelpFadeOut = game.black.GetFadeOutScript(1000);

		Texture2D panelTex = SECore.contentScratch.Load<Texture2D>("Textures/Tutorials/Tutorial_Tut04");
		SEWidgetBox panelWidget = new SEWidgetBox(game.spriteBatch, panelTex);
		panelWidget.Listeners.Add(game);
		// Scales the tutorial panel to leave 120 px of screen height. With a 720 px screen and a
		// 600 px texture the scale is 1.0, and the Extent below centres the panel on screenCenter.
		float panelScale = (game.screenHeight - 120.0f) / panelTex.Height;
		panelWidget.Extent = new Rectangle(screenCenter.X - (int)(panelScale * panelTex.Width) / 2,
			screenCenter.Y - (int)(panelScale * panelTex.Height) / 2, (int)(panelScale * panelTex.Width), (int)(panelScale * panelTex.Height));

		SEWidgetText okayPrompt = new SEWidgetText(game.spriteBatch, ((Cell)game).uiFontSmallTitle);
		okayPrompt.Listeners.Add(game);
		okayPrompt.Text = Strings.Okay;
		okayPrompt.Color = Color.Red;
		// Placed 26 px below the panel's bottom edge. Alpha starts at 0, so it stays hidden until
		// visualTutorialFadeIn runs.
		okayPrompt.Center = new Vector2(screenCenter.X, panelWidget.Extent.Bottom + 26);
		okayPrompt.Alpha = 0;

		// The points are given in the panel texture's own pixel coordinates and are passed to
		// GetMappedPoint with the panel's extent and scale.
		SEWidgetText anitbodyPrompt = GetTutorialText(Strings.Help_Visual_Tut03_Antibodies, GetMappedPoint(391, 199,
			panelWidget.Extent, panelScale), GDDirection.Left, panelWidget.Extent);
		SEWidgetText pathwayPrompt = GetTutorialText(Strings.Help_Visual_Tut04_Pathway, GetMappedPoint(663, 560,
			panelWidget.Extent, panelScale), GDDirection.Right, panelWidget.Extent);
		SEWidgetText tCellPrompt = GetTutorialText(Strings.Help_Visual_Tut03_T_Cell, GetMappedPoint(589, 768,
			panelWidget.Extent, panelScale), GDDirection.Right, panelWidget.Extent);
		SEWidgetText membranePrompt = GetTutorialText(Strings.Help_Visual_Tut02_Membrane, GetMappedPoint(959, 665,
			panelWidget.Extent, panelScale), GDDirection.Up, panelWidget.Extent);

		SEWidgetText widgetIssued1 = GetTutorialText(Strings.Help_Lev01_A1,
			GetMappedPoint(640, 863, panelWidget.Extent, panelScale), GDDirection.Left,
			panelWidget.Extent);
		SEWidgetText widgetIssued2 = GetTutorialText(Strings.Help_Lev01_A2_PC,
			GetMappedPoint(640, 908, panelWidget.Extent, panelScale), GDDirection.Left,
			panelWidget.Extent);

		// The one duration shared by every fade-in and fade-out of the tutorial widgets.
		int panelVisualTutorialFadeDuration = 500;

		// All eight widget fade-ins go into one process with a synchronizer processor. The
		// fade-out process below is built the same way for the same widgets.
		SEProcess visualTutorialFadeIn = new SEProcess();
		visualTutorialFadeIn.Processor = new SEProcessSynchronizerStatic();
		visualTutorialFadeIn.Add(panelWidget.GetFadeInScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeIn.Add(okayPrompt.GetFadeInScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeIn.Add(anitbodyPrompt.GetFadeInScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeIn.Add(pathwayPrompt.GetFadeInScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeIn.Add(tCellPrompt.GetFadeInScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeIn.Add(membranePrompt.GetFadeInScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeIn.Add(widgetIssued1.GetFadeInScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeIn.Add(widgetIssued2.GetFadeInScript(panelVisualTutorialFadeDuration));

		SEProcess visualTutorialFadeOut = new SEProcess();
		visualTutorialFadeOut.Processor = new SEProcessSynchronizerStatic();
		visualTutorialFadeOut.Add(panelWidget.GetFadeOutScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeOut.Add(okayPrompt.GetFadeOutScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeOut.Add(anitbodyPrompt.GetFadeOutScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeOut.Add(pathwayPrompt.GetFadeOutScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeOut.Add(tCellPrompt.GetFadeOutScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeOut.Add(membranePrompt.GetFadeOutScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeOut.Add(widgetIssued1.GetFadeOutScript(panelVisualTutorialFadeDuration));
		visualTutorialFadeOut.Add(widgetIssued2.GetFadeOutScript(panelVisualTutorialFadeDuration));
		#endregion
		#region Dialogues shown on start
		// Each string is paired with the colour at the same index, so the two arrays must have
		// equal length. That is three entries here and four in the next two scripts.
		SEProcess tip1HelpScript = GetHelpTextScript(new string[] { Strings.Hint, Strings.Hint_Lev01_0, Strings.Hint_Lev01_1 },
			new Color[] { Color.LightYellow, Color.White, Color.White });

		SEProcess tip2HelpScript = GetHelpTextScript(new string[] { Strings.NewWeapon, Strings.Help_Lev01_A0, Strings.Help_Lev01_A1, Strings.Help_Lev01_A2_PC },
			new Color[] { Color.LightYellow, Color.Lime, Color.White, Color.White });
		SEProcess tip3HelpScript = GetHelpTextScript(new string[] { Strings.Help_Lev01_B0, Strings.Help_Lev01_B1, Strings.Alternatives, Strings.Help_Lev01_B2 },
			new Color[] { Color.LightBlue, Color.White, Color.LightBlue, Color.White });
		#endregion
		// Order of the intro: enter cutscene state on the Help screen, wait 1 s, fade the panel
		// in, wait for the user, fade it out, show the help texts, then resume play.
		introScript = new SEProcess();
		introScript.Type = SEProcessType.Asynchronous;
		introScript.Add(new SEDelegator(o => 
		{
			game.GameState = GameState.Cutscene;
			((Cell)game).screenCurrent = CellScreens.Help; 
		}));
		introScript.Add(new SEPauser(1000));
		introScript.Add(visualTutorialFadeIn);
		introScript.Add(GetPauserWaitForUser());
		introScript.Add(visualTutorialFadeOut);
		// This is checked once, when PreloadThreaded runs. The first hint is added only if the
		// last level was this one and had zero repeats.
		if (((Cell)game).lastLevel == Name && ((Cell)game).lastLevelRepeats == 0)
			introScript.Add(tip1HelpScript);
		introScript.Add(tip2HelpScript);
		introScript.Add(tip3HelpScript);
		
		introScript.Add(new SEDelegator(o => 
			{
				// Clears voicePlaying, which CS04 set to true. It also pushes voiceLastFinishTime
				// 5 s ahead so no voice comment starts right away.
				voicePlaying = false;
				voiceLastFinishTime = SECore.now + 5000;
				game.GameState = GameState.Playing;
				((Cell)game).screenCurrent = CellScreens.Playing;
				SetDefaultSong();
			}));
		introScript.Add(new SEPauser(1000));
		introScript.Add(introHelpFadeOut);
		// After the 1 s pause, the 1 s black fade and this 4 s pause, the intro voice plays and
		// the delayed help timer begins.
		introScript.Add(new SEPauser(4000));
		introScript.Add(new SEDelegator(o => 
		{ 
				PlayComputerVoice("Voice/Tut04/tut04_intro");
				game.processHost.Add(delayedHelpDialogue);
		}));

		// These four textures must be loaded before BuildCutScene, which sizes and places the
		// panels from their Width and Height.
		tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS04/CS04_Page01_Panel01");
		tex_01_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS04/CS04_Page01_Panel02");
		tex_01_03 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS04/CS04_Page01_Panel03");
		tex_01_04 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS04/CS04_Page01_Panel04");
		BuildCutScene();

		// Both clips are loaded into the scratch sound store here and unloaded in End.
		game.audioManager.LoadSoundScratch("Voice/Tut04/tut04_help1");
		game.audioManager.LoadSoundScratch("Voice/Tut04/tut04_intro");
	}

	/// <summary>
	/// Every threshold is set before base.InitializeHUD runs. The start and lose values read live
	/// counts from the model, so this must run after the board is built.
	/// </summary>
	public override void InitializeHUD ()
	{
		hudCancerDraw = true;
		cancerThresholdLose = 40000;
		cancerThresholdWin = 3000;
		hudCancerCenterPadding = 2500;
		cancerThresholdNearlyGone = 5000;
		cancerThresholdInvading = 10000;
		cancerThresholdOvergrown = 20000;
		cancerThresholdCritical = 32000;
		hudCancerState = HUDState.Won;

		// Counted when the HUD is initialized, and the win value is that count plus 2. For
		// example, 46000 counted gives a win value of 46002.
		membraneThresholdStart = ((Cell)game).gameReactor.model.CountCellsOfType(16);
		membraneThresholdWin = membraneThresholdStart + 2;
		membraneThresholdWinningRegion = 0;
		hudMembraneDraw = true;
		membraneThresholdLose = 15000;
		membraneThresholdLosingRegion = 3997;
		membraneThresholdFine = 45000;
		membraneThresholdDamaged = 35000;
		membraneThresholdWeakened = 27000;
		membraneThresholdNearlyGone = 20000;
		
		// Counts type-8 cells that are not in the DudSeedStart state, plus a margin of 10. With 40
		// type-8 cells of which 30 are duds, the result is 10 + 10 = 20, and that also becomes the
		// start value.
		seedThresholdLose = ((Cell)game).gameReactor.model.CountCellsOfType(8) -
			((Cell)game).gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.DudSeedStart)
			+ 10;
		seedThresholdStart = seedThresholdLose;
		seedThresholdWin = 5;
		hudSeedDraw = true;
		seedThresholdWinningRegion = 15;
		seedThresholdLosingRegion = 2;
		HUDSetDarkColors();

		base.InitializeHUD ();
	}

	/// <summary>
	/// Runs the base first, then forces cutscene state and the weapon flags. EnemySeedCount is the
	/// sum of type-8 cells in five start states: four jumping speeds and the dud state.
	/// </summary>
	public override void Start (long now)
	{
		base.Start (now);
		game.GameState = GameState.Cutscene;
		hudCancerState = HUDState.Won;
		((Cell)game).hasBuckyfiber = true;
		((Cell)game).hasBullets = true;
		((Cell)game).hasCutter = false;
		((Cell)game).EnemySeedCount =
			((Cell)game).gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingStartSlowly) +
			((Cell)game).gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingStartVerySlowly) +
			((Cell)game).gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingStart) +
			((Cell)game).gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingStartQuickly) +
			((Cell)game).gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.DudSeedStart);
	}

	public override void StartMusic ()
	{
		// no-op, playing intro will start.
	}

	/// <summary>
	/// Only queues CS04, which must already have been built by PreloadThreaded.
	/// </summary>
	public override void PlayIntro ()
	{
		game.processHost.Add(CS04);
	}

	/// <summary>
	/// Clears every last-comment marker and the cancer samples, then sets a 30000 ms voice
	/// cooldown.
	/// </summary>
	public override void InitializeVoice ()
	{
		base.InitializeVoice ();
		voiceLastCancerSize = CancerSizeComment.None;
		voiceLastCancerFight = CancerFightComment.None;
		voiceLastMembraneSize = MembraneSizeComment.None;
		voiceLastStrategy = StrategyComment.None;
		cancerSamples.Clear();
		lastCancerSampleTime = 0;
		voiceCoolDown = 30000;
	}

	/// <summary>
	/// Draws in phases, advancing the load screen between them: the main tube with seven branches,
	/// seven chambers, an upper tube with two branches, two more chambers, the seed pod, then four
	/// small ellipsoids.
	/// </summary>
	public override void BuildLevel ()
	{
		base.BuildLevel ();
		game.skybox = new SESkyBox(game.Content, "skyboxes\\LungGray");
		SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.5f, 0.5f, 0.5f, 1);
		ambientThrobColor = new Vector3(0.73f, 0.73f, 0.6f);
		whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);

		((Cell)game).LoadScreenMove(0.3f);

		int[] boardSize = game.BoardSize;
		GDCell[][][] cells = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;
		int startX = game.gameReactor.reactor.ReactionAreaStart.X;
		int startY = game.gameReactor.reactor.ReactionAreaStart.Y;
		int startZ = game.gameReactor.reactor.ReactionAreaStart.Z;
		int endX = game.gameReactor.reactor.ReactionAreaEnd.X;
		int endY = game.gameReactor.reactor.ReactionAreaEnd.Y;
		int endZ = game.gameReactor.reactor.ReactionAreaEnd.Z;

		// For a 100×100×100 board the radius is 12, and chamber 0 lands at (50−12−2, 70, 50+22.8),
		// which truncates to (36, 70, 72).
		alveolisRadius = (int)(boardSize[0] * 0.12f);
		alveoliCenters[0] = new GDVector3Int((int)(boardSize[0] * 0.5f - alveolisRadius - 2), (int)(boardSize[1] * 0.7f),
			(int)(boardSize[2] * 0.5f + alveolisRadius * 1.9f));
		alveoliCenters[1] = new GDVector3Int((int)(boardSize[0] * 0.5f + alveolisRadius * 0.4f + 2), (int)(boardSize[1] * 0.67f),
			(int)(boardSize[2] * 0.5f - 2));
		alveoliCenters[2] = new GDVector3Int((int)(boardSize[0] * 0.5f - alveolisRadius * 1.5f), (int)(boardSize[1] * 0.71f),
			(int)(boardSize[2] * 0.5f - 2));
		alveoliCenters[3] = new GDVector3Int((int)(boardSize[0] * 0.5f + alveolisRadius * 0.1f + 2), (int)(boardSize[1] * 0.7f),
			(int)(boardSize[2] * 0.5f - alveolisRadius * 2.4f));
		// Chamber 4 sits midway between chambers 1 and 3, shifted +1.2r in x and −1.2r in y.
		// Chamber 5 below is built the same way from chambers 0 and 2.
		alveoliCenters[4] = (alveoliCenters[1] + alveoliCenters[3]) / 2f +
			new GDVector3Int(alveolisRadius * 1.2f, -alveolisRadius * 1.2f, 0f);
		alveoliCenters[5] = (alveoliCenters[0] + alveoliCenters[2]) / 2f +
			new GDVector3Int(-alveolisRadius * 1.2f, -alveolisRadius * 1.2f, 0f);
		// Chamber 6 is chamber 5 moved back by three radii in z.
		alveoliCenters[6] = alveoliCenters[5] + new GDVector3Int(0, 0, -3 * alveolisRadius);
		GDShapeFlipperArgs flipperArgs = new GDShapeFlipperArgs();
		// The main tube starts on the y=0 floor, with radius 5 and thickness 3. FillMembrane
		// colours its cells.
		flipperArgs.startEllipsis.center = new GDVector3Int((int)(boardSize[0] * 0.45f), 0, (int)(boardSize[2] * 0.45f));
		flipperArgs.startEllipsis.rShort = 5;
		flipperArgs.startEllipsis.rLong = 5;
		flipperArgs.startEllipsis.thickness = 3;
		flipperArgs.startEllipsis.orientation = new Vector3(0, 1, 0.1f);
		flipperArgs.startEllipsis.longAxisOffset = 0;
		flipperArgs.startEllipsis.function = FillMembrane;
		flipperArgs.distance = (int)(boardSize[1] * 0.3f);
		flipperArgs.functionOffsetAttenuation = new SEFunctionSine() { Cycles = 0.25f, Coeff = 15 };
		flipperArgs.offsetVector = new Vector3(0, 0, -1);
		// The end of the main tube is start plus orientation times distance. With start (45,0,45),
		// orientation (0,1,0.1) and distance 30, that gives (45,30,48).
		GDVector3Int mesoCenter = flipperArgs.startEllipsis.center +
			new GDVector3Int(flipperArgs.startEllipsis.orientation * flipperArgs.distance);
		GDShapeJointArgs[] jointArgs = new GDShapeJointArgs[7];
		// The branches copy the main tube's settings but use radius 4 instead of 5.
		GDShapeFlipperArgs supportTubeArgs = flipperArgs;
		supportTubeArgs.startEllipsis.rShort = 4;
		supportTubeArgs.startEllipsis.rLong = 4;
		SEFunctionSine tubeAttenuation = new SEFunctionSine()
			{ Cycles = 0.25f, Coeff = 12, Start = (float)Math.PI / 2 };
		// This replaces the attenuation set a few lines above, so DrawTube uses the sine that
		// starts at π/2.
		flipperArgs.functionOffsetAttenuation = tubeAttenuation;
		flipperArgs.offsetVector = new Vector3(0, 0, -1);
		// Each of the seven joints aims from the main tube's end toward its chamber. The direction
		// is normalized and then tilted by +0.4 in z, so it is no longer unit length. The array
		// length must match the seven chamber centres.
		for (int i = 0; i < jointArgs.Length; i++)
		{
			jointArgs[i].blendDistance = (int)(boardSize[1] * 0.1f);
			jointArgs[i].newFlipper = supportTubeArgs;
			GDVector3Int delta = alveoliCenters[i] - mesoCenter;
			Vector3 orientation = (Vector3)delta;
			orientation.Normalize();
			orientation += new Vector3(0, 0, 0.4f);
			jointArgs[i].newFlipper.startEllipsis.orientation = orientation;
			jointArgs[i].newFlipper.distance = (int)(boardSize[0] * 0.3f);
		}
		// Branches 0 and 3 reach 0.42 and 0.35 of board width; the others use 0.3.
		jointArgs[0].newFlipper.distance = (int)(boardSize[0] * 0.42f);
		jointArgs[3].newFlipper.distance = (int)(boardSize[0] * 0.35f);
		GDUtils.DrawTube(flipperArgs, jointArgs);
		((Cell)game).LoadScreenMove(0.5f);

		// Draw the lower alveoli.
		GDUtils.FillEllipsoid(FillAlveolis1, alveoliCenters[0], alveolisRadius, alveolisRadius, alveolisRadius);
		GDUtils.FillEllipsoid(FillAlveolis2, alveoliCenters[1], alveolisRadius, alveolisRadius, alveolisRadius);
		GDUtils.FillEllipsoid(FillAlveolis3, alveoliCenters[2], alveolisRadius, alveolisRadius, alveolisRadius);
		GDUtils.FillEllipsoid(FillAlveolis4, alveoliCenters[3], alveolisRadius, alveolisRadius, alveolisRadius);
		GDUtils.FillEllipsoid(FillAlveolis5, alveoliCenters[4], alveolisRadius, alveolisRadius, alveolisRadius);
		GDUtils.FillEllipsoid(FillAlveolis6, alveoliCenters[5], alveolisRadius, alveolisRadius, alveolisRadius);
		GDUtils.FillEllipsoid(FillAlveolis7, alveoliCenters[6], alveolisRadius, alveolisRadius, alveolisRadius);
		((Cell)game).LoadScreenMove(0.7f);

		// Flippers go into the upper alveoli.
		alveoliCenters[0] = new GDVector3Int((int)(boardSize[0] * 0.8f - alveolisRadius * 0.1f), (int)(boardSize[1] * 0.6f),
			(int)(boardSize[2] * 0.8f - alveolisRadius * 1.9f));
		// Chambers 0 and 1 are reused for the upper pair. They must be reassigned before the
		// second tube and before FillAlveolis1 and FillAlveolis2 run again.
		alveoliCenters[1] = new GDVector3Int((int)(boardSize[0] * 0.8f - alveolisRadius * 0.9f), (int)(boardSize[1] * 0.45f),
			(int)(boardSize[2] * 0.8f + 2));
		flipperArgs.startEllipsis.center = new GDVector3Int((int)(boardSize[0] * 0.8f), 0, (int)(boardSize[2] * 0.65f));
		flipperArgs.distance = (int)(boardSize[1] * 0.2f);
		mesoCenter = flipperArgs.startEllipsis.center + new GDVector3Int(flipperArgs.startEllipsis.orientation *
			flipperArgs.distance);
		// The upper tube has two branches, one to each upper chamber. It reuses the same loop
		// logic with a start at (0.8, 0, 0.65) of the board and a shorter reach.
		jointArgs = new GDShapeJointArgs[2];
		supportTubeArgs = flipperArgs;
		supportTubeArgs.startEllipsis.rShort = 4;
		supportTubeArgs.startEllipsis.rLong = 4;
		flipperArgs.functionOffsetAttenuation = tubeAttenuation;
		flipperArgs.offsetVector = new Vector3(0, 0, -1);
		for (int i = 0; i < jointArgs.Length; i++)
		{
			jointArgs[i].blendDistance = (int)(boardSize[1] * 0.1f);
			jointArgs[i].newFlipper = supportTubeArgs;
			GDVector3Int delta = alveoliCenters[i] - mesoCenter;
			Vector3 orientation = (Vector3)delta;
			orientation.Normalize();
			orientation += new Vector3(0, 0, 0.4f);
			jointArgs[i].newFlipper.startEllipsis.orientation = orientation;
			jointArgs[i].newFlipper.distance = (int)(boardSize[0] * 0.3f);
		}
		GDUtils.DrawTube(flipperArgs, jointArgs);
		((Cell)game).LoadScreenMove(0.9f);

		// Draw the upper two alveoli.
		GDUtils.FillEllipsoid(FillAlveolis1, alveoliCenters[0], alveolisRadius, alveolisRadius, alveolisRadius);
		GDUtils.FillEllipsoid(FillAlveolis2, alveoliCenters[1], alveolisRadius, alveolisRadius, alveolisRadius);

		// Draw seed pod
		seedPodCenter = new GDVector3Int((int)(boardSize[0] * 0.35f), (int)(boardSize[1] * 0.2f), (int)(boardSize[2] * 0.8f));
		// Radius 7. FillSeedPod reads seedPodCenter, so it is assigned just before this call.
		GDUtils.FillEllipsoid(FillSeedPod, seedPodCenter, 7, 7, 7);

		// Draw T-Cells
		GDVector3Int tCellsCenter = new GDVector3Int((int)(boardSize[0] * 0.7f), (int)(boardSize[2] * 0.2f),
			(int)(boardSize[2] * 0.1f));
		// Each of the four blobs gets a random offset from the shared centre and random radii of 2
		// plus GDUtils.Random() divided by 25.
		for(int i = 0; i < 4; i++)
		{
			GDVector3Int eccentricity = new GDVector3Int(GDUtils.Random() / 20 - 2, GDUtils.Random2() / 20 - 2, GDUtils.Random3() / 20 - 2);
			GDUtils.FillEllipsoid(FillTCell, tCellsCenter + eccentricity, 2 + GDUtils.Random() / 25, 2 + GDUtils.Random2() / 25,
			2 + GDUtils.Random3() / 25);
		}

		((Cell)game).LoadScreenMove(1);
	}

	/// <summary>
	/// The texture row is Y + Z/3 and the column is X. Voxel (10, 20, 9) reads pixel [23, 10].
	/// Alpha is forced to 34 and the packed colour goes into both cellModifier and voxel.color.
	/// </summary>
	public override void FillMembrane (GDCell cell)
	{
		Color color = membranePixels[cell.voxel.Y + cell.voxel.Z / 3, cell.voxel.X];
		color.A = 34;
		cell.cellType = (int)CellTypes.Membrane;
		cell.cellState = 0;
		cell.cellModifier = (int)color.PackedValue;
		cell.voxel.color = (int)color.PackedValue;
	}

	/// <summary>
	/// FillAlveolis1–7 bind one chamber centre each, so FillEllipsoid can take a single-argument
	/// callback. Each reads the array when it runs, not when it is passed.
	/// </summary>
	public void FillAlveolis1 (GDCell cell)
	{
		FillAlveolis(cell, alveoliCenters[0]);
	}
	
	public void FillAlveolis2 (GDCell cell)
	{
		FillAlveolis(cell, alveoliCenters[1]);
	}

	public void FillAlveolis3 (GDCell cell)
	{
		FillAlveolis(cell, alveoliCenters[2]);
	}

	public void FillAlveolis4 (GDCell cell)
	{
		FillAlveolis(cell, alveoliCenters[3]);
	}

	public void FillAlveolis5 (GDCell cell)
	{
		FillAlveolis(cell, alveoliCenters[4]);
	}

	public void FillAlveolis6 (GDCell cell)
	{
		FillAlveolis(cell, alveoliCenters[5]);
	}

	public void FillAlveolis7 (GDCell cell)
	{
		FillAlveolis(cell, alveoliCenters[6]);
	}

	/// <summary>
	/// Keeps only a shell. Cells whose rounded distance from the centre is above radius − 3 become
	/// membrane; all others get every field zeroed. With radius 12, distances 10 and above become
	/// membrane and 9 and below are cleared.
	/// </summary>
	public void FillAlveolis (GDCell cell, GDVector3Int center)
	{
		int dx = cell.voxel.X - center.X;
		int dy = cell.voxel.Y - center.Y;
		int dz = cell.voxel.Z - center.Z;
		float distance = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		distance = (float)Math.Round(distance);
		if (distance > alveolisRadius - 3)
		{
			int minY = center.Y - alveolisRadius - 2;
			int deltaY = cell.voxel.Y - minY;
			// The texture row depends on center.X and dx, the column on center.Z and dz, and both
			// shift by half the height above the chamber's lowest row. With center.X 40, dx 3 and
			// deltaY 6, the row is 50 + 3 − 3 = 50.
			Color color = membranePixels[(center.X + 60) / 2 + dx - deltaY / 2, (center.Z + 60) / 2 + dz - deltaY / 2];
			color.A = 17;
			cell.cellType = (int)CellTypes.Membrane;
			cell.cellState = 0;
			cell.cellModifier = (int)color.PackedValue;
			cell.voxel.color = (int)color.PackedValue;
			return;
		}
		cell.cellType = 0;
		cell.cellState = 0;
		cell.cellModifier = 0;
		cell.voxel.color = 0;
	}

	/// <summary>
	/// Every cell in the pod becomes type Seed; only the state and colour differ. The rounded
	/// distance sets the threshold: rings 2–4 get 30, ring 5 gets 10, and all other distances keep
	/// 0. A cell becomes JumpingStart when GDUtils.Random() is below that threshold, otherwise
	/// DudSeedStart.
	/// </summary>
	public virtual void FillSeedPod (GDCell cell)
	{
		float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X) +
			(cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y) +
			(cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));
		distance = (float)Math.Round(distance);
		int chanceOfGlow = 0;
		if (distance == 2 || distance == 3 || distance == 4)
			chanceOfGlow = 30;
		if (distance == 5)
			chanceOfGlow = 10;
		int random = GDUtils.Random();
		if (random < chanceOfGlow)
		{
			cell.cellType = (int)CellTypes.Seed;
			cell.cellState = (int)CellColors.JumpingStart;
			cell.cellModifier = unchecked((int)0xFFFF00FF);
			cell.voxel.color = (int)CellColors.JumpingStart;
		}
		else
		{
			cell.cellType = (int)CellTypes.Seed;
			cell.cellState = (int)CellColors.DudSeedStart;
			cell.cellModifier = unchecked((int)0xFF000000);
			cell.voxel.color = (int)CellColors.DudSeedStart;
		}
	}

	#region CutScene
	/// <summary>
	/// The null check builds the cutscene only once, but every call sets game.black fully opaque.
	/// </summary>
	public void BuildCutScene ()
	{
		if (CS04 == null)
		{
            SEWidgetBox panel_01_01 = new SEWidgetBox(game.spriteBatch, tex_01_01);
            panel_01_01.Listeners.Add(game);
            panel_01_01.Extent = GetPanelExtentCentered(tex_01_01);
            panel_01_01.Layer = 1001;

            int totalPanelHeight = tex_01_02.Height + tex_01_03.Height;
            // Splits the safe-area height between panels 02 and 03 in proportion to their texture
            // heights. With heights 300 and 500 and a safe-area Y of 800, the divider is
            // drawRect.Y + 300. Panel 02's bottom edge and panel 03's top edge both sit on it.
            int dividerY = drawRect.Y + (int)((float)safeArea.Y * ((float)tex_01_02.Height / (float)totalPanelHeight));

            SEWidgetBox panel_01_02 = new SEWidgetBox(game.spriteBatch, tex_01_02);
            panel_01_02.Listeners.Add(game);
            panel_01_02.Extent = new Rectangle(screenCenter.X - (int)(scale * tex_01_02.Width) / 2,
                    dividerY - (int)(scale * tex_01_02.Height), (int)(scale * tex_01_02.Width), (int)(scale * tex_01_02.Height));
            panel_01_02.Layer = 1002;

            SEWidgetBox panel_01_03 = new SEWidgetBox(game.spriteBatch, tex_01_03);
            panel_01_03.Listeners.Add(game);
            panel_01_03.Extent = new Rectangle(screenCenter.X - (int)(scale * tex_01_03.Width) / 2,
                    dividerY, (int)(scale * tex_01_03.Width), (int)(scale * tex_01_03.Height));
            panel_01_03.Layer = 1003;

            SEWidgetBox panel_01_04 = new SEWidgetBox(game.spriteBatch, tex_01_04);
            panel_01_04.Listeners.Add(game);
            panel_01_04.Extent = GetPanelExtentCentered(tex_01_04);
            panel_01_04.Layer = 1004;

			// Rising Layer values (1001–1004) stack later panels over earlier ones. The steps show
			// panel 1 with a subtitle, swap to panels 2 and 3, then show panel 4 with a second
			// subtitle.
			CS04 = new SEProcess ();
			CS04.Type = SEProcessType.Asynchronous;
            CS04.Add(new SEDelegator((o) =>
            {
                game.GameState = GameState.Cutscene;	// cutscenes disables controls
                ((Cell)game).screenCurrent = CellScreens.CS04;
                voicePlaying = true;
            }));
            CS04.Add(new SEDelegator((o) =>
            {
                game.audioManager.Play("Voice/CS04/CS04");
            }));
            CS04.Add(panel_01_01.GetFadeInScript(1000));
            CS04.Add(new SEPauser(2000));
			CS04.Add(new SEDelegator((o) => { ((Cell)game).ShowSubtitle(Strings.CS04A, 4000); }));
			CS04.Add(new SEPauser (6000));
            CS04.Add(panel_01_01.GetFadeOutScript(500));
            CS04.Add(panel_01_02.GetFadeInScript(500));
            CS04.Add(new SEPauser(2500));
            CS04.Add(panel_01_03.GetFadeInScript(500));
            CS04.Add(new SEPauser(4000));
            CS04.Add(panel_01_04.GetFadeInScript(500));
            CS04.Add(panel_01_02.GetFadeOutScript(500));
            CS04.Add(panel_01_03.GetFadeOutScript(500));
            CS04.Add (new SEPauser (2000));
            CS04.Add(new SEDelegator((o) => { ((Cell)game).ShowSubtitle(Strings.CS04B, 4000); }));
            CS04.Add(new SEPauser(5500));
			// Ends the last panel and queues introScript, which moves the game from the cutscene
			// to the tutorial.
			CS04.Add (new SEDelegator (o => {
			    panel_01_04.End();
				game.processHost.Add (introScript);
			}));			
		}

		game.black.Alpha = 255;
	}
	#endregion

	/// <summary>
	/// Returns early during cutscene state. Otherwise it checks in order: membrane missing,
	/// membrane at or below its lose value, both seed and cancer counts at or below their win
	/// values, then cancer at or above its lose value. The first match sets the outcome and ends
	/// the level.
	/// </summary>
	public override void UpdateState ()
	{
		base.UpdateState ();
		// If the game has ended, or we already know the game is over, don't bother running thru the rest of this.
		if (game.GameState == GameState.Cutscene)
			return;

		// The level is lost in one of two cases: (1) run out of membrane, or (2) the cancer has grown beyond the limit.
		if (!counts.ContainsKey (16))
		{
			// A missing key 16 counts as a loss before any threshold is read.
			DoneMessage = "LevelLost";
			CallData = CellLevelLostReason.MembraneFailed;
			End ();
			return;
		}
		// Missing keys 32 and 8 are added as 0, so the lookups below cannot throw and a level with
		// none of either can still reach the win test.
		if (!counts.ContainsKey(32)) counts.Add(32, 0);
        if (!counts.ContainsKey(8)) counts.Add(8, 0);
		if (counts [16] <= membraneThresholdLose)
		{
			DoneMessage = "LevelLost";
			CallData = CellLevelLostReason.MembraneFailed;
			End ();
			return;
		}
        // Both counts must be at or below their win values at once. The seed limit is 5 and the
        // cancer limit is 3000.
        if (counts[8] <= seedThresholdWin && counts[32] <= cancerThresholdWin)
		{
			DoneMessage = "LevelWon";
			CallData = CellLevelWonReason.ContainedAdequately;
			End ();
			return;
		}
		// The cancer lose value of 40000 is far above the win value of 3000, so both checks cannot
		// match the same count.
		if (counts [32] >= cancerThresholdLose)
		{
			DoneMessage = "LevelLost";
			CallData = CellLevelLostReason.CancerOverrun;
			End ();
			return;
		}
	}

	/// <summary>
	/// Adds nothing to the base voice logic.
	/// </summary>
	public override void UpdateVoice ()
	{
        base.UpdateVoice();
	}

	/// <summary>
	/// Removes introScript first so it cannot keep running after the level ends. The clip unloads
	/// and base.End run only while terminated is false.
	/// </summary>
	public override void End ()
	{
		if (game.processHost.Processables.Contains (introScript))
			game.processHost.Remove (introScript);
		if (!terminated)
		{
			game.audioManager.UnloadSound ("Voice/Tut04/tut04_intro");
			game.audioManager.UnloadSound ("Voice/Tut04/tut04_help1");
			base.End ();
		}
	}

	/// <summary>
	/// Passes every message to the base without handling any here.
	/// </summary>
	public override void MessageReceived (SEMessage message)
	{
		base.MessageReceived (message);
	}
}
