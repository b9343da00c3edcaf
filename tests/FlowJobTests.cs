using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameOfDeath;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;
using Strings = CellGame.Resources.Strings;

namespace CellTests
{
    /// <summary>
    /// The game's flow between its screens, played through the keys a player presses: the new-game
    /// dialog, the load screen without a save, the pause menu and a lost level.
    /// </summary>
    [Collection("Game")]
    public class FlowJobTests : IDisposable
    {
        static readonly List<Keys> keysDown =
            (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        readonly PlayedCell game;
        readonly string folder = Path.Combine(Path.GetTempPath(), "cell-jobs-" + Guid.NewGuid().ToString("N"));
        string SaveFile { get { return Path.Combine(folder, Cell.SaveFileName); } }

        public FlowJobTests(GameHost host)
        {
            game = host.Game;
            game.Title(folder);
        }

        public void Dispose()
        {
            keysDown.Clear();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Tut02 built, its help panels dismissed with Enter (a short press every 20 frames) until
        /// the level gives the player control.
        /// </summary>
        PlayedCell PlayingTut02()
        {
            int frames = 0;
            return game.Do(() => game.Level = new CellTutorial02(game))
                .Built("Tut02")
                .Then(() =>
                {
                    keysDown.Remove(Keys.Enter);
                    if (game.GameState == GameState.Playing)
                        return true;
                    if (++frames % 20 < 5)
                        keysDown.Add(Keys.Enter);
                    return false;
                });
        }

        [Fact]
        public void NoInTheNewGameDialogGoesBackToTheMenu()
        {
            // What the main menu's New Game entry runs; the dialog opens on No.
            game.Do(() => game.processHost.Add(game.Private<SEProcess>("playScript")))
                .Then(() => game.Private<SEWidgetDialogYesNo>("newGameDialog").Active)
                .Press(Keys.Enter)
                .Then(() => game.Private<SEWidgetMenu>("introMenu").Active && game.screenCurrent == CellScreens.MainMenu)
                .Play();
            Assert.Equal("CellLevel00", game.Level.Name);
            Assert.False(File.Exists(SaveFile));
        }

        [Fact]
        public void LoadWithoutASaveOffersANewGameThatStartsTut01()
        {
            CellLoadScreen loadScreen = null;
            string message = null;
            game.Do(() => loadScreen = game.Private<CellLoadScreen>("loadScreen"))
                .Do(() => game.processHost.Add(game.Private<SEProcess>("goToLoadScreenScript")))
                .Then(() => loadScreen.Active && loadScreen.State == CellLoadScreen.CellLoadScreenState.NoData)
                .Do(() => message = loadScreen.MessageWidget.Text)
                // From Cancel to New Game, then choose it.
                .Press(Keys.Left)
                .Press(Keys.Enter)
                .Built("Tut01")
                .Play();
            Assert.Equal(Strings.NoSaveGames, message);
            Assert.False(game.widgets.Contains(loadScreen));
            Assert.True(File.Exists(SaveFile));
        }

        [Fact]
        public void EscapeOpensThePauseMenuAndResumeGoesBackToPlay()
        {
            GameState paused = GameState.Playing;
            PlayingTut02()
                .Press(Keys.Escape)
                .Then(() => game.returnToMainMenu.Active && game.screenCurrent == CellScreens.ReturnToMainMenu)
                .Do(() => paused = game.GameState)
                .Press(Keys.Enter)
                .Then(() => game.GameState == GameState.Playing && !game.widgets.Contains(game.returnToMainMenu))
                .Play();
            Assert.Equal(GameState.Paused, paused);
            Assert.Equal(CellScreens.Playing, game.screenCurrent);
        }

        [Fact]
        public void PauseMenuRetryStartsTheLevelAgain()
        {
            GDLevel before = null;
            PlayingTut02()
                .Do(() => before = game.Level)
                .Press(Keys.Escape)
                .Then(() => game.returnToMainMenu.Active)
                .Press(Keys.Right)
                .Press(Keys.Enter)
                .Then(() => game.Level != before)
                .Built("Tut02")
                .Play();
            Assert.IsType<CellTutorial02>(game.Level);
        }

        [Fact]
        public void LostLevelAsksSectorLostAndYesStartsItAgain()
        {
            SEWidgetDialogYesNo dialog = null;
            GDLevel before = null;
            string asked = null;
            bool xray = false;
            game.Do(() => game.Level = new CellTutorial02(game))
                .Built("Tut02")
                .Do(() =>
                {
                    // What a level's UpdateState does on a loss.
                    dialog = game.Private<SEWidgetDialogYesNo>("gameOverDialog");
                    before = game.Level;
                    CellLevel level = (CellLevel)game.Level;
                    level.DoneMessage = "LevelLost";
                    level.CallData = CellLevelLostReason.MembraneFailed;
                    level.End();
                })
                .Then(() => (xray |= game.widgets.Contains(game.XRay)) && dialog.Active)
                .Do(() => asked = dialog.MessageWidget.Text)
                // The dialog opens on Yes.
                .Press(Keys.Enter)
                .Then(() => game.Level != before)
                .Built("Tut02")
                .Play();
            Assert.True(xray);
            Assert.Equal(Strings.SectorLost, asked);
            Assert.IsType<CellTutorial02>(game.Level);
        }
    }
}
