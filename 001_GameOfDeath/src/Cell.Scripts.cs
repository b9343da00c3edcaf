/*
 * Builds the game's front-end and flow scripts: widgets, dialogs and menus, plus the SEProcess
 * chains that animate them and move the game between title, menu, loading, playing, paused, lost
 * and won states. Each script is a chain of steps (pausers, fades, message senders and delegators)
 * added in the order they should run. Scripts start one another by handing a script to
 * processHost.Add, often from a delegator at the end of a chain. Many chains share single
 * instances: fadeInBlack, fadeOutBlack, the black overlay, and one waitForYesNoResponse pauser
 * that listens to every yes/no dialog. Fields such as waitingToLoadNextLevel, waitingToStartGame,
 * waitingToSignIn, levelIsBuilt and Level carry state between scripts, and each delegator reads
 * them when it runs, not when it is built.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using GameOfDeath;
using CellGame;

public partial class Cell: GDGame
{
	/// <summary>
	/// Must run after spriteBatch, the fonts, textures, black, drawRect, scale and the screen sizes
	/// are set, because every widget, extent and fade below is computed from them at build time.
	/// Delegates created here read fields such as introScriptEnd, exitStartScript and
	/// playTrialGameScript only when they run, so they can name fields that are assigned further
	/// down.
	/// </summary>
	public virtual void BuildScripts()
	{
		// Small notice anchored to the lower-right of drawRect. The center x is Right −
		// textWidth/2 − 15, so the text's right edge sits 15 px inside the edge: with Right 1280
		// and a 200 px measure, the center x is 1280 − 100 − 15 = 1165 and the text spans 1065 to
		// 1265. The center y is one line height plus 10 px above Bottom.
		savingGameText = new SEWidgetText(spriteBatch,uiFont);
		savingGameText.Listeners.Add(this);
        savingGameText.Text = CellGame.Resources.Strings.SavingGame;
		Vector2 measure = uiFont.MeasureString(CellGame.Resources.Strings.SavingGame);
        savingGameText.Center = new Vector2((float)drawRect.Right - measure.X / 2.0f - 15, drawRect.Bottom - uiFont.LineSpacing-10);
		
		// Holds the notice for 1500 ms, then runs its 1500 ms fade-out script, so it clears about
		// 3 s after the chain starts.
		savingGameTextDelayedFade = new SEProcess();
		savingGameTextDelayedFade.Type = SEProcessType.Destroy;
		savingGameTextDelayedFade.Add( new SEPauser(1500));
		savingGameTextDelayedFade.Add(savingGameText.GetFadeOutScript(1500,0.6f));
		
        #region BuildHelpText()
        // Help banner on Layer 10000, centered horizontally and 150 px above the bottom of
        // drawRect, with a yellow background and a light shadow.
        SpriteFont fnt = uiFontSmallTitle;

        helpText = new SEWidgetText(spriteBatch,fnt);
        helpText.Layer = 10000;
        helpText.Text = CellGame.Resources.Strings.Help;
        helpText.Center = new Vector2(screenWidth / 2, drawRect.Y + drawRect.Height - 150);
        helpText.backgroundColor = Color.Yellow;
        helpText.shadowAlpha = 0.35f;
        helpText.Listeners.Add(this);

        helpTextPauser = new SEPauser(5000);
        // The chain runs a 500 ms fade-in, the 5000 ms hold kept in helpTextPauser, and a 500 ms
        // fade-out, about 6 s in all.
        helpTextScript = new SEProcess();
        helpTextScript.Type = SEProcessType.Destroy;

        //this should persist
        PersistentProcesses.Add(helpTextScript.Name);

        helpTextScript.Add(helpText.GetFadeInScript(500));

        helpTextScript.Add(helpTextPauser);
        helpTextScript.Add(helpText.GetFadeOutScript(500));
        #endregion
		
		
        #region BuildMembraneGlitch()
        // Six separate 200 ms pausers, one per gap. Each is followed by a delegator that calls
        // Glitch, so one run gives six glitches spaced 200 ms apart, the last about 1.2 s after
        // the start.
        glitchPauser1 = new SEPauser(200);
        glitchPauser2 = new SEPauser(200);
        glitchPauser3 = new SEPauser(200);
        glitchPauser4 = new SEPauser(200);
        glitchPauser5 = new SEPauser(200);
        glitchPauser6 = new SEPauser(200);

        glitchScript = new SEProcess();
        glitchScript.Add(glitchPauser1);
        glitchScript.Add(new SEDelegator(delegate(object o) { Glitch();}));
        glitchScript.Add(glitchPauser2);
        glitchScript.Add(new SEDelegator(delegate(object o) { Glitch();}));
        glitchScript.Add(glitchPauser3);
        glitchScript.Add(new SEDelegator(delegate(object o) { Glitch();}));
        glitchScript.Add(glitchPauser4);
        glitchScript.Add(new SEDelegator(delegate(object o) { Glitch();}));
        glitchScript.Add(glitchPauser5);
        glitchScript.Add(new SEDelegator(delegate(object o) { Glitch();}));
        glitchScript.Add(glitchPauser6);
        glitchScript.Add(new SEDelegator(delegate(object o) { Glitch();}));
        #endregion


        #region BuildBlackOutAnimations()
        // Controls for the black overlay, shared by many scripts below. fadeInBlack (1000 ms) and
        // fadeOutBlack (2000 ms) are single instances reused as steps in several chains, with
        // EndAllWhenInterrupted turned off on both. Changing either duration changes every
        // transition that uses it.
        showBlack = new SEMessageSender(black,"Show");
        hideBlack = new SEMessageSender(black,"Hide");
        fadeInBlack = black.GetFadeInScript(1000);
        fadeInBlack.EndAllWhenInterrupted = false;
        fadeOutBlack = black.GetFadeOutScript(2000);
        fadeOutBlack.EndAllWhenInterrupted = false;

        // Waits 2000 ms, then fades the overlay out over 2000 ms, so the screen stays black for
        // two seconds and clears over the next two.
        delayedFadeOutBlack = new SEProcess();
        delayedFadeOutBlack.Add(new SEPauser(2000));
        delayedFadeOutBlack.Add(black.GetFadeOutScript(2000));
        PersistentProcesses.Add(delayedFadeOutBlack.Name);
        #endregion

        #region BuildShowIntroMenu()
        // Created empty here so the same object already exists when other scripts add it as a step
        // or launch it. Its steps are appended in the intro-menu section further down, so every
        // caller gets the fully built chain.
        showIntroMenu = new SEProcess();
        #endregion

    #region Build Game Over Script
        
        // Game-over dialog. Its show, activate, deactivate and hide steps are message senders with
        // gameOverDialog added as a listener, and each sends the named message when its step runs.
        gameOverDialog = new SEWidgetDialogYesNo(spriteBatch, uiFont);
        gameOverDialog.Name = "GameOverDialog";
        gameOverDialog.Listeners.Add(this);
        gameOverDialog.MessageWidget.Text = CellGame.Resources.Strings.SectorLost;
        gameOverDialog.YesWidget.Text     = CellGame.Resources.Strings.Yes;
        gameOverDialog.NoWidget.Text      = CellGame.Resources.Strings.No;

        SEMessageSender showGameOver = new SEMessageSender();
        showGameOver.Listeners.Add(gameOverDialog);
        showGameOver.message.name = "Show";

        // Alpha tweens for this dialog run from 0 to 1 and back from 1 to 0, 400 ms each. Other
        // widgets in this method use GetFadeInScript and GetFadeOutScript instead.
        SETweenerAlpha fadeInGameOver = new SETweenerAlpha(gameOverDialog);
        fadeInGameOver.Function.Start = 0.0f;
        fadeInGameOver.Function.End = 1.0f;
        fadeInGameOver.Duration = 400;

        SEMessageSender activateGameOver = new SEMessageSender();
        activateGameOver.Listeners.Add(gameOverDialog);
        activateGameOver.message.name = "Activate";

        // One pauser shared by the game-over, error, new-game and upsell dialogs, each of which
        // adds it as a listener. Its Until check ends the wait as soon as messagesReceived holds a
        // Yes or No key. Later steps read the same dictionary to find out which answer arrived.
        waitForYesNoResponse = new SEPauser();
        gameOverDialog.Listeners.Add(waitForYesNoResponse);
        waitForYesNoResponse.Until = delegate(long now)
        {
            if (waitForYesNoResponse.messagesReceived.ContainsKey(SECore.Strings.Yes) ||
                waitForYesNoResponse.messagesReceived.ContainsKey(SECore.Strings.No))
            {
                return true;
            }
            return false;
        };

        SEMessageSender deactivateGameOver = new SEMessageSender();
        deactivateGameOver.Listeners.Add(gameOverDialog);
        deactivateGameOver.message.name = "Deactivate";

        // 500 ms gap between deactivating the dialog and starting its fade-out.
        SEPauser gameOverPauser = new SEPauser();
        gameOverPauser.duration = 500;

        SETweenerAlpha fadeOutGameOver = new SETweenerAlpha(gameOverDialog);
        fadeOutGameOver.Function.Start = 1.0f;
        fadeOutGameOver.Function.End = 0.0f;
        fadeOutGameOver.Duration = 400;

        SEMessageSender hideGameOver = new SEMessageSender();
        hideGameOver.Listeners.Add(gameOverDialog);
        hideGameOver.message.name = "Hide";



        // Game-over flow: set the title state, show the dialog and fade it in over 400 ms,
        // activate it, wait for yes or no, deactivate, pause 500 ms, fade out over 400 ms, hide,
        // then branch on the answer.
        gameOverScript = new SEProcess();
        gameOverScript.Type = SEProcessType.Destroy;

        //reset this flag so new song will start, and do not display level select.
        gameOverScript.Add(new SEDelegator(delegate(Object o)
        {
            // This step runs before any dialog step, so GameState and screenCurrent already read
            // Title and GameOver while the dialog fades in.
            transitioningFromPreviousLevel = false;
            GameState = GameOfDeath.GameState.Title;
            screenCurrent = CellScreens.GameOver;
        }));

        gameOverScript.Add(showGameOver);
        gameOverScript.Add(fadeInGameOver);
        gameOverScript.Add(activateGameOver);
        gameOverScript.Add(waitForYesNoResponse);
        gameOverScript.Add(deactivateGameOver);
        gameOverScript.Add(gameOverPauser);
        gameOverScript.Add(fadeOutGameOver);
        gameOverScript.Add(hideGameOver);
        gameOverScript.Add(new SEDelegator(delegate(Object o)
        {
            // Yes retries the current level. The repeat counter grows only when the same level is
            // retried in a row. Failing level A and retrying sets lastLevel to A with
            // lastLevelRepeats 0; retrying A again gives 1; retrying a different level resets the
            // counter to 0.
            if (waitForYesNoResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Yes))
            {
                if (lastLevel == Level.Name)
                {
                    lastLevelRepeats += 1;
                }
                else
                {
                    lastLevel = Level.Name;
                    lastLevelRepeats = 0;
                }
                RestartLevel();
            }
            else
            {
                // No returns to the title. If failureXRayOverlayScript is still among
                // processHost's processables, XRayAlphaPulseTweener is ended first. Scratch
                // content is then flushed, a new CellLevel00 replaces Level, and
                // showIntroMenuFromBlack takes over the screen.
                if (processHost.Processables.Contains(failureXRayOverlayScript))
                    XRayAlphaPulseTweener.End();
				FlushScratchContent();
                Level = new CellLevel00(this);
                processHost.Add(showIntroMenuFromBlack);
            }
        }));


        //this should persist
        PersistentProcesses.Add(gameOverScript.Name);
    #endregion

        #region Build Error Script
        // Error dialog with an empty No label and an Okay label on the Yes widget.
        // deviceLostScript and guideWarningFromMainMenuScript overwrite its message text before
        // they show it.
        errorDialog = new SEWidgetDialogYesNo(spriteBatch,uiFont);
        errorDialog.Name = "ErrorDialog";
        errorDialog.Listeners.Add(this);
        errorDialog.MessageWidget.Text = "Error text.";
        errorDialog.YesWidget.Text     = CellGame.Resources.Strings.Okay;
        errorDialog.NoWidget.Text      = "";
        // The dialog feeds the shared yes/no pauser, so answering it ends the same wait used by
        // the other dialogs.
        errorDialog.Listeners.Add(waitForYesNoResponse);

        errorScript = new SEProcess();
        errorScript.Type = SEProcessType.Destroy;


        // Alpha is set to zero before Show, so the 500 ms fade-in starts fully transparent rather
        // than from the alpha the dialog kept from its last use.
        errorScript.Add(new SEDelegator(delegate(Object o) { 
            errorDialog.Alpha = 0;
        }));

        errorScript.Add(new SEMessageSender(errorDialog,"Show"));
        errorScript.Add(errorDialog.GetFadeInScript(500));
        errorScript.Add(new SEMessageSender(errorDialog,"Activate"));
        errorScript.Add(waitForYesNoResponse);
        errorScript.Add(new SEMessageSender(errorDialog,"Deactivate"));
        errorScript.Add(errorDialog.GetFadeOutScript(500));
        errorScript.Add(new SEMessageSender(errorDialog,"Hide"));
        // After the dialog closes, pending-action flags are checked in a fixed priority: a pending
        // next-level load first, then a pending game start, then a pending sign-in. Only when none
        // is set does the chain return to the title. Each flag is cleared before its action, so a
        // later run of errorScript does not repeat it.
        errorScript.Add(new SEDelegator(delegate(Object o)
        {
            if (waitingToLoadNextLevel)
            {
                waitingToLoadNextLevel = false;
                // waitingToLoadNextLevel is set by the last step of levelWonScript. Here it
                // launches levelWonScriptFinish, which calls StartNextLevel.
                processHost.Add(levelWonScriptFinish);
            }
            else if (waitingToStartGame)
            {
            	waitingToStartGame = false;
                LaunchFirstLevel();
            }
            else if (waitingToSignIn)
            {
            	waitingToSignIn = false;
                // Any exception from the sign-in guide is caught and ignored. The menu is brought
                // back through showIntroMenuFromBlackLite either way.
                try
                {
                    Guide.ShowSignIn(1, false);
                }
                catch (System.Exception)
                {
                }

                processHost.Add(showIntroMenuFromBlackLite);
            }
            else
            {
                // Fallback path. Away from the title level, scratch content is flushed,
                // CellLevel00 is loaded and the full black-to-menu path runs. Already on the title
                // level, only a 1000 ms black fade-out and the main menu are queued.
                if (Level.Name != "CellLevel00")
                {
					FlushScratchContent();
                    Level = new CellLevel00(this);
                    processHost.Add(showIntroMenuFromBlack);
                }
                else {
                    processHost.Add(black.GetFadeOutScript(1000));
                    processHost.Add(showIntroMenu);
                }
            }
        }));

        // bootPercent records build progress: 95 here and 100 once the pause menu is built.
        bootPercent = 95;
        #endregion
		#region Build Device Lost Script
        // Storage-device loss handler. Its first step branches on whether the title level
        // CellLevel00 is current. It then puts the storage message into the error dialog and
        // zeroes the dialog's alpha so the fade-in starts clear.
        deviceLostScript = new SEProcess();
        deviceLostScript.Type = SEProcessType.Destroy;


        deviceLostScript.Add(new SEDelegator(delegate(Object o)
        {
            // On the title level, the title-screen scripts listed here are ended: load screen,
            // credits, both credits transitions, help banner, CS14 and its voice cue. Each is
            // guarded by a null check. Black is then forced to alpha 255 and shown at once, with
            // no fade.
            if (Level.Name == "CellLevel00")
            {
            	screenCurrent = GameOfDeath.CellScreens.Error;
                if (goToLoadScreenScript != null)
                    goToLoadScreenScript.End();
                if (creditsScript != null)
                    creditsScript.End();
                if (showCreditsFromBlack != null)
                    showCreditsFromBlack.End();
                if (showCreditsFromMainMenu != null)
                    showCreditsFromMainMenu.End();
                if (audioManager != null)
					audioManager.Stop("Voice/CS14/CS14");
				if (helpTextScript != null)
					helpTextScript.End();
				if (CS14 != null)
					CS14.End();
				
				if (black != null)
					black.Alpha = 255;
				
				if (showBlack != null)
					processHost.Add(showBlack);

            }
            else {
				// During a level, the music moves toward PulseLoop over 3000 ms, and HandleEscape
				// is called only when the game is not Playing. Black fades in over 3000 ms unless
				// it is already active with alpha of at least 250, so a screen that is already
				// black is not faded again.
				SetSongTarget("PulseLoop", 3000);
				if (GameState != GameOfDeath.GameState.Playing)
				HandleEscape();
            	if (!black.Active || black.Alpha < 250)
                	processHost.Add(black.GetFadeInScript(3000));
            	             
            }
            errorDialog.MessageWidget.Text = CellGame.Resources.Strings.StorageError;
            errorDialog.Alpha = 0;

        }));


        // The 3000 ms pause lets the 3000 ms black fade-in finish before GameState is switched to
        // Title for a non-title level.
        deviceLostScript.Add(new SEPauser(3000));

        deviceLostScript.Add(new SEDelegator(delegate(Object o)
        {
            if (Level.Name != "CellLevel00")
            {
            	GameState = GameOfDeath.GameState.Title;
					SetSongTarget("PulseLoop", 3000);
            	
            }

        }));

        // Same show, 500 ms fade-in, activate, wait, deactivate, fade-out and hide chain as
        // errorScript. Its follow-up step differs and ignores errorScript's pending-action flags.
        deviceLostScript.Add(new SEMessageSender(errorDialog,"Show"));
        deviceLostScript.Add(errorDialog.GetFadeInScript(500));
        deviceLostScript.Add(new SEMessageSender(errorDialog,"Activate"));
        deviceLostScript.Add(waitForYesNoResponse);
        deviceLostScript.Add(new SEMessageSender(errorDialog,"Deactivate"));
        deviceLostScript.Add(errorDialog.GetFadeOutScript(500));
        deviceLostScript.Add(new SEMessageSender(errorDialog,"Hide"));
        // On the title level, the light path returns to the menu and the music moves to TitleSong
        // over 4000 ms. From a level, transitioningFromPreviousLevel is cleared, CellLevel00 is
        // loaded and the full black-to-menu path runs.
        deviceLostScript.Add(new SEDelegator(delegate(Object o)
        {
            if (Level.Name == "CellLevel00"){
            	processHost.Add(showIntroMenuFromBlackLite);
            	SetSongTarget("TitleSong", 4000);
            }
            else {
            	transitioningFromPreviousLevel = false;
					FlushScratchContent();
                Level = new CellLevel00(this);
                processHost.Add(showIntroMenuFromBlack);
            }
        }));

		#endregion		
		#region Build Level Lost Scripts
        // Level-lost sequence: 500 ms; stop the level's voice; 1000 ms; play one global voice line
        // and wait for its stop message; 1000 ms; cut to black; play a second line; reset HUD
        // states; wait for that line to stop; 500 ms; set Ducked false and launch gameOverScript.
        // The fixed pauses add 3 s on top of the two voice lines.
        levelLostScript = new SEProcess();
        levelLostScript.Type = SEProcessType.Destroy;

        
        
        levelLostScript.Add(new SEPauser(500));
        // This step and later ones cast Level to CellLevel, so Level must be a CellLevel when they
        // run; any other type makes the cast throw InvalidCastException.
        levelLostScript.Add(new SEDelegator(delegate(object o)
        {
            transitioningFromPreviousLevel = false;
            ((CellLevel)Level).StopVoice();
        }));

        levelLostScript.Add(new SEPauser(1000));

        levelLostScript.Add(new SEDelegator(delegate (Object o) {
            audioManager.PlayAndWatch("Voice/Global/g_nanitename");
        }));
        // The pauser is built with the audio manager, the SoundStopped message name and the cue
        // name, so the chain waits on that cue's stop message rather than on a fixed time.
        levelLostScript.Add(new SEPauser(audioManager,"SoundStopped", new object[] { "Voice/Global/g_nanitename" }));
        levelLostScript.Add(new SEPauser(1000));
        levelLostScript.Add(showBlack);
        // Alpha is forced to 255 right after Show, so the cut to black is immediate rather than
        // faded.
        levelLostScript.Add(new SEDelegator(delegate(object o)
        {

            black.Alpha = 255;

            //play hoarse voice
            audioManager.PlayAndWatch("Voice/Global/g_deleted");
            ((CellLevel)Level).HUDCancerState = GameOfDeath.HUDState.Normal;
			((CellLevel)Level).HUDSeedState = GameOfDeath.HUDState.Normal;
			((CellLevel)Level).HUDMembraneState = GameOfDeath.HUDState.Normal;
			
        }));
        
        levelLostScript.Add(new SEPauser(audioManager, "SoundStopped", new object[] { "Voice/Global/g_deleted" }));
        
        levelLostScript.Add(new SEPauser(500));
        levelLostScript.Add(new SEDelegator(delegate(Object o)
        {
			audioManager.Ducked = false;
            processHost.Add(gameOverScript);
        }));

        // Win flow: waitForWinDialoguePauser waits on the audio manager's SoundStopped message and
        // has a duration of 12000 ms set. Then come 500 ms, Ducked false plus a scratch flush, a
        // 2000 ms fade to black, a HUD reset, and a final step that stops all audio, sets flags
        // and saves progress.
        waitForWinDialoguePauser = new SEPauser(audioManager,"SoundStopped");
        waitForWinDialoguePauser.duration = 12000;

        levelWonScript = new SEProcess();
        levelWonScript.Add(waitForWinDialoguePauser);
        levelWonScript.Add(new SEPauser(500));
        levelWonScript.Add(new SEDelegator(delegate(Object o)
        {
			audioManager.Ducked = false;
			FlushScratchContent();
        }));
        levelWonScript.Add(black.GetFadeInScript(2000));
        levelWonScript.Add(new SEDelegator(delegate(object o)
        {
            ((CellLevel)Level).HUDCancerState = GameOfDeath.HUDState.Normal;
			((CellLevel)Level).HUDSeedState = GameOfDeath.HUDState.Normal;
			((CellLevel)Level).HUDMembraneState = GameOfDeath.HUDState.Normal;
			((CellLevel)Level).HUDCircuitState = GameOfDeath.HUDState.Normal;
        }));

        levelWonScript.Add(new SEDelegator(delegate(object o)
        {

            audioManager.StopAll();
            // The next level is not started from this script. waitingToLoadNextLevel is consumed
            // elsewhere, for example by errorScript's last step, which launches
            // levelWonScriptFinish.
            transitioningFromPreviousLevel = true;
            waitingToLoadNextLevel = true;

            // The save update runs last, after all audio is stopped and both flags are set.
            UpdateSaveGameAfterWin();
        }));


        // A one-step wrapper around StartNextLevel, kept as a script so other chains can launch it
        // through processHost.
        levelWonScriptFinish = new SEProcess();
        levelWonScriptFinish.Add(new SEDelegator(delegate(object o)
        {
            StartNextLevel();
        }));


        //this should persist
        PersistentProcesses.Add(levelWonScriptFinish.Name);

		#endregion
		#region Build Restart From SceneScript
        // Local script, reached only through the Retry branch of returnToMainScript. The music
        // moves toward PulseLoop and the shared fadeInBlack runs. The same repeat counting used
        // after a lost level then updates lastLevelRepeats before RestartLevel.
        SEProcess restartFromSceneScript = new SEProcess();
        
        restartFromSceneScript.Add(new SEDelegator(delegate(object o)
		{
			SetSongTarget("PulseLoop",3000);
			
		}));

        restartFromSceneScript.Add(fadeInBlack);
        restartFromSceneScript.Add(new SEDelegator(delegate(object o) { 
            if (lastLevel == Level.Name)
            {
                lastLevelRepeats += 1;
            } else
            {
                lastLevel = Level.Name;
                lastLevelRepeats = 0;
            }
            RestartLevel();
        }));
        restartFromSceneScript.Type = SEProcessType.Destroy;

        //this should persist
        PersistentProcesses.Add(restartFromSceneScript.Name);
        #endregion
		#region Build ReturnToMainScript
        // Pause menu with Resume, Retry and Retreat, placed 100 px in from each side and 55 px
        // below the vertical middle. On a 1280×720 screen its extent is (100, 415, 1080, 50). Its
        // Type is set on the menu widget itself.
        returnToMainMenu = new SEWidgetMenu(spriteBatch, uiFont);
        returnToMainMenu.Name = "ReturnToMainMenu";
        returnToMainMenu.Listeners.Add(this);
        returnToMainMenu.Add(CellGame.Resources.Strings.Resume);
        returnToMainMenu.Add(CellGame.Resources.Strings.Retry);
        returnToMainMenu.Add(CellGame.Resources.Strings.Retreat);
        returnToMainMenu.Label = CellGame.Resources.Strings.Transmit;
        returnToMainMenu.Extent = new Rectangle(100, (screenHeight / 2) + 55, screenWidth - 200, 50);
        returnToMainMenu.Type = SEProcessType.Destroy;

        // Ends the pause wait when any of the three item strings arrives. The strings are copied
        // into locals that the delegate captures, and resume is reused by the load-screen wait
        // below.
        waitForReturnToMainResponse = new SEPauser();
        returnToMainMenu.Listeners.Add(waitForReturnToMainResponse);
        String resume = CellGame.Resources.Strings.Resume;
        String retry = CellGame.Resources.Strings.Retry;
        String retreat = CellGame.Resources.Strings.Retreat;
        waitForReturnToMainResponse.Until = delegate(long now)
        {
            if (waitForReturnToMainResponse.messagesReceived.ContainsKey(resume) ||
                waitForReturnToMainResponse.messagesReceived.ContainsKey(retry) ||
                waitForReturnToMainResponse.messagesReceived.ContainsKey(retreat))
            {
                return true;
            }
            return false;
        };

        returnToMainScript = new SEProcess();
        // Opening step: duck audio, reset the menu's alpha, select item 0 (Resume, the first item
        // added), pause the game and mark the screen as transitioning.
        returnToMainScript.Add(new SEDelegator(delegate(Object o)
        {
			audioManager.Ducked = true;
            returnToMainMenu.Alpha = 0;
            returnToMainMenu.activeItem = 0;
            GameState = GameOfDeath.GameState.Paused;
            screenCurrent = CellScreens.Transitioning;
        }));
        returnToMainScript.Add(new SEMessageSender(returnToMainMenu, "Show"));
        returnToMainScript.Add(new SEMessageSender(returnToMainMenu, "Activate"));
        // screenCurrent becomes ReturnToMainMenu only after Show and Activate, and goes back to
        // Transitioning right after Deactivate, so the screen state follows the menu's active
        // state.
        returnToMainScript.Add(new SEDelegator(delegate(Object o) { screenCurrent = CellScreens.ReturnToMainMenu; }));
        returnToMainScript.Add(returnToMainMenu.GetFadeInScript(400));

        // Looping sounds are stopped after the 400 ms fade-in starts, before the chain waits for a
        // choice.
        returnToMainScript.Add(new SEDelegator(delegate(Object o)
        {
            StopLoopingSounds();
        }));
        returnToMainScript.Add(waitForReturnToMainResponse);
        returnToMainScript.Add(new SEMessageSender(returnToMainMenu, "Deactivate"));
        returnToMainScript.Add(new SEDelegator(delegate(Object o) { screenCurrent = CellScreens.Transitioning; }));
        returnToMainScript.Add(returnToMainMenu.GetFadeOutScript(400));
        returnToMainScript.Add(new SEMessageSender(returnToMainMenu, "Hide"));
        returnToMainScript.Add(new SEDelegator(delegate(Object o)
        {
			// Ducked is set false before branching. Resume restores Playing. Retry clears the
			// transition flag and launches restartFromSceneScript. Any other answer, which given
			// the Until check is Retreat, goes to the title through showIntroMenuFromScene.
			audioManager.Ducked = false;
            if (waitForReturnToMainResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Resume))
            {
                GameState = GameOfDeath.GameState.Playing;
                screenCurrent = CellScreens.Playing;
            }
            else if (waitForReturnToMainResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Retry))
            {
            	transitioningFromPreviousLevel = false;
                processHost.Add(restartFromSceneScript);
            }
            else
            {
                transitioningFromPreviousLevel = false;
                processHost.Add(showIntroMenuFromScene);
                
            }
        }));

        bootPercent = 100;
        #endregion

        #region BuildIntroScript()
        // The intro logo is scaled by scale and centered on screenCenter.X, with its bottom 10 px
        // above the one-third line. A 400×200 texture at scale 0.5 becomes 200×100 with its top at
        // screenHeight/3 − 110.
        SEWidgetBox nli = new SEWidgetBox(spriteBatch, tex_QUAVEVEL);
        nli.Listeners.Add(this);
        nli.Extent = new Rectangle(
            screenCenter.X - (int)(scale*tex_QUAVEVEL.Width / 2),
            screenHeight / 3 - (int)(scale*tex_QUAVEVEL.Height) - 10,
            (int)(scale*tex_QUAVEVEL.Width),
            (int)(scale*tex_QUAVEVEL.Height));

        // Caption centered on the one-third line, moved down by half a line height less 5 px.
        // rectAssoc starts 60 px below this caption's center and is the box the next three logos
        // are fitted into.
        SEWidgetText inAssoc = new SEWidgetText(spriteBatch,uiFont);
        inAssoc.Listeners.Add(this);
        inAssoc.Text = CellGame.Resources.Strings.InAssociationWith;
        inAssoc.Center = new Vector2(screenWidth / 2, screenHeight / 3 + uiFont.LineSpacing / 2 - 5);
        Rectangle rectAssoc = new Rectangle(drawRect.X, (int)(inAssoc.Center.Y) + 60, drawRect.Width, drawRect.Height - (int)(inAssoc.Center.Y) - 50 - drawRect.Y);

        // The three logos share rectAssoc through FitBoxInBox, so they take the same slot, and the
        // intro shows them one after another.
        SEWidgetBox torranix = new SEWidgetBox(spriteBatch, tex_torranix);
        torranix.Listeners.Add(this);
        torranix.Extent = SECore.FitBoxInBox(new Point(tex_torranix.Width, tex_torranix.Height), rectAssoc);

        SEWidgetBox garvimex = new SEWidgetBox(spriteBatch, tex_garvimex);
        garvimex.Listeners.Add(this);
        garvimex.Extent = SECore.FitBoxInBox(new Point(tex_garvimex.Width, tex_garvimex.Height), rectAssoc);

        SEWidgetBox garberex = new SEWidgetBox(spriteBatch, tex_garberex);
        garberex.Listeners.Add(this);
        garberex.Extent = SECore.FitBoxInBox(new Point(tex_garberex.Width, tex_garberex.Height), rectAssoc);

        // Caption 40 px above the screen's vertical center. introScript fades it in over 500 ms
        // and introLaunchesMenu hides it.
        SEWidgetText presentsText = new SEWidgetText(spriteBatch,uiFont);
        presentsText.Listeners.Add(this);
        presentsText.Text = CellGame.Resources.Strings.Presents;
        presentsText.Center = new Vector2(screenWidth / 2, screenHeight / 2 - 40);
        SEProcess presentsFadeIn     = presentsText.GetFadeInScript(500);
        SEMessageSender presentsHide = new SEMessageSender(presentsText,"Hide");

        // Title image centered horizontally with its bottom 10 px above screenCenter.Y. The
        // emergence image below starts at screenCenter.Y − 10, so its top meets this image's
        // bottom.
        SEWidgetBox cellText = new SEWidgetBox(spriteBatch,tex_cell);
        cellText.Listeners.Add(this);
        cellText.Extent = new Rectangle(
            screenCenter.X - (int)(scale*tex_cell.Width / 2),
            screenCenter.Y - (int)(scale*tex_cell.Height) - 10,
            (int)(scale*tex_cell.Width),
            (int)(scale*tex_cell.Height));
        
        SEMessageSender showCell      = new SEMessageSender(cellText,"Show");
        SEProcess cellFadeOut = cellText.GetFadeOutScript(500);

        SEWidgetBox emergence = new SEWidgetBox(spriteBatch,tex_emergence);
        emergence.Listeners.Add(this);
        emergence.Extent = new Rectangle(
            screenCenter.X - (int)(scale*tex_emergence.Width / 2),
            screenCenter.Y - 10,
            (int)(scale*tex_emergence.Width),
            (int)(scale*tex_emergence.Height));

        // The emergence image fades in over 1000 ms. On the way out it waits 250 ms before a 500
        // ms fade. synchronizeEmergence groups that delayed fade with the title image's 500 ms
        // fade-out under a SEProcessSynchronizerStatic processor.
        SEProcess emergenceFadeIn  = emergence.GetFadeInScript(1000);
        SEProcess emergenceFadeOut = emergence.GetFadeOutScript(500);
        SEProcess emergenceDelayedFadeOut = new SEProcess();
        emergenceDelayedFadeOut.Add(new SEPauser(250));
        emergenceDelayedFadeOut.Add(emergenceFadeOut);

        SEProcess synchronizeEmergence = new SEProcess();
        synchronizeEmergence.Processor = new SEProcessSynchronizerStatic();
        synchronizeEmergence.Add(cellFadeOut);
        synchronizeEmergence.Add(emergenceDelayedFadeOut);

        SpriteFont fntContinueMenu = uiFont;

        // Main menu of five items in a 50 px strip 100 px above the bottom of the screen, 100 px
        // in from each side.
        introMenu = new SEWidgetMenu(spriteBatch,fntContinueMenu);
        introMenu.Name = "IntroMenu";
        introMenu.Listeners.Add(this);
        introMenu.Add(CellGame.Resources.Strings.Load);
        introMenu.Add(CellGame.Resources.Strings.NewGame);
        introMenu.Add(CellGame.Resources.Strings.Credits);
        introMenu.Add(CellGame.Resources.Strings.Help);
        introMenu.Add(CellGame.Resources.Strings.Exit);
        introMenu.Extent = new Rectangle(100, screenHeight - 100, screenWidth - 200, 50);

        SEProcess introMenuFadeIn  = introMenu.GetFadeInScript(500);
        SEProcess introMenuFadeOut = introMenu.GetFadeOutScript(500);

        // Ends the menu wait when any of seven strings is received. The locals newgame and load
        // are reused by the load-screen wait.
        SEPauser waitForIntroMenu = new SEPauser();
        introMenu.Listeners.Add(waitForIntroMenu);
        String newgame = CellGame.Resources.Strings.NewGame;
        String load = CellGame.Resources.Strings.Load;
        String help = CellGame.Resources.Strings.Help;
        String credits = CellGame.Resources.Strings.Credits;
        String exit = CellGame.Resources.Strings.Exit;
        String trygame = CellGame.Resources.Strings.TryGame;
        String buygame = CellGame.Resources.Strings.BuyGame;
        waitForIntroMenu.Until = delegate(long now)
        {
            if (waitForIntroMenu.messagesReceived.ContainsKey(newgame) ||
                waitForIntroMenu.messagesReceived.ContainsKey(load)    ||
                waitForIntroMenu.messagesReceived.ContainsKey(help)    ||
                waitForIntroMenu.messagesReceived.ContainsKey(credits) ||
                waitForIntroMenu.messagesReceived.ContainsKey(exit)    ||
                waitForIntroMenu.messagesReceived.ContainsKey(trygame) ||
                waitForIntroMenu.messagesReceived.ContainsKey(buygame))
            {
                return true;
            }
            return false;
        };

        SEMessageSender activateIntroMenu   = new SEMessageSender(introMenu,"Activate");
        SEMessageSender deactivateIntroMenu = new SEMessageSender(introMenu,"Deactivate");
        #endregion

        #region BuildGoToLoadScreen()
        // Load screen drawn with the small UI font. This game and waitForLoadResponse both listen
        // to it.
        loadScreen = new CellLoadScreen(spriteBatch, uiFontSmall);
        loadScreen.Listeners.Add(this);

        
        // Load-screen flow: switch the screen, zero its alpha and move music to TitlePulseSong;
        // fade to black; fade the screen in over 1000 ms; request the load; activate; wait for
        // Resume, Cancel, New Game or Load; deactivate; fade out over 500 ms; then clean up.
        goToLoadScreenScript = new SEProcess();
        goToLoadScreenScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.LoadScreen;
            loadScreen.Alpha = 0;
            SetSongTarget("TitlePulseSong", 3000);
        }));

        goToLoadScreenScript.Add(fadeInBlack);
        goToLoadScreenScript.Add(loadScreen.GetFadeInScript(1000));
        goToLoadScreenScript.Add(new SEDelegator(delegate(Object o){ 
            // RequestLoadGame runs after the 1000 ms fade-in has been queued and before Activate
            // is sent to the load screen.
            RequestLoadGame();
        }));
        goToLoadScreenScript.Add(new SEMessageSender(loadScreen,"Activate"));

        waitForLoadResponse = new SEPauser();
        loadScreen.Listeners.Add(waitForLoadResponse);
        waitForLoadResponse.Until = delegate(long now)
        {
            if (waitForLoadResponse.messagesReceived.ContainsKey(resume) ||
                waitForLoadResponse.messagesReceived.ContainsKey(SECore.Strings.Cancel) ||
                waitForLoadResponse.messagesReceived.ContainsKey(newgame) ||
                waitForLoadResponse.messagesReceived.ContainsKey(load))
            {
                return true;
            }
            return false;
        };

        goToLoadScreenScript.Add(waitForLoadResponse);
        goToLoadScreenScript.Add(new SEMessageSender(loadScreen,"Deactivate"));
        goToLoadScreenScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Transitioning;
        }));
        goToLoadScreenScript.Add(loadScreen.GetFadeOutScript(500));
        // Black fades out here only when the answer was none of Resume, New Game or Load, which
        // given the Until check means Cancel. Those other three answers leave black up.
        goToLoadScreenScript.Add(new SEDelegator(delegate(Object o)
        {
            if (!waitForLoadResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Resume) &&
                (!waitForLoadResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.NewGame)) &&
                (!waitForLoadResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Load))) {
                processHost.Add(fadeOutBlack);
            }
            
        }));


        goToLoadScreenScript.Add(new SEPauser(2000));
        goToLoadScreenScript.Add(new SEDelegator(delegate(Object o)
        {            
            
            // loadScreen.End runs on every answer after the 2000 ms pause. Only the Cancel case
            // also restores TitleSong and the main menu.
            loadScreen.End();
            if (!waitForLoadResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Resume) &&
                (!waitForLoadResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.NewGame)) &&
                (!waitForLoadResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Load))) {
                SetSongTarget("TitleSong", 3000);
                    processHost.Add(showIntroMenu);
            }
        }));

        #endregion

        #region BuildInstructionsScript()

        SpriteFont fntInstructions = uiFontSmallTitle;

        // Help screen: a scrolling list whose extent starts 100 px above screen center and is 400
        // px tall, with a FadeTime of 6000. Its opening lines come from fixed text and resource
        // strings, followed by blank entries.
        SEWidgetList instructions = new SEWidgetList(spriteBatch);
		instructions.Extent = new Rectangle(drawRect.X, screenCenter.Y - 100, drawRect.Width, 400);
        instructions.FadeTime = 6000;
        instructions.AddText("Cell HD: emergence", fntInstructions, Color.White, this);
        instructions.AddText("Version 1.1", fntInstructions, Color.White, this);
		instructions.AddText(" ", fntInstructions, Color.White, this);
		instructions.AddText(CellGame.Resources.Strings.ForumURL, fntInstructions, Color.White, this);
		instructions.AddText(CellGame.Resources.Strings.HelpEmail, fntInstructions, Color.White, this);
		instructions.AddText(" ", fntInstructions, Color.White, this);
		// Each single-space entry adds one more empty line to the list's layout.
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);
		instructions.AddText( " ", fntInstructions, Color.White, this);

        //////////////////////////////////////////////////////////////////

        instructions.CalculateLayout();

        // Help flow: Instructions screen, the shared black fade-in, 1000 ms, the scroll animation
        // with screenWidth + 200 as its argument, 4000 ms, the shared fade-out, then back to the
        // main menu.
        instructionsScript = new SEProcess();
        instructionsScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Instructions;
        }));
        instructionsScript.Add(fadeInBlack);
        instructionsScript.Add(new SEPauser(1000));
        instructionsScript.Add(instructions.GetScrollAnimation(screenWidth + 200));
        instructionsScript.Add(new SEPauser(4000));
        instructionsScript.Add(fadeOutBlack);
        instructionsScript.Add(new SEDelegator(delegate(Object o)
        {
            processHost.Add(showIntroMenu);
        }));

        #endregion
		
		
		#region Build Credits Script
        // Color scheme for the credits. Section headings use titleRole or actor with the title
        // font; names and links use role with the small font; organisations use
        // creativeCommonsColor; licence lines use licenseColor.
        Color titleRole = Color.LightGoldenrodYellow;
        Color actor = Color.LightBlue;
        Color role = Color.White;
        Color licenseColor = Color.PeachPuff;
        Color creativeCommonsColor = Color.PaleVioletRed;

        SpriteFont titleFnt = uiFontSmallTitle;
        SpriteFont regFnt = uiFontSmall;

        // The list fills drawRect. Each single-space entry is an empty line that separates groups.
        SEWidgetList creditsList = new SEWidgetList(spriteBatch);
        creditsList.Extent = drawRect;
        creditsList.AddText(CellGame.Resources.Strings.CreditsDTW, titleFnt, titleRole, this);
        creditsList.AddText("Alan Brook", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsIllustration, titleFnt, titleRole, this);
        creditsList.AddText("Mara Quill", regFnt, role, this);
        creditsList.AddText("Inkwell Art House", regFnt, creativeCommonsColor, this);
        creditsList.AddText("inkwell-art.example", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsSound, titleFnt, titleRole, this);
        creditsList.AddText("Colin Fenwick", regFnt, role, this);
        creditsList.AddText("Echo Forge Sound", regFnt, creativeCommonsColor, this);
        creditsList.AddText("http://www.echoforge.example", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsLineProducer, titleFnt, titleRole, this);
        creditsList.AddText("Derek Vane", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsMusic, titleFnt, titleRole, this);
        creditsList.AddText("Owen Castell", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsConceptArt, titleFnt, titleRole, this);
        creditsList.AddText("Henry Marsh", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsAdditionalProgramming, titleFnt, titleRole, this);
        creditsList.AddText("Colin Fenwick", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsActing, titleFnt, actor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Dr. Vincent", titleFnt, titleRole, this);
        creditsList.AddText("Neil Pratt", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Dr. Case, Eva Lozano", titleFnt, titleRole, this);
        creditsList.AddText("Clara Dunmore", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Eva's Mother", titleFnt, titleRole, this);
        creditsList.AddText("Rosa Delmar", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("'The Hippie'", titleFnt, titleRole, this);
        creditsList.AddText("Paul Granger", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Nanite Hivemind", titleFnt, titleRole, this);
        creditsList.AddText("Colin Fenwick", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsTranslation, titleFnt, actor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Chinese", titleFnt, titleRole, this);
        creditsList.AddText("Wen Holloway", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Italian", titleFnt, titleRole, this);
        creditsList.AddText("Giulia Ferrante", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("French", titleFnt, titleRole, this);
        creditsList.AddText("Claire Morand", regFnt, role, this);
        creditsList.AddText("Lingua Bridge", regFnt, creativeCommonsColor, this);
        creditsList.AddText("http://www.linguabridge.example", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Japanese", titleFnt, titleRole, this);
        creditsList.AddText("Yuki Tanabe", regFnt, role, this);
        creditsList.AddText("- and -", regFnt, role, this);
        creditsList.AddText("Orbit Publishing", regFnt, creativeCommonsColor, this);
        creditsList.AddText("Sam Whitfield", regFnt, role, this);
        creditsList.AddText("Kenta Arai", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Korean", titleFnt, titleRole, this);
        creditsList.AddText("Min Seo", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Russian", titleFnt, titleRole, this);
        creditsList.AddText("Ivan Petrenko", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.ThankYou, titleFnt, actor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Ben Ashford", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Carl Denton", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Eric Holt", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Gary Lund", regFnt, role, this);
        creditsList.AddText("http://www.lund-site.example", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Ray Ortega", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Tom Novak", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Victor Lane", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Mark Obi", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Thunderpeak Hosting", regFnt, creativeCommonsColor, this);
        creditsList.AddText("http://thunderpeak-hosting.example", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Jon Reiter", regFnt, role, this);
        creditsList.AddText("http://www.reiter-site.example", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Diego Ramos", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Sean Malloy", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Lukas Brenner", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Adrian Cole", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsLicensedMusic, titleFnt, actor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Mood Swells", titleFnt, titleRole, this);
        creditsList.AddText("The Sigh", regFnt, role, this);
        creditsList.AddText("by", regFnt, role, this);
        creditsList.AddText("soundmaker42", regFnt, role, this);
        creditsList.AddText("http://ccmixter.org/files/soundmaker42/10499", regFnt, role, this);
        creditsList.AddText("- Creative Commons License -", regFnt, licenseColor, this);
        creditsList.AddText("http://creativecommons.org/licenses/sampling+/1.0", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText(CellGame.Resources.Strings.CreditsTextures, titleFnt, actor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Riley Kowal", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Champagne_bubbles_mousse.jpg", regFnt, role, this);
        creditsList.AddText("- Creative Commons License -", regFnt, licenseColor, this);
        creditsList.AddText("http://creativecommons.org/licenses/by-sa/3.0/deed.en", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Aurelian", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Glatte_Muskelzellen.jpg", regFnt, role, this);
        creditsList.AddText("- Creative Commons License -", regFnt, licenseColor, this);
        creditsList.AddText("http://creativecommons.org/licenses/by/2.5/deed.en", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Rubberleaf", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:SMCpolyhydroxysmall.jpg", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Montejo", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:TrichinellaZysten.jpg", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Periander", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Cho_cells_adherend1.jpg", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Marco Ventrella", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Magnolia_petal_cells.jpg", regFnt, role, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Cells_Puzzle_in_a_petal.jpg", regFnt, role, this);
        creditsList.AddText("- Creative Commons License -", regFnt, licenseColor, this);
        creditsList.AddText("http://creativecommons.org/licenses/by/2.0/deed.en", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Icicle jack", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Plant_cell_type_sclerenchyma_fibers.png", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Histo", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Squamous_cell_carcinoma_in_the_cervix,_pap_stain.jpg", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("RLM", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Cutaneous_angiosarcoma_(4)_CD31.jpg", regFnt, role, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Granular_cell_tumor_(4)_S-100.JPG", regFnt, role, this);
        creditsList.AddText("- Creative Commons License -", regFnt, licenseColor, this);
        creditsList.AddText("http://creativecommons.org/licenses/by-sa/3.0/deed.en", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Foamworks", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/File:Foam_Open_Cell.jpg", regFnt, role, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/File:Closed_Cell_Foam.JPG", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Glomerul", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Hurthle_cell_neoplasm.jpg", regFnt, role, this);
        creditsList.AddText("- Creative Commons License -", regFnt, licenseColor, this);
        creditsList.AddText("http://creativecommons.org/licenses/by-sa/3.0/deed.en", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("CDC / Dr. James R. Holden", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Leukemia_cells_that_contain_Epstein_Barrvirus_", regFnt, role, this);
        creditsList.AddText("using_a_FA_staining_technique_PHIL_2984_lores.jpg", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Tomasz Lewandal", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/File:Mikroglej_1.jpg", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("The Armed Forces Institute of Pathology (AFIP)", titleFnt, titleRole, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Well_differentiated_squamous_cell_carcinoma.jpg", regFnt, role, this);
        creditsList.AddText("http://commons.wikimedia.org/wiki/", regFnt, role, this);
        creditsList.AddText("File:Clear_cell_adenocarcinoma_of_the_lung.jpg", regFnt, role, this);
        creditsList.AddText("- Public Domain -", regFnt, licenseColor, this);
        creditsList.AddText(" ", regFnt, role, this);
        creditsList.AddText("Public Domain Logo", titleFnt, titleRole, this);
        creditsList.AddText("Creative Commons", regFnt, role, this);
        creditsList.AddText("- Creative Commons License -", regFnt, licenseColor, this);
        creditsList.AddText("http://creativecommons.org/licenses/by/3.0", regFnt, role, this);
        creditsList.AddText(" ", regFnt, role, this);
        ////////////////////////////////////////////////////////////////////

        creditsList.CalculateLayout();

        // Credits flow: Credits screen, the scroll, music toward PulseLoopLight, 4000 ms, then
        // RunBonusCutScene. This chain has no step that returns to the menu.
        creditsScript = new SEProcess();
        creditsScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Credits;
        }));
        creditsScript.Add(creditsList.GetScrollAnimation(screenWidth + 200));
        creditsScript.Add(new SEDelegator(delegate(Object o)
        {
            SetSongTarget("PulseLoopLight", 3000);
        }));

        creditsScript.Add(new SEPauser(4000));
        creditsScript.Add(new SEDelegator(delegate(Object o)
        {
            RunBonusCutScene();
        }));

        //this should persist
        PersistentProcesses.Add(creditsScript.Name);
        #endregion

        #region BuildPlayScript
        /////////////////////////////////////////////////////////////////////////////

        newGameDialog = new SEWidgetDialogYesNo(spriteBatch, uiFont);
        // The new-game dialog also feeds waitForYesNoResponse. playScript sets its activeButton to
        // 1 before each showing, so every run starts on the same button.
        newGameDialog.Listeners.Add(this);
        newGameDialog.MessageWidget.Text = CellGame.Resources.Strings.NewGameDialog;
        newGameDialog.YesWidget.Text = CellGame.Resources.Strings.Yes;
        newGameDialog.NoWidget.Text = CellGame.Resources.Strings.No;
        newGameDialog.Listeners.Add(waitForYesNoResponse);


        // New-game flow: transitioning screen and TitlePulseSong, 1000 ms fade to black, request
        // the save load, 1500 ms, fade in and show the dialog, activate it, switch to the NewGame
        // screen, wait for yes or no, then close it.
        playScript = new SEProcess();
        playScript.Add(new SEDelegator(delegate(Object o)
        {
            newGameDialog.activeButton = 1;
            screenCurrent = CellScreens.Transitioning;
            //reset music to play TitlePulse loop
            SetSongTarget("TitlePulseSong", 3000);
        }));
        playScript.Add(black.GetFadeInScript(1000));

        playScript.Add(new SEDelegator(delegate(Object o)
        {
            RequestLoadGame();
        }));
        playScript.Add(new SEPauser(1500));
        playScript.Add(newGameDialog.GetFadeInScript(500));
        playScript.Add(new SEMessageSender(newGameDialog, "Show"));
        playScript.Add(new SEMessageSender(newGameDialog, "Activate"));
        playScript.Add(new SEDelegator(delegate(Object o) { screenCurrent = CellScreens.NewGame; }));

        playScript.Add(waitForYesNoResponse);
        playScript.Add(new SEMessageSender(newGameDialog, "Deactivate"));
        playScript.Add(new SEDelegator(delegate(Object o) { 
            screenCurrent = CellScreens.Transitioning; } ));
        playScript.Add(newGameDialog.GetFadeOutScript(500));
        playScript.Add(new SEMessageSender(newGameDialog, "Hide"));
        playScript.Add(new SEDelegator(delegate(Object o)
        {
            // Yes: LoadingLevel screen, default save data, request a new game. playScript then
            // ends itself before its trailing fade-out and menu steps, and black is started again
            // at full alpha so the screen stays black. No: the chain goes on into fadeOutBlack and
            // back to the main menu.
            if (waitForYesNoResponse.messagesReceived.ContainsKey(CellGame.Resources.Strings.Yes))
            {
            
                screenCurrent = CellScreens.LoadingLevel;
                BuildDefaultSaveGameData();
                RequestStartNewGame();
                playScript.End();
				black.Start();
                black.Alpha = 255;
                
            }
            else
            {
            
                screenCurrent = CellScreens.Transitioning;
            }

        }));
        
        playScript.Add(fadeOutBlack);

        playScript.Add(new SEDelegator(delegate(Object o)
        {
            processHost.Add(showIntroMenu);
        }));
        #endregion
        
        #region BuilduIntroMenuScripts
        // Dispatches on the text of the active menu item. New Game, Load, Help, Credits and the
        // trial entry each start their own script. Any other text, including Exit, starts
        // exitStartScript.
        SEDelegator menuContinue = new SEDelegator(delegate(Object o)
        {
            if (introMenu.menuItemNames[introMenu.activeItem] == CellGame.Resources.Strings.NewGame)
            {
                processHost.Add(playScript);
            }
            else if (introMenu.menuItemNames[introMenu.activeItem] == CellGame.Resources.Strings.Load)
            {
                processHost.Add(goToLoadScreenScript);
            }
            else if (introMenu.menuItemNames[introMenu.activeItem] == CellGame.Resources.Strings.Help)
            {
                processHost.Add(instructionsScript);
            }
            else if (introMenu.menuItemNames[introMenu.activeItem] == CellGame.Resources.Strings.Credits)
            {
                processHost.Add(showCreditsFromMainMenu);
            }
            else if (introMenu.menuItemNames[introMenu.activeItem] == CellGame.Resources.Strings.TryGame)
            {
                processHost.Add(playTrialGameScript);
            }
            else
            {
                processHost.Add(exitStartScript);
            }
        });

        // First step of the menu: MainMenu screen and the title image at full alpha. If
        // storageDeviceChanged is set, both that flag and storageDevice are cleared.
        showIntroMenu.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.MainMenu;
            cellText.Alpha = 255;
			if (storageDeviceChanged)
			{
        		storageDeviceChanged = false;
        		storageDevice = null;
			}
        }));

        // Menu timing: show the title image, 2000 ms, the 1000 ms emergence fade-in, 2000 ms, then
        // activate and fade the menu in over 500 ms. About 5.5 s pass before the items are fully
        // visible.
        showIntroMenu.Add(showCell);
        showIntroMenu.Add(new SEPauser(2000));
        showIntroMenu.Add(emergenceFadeIn);
        showIntroMenu.Add(new SEPauser(2000));

        showIntroMenu.Add(activateIntroMenu);
        showIntroMenu.Add(introMenuFadeIn);
        // After a choice: deactivate, 500 ms fade-out, 100 ms, the grouped logo fade, 500 ms, then
        // the dispatch step.
        showIntroMenu.Add(waitForIntroMenu);

        showIntroMenu.Add(deactivateIntroMenu);
        showIntroMenu.Add(introMenuFadeOut);
        //synchronize emergence and cell fade out
        showIntroMenu.Add(new SEPauser(100));
        showIntroMenu.Add(synchronizeEmergence);

        showIntroMenu.Add(new SEPauser(500));
        showIntroMenu.Add(menuContinue);
        showIntroMenu.CalculateDefaultLabels();

        /////////////////////////////////////////////////////////////////////////
        //lighten the background and return to the intro menu.
        showIntroMenuFromBlackEnd = new SEProcess();
        // Black-to-menu ending: music toward Silence over 4000 ms, 3000 ms, jump to TitleSong, the
        // shared 2000 ms black fade-out, 500 ms, then the main menu.
        showIntroMenuFromBlackEnd.Add(new SEDelegator(delegate(Object o)
        {
            SetSongTarget("Silence", 4000);
        }));
        showIntroMenuFromBlackEnd.Add(new SEPauser(3000));
        showIntroMenuFromBlackEnd.Add(new SEDelegator(delegate(Object o)
        {
            SetSongJumpTarget("TitleSong", 1);
        }));
        showIntroMenuFromBlackEnd.Add(fadeOutBlack);
        showIntroMenuFromBlackEnd.Add(new SEPauser(500));
        showIntroMenuFromBlackEnd.Add(showIntroMenu);

        //////////////////////////////////////////////////////////////////

        showIntroMenuFromBlackWait = new SEProcess();
        // Used while the title level is still being built. PulseLoop plays while
        // levelIsBuiltPauserForCell waits, then the same ending runs.
        showIntroMenuFromBlackWait.Add(new SEDelegator(delegate(Object o)
        {
            SetSongTarget("PulseLoop", 3000);
        }));
        showIntroMenuFromBlackWait.Add(levelIsBuiltPauserForCell);
        showIntroMenuFromBlackWait.Add(showIntroMenuFromBlackEnd);

        showIntroMenuFromBlack = new SEProcess();
        // Casts Level to CellLevel to stop its voice, so Level must be a CellLevel when this runs.
        showIntroMenuFromBlack.Add(new SEDelegator(delegate(Object o)
        {
            //stop looped voice
            ((CellLevel)Level).StopVoice();
            screenCurrent = CellScreens.Transitioning;
        }));
        showIntroMenuFromBlack.Add(showBlack);

        //If the level IS built, show the intromenu from black end
        //if NOT then wait until the level is built.
        showIntroMenuFromBlack.Add(new SEDelegator(delegate(Object o)
        {
            // levelIsBuilt is read when this step runs, not when the script was built, so the
            // direct or waiting ending is chosen from the state at that moment.
            if (levelIsBuilt)
            {
                processHost.Add(showIntroMenuFromBlackEnd);
            }
            else
            {
                processHost.Add(showIntroMenuFromBlackWait);
            }
        }));

        ///////////////////////////////////////////////////
        showIntroMenuFromBlackLite = new SEProcess();
        // Lighter route back with no level change or voice stop: show black, fade it out over 2000
        // ms, 500 ms, then the menu. errorScript's sign-in branch and deviceLostScript's
        // title-level branch use it.
        showIntroMenuFromBlackLite.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Transitioning;
        }));
        showIntroMenuFromBlackLite.Add(showBlack);
        showIntroMenuFromBlackLite.Add(fadeOutBlack);
        showIntroMenuFromBlackLite.Add(new SEPauser(500));
        showIntroMenuFromBlackLite.Add(showIntroMenu);

        ///////////////////////////////////////////////////

        showIntroMenuFromScene = new SEProcess();
        // Route taken by the pause menu's Retreat: 300 ms, stop the voice, end the x-ray pulse if
        // its overlay script is running, then music toward PulseLoop.
        showIntroMenuFromScene.Add(new SEDelegator(delegate(Object o) { 
            screenCurrent = CellScreens.Transitioning; 
        }));
        showIntroMenuFromScene.Add(new SEPauser(300));

        showIntroMenuFromScene.Add(new SEDelegator(delegate(Object o)
        {
            //stop looped voice
            ((CellLevel)Level).StopVoice();
            if (processHost.Processables.Contains(failureXRayOverlayScript))
                XRayAlphaPulseTweener.End();
            SetSongTarget("PulseLoop", 3000);
            // black.Alpha is set to 0 before showBlack and fadeInBlack, so the fade starts from
            // transparent.
            black.Alpha = 0;
        }));

        showIntroMenuFromScene.Add(showBlack);
        showIntroMenuFromScene.Add(fadeInBlack);
        showIntroMenuFromScene.Add(new SEPauser(500));
        // The level is swapped only after black is up and another 500 ms have passed. The chain
        // then waits on levelIsBuiltPauserForCell before the music and fade-out steps.
        showIntroMenuFromScene.Add(new SEDelegator(delegate(Object o)
        {
        	FlushScratchContent();
            Level = new CellLevel00(this);
        }));
        showIntroMenuFromScene.Add(levelIsBuiltPauserForCell);
        showIntroMenuFromScene.Add(new SEDelegator(delegate(Object o)
        {
            SetSongTarget("Silence", 4000);
        }));
        showIntroMenuFromScene.Add(new SEPauser(3000));
        showIntroMenuFromScene.Add(new SEDelegator(delegate(Object o)
        {
            SetSongJumpTarget("TitleSong",1);
        }));
        showIntroMenuFromScene.Add(fadeOutBlack);
        showIntroMenuFromScene.Add(new SEPauser(500));
        showIntroMenuFromScene.Add(showIntroMenu);

        // Starts the level picked on the load screen. After 300 ms, loadScreen.currentLevel
        // indexes saveGameData.Indices.LevelNames and the name selects the level class. An index
        // at or past the array's length, or a name with no case, leaves Level unchanged. Example:
        // currentLevel 5 with LevelNames[5] equal to "Tut04" creates a CellTutorial04.
        playSelectedLevelScript = new SEProcess();
        playSelectedLevelScript.Add(new SEPauser(300));
        playSelectedLevelScript.Add(new SEDelegator(delegate(object o)
        {
            int startLevel = loadScreen.currentLevel;
            if (startLevel < saveGameData.Indices.LevelNames.Length)
            {
                String levName = saveGameData.Indices.LevelNames[startLevel];
                switch (levName)
                {
                    case "Tut01":
                        Level = new CellTutorial01(this);
                        break;
                    case "Tut02":
                        Level = new CellTutorial02(this);
                        break;
                    case "Tut03":
                        Level = new CellTutorial03(this);
                        break;
                    case "Lev01":
                        Level = new CellLevel01(this);
                        break;
                    case "Lev02":
                        Level = new CellLevel02(this);
                        break;
                    case "Tut04":
                        Level = new CellTutorial04(this);
                        break;
                    case "Lev03":
                        Level = new CellLevel03(this);
                        break;
                    case "Lev05":
                        Level = new CellLevel05(this);
                        break;
                    case "Lev06":
                        Level = new CellLevel06(this);
                        break;
                    case "Lev08":
                        Level = new CellLevel08(this);
                        break;
                    case "Lev09":
                        Level = new CellLevel09(this);
                        break;
                    case "Lev10":
                        Level = new CellLevel10(this);
                        break;
                    case "Lev11":
                        Level = new CellLevel11(this);
                        break;
                    case "Lev12":
                        Level = new CellLevel12(this);
                        break;
                    case "Lev13":
                        Level = new CellLevel13(this);
                        break;
                    case "Lev15":
                        Level = new CellLevel15(this);
                        break;
                    case "Lev18":
                        Level = new CellLevel18(this);
                        break;
                }
            }
        }));
        #endregion

        #region BuildPlayTrialGameScript
        // Trial start: transitioning screen, PulseLoop over 5000 ms, default save data, the shared
        // black fade-in, 1000 ms, then the LoadingLevel screen, Paused state and the first
        // tutorial level.
        playTrialGameScript = new SEProcess();
        
        playTrialGameScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Transitioning;
            SetSongTarget("PulseLoop", 5000);
            BuildDefaultSaveGameData();
        }));
        playTrialGameScript.Add(fadeInBlack);
        playTrialGameScript.Add(new SEPauser(1000));
        playTrialGameScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.LoadingLevel;
            GameState = GameOfDeath.GameState.Paused;
            Level = new CellTutorial01(this);

        }));
        
        
        playTrialGameScript.Type = SEProcessType.Destroy;

        #endregion
        #region BuildShowCreditsScript

        //////////////////////////////////////////////////////////////////

        showCreditsFromMainMenu = new SEProcess();
        // Credits from the menu: fade to black, wait 1000 ms, then launch creditsScript.
        showCreditsFromMainMenu.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Transitioning;
        }));
        showCreditsFromMainMenu.Add(fadeInBlack);
        showCreditsFromMainMenu.Add(new SEPauser(1000));
        showCreditsFromMainMenu.Add(new SEDelegator(delegate(Object o)
        {
            processHost.Add(creditsScript);
        }));

        showCreditsFromBlack = new SEProcess();
        // Credits from a level: black forced to 255 and shown, music toward PulseLoop, scratch
        // content flushed, title level loaded and game paused. After 2500 ms, TitleSong starts and
        // the credits launch.
        showCreditsFromBlack.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Transitioning;
            black.Alpha = 255;
            SetSongTarget("PulseLoop", 2000);
        }));
        showCreditsFromBlack.Add(showBlack);
        showCreditsFromBlack.Add(new SEDelegator(delegate(Object o)
        {
            FlushScratchContent();
            Level = new CellLevel00(this);
            GameState = GameOfDeath.GameState.Paused;
        }));
        showCreditsFromBlack.Add(new SEPauser(2500));
        showCreditsFromBlack.Add(new SEDelegator(delegate(Object o)
        {
            SetSongTarget("TitleSong", 3000);
            processHost.Add(creditsScript);
        }));

        PersistentProcesses.Add(showCreditsFromBlack.Name);
        #endregion
        #region BuildIntroScript
        ///////////////////////////////////////////////////////////////////

        int dwell = 3000;
        // Intro timing: each logo fades in over animTime (500 ms), stays for dwell (3000 ms) and
        // fades out over 500 ms, with rapidAnimTime (500 ms) gaps between logos.
        int animTime = 500;
        int rapidAnimTime = 500;
        SEProcess nliFadeIn= nli.GetFadeInScript(800);
        SEMessageSender nliHide = new SEMessageSender(nli,"Hide");
        // nli, garberex and inAssoc fade out together over rapidAnimTime, under the same
        // synchronizer processor used for the emergence fade.
        SEProcess synchronizeNLITorranixGarberex = new SEProcess();
        synchronizeNLITorranixGarberex.Processor = new SEProcessSynchronizerStatic();
        synchronizeNLITorranixGarberex.Add(nli.GetFadeOutScript(rapidAnimTime));
        synchronizeNLITorranixGarberex.Add(garberex.GetFadeOutScript(rapidAnimTime));
        synchronizeNLITorranixGarberex.Add(inAssoc.GetFadeOutScript(rapidAnimTime));

        // Shared tail once the intro is done and the level is ready: hide the presents text, the
        // shared 2000 ms black fade-out, 1000 ms, then the main menu.
        SEProcess introLaunchesMenu = new SEProcess();
        introLaunchesMenu.Add(presentsHide);
        introLaunchesMenu.Add(fadeOutBlack);
        introLaunchesMenu.Add(new SEPauser(1000));
        introLaunchesMenu.Add(showIntroMenu);

        // Boot intro: black shown at once, music started, Title state with the MainMenu screen,
        // then the logos. If each fade lasts its given time, the presents text is fully in about
        // 19.8 s after the first 500 ms pause starts, and the branch step runs at about 21.8 s.
        introScript = new SEProcess();
        introScript.Add(showBlack);
        introScript.Add(new SEDelegator(delegate(Object o)
        {
            // Two separate cues are fetched for the same name, cueJumpToStart and cueCurrent. Only
            // cueCurrent is played, and musicState is set to WaitingForStart after Play.
            cueJumpToStart = musicSoundBank.GetCue("MusicA");
            cueCurrent = musicSoundBank.GetCue("MusicA");
            cueCurrent.Play();
            musicState = CellMusicState.WaitingForStart;
        }));
        introScript.Add(new SEDelegator(delegate(Object o)
        {
            GameState = GameOfDeath.GameState.Title;
            screenCurrent = CellScreens.MainMenu;
        }));
        introScript.Add(new SEPauser(500));
        introScript.Add(new SEDelegator(delegate(Object o)
        {
            SetSongJumpTarget("TitleSong", 1);
        }));

        introScript.Add(new SEPauser(1000));
        introScript.Add(nliFadeIn);
        introScript.Add(new SEPauser(1500));
        introScript.Add(inAssoc.GetFadeInScript(animTime));
        introScript.Add(new SEPauser(1500));
        introScript.Add(garvimex.GetFadeInScript(animTime));
        introScript.Add(new SEPauser(dwell));
        introScript.Add(garvimex.GetFadeOutScript(animTime));

        introScript.Add(new SEPauser(rapidAnimTime));

        introScript.Add(torranix.GetFadeInScript(animTime));
        introScript.Add(new SEPauser(dwell));
        introScript.Add(torranix.GetFadeOutScript(animTime));

        introScript.Add(new SEPauser(rapidAnimTime));
        introScript.Add(garberex.GetFadeInScript(animTime));
        introScript.Add(new SEPauser(dwell));
        introScript.Add(synchronizeNLITorranixGarberex);

        introScript.Add(new SEPauser(500));
        introScript.Add(presentsFadeIn);
        introScript.Add(new SEPauser(2000));


        // levelIsBuilt is read when this runs. If the level is built, the chain goes straight to
        // introLaunchesMenu; otherwise introScriptEnd waits on levelIsBuiltPauser first.
        // introScriptEnd is assigned below, and the delegate reads the field only when it runs.
        introScript.Add(new SEDelegator(delegate(Object o)
        {
            if (levelIsBuilt){
                processHost.Add(introLaunchesMenu);
            }
            else{
                processHost.Add(introScriptEnd);
            }
        }));

        //if the level wasn't built, pause until it is
        //(which is after the intro menu appears)
        introScriptEnd = new SEProcess();
        introScriptEnd.Add(levelIsBuiltPauser);
        introScriptEnd.Add(introLaunchesMenu);

        /////////////////////////////////////////////////////////////////////////////
        #endregion
        #region BuildIntroMenuLaunchScripts
        ///////////////////////////////////////////////////////////////////
        #region generalQuitScripts
        SEDelegator quitDelegator = new SEDelegator(delegate(Object o) { 
            // Shared final steps for exitAnimationScript: this one quits the game, and the next
            // one moves the music toward Silence over 9000 ms.
            QuitGame(); 
        });
        SEDelegator musicFadeDelegator = new SEDelegator(delegate(Object o) { 
            SetSongTarget("Silence",9000); 
        });
        #endregion
        #region exitPreStartScript
        // Exit from the live menu: transitioning screen, menu fade-out, deactivate, 100 ms, the
        // grouped logo fade, then exitStartScript.
        exitPreStartScript = new SEProcess();
        exitPreStartScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Transitioning;
        }));
        exitPreStartScript.Add(introMenuFadeOut);
        exitPreStartScript.Add(deactivateIntroMenu);
        //synchronize emergence and cell fade out
        exitPreStartScript.Add(new SEPauser(100));
        exitPreStartScript.Add(synchronizeEmergence);
        exitPreStartScript.Add(new SEDelegator(delegate(Object o)
        {
        	processHost.Add(exitStartScript);
        }));
        #endregion
		#region exitStartScript
		exitStartScript = new SEProcess();
		
		// Exit flow: transitioning screen and a scratch flush, 1000 ms fade to black, end the
		// menu-path scripts, 2000 ms, then build and launch the exit animation.
		exitStartScript.Add(new SEDelegator(delegate(Object o)
		{
			screenCurrent = CellScreens.Transitioning;
			FlushScratchContent();
		}));
		exitStartScript.Add(black.GetFadeInScript(1000));

		
        exitStartScript.Add(new SEDelegator(delegate(Object o)
        {
            // Ends introScriptEnd and each show-menu script, so none of them brings the menu back
            // during the exit.
            introScriptEnd.End();
            showIntroMenuFromBlack.End();
            showIntroMenu.End();
            showIntroMenuFromBlack.End();
            showIntroMenuFromBlackLite.End();
            showIntroMenuFromBlackWait.End();
            showIntroMenuFromScene.End();
        }));
		
        exitStartScript.Add(new SEPauser(2000));
        exitStartScript.Add(new SEDelegator(delegate(Object o)
        {
            // The texture is loaded after FlushScratchContent. The panel is centered through the
            // current level's GetPanelExtentCentered, so Level must be a CellLevel, and it is
            // drawn on Layer 1001.
            tex_eva = Content.Load< Texture2D >("Textures/Scenes/CS10/CS10_PAGE01_PANEL01");

            SEWidgetBox bkgndExit = new SEWidgetBox(spriteBatch,tex_eva);
            bkgndExit.Listeners.Add(this);
            bkgndExit.Extent = ((CellLevel)Level).GetPanelExtentCentered(tex_eva);
            bkgndExit.Layer = 1001;

            // exitAnimationScript is rebuilt each time this step runs: 3000 ms fade-in, 2000 ms,
            // start of the music fade, 3000 ms fade-out, 500 ms, QuitGame. The quit step comes 3.5
            // s after the 9000 ms music fade begins.
            exitAnimationScript = new SEProcess();

            exitAnimationScript.Add(bkgndExit.GetFadeInScript(3000));
            exitAnimationScript.Add(new SEPauser(2000));
            exitAnimationScript.Add(musicFadeDelegator);

            exitAnimationScript.Add(bkgndExit.GetFadeOutScript(3000));
            exitAnimationScript.Add(new SEPauser(500));
            exitAnimationScript.Add(quitDelegator);

            processHost.Add(exitAnimationScript);
        }));
        #endregion
		#region exitUpsellScript
        // The upsell dialog also feeds waitForYesNoResponse. Its flow fades in over 500 ms, shows,
        // activates, sets the Exit screen, waits, then closes the same way the other dialogs do.
        upsellDialog = new SEWidgetDialogYesNo(spriteBatch, uiFont);
        upsellDialog.Listeners.Add(this);
        upsellDialog.MessageWidget.Text = CellGame.Resources.Strings.UpsellDialog;
        upsellDialog.YesWidget.Text = CellGame.Resources.Strings.UpsellBuy;
        upsellDialog.NoWidget.Text = CellGame.Resources.Strings.UpsellDie;
        upsellDialog.Listeners.Add(waitForYesNoResponse);

        exitUpsellScript = new SEProcess();
        exitUpsellScript.Add(upsellDialog.GetFadeInScript(500));
        exitUpsellScript.Add(new SEMessageSender(upsellDialog, "Show"));
        exitUpsellScript.Add(new SEMessageSender(upsellDialog, "Activate"));
        exitUpsellScript.Add(new SEDelegator(delegate(Object o) { screenCurrent = CellScreens.Exit; })); 
        exitUpsellScript.Add(waitForYesNoResponse);
        exitUpsellScript.Add(new SEMessageSender(upsellDialog, "Deactivate"));
        exitUpsellScript.Add(new SEDelegator(delegate(Object o) { screenCurrent = CellScreens.Transitioning; }));
        exitUpsellScript.Add(upsellDialog.GetFadeOutScript(500));
        exitUpsellScript.Add(new SEMessageSender(upsellDialog, "Hide"));
        exitUpsellScript.Add(new SEDelegator(delegate(Object o)
        {
        }));
        #endregion
        #region guideWarningFromMainMenuScript
        // Sign-in warning: Exit screen, menu fade-out and deactivate, 100 ms, the grouped logo
        // fade, 1000 ms fade to black, end the menu-path scripts, then hand over to errorScript.
        guideWarningFromMainMenuScript = new SEProcess();
        guideWarningFromMainMenuScript.Add(new SEDelegator(delegate(Object o)
        {
            screenCurrent = CellScreens.Exit;
        }));
        guideWarningFromMainMenuScript.Add(introMenuFadeOut);
        guideWarningFromMainMenuScript.Add(deactivateIntroMenu);
        //synchronize emergence and cell fade out
        guideWarningFromMainMenuScript.Add(new SEPauser(100));
        guideWarningFromMainMenuScript.Add(synchronizeEmergence);

        guideWarningFromMainMenuScript.Add(black.GetFadeInScript(1000));

        guideWarningFromMainMenuScript.Add(new SEDelegator(delegate(Object o)
        {
            introScriptEnd.End();
            showIntroMenuFromBlack.End();
            showIntroMenu.End();
            showIntroMenuFromBlack.End();
            showIntroMenuFromBlackLite.End();
            showIntroMenuFromBlackWait.End();
            showIntroMenuFromScene.End();
        }));

        guideWarningFromMainMenuScript.Add(new SEDelegator(delegate(Object o)
        {
            // Sets waitingToSignIn, so after the dialog is answered errorScript's last step opens
            // the sign-in guide and returns through showIntroMenuFromBlackLite.
            screenCurrent = CellScreens.Error;
            waitingToSignIn = true;
            errorDialog.MessageWidget.Text = CellGame.Resources.Strings.SignInMessage;
            processHost.Add(errorScript);
        }));
        #endregion
        #endregion
        #region BuildSetEndScriptTypes
        //this should persist
        PersistentProcesses.Add(introScript.Name);
        // These script names join PersistentProcesses alongside the names registered where their
        // scripts were built.
        PersistentProcesses.Add(showIntroMenu.Name);
        PersistentProcesses.Add(showIntroMenuFromBlack.Name);
        PersistentProcesses.Add(showIntroMenuFromBlackWait.Name);
        PersistentProcesses.Add(showIntroMenuFromBlackEnd.Name);
        PersistentProcesses.Add(showIntroMenuFromScene.Name);
        
        //Intro should be destroyed once per game load
        introScript.Type = SEProcessType.Destroy;
        // The remaining scripts get SEProcessType.Destroy in one block after all of them exist;
        // some of them also had it set where they were built.
        introScriptEnd.Type = SEProcessType.Destroy;

        //ShowIntroMenu types
        showIntroMenu.Type = SEProcessType.Destroy;
        showIntroMenuFromBlack.Type = SEProcessType.Destroy;
        showIntroMenuFromBlackLite.Type = SEProcessType.Destroy;
        showIntroMenuFromBlackWait.Type = SEProcessType.Destroy;
        showIntroMenuFromBlackEnd.Type = SEProcessType.Destroy;
        showIntroMenuFromScene.Type = SEProcessType.Destroy;

        instructionsScript.Type = SEProcessType.Destroy;

        //DestroySets
        creditsScript.Type = SEProcessType.Destroy;
        showCreditsFromMainMenu.Type = SEProcessType.Destroy;
        showCreditsFromBlack.Type = SEProcessType.Destroy;

        playScript.Type = SEProcessType.Destroy;
        playSelectedLevelScript.Type = SEProcessType.Destroy;
        levelLostScript.Type = SEProcessType.Destroy;
        levelWonScript.Type = SEProcessType.Destroy;
        levelWonScriptFinish.Type = SEProcessType.Destroy;
        goToLoadScreenScript.Type = SEProcessType.Destroy;
        returnToMainScript.Type = SEProcessType.Destroy;

        delayedFadeOutBlack.Type = SEProcessType.Destroy;

        introLaunchesMenu.Type = SEProcessType.Destroy;
        
        #endregion
    }
}
