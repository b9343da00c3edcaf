using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Serialization;
using CellGame;
using CellLib;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;
using Xunit.Abstractions;

namespace CellTests
{
    /// <summary>
    /// The game as Main starts it (the nine rules in its GameDef), run for real (under Xvfb) on a
    /// thread of its own. Each frame it also runs the steps a test gave it. One game serves every
    /// test: the engine has one process host and graphics state for one device per process.
    /// </summary>
    public class PlayedCell : Cell
    {
        /// <summary>
        /// The keys MonoGame reports down (the running game's list); a test adds and removes them as
        /// a player presses them.
        /// </summary>
        public static List<Keys> keysDown
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        readonly Queue<Func<bool>> steps = new Queue<Func<bool>>();
        readonly ManualResetEventSlim stepsDone = new ManualResetEventSlim();
        ExceptionDispatchInfo failure;

        public PlayedCell Then(Func<bool> step)
        {
            lock (steps)
            {
                stepsDone.Reset();
                steps.Enqueue(step);
            }
            return this;
        }
        public PlayedCell Do(Action action) { return Then(() => { action(); return true; }); }
        /// <summary>Until the level is built and its load screen gone.</summary>
        public PlayedCell Built(string level)
        {
            return Then(() => levelIsBuilt && Level.Name == level
                && !widgets.Contains(XRay) && !widgets.Contains(Private<CellWidgetLoadScreen>("loadScreenOverlay")));
        }
        /// <summary>Holds a key down for a few frames, as a player presses it.</summary>
        public PlayedCell Press(Keys key)
        {
            int frames = 0;
            return Do(() => keysDown.Add(key)).Then(() => ++frames > 5).Do(() => keysDown.Remove(key));
        }
        /// <summary>Holds a key down until the game has taken it.</summary>
        public PlayedCell Hold(Keys key, Func<bool> taken)
        {
            return Do(() => keysDown.Add(key)).Then(taken).Do(() => keysDown.Remove(key));
        }
        /// <summary>Tut02 built, its help panels dismissed with Enter until the player has control.</summary>
        public PlayedCell PlayingTut02()
        {
            int frames = 0;
            return Do(() => Level = new CellTutorial02(this))
                .Built("Tut02")
                .Then(() =>
                {
                    keysDown.Remove(Keys.Enter);
                    if (GameState == GameState.Playing)
                        return true;
                    if (++frames % 20 < 5)
                        keysDown.Add(Keys.Enter);
                    return false;
                });
        }
        public bool Shows(string text) { return widgets.OfType<SEWidgetText>().Any(w => w.Text == text); }
        /// <summary>One game serves every test: a quit is counted, not done.</summary>
        public int quitCalls;
        public override void QuitGame() { quitCalls++; }
        public T Private<T>(string field)
        {
            return (T)typeof(Cell).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        /// <summary>
        /// Starts a test: the title level again, fresh save data and the given save folder. The
        /// intro, the menu and the dialogs of the test before are stopped, so the keys a test
        /// presses reach only what it tests.
        /// </summary>
        public PlayedCell Title(string saveFolder)
        {
            // The first time: once the game has started its level and its music.
            return Then(() => initialized && Level != null && cueCurrent != null)
                .Do(() =>
                {
                    foreach (string script in new[] { "introScript", "introScriptEnd", "showIntroMenu", "showIntroMenuFromBlack",
                        "showIntroMenuFromBlackLite", "showIntroMenuFromBlackWait", "showIntroMenuFromBlackEnd",
                        "showIntroMenuFromScene", "errorScript", "deviceLostScript", "goToLoadScreenScript" })
                    {
                        SEProcess process = Private<SEProcess>(script);
                        if (processHost.Processables.Contains(process))
                            processHost.Remove(process);
                    }
                    Private<SEWidgetMenu>("introMenu").Active = false;
                    Environment.SetEnvironmentVariable(SaveFolderVariable, saveFolder);
                    storageDevice = null;
                    BuildDefaultSaveGameData();
                    if (Level.Name != "CellLevel00")
                    {
                        FlushScratchContent();
                        Level = new CellLevel00(this);
                    }
                })
                .Then(() => initialized && levelIsBuilt && Level.Name == "CellLevel00");
        }

        /// <summary>Waits while the game's thread runs the steps given; two minutes at most.</summary>
        public void Play()
        {
            bool done = stepsDone.Wait(TimeSpan.FromMinutes(2));
            ExceptionDispatchInfo failed;
            int left;
            lock (steps)
            {
                left = steps.Count;
                // What a failed test left is not for the next one.
                failed = failure;
                failure = null;
                steps.Clear();
            }
            if (failed != null)
                failed.Throw();
            Assert.True(done, "the game did not get through the test's steps: " + left + " left, on " + screenCurrent + ", " + GameState + ", " + Level.Name);
        }

        protected override void Update(GameTime gameTime)
        {
            if (failure != null)
                return;
            lock (steps)
            {
                try
                {
                    base.Update(gameTime);
                    while (steps.Count > 0 && steps.Peek()())
                        steps.Dequeue();
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
                if (steps.Count == 0 || failure != null)
                    stepsDone.Set();
            }
        }
    }

    /// <summary>Starts the one game for the tests that need it, and ends it after them.</summary>
    public class GameHost : IDisposable
    {
        public readonly PlayedCell Game;
        readonly Thread thread;

        public GameHost()
        {
            ManualResetEventSlim made = new ManualResetEventSlim();
            PlayedCell game = null;
            thread = new Thread(() =>
            {
                SECore.stopwatch = SECore.stopwatch ?? Stopwatch.StartNew();
                game = new PlayedCell();
                made.Set();
                // Main's own start: the nine rules in the GameDef, then Run.
                typeof(Cell).Assembly.GetType("CellGame.CellGame")
                    .GetMethod("RunTheGame", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { game });
            });
            thread.Start();
            made.Wait();
            Game = game;
        }

        /// <summary>
        /// MonoGame takes the first thread that used it (the shared game's) for the one that may
        /// draw; the calling thread is now that thread, for a game that runs after the shared one.
        /// </summary>
        public static void UIThread()
        {
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                .GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Environment.CurrentManagedThreadId);
        }

        public void Dispose()
        {
            Game.Exit();
            thread.Join(TimeSpan.FromSeconds(30));
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost> { }

    /// <summary>
    /// The shared game's collection first: MonoGame starts a game after another has ended (the error
    /// screen after the shared game), but the shared game does not start after the error screen.
    /// </summary>
    public class GameCollectionFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName == "Game" ? 0 : 1);
        }
    }

    /// <summary>
    /// A test on the one game with a save folder of its own: the title again first (unless told
    /// not to), and after it no key held and the folder gone.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly PlayedCell game;
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "cell-test-" + Guid.NewGuid().ToString("N"));
        protected string SaveFile { get { return Path.Combine(folder, Cell.SaveFileName); } }

        protected GameTest(GameHost host, bool title = true)
        {
            game = host.Game;
            if (title)
                game.Title(folder);
        }

        public void Dispose()
        {
            PlayedCell.keysDown.Clear();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    [Collection("Game")]
    public class CellFlowTests : GameTest
    {
        public CellFlowTests(GameHost host) : base(host) { }

        internal static Cell.CellSaveGameData Read(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (Cell.CellSaveGameData)new XmlSerializer(typeof(Cell.CellSaveGameData)).Deserialize(stream);
        }

        [Fact]
        public void WonLevelIsSavedCompleteAndTheNextLevelStarts()
        {
            game.Do(() => game.Level = new CellTutorial01(game))
                .Built("Tut01")
                .Do(() =>
                {
                    // What a level's UpdateState does on a win.
                    CellLevel level = (CellLevel)game.Level;
                    level.DoneMessage = "LevelWon";
                    level.CallData = CellLevelWonReason.ContainedAdequately;
                    level.End();
                })
                .Built("Tut02")
                .Play();
            bool[] completed = Read(SaveFile).Completions.Completed;
            Assert.True(completed[0]);
            Assert.False(completed[1]);
        }

        [Fact]
        public void LoadScreenUnlocksTheSavedLevelsAndResumesTheFirstUnfinished()
        {
            CellLoadScreen loadScreen = null;
            bool restored = false;
            float volume = 0;
            game.Do(() =>
                {
                    // Read when used: the game builds its scripts after the first test has started.
                    loadScreen = game.Private<CellLoadScreen>("loadScreen");
                    for (int i = 0; i < 3; i++)
                        game.saveGameData.Completions.Completed[i] = true;
                    game.saveGameData.Settings.DefaultMusicVolume = 0.5f;
                    game.RequestSaveGame();
                })
                .Then(() => game.saveLoadState == Cell.CellSaveLoadState.Idle)
                .Do(() =>
                {
                    // Forget the completions: the load screen must take them from the file.
                    game.BuildDefaultSaveGameData();
                    // What the main menu's Load entry runs.
                    game.processHost.Add(game.Private<SEProcess>("goToLoadScreenScript"));
                })
                .Then(() => loadScreen.Active && loadScreen.State == CellLoadScreen.CellLoadScreenState.ShowingList)
                .Press(Keys.Enter)
                .Built("Lev02")
                .Do(() =>
                {
                    restored = game.saveGameData.Completions.Completed[2];
                    volume = game.saveGameData.Settings.DefaultMusicVolume;
                })
                .Play();
            Assert.True(restored);
            Assert.Equal(0.5f, volume);
        }

        [Fact]
        public void UnreadableSaveShowsTheStorageError()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(SaveFile, "not a save");
            SEWidgetDialogYesNo dialog = null;
            CellScreens screen = CellScreens.Playing;
            game.Do(() => game.RequestLoadGame())
                .Then(() => (dialog = game.widgets.OfType<SEWidgetDialogYesNo>().FirstOrDefault(w => w.Name == "ErrorDialog")) != null)
                .Do(() => screen = game.screenCurrent)
                .Play();
            Assert.Equal(CellScreens.Error, screen);
            Assert.Equal(CellGame.Resources.Strings.StorageError, dialog.MessageWidget.Text);
        }

        [Fact]
        public void LevelHelpTextShowsUntilItsKeyIsPressed()
        {
            string text = CellGame.Resources.Strings.Help_Tut01_A0;
            game.Do(() => game.processHost.Add(((CellLevel)game.Level).GetHelpTextScript(new[] { text }, new[] { Color.White })))
                .Then(() => game.widgets.OfType<SEWidgetText>().Any(w => w.Text == text && w.Alpha == 255))
                .Press(Keys.Enter)
                .Then(() => !game.Shows(text))
                .Play();
        }

        [Fact]
        public void SubtitleAppearsAndGoes()
        {
            string text = CellGame.Resources.Strings.CS01A;
            game.Do(() => game.ShowSubtitle(text, 300))
                .Then(() => game.Shows(text))
                .Then(() => !game.Shows(text))
                .Play();
        }

        [Fact]
        public void LevelSongTargetSetsTheXactGlobalsItNames()
        {
            float track = -1, title = -1, failure = -1;
            game.Then(() => game.musicState == Cell.CellMusicState.Playing)
                .Do(() => game.SetSongTarget("Tut02Fail4", 1))
                .Then(() => game.musicEngine.GetGlobalVariable("FailureLoopVolume") > 0f)
                .Do(() =>
                {
                    track = game.musicEngine.GetGlobalVariable("MusicL4Volume");
                    failure = game.musicEngine.GetGlobalVariable("FailureLoopVolume");
                    title = game.musicEngine.GetGlobalVariable("TitleVolume");
                })
                .Play();
            // The worst failure song of Tut02: its track down to the failure song end volume.
            Assert.Equal(game.saveGameData.Settings.FailureSongEndVolumeForLoudSongs, track, 3);
            Assert.Equal(game.saveGameData.Settings.FailureEndVolume, failure, 3);
            Assert.Equal(0f, title);
        }

        [Fact]
        public void LoadScreenEndsOnTheLevelsMark()
        {
            bool shown = false;
            Rectangle xray = Rectangle.Empty;
            game.Do(() => game.Level = new CellTutorial02(game))
                .Then(() => (shown |= game.XRay.Alpha > 0) && game.XRay.Alpha == 0 && game.levelIsBuilt)
                .Do(() => xray = game.XRay.Extent)
                .Play();
            Point mark = game.loadScreenStarts[game.saveGameNamesToNumbers["Tut02"] + 1];
            float scale = (float)xray.Height / game.tex_xray.Height;
            Assert.InRange(xray.X + mark.X * scale, game.screenCenter.X - 2, game.screenCenter.X + 2);
            Assert.InRange(xray.Y + mark.Y * scale, game.screenCenter.Y - 2, game.screenCenter.Y + 2);
        }
    }
}
