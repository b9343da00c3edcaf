/*
 * Runs the final level. Sixteen Circuit cores stand in two rows around the board centre, each
 * wired out to an anchor on a wall, and the level is won when every core has been worn down.
 * BuildLevel carves the cores, wires and two starting walls into the game model and builds the
 * respawn clocks. Start queues the opening cutscene CS12, whose last step queues introScript,
 * which calls StartGameplay to place the first enemies and start the clocks. During play, Process
 * checks one core per call and UpdateState turns the surviving count into HUD orders, voice lines,
 * a loss or the closing cutscene CS13, while messages from clocks, jigs, pulsars and streakers
 * drive the battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameOfDeath;
using SimpleEngine;
using CellLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GDFloat = System.Single;

public class CellLevel18 : CellLevel 
{
	/// <summary>
	/// Panel textures for the closing cutscene, loaded once in PreloadThreaded and turned into
	/// widgets by BuildCutScene.
	/// </summary>
	Texture2D tex_01_01, tex_02_01, tex_03_01, tex_03_02, tex_04_01;
	/// <summary>
	/// Panel textures for the opening cutscene CS12.
	/// </summary>
	Texture2D start_tex_01_01, start_tex_01_02;

	#region CORE CHECKING --------------------------------
	/// <summary>
	/// The 15-cell core shape, built once in BuildLevel and stamped sixteen times by DrawCore.
	/// </summary>
	GDBrushModel coreBrush;
	/// <summary>
	/// Round-robin index of the next core CheckCores inspects; it cycles 0 to 15, one step per
	/// call.
	/// </summary>
	int coreToBeChecked;
	#endregion --------------------------------------------------------------

	#region BATTLE -----------------------------------------
	/// <summary>
	/// Slab brush stamped by RespawnAWall; BuildLevel sizes it 9 by 45 by 2 cells.
	/// </summary>
	GDBrushModel wallBrush;
	int[,,] pulsarCells;
	int[,,]	cthuluCells;
	/// <summary>
	/// Pool of 120 streakers made by CreateCthuluStreaker; CthuluBlast takes eight per blast and
	/// the CthuluDone message hands them back.
	/// </summary>
	SEPool<GDColliderStreaker> cthuluPool;
	/// <summary>
	/// One anchor per core, 22 cells outward from the core centre; wall i is built between the
	/// anchors of cores 2i and 2i+1.
	/// </summary>
	GDVector3Int[] wallAttachments = new GDVector3Int[16];
	/// <summary>
	/// Per-wall centre and the low and high corners of its box, filled in BuildLevel from the
	/// anchors.
	/// </summary>
	GDVector3Int[] wallCenters = new GDVector3Int[8];
	GDVector3Int[] wallStarts = new GDVector3Int[8];
	GDVector3Int[] wallEnds = new GDVector3Int[8];

	/// <summary>
	/// needJig[i] marks jig slot i as empty and open to RespawnAJig; needWall and needCthulu are
	/// per wall; coreDestroyed latches once CheckCores finds a core worn down. Jig i and core i
	/// both belong to wall i/2.
	/// </summary>
	bool[] needJig = new bool[16],
		   needWall = new bool[8],
		   needCthulu = new bool[8],
		   coreDestroyed = new bool[16];
	/// <summary>
	/// Names "Jig0" to "Jig15", given to each enemy so that EnemyNaniteDone can find the slot from
	/// the sender's name.
	/// </summary>
	string[] jigNames = new string[16];
	Dictionary<string, int> jigNamesToIndices = new Dictionary<string,int>();
	/// <summary>
	/// Half sizes of a wall: 2*4+1 = 9 cells across and 2*22+1 = 45 cells tall, matching wallBrush.
	/// </summary>
	int halfWallSizeShort = 4, halfWallSizeLong = 22;
	/// <summary>
	/// Start, turn and spike settings per jig slot, filled in StartGameplay and reused by every
	/// respawn.
	/// </summary>
	EnemyNaniteJigArgs[] jigArgs = new EnemyNaniteJigArgs[16];
	/// <summary>
	/// One pulsar per wall; each one's Name is its wall index as a string.
	/// </summary>
	GDPulsar[] pulsars = new GDPulsar[8];
	/// <summary>
	/// Per-wall script that waits 2000 ms, then moves the pulsar to the wall centre and shows it.
	/// </summary>
	SEProcess[] pulsarLaunchScripts = new SEProcess[8];
	/// <summary>
	/// Respawn and encouragement clocks, rebuilt by BuildScripts. The pausers are kept as fields so
	/// the finish handlers can change the wait before they re-add each clock.
	/// </summary>
	public SEProcess respawnJigsScript;
	public SEPauser respawnPauser; 
	public SEProcess encouragementClock;
	public SEPauser encouragementPauser; 
	#endregion

	#region CUTSCENES --------------------------------------
	/// <summary>
	/// CS12Played is set by introScript when play begins and CS13Played when the closing cutscene
	/// is queued; together they gate CheckCores, UpdateState and UpdateVoice.
	/// </summary>
	public bool CS12Played = false, CS13Played = false;
	public SEWidgetBox black;
	public SEProcess CS12, CS13, wallDialogue1, wallDialogue2;
	#endregion

	/// <summary>
	/// Surviving-core count last reported by UpdateState. It starts at 16, so the first destroyed
	/// core registers as a change.
	/// </summary>
	int coreCount = 16;
	StringBuilder strBuilder = new StringBuilder(256);

	/// <summary>
	/// Core brush edge length; gridSpacing is the distance between core centres, so neighbouring
	/// 15-cell cores keep a 2-cell gap.
	/// </summary>
	int coreSize = 15;
	int gridSpacing = 17;
	/// <summary>
	/// gridStart is the low corner of the core grid and center is the board midpoint; gridCenters
	/// holds each core's stamp position.
	/// </summary>
	GDVector3Int gridStart;
	GDVector3Int[] gridCenters = new GDVector3Int[16];
	GDVector3Int center;

	public SEProcess introScript;

	/// <summary>
	/// Sets the level name and the starting orders text; InitializeHUD sets the same orders again.
	/// </summary>
	public CellLevel18(GDGame _game) : base(_game) 
	{
		Name = "Lev18";
		hudOrders = CellGame.Resources.Strings.OrdersLev18_16;
		budFormationChance2 = 50;
	}

	#region BEHAVIOR ---------------------------------------
	/// <summary>
	/// Builds the light-ball cell patterns before the pool, because every streaker
	/// CreateCthuluStreaker makes is built from cthuluCells.
	/// </summary>
	public override void Preload ()
	{
		// The unchecked cast lets a hex literal above int.MaxValue be stored as an int colour.
		pulsarCells = GameOfDeath.GDUtils.GetLightBallCells(16, unchecked((int)0xffff00ff), 0.1f);
		cthuluCells = GDUtils.GetLightBallCells(11, -1, 0.6f);
		cthuluPool = new SEPool<GDColliderStreaker>(120, CreateCthuluStreaker);

		base.Preload ();
	}

	int[] indicesTemp = new int[16];

	/// <summary>
	/// The block runs only while CS12 is still null. BuildCutScene, called from Start, sets CS12,
	/// so a later preload of this same level object reuses the scripts, textures and name table. It
	/// also keeps jigNamesToIndices.Add from running twice, which would throw on the duplicate
	/// keys.
	/// </summary>
	public override void PreloadThreaded()
	{
		base.PreloadThreaded();

		if (CS12 == null)
		{
			black = new SEWidgetBox(game.spriteBatch, game.texture);
			black.Layer = -1000;
			black.Extent = new Rectangle(0, 0, game.screenWidth, game.screenHeight);
			black.Color = Color.Black;
			black.Listeners.Add( game );

			// Fades game.black out over 1000 ms; BuildCutScene leaves game.black fully opaque, so
			// play opens from black.
			SEProcess fadeOutScript = game.black.GetFadeOutScript(1000);

			// Runs after CS12. The first two steps run back to back with no pause, so play begins
			// and StartGameplay runs at once. The 1000 ms pause and the fade follow while play is
			// already live, and the intro line plays after the fade.
			introScript = new SEProcess();
			introScript.Type = 1;
			introScript.Add( new SEDelegator (delegate(object o)
			{
                game.GameState = GameState.Cutscene; 
                ((Cell)game).screenCurrent = CellScreens.Help; 
                voicePlaying = true;
			} ) );
			introScript.Add( new SEDelegator(delegate(object o)
			{
                voicePlaying = false;
                // Sets the last voice finish time 5000 ms ahead, holding off further voice lines
                // that early.
                voiceLastFinishTime = SECore.now + 5000;
                game.GameState = GameState.Playing;
                ((Cell)game).screenCurrent = CellScreens.Playing;
                SetDefaultSong();
                // StartGameplay places the first enemies and starts both clocks, so it must run
                // only once per play-through; CS12Played then lets Process begin checking cores.
                StartGameplay();			    
                CS12Played = true;
			} ) );
			introScript.Add( new SEPauser(1000) );
			introScript.Add( fadeOutScript );
			introScript.Add( new SEDelegator(delegate(object o)
			{
				PlayScriptedLine("Voice/Level17/17_intro");
			} ) );

            wallDialogue1 = new SEProcess(); 
            wallDialogue1.Add(new SEPauser(3000));
            wallDialogue1.Add(new SEDelegator(delegate(object o)
            {
                PlayScriptedLine("Voice/Level16/16_info1");
            }));

            wallDialogue2 = new SEProcess(); 
            wallDialogue2.Add(new SEPauser(3000));
            wallDialogue2.Add(new SEDelegator(delegate(object o)
            {
                PlayScriptedLine("Voice/Level17/17_info2");
            }));

            tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS13/CS13_Page01_Panel01");
            tex_02_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS13/CS13_Page02_Panel01");
            tex_03_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS13/CS13_Page03_Panel01");
            tex_03_02 = SECore.contentScratch.Load<Texture2D> ("Textures/Scenes/CS13/CS13_Page03_Panel02");
            tex_04_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS13/CS13_Page04_Panel01");

            start_tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS12/CS12_Page01_Panel01");
            start_tex_01_02 = SECore.contentScratch.Load<Texture2D> ("Textures/Scenes/CS12/CS12_Page01_Panel02");

            // Loads into scratch the voice lines the level plays through PlayScriptedLine: the
            // intro, the wall lines, the encouragement lines and the core-loss lines.
            game.audioManager.LoadSoundScratch("Voice/Level17/17_intro");
			game.audioManager.LoadSoundScratch("Voice/Level16/16_info1");
			game.audioManager.LoadSoundScratch("Voice/Level17/17_info1");
            game.audioManager.LoadSoundScratch("Voice/Level17/17_info2");
            game.audioManager.LoadSoundScratch("Voice/Level17/17_info3");
            game.audioManager.LoadSoundScratch("Voice/Level17/17_info4");
            game.audioManager.LoadSoundScratch("Voice/Level18/18_info4");
            game.audioManager.LoadSoundScratch("Voice/Level18/18_outro");
            game.audioManager.LoadSoundScratch("Voice/Level18/18_outro2");
            game.audioManager.LoadSoundScratch("Voice/Level18/18_intro");
            game.audioManager.LoadSoundScratch("Voice/Global/g_enemyfight_win_01");

			// Each slot's name is kept in both directions: the array is used when naming enemies,
			// and the dictionary maps a name back to its slot.
			for (int i = 0;  i < 16;  ++i)
			{
				jigNames[i] = "Jig" + i;
				jigNamesToIndices.Add(jigNames[i], i);
			}                       
		}
	}

	#region HUD --------------------------------------------
	/// <summary>
	/// Sets the level's HUD thresholds before base.InitializeHUD. Worked values: cancer win 40000 *
	/// 0.05 = 2000, circuit invading 15000 * 0.8 = 12000, seed win 1000 * 0.5 = 500. Of these,
	/// UpdateState reads only cancerThresholdLose.
	/// </summary>
	public override void InitializeHUD()
    {
        hudOrders = CellGame.Resources.Strings.OrdersLev18_16;
        hudCircuitDrivesDynamicMusic = false;

        hudCancerDraw = true;
        hudCancerShowWinning = false;
        hudCancerBeingScored = true;
        cancerThresholdLose = 40000;
        cancerThresholdWin = (int)((float)cancerThresholdLose * 0.05f);
        circuitThresholdLose = 15000;
        circuitThresholdWin = 2500;
        circuitThresholdNearlyGone = 3500;
        circuitThresholdInvading = (int)((float)circuitThresholdLose * 0.8f);
        circuitThresholdOvergrown = 13000;
        circuitThresholdCritical = 14000;

        hudMembraneDraw = false;
        hudMembraneBeingScored = false;

        seedThresholdLose = 1000;
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin = (int)((float)seedThresholdLose * 0.5f);
        seedThresholdLosingRegion = 0;
		hudSeedDraw = true;

        // Start at winning colors
        hudCancerState = GameOfDeath.HUDState.Won;
        hudSeedState = GameOfDeath.HUDState.Won;

        base.InitializeHUD();
    }
    #endregion

    /// <summary>
    /// Resets the cutscene flags so a restart plays CS12 again, grants the three weapons, and
    /// builds the cutscenes. The level is left in the Cutscene state; play resumes only when
    /// introScript runs its second step.
    /// </summary>
    public override void Start(long now)
	{
		base.Start(now);

		CS13Played = false;
		CS12Played = false;

		((Cell)game).hasBuckyfiber = true;
		((Cell)game).hasBullets = true;
		((Cell)game).hasCutter = true;

        hudCancerState = GameOfDeath.HUDState.Won;
        hudSeedState = GameOfDeath.HUDState.Won;

		BuildCutScene();

        game.GameState = GameState.Cutscene;
        ((Cell)game).screenCurrent = CellScreens.Help;

        ((Cell)game).EnemySeedCount = game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, unchecked((int)0xff000000))
                                    + game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, unchecked((int)0xff111111));
	}

    /// <summary>
    /// Left empty so no song starts here; introScript calls SetDefaultSong once play begins.
    /// </summary>
    public override void StartMusic()
    {
    }

	/// <summary>
	/// Queues the opening cutscene; its last step queues introScript.
	/// </summary>
	public override void PlayIntro()
	{
        game.processHost.Add(CS12);
	}

    /// <summary>
    /// Builds CS12 and CS13 on the first call only. On every call it registers CS13's name as
    /// persistent and makes game.black fully opaque.
    /// </summary>
    public void BuildCutScene()
    {
        if (CS12 == null)
        {
            //Start Cutscene
            SEWidgetBox st_page01_panel01 = new SEWidgetBox(this.game.spriteBatch, start_tex_01_01);
            st_page01_panel01.Listeners.Add(game);
            st_page01_panel01.Extent = GetPanelExtentCentered(start_tex_01_01);
            st_page01_panel01.Layer = 1001;

            SEWidgetBox st_page01_panel02 = new SEWidgetBox(game.spriteBatch, start_tex_01_02);
            st_page01_panel02.Listeners.Add(game);
            st_page01_panel02.Extent = GetPanelExtentCentered(start_tex_01_02);
            st_page01_panel02.Layer = 1002;

            // Opening cutscene: two panels fade in and out over the CS12 clip, with a subtitle,
            // then introScript is queued. Its pausers alone add 1000 + 3500 + 3500 = 8000 ms on
            // top of the fades.
            CS12 = new SEProcess();
            CS12.Type = 1;
            CS12.Add(new SEDelegator(delegate(object o)
            {
                game.GameState = GameState.Cutscene;
                ((Cell)game).screenCurrent = CellScreens.CS12;
                voicePlaying = true;
            }));
            CS12.Add(new SEDelegator(delegate(object o)
            {
                game.audioManager.Play("Voice/CS12/CS12");
            }));

            CS12.Add(st_page01_panel01.GetFadeInScript(1000));
            CS12.Add(new SEPauser(1000));
            CS12.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS12A, 4000);
            }));
            CS12.Add(new SEPauser(3500));
            // Panel 2 fades in before panel 1 fades out, so the two cross over.
            CS12.Add(st_page01_panel02.GetFadeInScript(500));
            CS12.Add(st_page01_panel01.GetFadeOutScript(500));
            CS12.Add(new SEPauser(3500));
            CS12.Add(st_page01_panel02.GetFadeOutScript(1000));
            CS12.Add(new SEDelegator(delegate(object o)
            {
                game.processHost.Add(introScript);
            }));
        }
        if (CS13 == null)
        {
            // First outro stage. playLine and timeOutProcess end each other: the clip finishing
            // ends the timer, and the 7000 ms timer ending ends the wait for the clip, so this
            // stage never waits past the timeout.
            SEProcess playWin1_0 = new SEProcess();
            playWin1_0.Processor = new SEProcessSynchronizerStatic();

            SEProcess playLine = new SEProcess();
            SEProcess timeOutProcess = new SEProcess();
            playLine.Add(new SEDelegator(delegate(object o)
            {
                // Stops the current computer voice script before the outro line so the two do not
                // overlap.
                voicePlaying = false;
                computerScript.End();
            }));
            playLine.Add(new SEPauser(100));
            playLine.Add(new SEDelegator(delegate(object o)
            {
                game.audioManager.PlayAndWatch("Voice/Level18/18_outro");
            }));
            // Waits for the audio manager to report that this clip has stopped.
            playLine.Add(new SEPauser(game.audioManager, "SoundStopped", new object[] { "Voice/Level18/18_outro" }));
            playLine.Add(new SEDelegator(delegate(object o)
            {
                timeOutProcess.End();
            }));

            timeOutProcess.Add(new SEPauser(7000));
            timeOutProcess.Add(new SEDelegator(delegate(object o)
            {
                playLine.End();
            }));

            playWin1_0.Add(playLine);
            playWin1_0.Add(timeOutProcess);

            // Second outro stage, the same pattern for the second outro clip.
            SEProcess playWin1_1 = new SEProcess();
            playWin1_1.Processor = new SEProcessSynchronizerStatic();

            SEProcess playLine2 = new SEProcess();
            SEProcess timeOutProcess2 = new SEProcess();
            playLine2.Add(new SEDelegator(delegate(object o)
            {
                voicePlaying = false;
                computerScript.End();
            }));
            playLine2.Add(new SEPauser(100));
            playLine2.Add(new SEDelegator(delegate(object o)
            {
                game.audioManager.PlayAndWatch("Voice/Level18/18_outro2");
            }));
            playLine2.Add(new SEPauser(game.audioManager, "SoundStopped", new object[] { "Voice/Level18/18_outro2" }));
            playLine2.Add(new SEDelegator(delegate(object o)
            {
                timeOutProcess2.End();
            }));

            timeOutProcess2.Add(new SEPauser(7000));
            timeOutProcess2.Add(new SEDelegator(delegate(object o)
            {
                playLine2.End();
            }));

            playWin1_1.Add(playLine2);
            playWin1_1.Add(timeOutProcess2);


            // Lays out the two halves of page 3 side by side, starting at the left edge of the
            // combined scaled image centred on the screen. For example, with scale 0.5 and widths
            // 800 and 400: imageWidth 1200, scaledWidth 600, left = screenCenter.X - 300, and
            // split = drawRect.X + 400.
            int imageHeight = tex_03_01.Height;
            int imageWidth = tex_03_01.Width + tex_03_02.Width;
            int scaledWidth = (int)(scale * imageWidth);
            int bottomMembraneY = drawRect.Y + drawRect.Height;


            int left = screenCenter.X - scaledWidth / 2;
            int right = drawRect.X + drawRect.Width;
            int split = drawRect.X + (int)(tex_03_01.Width * scale);


            SEWidgetBox page01_panel01 = new SEWidgetBox(this.game.spriteBatch, tex_01_01);
            page01_panel01.Listeners.Add( game );
            page01_panel01.Layer = 1001;
            page01_panel01.Extent = GetPanelExtentCentered(tex_01_01);

            SEWidgetBox page02_panel01 = new SEWidgetBox(this.game.spriteBatch, tex_02_01);
            page02_panel01.Listeners.Add( game );
            page02_panel01.Layer = 1002;
            page02_panel01.Extent = GetPanelExtentCentered(tex_02_01);

            SEWidgetBox page03_panel01 = new SEWidgetBox(this.game.spriteBatch, tex_03_01);
            page03_panel01.Listeners.Add( game );
            page03_panel01.Layer = 1003;
            // Panel 1 runs from left to split and panel 2 from split to the right edge of
            // drawRect. Both span drawRect's full height.
            page03_panel01.Extent = new Rectangle(left, drawRect.Y, split - left, bottomMembraneY - drawRect.Y);

            SEWidgetBox page03_panel02 = new SEWidgetBox(this.game.spriteBatch, tex_03_02);
            page03_panel02.Listeners.Add( game );
            page03_panel02.Layer = 1004;
            page03_panel02.Extent = new Rectangle(split, drawRect.Y, right - split, bottomMembraneY - drawRect.Y);

            SEWidgetBox page04_panel01 = new SEWidgetBox(this.game.spriteBatch, tex_04_01);
            page04_panel01.Listeners.Add(game);
            page04_panel01.Extent = GetPanelExtentCentered(tex_04_01);
            page04_panel01.Layer = 1005;

            // Crop window as fractions of the page 4 texture: it starts 12% across and 25% down
            // and covers 40% by 40%. A 1000 by 800 texture gives (120, 200, 400, 320).
            Rectangle finalCrop = new Rectangle((int)(tex_04_01.Width * 0.12f), (int)(tex_04_01.Height * 0.25f), (int)(tex_04_01.Width * 0.4f), (int)(tex_04_01.Height * 0.4f));
            // Tweens the crop from the whole texture down to finalCrop over 12000 ms, narrowing
            // the visible part of page 4.
            SETweenerRect finalFocusTweener = new SETweenerCrop(page04_panel01);
            SEFunctionLineRect finalFocusFunction = new SEFunctionLineRect();
            finalFocusFunction.Start = new Rectangle(0, 0, tex_04_01.Width, tex_04_01.Height);
            finalFocusFunction.End = finalCrop;
            finalFocusTweener.Path = finalFocusFunction;
            finalFocusTweener.Duration = 12000;

            // Groups the two page 3 fade-outs under the same synchronizer processor the outro
            // stages use.
            SEProcess fadeCancer = new SEProcess();
            fadeCancer.Processor = new SEProcessSynchronizerStatic();
            fadeCancer.Add( page03_panel01.GetFadeOutScript(1000) );
            fadeCancer.Add( page03_panel02.GetFadeOutScript(1000) );

            // Groups the crop tween with the page 4 fade sequence. Both last 12000 ms: the tween
            // directly, and the sequence as 1000 + 7000 + 4000.
            SEProcess treasureRoutine = new SEProcess();
            treasureRoutine.Processor = new SEProcessSynchronizerStatic();
            SEProcess fadeInShowTime = new SEProcess();
            fadeInShowTime.Add( page04_panel01.GetFadeInScript(1000) );
            fadeInShowTime.Add( new SEPauser(7000) );
            fadeInShowTime.Add( page04_panel01.GetFadeOutScript(4000) );
            treasureRoutine.Add( finalFocusTweener );
            treasureRoutine.Add( fadeInShowTime );

            SEProcess fadeToBlack = game.black.GetFadeInScript(3000);

            game.PersistentProcesses.Add(fadeToBlack.Name);

            // Closing cutscene. It fades to black with the state still Playing, swaps the screen
            // and music, and after 4 s enters the Cutscene state, ends the remaining
            // non-persistent processes and stops all audio. It then plays both outro stages, hides
            // the HUD meters, runs the comic panels with the CS13 clip and subtitles, and starts
            // the credits.
            CS13 = new SEProcess();
            CS13.Type = 1;
            CS13.Add(new SEDelegator(delegate(object o)
            {
                game.GameState = GameState.Playing;
            }));
            CS13.Add(game.black.GetFadeInScript(3000));
            CS13.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).screenCurrent = CellScreens.CS13;
                // Drops any queued computer line and marks the voice as done, so no pending line
                // plays over the ending.
                computerVoiceLineQueued = null;
                VoiceDone();
                ((Cell)game).SetSongTarget("PulseLoopLight", 5000);
            }));
            CS13.Add(new SEPauser(4000));

            CS13.Add(new SEDelegator(delegate(object o)
            {
                game.GameState = GameState.Cutscene;
                // CS13 survives this call because its name is in game.PersistentProcesses, added
                // at the end of this method.
                game.EndUnnecessaryProcesses();
                game.audioManager.StopAll();
            }));
            CS13.Add(new SEPauser(500));
            // Sets the song target again after StopAll, this time with a 3000 ms fade.
            CS13.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).SetSongTarget("PulseLoopLight", 3000);
            }));
            CS13.Add(new SEPauser(1500));

            CS13.Add(playWin1_0);
            CS13.Add(new SEPauser(1000));
            CS13.Add(playWin1_1);
            CS13.Add(new SEPauser(2000));
            CS13.Add(new SEDelegator(delegate(object o)
            {
                // Hides the three HUD meters before the comic panels appear.
                hudCancerDraw = false;
                hudSeedDraw = false;
                hudMembraneDraw = false;
            }));
            CS13.Add(new SEPauser(1000));
            CS13.Add(new SEDelegator(delegate(object o)
            {
                game.audioManager.Play("Voice/CS13/CS13");
            }));
            CS13.Add(page01_panel01.GetFadeInScript(1000));
            CS13.Add(new SEPauser(9500));
            CS13.Add(page02_panel01.GetFadeInScript(1000));
            CS13.Add(page01_panel01.GetFadeOutScript(1000));
            CS13.Add(new SEPauser(2000));
            CS13.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS13A, 5000);
            }));
            CS13.Add(new SEPauser(7000));
            CS13.Add(page02_panel01.GetFadeOutScript(500));
            CS13.Add(page03_panel01.GetFadeInScript(500));
            CS13.Add(new SEPauser(3000));
            CS13.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).SetSongTarget("PulseLoopLoud", 20000);
            }));
            // The song target change just above fades toward the loud loop over 20000 ms, while
            // the second half of page 3 fades in.
            CS13.Add(page03_panel02.GetFadeInScript(2000));
            CS13.Add(new SEPauser(4000));
            CS13.Add(fadeCancer);
            CS13.Add(new SEDelegator(delegate(object o)
            {
                ((Cell)game).ShowSubtitle(CellGame.Resources.Strings.CS13B, 4000);
            }));
            CS13.Add(treasureRoutine);
            CS13.Add(new SEPauser(4000));
            CS13.Add(new SEDelegator(delegate(object o)
            {
                // Hands off to the credits process; nothing after this step is added to CS13.
                game.processHost.Add(((Cell)game).showCreditsFromBlack);
            }));
        }

        game.PersistentProcesses.Add(CS13.Name);
        // Starts fully black; introScript's fade-out reveals the board.
        game.black.Alpha = 255;
    }

    /// <summary>
    /// Builds both clocks fresh on each BuildLevel. The jig clock waits 10000 ms, sends
    /// RespawnJigs, waits 2000 ms more and sends RespawnWalls; the encouragement clock waits 10000
    /// ms and sends Encouragement. Their message handlers reset the waits and re-add them.
    /// </summary>
    public void BuildScripts()
    {
        respawnPauser = new SEPauser(10000);
        respawnJigsScript = new SEProcess();
        respawnJigsScript.Add(respawnPauser);
        respawnJigsScript.Add(new SEMessageSender(this, "RespawnJigs"));
        respawnJigsScript.Add(new SEPauser(2000));
        respawnJigsScript.Add(new SEMessageSender(this, "RespawnWalls"));

        encouragementPauser = new SEPauser(10000);
        encouragementClock = new SEProcess();
        encouragementClock.Add(encouragementPauser);
        encouragementClock.Add(new SEMessageSender(this, "Encouragement"));
    }

    /// <summary>
    /// Lays out the board: lighting and skybox, the clocks, sixteen cores with wires, the wall
    /// boxes, and (first time only) the eight pulsars. LoadScreenMove reports progress from 0.30 to
    /// 1.
    /// </summary>
    public override void BuildLevel()
	{
		coreCount = 16;
		game.skybox = new SESkyBox(game.Content, "skyboxes\\Brain");

        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0f, 0.03f, 0.06f, 1);
        ambientThrobColor =  new Vector3(0.05f, 0.1f, 0.2f);
        whiteThrobColor = new Vector3(0.1f, 0.1f, 0.1f);
		
		((Cell)game).LoadScreenMove(0.30f);

		BuildScripts();

		#region CORES ------------

		// The board midpoint, by integer division; a 100-cell board gives (50, 50, 50).
		int[] BoardSize = game.BoardSize;
		center = new GDVector3Int( (int)BoardSize[0]/2, (int)BoardSize[1]/2, (int)BoardSize[2]/2);

		// Clears the destroyed flags and the check cursor so a rebuilt level starts with all
		// sixteen cores standing.
		for (int i = 0;  i < 16;  ++i)
			coreDestroyed[i] = false;

		coreToBeChecked = 0;


		// Wall slab of 9 by 45 by 2 cells. The int array only sizes the brush; each of its cells
		// is then set to a Seed cell with fixed state, modifier and colour.
		int halfWallSize = halfWallSizeShort;
		int[,,] cellsWall = new int[halfWallSize*2+1,halfWallSizeLong*2+1,2];
		GDBrushData dataWall = new GDBrushData( cellsWall );
		wallBrush = new GDBrushModel( dataWall );
		for (int px = 0;  px < cellsWall.GetLength(0);  ++px)
		{
			for (int py = 0;  py < cellsWall.GetLength(1);  ++py)
			{
				for (int pz = 0;  pz < cellsWall.GetLength(2);  ++pz)
				{
					wallBrush.BrushData.fastCells[px][py][pz].cellType = (int)CellTypes.Seed;
					wallBrush.BrushData.fastCells[px][py][pz].cellState = unchecked((int)0x90ffffff);
					wallBrush.BrushData.fastCells[px][py][pz].cellModifier = unchecked((int)0x08ff0088);
					wallBrush.BrushData.fastCells[px][py][pz].voxel.color = unchecked((int)0x90ffffff);
				}
			}
		}
		// Lets RespawnAWall rotate the slab for the side walls.
		wallBrush.OrientationEnabled = true;
		
		int sizeX = coreSize;
		int sizeY = coreSize;
		int sizeZ = coreSize;
		
		// Core brush of 15 cubed, cleared to Null both in the source array and in every brush cell
		// before the shape is carved.
		int[,,] cells = new int[sizeX, sizeY, sizeZ];
		
		for (int px = 0; px < sizeX; px++) 
			for(int py = 0; py < sizeY; py++)
				for(int pz = 0; pz < sizeZ; pz++)
				{
                    cells[px, py, pz] = (int)CellTypes.Null;
				}
		
		GDBrushData data = new GDBrushData( cells );
		coreBrush = new GDBrushModel( data ); 
		
        for (int px = 0; px < sizeX; px++)
            for (int py = 0; py < sizeY; py++)
                for (int pz = 0; pz < sizeZ; pz++)
                {
                    coreBrush.BrushData.fastCells[px][py][pz].cellType = (int)CellTypes.Null;
                    coreBrush.BrushData.fastCells[px][py][pz].cellState = (int)CellStates.Null;
                    coreBrush.BrushData.fastCells[px][py][pz].cellModifier = (int)CellStates.Null;
                }

        GDDelegateCoordinate filler0 = delegate(GDVector3Int pos)
        {
            GDCell cell = coreBrush.BrushData.fastCells[pos.X][pos.Y][pos.Z];
            // Core body cells are Circuit (0x400). This is the type CheckCores counts to tell whether a
            // core still stands.
            cell.cellType = (int)CellTypes.Circuit;
            cell.cellState = (int)CircuitStates.Structure;
            cell.cellModifier = (int)CellStates.Null;
            cell.voxel.color = unchecked((int)0x08ff0088);
        };
        GDDelegateCoordinate filler1 = delegate(GDVector3Int pos)
        {
            GDCell cell = coreBrush.BrushData.fastCells[pos.X][pos.Y][pos.Z];
            cell.cellType = (int)CellTypes.Circuit;
            cell.cellState = (int)CircuitStates.Normal;
            cell.cellModifier = (int)CellStates.Null;
            cell.voxel.color = unchecked((int)0x40ff0000);
        };
        // Clears a cell completely; used below to cut the notch out of the body.
        GDDelegateCoordinate remover = delegate(GDVector3Int pos)
        {
            GDCell cell = coreBrush.BrushData.fastCells[pos.X][pos.Y][pos.Z];
            cell.cellType = (int)CellTypes.Null;
            cell.cellState = (int)CellTypes.Null;
            cell.cellModifier = (int)CellTypes.Null;
            cell.voxel.color = (int)CellStates.Null;
        };

        // These boxes carve the core shape inside the 15-cell brush. The first three fill the
        // body, the remover cuts a notch in the bottom, and the filler1 lines run Normal-state
        // strips through the middle.
        GDUtils.FillBox(filler0, new GDVector3Int(0, 2, 1), new GDVector3Int(14, 10, 13));
        GDUtils.FillBox(filler0, new GDVector3Int(0, 11, 1), new GDVector3Int(3, 12, 13));
        GDUtils.FillBox(filler0, new GDVector3Int(5, 11, 4), new GDVector3Int(9, 14, 10));
        GDUtils.FillBox(remover, new GDVector3Int(7, 0, 1), new GDVector3Int(12, 2, 13));
        GDUtils.FillBox(filler1, new GDVector3Int(2, 5, 7), new GDVector3Int(13, 5, 7));
        GDUtils.FillBox(filler1, new GDVector3Int(2, 5, 7), new GDVector3Int(2, 11, 7));
        GDUtils.FillBox(filler1, new GDVector3Int(7, 5, 7), new GDVector3Int(7, 14, 7));

		((Cell)game).LoadScreenMove(0.40f);

		// Lets each DrawCore call rotate the same brush.
		coreBrush.OrientationEnabled = true;
		
		// Orientation pairs for each side of the grid. The lower row uses the named GDUtils
		// orientations; the upper row uses a custom pair whose second vector is (0, -1, 0).
		Vector3[] o1 = GDUtils.Orientations[GDDirection.Front], o2 = new Vector3[]{new Vector3(0,0,-1),new Vector3(0,-1,0)};
		Vector3[] o3 = GDUtils.Orientations[GDDirection.Back], o4 = new Vector3[]{new Vector3(0,0,1),new Vector3(0,-1,0)};
        Vector3[] o5 = GDUtils.Orientations[GDDirection.Left], o6 = new Vector3[] { new Vector3(1, 0, 0), new Vector3(0, -1, 0) };
        Vector3[] o7 = GDUtils.Orientations[GDDirection.Right], o8 = new Vector3[] { new Vector3(-1, 0, 0), new Vector3(0, -1, 0) };
		
		// Low corner of the core grid. With centre (50, 50, 50) and spacing 17 it is (33, 50 - 8,
		// 33) = (33, 42, 33), since 17/2 is 8 in integer division.
		this.gridStart = new GDVector3Int(center.X - gridSpacing, center.Y - gridSpacing/2, center.Z - gridSpacing);
		
		// Anchors sit (int)(17 * 1.3) = 22 cells out from each core; the fraction is dropped.
		float wallScale = 1.3f;
		
		// Cores occupy the eight outer cells of a 3 by 3 ring in X and Z, two rows high in Y. The
		// middle column stays empty. Even ids are on the lower row and odd ids on the upper row.
		// Ids 0 to 5 face front, 6 and 7 left, 8 and 9 right, and 10 to 15 back. Each anchor is
		// pushed outward along the face's normal.
		int id = 0;
		GDVector3Int current = gridStart;
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));		
		DrawCore(current, o1);
		DrawWire(id);

		id = 1;
		current = new GDVector3Int(gridStart.X, gridStart.Y + gridSpacing, gridStart.Z);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o2);
		DrawWire(id);

		id = 2;
		current = new GDVector3Int(gridStart.X + gridSpacing, gridStart.Y, gridStart.Z);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));
		DrawCore(current, o1);
		DrawWire(id);

		id = 3;
		current = new GDVector3Int(gridStart.X + gridSpacing, gridStart.Y + gridSpacing, gridStart.Z);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o2);
		DrawWire(id);

		((Cell)game).LoadScreenMove(0.5f);

		id = 4;
		current = new GDVector3Int(gridStart.X + gridSpacing*2, gridStart.Y, gridStart.Z);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o1);
		DrawWire(id);

		id = 5;
		current = new GDVector3Int(gridStart.X + gridSpacing*2, gridStart.Y + gridSpacing, gridStart.Z);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o2);
		DrawWire(id);

		id = 6;
		current = new GDVector3Int(gridStart.X, gridStart.Y, gridStart.Z + gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int((int)(gridSpacing * wallScale), 0, 0);	
		DrawCore(current, o5);
		DrawWire(id);

		((Cell)game).LoadScreenMove(0.6f);

		id = 7;
		current = new GDVector3Int(gridStart.X, gridStart.Y + gridSpacing, gridStart.Z + gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current - new GDVector3Int((int)(gridSpacing * wallScale), 0, 0);	
		DrawCore(current, o6);
		DrawWire(id);

		id = 8;
		current = new GDVector3Int(gridStart.X + 2*gridSpacing, gridStart.Y, gridStart.Z + gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int((int)(gridSpacing * wallScale), 0, 0);	
		DrawCore(current, o7);
		DrawWire(id);

		id = 9;
		current = new GDVector3Int(gridStart.X + 2*gridSpacing, gridStart.Y + gridSpacing, gridStart.Z + gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int((int)(gridSpacing * wallScale), 0, 0);	
		DrawCore(current, o8);
		DrawWire(id);

		((Cell)game).LoadScreenMove(0.7f);

		id = 10;
		current = new GDVector3Int(gridStart.X, gridStart.Y, gridStart.Z + 2*gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));
		DrawCore(current, o3);
		DrawWire(id);

		id = 11;
		current = new GDVector3Int(gridStart.X, gridStart.Y + gridSpacing, gridStart.Z + 2*gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o4);
		DrawWire(id);

		id = 12;
		current = new GDVector3Int(gridStart.X + gridSpacing, gridStart.Y, gridStart.Z + 2*gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o3);
		DrawWire(id);

		((Cell)game).LoadScreenMove(0.8f);

		id = 13;
		current = new GDVector3Int(gridStart.X + gridSpacing, gridStart.Y + gridSpacing, gridStart.Z + 2*gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o4);
		DrawWire(id);

		id = 14;
		current = new GDVector3Int(gridStart.X + 2*gridSpacing, gridStart.Y, gridStart.Z + 2*gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o3);
		DrawWire(id);

		id = 15;
		current = new GDVector3Int(gridStart.X + 2*gridSpacing, gridStart.Y + gridSpacing, gridStart.Z + 2*gridSpacing);
		this.gridCenters[id] = current;
		this.wallAttachments[id] = current + new GDVector3Int(0, 0, (int)(gridSpacing * wallScale));	
		DrawCore(current, o4);
		DrawWire(id); 

		((Cell)game).LoadScreenMove(0.9f);

		#endregion --------------------- CORES

		#region BATTLE -----------------
		// Each wall is centred between the anchors of its lower and upper core, so it spans the
		// gap between the two rows. Walls 0 to 2 (front) and 5 to 7 (back) lie across X: 4 cells
		// each way in X, 22 each way in Y and one step in Z. Walls 3 (left) and 4 (right) swap the
		// roles of X and Z.
		for (int i = 0;  i < 3;  ++i)
		{
			this.wallCenters[i] = (wallAttachments[2*i] + wallAttachments[2*i+1])/2f;
			this.wallStarts[i] = wallCenters[i] - new GDVector3Int(halfWallSizeShort, halfWallSizeLong, 0);
			this.wallEnds[i] = wallCenters[i] + new GDVector3Int(halfWallSizeShort, halfWallSizeLong, 1);
		}
		wallCenters[3] = (wallAttachments[6] + wallAttachments[7])/2f;
		this.wallStarts[3] = wallCenters[3] - new GDVector3Int(0, halfWallSizeLong, halfWallSizeShort);
		this.wallEnds[3] = wallCenters[3] + new GDVector3Int(1, halfWallSizeLong, halfWallSizeShort);

		wallCenters[4] = (wallAttachments[8] + wallAttachments[9])/2f;
		this.wallStarts[4] = wallCenters[4] - new GDVector3Int(0, halfWallSizeLong, halfWallSizeShort);
		this.wallEnds[4] = wallCenters[4] + new GDVector3Int(1, halfWallSizeLong, halfWallSizeShort);

		for (int i = 5;  i < 8;  ++i)
		{
			this.wallCenters[i] = (wallAttachments[2*i] + wallAttachments[2*i+1])/2f;
			this.wallStarts[i] = wallCenters[i] - new GDVector3Int(halfWallSizeShort, halfWallSizeLong, 0);
			this.wallEnds[i] = wallCenters[i] + new GDVector3Int(halfWallSizeShort, halfWallSizeLong, 1);
		}

		// The two starting walls are written straight into the game model as Circuit Structure
		// cells. Walls added later by RespawnAWall are Seed cells from wallBrush.
		GDDelegateCoordinate wallFiller = delegate(GDVector3Int pos)
		{
			GDCell cell = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells[pos.X][pos.Y][pos.Z];
			cell.cellType = (int)CellTypes.Circuit;
			cell.cellState = (int)CircuitStates.Structure;
			cell.cellModifier = (int)CellStates.Null;
            cell.voxel.color = unchecked((int)0x08ff0088);
		};
		GDUtils.FillBox(wallFiller, wallStarts[2], wallEnds[2]);
		GDUtils.FillBox(wallFiller, wallStarts[3], wallEnds[3]);

		// Pulsars and their launch scripts are made only on the first build. pulsar and pos are
		// declared inside the loop so each delegate captures its own pair; capturing the shared
		// loop variable i would leave every delegate reading 8. pos keeps the wall centre from
		// that first build.
		if (pulsars[0] == null)
		{
			for (int i = 0;  i < 8;  ++i)
			{
				pulsars[i] = CreatePulsar(i);

				pulsarLaunchScripts[i] = new SEProcess();
				pulsarLaunchScripts[i].Add(new SEPauser(2000));
				GDPulsar pulsar = pulsars[i];
				GDVector3Int pos = wallCenters[i];
				pulsarLaunchScripts[i].Add(new SEDelegator(delegate(object o)
				{
					pulsar.collider.Position = (Vector3) pos;
					pulsar.Show();
				}));
			}
		}
		((Cell)game).LoadScreenMove(1f);

		#endregion ----------------------
	}

    /// <summary>
    /// Stamps the core brush at the given position and orientation straight into the game model,
    /// copying its cells and clipping to the reaction area.
    /// </summary>
    public void DrawCore(GDVector3Int gridCurrent, Vector3[] orientation)
    {
        coreBrush.Position = (Vector3)gridCurrent;
        coreBrush.Orientation = orientation;
        game.gameReactor.model.CompositeBrushImmediateNoCheck(coreBrush, GDUtils.cellChangeListAll, GDRenderOperation.Copy, false, (GDVector3Int)GDUtils.gameReactor.reactor.ReactionAreaStart, (GDVector3Int)GDUtils.gameReactor.reactor.ReactionAreaEnd);
    }

    /// <summary>
    /// Starts the battle: queues both clocks, marks every jig, wall and blast slot as needed, then
    /// pre-places walls 2 and 3 with their pulsars and six jigs. It fills the jig settings used by
    /// every later respawn and calls InsulateCircuits.
    /// </summary>
    public void StartGameplay() 
    {
        game.processHost.Add(respawnJigsScript);
        game.processHost.Add(encouragementClock);

        for (int i = 0; i < 16; i++)
            needJig[i] = true;
        for (int i = 0; i < 8; i++)
            needWall[i] = true;
        for (int i = 0; i < 8; i++)
            needCthulu[i] = true;

		#region BATTLE -----------------
		// Walls 2 and 3 already exist from BuildLevel, so their pulsars are shown at once instead
		// of through the 2000 ms launch script.
		needWall[2] = false; needCthulu[2] = false;
		needJig[4] = false;  needJig[5] = false;
		pulsars[2].collider.Position = (Vector3) wallCenters[2];
		pulsars[2].Show();

		needWall[3] = false; needCthulu[3] = false;
		needJig[6] = false;  needJig[7] = false;
		pulsars[3].collider.Position = (Vector3) wallCenters[3];
		pulsars[3].Show();


		// Jigs 10 and 13 are also placed at the start, though their walls are not yet built;
		// needJig[5] is already false.
		needJig[5] = false;
		needJig[10] = false;
		needJig[13] = false;


		// Settings shared by every jig: spikes 40% and 60% along the wires, and length
		// halfWallSizeShort + 1 = 5.
		EnemyNaniteJigArgs baseArgs;
		baseArgs = new EnemyNaniteJigArgs();
		baseArgs.spikeOnWire1Location = 0.4f;
		baseArgs.spikeOnWire2Location = 0.6f;
		baseArgs.jigLength = halfWallSizeShort + 1;

		// Each wall has two jig slots. The even slot starts at the reaction area floor heading +Y
		// and turns 2 cells below the wall. The odd slot starts at the ceiling heading -Y and
		// turns 2 cells above it. Front walls place them one cell toward -Z, back walls one cell
		// toward +Z.
		jigArgs[0] = baseArgs;
		jigArgs[0].startPos = new Vector3(wallCenters[0].X, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[0].Z - 1);
		jigArgs[0].startOrientation = new Vector3(0,1,0);
		jigArgs[0].turnPosition = new Vector3(wallCenters[0].X, wallStarts[0].Y-2, wallCenters[0].Z - 1);
		jigArgs[0].turnOrientation = new Vector3(1,0,0);
		jigArgs[0].spikeOnWire1Direction = GDDirection.Right;
		jigArgs[0].spikeOnWire2Direction = GDDirection.Right;
		jigArgs[1] = baseArgs;
		jigArgs[1].startPos = new Vector3(wallCenters[0].X, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[0].Z - 1);
		jigArgs[1].startOrientation = new Vector3(0,-1,0);
		jigArgs[1].turnPosition = new Vector3(wallCenters[0].X, wallEnds[0].Y+2, wallCenters[0].Z - 1);
		jigArgs[1].turnOrientation = new Vector3(-1,0,0);
		jigArgs[1].spikeOnWire1Direction = GDDirection.Left;
		jigArgs[1].spikeOnWire2Direction = GDDirection.Left;

		jigArgs[2] = baseArgs;
		jigArgs[2].startPos = new Vector3(wallCenters[1].X, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[1].Z - 1);
		jigArgs[2].startOrientation = new Vector3(0,1,0);
		jigArgs[2].turnPosition = new Vector3(wallCenters[1].X, wallStarts[1].Y-2, wallCenters[1].Z - 1);
		jigArgs[2].turnOrientation = new Vector3(1,0,0);
		jigArgs[2].spikeOnWire1Direction = GDDirection.Right;
		jigArgs[2].spikeOnWire2Direction = GDDirection.Right;
		jigArgs[3] = baseArgs;
		jigArgs[3].startPos = new Vector3(wallCenters[1].X, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[1].Z - 1);
		jigArgs[3].startOrientation = new Vector3(0,-1,0);
		jigArgs[3].turnPosition = new Vector3(wallCenters[1].X, wallEnds[1].Y+2, wallCenters[1].Z - 1);
		jigArgs[3].turnOrientation = new Vector3(-1,0,0);
		jigArgs[3].spikeOnWire1Direction = GDDirection.Left;
		jigArgs[3].spikeOnWire2Direction = GDDirection.Left;

		jigArgs[4] = baseArgs;
		jigArgs[4].startPos = new Vector3(wallCenters[2].X, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[2].Z - 1);
		jigArgs[4].startOrientation = new Vector3(0,1,0);
		jigArgs[4].turnPosition = new Vector3(wallCenters[2].X, wallStarts[2].Y-2, wallCenters[2].Z - 1);
		jigArgs[4].turnOrientation = new Vector3(1,0,0);
		jigArgs[4].spikeOnWire1Direction = GDDirection.Right;
		jigArgs[4].spikeOnWire2Direction = GDDirection.Right;
		jigArgs[5] = baseArgs;
		jigArgs[5].startPos = new Vector3(wallCenters[2].X, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[2].Z - 1);
		jigArgs[5].startOrientation = new Vector3(0,-1,0);
		jigArgs[5].turnPosition = new Vector3(wallCenters[2].X, wallEnds[2].Y+2, wallCenters[2].Z - 1);
		jigArgs[5].turnOrientation = new Vector3(-1,0,0);
		jigArgs[5].spikeOnWire1Direction = GDDirection.Left;
		jigArgs[5].spikeOnWire2Direction = GDDirection.Left;

		jigArgs[6] = baseArgs;
		// Walls 3 and 4 are thin along X, so their jigs sit one cell off in X, not Z, and spike
		// along Front/Back.
		jigArgs[6].startPos = new Vector3(wallCenters[3].X - 1, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[3].Z);
		jigArgs[6].startOrientation = new Vector3(0,1,0);
		jigArgs[6].turnPosition = new Vector3(wallCenters[3].X - 1, wallStarts[3].Y-2, wallCenters[3].Z);
		jigArgs[6].turnOrientation = new Vector3(0,0,1);
		jigArgs[6].spikeOnWire1Direction = GDDirection.Front;
		jigArgs[6].spikeOnWire2Direction = GDDirection.Front;
		jigArgs[7] = baseArgs;
		jigArgs[7].startPos = new Vector3(wallCenters[3].X - 1, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[3].Z);
		jigArgs[7].startOrientation = new Vector3(0,-1,0);
		jigArgs[7].turnPosition = new Vector3(wallCenters[3].X - 1, wallEnds[3].Y+2, wallCenters[3].Z);
		jigArgs[7].turnOrientation = new Vector3(0,0,-1);
		jigArgs[7].spikeOnWire1Direction = GDDirection.Back;
		jigArgs[7].spikeOnWire2Direction = GDDirection.Back;

		// Slots 8 and 9 take their starting values from 7 and 6; every placement and direction
		// field is then overwritten for wall 4, one cell toward +X.
		jigArgs[8] = jigArgs[7];
		jigArgs[9] = jigArgs[6];

		jigArgs[8].startPos = new Vector3(wallCenters[4].X + 1, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[4].Z);
		jigArgs[8].startOrientation = new Vector3(0,1,0);
		jigArgs[8].turnPosition = new Vector3(wallCenters[4].X + 1, wallStarts[4].Y-2, wallCenters[4].Z);
		jigArgs[8].turnOrientation = new Vector3(0,0,1);
		jigArgs[8].spikeOnWire1Direction = GDDirection.Back;
		jigArgs[8].spikeOnWire2Direction = GDDirection.Back;
		jigArgs[9].startPos = new Vector3(wallCenters[4].X + 1, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[4].Z);
		jigArgs[9].startOrientation = new Vector3(0,-1,0);
		jigArgs[9].turnPosition = new Vector3(wallCenters[4].X + 1, wallEnds[4].Y+2, wallCenters[4].Z);
		jigArgs[9].turnOrientation = new Vector3(0,0,-1);
		jigArgs[9].spikeOnWire1Direction = GDDirection.Front;
		jigArgs[9].spikeOnWire2Direction = GDDirection.Front;

		jigArgs[10] = baseArgs;
		jigArgs[10].startPos = new Vector3(wallCenters[5].X, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[5].Z + 1);
		jigArgs[10].startOrientation = new Vector3(0,1,0);
		jigArgs[10].turnPosition = new Vector3(wallCenters[5].X, wallStarts[5].Y-2, wallCenters[5].Z + 1);
		jigArgs[10].turnOrientation = new Vector3(1,0,0);
		jigArgs[10].spikeOnWire1Direction = GDDirection.Right;
		jigArgs[10].spikeOnWire2Direction = GDDirection.Right;
		jigArgs[11] = baseArgs;
		jigArgs[11].startPos = new Vector3(wallCenters[5].X, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[5].Z + 1);
		jigArgs[11].startOrientation = new Vector3(0,-1,0);
		jigArgs[11].turnPosition = new Vector3(wallCenters[5].X, wallEnds[5].Y+2, wallCenters[5].Z + 1);
		jigArgs[11].turnOrientation = new Vector3(-1,0,0);
		jigArgs[11].spikeOnWire1Direction = GDDirection.Left;
		jigArgs[11].spikeOnWire2Direction = GDDirection.Left;

		jigArgs[12] = baseArgs;
		jigArgs[12].startPos = new Vector3(wallCenters[6].X, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[6].Z + 1);
		jigArgs[12].startOrientation = new Vector3(0,1,0);
		jigArgs[12].turnPosition = new Vector3(wallCenters[6].X, wallStarts[6].Y-2, wallCenters[6].Z + 1);
		jigArgs[12].turnOrientation = new Vector3(1,0,0);
		jigArgs[12].spikeOnWire1Direction = GDDirection.Right;
		jigArgs[12].spikeOnWire2Direction = GDDirection.Right;
		jigArgs[13] = baseArgs;
		jigArgs[13].startPos = new Vector3(wallCenters[6].X, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[6].Z + 1);
		jigArgs[13].startOrientation = new Vector3(0,-1,0);
		jigArgs[13].turnPosition = new Vector3(wallCenters[6].X, wallEnds[6].Y+2, wallCenters[6].Z + 1);
		jigArgs[13].turnOrientation = new Vector3(-1,0,0);
		jigArgs[13].spikeOnWire1Direction = GDDirection.Left;
		jigArgs[13].spikeOnWire2Direction = GDDirection.Left;

		jigArgs[14] = baseArgs;
		jigArgs[14].startPos = new Vector3(wallCenters[7].X, game.gameReactor.reactor.ReactionAreaStart.Y, wallCenters[7].Z + 1);
		jigArgs[14].startOrientation = new Vector3(0,1,0);
		jigArgs[14].turnPosition = new Vector3(wallCenters[7].X, wallStarts[7].Y-2, wallCenters[7].Z + 1);
		jigArgs[14].turnOrientation = new Vector3(1,0,0);
		jigArgs[14].spikeOnWire1Direction = GDDirection.Right;
		jigArgs[14].spikeOnWire2Direction = GDDirection.Right;
		jigArgs[15] = baseArgs;
		jigArgs[15].startPos = new Vector3(wallCenters[7].X, game.gameReactor.reactor.ReactionAreaEnd.Y, wallCenters[7].Z + 1);
		jigArgs[15].startOrientation = new Vector3(0,-1,0);
		jigArgs[15].turnPosition = new Vector3(wallCenters[7].X, wallEnds[7].Y+2, wallCenters[7].Z + 1);
		jigArgs[15].turnOrientation = new Vector3(-1,0,0);
		jigArgs[15].spikeOnWire1Direction = GDDirection.Left;
		jigArgs[15].spikeOnWire2Direction = GDDirection.Left;


		// Places the pre-set jigs fully formed with DrawAJig. The level listens to each one, so
		// its EnemyNaniteDone message frees the slot.
		for (int i = 0;  i < 16;  ++i)
		{
			if (!needJig[i])
			{
				CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
				enemy.Name = jigNames[i];
				enemy.Listeners.Add( this );
				enemy.DrawAJig(jigArgs[i], true);
				enemy.Show();
			}
		}
		#endregion ----------------------

        InsulateCircuits();
	}

    /// <summary>
    /// Draws a Circuit wire from a core out to its anchor. The wire leaves the core vertically 8
    /// cells (17/2) from its centre and runs to 2 cells inside the reaction area floor or ceiling.
    /// It then steps 13 cells ((int)(17 * 0.8)) outward along the face normal, returns to the
    /// core's height and runs on to the anchor 22 cells out. Each FillBox below passes the corner
    /// with the smaller coordinate on its varying axis first.
    /// </summary>
    public void DrawWire(int coreNum)
    {
        float WIRE_SCALE = 0.8f;
        switch (coreNum)
        {
            // north
            case 1:
            // Upper-row front cores: up, then toward -Z, down, and on to the anchor.
            case 3:
            case 5:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] + new GDVector3Int(0, gridSpacing / 2, 0);
                    coreEnd = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaEnd.Y - 2, mid.Z);
                    end2 = new GDVector3Int(coreEnd.X, coreEnd.Y, coreEnd.Z - (int)(gridSpacing * WIRE_SCALE));
                    end1 = new GDVector3Int(end2.X, gridCenters[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, mid, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, end2, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, end1, end2);
                    GDUtils.FillBox(FillCircuitSeed, coreStart, end1);
                }
                break;
            // south
            case 0:
            // Lower-row front cores: down, then toward -Z, up to anchor height, and on to the
            // anchor.
            case 2:
            case 4:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] - new GDVector3Int(0, gridSpacing / 2, 0);
                    end1 = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaStart.Y + 2, mid.Z);
                    end2 = new GDVector3Int(end1.X, end1.Y, end1.Z - (int)(gridSpacing * WIRE_SCALE));
                    coreEnd = new GDVector3Int(end2.X, wallAttachments[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, end1, mid);
                    GDUtils.FillBox(FillCircuitSeed, end2, end1);
                    GDUtils.FillBox(FillCircuitSeed, end2, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, coreStart, coreEnd);
                }
                break;


            case 11:
            // Upper-row back cores: as the front ones, but stepping toward +Z.
            case 13:
            case 15:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] + new GDVector3Int(0, gridSpacing / 2, 0);
                    coreEnd = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaEnd.Y - 2, mid.Z);
                    end2 = new GDVector3Int(coreEnd.X, coreEnd.Y, coreEnd.Z + (int)(gridSpacing * WIRE_SCALE));
                    end1 = new GDVector3Int(end2.X, gridCenters[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, mid, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, coreEnd, end2);
                    GDUtils.FillBox(FillCircuitSeed, end1, end2);
                    GDUtils.FillBox(FillCircuitSeed, end1, coreStart);
                }
                break;

            case 10:
            // Lower-row back cores: down, then toward +Z.
            case 12:
            case 14:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] - new GDVector3Int(0, gridSpacing / 2, 0);
                    end1 = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaStart.Y + 2, mid.Z);
                    end2 = new GDVector3Int(end1.X, end1.Y, end1.Z + (int)(gridSpacing * WIRE_SCALE));
                    coreEnd = new GDVector3Int(end2.X, wallAttachments[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, end1, mid);
                    GDUtils.FillBox(FillCircuitSeed, end1, end2);
                    GDUtils.FillBox(FillCircuitSeed, end2, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, coreEnd, coreStart);
                }
                break;


            // Lower-left core: down, then toward -X.
            case 6:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] - new GDVector3Int(0, gridSpacing / 2, 0);
                    end1 = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaStart.Y + 2, mid.Z);
                    end2 = new GDVector3Int(end1.X - (int)(gridSpacing * WIRE_SCALE), end1.Y, end1.Z);
                    coreEnd = new GDVector3Int(end2.X, wallAttachments[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, end1, mid);
                    GDUtils.FillBox(FillCircuitSeed, end2, end1);
                    GDUtils.FillBox(FillCircuitSeed, end2, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, coreStart, coreEnd);
                }
                break;
            // Upper-left core: up, then toward -X.
            case 7:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] + new GDVector3Int(0, gridSpacing / 2, 0);
                    coreEnd = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaEnd.Y - 2, mid.Z);
                    end2 = new GDVector3Int(coreEnd.X - (int)(gridSpacing * WIRE_SCALE), coreEnd.Y, coreEnd.Z);
                    end1 = new GDVector3Int(end2.X, wallAttachments[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, mid, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, end2, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, end1, end2);
                    GDUtils.FillBox(FillCircuitSeed, coreStart, end1);
                }
                break;
            // Lower-right core: down, then toward +X.
            case 8:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] - new GDVector3Int(0, gridSpacing / 2, 0);
                    end1 = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaStart.Y + 2, mid.Z);
                    end2 = new GDVector3Int(end1.X + (int)(gridSpacing * WIRE_SCALE), end1.Y, end1.Z);
                    coreEnd = new GDVector3Int(end2.X, wallAttachments[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, end1, mid);
                    GDUtils.FillBox(FillCircuitSeed, end1, end2);
                    GDUtils.FillBox(FillCircuitSeed, end2, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, coreEnd, coreStart);
                }
                break;
            // Upper-right core: up, then toward +X.
            case 9:
                {
                    GDVector3Int coreStart, coreEnd, end1, end2, mid;

                    mid = gridCenters[coreNum] + new GDVector3Int(0, gridSpacing / 2, 0);
                    coreEnd = new GDVector3Int(mid.X, game.gameReactor.reactor.ReactionAreaEnd.Y - 2, mid.Z);
                    end2 = new GDVector3Int(coreEnd.X + (int)(gridSpacing * WIRE_SCALE), coreEnd.Y, coreEnd.Z);
                    end1 = new GDVector3Int(end2.X, wallAttachments[coreNum].Y, end2.Z);
                    coreStart = wallAttachments[coreNum];

                    GDUtils.FillBox(FillCircuitSeed, mid, coreEnd);
                    GDUtils.FillBox(FillCircuitSeed, coreEnd, end2);
                    GDUtils.FillBox(FillCircuitSeed, end1, end2);
                    GDUtils.FillBox(FillCircuitSeed, end1, coreStart);
                }
                break;
        }
    }

    /// <summary>
    /// The wall index is stored as the pulsar's Name; the PulsarHatched handler parses it back to
    /// pick the wall to blast from. A 20000 ms respawn pause makes PulsarTimerDone take the respawn
    /// branch instead of hiding the pulsar.
    /// </summary>
    public GDPulsar CreatePulsar(int index)
    {
        GDPulsar pulsar = new GDPulsar(game, pulsarCells, game.gameReactor.model, game.gameReactor.view);
        pulsar.view.RenderOperation = GDRenderOperation.Copy;
        pulsar.Name = index + "";
        pulsar.DoneMessage = "PulsarDone";
        pulsar.Listeners.Add( this );
        pulsar.respawnPause.duration = 20000;
        pulsar.pulseAlphaTweener.Duration = 10000;
        return pulsar;
    }

    /// <summary>
    /// Builds one pooled streaker that paints Seed cells. Both its collider and the streaker itself
    /// report CthuluDone with the streaker as call data, so the handler can return it to the pool.
    /// The timer is 2000 ms and the collision mask is 0.
    /// </summary>
    public GDColliderStreaker CreateCthuluStreaker()
    {
        GDColliderStreaker streaker = new GDColliderStreaker(game, cthuluCells, game.gameReactor.model, game.gameReactor.view);
        streaker.view.RenderOperation = GDRenderOperation.Copy;
        streaker.collider.Listeners.Add( this );
		streaker.collider.CollisionMask = 0;
		streaker.collider.CollideMessage = "CthuluCollided";
        streaker.collider.DoneMessage = "CthuluDone";
        // The streaker itself, not the collider, is the call data, since that is the object the
        // pool hands out.
        streaker.collider.CallData = streaker;
        streaker.streaker.CellType = (int)CellTypes.Seed;
		streaker.streaker.CellState = unchecked((int)0x217777aa);
		streaker.streaker.CellModifier = unchecked((int)0x207777aa);
		streaker.streaker.Color = unchecked((int)0x217777aa);

		// Streakers write Seed cells and are clipped to the reaction area.
		streaker.streaker.ShouldClipToReactionArea = true;
		streaker.streaker.OverwriteCells = true;
        streaker.streaker.OverwriteMask = 950;
        streaker.streaker.ReactionArea = new GDRegion(game.gameReactor.reactor.ReactionAreaStart, game.gameReactor.reactor.ReactionAreaEnd);

        streaker.timer.duration = 2000;
        streaker.DoneMessage = "CthuluDone";
        streaker.Listeners.Add( this );
        streaker.CallData = streaker;
        return streaker;
    }

    public void FillCircuitSeed(GDVector3Int pos)
    {
        // Wire cells are written as Circuit in Structure state with the same colour as the core
        // body.
        GDUtils.gameReactor.model.WriteCellInstant(pos, (int)CellTypes.Circuit, (int)CircuitStates.Structure, 0, unchecked((int)0x08ff0088));
    }

    /// <summary>
    /// Membrane cells for this level get state 0 and a fixed modifier and colour.
    /// </summary>
    public override void FillMembrane(GDCell cell)
    {
        cell.cellType = (int)CellTypes.Membrane;
		cell.cellState = 0;
		cell.cellModifier = unchecked((int)0x40404040);
		cell.voxel.color = unchecked((int)0x40404040);
    }
    #endregion ------------------------------------------------

    #region MAIN LOOP ---------------------------------------

    /// <summary>
    /// Returns true once the level has terminated or the base loop reports it finished. Between the
    /// end of CS12 and the queuing of CS13 it inspects one core per call.
    /// </summary>
    public override bool Process(long now)
	{
        bool ret = base.Process(now);

        if (terminated || ret)
            return true;

        if (CS12Played && !CS13Played)
        {
            CheckCores();
        }

        return false;
	}

	/// <summary>
	/// Runs only until CS13 is queued and does nothing during cutscenes. It recounts surviving
	/// cores, reacts to changes with a voice line and new orders, and decides between the cancer
	/// loss and the win.
	/// </summary>
	public override void UpdateState()
	{
		if (CS13Played)
			return;
		
		base.UpdateState();

        // check for cutscene; don't update state or call loss/win
        if (game.GameState == GameState.Cutscene)
            return;

        // Counts the cores not yet latched as destroyed: 16 minus the latched ones.
        int count = 16;
        for (int i = 0 ;  i < 16;  ++i)
        {
            if (coreDestroyed[i])
                --count;
        }

		// Reacts only on a change. Several cores lost between calls still give a single line and a
		// single orders update.
		if (count != coreCount)
		{	
			coreCount = count;

            // Picks one of three congratulation lines with GDUtils.Random(3).
            int i = GDUtils.Random(3);
            switch (i)
            {
                case 0:
                    PlayScriptedLine("Voice/Level17/17_info1");
                    break;
                case 1:
                    PlayScriptedLine("Voice/Level18/18_intro");
                    break;
                case 2:
                    PlayScriptedLine("Voice/Global/g_enemyfight_win_01");
                    break;
            }


			switch (coreCount)
			{	
			case 16:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_16;
				break;
			case 15:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_15;
				break;
			case 14:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_14;
				break;
			case 13:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_13;
				break;
			case 12:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_12;
				break;
			case 11:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_11;
				break;
			case 10:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_10;
				break;
			case 9:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_9;
				break;
			case 8:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_8;
				break;
			case 7:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_7;
				break;
			case 6:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_6;
				break;
			case 5:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_5;
				break;
			case 4:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_4;
				break;
			case 3:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_3;
				break;
			case 2:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_2;
				break;
			case 1:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_1;
				break;
			case 0:
				hudOrders = CellGame.Resources.Strings.OrdersLev18_0;
				break;
			}
		}

        // Adds zero entries for the two counted types, because the Dictionary indexer below throws
        // KeyNotFoundException on a missing key.
        if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
        {
            counts.Add((int)CellTypes.JumpingCancer, 0);
        }
        if (!counts.ContainsKey((int)CellTypes.Seed))
        {
            counts.Add((int)CellTypes.Seed, 0);
        }

        // Loss once jumping cancer reaches cancerThresholdLose (40000 from InitializeHUD).
        if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
		{
            this.DoneMessage = "LevelLost";
            this.CallData = CellLevelLostReason.CancerOverrun;
            this.End();
            return;
		}

        // Win once no cores remain. The done message and reason are set, but End is not called
        // here; CS13 is queued, and setting CS13Played stops core checks and further state
        // updates.
        if ((coreCount == 0) && !CS13Played)
        {
            this.DoneMessage = "EndGame";
            this.CallData = CellLevelWonReason.ContainedAdequately;
            game.processHost.Add(CS13);
            CS13Played = true;
        }
   }

    /// <summary>
    /// Base voice updates stop as soon as CS13 is queued, leaving the closing cutscene in control
    /// of the voice.
    /// </summary>
    public override void UpdateVoice() 
    {
        if (!CS13Played)
            base.UpdateVoice();
    }
    
    /// <summary>
    /// Inspects one core per call. It counts Circuit cells in a box from centre - 8 to centre + 8,
    /// with the upper bound excluded on each axis: 16 cells per axis, 4096 in all. Then it advances
    /// the cursor, so each core is revisited every 16 calls.
    /// </summary>
    public void CheckCores()
    {
        if (!coreDestroyed[coreToBeChecked])
        {
            GDVector3Int delta = new GDVector3Int(gridSpacing / 2, gridSpacing / 2, gridSpacing / 2);
            GDVector3Int start = gridCenters[coreToBeChecked] - delta;
            GDVector3Int end = gridCenters[coreToBeChecked] + delta;

            GDCell[][][] cells = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;
			int count = 0;
			
			// count the 1024's in region 
            for (int x = start.X; x < end.X; ++x)
            {
                for (int y = start.Y; y < end.Y; ++y)
                {
                    for (int z = start.Z; z < end.Z; ++z)
                    {
                        if (cells[x][y][z].cellType == (int)CellTypes.Circuit)
                        {
							++count;
						}
					}
				}
			}

            // A core counts as destroyed once fewer than 1000 Circuit cells remain in its box.
            // Nothing here sets the flag back to false; only BuildLevel clears it.
            if (count < 1000)
            {
                coreDestroyed[coreToBeChecked] = true;
            }
        }

        // Wraps the cursor from 15 back to 0.
        ++coreToBeChecked;
        if (coreToBeChecked == 16)
            coreToBeChecked = 0;
    }
    #endregion ------------------------------------------------

    #region TERMINATION BEHAVIOR ----------------------------
    /// <summary>
    /// Removes the intro and wall dialogue scripts if they are still queued, ends both clocks, then
    /// lets the base level finish.
    /// </summary>
    public override void End()
    {
        if (this.game.processHost.Processables.Contains(this.introScript))
            this.game.processHost.Remove(this.introScript);
        if (this.game.processHost.Processables.Contains(this.wallDialogue1))
            this.game.processHost.Remove(this.wallDialogue1);
        if (this.game.processHost.Processables.Contains(this.wallDialogue2))
            this.game.processHost.Remove(this.wallDialogue2);

        // Both clocks re-add themselves through messages. They are ended here, and their returns
        // re-add them only while the level runs.
        respawnJigsScript.End();
        encouragementClock.End();

        base.End();
    }
    #endregion --------------------------------------------------

    #region MESSAGING ---------------------------------------
    /// <summary>
    /// Drives the battle from messages: the clock ticks respawn jigs, walls and encouragement and
    /// then reschedule themselves; finished jigs free their slots; hatched pulsars fire blasts;
    /// finished streakers return to the pool.
    /// </summary>
    public override void MessageReceived(SEMessage message)
	{
		base.MessageReceived(message);

		switch (message.name)
		{
		case "RespawnJigs":
            {
                // Respawns a jig only when GDUtils.Random(2) returns 0, so some ticks spawn
                // nothing.
                int ant = GDUtils.Random(2);
                if (ant == 0)
                {
                    RespawnAJig();
                }
            }
            return;
        case "RespawnWalls":
			{
				int ant = GDUtils.Random(2);
                if (ant == 0) 
					RespawnAWall();
                // The clock's final step sent this message. The re-add is deferred through a
                // delayed message rather than done while that step is still running.
                SECore.SendMessageDelayed("FinishRespawningWalls", this);
                return;
			}
		case "FinishRespawningWalls":
			// Returns the delayed message's sender to the message pool.
			SECore.messagePool.Return( message.callData as SEMessageSender );
			// After the first 10000 ms wait, the jig clock waits 2000 + Random(2000) ms, plus its
			// fixed 2000 ms before the wall tick.
			respawnPauser.duration = 2000 + (int)GDUtils.Random(2000);
			if (!terminated)
				game.processHost.Add(respawnJigsScript);
			return;
		case "Encouragement":
            SECore.SendMessageDelayed("FinishEncouragement", this);
			switch (GDUtils.Random(3))	
			{
			case 0:
	            PlayScriptedLine("Voice/Level17/17_info3");
				break;
			case 1:
	            PlayScriptedLine("Voice/Level17/17_info4");
				break;
			case 2:
	            PlayScriptedLine("Voice/Level18/18_info4");
				break;
			}
			return;
		case "FinishEncouragement":
			SECore.messagePool.Return( message.callData as SEMessageSender );
			// After the first 10000 ms, encouragement comes every 45000 + Random(30000) ms.
			encouragementPauser.duration = 45000 + (int)GDUtils.Random(30000);
			if (!terminated)
				game.processHost.Add(encouragementClock);
			return;
		// Frees the slot of the jig that ended and reopens its wall. (i + 1 - 0.00001) / 2
		// truncated equals i / 2: for i = 3 it is 3.99999 / 2 = 1.99, so 1, and for i = 2 it is
		// 1.49, so 1. The wall's pulsar is hidden.
		case "EnemyNaniteDone":
			for (int i = 0;  i < 16;  ++i)
			{
				if (message.from.Name == jigNames[i])
				{
					needJig[i] = true;
					needWall[(int)(((float)i + 1 - 0.00001f)/2)] = true;
                    needCthulu[(int)(((float)i + 1 - 0.00001f) / 2)] = true;
                    pulsars[(int)(((float)i+1-0.00001f)/2)].Hide();
				}
			}
			return;
        case "PulsarHatched":
            // Pulsar names are wall indices, as set in CreatePulsar.
            int wall = int.Parse(message.from.Name);
            CthuluBlast(wall);
            return;
		case "CthuluDone":
			// The call data is the streaker itself, set in CreateCthuluStreaker.
			cthuluPool.Return( message.callData as GDColliderStreaker );
			return;
		}
	}

    /// <summary>
    /// Fires eight streakers from 5 cells in front of a wall's outer face, spread every 2π/8 =
    /// 0.785 rad at speed 15 in the wall's own plane: XY for front and back walls, YZ for the side
    /// walls. Each angle gets a small random offset; a Random() of 50 gives 50/500 - 0.1 = 0. For
    /// shot i = 2, angle π/2 with no offset gives velocity (15, 0, 0).
    /// </summary>
    public void CthuluBlast(int wall)
    {
        int shots = 8;
        double increment = 2 * Math.PI / shots;
        double angle = 0;
        int distance = 5;

        for (int i = 0; i < shots; angle += increment, ++i)
        {
            GDColliderStreaker streaker = cthuluPool.Get();

            streaker.Name = "FirstWave";
            switch (wall)
            {
                case 0:
                case 1:
                case 2:
					{
						streaker.collider.Position = (Vector3)(wallCenters[wall] + new GDVector3Int(0, 0, -distance));
                        float fudge1 = GDUtils.Random()/500f - 0.1f;
						streaker.collider.Velocity = new Vector3((float)Math.Sin(angle + fudge1) * 15, (float)Math.Cos(angle + fudge1) * 15, 0);
						streaker.Show();
					}
					break;
                case 5:
                case 6:
                case 7:
					{
						streaker.collider.Position = (Vector3)(wallCenters[wall] + new GDVector3Int(0, 0, distance));
                        float fudge1 = GDUtils.Random()/500f - 0.1f;
						streaker.collider.Velocity = new Vector3((float)Math.Sin(angle + fudge1) * 15, (float)Math.Cos(angle + fudge1) * 15, 0);
						streaker.Show();
					}
					break;
                case 3:
					{
						streaker.collider.Position = (Vector3)(wallCenters[wall] + new GDVector3Int(-distance, 0, 0));
                        float fudge1 = GDUtils.Random()/500f - 0.1f;
						streaker.collider.Velocity = new Vector3(0, (float)Math.Cos(angle + fudge1) * 15, (float)Math.Sin(angle + fudge1) * 15);
						streaker.Show();
					}
					break;
                case 4:
					{
						streaker.collider.Position = (Vector3)(wallCenters[wall] + new GDVector3Int(distance, 0, 0));
                        float fudge1 = GDUtils.Random()/500f - 0.1f;
						streaker.collider.Velocity = new Vector3(0, (float)Math.Cos(angle + fudge1) * 15, (float)Math.Sin(angle + fudge1) * 15);
						streaker.Show();
					}
					break;
            }
        }
    }

    /// <summary>
    /// Gathers every empty jig slot whose wall still guards at least one standing core into the
    /// shared indicesTemp buffer, then grows a jig at a random one of them. With no candidates it
    /// does nothing.
    /// </summary>
    public void RespawnAJig()
    {
        int num = 0;
        int indexTemp = 0;
        for (int i = 0; i < 8; i++)
        {
            if (needJig[i * 2])
            {
                if (!coreDestroyed[i * 2] || !coreDestroyed[i * 2 + 1])
                {
                    indicesTemp[indexTemp++] = i * 2;
                    ++num;
                }
            }
            if (needJig[i * 2 + 1])
            {
                if (!coreDestroyed[i * 2] || !coreDestroyed[i * 2 + 1])
                {
                    indicesTemp[indexTemp++] = i * 2 + 1;
                    ++num;
                }
            }
        }

        if (num > 0)
        {
            int index = indicesTemp[GDUtils.Random(num)];

            CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            enemy.Name = jigNames[index];
            enemy.Listeners.Add( this );
            // GrowAJig builds the jig over time, unlike the instant DrawAJig used at the start.
            enemy.GrowAJig(jigArgs[index]);
            enemy.Show();

            needJig[index] = false;
        }
    }

    /// <summary>
    /// Picks a random wall that is missing, has both of its jigs in place, and still has at least
    /// one standing core among its pair. It stamps the slab, redraws both cores' wires, launches
    /// the pulsar and queues one of the two wall lines.
    /// </summary>
    public void RespawnAWall()
    {
        int num = 0;
        int indexTemp = 0;
        for (int i = 0; i < 8; i++)
        {
            if (needWall[i] && !needJig[2 * i] && !needJig[2 * i + 1])
            {
                if (!coreDestroyed[i * 2] || !coreDestroyed[i * 2 + 1])
                {
                    indicesTemp[indexTemp++] = i;
                    ++num;
                }
            }
        }

        if (num > 0)
        {
            int index = indicesTemp[GDUtils.Random(num)];

            // Side walls 3 and 4 use a different orientation from the front and back walls.
            if ((index == 3) || (index == 4))
                wallBrush.Orientation = new Vector3[] { new Vector3(1, 0, 0), new Vector3(0, -1, 0) };
            else
                wallBrush.Orientation = new Vector3[] { new Vector3(0, 0, -1), new Vector3(0, -1, 0) };

            // Per-wall offsets from the wall centre: +1 X for front and back walls, +1 Z for wall
            // 4, and +2 Z for the back walls.
            GDVector3Int pos = new GDVector3Int(0, 0, 0);
            if (index == 4)
                pos.Z = 1;
            if ((index == 5) || (index == 6) || (index == 7))
                pos.Z = 2;
            if ((index == 5) || (index == 6) || (index == 7) || (index == 0) || (index == 1) || (index == 2))
                pos.X = 1;
            wallBrush.Position = (Vector3)(wallCenters[index] + pos);
            // Stamps the slab through the buffered, masked path, passing the Circuit type value
            // 0x400 as the mask and clipping one cell inside each face of the reaction area.
            GDUtils.gameReactor.model.CompositeBrushBufferedMaskedClipped(wallBrush, GDRenderOperation.Copy, (int)CellStates.Null, 0x00000400, false, (GDVector3Int)GDUtils.gameReactor.reactor.ReactionAreaStart + new GDVector3Int(1, 1, 1), (GDVector3Int)GDUtils.gameReactor.reactor.ReactionAreaEnd - new GDVector3Int(1, 1, 1));
            // Wall i serves cores 2i and 2i+1, so both of their wires are drawn again.
            DrawWire(index * 2);
            DrawWire(index * 2 + 1);


			// The pulsar appears at the wall centre 2000 ms later.
			game.processHost.Add( pulsarLaunchScripts[index] );
            needWall[index] = false;
            needCthulu[index] = false;

            // Picks wallDialogue1 when GDUtils.Random() returns under 50, otherwise wallDialogue2.
            if (GDUtils.Random() < 50)
            {
                game.processHost.Add(wallDialogue1);
            }
            else
            {
                game.processHost.Add(wallDialogue2);
            }
		}
	}
	#endregion ------------------------------------------

    #region PULSAR ENEMY ----------------------------------
    /// <summary>
    /// A streaker that fades in, pulses, then sprouts by sending PulsarHatched to its listeners,
    /// which makes the level fire a blast from its wall. After that it either waits out its respawn
    /// pause or hides. The level reuses one instance per wall, showing and hiding it as walls come
    /// and go.
    /// </summary>
    public class GDPulsar : GDColliderStreaker
    {
        public enum GDSproutState { Hatching, Pulsing, Sprouting };

        /// <summary>
        /// Set as the script moves through its phases.
        /// </summary>
        GDSproutState state;
        public SETweenerAlpha hatchAlphaTweener;
        public SEPauser hatchPause;
        public SETweenerAlpha pulseAlphaTweener;
        public SEPauser growthTimer;
        protected SEMessageSender messageSender;
        protected SEProcess script;
        public SEFunctionCosine pulseFunction;

		public SEPauser respawnPause;
		protected SEProcess respawnScript;
        protected bool sproutDoneMessageSent = false;

        protected GDCell cellTmp;

        #region REQUIRED SEPROCESSABLE METHODS -----------------------------
        /// <summary>
        /// Four constructors that pass their arguments through to GDColliderStreaker.
        /// </summary>
        public GDPulsar(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel) : base(_game, _cells, _parentModel) { }
        public GDPulsar(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView) : base(_game, _cells, _parentModel, _parentView) { }
        public GDPulsar(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel) : base(_game, _model, _parentModel) { }
        public GDPulsar(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView) : base(_game, _model, _parentModel, _parentView) { }

        /// <summary>
        /// Builds the hatch, pulse and sprout sequence once per pulsar. The collider never collides
        /// and is not ended automatically.
        /// </summary>
        protected override void Initialize(GDBrushModelDynamic _parentModel)
        {
            base.Initialize(_parentModel);

			collider.CollisionMask = 0;
			collider.AutoTerminate = false;

            // Fades in from alpha 0 to 1 over 4000 ms.
            hatchAlphaTweener = new SETweenerAlpha(view, 4000, 0f, 1f);
            // Six cosine cycles across the 10000 ms pulse, so alpha swings about every 1.7 s.
            pulseFunction = new SEFunctionCosine();
            pulseFunction.Cycles = 6;
            pulseAlphaTweener = new SETweenerAlpha(view);
            pulseAlphaTweener.Duration = 10000;
            pulseAlphaTweener.Function = pulseFunction;
            hatchPause = new SEPauser(300);
            growthTimer = new SEPauser(2*1000);
            messageSender = new SEMessageSender(this, "PulsarTimerDone");

            // From Show to PulsarHatched takes 4000 + 10000 + 300 = 14300 ms. Counting the 2000 ms
            // launch script, that is 16300 ms after RespawnAWall. The last step sends
            // PulsarTimerDone back to this pulsar.
            script = new SEProcess();
            script.Add(new SEDelegator(delegate(object o)
            {
                state = GDSproutState.Hatching;
                view.Alpha = 0;
                // Adds the view and this pulsar to the game so it draws and runs while the script
                // plays.
                game.AddBrushView(view);
                game.processHost.Add( this);
            }));
            script.Add(hatchAlphaTweener);
            script.Add(new SEDelegator(delegate(object o)
            {
                state = GDSproutState.Pulsing;
            }));
            script.Add(pulseAlphaTweener);
            script.Add(hatchPause);
            script.Add(new SEDelegator(delegate(object o)
            {
                // ShowBase is used here, since Show would add this same script again while it is
                // running.
                ShowBase();
                Sprout();
            }));
            script.Add(messageSender);

            script.Listeners.Add(this);

            // Zero by default, which makes PulsarTimerDone hide the pulsar; CreatePulsar raises it
            // to 20000.
            respawnPause = new SEPauser(0);
			respawnScript = new SEProcess();
			respawnScript.Add(respawnPause);
			respawnScript.Add(new SEMessageSender(this, "TimeToRespawn"));
        }

		/// <summary>
		/// Shows the streaker without restarting the pulsar script.
		/// </summary>
		public void ShowBase()
		{
			base.Show();
		}

		/// <summary>
		/// Showing a pulsar also starts its hatch and pulse script from the beginning.
		/// </summary>
		public override void Show()
		{
			base.Show();
			game.processHost.Add(script);
		}

		/// <summary>
		/// Resets the done-message guard so this sprout can report once, and notifies listeners
		/// that the pulsar has hatched.
		/// </summary>
		public virtual void Sprout()
		{
            this.state = GDSproutState.Sprouting;
            this.sproutDoneMessageSent = false;
            this.SendMessage("PulsarHatched");
		}

		/// <summary>
		/// Skips the fade and pulse and sprouts at once.
		/// </summary>
		public virtual void SproutImmediately()
		{
			this.ShowBase();
			this.Sprout();
		}

        /// <summary>
        /// Removes this pulsar, its script and its respawn script from the process host as well as
        /// hiding it. This stops the pulsar when its wall loses a jig.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            game.processHost.Remove(this);
            game.processHost.Remove(script);
            game.processHost.Remove(respawnScript);
        }



        /// <summary>
        /// Empty, so ending a pulsar leaves it intact for reuse; Hide is what takes it out of play.
        /// </summary>
        public override void End()
        {
        }

        /// <summary>
        /// When the collider finishes or leaves the world, it sends the done message once per
        /// sprout and hides. When the script's timer message arrives, it starts the respawn wait if
        /// one is set, or otherwise hides.
        /// </summary>
        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);

            if ((message.name == collider.DoneMessage) || (message.name == collider.OutOfWorldMessage))
            {
                if (!sproutDoneMessageSent)
                {
                    this.SendMessage(doneMessage, this);
					sproutDoneMessageSent = true;
                }
                this.Hide();
            }
			else if (message.name == "PulsarTimerDone")
			{
				if (respawnPause.duration > 0)
				{
					game.processHost.Add( this.respawnScript );
				}
				else
				{
					this.Hide();
				}
			}
        }
        #endregion ------------------------------------------------
    }
    #endregion ------------------------------------------------
}
