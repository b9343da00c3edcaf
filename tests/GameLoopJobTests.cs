using System;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;

namespace CellTests
{
    /// <summary>
    /// What GDGame's frame loop does for a level in play: the camera moves the cursor with the
    /// mouse and turns the view on Left (job 13), and the rules run while Playing but not while
    /// Paused (job 19).
    /// </summary>
    [Collection("Game")]
    public class GameLoopJobTests : GameTest
    {
        public GameLoopJobTests(GameHost host) : base(host) { }


        [Fact]
        public void MouseMovesTheCursorAndLeftTurnsTheView()
        {
            Vector3 start = Vector3.Zero;
            GDCameraSide side = GDCameraSide.Back;
            game.PlayingTut02()
                .Do(() =>
                {
                    start = game.cursor.model.Position;
                    side = game.camera.cameraCurrentSide;
                    Mouse.SetPosition(game.viewportCenter.X + 150, game.viewportCenter.Y);
                })
                .Then(() => game.cursor.model.Position != start)
                .Press(Keys.Left)
                .Then(() => game.camera.cameraCurrentSide != side && game.GameState == GameState.Playing)
                .Play();
            Assert.NotEqual(start.X, game.cursor.model.Position.X);
        }

        [Fact]
        public void RulesStopWhilePausedAndRunWhilePlaying()
        {
            GDVector3Int at = new GDVector3Int(56, 60, 56);
            long until = 0;
            int pausedType = -1;
            game.PlayingTut02()
                .Do(() =>
                {
                    game.GameState = GameState.Paused;
                    // Acid empties its own cell on the next rule step.
                    game.gameReactor.model.WriteCell(at, 2, 4, 0, (int)CellColors.RedAcid);
                    until = SECore.stopwatch.ElapsedMilliseconds + 1500;
                })
                .Then(() => SECore.stopwatch.ElapsedMilliseconds > until)
                .Do(() =>
                {
                    pausedType = (int)game.gameReactor.model.CellAt(at).cellType;
                    game.GameState = GameState.Playing;
                })
                .Then(() => game.gameReactor.model.CellAt(at).cellType == 0)
                .Play();
            Assert.Equal(2, pausedType);
        }
    }
}
