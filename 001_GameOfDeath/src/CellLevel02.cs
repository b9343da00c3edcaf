/*
 * Sets up and runs a level in which germs stream in from the far x face of the board toward a
 * branching membrane tube, and the player holds out until the enemy seed count falls to its win
 * threshold. Loading builds the tutorial overlay and the intro and dialogue scripts. BuildLevel
 * runs BuildScripts and carves the tube, and PlayIntro queues introScript, whose last steps switch
 * to play, spawn the first germs and start gameScriptSpawn. That script and MessageReceived form a
 * loop: each pass lowers EnemySeedCount, spawns a germ while the count stays above
 * seedThresholdWin, and requeues itself until End removes it. UpdateState compares cell counts
 * against the thresholds from InitializeHUD to end the level lost or won.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameOfDeath;
using SimpleEngine;
using CellGame.Resources;

public class CellLevel02 : CellLevel 
{

    /// <summary>
    /// introScript is queued by PlayIntro. gameScriptSpawn is built in BuildScripts and started by
    /// introScript's delegate, so BuildScripts must have run before that delegate fires.
    /// delayedDialogue is queued five seconds after the black fade-out.
    /// </summary>
    public SEProcess introScript, delayedDialogue, gameScriptSpawn;
    
    
    /// <summary>
    /// Head step of gameScriptSpawn; MessageReceived rewrites its duration after every spawn, so
    /// only the first wait uses the 3000 set in BuildScripts.
    /// </summary>
    SEPauser spawnPauser;
    
    /// <summary>
    /// Centre of the tube's mouth on the far x face; set in BuildLevel and used by SpawnRandomGerm
    /// to keep germs more than 10 units from it.
    /// </summary>
    GDVector3Int bracheaCenter1;
        
    public SEProcess CS03;

    #region Constructor / Initializers--------------------------------

    Texture2D
    	tex_01_01,
    	tex_01_02,
    	tex_01_03,
    	tex_01_04,
    	tex_02_01;
    	
    public CellLevel02(GDGame _game) : base(_game)
	{
        Name = "Lev02";
        
        hudOrders = Strings.OrdersLev02;

        subtitleColor = Color.DarkSlateGray;
        subtitleShadowColor = Color.Yellow;

        budFormationChance2 = 45;
    }
    
    /// <summary>
    /// Colour grid sampled by FillMembrane to tint membrane cells, so Preload must have run before
    /// BuildLevel draws the tube.
    /// </summary>
    Color[,] limbicPixels;
    
    public override void Preload()
    {
    	limbicPixels = GDUtils.LoadTextureData("Textures/RandomGrayscale");
    	
    	base.Preload();
    }
	
	public override void PreloadThreaded()
	{
		base.PreloadThreaded();

        SEProcess fadeOutBlack = game.black.GetFadeOutScript(1000);

        Texture2D texTutorialLev2;
        texTutorialLev2 = SECore.contentScratch.Load<Texture2D>("Textures/Tutorials/Tutorial_Lev02");

        SEWidgetBox boxBorder = new SEWidgetBox(game.spriteBatch, texTutorialLev2);
        boxBorder.Listeners.Add(game);
        // Scales the tutorial image to the screen height minus 120 pixels, keeping its aspect. For
        // example, a 720-pixel screen and a 1200-pixel-high image give 600/1200 = 0.5, so a
        // 1600-wide image becomes 800 wide and starts 400 left of screen centre.
        float scaleTutorial = (game.screenHeight - 120f) / texTutorialLev2.Height;
        boxBorder.Extent = new Rectangle(screenCenter.X - (int)(scaleTutorial * texTutorialLev2.Width) / 2,
        	screenCenter.Y - (int)(scaleTutorial * texTutorialLev2.Height) / 2,
        	(int)(scaleTutorial * texTutorialLev2.Width), (int)(scaleTutorial * texTutorialLev2.Height));

        SEWidgetText textOkay = new SEWidgetText(game.spriteBatch, ((Cell)game).uiFontSmallTitle);
        textOkay.Listeners.Add(game);
        textOkay.Text = Strings.Okay;
        textOkay.Color = Color.Red;
        // Placed 26 pixels below the box and started at alpha 0, so it only appears through
        // fadeInText.
        textOkay.Center = new Vector2((float)screenCenter.X, (float)(boxBorder.Extent.Bottom + 26));
        textOkay.Alpha = 0;

        // Callout anchors are given in tutorial-image pixels and mapped through the same scale
        // into the box's screen rectangle.
        SEWidgetText textBudFormation = GetTutorialText(Strings.Help_X3D, GetMappedPoint(796, 145, boxBorder.Extent, scaleTutorial), GDDirection.Right, boxBorder.Extent);
        SEWidgetText textGameObjective = GetTutorialText(Strings.Help_Visual_Lev02_Goal, GetMappedPoint(205, 780, boxBorder.Extent, scaleTutorial), GDDirection.Right, boxBorder.Extent);
        SEWidgetText textVector = GetTutorialText(Strings.Help_Vector_2, GetMappedPoint(668, 778, boxBorder.Extent, scaleTutorial), GDDirection.Left, boxBorder.Extent);
        SEWidgetText textGerms = GetTutorialText(Strings.Help_Visual_Lev02_Num_Germs, GetMappedPoint(1038, 459, boxBorder.Extent, scaleTutorial), GDDirection.Right, boxBorder.Extent);

        int intro_fade_time = 500;
        SEProcess fadeInText = new SEProcess();
        fadeInText.Processor = new SEProcessSynchronizerStatic();
        fadeInText.Add(boxBorder.GetFadeInScript(intro_fade_time));
        fadeInText.Add(textOkay.GetFadeInScript(intro_fade_time));
        fadeInText.Add(textBudFormation.GetFadeInScript(intro_fade_time));
        fadeInText.Add(textGameObjective.GetFadeInScript(intro_fade_time));
        fadeInText.Add(textVector.GetFadeInScript(intro_fade_time));
        fadeInText.Add(textGerms.GetFadeInScript(intro_fade_time));

        // Mirrors fadeInText widget for widget, so every widget faded in is also faded out after
        // the player confirms.
        SEProcess fadeOutObjectives = new SEProcess();
        fadeOutObjectives.Processor = new SEProcessSynchronizerStatic();
        fadeOutObjectives.Add(boxBorder.GetFadeOutScript(intro_fade_time));
        fadeOutObjectives.Add(textOkay.GetFadeOutScript(intro_fade_time));
        fadeOutObjectives.Add(textBudFormation.GetFadeOutScript(intro_fade_time));
        fadeOutObjectives.Add(textGameObjective.GetFadeOutScript(intro_fade_time));
        fadeOutObjectives.Add(textVector.GetFadeOutScript(intro_fade_time));
        fadeOutObjectives.Add(textGerms.GetFadeOutScript(intro_fade_time));

        GetHelpTextScript(new string[] { Strings.Help_Lev02_A1, Strings.Help_Lev02_A2, Strings.Help_Lev02_A3 },
			new Color[] { Color.LightYellow, Color.Red, Color.Yellow });

        SEProcess vectorScript = GetHelpTextScript(new string[] { Strings.Help_Vector_1, Strings.Help_Vector_2, Strings.Help_Vector_3 }, new Color[] { Color.DarkSalmon, Color.White, Color.White });
        introScript = new SEProcess();
        // Steps run in the order added: mark voice as playing, wait one second, fade the tutorial
        // in, wait for the player, fade it out, show the vector hints, then start play.
        introScript.Type = SEProcessType.Asynchronous;
        introScript.Add(new SEDelegator(delegate (object o) { voicePlaying = true; }));
        introScript.Add(new SEPauser(1000));
        introScript.Add(fadeInText);
        introScript.Add(GetPauserWaitForUser());
        introScript.Add(fadeOutObjectives);
        introScript.Add(vectorScript);
        // Leaves the Help state set in Start. The five germs spawned here do not lower
        // EnemySeedCount; only the SpawnAGerm message does. voiceLastFinishTime is pushed 5000 ms
        // past now.
        introScript.Add(new SEDelegator(delegate (object o) {
            SetDefaultSong();
            voicePlaying = false;
            voiceLastFinishTime = SECore.now + 5000;

		    game.GameState = GameState.Playing;
		    ((Cell)game).screenCurrent = CellScreens.Playing;

		    for (int i = 0; i < 5; i++)
                SpawnRandomGerm();

		    game.processHost.Add(gameScriptSpawn);
        }));
        // The black cover fades out only after play has begun and spawning has been queued.
        introScript.Add(fadeOutBlack);
        
        introScript.Add(new SEPauser(5000));
        introScript.Add(new SEDelegator(delegate (object o) {
            game.processHost.Add(delayedDialogue);
            
            PlayComputerVoice("Voice/Level02/02_intro");
        }));

        // Relative to when it is queued, this shows Help_X5A at 12 s, plays the strategy line at
        // 30 s, and shows A1 at 38 s, A2 at 44 s and A3 at 50 s.
        delayedDialogue = new SEProcess();
            delayedDialogue.Add(new SEPauser(12000));
            delayedDialogue.Add(new SEDelegator(delegate (object o) {
			    ((Cell)game).ShowHelpText(Strings.Help_X5A, 4000);
            }));
            delayedDialogue.Add(new SEPauser(18000));
            delayedDialogue.Add(new SEDelegator(delegate (object o) {
				PlayScriptedLine("Voice/Global/g_strategy_invincibleenemy_02");
            }));
            delayedDialogue.Add(new SEPauser(8000));
            delayedDialogue.Add(new SEDelegator(delegate (object o) {
			    ((Cell)game).ShowHelpText(Strings.Help_Lev02_A1, 4000);
            }));
            delayedDialogue.Add(new SEPauser(6000));
            delayedDialogue.Add(new SEDelegator(delegate (object o) {
			    ((Cell)game).ShowHelpTextWithColor(Strings.Help_Lev02_A2, 4000, Color.Red);
            }));
            delayedDialogue.Add(new SEPauser(6000));
            delayedDialogue.Add(new SEDelegator(delegate (object o) {
			    ((Cell)game).ShowHelpTextWithColor(Strings.Help_Lev02_A3, 4000, Color.Yellow);
            }));

        // Loaded into scratch here and unloaded in End; the path strings must match those used
        // there and in the playback calls.
        game.audioManager.LoadSoundScratch("Voice/Level02/02_intro");
        // The line the chain plays, which End unloads.
        game.audioManager.LoadSoundScratch("Voice/Global/g_strategy_invincibleenemy_02");
	}
    
    public override void InitializeHUD()
    {
        /*Force cancer to lose or win*/
        cancerThresholdLose = 13000;
        // The level is lost once JumpingCancer reaches cancerThresholdLose, and won only when
        // cancer is at or below this value and the seed count is at or below seedThresholdWin.
        cancerThresholdWin = 1000;
        
        cancerThresholdLosingRegion = 2000;
        cancerThresholdWinningRegion = 500;

        /*Configure cancer status messages*/
        cancerThresholdNearlyGone = 2500;
        cancerThresholdInvading = 4000;
        cancerThresholdOvergrown = 6000;
        cancerThresholdCritical = 9000;

        /*Draw bar representing how much cancer we have*/
        hudCancerDraw = true;

        /*Make the progress bar fill in with ticks as it grows*/
        hudCancerShowWinning = true;

        /*Some level like to play sounds when the progress bar grows or shrinks*/
        hudCancerBeingScored = true;

        /*If you start at the top and want to go down (so you lose when you reach 0)... Really not sure why this is seeds*/
        seedThresholdLose = 250;

        /*The number of seeds we begin with*/
        seedThresholdStart = seedThresholdLose;

        /*Force seeds to win at this number*/
        seedThresholdWin = 25;

        /*How close we want to be to winning before the progress bar is full*/
        seedThresholdLosingRegion = 0;

        /*Draw a progress bar for seeds*/
        hudSeedDraw = true;

        /*Center the seed HUD element with this padding distance between the HUD element*/
        hudSeedCenterPadding = 50;

        /*Tell the model that it should only draw as many cells as we want it to?*/
        hudSeedUseManualCount = true;

        /*Set the number of membrane cells we have at the beginning*/
        membraneThresholdStart = game.gameReactor.model.CountCellsOfType((int)CellTypes.Membrane);

        /*Force membrane to win at this number*/
        membraneThresholdWin = membraneThresholdStart;

        /*Force membrane to lose at this number*/
        membraneThresholdLose = 8000;

        /*How close we want to be to winning before the progress bar is full*/
        membraneThresholdWinningRegion = 0;

        /*How close we want to be to losing before the progress bar is full*/
        membraneThresholdLosingRegion = 2997;

        /*Membrane status messages*/
        membraneThresholdNearlyGone = 10000;
        membraneThresholdWeakened = 12000;
        membraneThresholdDamaged = 15000;
        membraneThresholdFine = 17000;

        /*Draw a progress bar for membrane*/
        hudMembraneDraw = true;

        // membraneThresholdStart and membraneThresholdWin both take the membrane cell count at the
        // time of this call; UpdateState ends the level lost once that count falls to 8000 or
        // below.
        base.InitializeHUD();
    }
    
    public override void Start(long now)
    {
    	base.Start(now);
    	
    	((Cell)game).hasBuckyfiber = false;
    	((Cell)game).hasBullets = true;
    	((Cell)game).hasCutter = false;
    	
        // Only bullets are enabled. The Help state makes UpdateState skip its checks until
        // introScript switches to Playing, and 250 matches seedThresholdStart.
        game.GameState = GameState.Help;
        ((Cell)game).screenCurrent = CellScreens.Help;
        ((Cell)game).EnemySeedCount = 250;
    }
    
    /// <summary>
    /// Left empty; music starts through SetDefaultSong inside introScript once play begins.
    /// </summary>
    public override void StartMusic()
    {
    }
    
    public override void PlayIntro()
    {
        game.processHost.Add(introScript);
    }
    
    #endregion
    
    #region Cut scenes------------------------------------------------

    public void BuildCutScene()
    {
        // Alpha 255 covers the screen fully in black.
        game.black.Alpha = 255;
    }

    #endregion
    
    #region Board construction----------------------------------------

    public override void BuildLevel()
    {
    	// Runs first so gameScriptSpawn and spawnPauser exist before introScript can queue them.
    	BuildScripts();
    	
        game.skybox = new SESkyBox(game.Content, "skyboxes\\TeethGray");
        SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.2f, 0.2f, 0.2f, (1));
        ambientThrobColor = new Vector3(0.35f, 0.35f, 0.25f);
        whiteThrobColor = new Vector3(0.1f, 0.1f, 0.1f);

        ((Cell)game).LoadScreenMove(0.3f);
        
		int[] boardDim = game.BoardSize;
        GDCell[][][] flatBoard = game.gameReactor.model.BrushData.fastCells;
    int xMin = game.gameReactor.reactor.ReactionAreaStart.X;
            int yMin = game.gameReactor.reactor.ReactionAreaStart.Y;
            int zMin = game.gameReactor.reactor.ReactionAreaStart.Z;

            int xMax = game.gameReactor.reactor.ReactionAreaEnd.X;
            int yMax = game.gameReactor.reactor.ReactionAreaEnd.Y;
            int zMax = game.gameReactor.reactor.ReactionAreaEnd.Z;

        GDShapeFlipperArgs args = new GDShapeFlipperArgs();
        
        // Sits on the board's last x index. A 100×100×100 board gives (100, 35, 55).
        bracheaCenter1 = new GDVector3Int(boardDim[0], (int)(boardDim[1] * 0.35f), (int)(boardDim[2] * 0.55f));
        
		// The trunk has radius 8 and thickness 3, points mostly along -x into the board, runs for
		// 20% of the board width, and fills its cells through FillMembrane.
		args.startEllipsis.center = bracheaCenter1;
        args.startEllipsis.rShort = 8;
        args.startEllipsis.rLong = 8;
        args.startEllipsis.thickness = 3;
        args.startEllipsis.orientation = new Vector3(-1, -0.1f, -0.1f);
        args.startEllipsis.longAxisOffset = 0;
        args.startEllipsis.function = FillMembrane;
        args.distance = (int)(boardDim[0] * 0.2f);
        args.functionOffsetAttenuation = new SEFunctionSine(){ Cycles = 0.1f, Coeff = 25};
        
        args.offsetVector = new Vector3(0, 1, 1);
        
        GDShapeFlipperArgs args2 = args;
        args2.startEllipsis.rShort = 6;
        args2.startEllipsis.rLong = 6;
        args2.functionOffsetAttenuation = new SEFunctionSine(){ Cycles = 0.1f, Coeff = 20, Start = MathHelper.TwoPi / 10 };
        
        args2.offsetVector = new Vector3(0, 1, 1);

        // The trunk splits into two radius-6 branches of 30% board width. Each of them splits
        // again into two radius-4 branches of 60%, and every joint blends over 10%. On a 100-wide
        // board that gives 20, 30 and 60 cells, with a blend of 10.
        GDShapeJointArgs[] jointArgsArray1 = new GDShapeJointArgs[2];
        for (int i = 0; i < jointArgsArray1.Length; i++)
        {
            jointArgsArray1[i].blendDistance = (int)(boardDim[0] * 0.1f);
            jointArgsArray1[i].newFlipper = args2;
            jointArgsArray1[i].newFlipper.distance = (int)(boardDim[0] * 0.3f);
        }
        jointArgsArray1[0].newFlipper.startEllipsis.orientation = new Vector3(-1, -0.3f, 0.3f);
        jointArgsArray1[1].newFlipper.startEllipsis.orientation = new Vector3(-1, 0.1f, -0.3f);
        
        GDShapeFlipperArgs args3 = args;
        args3.startEllipsis.rShort = 4;
        args3.startEllipsis.rLong = 4;
        args3.functionOffsetAttenuation = new SEFunctionSine(){ Cycles = 0.1f, Coeff = 20, Start = MathHelper.TwoPi / 5 };
        args3.offsetVector = new Vector3(0, 1, 1);
        
        GDShapeJointArgs[] jointArgsArray2 = new GDShapeJointArgs[2];
        for (int i = 0; i < jointArgsArray2.Length; i++)
        {
            jointArgsArray2[i].blendDistance = (int)(boardDim[0] * 0.1f);
            jointArgsArray2[i].newFlipper = args3;
            jointArgsArray2[i].newFlipper.distance = (int)(boardDim[0] * 0.6f);
        }
        jointArgsArray2[0].newFlipper.startEllipsis.orientation = new Vector3(-1, -0.7f, 0.6f);
        jointArgsArray2[1].newFlipper.startEllipsis.orientation = new Vector3(-1, -0.1f, 0.1f);
        
        GDShapeJointArgs[] jointArgsArray3 = new GDShapeJointArgs[2];
        for (int i = 0; i < jointArgsArray3.Length; i++)
        {
            jointArgsArray3[i].blendDistance = (int)(boardDim[0] * 0.1f);
            jointArgsArray3[i].newFlipper = args3;
            jointArgsArray3[i].newFlipper.distance = (int)(boardDim[0] * 0.6f);
        }
        jointArgsArray3[0].newFlipper.startEllipsis.orientation = new Vector3(-1, 0, 0.1f);
        jointArgsArray3[1].newFlipper.startEllipsis.orientation = new Vector3(-1, 0.5f, -0.4f);
        
        // Hangs the second level of branches off the two first-level branches, one array each.
        jointArgsArray1[0].joints = jointArgsArray2;
        jointArgsArray1[1].joints = jointArgsArray3;
            
        ((Cell)game).LoadScreenMove(0.6f);
        
        // Carves the whole tree in one call; the load bar moves from 0.6 to 1.0 once it returns.
        GDUtils.DrawTube(args, jointArgsArray1);

        ((Cell)game).LoadScreenMove(1.0f);
    }
    
    public void BuildScripts()
    {
        spawnPauser = new SEPauser(1000 * 3);
        // One pass waits on spawnPauser and then sends SpawnAGerm to this level; MessageReceived
        // requeues the process to repeat it.
        gameScriptSpawn = new SEProcess();
            gameScriptSpawn.Add(spawnPauser);
            gameScriptSpawn.Add(new SEMessageSender(this, "SpawnAGerm"));
            
    }
    
    public override void FillMembrane(GDCell cell)
    {
        // Picks a random pixel from the first 100×100 of limbicPixels and sets alpha 32, then
        // stores the packed colour as both the cell modifier and the voxel colour.
        Color color = limbicPixels[GDUtils.Random(100), GDUtils.Random(100)];
        color.A = 32;
        
        cell.cellType = (int)CellTypes.Membrane;
        cell.cellState = (int)MembraneStates.Normal;
        cell.cellModifier = (int)color.PackedValue;
        cell.voxel.color = (int)color.PackedValue;
    }
    
    public override void UpdateState()
    {
        base.UpdateState();
        
        // No win or loss checks run while the tutorial is showing.
        if (game.GameState == GameState.Help)
            return;
        
        // A missing Membrane entry counts as total membrane loss and ends the level lost.
        if (!counts.ContainsKey((int)CellTypes.Membrane))
        {
    		DoneMessage = "LevelLost";
        	CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }

        //Lose if the cell is too
        //small (membrane score)
        if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
            counts.Add((int)CellTypes.JumpingCancer, 0);
        
        // The JumpingCancer entry was defaulted to 0 above, so the cancer lookups below cannot
        // miss. Loss checks come before the win check, so an update meeting both ends in a loss.
        if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose)
        {
    		DoneMessage = "LevelLost";
        	CallData = CellLevelLostReason.MembraneFailed;
            End();
            return;
        }

        //Lose if cancer has
        //overgrown the level
        if (counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
        {
            DoneMessage = "LevelLost";
        	CallData = CellLevelLostReason.CancerOverrun;
            End();
            return;
        }
        
        // Both conditions must hold. For example, at 25 seeds with 1200 cancer cells the level
        // keeps running until cancer falls to 1000.
        if (((Cell)game).EnemySeedCount <= seedThresholdWin && counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin)
        {
            DoneMessage = "LevelWon";
            CallData = CellLevelWonReason.Lev2Done;
            End();
        }
    }
    
    public override void End()
    {
    	
    	// Removing both processes stops the spawn loop and keeps introScript's delegate from
    	// restarting it after the level ends.
    	if (game.processHost.Processables.Contains(introScript))
    		game.processHost.Remove(introScript);
    	if (game.processHost.Processables.Contains(gameScriptSpawn))
    		game.processHost.Remove(gameScriptSpawn);

        // On a later End call while terminated is set, unloading and base.End are skipped.
        if (!terminated)
        {
	            game.audioManager.UnloadSound("Voice/Level02/02_intro");
	            game.audioManager.UnloadSound("Voice/Global/g_strategy_invincibleenemy_02");

            base.End();
        }

    }
    
    
    public override void MessageReceived(SEMessage message)
    {
    	base.MessageReceived(message);
    	
        switch (message.name)
        {
            // Starting from 250, each pass decrements first and spawns only if the result is above
            // 25. 249 down to 26 spawn 224 germs, and 26→25 spawns none, which satisfies the seed
            // half of the win check.
            case "SpawnAGerm":
                ((Cell)game).EnemySeedCount--;
                if (((Cell)game).EnemySeedCount > seedThresholdWin)
                    SpawnRandomGerm();

                // The pause is rescheduled in a separate delayed message rather than inside this
                // handler.
                SECore.SendMessageDelayed("FinishSpawningAGerm", this);
            break;
            
            case "FinishSpawningAGerm":
                //Just finished spawning a germ
                SECore.messagePool.Return((SEMessageSender)message.callData);
                
                // Later waits use this random duration instead of the initial 3000.
                spawnPauser.duration = GDUtils.Random() * 15;
                // Requeuing closes the spawn loop; once terminated is set, the loop stops here.
                if (!terminated)
                    game.processHost.Add(gameScriptSpawn);
            break;
        }
    }

    /// <summary>
    /// Picks a random point in the reaction area's Y and Z ranges and spawns a germ there with
    /// velocity -8 along x and small random y and z parts.
    /// </summary>
    public void SpawnRandomGerm()
    {
        //Get a random point within our reaction box
        int x = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Z - game.gameReactor.reactor.ReactionAreaStart.Z) + game.gameReactor.reactor.ReactionAreaStart.Z;
        int y = GDUtils.Random(game.gameReactor.reactor.ReactionAreaEnd.Y - game.gameReactor.reactor.ReactionAreaStart.Y) + game.gameReactor.reactor.ReactionAreaStart.Y;

        // Local x holds a Z coordinate. The spawn point lies two cells inside the far x face, near
        // bracheaCenter1, and points within 10 units of it spawn nothing. On a 100-wide board,
        // (98, 35, 55) is about 2 units away and is skipped.
        Vector3 spawnHere = new Vector3(game.BoardSize[0] - 2, y, x);
        
        //Make sure the point isn't too close to the brachea
        if ((spawnHere - ((Vector3)bracheaCenter1)).Length() > 10)
            //Spawn a random germ
            ((Cell)(game)).SpawnGerm(spawnHere, new Vector3(-8, GDUtils.Random2() / 20, GDUtils.Random3() / 20));
    }

    #endregion
}
