#region Using clauses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using SimpleEngine;
using GameOfDeath;
using CellLib;
#endregion

/// <summary>
/// Save and load, the level flow, music, help text, subtitles and the level load screen.
/// </summary>
public partial class Cell : GDGame
{
    #region Declaration fields

    /// <summary>
    /// Environment variable naming the folder the save file goes to; without it the folder is
    /// the game's folder in the user's local data folder.
    /// </summary>
    public const string SaveFolderVariable = "CELL_SAVE_DIR";
    public const string SaveFileName = "SaveGame.xml";

    /// <summary>
    /// The folder the save is read from and written to. Null until the next save or load chooses
    /// it again (showIntroMenu drops it after storageDeviceChanged).
    /// </summary>
    public string storageDevice;

    /// <summary>
    /// Raised step by step while the game boots (80, 90, 95, 100).
    /// </summary>
    public int bootPercent;

    /// <summary>
    /// Set while one level follows another after a win, so the next level can carry on from it.
    /// </summary>
    public bool transitioningFromPreviousLevel;

    private SEWidgetText subtitleText;
    private SEPauser subtitlePauser;
    private SEProcess subtitleScript;

    #endregion

    #region Save and load

    /// <summary>
    /// Fresh save data: every level the game plays, in the order StartNextLevel plays them, none
    /// completed, and the default settings.
    /// </summary>
    public void BuildDefaultSaveGameData()
    {
        string[] levels = { "Tut01", "Tut02", "Tut03", "Lev02", "Lev01", "Tut04", "Lev03", "Lev05", "Lev06",
                              "Lev08", "Lev09", "Lev10", "Lev11", "Lev12", "Lev13", "Lev15", "Lev18" };

        saveGameData = new CellSaveGameData();
        saveGameData.Version = new CellSaveGameVersion(1);
        saveGameData.Indices = new CellSaveGameIndices(levels.Length);
        saveGameData.Completions = new CellSaveGameCompletions(levels.Length);
        saveGameData.Settings = new CellSaveGameSettings();
        for (int i = 0; i < levels.Length; i++)
        {
            saveGameData.Indices.LevelNames[i] = levels[i];
            saveGameData.Indices.LevelIndices[i] = i;
        }
        BuildSaveGameNames();
    }

    /// <summary>
    /// Maps each level name of the save to its slot and to the name the load screen shows.
    /// </summary>
    private void BuildSaveGameNames()
    {
        saveGameNamesToNumbers = new Dictionary<string, int>();
        saveGameLongNames = new Dictionary<string, string>();
        for (int i = 0; i < saveGameData.Indices.Count; i++)
        {
            string name = saveGameData.Indices.LevelNames[i];
            saveGameNamesToNumbers[name] = saveGameData.Indices.LevelIndices[i];
            // "Tut03" reads "Tutorial 3", "Lev12" reads "Level 12".
            saveGameLongNames[name] = (name.StartsWith("Tut") ? "Tutorial " : "Level ") + int.Parse(name.Substring(3));
        }
    }

    private string SaveGamePath()
    {
        if (storageDevice == null)
        {
            storageDevice = Environment.GetEnvironmentVariable(SaveFolderVariable);
            if (string.IsNullOrEmpty(storageDevice))
            {
                storageDevice = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.DoNotVerify), SECore.GameName);
            }
        }
        return Path.Combine(storageDevice, SaveFileName);
    }

    /// <summary>
    /// The save in the file, or null when there is none yet. A file that cannot be read or is not
    /// a save throws.
    /// </summary>
    private CellSaveGameData ReadSaveGame()
    {
        string path = SaveGamePath();
        if (!File.Exists(path))
            return null;
        using (FileStream stream = File.OpenRead(path))
        {
            return (CellSaveGameData)new XmlSerializer(typeof(CellSaveGameData)).Deserialize(stream);
        }
    }

    private void WriteSaveGame()
    {
        string path = SaveGamePath();
        Directory.CreateDirectory(storageDevice);
        using (FileStream stream = File.Create(path))
        {
            new XmlSerializer(typeof(CellSaveGameData)).Serialize(stream, saveGameData);
        }
    }

    private static bool IsStorageFailure(Exception e)
    {
        return e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException;
    }

    /// <summary>
    /// Reads the save at start-up, before the scripts exist. Without a readable save the defaults
    /// from the constructor stay; a broken file shows the storage error when the player loads.
    /// </summary>
    public void LoadGame()
    {
        try
        {
            CellSaveGameData data = ReadSaveGame();
            if (data != null)
            {
                saveGameData = data;
                BuildSaveGameNames();
            }
        }
        catch (Exception e) when (IsStorageFailure(e))
        {
        }
    }

    public void RequestSaveGame()
    {
        saveLoadState = CellSaveLoadState.WaitingToSave;
    }

    public void RequestLoadGame()
    {
        saveLoadState = CellSaveLoadState.WaitingToLoad;
    }

    /// <summary>
    /// Saves the new game's data; once it is written (or the storage error is confirmed) the first
    /// level starts.
    /// </summary>
    public void RequestStartNewGame()
    {
        waitingToStartGame = true;
        saveLoadState = CellSaveLoadState.WaitingToStartNewGame;
    }

    /// <summary>
    /// Runs a requested save or load, one step per frame. A save first shows the "SavingGame"
    /// text, then writes on the next frame and goes on with what waited for it: the next level
    /// after a win, or the first level of a new game. A failed write shows the storage error,
    /// after which errorScript goes on the same way; a failed read runs deviceLostScript.
    /// </summary>
    protected void UpdateSaveLoadState()
    {
        switch (saveLoadState)
        {
            case CellSaveLoadState.WaitingToSave:
            case CellSaveLoadState.WaitingToStartNewGame:
                savingGameText.Alpha = (int)(0.6f * 255);
                savingGameText.Start();
                RunScript(savingGameTextDelayedFade);
                saveLoadState = CellSaveLoadState.InformingPlayer;
                break;

            case CellSaveLoadState.InformingPlayer:
                saveLoadState = CellSaveLoadState.Idle;
                try
                {
                    WriteSaveGame();
                }
                catch (Exception e) when (IsStorageFailure(e))
                {
                    errorDialog.MessageWidget.Text = CellGame.Resources.Strings.StorageError;
                    processHost.Add(errorScript);
                    return;
                }
                if (waitingToLoadNextLevel)
                {
                    waitingToLoadNextLevel = false;
                    processHost.Add(levelWonScriptFinish);
                }
                else if (waitingToStartGame)
                {
                    waitingToStartGame = false;
                    LaunchFirstLevel();
                }
                break;

            case CellSaveLoadState.WaitingToLoad:
                saveLoadState = CellSaveLoadState.Idle;
                CellSaveGameData data;
                try
                {
                    data = ReadSaveGame();
                }
                catch (Exception e) when (IsStorageFailure(e))
                {
                    processHost.Add(deviceLostScript);
                    return;
                }
                if (data == null)
                {
                    loadScreen.NoDataFound();
                }
                else
                {
                    saveGameData = data;
                    BuildSaveGameNames();
                    loadScreen.DataLoaded();
                }
                break;
        }
    }

    #endregion

    #region Level flow

    /// <summary>
    /// Starts the first level of the game, the head of StartNextLevel's order.
    /// </summary>
    public void LaunchFirstLevel()
    {
        FlushScratchContent();
        Level = new CellTutorial01(this);
    }

    /// <summary>
    /// Starts the current level again from a new instance of its class.
    /// </summary>
    public void RestartLevel()
    {
        FlushScratchContent();
        Level = (GDLevel)Activator.CreateInstance(Level.GetType(), this);
    }

    /// <summary>
    /// Puts the camera at its farthest distance on its current side, looking at the middle of
    /// the world, so a level opens on the whole board.
    /// </summary>
    public void SetCameraWide()
    {
        Vector3 position = worldCenter;
        switch (camera.cameraCurrentSide)
        {
            case GDCameraSide.Back:
                position.Z -= camera.cameraFarthestPosition;
                break;
            case GDCameraSide.Front:
                position.Z += camera.cameraFarthestPosition;
                break;
            case GDCameraSide.Right:
                position.X -= camera.cameraFarthestPosition;
                break;
            case GDCameraSide.Left:
                position.X += camera.cameraFarthestPosition;
                break;
        }
        camera.camera.Position = position;
        camera.camera.Target = worldCenter;
    }

    /// <summary>
    /// Runs a script, or starts it again from its first step if it is already running.
    /// </summary>
    private void RunScript(SEProcess script)
    {
        if (processHost.Processables.Contains(script))
            script.Start();
        else
            processHost.Add(script);
    }

    protected override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
        UpdateMusic();
        UpdateSaveLoadState();
    }

    #endregion

    #region Music

    /// <summary>
    /// A level's songs: its normal song "[level]Song", in which its track plays at songVolume, and
    /// failLevels failure songs "[level]Fail0" (mildest) to "[level]Fail[failLevels-1]" (worst), in
    /// which the failure loop rises from failureStartVolume to failureEndVolume while the track
    /// falls from songVolume to failureSongEndVolume. CellLevel.UpdateState picks them through
    /// failSongNames[level].
    /// </summary>
    public void CreateLevelSongs(string level, string track, float songVolume, float failureStartVolume,
        float failureEndVolume, float failureSongEndVolume)
    {
        CellMusicTarget song = new CellMusicTarget();
        song.TrackTargets[track] = songVolume;
        song.BuildStaticData(musicEngine);
        musicTargets[level + "Song"] = song;

        string[] failSongs = new string[failLevels];
        for (int i = 0; i < failLevels; i++)
        {
            float worse = (float)i / (float)(failLevels - 1);
            CellMusicTarget fail = new CellMusicTarget();
            fail.TrackTargets[track] = songVolume + (failureSongEndVolume - songVolume) * worse;
            fail.TrackTargets["FailureLoopVolume"] = failureStartVolume + (failureEndVolume - failureStartVolume) * worse;
            fail.BuildStaticData(musicEngine);
            failSongs[i] = level + "Fail" + i;
            musicTargets[failSongs[i]] = fail;
        }
        failSongNames[level] = failSongs;
    }

    /// <summary>
    /// Fades every music global to the song's mix over duration ms: the song's tracks to its
    /// working volumes, every other track to silence.
    /// </summary>
    public void SetSongTarget(string song, long duration)
    {
        CellMusicTarget target = musicTargets[song];
        curSong = song;
        foreach (string global in musicGlobals)
        {
            float volume;
            if (!target.ScratchTargets.TryGetValue(global, out volume))
                volume = 0f;
            SETweenerAudioEngine tweener;
            if (!target.tweeners.TryGetValue(global, out tweener))
            {
                tweener = musicTweeners.Get();
                tweener.GlobalVariable = global;
            }
            FadeMusicGlobal(tweener, volume, duration);
        }
    }

    /// <summary>
    /// Starts the music cue again from its top on the next measure of the playing cue, with the
    /// song's mix faded in over fadeTime ms.
    /// </summary>
    public void SetSongJumpTarget(string song, long fadeTime)
    {
        jumpSong = song;
        jumpFadeTime = (int)fadeTime;
        long now = SECore.stopwatch.ElapsedMilliseconds;
        int measures = (int)Math.Floor((now - jumpTrackStartTime) / musicMeasureLength);
        jumpTrackNextTime = jumpTrackStartTime + (long)Math.Round(musicMeasureLength * (measures + 1));
        musicState = CellMusicState.WaitingForJump;
    }

    /// <summary>
    /// The audio manager ducked: every song's mix is lowered one duck step and the current song
    /// fades to it.
    /// </summary>
    public void FadeDownCurrentSong()
    {
        ScaleSongs(duckSongAttenuation);
    }

    /// <summary>
    /// The audio manager unducked: the duck step is undone (restoration = 1 / attenuation).
    /// </summary>
    public void FadeUpCurrentSong()
    {
        ScaleSongs(duckSongRestoration);
    }

    private void ScaleSongs(float factor)
    {
        foreach (CellMusicTarget target in musicTargets.Values)
        {
            foreach (string global in target.TrackTargets.Keys)
                target.ScratchTargets[global] = target.ScratchTargets[global] * factor;
        }
        SetSongTarget(curSong, 1000);
    }

    /// <summary>
    /// Fades out the tracks that still sound but are not part of the current song.
    /// </summary>
    public void FadeOutUnneededMusic()
    {
        CellMusicTarget target = musicTargets[curSong];
        foreach (string global in musicGlobals)
        {
            if (!target.TrackTargets.ContainsKey(global) && musicEngine.GetGlobalVariable(global) > 0f)
            {
                SETweenerAudioEngine tweener = musicTweeners.Get();
                tweener.GlobalVariable = global;
                // 2000 ms, the music tweeners' own fade (CreateMusicTweener).
                FadeMusicGlobal(tweener, 0f, 2000);
            }
        }
    }

    /// <summary>
    /// Fades one music global from its present value. A global has one fade at a time: one still
    /// running on it is ended first.
    /// </summary>
    private void FadeMusicGlobal(SETweenerAudioEngine tweener, float volume, long duration)
    {
        for (int i = numActiveMusicTweeners - 1; i >= 0; i--)
        {
            SETweenerAudioEngine active = activeMusicTweeners[i];
            bool running = !active.Terminated && !active.Completed;
            if (!running || active.GlobalVariable == tweener.GlobalVariable)
            {
                if (running)
                    active.End();
                numActiveMusicTweeners--;
                activeMusicTweeners[i] = activeMusicTweeners[numActiveMusicTweeners];
                activeMusicTweeners[numActiveMusicTweeners] = null;
            }
        }
        // A fade goes on across a change of level, like the songs' own tweeners.
        if (!PersistentProcesses.Contains(tweener.Name))
            PersistentProcesses.Add(tweener.Name);
        tweener.Duration = duration;
        tweener.Function.Start = musicEngine.GetGlobalVariable(tweener.GlobalVariable);
        tweener.Function.End = volume;
        if (processHost.Processables.Contains(tweener))
            tweener.Start();
        else
            processHost.Add(tweener);
        activeMusicTweeners[numActiveMusicTweeners++] = tweener;
    }

    /// <summary>
    /// Once a frame: the XACT engine applies the globals, the start of the music is timed, and a
    /// waiting jump is made when its measure comes.
    /// </summary>
    protected void UpdateMusic()
    {
        musicEngine.Update();
        long now = SECore.stopwatch.ElapsedMilliseconds;
        if (musicState == CellMusicState.WaitingForStart)
        {
            jumpTrackStartTime = now;
            musicState = CellMusicState.Playing;
        }
        else if (musicState == CellMusicState.WaitingForJump && now >= jumpTrackNextTime)
        {
            SetSongTarget(jumpSong, jumpFadeTime);
            cueCurrent.Stop(AudioStopOptions.Immediate);
            cueCurrent.Dispose();
            cueCurrent = cueJumpToStart;
            cueCurrent.Play();
            cueJumpToStart = musicSoundBank.GetCue("MusicA");
            jumpTrackStartTime = now;
            musicState = CellMusicState.Playing;
        }
    }

    /// <summary>
    /// Stops every looping sound (the sounds whose instances were set to loop when loaded).
    /// </summary>
    public void StopLoopingSounds()
    {
        foreach (string name in audioManager.Sounds.Keys)
        {
            SoundEffectInstance[] instances = audioManager.Sounds[name].Instances;
            if (instances.Length > 0 && instances[0].IsLooped)
                audioManager.StopAll(name);
        }
    }

    #endregion

    #region Help text and subtitles

    public void ShowHelpText(string text, int duration)
    {
        ShowHelpTextWithColor(text, duration, Color.White);
    }

    /// <summary>
    /// Shows the help text line for duration ms between its fades, in the given colour.
    /// </summary>
    public void ShowHelpTextWithColor(string text, int duration, Color color)
    {
        helpText.Text = text;
        helpText.Color = color;
        helpTextPauser.duration = duration;
        RunScript(helpTextScript);
    }

    /// <summary>
    /// Shows a subtitle line at the foot of the screen for duration ms between its fades.
    /// </summary>
    public void ShowSubtitle(string text, int duration)
    {
        if (subtitleScript == null)
        {
            subtitleText = new SEWidgetText(spriteBatch, uiFontSmallTitle);
            subtitleText.Layer = 10000;
            subtitleText.Listeners.Add(this);

            subtitlePauser = new SEPauser(duration);
            subtitleScript = new SEProcess();
            subtitleScript.Type = SEProcessType.Destroy;
            PersistentProcesses.Add(subtitleScript.Name);
            subtitleScript.Add(subtitleText.GetFadeInScript(500));
            subtitleScript.Add(subtitlePauser);
            subtitleScript.Add(subtitleText.GetFadeOutScript(500));
        }
        subtitleText.Text = text;
        subtitleText.Center = new Vector2(screenWidth / 2, drawRect.Bottom - uiFontSmallTitle.LineSpacing);
        subtitlePauser.duration = duration;
        RunScript(subtitleScript);
    }

    #endregion

    #region Cursor reticle

    /// <summary>
    /// The reticle round the cursor: a cross of cells in the cursor's plane, open in the middle
    /// where the cursor cell sits. It moves, turns, shows and hides with the cursor.
    /// </summary>
    public void BuildCursorReticle()
    {
        int[,,] cells = new int[5, 5, 1];
        for (int i = 0; i < 5; i++)
        {
            if (i != 2)
            {
                cells[i, 2, 0] = unchecked((int)0x80FFFFFF);
                cells[2, i, 0] = unchecked((int)0x80FFFFFF);
            }
        }
        cursorReticle = new GDEntity(this, cells, gameReactor.view);
        cursorReticle.model.OrientationEnabled = true;
        cursorReticle.view.Layer = 1002;
        cursorReticle.model.Position = cursor.model.Position;
    }

    #endregion

    #region Load screen

    /// <summary>
    /// Builds the level load screen: the X-ray body, the overlay with a mark per finished level,
    /// and the show, move and hide scripts run by the LoadScreenShow/Move/Hide messages.
    /// loadScreenStarts[0] is the whole body; loadScreenStarts[n + 1] is the mark of the level
    /// whose save slot is n, so loading that level moves the body from the mark of the level before
    /// it (or the whole body) to its own mark under the cross in the middle of the screen.
    /// </summary>
    public void BuildLoadScreen()
    {
        XRay = new SEWidgetBox(spriteBatch, tex_xray);
        XRay.Listeners.Add(this);
        XRay.Layer = 1001;
        XRay.Alpha = 0;

        loadScreenOverlay = new CellWidgetLoadScreen(spriteBatch, texture);
        loadScreenOverlay.Listeners.Add(this);
        loadScreenOverlay.Layer = 1002;
        loadScreenOverlay.Alpha = 0;

        // Marks as parts of the X-ray's width and height, along the organs the levels take place
        // in: whole body, forearm, upper arm, lungs, jaw, lung, jaw, femur marrow, abdomen, thigh,
        // knee, heart, stomach, liver, shoulder, neck, brain stem, brain.
        float[] markX = { 0.50f, 0.22f, 0.28f, 0.44f, 0.50f, 0.57f, 0.53f, 0.57f, 0.50f,
                            0.60f, 0.58f, 0.53f, 0.47f, 0.55f, 0.68f, 0.50f, 0.50f, 0.50f };
        float[] markY = { 0.45f, 0.47f, 0.30f, 0.28f, 0.12f, 0.28f, 0.13f, 0.65f, 0.45f,
                            0.72f, 0.80f, 0.30f, 0.40f, 0.38f, 0.22f, 0.18f, 0.08f, 0.04f };
        loadScreenStarts = new Point[markX.Length];
        loadScreenZooms = new float[markX.Length];
        for (int i = 0; i < markX.Length; i++)
        {
            loadScreenStarts[i] = new Point((int)(markX[i] * tex_xray.Width), (int)(markY[i] * tex_xray.Height));
            // The whole body fits the screen height; a level's mark is seen closer.
            loadScreenZooms[i] = (i == 0) ? 1f : 2.5f;
        }

        msgLoadScreenShow.name = "LoadScreenShow";
        msgLoadScreenMove.name = "LoadScreenMove";
        msgLoadScreenHide.name = "LoadScreenHide";

        loadScreenXRayFadeIn = XRay.GetFadeInScript(500);
        loadScreenOverlayFadeIn = loadScreenOverlay.GetFadeInScript(500);
        loadScreenFadeIn = new SEProcess();
        loadScreenFadeIn.Processor = new SEProcessSynchronizerStatic();
        loadScreenFadeIn.Add(loadScreenXRayFadeIn);
        loadScreenFadeIn.Add(loadScreenOverlayFadeIn);

        loadScreenShow = new SEProcess();
        loadScreenShow.Type = SEProcessType.Destroy;
        loadScreenShow.Add(new SEDelegator(delegate(object o)
        {
            int number = saveGameNamesToNumbers[Level.Name];
            loadScreenTweenStartRect = GetLoadScreenRect(number);
            loadScreenTweenEndRect = GetLoadScreenRect(number + 1);
            loadScreenTweenDiffLoc = new Point(loadScreenTweenEndRect.X - loadScreenTweenStartRect.X,
                loadScreenTweenEndRect.Y - loadScreenTweenStartRect.Y);
            loadScreenTweenDiffWidth = loadScreenTweenEndRect.Width - loadScreenTweenStartRect.Width;
            loadScreenTweenDiffHeight = loadScreenTweenEndRect.Height - loadScreenTweenStartRect.Height;
            XRay.Extent = loadScreenTweenStartRect;
            // The first level has no mark before it: its cross closes in from the whole screen.
            loadScreenOverlay.Mode = (number == 0) ? 1 : 0;
            loadScreenOverlay.percentDone = 0f;
            audioManager.Play("FX_UI_bodymoveloop", saveGameData.Settings.BodyMoveVolume);
        }));
        loadScreenShow.Add(loadScreenFadeIn);

        loadScreenMove = new SEProcess();
        loadScreenMove.Type = SEProcessType.Destroy;
        loadScreenMove.Add(new SEPauser() { Until = MoveLoadScreen });

        loadScreenHidePauser = new SEPauser();
        loadScreenHidePauser.Until = delegate(long now)
        {
            return !processHost.Processables.Contains(loadScreenShow)
                && !processHost.Processables.Contains(loadScreenMove);
        };
        SEProcess loadScreenFadeOut = new SEProcess();
        loadScreenFadeOut.Processor = new SEProcessSynchronizerStatic();
        loadScreenFadeOut.Add(XRay.GetFadeOutScript(500));
        loadScreenFadeOut.Add(loadScreenOverlay.GetFadeOutScript(500));
        loadScreenHide = new SEProcess();
        loadScreenHide.Type = SEProcessType.Destroy;
        loadScreenHide.Add(loadScreenHidePauser);
        loadScreenHide.Add(loadScreenFadeOut);

        PersistentProcesses.Add(loadScreenShow.Name);
        PersistentProcesses.Add(loadScreenMove.Name);
        PersistentProcesses.Add(loadScreenHide.Name);

        // The failure overlay: the whole X-ray pulses over the level until its pulse is ended (a
        // better failure band, a won level), then fades out on its own.
        XRayAlphaPulseTweener = new SETweenerAlphaPulse(XRay);
        failureXRayOverlayScript = new SEProcess();
        failureXRayOverlayScript.Add(new SEDelegator(delegate(object o)
        {
            XRay.Extent = GetLoadScreenRect(0);
            XRay.Start();
        }));
        failureXRayOverlayScript.Add(XRayAlphaPulseTweener);
        failureXRayOverlayScript.Add(new SEMessageSender(XRay, "Hide"));
        PersistentProcesses.Add(failureXRayOverlayScript.Name);
        // The "SavingGame" text stays up while the next level starts after a save.
        PersistentProcesses.Add(savingGameTextDelayedFade.Name);
    }

    /// <summary>
    /// Where the X-ray is drawn so that loadScreenStarts[mark] sits in the middle of the screen at
    /// that mark's zoom (the height of the screen times the zoom).
    /// </summary>
    private Rectangle GetLoadScreenRect(int mark)
    {
        float s = screenHeight * loadScreenZooms[mark] / tex_xray.Height;
        return new Rectangle(screenCenter.X - (int)(loadScreenStarts[mark].X * s),
            screenCenter.Y - (int)(loadScreenStarts[mark].Y * s),
            (int)(tex_xray.Width * s), (int)(tex_xray.Height * s));
    }

    /// <summary>
    /// Moves the body toward the latest reported progress, a whole move taking two seconds; done
    /// when it is there.
    /// </summary>
    private bool MoveLoadScreen(long now)
    {
        float percent = Math.Min(loadScreenLastPercent, loadScreenOverlay.percentDone + SECore.elapsedTime / 2000f);
        loadScreenOverlay.Update(percent);
        XRay.Extent = new Rectangle(loadScreenTweenStartRect.X + (int)(loadScreenTweenDiffLoc.X * percent),
            loadScreenTweenStartRect.Y + (int)(loadScreenTweenDiffLoc.Y * percent),
            loadScreenTweenStartRect.Width + (int)(loadScreenTweenDiffWidth * percent),
            loadScreenTweenStartRect.Height + (int)(loadScreenTweenDiffHeight * percent));
        return percent >= loadScreenLastPercent;
    }

    /// <summary>
    /// Called by a level's build (on its loading thread) with how far the build is, 0 to 1. The
    /// first call of a load shows the load screen.
    /// </summary>
    public void LoadScreenMove(float percent)
    {
        loadScreenLastPercent = percent;
        if (!loadScreenVisible)
        {
            loadScreenVisible = true;
            QueueMessage(msgLoadScreenShow);
        }
        QueueMessage(msgLoadScreenMove);
    }

    /// <summary>
    /// Called when a level's build ends: the load screen finishes its move and fades out.
    /// </summary>
    public void LoadScreenHide()
    {
        if (!loadScreenVisible)
            return;
        loadScreenVisible = false;
        QueueMessage(msgLoadScreenHide);
    }

    #endregion
}
