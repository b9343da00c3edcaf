/*
 * Sets up and runs one level of a voxel cell game. Preload reads the ground texture's pixels, and
 * the threaded preload loads the cutscene panels, builds the cutscene process CS06 and builds
 * introScript. The last step of CS06 hands control to introScript. introScript leaves the help
 * screen and resumes play. BuildLevel fills the board with a seed sphere and membrane tubes
 * coloured by FillMembrane. InitializeHUD sets the thresholds that UpdateState checks on each
 * unpaused update to end the level, and End removes a pending introScript.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using GameOfDeath;
using SimpleEngine;


using CellGame.Resources;

public class CellLevel06 : CellLevel {
	/// <summary>
	/// Both textures are loaded in PreloadThreaded before BuildCutScene, which wraps them in widget
	/// boxes.
	/// </summary>
	Microsoft.Xna.Framework.Graphics.Texture2D tex_01_01, tex_01_02;
	public SimpleEngine.SEProcess introScript;
	public SEProcess CS06;

	/// <summary>
	/// Read by FillMembrane during BuildLevel, so Preload has to run before the level is built.
	/// </summary>
	private Color[,] limbicPixels;
	/// <summary>
	/// UpdateState counts updates in which more than 1000 DaisyCutter cells exist; the update after
	/// cutterCount passes 20 plays the info voice once. Start resets both fields.
	/// </summary>
	private bool playedHelpLine;
	private int cutterCount;

	public CellLevel06(GDGame _game) : base (_game){
		Name = "Lev06";
        hudOrders = Strings.OrdersLev06;
        budFormationChance2 = 50;
	}

	public override void Preload() {
		limbicPixels = GDUtils.LoadTextureData(@"Textures/BrownGround");
		base.Preload();
	}

	public override void PreloadThreaded() {
		base.PreloadThreaded();

		tex_01_01 = SECore.contentScratch.Load<Texture2D>(@"Textures/Scenes/CS06/CS06_Page01_Panel01");
		tex_01_02 = SECore.contentScratch.Load<Texture2D>(@"Textures/Scenes/CS06/CS06_Page01_Panel02");

		// CS06's last step reads introScript only when it runs, so it can be built here before
		// introScript is assigned.
		BuildCutScene();

		SEProcess newLevelScript = game.black.GetFadeOutScript(1000);

        // The four lines and four colours pair up by index: the line at index i is shown in the
        // colour at index i.
        String[] helpLines = new String[] { Strings.NewWeapon,
            Strings.Help_Lev06_A0, Strings.Help_Lev06_A1, Strings.Help_Lev06_A2_PC };

        Color[] helpLineColors = new Color[] { Color.LightYellow, Color.Lime, Color.White, Color.White };

        SEProcess newDurationHelpLine4Script = GetHelpTextScript(helpLines, helpLineColors);

		// Step order: pause on the help screen, show the help lines, resume play, wait 1000, fade,
		// wait 4000, then play the intro voice.
		introScript = new SEProcess();
		introScript.Type = 1;
		introScript.Add(new SEDelegator(delegate(object o) {
			game.GameState = GameState.Paused;
			((Cell)game).screenCurrent = CellScreens.Help;
			voicePlaying = true;
		}));

		introScript.Add(newDurationHelpLine4Script);
		introScript.Add(new SEDelegator(delegate(object o) {
			voicePlaying = false;
			// Sets voiceLastFinishTime to 5000 past SECore.now.
			voiceLastFinishTime = SECore.now + 5000;
            game.GameState = GameState.Playing;
            ((Cell)game).screenCurrent = CellScreens.Playing;
            this.SetDefaultSong();
		}));

		introScript.Add(new SEPauser(1000));

		introScript.Add(newLevelScript);
		introScript.Add(new SEPauser(4000));
		introScript.Add(new SEDelegator(delegate(object o) {
			PlayComputerVoice(@"Voice/Level06/06_intro1");
		}));

		// Both clips are loaded now so that PlayComputerVoice can play them later, here and in
		// UpdateState.
		game.audioManager.LoadSoundScratch(@"Voice/Level06/06_info1");
		game.audioManager.LoadSoundScratch(@"Voice/Level06/06_intro1");
	}

	public override void InitializeHUD() {
        // UpdateState ends the level as lost at 40000 or more jumping cancer cells. A win needs at
        // most 2000 of them plus at most seedThresholdWin seeds.
        cancerThresholdLose = 40000;
        cancerThresholdWin = 2000;
        cancerThresholdNearlyGone = 5000;
        cancerThresholdInvading = 10000;
        cancerThresholdOvergrown = 20000;
        cancerThresholdCritical = 32000;
        hudCancerDraw = true;
        hudCancerShowWinning = true;
        hudCancerBeingScored = true;
        hudCancerState = HUDState.Won;

        // Counts the seeds that are not in the grey (17,17,17) filler state and adds 10. Example:
        // 500 seeds with 300 grey gives 500 - 300 + 10 = 210.
        seedThresholdLose = game.gameReactor.model.CountCellsOfType((int)CellTypes.Seed) -
            game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)new Color(17, 17, 17, 255).PackedValue) + 10;
        seedThresholdStart = seedThresholdLose;
        seedThresholdWin = 5;
        seedThresholdLosingRegion = 0;
        hudSeedDraw = true;

        // The membrane win threshold equals the count at start, so it is whatever BuildLevel
        // produced.
        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);
        membraneThresholdWin = membraneThresholdStart;
        membraneThresholdWinningRegion = 0;
        hudMembraneDraw = true;
        // UpdateState loses the level once the membrane count drops to 13000 or below.
        membraneThresholdLose =	13000;
        membraneThresholdLosingRegion = 2997;
        membraneThresholdNearlyGone = 16000;
        membraneThresholdWeakened = 19000;
        membraneThresholdDamaged = 23000;
        membraneThresholdFine = 26000;

		base.InitializeHUD();
	}

    public override void Start(long now) {
        base.Start(now);

		((Cell)game).hasBuckyfiber = true;
		((Cell)game).hasBullets = true;
		((Cell)game).hasCutter = true;

		// Reset on each start, so a replayed level can play the info voice again.
		playedHelpLine =  false;
		cutterCount = 0;

		hudCancerState = HUDState.Won;
		// Starts paused on the help screen; introScript later switches to Playing.
		game.GameState = GameState.Paused;
		((Cell)game).screenCurrent = CellScreens.Help;

		((Cell)game).EnemySeedCount = game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)Color.Black.PackedValue) +
			game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)new Color(0, 0, 17, 255).PackedValue) +
			game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)new Color(0, 0, 34, 255).PackedValue) +
			game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)new Color(0, 0, 51, 255).PackedValue);

		int remover = game.gameReactor.model.CountCellsOfTypeAndState((int)CellTypes.Seed, (int)new Color(17, 17, 17, 255).PackedValue);
	}

	/// <summary>
	/// Left empty; introScript's resume step calls SetDefaultSong.
	/// </summary>
	public override void StartMusic() {
	}

    public override void PlayIntro() {
        // CS06 comes from BuildCutScene in PreloadThreaded; this only queues it.
        game.processHost.Add(CS06);
    }

    public void BuildCutScene() {
		// Builds only once; later calls keep the existing process.
		if(CS06 == null) {
			SEWidgetBox box_1A, box_1B;

			box_1A = new SEWidgetBox(game.spriteBatch, tex_01_01);
			box_1A.Listeners.Add((game));
			box_1A.Extent = GetPanelExtentCentered(tex_01_01);
			box_1A.Layer = 1001;

			box_1B = new SEWidgetBox(game.spriteBatch, tex_01_02);
			box_1B.Listeners.Add(game);
			box_1B.Extent = GetPanelExtentCentered(tex_01_02);
			box_1B.Layer = 1002;

			// Steps: pause and switch to the CS06 screen, play the voice, fade panel A in over
			// 1000, wait 1000, subtitle for 4000, wait 1500, fade B in and A out over 500 each,
			// wait 1500, fade B out, then queue introScript.
			CS06 = new SEProcess();
			CS06.Type = 1;
			CS06.Add(new SEDelegator(delegate(object o) {
				game.GameState = GameState.Paused;
				((Cell)game).screenCurrent = CellScreens.CS06;
				voicePlaying = true;
			}));

            CS06.Add(new SEDelegator(delegate(object o) {
                game.audioManager.Play(@"Voice/CS06/CS06");
            }));
			
			CS06.Add(box_1A.GetFadeInScript(1000));

			CS06.Add(new SEPauser(1000));

			CS06.Add(new SEDelegator(delegate(object o) {
				((Cell)game).ShowSubtitle(Strings.CS06A,4000);
			}));

			CS06.Add(new SEPauser(1500));

			CS06.Add(box_1B.GetFadeInScript(500));
			CS06.Add(box_1A.GetFadeOutScript(500));

			CS06.Add(new SEPauser(1500));

			CS06.Add(box_1B.GetFadeOutScript(1000));
		
			CS06.Add(new SEDelegator(delegate(object o) {
				// If the level ends before introScript finishes, End removes it from the host.
				game.processHost.Add(introScript);
			}));
		}
	}

	public override void BuildLevel() {

		game.skybox = new SESkyBox(((Cell)game).Content, @"skyboxes\Fibers");
		SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.0000f,0.0300f,0.0600f, 1f);
		ambientThrobColor = new Vector3(0.15f, 0.25f, 0.35f);
		whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);

		((Cell)game).LoadScreenMove(.3f);

		// These bounds from the board size are replaced below by the reactor's reaction area.
		int[] boardExtents = game.BoardSize;
		int x,y,z,
		startX = 0, startY = 0, startZ = 0,
		endX = boardExtents[0], endY = boardExtents[1], endZ = boardExtents[2], i;

		GDCell[][][] cells = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;

		ac.cellType = (int)CellTypes.JumpingCancer;
		ac.cellTypeChanged = true;
		ac.colorChanged = true;
		ac.color = JumpingCancer.GetBudColor(300);
		ac.cellState = 2;
		ac.cellStateChanged = true;
		ac.cellModifierChanged = true;
		ac.cellModifier = 300;

		// Cells on or outside these bounds are cleared by the loop below.
		startX = game.gameReactor.reactor.ReactionAreaStart.X;
		startY = game.gameReactor.reactor.ReactionAreaStart.Y;
		startZ = game.gameReactor.reactor.ReactionAreaStart.Z;
		endX = game.gameReactor.reactor.ReactionAreaEnd.X;
		endY = game.gameReactor.reactor.ReactionAreaEnd.Y;
		endZ = game.gameReactor.reactor.ReactionAreaEnd.Z;

		// Turf
		GDVector3Int sphereCenter;
		{
		
		// The sphere sits 35 in from the maximum x and z edges and 15 below the middle height. A
		// 128-cube board would put it at (93, 49, 93).
		sphereCenter = new GDVector3Int(boardExtents[0]-35,boardExtents[1]/2-15,boardExtents[2]-35);
		int innerRadius = 9;

		for(x=0; x<boardExtents[0]; x++) {
			for(y=0; y<boardExtents[1]; y++) {
				for(z=0; z<boardExtents[2]; z++) {
					// Uses <= and >=, so the boundary planes themselves are emptied too.
					if (x <= startX || x >= endX || y <= startY || y >= endY || z <= startZ || z >= endZ) {
						cells[x][y][z].voxel.color = 0; continue;
					}
					GDVector3Int pt = new GDVector3Int(x,y,z);
					if (InsideSphere(pt, sphereCenter, innerRadius)) {

						float distToLight = (float)Math.Sqrt((pt.X-sphereCenter.X)*(pt.X-sphereCenter.X) +
							(pt.Y-sphereCenter.Y)*(pt.Y-sphereCenter.Y) +
							(pt.Z-sphereCenter.Z)*(pt.Z-sphereCenter.Z));

						int chance = 5+(int)(70f * ((innerRadius-distToLight-1)/innerRadius));
						// The rounded distance picks the chance: 0 to 3 give 100, 5 or 6 give 40,
						// 9 gives 30, and 4, 7 and 8 give 0. Example: offset (3,4,0) has distance
						// 5, so the chance is 40.
						distToLight = (int)Math.Round(distToLight);
						if(distToLight == 0 || distToLight == 1 || distToLight == 2 || distToLight == 3)
							chance = 100;
						else if(distToLight == 5 || distToLight == 6)
							chance = 40;
						else if(distToLight == 9)
							chance = 30;
						else
							chance = 0;

						// Cells that fail the roll fall to the outer else and become grey
						// (17,17,17) filler seeds.
						int d = GDUtils.Random();
						if(d < chance) {

							// Cells at distance 2 become a light (238) seed with a magenta
							// modifier when Random2 is below 25; the rest become grey filler.
							if(distToLight == 2) {
								if(GDUtils.Random2() < 25) {
									cells[x][y][z].cellType = (int)CellTypes.Seed;
									cells[x][y][z].cellState = (int)new Color(238,238,238,255).PackedValue;
									cells[x][y][z].cellModifier = (int)new Color(255,0,255,255).PackedValue;
									cells[x][y][z].voxel.color = (int)new Color(238,238,238,255).PackedValue;										
								}
								else {
									cells[x][y][z].cellType = (int)CellTypes.Seed;
									cells[x][y][z].cellState = (int)new Color(17,17,17,255).PackedValue;
									cells[x][y][z].cellModifier = (int)Color.Black.PackedValue;
									cells[x][y][z].voxel.color = (int)new Color(17,17,17,255).PackedValue;								
								}
							}
							else {
								cells[x][y][z].cellType = (int)CellTypes.Seed;
								cells[x][y][z].cellModifier = (int)Color.Blue.PackedValue;
								// Maps Random2 into four bands: 30 gives round(1.2 + 0.5) = 2, the
								// (0,0,17) state. Results outside 1 to 4 match no case and leave
								// that cell's state and voxel colour as they were.
								int color = (int)Math.Round(((GDUtils.Random2()/25f) + .5f));
								switch(color) {
									case 1:
										cells[x][y][z].cellState = (int)Color.Black.PackedValue;
										cells[x][y][z].voxel.color = (int)Color.Black.PackedValue;										
										break;
									case 2:
										cells[x][y][z].cellState = (int)new Color(0,0,17,255).PackedValue;
										cells[x][y][z].voxel.color = (int)new Color(0,0,17,255).PackedValue;										
										break;
									case 3:
										cells[x][y][z].cellState = (int)new Color(0,0,34,255).PackedValue;
										cells[x][y][z].voxel.color = (int)new Color(0,0,34,255).PackedValue;										
										break;
									case 4:
										cells[x][y][z].cellState = (int)new Color(0,0,51,255).PackedValue;
										cells[x][y][z].voxel.color = (int)new Color(0,0,51,255).PackedValue;										
										break;
								}
							}
						}
						else {
							cells[x][y][z].cellType = (int)CellTypes.Seed;
							cells[x][y][z].cellState = (int)new Color(17,17,17,255).PackedValue;
							cells[x][y][z].cellModifier = (int)Color.Black.PackedValue;
							cells[x][y][z].voxel.color = (int)new Color(17,17,17,255).PackedValue;
						}
					}
					else {
						cells[x][y][z].voxel.color = 0;
					}
				}
			}
		}
		}
		((Cell)game).LoadScreenMove(.5f);

		// Membrane

		GDShapeFlipperArgs baseArgs;
		GDShapeJointArgs jointArgs1, jointArgs2;
		// default() and field writes on it work because these are structs. The joints' newFlipper
		// copies are taken below, so later changes to baseArgs do not reach them; only their
		// orientations are set per tube.
		baseArgs = default(GDShapeFlipperArgs);
		baseArgs.startEllipsis.center = new GDVector3Int(boardExtents[0]/2+20, 0, boardExtents[2]-20);
		baseArgs.startEllipsis.rShort = 2;
		baseArgs.startEllipsis.rLong = 2;
		baseArgs.startEllipsis.thickness = 2;
		baseArgs.startEllipsis.orientation = new Vector3(0, 1, 0);
		baseArgs.startEllipsis.longAxisOffset = 0;
		baseArgs.startEllipsis.function = FillMembrane;
		baseArgs.distance = 40;

		jointArgs1 = default(GDShapeJointArgs);
		jointArgs2 = default(GDShapeJointArgs);

		jointArgs1.blendDistance = 35;
		jointArgs1.newFlipper = baseArgs;
		jointArgs1.newFlipper.distance = 120;

		jointArgs2.blendDistance = 35;
		jointArgs2.newFlipper = baseArgs;
		jointArgs2.newFlipper.distance = 120;

		// Five parallel arrays of 11 entries are indexed together by the loop. A new tube needs
		// one entry in each, or the loop, bounded by distances.Length, indexes past a shorter
		// array.
		int[] distances = new int[]	{ 10, 17, 23, 15,		20,  7,  8,			17,		15,		45		, 5		};

		// Some starts lie on the top face (y equals boardExtents[1]) or beyond the x or z extent.
		GDVector3Int[] centers = new GDVector3Int[] {new GDVector3Int(40, 0, boardExtents[2]/2+30),
			new GDVector3Int(boardExtents[0]-20, 0, 20), new GDVector3Int(boardExtents[0]/2, 0, boardExtents[2]/2), 
			new GDVector3Int(boardExtents[0]/2+15, boardExtents[1], boardExtents[2]/2-20),
			new GDVector3Int(boardExtents[0]/2-55, boardExtents[1], boardExtents[2]/2), new GDVector3Int(boardExtents[0]-53, 0,20),
			new GDVector3Int(boardExtents[0]/2-25,boardExtents[1], boardExtents[2]/2-10), 
			new GDVector3Int(boardExtents[0]+5, 0, 50), new GDVector3Int(boardExtents[0]/2+23, boardExtents[1], boardExtents[2]/2+15),
			new GDVector3Int(boardExtents[0]/2-35, boardExtents[1], boardExtents[2]+10), new GDVector3Int(boardExtents[0]/2-55, boardExtents[1], boardExtents[2]/2+20)};

		Vector3[] orient = new Vector3[] {new Vector3(-.9f,1,.5f), new Vector3(-.9f,1,.5f), new Vector3(-.9f,1,.5f), 
			new Vector3(.5f, -1, -.9f), new Vector3(.5f, -1, -.9f), new Vector3(-.9f,1,.5f), new Vector3(.5f, -1, -.9f),
			new Vector3(-.9f,1,.5f), new Vector3(.5f, -1, -.9f),  new Vector3(.5f, -1, -.9f),  new Vector3(.5f,-1,-.9f)};

		Vector3[] orient2 = new Vector3[] {new Vector3(-.5f,.6f,.9f), new Vector3(-.5f,.6f,.9f), new Vector3(-.5f,.6f,.9f), 
			new Vector3(.9f, -.6f, -.5f), new Vector3(.9f, -.4f, -1), new Vector3(-.5f,.6f,.9f), new Vector3(.9f, -.6f, -.5f),
			new Vector3(-.5f,.6f,.9f), new Vector3(.9f, -.6f, -.5f),  new Vector3(.9f, -.6f, -.5f), new Vector3(.3f,-.6f,-.5f)};

		Vector3[] orientFlippy = new Vector3[] {new Vector3(-.5f,1.4f,.9f), new Vector3(-.5f,1.4f,.9f), new Vector3(-.5f,1.4f,.9f), 
			new Vector3(.9f, -1.4f, -.5f), new Vector3(.9f, -1.4f, -.9f), new Vector3(-.5f,1.4f,.9f), new Vector3(.9f, -1.4f, -.5f),
			new Vector3(-.5f,1.4f,.9f), new Vector3(.9f, -1.4f, -.5f),  new Vector3(.9f, -1.4f, -.5f),  new Vector3(.4f,-1.4f,-.5f)};

		for(i=0; i<distances.Length; i++) {
			baseArgs.distance = distances[i];
			baseArgs.startEllipsis.center = centers[i];
			baseArgs.startEllipsis.orientation = orient[i];
			jointArgs1.newFlipper.startEllipsis.orientation = orient2[i];
			jointArgs2.newFlipper.startEllipsis.orientation = orientFlippy[i];

			GDUtils.DrawTube(baseArgs, new GDShapeJointArgs[] {jointArgs1, jointArgs2});
			((Cell)game).LoadScreenMove(.5f+.5f * ((i+1f) / distances.Length));
		}

	}

	public override void FillMembrane(GDCell cell) {
		// Samples a random pixel, then forces alpha to 32 and green to 255. The packed colour is
		// stored both as the modifier and as the voxel colour.
		Color c = limbicPixels[GDUtils.Random(100), GDUtils.Random(100)];
		c.A = 32;
		c.G = 255;

		cell.cellType = (int)CellTypes.Membrane;
		cell.cellState = 0;
		cell.cellModifier = (int)c.PackedValue;
		cell.voxel.color = (int)c.PackedValue;
	}

	public override void UpdateState() {
		base.UpdateState();
		
		// No win or loss is checked while paused, which covers the cutscene and the help screen.
		if (game.GameState == GameState.Paused) { return; }
		
		// A missing key means no membrane cells remain; checking it first keeps the indexing below
		// valid.
		if (!counts.ContainsKey( (int)CellTypes.Membrane ) ){
			DoneMessage = "LevelLost";
			CallData = CellLevelLostReason.MembraneFailed;
			End();
			return;
		}

		if (!playedHelpLine && counts.ContainsKey((int)CellTypes.DaisyCutter) &&
			counts[(int)CellTypes.DaisyCutter] > 1000) {
				cutterCount++;
				if (cutterCount > 20) {
					playedHelpLine = true;
					PlayComputerVoice(@"Voice/Level06/06_info1");
				}
		}
		
		// Adds zero counts so the indexing below cannot throw on absent types.
		if (!counts.ContainsKey((int)CellTypes.JumpingCancer)) { counts.Add((int)CellTypes.JumpingCancer,0); }
		if (!counts.ContainsKey((int)CellTypes.Seed)) { counts.Add((int)CellTypes.Seed, 0); }
		// Checks run in this order: membrane loss, then cancer loss, then the win, which needs
		// both counts low. Example: 4 seeds with 2500 cancer cells does not yet win.
		if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose)  {
			DoneMessage = "LevelLost";
			CallData = CellLevelLostReason.MembraneFailed;
			End();
			return;
		}
		else if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)  {
			DoneMessage = "LevelLost";
			CallData = CellLevelLostReason.CancerOverrun;
			End();
			return;
		}
		else if (counts[(int)CellTypes.Seed] <= seedThresholdWin && 
			counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin) {
			DoneMessage = "LevelWon";
			CallData = CellLevelWonReason.Lev6Done;
			End();
		}
	}

	public override void End() {
		// Make sure a second cutscene doesn't play
		if (game.processHost.Processables.Contains(introScript)) {
			game.processHost.Remove(introScript);
		}

		// Calls base.End only while terminated is false.
		if (!terminated) {
			base.End();
		}
	}

	public override void MessageReceived(SEMessage message) {
		base.MessageReceived(message);
	}

}
