using System;
using System.IO;
using GameOfDeath;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;

namespace CellTests
{
    /// <summary>
    /// The game's flow between its screens, played through the keys a player presses: the new-game
    /// dialog, the load screen without a save, the pause menu and a lost level.
    /// </summary>
    [Collection("Game")]
    public class FlowJobTests : GameTest
    {
        public FlowJobTests(GameHost host) : base(host) { }


        /// <summary>A few frames, so the script showing a widget reaches the step that waits for its answer.</summary>
        PlayedCell Frames(PlayedCell played)
        {
            int frames = 0;
            return played.Then(() => ++frames > 5);
        }

        [Fact]
        public void NoInTheNewGameDialogGoesBackToTheMenu()
        {
            // What the main menu's New Game entry runs; the dialog opens on No.
            Frames(game.Do(() => game.processHost.Add(game.Private<SEProcess>("playScript")))
                .Then(() => game.Private<SEWidgetDialogYesNo>("newGameDialog").Active))
                .Press(Keys.Enter)
                .Then(() => game.Private<SEWidgetMenu>("introMenu").Active && game.screenCurrent == CellScreens.MainMenu)
                .Play();
            Assert.Equal("CellLevel00", game.Level.Name);
            Assert.False(File.Exists(SaveFile));
        }

        /// <summary>A voice line still speaks when Resume is chosen: the music stays ducked until it ends.</summary>
        [Fact]
        public void EscapeOpensThePauseMenuAndResumeGoesBackToPlay()
        {
            const string voice = "Voice/Global/g_deleted";
            GameState paused = GameState.Playing;
            SoundEffectInstance line = null;
            bool duckedWhileItSpeaks = false;
            Frames(game.PlayingTut02()
                .Press(Keys.Escape)
                .Then(() => game.returnToMainMenu.Alpha == 255 && game.screenCurrent == CellScreens.ReturnToMainMenu))
                .Do(() =>
                {
                    paused = game.GameState;
                    // The placeholder line is short: looped, it outlasts the menu.
                    game.audioManager.LoadSoundScratch(voice);
                    line = game.audioManager.Sounds[voice].NextInstance;
                    line.IsLooped = true;
                    game.audioManager.PlayDucked(voice);
                })
                .Then(() => line.State == SoundState.Playing)
                .Press(Keys.Enter)
                .Then(() => game.GameState == GameState.Playing && !game.widgets.Contains(game.returnToMainMenu))
                .Do(() =>
                {
                    duckedWhileItSpeaks = game.audioManager.Ducked;
                    line.Stop();
                    line.IsLooped = false;
                })
                .Then(() => !game.audioManager.Ducked)
                .Play();
            Assert.Equal(GameState.Paused, paused);
            Assert.Equal(CellScreens.Playing, game.screenCurrent);
            Assert.True(duckedWhileItSpeaks, "the music came back while the voice line spoke");
        }

        [Fact]
        public void RetryInThePauseMenuStartsTheLevelAgain()
        {
            GDLevel before = null;
            Frames(game.PlayingTut02()
                .Do(() => before = game.Level)
                .Press(Keys.Escape)
                .Then(() => game.returnToMainMenu.Alpha == 255 && game.screenCurrent == CellScreens.ReturnToMainMenu))
                .Hold(Keys.Down, () => game.returnToMainMenu.activeItem == 1)
                .Hold(Keys.Enter, () => game.Level != before)
                .Built("Tut02")
                .Play();
        }

        [Fact]
        public void RetreatInThePauseMenuLeavesTheFailureXRayBehind()
        {
            Frames(game.PlayingTut02()
                // What CellLevel.UpdateState does in the worst failure band.
                .Do(() => game.processHost.Add(game.failureXRayOverlayScript))
                .Press(Keys.Escape)
                .Then(() => game.returnToMainMenu.Alpha == 255 && game.screenCurrent == CellScreens.ReturnToMainMenu))
                .Hold(Keys.Down, () => game.returnToMainMenu.activeItem == 2)
                .Hold(Keys.Enter, () => !game.returnToMainMenu.Active)
                .Then(() => game.Private<SEWidgetMenu>("introMenu").Active && game.screenCurrent == CellScreens.MainMenu)
                .Play();
            Assert.Equal("CellLevel00", game.Level.Name);
            Assert.DoesNotContain(game.XRay, game.widgets);
            Assert.DoesNotContain(game.failureXRayOverlayScript, game.processHost.Processables);
        }

        [Fact]
        public void SectorLostYesStartsTheLevelAgain()
        {
            GDLevel before = null;
            SEWidgetDialogYesNo dialog = null;
            Frames(game.PlayingTut02()
                .Do(() =>
                {
                    // What a level's UpdateState does on a loss.
                    CellLevel level = (CellLevel)(before = game.Level);
                    level.DoneMessage = "LevelLost";
                    level.CallData = CellLevelLostReason.CancerOverrun;
                    level.End();
                    dialog = game.Private<SEWidgetDialogYesNo>("gameOverDialog");
                })
                .Then(() => dialog.Active && dialog.Alpha == 255))
                .Hold(Keys.Left, () => dialog.activeButton == 0)
                .Hold(Keys.Enter, () => game.Level != before)
                .Built("Tut02")
                .Play();
        }

        [Fact]
        public void LoadWithoutASaveOffersNewGameWhichStartsTut01()
        {
            CellLoadScreen loadScreen = null;
            // What the main menu's Load entry runs, with an empty save folder.
            game.Do(() =>
                {
                    loadScreen = game.Private<CellLoadScreen>("loadScreen");
                    game.processHost.Add(game.Private<SEProcess>("goToLoadScreenScript"));
                })
                .Then(() => loadScreen.Active && loadScreen.State == CellLoadScreen.CellLoadScreenState.NoData)
                // No level is unlocked: item 0 is Yes (New Game), item 1 Cancel.
                .Hold(Keys.Right, () => loadScreen.currentLevel == 0)
                .Hold(Keys.Enter, () => game.screenCurrent == CellScreens.LoadingLevel)
                .Built("Tut01")
                .Play();
            Assert.True(File.Exists(SaveFile));
        }
    }
}
