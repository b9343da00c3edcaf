using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using CellGame;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using Xunit;

namespace CellTests
{
    /// <summary>
    /// The game as Main starts it (the nine rules in its GameDef), run for real (under Xvfb) with a
    /// save folder of its own. Each frame also runs the test's next steps; Run returns once they
    /// are done, or after two minutes. Games are not disposed: MonoGame sets OpenAL up once per
    /// process, and disposing a game shuts it down for the games after it.
    /// </summary>
    public class PlayedCell : Cell
    {
        static readonly List<Keys> keysDown =
            (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        readonly Queue<Func<bool>> steps = new Queue<Func<bool>>();
        readonly Stopwatch clock = Stopwatch.StartNew();

        public PlayedCell(string saveFolder)
        {
            Environment.SetEnvironmentVariable(SaveFolderVariable, saveFolder);
            SECore.stopwatch = SECore.stopwatch ?? Stopwatch.StartNew();
            // GDGame runs on SECore's static process host: nothing of an earlier game may go on.
            SECore.ProcessHost.Processables.Clear();
            GDGameDef def = new CellGameDef();
            def.rules[0] = RedAcid.GetDelegate();
            def.rules[1] = new Fade().GetDelegate();
            def.rules[2] = DaisyCutter.GetDelegate();
            def.rules[3] = new CancerBud().GetDelegate();
            def.rules[4] = new JumpingCancer().GetDelegate();
            def.rules[5] = new Buckyfiber().GetDelegate();
            def.rules[6] = TCell.GetDelegate();
            def.rules[7] = new Membrane().GetDelegate();
            def.rules[8] = new Corrosion().GetDelegate();
            def.numRules = 9;
            GameDef = def;
        }

        public PlayedCell Then(Func<bool> step) { steps.Enqueue(step); return this; }
        public PlayedCell Do(Action action) { return Then(() => { action(); return true; }); }
        /// <summary>Until the title level behind the menu is built.</summary>
        public PlayedCell Booted() { return Then(() => initialized && levelIsBuilt && Level.Name == "CellLevel00"); }
        public PlayedCell Built(string level) { return Then(() => levelIsBuilt && Level.Name == level); }
        /// <summary>Holds a key down for a few frames, as a player presses it.</summary>
        public PlayedCell Press(Keys key)
        {
            int frames = 0;
            return Do(() => keysDown.Add(key)).Then(() => ++frames > 5).Do(() => keysDown.Remove(key));
        }
        public bool Shows(string text) { return widgets.OfType<SEWidgetText>().Any(w => w.Text == text); }
        public T Private<T>(string field)
        {
            return (T)typeof(Cell).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            while (steps.Count > 0 && steps.Peek()())
                steps.Dequeue();
            if (steps.Count == 0 || clock.Elapsed.TotalSeconds > 120)
                Exit();
        }

        public void Play()
        {
            Run();
            Assert.True(steps.Count == 0, "the game did not get through the test's steps");
        }
    }

    public class CellFlowTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "cell-flow-" + Guid.NewGuid().ToString("N"));
        string SaveFile { get { return Path.Combine(folder, Cell.SaveFileName); } }

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        static Cell.CellSaveGameData Read(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (Cell.CellSaveGameData)new XmlSerializer(typeof(Cell.CellSaveGameData)).Deserialize(stream);
        }

        [Fact]
        public void NewGameWritesASaveAndStartsTut01()
        {
            PlayedCell game = new PlayedCell(folder);
            {
                game.Booted()
                    .Do(() => { game.BuildDefaultSaveGameData(); game.RequestStartNewGame(); })
                    .Built("Tut01")
                    .Play();
                Assert.IsType<CellTutorial01>(game.Level);
            }
            Cell.CellSaveGameData save = Read(SaveFile);
            Assert.Equal("Tut01", save.Indices.LevelNames[0]);
            Assert.DoesNotContain(true, save.Completions.Completed);
        }

        [Fact]
        public void WonLevelIsSavedCompleteAndTheNextLevelStarts()
        {
            PlayedCell game = new PlayedCell(folder);
            {
                game.Booted()
                    .Do(() => { game.BuildDefaultSaveGameData(); game.RequestStartNewGame(); })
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
            }
            bool[] completed = Read(SaveFile).Completions.Completed;
            Assert.True(completed[0]);
            Assert.False(completed[1]);
        }

        [Fact]
        public void LoadScreenUnlocksTheSavedLevelsAndResumesTheFirstUnfinished()
        {
            PlayedCell game = new PlayedCell(folder);
            {
                CellLoadScreen loadScreen = null;
                game.Booted()
                    .Do(() =>
                    {
                        for (int i = 0; i < 3; i++)
                            game.saveGameData.Completions.Completed[i] = true;
                        game.RequestSaveGame();
                    })
                    .Then(() => game.saveLoadState == Cell.CellSaveLoadState.Idle)
                    .Do(() =>
                    {
                        // Forget the completions: the load screen must take them from the file.
                        game.BuildDefaultSaveGameData();
                        loadScreen = game.Private<CellLoadScreen>("loadScreen");
                        // What the main menu's Load entry runs.
                        game.processHost.Add(game.Private<SEProcess>("goToLoadScreenScript"));
                    })
                    .Then(() => loadScreen.Active && loadScreen.State == CellLoadScreen.CellLoadScreenState.ShowingList)
                    .Press(Keys.Enter)
                    .Built("Lev02")
                    .Play();
                Assert.True(game.saveGameData.Completions.Completed[2]);
            }
        }

        [Fact]
        public void SaveRoundTripKeepsCompletionsAndSettings()
        {
            PlayedCell game = new PlayedCell(folder);
            {
                game.Booted()
                    .Do(() =>
                    {
                        game.saveGameData.Completions.Completed[5] = true;
                        game.saveGameData.Settings.DefaultMusicVolume = 0.5f;
                        game.RequestSaveGame();
                    })
                    .Then(() => game.saveLoadState == Cell.CellSaveLoadState.Idle)
                    .Do(() => { game.BuildDefaultSaveGameData(); game.RequestLoadGame(); })
                    .Then(() => game.saveLoadState == Cell.CellSaveLoadState.Idle)
                    .Play();
                Assert.True(game.saveGameData.Completions.Completed[5]);
                Assert.False(game.saveGameData.Completions.Completed[4]);
                Assert.Equal(0.5f, game.saveGameData.Settings.DefaultMusicVolume);
                Assert.Equal(16, game.saveGameNamesToNumbers["Lev18"]);
            }
        }

        [Fact]
        public void UnreadableSaveShowsTheStorageError()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(SaveFile, "not a save");
            PlayedCell game = new PlayedCell(folder);
            {
                SEWidgetDialogYesNo dialog = null;
                game.Booted()
                    .Do(() => game.RequestLoadGame())
                    .Then(() => (dialog = game.widgets.OfType<SEWidgetDialogYesNo>().FirstOrDefault(w => w.Name == "ErrorDialog")) != null)
                    .Play();
                Assert.Equal(CellScreens.Error, game.screenCurrent);
                Assert.Equal(CellGame.Resources.Strings.StorageError, dialog.MessageWidget.Text);
            }
        }

        [Fact]
        public void LevelHelpTextShowsUntilItsKeyIsPressed()
        {
            string text = CellGame.Resources.Strings.Help_Tut01_A0;
            PlayedCell game = new PlayedCell(folder);
            {
                game.Booted()
                    .Do(() => game.processHost.Add(((CellLevel)game.Level).GetHelpTextScript(new[] { text }, new[] { Color.White })))
                    .Then(() => game.widgets.OfType<SEWidgetText>().Any(w => w.Text == text && w.Alpha == 255))
                    .Press(Keys.Enter)
                    .Then(() => !game.Shows(text))
                    .Play();
            }
        }

        [Fact]
        public void SubtitleAppearsAndGoes()
        {
            string text = CellGame.Resources.Strings.CS01A;
            PlayedCell game = new PlayedCell(folder);
            {
                game.Booted()
                    .Do(() => game.ShowSubtitle(text, 300))
                    .Then(() => game.Shows(text))
                    .Then(() => !game.Shows(text))
                    .Play();
            }
        }

        [Fact]
        public void LevelSongTargetSetsTheXactGlobalsItNames()
        {
            PlayedCell game = new PlayedCell(folder);
            {
                float track = -1, title = -1, failure = -1;
                game.Booted()
                    // The intro's jump to the title song is made first.
                    .Then(() => game.curSong == "TitleSong" && game.musicState == Cell.CellMusicState.Playing)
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
        }

        [Fact]
        public void LoadScreenEndsOnTheLevelsMark()
        {
            PlayedCell game = new PlayedCell(folder);
            {
                bool shown = false;
                game.Booted()
                    .Do(() => game.Level = new CellTutorial02(game))
                    .Then(() => (shown |= game.XRay.Alpha > 0) && game.XRay.Alpha == 0 && game.levelIsBuilt)
                    .Play();
                Point mark = game.loadScreenStarts[game.saveGameNamesToNumbers["Tut02"] + 1];
                Rectangle xray = game.XRay.Extent;
                float scale = (float)xray.Height / game.tex_xray.Height;
                Assert.InRange(xray.X + mark.X * scale, game.screenCenter.X - 2, game.screenCenter.X + 2);
                Assert.InRange(xray.Y + mark.Y * scale, game.screenCenter.Y - 2, game.screenCenter.Y + 2);
            }
        }
    }
}
