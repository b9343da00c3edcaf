using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameOfDeath;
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

        [Fact]
        public void EscapeOpensThePauseMenuAndResumeGoesBackToPlay()
        {
            GameState paused = GameState.Playing;
            Frames(game.PlayingTut02()
                .Press(Keys.Escape)
                .Then(() => game.returnToMainMenu.Alpha == 255 && game.screenCurrent == CellScreens.ReturnToMainMenu))
                .Do(() => paused = game.GameState)
                .Press(Keys.Enter)
                .Then(() => game.GameState == GameState.Playing && !game.widgets.Contains(game.returnToMainMenu))
                .Play();
            Assert.Equal(GameState.Paused, paused);
            Assert.Equal(CellScreens.Playing, game.screenCurrent);
        }
    }
}
