/*
 * A tutorial level that plays a comic-panel cutscene, shows a labelled help overlay, and then
 * hands control to normal play on a board seeded with cancer. Control passes along a chain of
 * scripts. PlayIntro queues CS01, CS01's last step queues introScript, and introScript's last step
 * queues delayedHelpDialogue. CS01 and delayedHelpDialogue are only assigned in PreloadThreaded,
 * so that method has to run before PlayIntro and before introScript finishes. The scripts share
 * game.GameState with UpdateState. While the state is Help, UpdateState does not check for a win
 * or loss, and introScript is the step that switches the state to Playing.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SimpleEngine;

using GameOfDeath;
#endregion

/// <summary>
/// The first tutorial level. It grants bullets only, and the level ends with a win or loss
/// depending on where the entry under key 32 in counts stands against cancerThresholdWin and
/// cancerThresholdLose.
/// </summary>
public class CellTutorial01 : CellLevel
{
	///////////////////////////////////////////
	// Declarations
	///////////////////////////////////////////
	#region Declarations

	// Voice scripts
	public SEProcess CS01;
	/// <summary>
	/// Built in the constructor and queued by the final step of CS01. It shows the tutorial
	/// overlay, waits for the player, runs two help-text scripts, switches to Playing, lifts the
	/// black cover and queues delayedHelpDialogue.
	/// </summary>
	public SEProcess introScript;
	public SEProcess delayedHelpDialogue;

	// Art
	Texture2D tex_tut;
	/// <summary>
	/// Comic panel art for CS01, loaded in PreloadThreaded. Names give page and panel; 02_03a and
	/// 02_03b are crossfaded into one another.
	/// </summary>
	Texture2D tex_01_01;
	Texture2D tex_01_02;
	Texture2D tex_01_03;
	Texture2D tex_01_04;
	Texture2D tex_02_01;
	Texture2D tex_02_02;
	Texture2D tex_02_03a;
	Texture2D tex_02_03b;
	Texture2D tex_02_04;
	Texture2D tex_02_05;
	Texture2D tex_03_01;
	Texture2D tex_03_02;
	Texture2D tex_03_03;
	Texture2D tex_03_04;
	Texture2D tex_03_05;
	#endregion
    
	///////////////////////////////////////////
	// Constructor
	///////////////////////////////////////////
	#region Constructor	

	public CellTutorial01(GDGame _game) : base(_game)
	{
		// Name identifies the level, and hudOrders takes the tutorial's order text.
		Name = "Tut01";
		hudOrders = CellGame.Resources.Strings.OrdersTut01;

		// Tuning values for cancer growth. InitializeHUD assigns the four threshold fields below
		// again with different numbers, so whichever of the two runs later decides their values.
		cancerInitialSproutChance2 = 90;
		cancerInitialSproutTime = 120;
		sproutGestationTime = 10000;
		cancerInhibitionFactor = 96;
		cancerThresholdNearlyGone = 5000;
		cancerThresholdInvading = 12000;
		cancerThresholdOvergrown = 25000;
		cancerThresholdCritical = 40000;

		///////////////////////////////////////////
		// Fade out script (play after cancer split)
		SEProcess textFadeOut = game.black.GetFadeOutScript(1000);

		///////////////////////////////////////////
		// Split cancer text
		tex_tut = SECore.contentScratch.Load<Texture2D>("Textures/Tutorials/Tutorial_Tut01");
		// The overlay image that the help labels are placed on. It is wired to the game as a
		// listener like every other widget here.
		SEWidgetBox panel02 = new SEWidgetBox(game.spriteBatch, tex_tut);
		panel02.Listeners.Add(game);
		// Fits the texture's height into the screen height minus 120 pixels, with width scaled by
		// the same factor to keep the aspect ratio. Example: a 720-pixel screen and a 1200-pixel
		// texture give 600 / 1200 = 0.5.
		float scale = (((float)game.screenHeight - 120f) / (float)tex_tut.Height);
		// Centres the scaled image on screenCenter. Example: centre X 640 and a 1600-wide texture
		// at 0.5 give an 800-wide box starting at 640 − 400 = 240.
		panel02.Extent = new Rectangle(
			screenCenter.X - ((int)(scale * (float)tex_tut.Width)) / 2,
			screenCenter.Y - ((int)(scale * (float)tex_tut.Height)) / 2,
			(int)(scale * tex_tut.Width),
			(int)(scale * tex_tut.Height)
		);
		// The red "Okay" prompt sits 26 pixels below the panel's bottom edge and starts invisible,
		// appearing only through the fadeIn group.
		SEWidgetText okayText = new SEWidgetText(game.spriteBatch, ((Cell)game).uiFontSmallTitle);
		okayText.Listeners.Add(game);
		okayText.Text = CellGame.Resources.Strings.Okay;
		okayText.Color = Color.Red;
		// Centre is set after panel02.Extent, because it reads that extent's Bottom.
		okayText.Center = new Vector2(screenCenter.X, panel02.Extent.Bottom + 26);
		okayText.Alpha = 0;
		// Each callout takes an anchor point built from hard-coded coordinates together with the
		// panel's extent and scale, plus a direction that differs per label.
		SEWidgetText helpTextCancer = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Tut01_Disease,
			GetMappedPoint(290, 282, panel02.Extent, scale),
			GDDirection.Left, panel02.Extent
		);
		SEWidgetText helpTextColloid = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Tut01_Colloid,
			GetMappedPoint(418, 540, panel02.Extent, scale),
			GDDirection.Up, panel02.Extent
		);
		SEWidgetText helpTextPlayer = GetTutorialText(CellGame.Resources.Strings.Help_Visual_Tut01_Player,
			GetMappedPoint(1072, 661, panel02.Extent, scale),
			GDDirection.Right, panel02.Extent
		);
		// These two callouts reuse the Lev02 help strings.
		SEWidgetText helpText01 = GetTutorialText(CellGame.Resources.Strings.Help_Lev02_A2,
			GetMappedPoint(266, 822, panel02.Extent, scale),
			GDDirection.Right, panel02.Extent
		);
		SEWidgetText helpText02 = GetTutorialText(CellGame.Resources.Strings.Help_Lev02_A3,
			GetMappedPoint(1033, 861, panel02.Extent, scale),
			GDDirection.Right, panel02.Extent
		);

		// One duration shared by every fade-in and fade-out of the overlay group.
		int fadeTime = 500;
		SEProcess fadeIn = new SEProcess();
		// The panel and all six labels are gathered under a synchronizer processor, and
		// introScript adds the whole group as a single step.
		fadeIn.Processor = new SEProcessSynchronizerStatic();
		fadeIn.Add(panel02.GetFadeInScript(fadeTime));
		fadeIn.Add(okayText.GetFadeInScript(fadeTime));
		fadeIn.Add(helpTextCancer.GetFadeInScript(fadeTime));
		fadeIn.Add(helpTextColloid.GetFadeInScript(fadeTime));
		fadeIn.Add(helpTextPlayer.GetFadeInScript(fadeTime));
		fadeIn.Add(helpText01.GetFadeInScript(fadeTime));
		fadeIn.Add(helpText02.GetFadeInScript(fadeTime));

		// Mirrors fadeIn widget for widget. A widget added to fadeIn but not here would never be
		// faded out by this code.
		SEProcess fadeOut = new SEProcess();
		fadeOut.Processor = new SEProcessSynchronizerStatic();
		fadeOut.Add(panel02.GetFadeOutScript(fadeTime));
		fadeOut.Add(okayText.GetFadeOutScript(fadeTime));
		fadeOut.Add(helpTextCancer.GetFadeOutScript(fadeTime));
		fadeOut.Add(helpTextColloid.GetFadeOutScript(fadeTime));
		fadeOut.Add(helpTextPlayer.GetFadeOutScript(fadeTime));
		fadeOut.Add(helpText01.GetFadeOutScript(fadeTime));
		fadeOut.Add(helpText02.GetFadeOutScript(fadeTime));

		// Each help script pairs strings with colours by position: a LightBlue line followed by a
		// White line.
		SEProcess helpScript01 = GetHelpTextScript(
			new string[]{ 
				CellGame.Resources.Strings.Help_Tut01_A0, 
				CellGame.Resources.Strings.Help_Tut01_A1_PC  
			},
			new Color[] { 
				Color.LightBlue, 
				Color.White 
			}
		);
		SEProcess helpScript02 = GetHelpTextScript(
			new string[]{ 
				CellGame.Resources.Strings.Help_Tut01_B0, 
				CellGame.Resources.Strings.Help_Tut01_B1_PC },
			new Color[] { 
				Color.LightBlue, 
				Color.White 
			}
		);

		// Level start intro (with voice)
		introScript = new SEProcess();
		// Marked with Type 1, as CS01 is.
		introScript.Type = 1;
		// Keeps the game in the Help state and on the Help screen, and points the song at the
		// CS01SongEnd2 jump target.
		introScript.Add(new SEDelegator(delegate(object o)
			{
				// The Help state makes UpdateState return early, so the level cannot be won or lost
				// while the help screen is up.
				game.GameState = GameState.Help;
				((Cell)game).screenCurrent = CellScreens.Help;
				((Cell)game).SetSongJumpTarget("CS01SongEnd2", 1);
			}
		));
		// A one-second pause before the overlay fades in.
		introScript.Add(new SEPauser(1000));
		// Show help overlay text
		introScript.Add(fadeIn);
		// Wait for user
		introScript.Add(GetPauserWaitForUser());
		// The overlay fades out only after GetPauserWaitForUser releases, then the two help-text
		// scripts play in order.
		introScript.Add(fadeOut);
		introScript.Add(helpScript01);
		introScript.Add(helpScript02);
		// When player hits next, remainder of scripts play
		introScript.Add(new SEDelegator(delegate(object o)
			{
				((Cell)game).SetSongJumpTarget("Tut01Song", 1);
			}));

		// Load game stuff
		introScript.Add(new SEDelegator(delegate(object o)
			{
				// Clears the voice flag that CS01 set and moves voiceLastFinishTime 5000 ms past
				// the current time.
				voicePlaying = false;
				voiceLastFinishTime = SECore.now + 5000;
				// Switching to Playing is what lets UpdateState begin its win and loss checks.
				game.GameState = GameState.Playing;
				((Cell)game).screenCurrent = CellScreens.Playing;
				// StartGameplay has an empty body in this class.
				StartGameplay();
			}
		));

		// Fades out the black cover that StartFinalize set to full alpha. This happens after the
		// state is already Playing.
		introScript.Add(textFadeOut);
		// Three seconds after the cover starts lifting, the intro voice line plays and
		// delayedHelpDialogue is queued.
		introScript.Add(new SEPauser(3000));
		introScript.Add(new SEDelegator(delegate(object o)
			{
				PlayScriptedLine("Voice/Tut01/Tut01_intro");
				game.processHost.Add(delayedHelpDialogue);
			}
		));
	}

	/// <summary>
	/// Adds nothing to the base preload.
	/// </summary>
	public override void Preload()
	{
		base.Preload();
	}

	/// <summary>
	/// Grants bullets only; Buckyfiber and cutter stay off in this level.
	/// </summary>
	public override void Start(long now)
	{
		base.Start(now);

		((Cell)game).hasBullets = true;
		((Cell)game).hasBuckyfiber = false;
		((Cell)game).hasCutter = false;
	}

	public override void StartFinalize()
	{
		// The assignments below follow the base call, so they override anything the base sets on
		// these fields.
		base.StartFinalize();

		// The level opens in the Help state behind a fully black cover. The board stays hidden and
		// the win/lose checks stay idle until introScript switches to gameplay.
		game.GameState = GameState.Help;
		((Cell)game).screenCurrent = CellScreens.Help;
		// Alpha 255 is full opacity. The cover stays until textFadeOut in introScript removes it.
		game.black.Alpha = 255;
	}
    
	/// <summary>
	/// Left empty; music in this level is driven by the song targets that the scripts set.
	/// </summary>
	public override void StartMusic()
	{
	}

	/// <summary>
	/// Aims the song at Tut01Song, passing 3000L.
	/// </summary>
	public override void SetDefaultSong()
	{
		((Cell)game).SetSongTarget("Tut01Song", 3000L);
	}

	/// <summary>
	/// Starts the cutscene chain. CS01 is assigned only in PreloadThreaded.
	/// </summary>
	public override void PlayIntro()
	{
		game.processHost.Add(CS01);
	}
	
	/// <summary>
	/// An empty hook, called when introScript switches to gameplay.
	/// </summary>
	public void StartGameplay()
	{
	}

	/// <summary>
	/// Thresholds are set before base.InitializeHUD so the base sees these values. With them, a
	/// count of 2000 or less wins and 40000 or more loses.
	/// </summary>
	public override void InitializeHUD()
	{
		hudCancerDraw = true;

		// Cancer count thresholds
		// Level out of control (lose) threshold
		cancerThresholdLose = 40000;
		// Level contained threshold
		cancerThresholdWin = 2000;
		// Cancer threshold for region losing
		cancerThresholdLosingRegion = 6000;
		// Cancer threshold for region winning
		cancerThresholdWinningRegion = 4000;
		// Cancer threshold for very low cancer / no help icon
		cancerThresholdNearlyGone = 6000;
		// Cancer threshold for entering invading state
		cancerThresholdInvading = 17000;
		// Cancer threshold for entering overgrown state (lose soon)
		cancerThresholdOvergrown = 26000;
		// Cancer threshold for enetering critical state
		cancerThresholdCritical = 35000;

		// Runs last so the threshold values above are already in place.
		base.InitializeHUD();
	}

	/// <summary>
	/// Adds nothing to the base voice setup.
	/// </summary>
	public override void InitializeVoice()
	{
		base.InitializeVoice();
	}

	/// <summary>
	/// The empty override replaces the base behaviour with nothing.
	/// </summary>
	public override void UpdateVoiceForMembraneSize()
	{
	}

	#endregion

	///////////////////////////////////////////
	// Background Loading
	///////////////////////////////////////////
	#region Background Loading

	// Do threaded loading
	public override void PreloadThreaded()
	{
		// The block below runs only while CS01 is null, so later calls keep the cutscene, widgets
		// and textures already built.
		base.PreloadThreaded();

		///////////////////////////////////////////
		// Voices
		if (CS01 == null)
		{
			///////////////////////////////////////////
			// Art
			tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE01_PANEL01");
			tex_01_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE01_PANEL02");
			tex_01_03 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE01_PANEL03");
			tex_01_04 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE01_PANEL04");
			tex_02_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE02_PANEL01");
			tex_02_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE02_PANEL02");
			tex_02_03a = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE02_PANEL03a");
			tex_02_03b = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE02_PANEL03b");
			tex_02_04 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE02_PANEL04");
			tex_02_05 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE02_PANEL05");
			tex_03_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE03_PANEL01");
			tex_03_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE03_PANEL02");
			tex_03_03 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE03_PANEL03");
			tex_03_04 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE03_PANEL04");
			tex_03_05 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS01/CS01_PAGE03_PANEL05");

			// Loads the voice line that delayedHelpDialogue plays; End unloads it.
			game.audioManager.LoadSoundScratch("Voice/Global/g_strategy_aimforglows_01");

			// Gameplay WELCOME dialogue script
			delayedHelpDialogue = new SEProcess();
			// First wait before the welcome help text.
			delayedHelpDialogue.Add(new SEPauser(7000));
			delayedHelpDialogue.Add(new SEDelegator(delegate(object o)
				{
					((Cell)game).ShowHelpText(
						CellGame.Resources.Strings.Help_X1,  
						4000
					);
				}
			));
			// The second wait is counted from when the help text step runs, not from when the
			// script was queued.
			delayedHelpDialogue.Add(new SEPauser(23000));
			delayedHelpDialogue.Add(new SEDelegator(delegate(object o)
				{
					PlayScriptedLine("Voice/Global/g_strategy_aimforglows_01");
				}
			));

			///////////////////////////////////////////
			// Panels
			SEWidgetBox panel_01_01 = new SEWidgetBox(game.spriteBatch, tex_01_01);
			// Panels get layers 1001 to 1015, rising in the same order the panels appear in CS01.
			panel_01_01.Listeners.Add(game);
			panel_01_01.Layer = 1001;
			SEWidgetBox panel_01_02 = new SEWidgetBox(game.spriteBatch, tex_01_02);
			panel_01_02.Listeners.Add(game);
			panel_01_02.Layer = 1002;
			SEWidgetBox panel_01_03 = new SEWidgetBox(game.spriteBatch, tex_01_03);
			panel_01_03.Listeners.Add(game);
			panel_01_03.Layer = 1003;
			SEWidgetBox panel_01_04 = new SEWidgetBox(game.spriteBatch, tex_01_04);
			panel_01_04.Listeners.Add(game);
			panel_01_04.Layer = 1004;
			SEWidgetBox panel_02_01 = new SEWidgetBox(game.spriteBatch, tex_02_01);
			panel_02_01.Listeners.Add(game);
			panel_02_01.Layer = 1005;
			SEWidgetBox panel_02_02 = new SEWidgetBox(game.spriteBatch, tex_02_02);
			panel_02_02.Listeners.Add(game);
			panel_02_02.Layer = 1006;
			SEWidgetBox panel_02_03a = new SEWidgetBox(game.spriteBatch, tex_02_03a);
			panel_02_03a.Listeners.Add(game);
			panel_02_03a.Layer = 1007;
			SEWidgetBox panel_02_03b = new SEWidgetBox(game.spriteBatch, tex_02_03b);
			panel_02_03b.Listeners.Add(game);
			panel_02_03b.Layer = 1008;
			SEWidgetBox panel_02_04 = new SEWidgetBox(game.spriteBatch, tex_02_04);
			panel_02_04.Listeners.Add(game);
			panel_02_04.Layer = 1009;
			SEWidgetBox panel_02_05 = new SEWidgetBox(game.spriteBatch, tex_02_05);
			panel_02_05.Listeners.Add(game);
			panel_02_05.Layer = 1010;
			SEWidgetBox panel_03_01 = new SEWidgetBox(game.spriteBatch, tex_03_01);
			panel_03_01.Listeners.Add(game);
			panel_03_01.Layer = 1011;
			SEWidgetBox panel_03_02 = new SEWidgetBox(game.spriteBatch, tex_03_02);
			panel_03_02.Listeners.Add(game);
			panel_03_02.Layer = 1012;
			SEWidgetBox panel_03_03 = new SEWidgetBox(game.spriteBatch, tex_03_03);
			panel_03_03.Listeners.Add(game);
			panel_03_03.Layer = 1013;
			SEWidgetBox panel_03_04 = new SEWidgetBox(game.spriteBatch, tex_03_04);
			panel_03_04.Listeners.Add(game);
			panel_03_04.Layer = 1014;
			SEWidgetBox panel_03_05 = new SEWidgetBox(game.spriteBatch, tex_03_05);
			panel_03_05.Listeners.Add(game);
			panel_03_05.Layer = 1015;

			// Single panels use the same centring formula as the overlay image in the constructor.
			panel_01_01.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_01_01.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_01_01.Height)) / 2,
				(int)(scale * tex_01_01.Width),
				(int)(scale * tex_01_01.Height)
			);
			panel_01_02.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_01_02.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_01_02.Height)) / 2,
				(int)(scale * tex_01_02.Width),
				(int)(scale * tex_01_02.Height)
			);
			// Pages with two side-by-side panels put the first at drawRect.X and the second one
			// pixel past the first's right edge. Both are centred vertically on the first panel's
			// height. Example: drawRect.X 100 and a scaled width of 300 give posX 400, so the
			// second panel starts at 401.
			int posX = drawRect.X + (int)(tex_01_03.Width * scale);
			int posY = (int)(tex_01_03.Height * scale);
			panel_01_03.Extent = new Rectangle(
				drawRect.X,
				screenCenter.Y - posY / 2,
				(int)(scale * tex_01_03.Width),
				(int)(scale * tex_01_03.Height)
			);
			panel_01_04.Extent = new Rectangle(
				posX + 1,
				screenCenter.Y - posY / 2,
				(int)(scale * tex_01_04.Width),
				(int)(scale * tex_01_04.Height)
			);
			// posX and posY are reused for the page-two pair, with the same layout.
			posX = drawRect.X + (int)(tex_02_01.Width * scale);
			posY = (int)(tex_02_01.Height * scale);
			panel_02_01.Extent = new Rectangle(
				drawRect.X,
				screenCenter.Y - posY / 2,
				(int)(scale * tex_02_01.Width),
				(int)(scale * tex_02_01.Height)
			);
			panel_02_02.Extent = new Rectangle(
				posX + 1,
				screenCenter.Y - posY / 2,
				(int)(scale * tex_02_02.Width),
				(int)(scale * tex_02_02.Height)
			);
			// The remaining panels are centred one at a time.
			panel_02_03a.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_02_03a.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_02_03a.Height)) / 2,
				(int)(scale * tex_02_03a.Width),
				(int)(scale * tex_02_03a.Height)
			);
			panel_02_03b.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_02_03b.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_02_03b.Height)) / 2,
				(int)(scale * tex_02_03b.Width),
				(int)(scale * tex_02_03b.Height)
			);
			panel_02_04.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_02_04.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_02_04.Height)) / 2,
				(int)(scale * tex_02_04.Width),
				(int)(scale * tex_02_04.Height)
			);
			panel_02_05.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_02_05.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_02_05.Height)) / 2,
				(int)(scale * tex_02_05.Width),
				(int)(scale * tex_02_05.Height)
			);
			panel_03_01.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_03_01.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_03_01.Height)) / 2,
				(int)(scale * tex_03_01.Width),
				(int)(scale * tex_03_01.Height)
			);
			panel_03_02.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_03_02.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_03_02.Height)) / 2,
				(int)(scale * tex_03_02.Width),
				(int)(scale * tex_03_02.Height)
			);
			panel_03_03.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_03_03.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_03_03.Height)) / 2,
				(int)(scale * tex_03_03.Width),
				(int)(scale * tex_03_03.Height)
			);
			panel_03_04.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_03_04.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_03_04.Height)) / 2,
				(int)(scale * tex_03_04.Width),
				(int)(scale * tex_03_04.Height)
			);
			panel_03_05.Extent = new Rectangle(
				screenCenter.X - ((int)(scale * (float)tex_03_05.Width)) / 2,
				screenCenter.Y - ((int)(scale * (float)tex_03_05.Height)) / 2,
				(int)(scale * tex_03_05.Width),
				(int)(scale * tex_03_05.Height)
			);

			// Each side-by-side pair is grouped so that one step in CS01 fades out both halves.
			SEProcess fadeOut_01 = new SEProcess();
			fadeOut_01.Processor = new SEProcessSynchronizerStatic();
			fadeOut_01.Add(panel_01_03.GetFadeOutScript(500));
			fadeOut_01.Add(panel_01_04.GetFadeOutScript(500));

			SEProcess fadeOut_02 = new SEProcess();
			fadeOut_02.Processor = new SEProcessSynchronizerStatic();
			fadeOut_02.Add(panel_02_01.GetFadeOutScript(500));
			fadeOut_02.Add(panel_02_02.GetFadeOutScript(500));

			// The cutscene is a sequence of steps. Its final step hands off to introScript.
			CS01 = new SEProcess();

			CS01.Type = 1;

			// Enters the Help state on the CS01 screen, marks the voice as playing, starts the
			// CS01 voice track and points the song at CS01SongStart.
			CS01.Add(new SEDelegator(delegate(object o)
				{
					game.GameState = GameState.Help;
					((Cell)game).screenCurrent = CellScreens.CS01;

					voicePlaying = true;
					game.audioManager.Play("Voice/CS01/CS01", 1f);
					((Cell)game).SetSongJumpTarget(
						"CS01SongStart", 1
					);
				}
			));
			// From here on, panels fade in and out in sequence with fixed pauses between them, and
			// subtitle steps fall between the fades.
			CS01.Add(new SEPauser(1000));
			CS01.Add(panel_01_01.GetFadeInScript(2000));
			CS01.Add(new SEPauser(3000));
			CS01.Add(panel_01_02.GetFadeInScript(1000));
			CS01.Add(new SEDelegator(delegate(object o)
				{
					((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS01A, 4000);
				}
			));
			// panel_01_02 has already faded in before panel_01_01 fades out.
			CS01.Add(panel_01_01.GetFadeOutScript(1000));
			CS01.Add(new SEPauser(4000));
			// Switches the song target to CS01Song, passing 2000.
			CS01.Add(new SEDelegator(delegate(object o)
				{
					((Cell)game).SetSongTarget("CS01Song", 2000);
				}
			));
			CS01.Add(panel_01_02.GetFadeOutScript(500));
			CS01.Add(panel_01_03.GetFadeInScript(500));
			CS01.Add(new SEPauser(2000));
			CS01.Add(panel_01_04.GetFadeInScript(1000));
			CS01.Add(new SEPauser(2000));
			CS01.Add(fadeOut_01);
			CS01.Add(panel_02_01.GetFadeInScript(1000));
			CS01.Add(new SEPauser(4000));
			CS01.Add(panel_02_02.GetFadeInScript(1000));
			CS01.Add(new SEPauser(2000));
			CS01.Add(fadeOut_02);
			// 02_03a fades in, then 02_03b fades in before 02_03a fades out; later panels follow
			// the same in-then-out order.
			CS01.Add(panel_02_03a.GetFadeInScript(500));
			CS01.Add(new SEPauser(750));
			CS01.Add(panel_02_03b.GetFadeInScript(1000));
			CS01.Add(panel_02_03a.GetFadeOutScript(500));
			CS01.Add(new SEPauser(750));
			CS01.Add(panel_02_04.GetFadeInScript(750));
			CS01.Add(panel_02_03b.GetFadeOutScript(750));
			CS01.Add(new SEPauser(5000));
			CS01.Add(panel_02_05.GetFadeInScript(1000));
			CS01.Add(panel_02_04.GetFadeOutScript(1000));
			CS01.Add(new SEDelegator(delegate(object o)
				{
					((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS01B, 6000);
				}
			));
			CS01.Add(new SEPauser(3000));
			CS01.Add(panel_03_01.GetFadeInScript(1000));
			CS01.Add(panel_02_05.GetFadeOutScript(1000));
			CS01.Add(new SEPauser(4750));
			CS01.Add(panel_03_02.GetFadeInScript(1500));
			CS01.Add(panel_03_01.GetFadeOutScript(1500));
			CS01.Add(new SEDelegator(delegate(object o)
				{
					((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS01C, 4000);
				}
			));
			CS01.Add(new SEPauser(3500));
			CS01.Add(panel_03_03.GetFadeInScript(1500));
			CS01.Add(panel_03_02.GetFadeOutScript(1500));
			CS01.Add(new SEPauser(3500));
			CS01.Add(panel_03_04.GetFadeInScript(1500));
			CS01.Add(panel_03_03.GetFadeOutScript(1500));
			CS01.Add(new SEPauser(3500));
			CS01.Add(panel_03_05.GetFadeInScript(1500));
			CS01.Add(panel_03_04.GetFadeOutScript(1500));
			CS01.Add(new SEPauser(3250));
			// End is called explicitly only on the last panel, and only then is introScript
			// queued.
			CS01.Add(new SEDelegator(delegate(object o)
				{
					panel_03_05.End();
					game.processHost.Add(introScript);
				}
			));
		}
	}

	/// <summary>
	/// Seeds the board with cancer and moves the load screen forward as clusters are placed.
	/// </summary>
	public override void BuildLevel()
	{
		base.BuildLevel();

		// Load skybox
		game.skybox = new SESkyBox(game.Content, "skyboxes\\Insertion");

		// Brush layer stuff
		SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.65f, 0.33f, 0.23f, 1.0f);
		// Throb colours for the brush layer, next to the ambient light set above.
		ambientThrobColor = new Vector3(0.83f, 0.41f, 0.28f);
		whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);

		((Cell)game).LoadScreenMove(0.3f);
		int[] boardSize = game.BoardSize;
		GDCell[][][] dirt =
			((GDBrushModel)game.gameReactor.model).BrushData.fastCells;

		// Number of cancer clusters; the loop below places each one.
		int cancerPoints = 7;

		// Generate some random cancer points
		GDVector3Int center = new GDVector3Int(
			boardSize[0] / 2,
			boardSize[1] / 2,
			boardSize[2] / 2
		);

		int splatSize = 25;

		// Each cluster centre is the board centre, offset per axis by half a random value and then
		// by minus splatSize (25).
		for (int i = 0; i < cancerPoints; i++)
		{
			// Get random point in center
			GDVector3Int p = new GDVector3Int(
				center.X + (int)(GDUtils.Random() * 0.5f) - splatSize,
				center.Y + (int)(GDUtils.Random2() * 0.5f) - splatSize,
				center.Z + (int)(GDUtils.Random3() * 0.5f) - splatSize
			);

			int splat = 4;
			// Each cluster is four ellipsoids. Each is offset by Random()/10 − 5 per axis, and its
			// radii are 2 plus a random value divided by 12.
			for (int j = 0; j < splat; j++)
			{
				GDVector3Int random = new GDVector3Int(
					GDUtils.Random() / 10 - 5,
					GDUtils.Random2() / 10 - 5,
					GDUtils.Random3() / 10 - 5
				);

				// The fill is done through the FillJumpingCancer callback.
				GDUtils.FillEllipsoid(
					FillJumpingCancer,
					p + random,
					2 + GDUtils.Random() / 12,
					2 + GDUtils.Random2() / 12,
					2 + GDUtils.Random3() / 12
				);
			}
			// 100 ms per cluster, 700 ms for all seven. The load screen moves to 0.2 + 0.1 × (i +
			// 1): 0.3 after the first cluster and 0.9 after the seventh.
			System.Threading.Thread.Sleep(100);
			((Cell)game).LoadScreenMove(0.2f + (0.1f * (float)(i + 1)));
		}
	}
	
	#endregion

	///////////////////////////////////////////
	// Update methods
	///////////////////////////////////////////
	#region Update methods
    
	// Check for win/lose state
	public override void UpdateState()
	{
		// The base update runs before this level's checks, including while in the Help state.
		base.UpdateState();

		///////////////////////////////////////////
		// Game over
		if (game.GameState == GameState.Help) return;

		// Ensures the key 32 entry exists so the reads below find it. A level with no entry is
		// given zero, which is at or below cancerThresholdWin, so it ends as won.
		if (!counts.ContainsKey(32)) counts.Add(32, 0);

		// Win is tested first and inclusively. With the InitializeHUD values, 2000 wins, 40000
		// loses, and anything in between continues.
		if (counts[32] <= cancerThresholdWin)
		{
			// Level won countainment
			DoneMessage = "LevelWon";
			// The won reason is carried to End through CallData.
			CallData = CellLevelWonReason.ContainedAdequately;
			End();
		}
		else if (counts[32] >= cancerThresholdLose)
		{
			// Level lost, cancer overrun
			DoneMessage = "LevelLost";
			// The lost reason is carried the same way.
			CallData = CellLevelLostReason.CancerOverrun;
			End();
		}
	}

	/// <summary>
	/// Adds nothing to the base voice update.
	/// </summary>
	public override void UpdateVoice()
	{
		base.UpdateVoice();
	}
	
	/// <summary>
	/// Takes introScript off the process host if it is still queued, then unloads the three voice
	/// sounds this level used.
	/// </summary>
	public override void End()
	{
		if (game.processHost.Processables.Contains(introScript))
			game.processHost.Remove(introScript);

		// These paths match the ones played by CS01, introScript and delayedHelpDialogue.
		game.audioManager.UnloadSound("Voice/CS01/CS01");
		game.audioManager.UnloadSound("Voice/Tut01/Tut01_intro");
		game.audioManager.UnloadSound("Voice/Global/g_strategy_aimforglows_01");

		// Base cleanup runs after this level's own cleanup.
		base.End();
	}

	/// <summary>
	/// Adds nothing to the base message handling.
	/// </summary>
	public override void MessageReceived(SEMessage message)
	{
		base.MessageReceived(message);
	}
   
	#endregion
}
