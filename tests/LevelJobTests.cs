using System;
using System.Linq;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;

namespace CellTests
{
    /// <summary>
    /// Each level as the load screen starts it, its win or loss on the cell counts, and the
    /// player's shooting and the screen flashes in play.
    /// </summary>
    [Collection("Game")]
    public class LevelJobTests : GameTest
    {
        // The title once: the rows go from level to level as the game does, without the title
        // level between them.
        static bool titled;

        public LevelJobTests(GameHost host) : base(host, !titled)
        {
            titled = true;
        }

        /// <summary>Starts a level the way the load screen's choice does, and waits until it is built.</summary>
        PlayedCell Start(string name)
        {
            int frames = 0;
            GDLevel before = null;
            return game.Do(() =>
                {
                    before = game.Level;
                    game.Private<CellLoadScreen>("loadScreen").currentLevel = Array.IndexOf(game.saveGameData.Indices.LevelNames, name);
                    game.processHost.Add(game.playSelectedLevelScript);
                })
                .Then(() => game.Level != before)
                .Built(name)
                .Then(() => ++frames > 10);
        }

        /// <summary>What a level's intro does at its end: the player has control.</summary>
        void Play()
        {
            game.GameState = GameState.Playing;
        }

        /// <summary>
        /// The level runs some frames of its intro; then the stats report the given counts (type=count,
        /// the rest as counted) and the game must begin what the level decides: the won script
        /// (LoadingLevel), the lost script (GameOver) or Lev09's outro to Lev10 (Transitioning).
        /// A loop's return (message:script) still on its way then queues its script no more.
        /// </summary>
        [Theory]
        [InlineData("Tut01", "32=0", CellScreens.LoadingLevel)]
        [InlineData("Tut02", "32=0", CellScreens.LoadingLevel)]
        [InlineData("Tut03", "32=0,8=0", CellScreens.LoadingLevel)]
        [InlineData("Lev02", "16=0", CellScreens.GameOver, "FinishSpawningAGerm:gameScriptSpawn")]
        [InlineData("Lev01", "32=0,8=0", CellScreens.LoadingLevel)]
        [InlineData("Tut04", "32=0,8=0", CellScreens.LoadingLevel, "FinishSpawningAGerm:gameScriptSpawn")]
        [InlineData("Lev03", "32=0,8=0", CellScreens.LoadingLevel)]
        [InlineData("Lev05", "32=0,8=0", CellScreens.LoadingLevel)]
        [InlineData("Lev06", "32=0,8=0", CellScreens.LoadingLevel)]
        [InlineData("Lev08", "32=0,8=0,1024=0", CellScreens.LoadingLevel, "FinishSpawningAGerm:gameScriptSpawn")]
        [InlineData("Lev09", "1024=35000", CellScreens.Transitioning)]
        [InlineData("Lev10", "32=0,8=0,1024=0", CellScreens.LoadingLevel, "FinishGlitch:gameScriptGlitch,FinishSpawningAJig:gameScriptSpawn")]
        [InlineData("Lev11", "32=0,8=0", CellScreens.LoadingLevel, "FinishGlitch:gameScriptGlitch")]
        [InlineData("Lev12", "32=50000", CellScreens.GameOver, "FinishSpawningAGerm:gameScriptSpawn")]
        [InlineData("Lev13", "32=0,8=0,1024=0", CellScreens.LoadingLevel, "FinishSpawningAJig:gameScriptSpawn")]
        [InlineData("Lev15", "32=0,8=0,1024=0", CellScreens.LoadingLevel, "FinishRespawningJigs:respawnJigsScript,FinishRespawningWalls:respawnWallsScript,FinishSpawningGerm:spawnGermScript")]
        [InlineData("Lev18", "32=40000", CellScreens.GameOver, "FinishRespawningWalls:respawnJigsScript,FinishEncouragement:encouragementClock")]
        public void LevelEndsOnItsCellCounts(string name, string counts, CellScreens expected, string loops = "")
        {
            CellScreens screen = CellScreens.Playing, before = CellScreens.Playing;
            int frames = 0;
            CellLevel level = null;
            string[] returns = loops.Split(',', StringSplitOptions.RemoveEmptyEntries);
            Start(name)
                .Do(() =>
                {
                    // The rows share one game: the screen must not be the one the row before left.
                    before = game.screenCurrent;
                    Play();
                    // Lev09 ends on its circuits only after its third radiation pulse.
                    if (game.Level is CellLevel09 lev09)
                        lev09.state09 = CellLevel09.CellLevel09State.WaitingToDie;
                    foreach (string count in counts.Split(','))
                        game.Stats.TypeCounts[int.Parse(count.Split('=')[0])] = int.Parse(count.Split('=')[1]);
                    SEMessage stats = default(SEMessage);
                    stats.name = "NewStats";
                    ((CellLevel)game.Level).MessageReceived(stats);
                })
                .Then(() => (screen = game.screenCurrent) == expected || ++frames > 20)
                .Do(() =>
                {
                    level = (CellLevel)game.Level;
                    frames = 0;
                    foreach (string loop in returns)
                        SECore.SendMessageDelayed(loop.Split(':')[0], level);
                })
                .Then(() => ++frames > 5)
                .Play();
            Assert.NotEqual(expected, before);
            Assert.Equal(expected, screen);
            foreach (string loop in returns)
                Assert.DoesNotContain(level.GetType().GetField(loop.Split(':')[1]).GetValue(level), game.processHost.Processables);
        }

        [Fact]
        public void Lev18IntroHandsOverTheFightWithItsSixteenCoresStanding()
        {
            CellLevel18 level = null;
            int frames = 0;
            Start("Lev18")
                .Then(() => game.GameState == GameState.Playing)
                // CheckCores looks at one core a frame; then the stats call UpdateState.
                .Then(() => ++frames > 40)
                .Do(() => level = (CellLevel18)game.Level)
                .Play();
            Assert.False(level.CS13Played, "the ending began: cores counted destroyed");
            Assert.Equal(CellScreens.Playing, game.screenCurrent);
        }

        [Fact]
        public void LeftMouseShootsABulletThatTurnsCancerToAcid()
        {
            GDColliderStreaker[] bullets = null;
            int acid = 0, frames = 0;
            MouseState pressed = new MouseState(game.viewportCenter.X, game.viewportCenter.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released,
                ButtonState.Released, ButtonState.Released);
            Start("Tut01")
                .Do(() =>
                {
                    Play();
                    bullets = game.Private<GDColliderStreaker[]>("bullets");
                    // Aim down the board at a cancer cell: the cursor just in front of it.
                    GDCell target = null;
                    foreach (GDCell[][] plane in game.gameReactor.model.BrushData.fastCells)
                        foreach (GDCell[] row in plane)
                            foreach (GDCell cell in row)
                                if (target == null && cell.cellType == (int)CellTypes.JumpingCancer)
                                    target = cell;
                    game.CursorPosition = new Vector3(target.voxel.X, target.voxel.Y, target.voxel.Z) + 4 * game.cursor.model.Orientation[0];
                })
                // The left button held, as the frame's input reads it.
                .Then(() =>
                {
                    game.mouseState = pressed;
                    game.HandleInput(SECore.now);
                    acid = game.gameReactor.model.CountCellsOfType((int)CellTypes.Acid);
                    return acid > 0 || ++frames > 60;
                })
                .Play();
            Assert.Contains(bullets, b => b.collider.Velocity != Vector3.Zero);
            Assert.True(acid > 0, "no cell turned to acid");
        }

        /// <summary>A melting circuit's boom plays at the boom volume setting, whichever variant is drawn.</summary>
        [Fact]
        public void CircuitMeltBoomsAllTakeTheBoomVolume()
        {
            float[] volumes = Enumerable.Range(1, 5).Select(i => game.audioManager.Sounds["FX_electricboom_0" + i].Volume).ToArray();
            Assert.All(volumes, v => Assert.Equal(volumes[0], v));
            Assert.NotEqual(1f, volumes[0]);
        }

        [Fact]
        public void GlitchFlashesTheScreenAndReturnsItsFlash()
        {
            SEPool<SEWidgetAnimation> flashes = game.Private<SEPool<SEWidgetAnimation>>("fullScreenFlashes");
            int free = 0;
            bool shown = false;
            game.Do(() =>
                {
                    free = flashes.AvailableCount;
                    game.Glitch();
                })
                .Then(() => (shown |= flashes.AvailableCount < free && game.widgets.OfType<SEWidgetBox>().Any(w => w.Layer == -1000 && w.Alpha > 0))
                    && flashes.AvailableCount == free)
                .Play();
            Assert.True(shown);
        }
    }
}
