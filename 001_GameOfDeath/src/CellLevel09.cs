/*
 * Scripts level 9 as a run of states from Intro through Growth, Radiating and WaitingToDie to
 * Dying. SEProcess chains added to the game's processHost drive it, along with messages the level
 * sends to itself. PreloadThreaded builds the intro and voice-line processes, and BuildScripts
 * builds the gameplay ones. The intro fades out the black layer and starts gameScriptIntro, which
 * after 10 s begins a spawn loop that re-adds itself. Spawns escalate into radiation pulses that
 * flip random circuit cells. Once WaitingToDie is reached, UpdateState watches the circuit count
 * and runs the outro that loads level 10.
 */
using CellGame;
using CellLib;
using GameOfDeath;
using Microsoft.Xna.Framework;
using SimpleEngine;
using System;
using System.Collections.Generic;

public class CellLevel09 : CellLevel
{
	public enum CellLevel09State
	{
		Intro,
		Growth,
		Radiating,
		WaitingToDie,
		Dying
	}

	/// <summary>
	/// Defaults to Intro. The order of the enum members matters, because MessageReceived compares
	/// states with &lt;.
	/// </summary>
	public CellLevel09.CellLevel09State state09;

	/// <summary>
	/// Upper bound in milliseconds for the random pause between spawns. Each spawn lowers it by
	/// 100, down to a floor of 1000.
	/// </summary>
	public int jigSpawnDelay = 7000;

	public int numJigsDrawn;

    public int numRadiationPulsesDone;

    public long lastRadiationTime;

    public SEProcess introScript;

	public SEProcess gameScriptIntro;

    public SEProcess gameScriptSpawn;

	public SEProcess gameScriptRadiate;

	public SEProcess gameScriptOutro;

	/// <summary>
	/// Shared by every pass of gameScriptSpawn; its duration is rewritten before each re-run to
	/// vary the spawn gap.
	/// </summary>
	private SEPauser spawnPauser;

    public SEProcess delayedInfo1;

    public SEProcess delayedInfo2;

	public SEProcess delayedInfo3;

	public SEProcess delayedInfo4;

	public bool info1Played;

	private Microsoft.Xna.Framework.Graphics.Texture2D tex_01_01;

	private Microsoft.Xna.Framework.Graphics.Texture2D start_tex_01_01;

	public CellLevel09(GDGame _game) : base(_game)
	{
		Name = "Lev09";
		hudOrders = CellGame.Resources.Strings.OrdersLev09;
		budFormationChance2 = 50;
		cancerInitialSproutChance2 = 88;
        stopMusicWhenDone = false;
        updateFailureSongs = false;
    }

	public override void Preload()
	{
		base.Preload();
	}

	public override void PreloadThreaded()
	{
		base.PreloadThreaded();
        SEProcess fadeOutGameplay = game.black.GetFadeOutScript(1000);
        introScript = new SEProcess();
        introScript.Type = SEProcessType.Series;
		introScript.Add(new SEDelegator(delegate(object o)
			{
				game.GameState = GameState.Cutscene;
				((Cell)game).screenCurrent = CellScreens.Help;
				voicePlaying = true;
            }));
        // Returns to Playing with the level song and puts voiceLastFinishTime 5000 ms past now.
        introScript.Add(new SEDelegator(delegate(object o)
            {
                voicePlaying = false;
                voiceLastFinishTime = SECore.now + 5000L;
                game.GameState = GameState.Playing;
                ((Cell)game).screenCurrent = CellScreens.Playing;
                SetDefaultSong();
            }));
        introScript.Add(new SEPauser(1000));
        // fadeOutGameplay comes from game.black, whose Alpha BuildScripts sets to 255, so this
        // step fades that opaque layer out before gameplay starts.
        introScript.Add(fadeOutGameplay);
        introScript.Add(new SEDelegator(delegate(object o)
			{
                StartGameplay();
            }));
        introScript.Add(new SEPauser(5000));
        introScript.Add(new SEDelegator(delegate(object o)
			{
				PlayComputerVoice("Voice/Level09/09_intro");
            }));

        // Each delayed info process is a pause followed by a scripted voice line. MessageReceived
        // starts them when radiation begins, on the first later random pulse, and on reaching
        // WaitingToDie.
        delayedInfo1 = new SEProcess();
		delayedInfo1.Add(new SEPauser(10000));
		delayedInfo1.Add(new SEDelegator(delegate(object o)
			{
                PlayScriptedLine("Voice/Level09/09_info1");
            }));

        delayedInfo2 = new SEProcess();
        delayedInfo2.Add(new SEPauser(5000));
        delayedInfo2.Add(new SEDelegator(delegate(object o)
            {
                PlayScriptedLine("Voice/Level09/09_info2");
            }));

        delayedInfo3 = new SEProcess();
		delayedInfo3.Add(new SEPauser(12000));
		delayedInfo3.Add(new SEDelegator(delegate(object o)
			{
                PlayScriptedLine("Voice/Level09/09_info3");
            }));
		// delayedInfo3 plays two lines: info3 after 12 s, then info4 4 s later.
		delayedInfo3.Add(new SEPauser(4000));
		delayedInfo3.Add(new SEDelegator(delegate(object o)
			{
                PlayScriptedLine("Voice/Level09/09_info4");
            }));

		// Every clip loaded here is unloaded in End, so a new voice line belongs in both lists.
		game.audioManager.LoadSoundScratch("Voice/Level09/09_intro");
        game.audioManager.LoadSoundScratch("Voice/Level09/09_info1");
        game.audioManager.LoadSoundScratch("Voice/Level09/09_info2");
        game.audioManager.LoadSoundScratch("Voice/Level09/09_info3");
		game.audioManager.LoadSoundScratch("Voice/Level09/09_info4");
    }

	public override void InitializeHUD()
	{
		hudCancerDraw = false;
		hudCircuitDraw = true;
		hudCircuitShowWinning = true;
		hudCircuitBeingScored = true;
		// circuitThresholdLose is also the count that UpdateState compares against to start the
		// outro.
		circuitThresholdLose = 35000;
		circuitThresholdWin = 500;
		circuitThresholdLosingRegion = 5000;
		circuitThresholdWinningRegion = 400;
		circuitThresholdNearlyGone = 3000;
		circuitThresholdInvading = 15000;
		circuitThresholdOvergrown = 20000;
		circuitThresholdCritical = 27000;
		hudSeedDraw = false;
		hudMembraneDraw = false;
		base.InitializeHUD();
	}

	public override void Start(long now)
	{
		base.Start(now);
        ((Cell)game).hasBuckyfiber = true;
        ((Cell)game).hasBullets = true;
        ((Cell)game).hasCutter = true;

		game.GameState = GameState.Cutscene;
		((Cell)game).screenCurrent = CellScreens.Help;
		// Per-run counters are reset before play. EnemySeedCount, set just after, counts type-8
		// cells in either of two state values.
		info1Played = false;
		jigSpawnDelay = 7000;
		numJigsDrawn = 0;
        numRadiationPulsesDone = 0;
        lastRadiationTime = 0L;
		((Cell)game).EnemySeedCount = game.gameReactor.model.CountCellsOfTypeAndState(8, -16777216) + game.gameReactor.model.CountCellsOfTypeAndState(8, -15658735);
	}

	/// <summary>
	/// Left empty, because the level song is started by SetDefaultSong from the intro script.
	/// </summary>
	public override void StartMusic()
	{
	}

	public override void SetDefaultSong()
	{
        ((Cell)game).SetSongJumpTarget("Lev09Song", 10000);
	}

	public override void PlayIntro()
	{
		game.processHost.Add(introScript);
	}

	public void StartGameplay()
	{
		game.processHost.Add(gameScriptIntro);
	}

	/// <summary>
	/// Builds the gameplay processes. gameScriptSpawn waits on spawnPauser and then sends SpawnAJig
	/// to this level, whose handler later re-adds that same process, forming the spawn loop.
	/// </summary>
	public void BuildScripts()
	{
		spawnPauser = new SEPauser(3000);
		gameScriptSpawn = new SEProcess();
		gameScriptSpawn.Add(spawnPauser);
		gameScriptSpawn.Add(new SEMessageSender(this, "SpawnAJig"));
		// One delayedRadiation instance is reused by every radiate run, and it sends RadiateWorld
		// 1500 ms after being added.
		SEProcess delayedRadiation = new SEProcess();
        delayedRadiation.Add(new SEPauser(1500));
        delayedRadiation.Add(new SEMessageSender(this, "RadiateWorld"));
        ((Cell)game).redFlash.alphaTweener.Duration = 2500L;
        ((Cell)game).redFlash.flashFunction.Start = 0.2f;
        ((Cell)game).redFlash.flashFunction.Coeff = 0.9f;
		// Timeline of each run: at 1 s the pulse sound plays and delayedRadiation starts, so
		// RadiateWorld lands at 2.5 s, and the red flash fires at 2 s.
		gameScriptRadiate = new SEProcess();
		gameScriptRadiate.Add(new SEPauser(1000));
		gameScriptRadiate.Add(new SEDelegator(delegate(object o)
			{
				game.processHost.Add(delayedRadiation);
				game.audioManager.Play("RadiationPulse");
            }));
		gameScriptRadiate.Add(new SEPauser(1000));
		gameScriptRadiate.Add(new SEDelegator(delegate(object o)
			{
				((Cell)game).redFlash.Flash();
            }));
		gameScriptIntro = new SEProcess();
		gameScriptIntro.Add(new SEPauser(10000));
		gameScriptIntro.Add(new SEDelegator(delegate(object o)
			{
				state09 = CellLevel09.CellLevel09State.Growth;
				game.processHost.Add(gameScriptSpawn);
            }));
		// Outro timeline: Dying at once; red fade-in with sound and GameWon at 4 s; HUD states
		// reset to Normal under Cutscene at 8 s; then LoadLevel10 is sent to the game.
		gameScriptOutro = new SEProcess();
		gameScriptOutro.Type = SEProcessType.Series;
		gameScriptOutro.Add(new SEDelegator(delegate(object o)
			{
				state09 = CellLevel09.CellLevel09State.Dying;
            }));
		gameScriptOutro.Add(new SEPauser(4000));
		gameScriptOutro.Add(new SEDelegator(delegate(object o)
			{
                ((Cell)game).redFlash.fadeInTweener.Duration = 1500L;
                ((Cell)game).redFlash.FadeIn();
				game.audioManager.Play("RadiationPulse");
				game.GameState = GameState.GameWon;
            }));
		gameScriptOutro.Add(new SEPauser(4000));
		gameScriptOutro.Add(new SEDelegator(delegate(object o)
			{
				game.GameState = GameState.Cutscene;
				HUDCancerState = HUDState.Normal;
				HUDSeedState = HUDState.Normal;
				HUDMembraneState = HUDState.Normal;
				HUDCircuitState = HUDState.Normal;
            }));
		gameScriptOutro.Add(new SEMessageSender(game, "LoadLevel10"));
        // Starts the black layer fully opaque for the intro's fade-out.
        game.black.Alpha = 255;
	}

	public override void BuildLevel()
	{
		BuildScripts();
		game.skybox = new SESkyBox(game.Content, "skyboxes\\NowhereRed");
		SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.1f, 0f, 0f, 1f);
		ambientThrobColor = new Vector3(0.25f, 0.1f, 0.1f);
		whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);
		((Cell)game).LoadScreenMove(0.3f);
		int[] boardSize = game.BoardSize;
        GDCell[][][] cells = game.gameReactor.model.BrushData.fastCells;
		// The circuit cube is sized from the board's first dimension. With boardSize[0] = 100,
		// size is 15 and each radius axis is (int)(15 * 2.5f) = 37.
		int size = (int)((float)boardSize[0] * 0.15f);
        GDVector3Int radius = new GDVector3Int((int)((float)size * 2.5f), (int)((float)size * 2.5f), (int)((float)size * 2.5f));
		BuildCircuitCube(new GDDelegateCell(FillCicuitStructure), radius, size, 1);
        ((Cell)game).LoadScreenMove(0.7f);
        InsulateCircuits();
        ((Cell)game).LoadScreenMove(1f);
    }

	public override void FillMembrane(GDCell cell)
	{
		cell.cellType = (int)CellTypes.Membrane;
		cell.cellState = 0;
		cell.cellModifier = 0x40404040;
		cell.voxel.color = 0x40404040;
	}

	public override void UpdateState()
	{
		base.UpdateState();
		// Nothing is checked during cutscenes or outside WaitingToDie, so the circuit count can
		// only end the level after the radiation phase.
		if (game.GameState == GameState.Cutscene)
		{
			return;
		}
		if (state09 != CellLevel09.CellLevel09State.WaitingToDie)
		{
			return;
		}
		// Key 1024 may be absent, hence ContainsKey. Once its count reaches circuitThresholdLose
		// (35000), the level ends and the outro runs.
		if (counts.ContainsKey(1024) && counts[1024] >= circuitThresholdLose)
		{
			End();
            ((Cell)game).screenCurrent = CellScreens.Transitioning;
			game.processHost.Add(gameScriptOutro);
		}
	}

	public override void End()
	{
		// introScript may still be running if the level ends before it completes, so it is removed
		// first.
		if (game.processHost.Processables.Contains(introScript))
		{
			game.processHost.Remove(introScript);
        }
        game.audioManager.UnloadSound("Voice/Level09/09_intro");
        game.audioManager.UnloadSound("Voice/Level09/09_info1");
        game.audioManager.UnloadSound("Voice/Level09/09_info2");
        game.audioManager.UnloadSound("Voice/Level09/09_info3");
		game.audioManager.UnloadSound("Voice/Level09/09_info4");
        base.End();
	}

	public override void MessageReceived(SEMessage message)
	{
		base.MessageReceived(message);
		if (message.name == "SpawnAJig")
		{
			CellEnemyNanite enemyNanite = ((Cell)game).GetEnemyNanite();
			enemyNanite.Show();
			enemyNanite.GrowAJig(default(EnemyNaniteJigArgs));
			// Starting from 7000, the delay reaches the 1000 floor after 60 spawns and stays
			// there.
			jigSpawnDelay -= 100;
			if (jigSpawnDelay < 1000)
			{
				jigSpawnDelay = 1000;
			}
            numJigsDrawn++;
            // FinishSpawningAJig arrives later and re-adds gameScriptSpawn, closing the loop.
            SECore.SendMessageDelayed("FinishSpawningAJig", this);
			// numJigsDrawn is incremented first, so the 11th spawn moves the level from Growth to
			// Radiating, starts the first radiate run and queues info2.
			if (state09 < CellLevel09.CellLevel09State.Radiating && numJigsDrawn > 10)
			{
				state09 = CellLevel09.CellLevel09State.Radiating;
				game.processHost.Add(gameScriptRadiate);
                lastRadiationTime = SECore.now;
                game.processHost.Add(delayedInfo2);
            }
            else if (state09 == CellLevel09.CellLevel09State.Radiating && lastRadiationTime < SECore.now - 12000L)
            {
                // While Radiating, another run is only considered once 12 s have passed since the
                // last one, and then only when the draw is below 30. The first such run also
                // queues info1.
                if (GDUtils.Random() < 30)
                {
                    lastRadiationTime = SECore.now;
                    game.processHost.Add(gameScriptRadiate);
                    if (!info1Played)
                    {
                        info1Played = true;
                        game.processHost.Add(delayedInfo1);
                    }
                }
            }
            else if (state09 == CellLevel09.CellLevel09State.WaitingToDie && lastRadiationTime < SECore.now - 20000L && GDUtils.Random() < 10)
            {
                // In WaitingToDie the gap is 20 s and the draw must be below 10.
                lastRadiationTime = SECore.now;
                game.processHost.Add(gameScriptRadiate);
            }
		}
		else if (message.name == "FinishSpawningAJig")
		{
			// callData carries the pooled SEMessageSender used for the delayed send, and it goes
			// back to SECore.messagePool here.
			SECore.messagePool.Return((SEMessageSender)message.callData);
			// The next spawn gap is a random value bounded by the current jigSpawnDelay.
			spawnPauser.duration = GDUtils.Random(jigSpawnDelay);
			game.processHost.Add(gameScriptSpawn);
		}
		else if (message.name == "RadiateWorld")
		{
			RadiateWorld();
			numRadiationPulsesDone++;
			// The third RadiateWorld pulse during Radiating moves the level to WaitingToDie and
			// queues info3 and info4.
			if (numRadiationPulsesDone > 2 && state09 == CellLevel09.CellLevel09State.Radiating)
			{
				state09 = CellLevel09.CellLevel09State.WaitingToDie;
				game.processHost.Add(delayedInfo3);
			}
		}
	}

	/// <summary>
	/// Flips up to 6 circuit cells to state 4 with modifier 35 by sampling random positions in the
	/// reaction area. It stops after 2000 tries even if fewer cells were found.
	/// </summary>
	public void RadiateWorld()
	{
		int found = 0;
		int attempts = 0;
		// Sampling starts one cell in from ReactionAreaStart, and each range is the area's span
		// less two.
		int startX = game.gameReactor.reactor.ReactionAreaStart.X + 1;
		int startY = game.gameReactor.reactor.ReactionAreaStart.Y + 1;
		int startZ = game.gameReactor.reactor.ReactionAreaStart.Z + 1;
		int rangeX = game.gameReactor.reactor.ReactionAreaEnd.X - game.gameReactor.reactor.ReactionAreaStart.X - 2;
		int rangeY = game.gameReactor.reactor.ReactionAreaEnd.Y - game.gameReactor.reactor.ReactionAreaStart.Y - 2;
		int rangeZ = game.gameReactor.reactor.ReactionAreaEnd.Z - game.gameReactor.reactor.ReactionAreaStart.Z - 2;
		GDCell[][][] cells = game.gameReactor.model.BrushData.fastCells;
		int maxFound = 6;
		int maxAttempts = 2000;
		while (found < maxFound && attempts < maxAttempts)
		{
			attempts++;
			int x = GDUtils.Random(rangeX);
			int y = GDUtils.Random(rangeY);
			int z = GDUtils.Random(rangeZ);
			GDCell cell = cells[x + startX][y + startY][z + startZ];
			if (cell.cellType == (int)CellTypes.Circuit)
			{
				cell.cellState = 4;
				cell.cellModifier = 35;
				found++;
			}
		}
	}
}
