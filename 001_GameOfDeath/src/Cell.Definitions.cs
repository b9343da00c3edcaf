/*
 * Defines the serializable records that Cell saves and reloads (save version, level name and index
 * tables, completion flags and a large set of default audio volumes), plus music-target data that
 * builds one audio tweener per song. It also holds Cell's level-flow logic. That logic builds and
 * runs a one-off bonus cutscene, plays the game-over and level-won sequences, picks the next level
 * from the current level's name, clears object pools, records wins in the save data and clamps
 * alpha near the world's edge. The flow methods share processHost, Level, screenCurrent and
 * GameState: each builds an SEProcess chain and queues it on processHost, and the lose and win
 * chains hand off to levelLostScript or levelWonScript only after their voice cue has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using GameOfDeath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using CellGame;

    public partial class Cell : GDGame {
        #region Definitions
        /// <summary>
        /// Pairs the name of a global variable with the float value it should be driven towards.
        /// The parameterless constructor fills in "Temp" and 0, which gives serializers an instance
        /// to populate field by field.
        /// </summary>
        [Serializable]
        public class CellTrackTarget {
            public string GlobalVariable;
            public float target;

            public CellTrackTarget() {
                GlobalVariable = "Temp";
                target = 0;
            }

            public CellTrackTarget(string _globalVariable, float _target) {
                GlobalVariable = _globalVariable;
                target = _target;
            }
        }

        [Serializable]
        public class CellMusicTarget {
            /// <summary>
            /// Maps song names to target values. BuildStaticData copies it into ScratchTargets and
            /// creates one tweener per key.
            /// </summary>
            public Dictionary<string, float> TrackTargets;
            /// <summary>
            /// Working copy of TrackTargets. It is rebuilt from scratch on every BuildStaticData
            /// call, so code can change it without touching the saved targets.
            /// </summary>
            public Dictionary<string, float> ScratchTargets;

            /// <summary>
            /// One audio tweener per song name, keyed the same way as TrackTargets, and filled only
            /// by BuildStaticData.
            /// </summary>
            public Dictionary<string, SETweenerAudioEngine> tweeners;

            public CellMusicTarget() {
                TrackTargets = new Dictionary<string,float>();
                ScratchTargets = new Dictionary<string,float>();
                tweeners = new Dictionary<string, SETweenerAudioEngine>();
            }

            /// <summary>
            /// Resets ScratchTargets to match TrackTargets. It then creates, for each song, a
            /// series-type tweener that reports "MusicTweenerStaticDone" to the game and is
            /// registered by name in the game's PersistentProcesses. The tweeners dictionary is not
            /// cleared here, so a second call on the same instance reaches Dictionary.Add with keys
            /// already present and throws ArgumentException.
            /// </summary>
            public void BuildStaticData(AudioEngine audioEngine) {
                ScratchTargets.Clear();
                foreach (string songName in TrackTargets.Keys) {
                    ScratchTargets.Add(songName, TrackTargets[songName]);
                    SETweenerAudioEngine tweenerSongVolume = new SETweenerAudioEngine(audioEngine, songName);
                    tweenerSongVolume.DoneEvent = "MusicTweenerStaticDone";
                    tweenerSongVolume.Listeners.Add(GDUtils.game);
                    tweenerSongVolume.Type = SEProcessType.Series;
                    GDUtils.game.PersistentProcesses.Add(tweenerSongVolume.Name);
                    tweeners.Add(songName, tweenerSongVolume);
                }
            }


        }

        /// <summary>
        /// Root of the save file. The XmlInclude attributes tell XmlSerializer about the nested
        /// record types it will meet while reading or writing.
        /// </summary>
        [Serializable, XmlInclude(typeof(CellSaveGameCompletions)), XmlInclude(typeof(CellSaveGameVersion)), XmlInclude(typeof(CellSaveGameIndices))]
        public class CellSaveGameData {
            public CellSaveGameVersion Version;
            public CellSaveGameIndices Indices;
            public CellSaveGameCompletions Completions;

            /// <summary>
            /// Holds every default volume level. A fresh CellSaveGameSettings is populated entirely
            /// by its constructor.
            /// </summary>
            public CellSaveGameSettings Settings;
        }


        [Serializable]
        public class CellSaveGameVersion {
            public int Version;

            public CellSaveGameVersion() {
                Version = 0;
            }

            /// <summary>
            /// Stores the given version number unchanged. The parameterless constructor sets it to
            /// 0.
            /// </summary>
            public CellSaveGameVersion(int version) {
                Version = version;
            }
        }

        /// <summary>
        /// Two parallel arrays in which position i of LevelNames belongs with position i of
        /// LevelIndices. Both constructors size the arrays to Count, six by default, so code that
        /// indexes them should keep within Count.
        /// </summary>
        [Serializable]
        public class CellSaveGameIndices {
            [XmlArray]
            public string[] LevelNames;
            [XmlArray]
            public int[] LevelIndices;
            /// <summary>
            /// Kept equal to the array lengths by both constructors. It is serialized alongside
            /// them, and nothing in this class re-checks it after the arrays are replaced.
            /// </summary>
            public int Count;

            public CellSaveGameIndices() {
                LevelNames = new string[6];
                LevelIndices = new int[6];
                Count = 6;
            }

            public CellSaveGameIndices(int count) {
                LevelNames = new string[count];
                LevelIndices = new int[count];
                Count = count;
            }
        }

        /// <summary>
        /// One completion flag per save slot. UpdateSaveGameAfterWin indexes Completed with the
        /// slot number found in saveGameNamesToNumbers, so that number must be below Count.
        /// </summary>
        [Serializable]
        public class CellSaveGameCompletions {
            [XmlArray]
            public bool[] Completed;
            public int Count;

            public CellSaveGameCompletions() {
                Completed = new bool[6];
                Count = 6;
            }

            public CellSaveGameCompletions(int count) {
                Completed = new bool[count];
                Count = count;
            }
        }
        #endregion
        #region Settings
        /// <summary>
        /// Default volume levels for music and every sound-effect category. Most values fall
        /// between 0 and 1, and several are written as products so the scaling stays visible.
        /// </summary>
        [Serializable]
        public class CellSaveGameSettings {
            public float DuckPercent;
            public float DefaultMusicVolume;
            public float DefaultMusicVolumeForLoudSongs;
            public float BlendPulseVolume;
            public float BlendSongVolume;
            public float PulseLoopVolume;
            public float PulseLoopLightVolume;
            public float CutsceneMusicVolume;

            public float FailurePauseVolume; // till a certain point during the end voice cue
            public float FailureStartVolume; // level 1
            public float FailureEndVolume;   // end
            public float FailureSongEndVolume; // release for when the song comes back in
            public float FailureSongEndVolumeForLoudSongs;

            public float CutsceneVolume;
            public float AntibodyBoostVolume;
            public float WireBurnMaxVolume;
            public float AcidMaxVolume;
            public float AntibodyLoopVolume;
            public float AntibodyLoopMaxVolume;
            public float AntibodyLoopMinVolume;
            public float MembraneHitVolume;
            public float AntibodyEatVolume;
            public float BuckyLoopVolume;
            public float AcidStartVolume;
            public float AcidStartSecondaryVolume;
            public float CorrosionMaxVolume;
            public float DaisyMaxVolume;
            public float ShootVolume;
            public float DaisyShootVolume;
            public float BoneHitVolume;
            public float JuiceVolume;
            public float CircuitHitVolume;
            public float HitIneffectiveVolume;
            public float FizzleVolume;
            public float BuckyfiberDrawVolume;
            public float BuckyfiberHitVolume;
            public float BuckyBurstVolume;
            public float RotateVolume;
            public float MoveVolume;
            public float CancerSeedVolume;
            public float CancerSproutVolume;
            public float CancerSproutSecondaryVolume;
            public float CancerSproutTertiaryVolume;
            public float CancerSproutEndVolume;
            public float CancerSproutEndSecondaryVolume;
            public float CancerEatVolume;
            public float CancerPenetrateVolume;
            public float CancerPenetrateSecondaryVolume;
            public float GermDieVolume;
            public float SeedSplatVolume;
            public float SeedBoomVolume;
            public float BuckyBoomVolume;
            public float SmoulderImpactVolume;

            public float CircuitImpactVolume;
            public float StructureImpactVolume;
            public float StructureMeltVolume;
            public float CircuitDrawStartVolume;
            public float CircuitDrawLoopVolume;
            public float CircuitDrawEndVolume;
            public float RadiationPulseVolume;
            public float HUDStaticVolume;
            public float HUDLoseVolume;
            public float HUDWinVolume;
            public float HUDButtonVolume;
            public float HUDWorseningVolume;
            public float HUDWinningVolume;
            public float ComputerVoiceVolume;

            public float JuiceMaxVolume;
            public float MoanVolume;
            public float MedicalVolume;
            public float ElectricBoomVolume;
            public float ElectricLoopMinVolume;
            public float ElectricLoopMaxVolume;
            public float BuckyConnectVolume;
            public float daisyvolume;
            public float BodyMoveVolume;

            /// <summary>
            /// Every value below is a starting default. After a save is loaded, the values come
            /// from the save file.
            /// </summary>
            public CellSaveGameSettings() {
                // whole game balancing
                DuckPercent = 0.77f;
                DefaultMusicVolume = 0.34f;
                DefaultMusicVolumeForLoudSongs = 0.28f;
                BlendPulseVolume = 0.282f;
                BlendSongVolume = 0.3f;
                PulseLoopVolume = 0.3f;
                PulseLoopLightVolume = 0.22f; // intro and xray menu song
                CutsceneMusicVolume = 0.27f;
                FailureStartVolume = 0.23f;
                FailureEndVolume = 0.4f;
                FailurePauseVolume = 0.21f; // can only hear this one while the pause is happening
                FailureSongEndVolume = 0.28f;
                FailureSongEndVolumeForLoudSongs = 0.18f;

                CutsceneVolume = 1;
                AntibodyBoostVolume = 0.525f;
                WireBurnMaxVolume = 0.8f;
                JuiceVolume = 0.15f;

                AntibodyLoopVolume = 0.075f;
                AntibodyLoopMinVolume = 0.018f;
                AntibodyLoopMaxVolume = 0.19f;
                AntibodyEatVolume = 0.9f;

                AcidMaxVolume = 0.2625f;
                AcidStartVolume = 0.75f;
                AcidStartSecondaryVolume = 0.375f;
                CorrosionMaxVolume = 0.29f;

                DaisyMaxVolume = 0.525f;
                ShootVolume = 0.15f;
                DaisyShootVolume = 0.75f;

                BoneHitVolume = 0.75f;
                FizzleVolume = 0.75f;
                BuckyfiberDrawVolume = 0.75f;
                BuckyfiberHitVolume = 0.75f;
                BuckyBurstVolume = 0.7f;

                RotateVolume = 0.93f;
                // 0.15 × 0.35 = 0.0525.
                MoveVolume = 0.15f * 0.35f;
                // 0.15 × 2.75 = 0.4125, the same value as CancerPenetrateSecondaryVolume.
                JuiceMaxVolume = .15f * 2.75f;

                CancerSeedVolume = 0.5f;
                CancerSproutVolume = 0.675f;
                CancerSproutSecondaryVolume = 0.375f;
                CancerSproutTertiaryVolume = 0.25f;
                CancerSproutEndVolume = 0.49f;
                CancerSproutEndSecondaryVolume = 0.375f;
                CancerEatVolume = 0.75f;
                CancerPenetrateSecondaryVolume = 0.15f * 2.75f;
                CancerPenetrateVolume = 1f;

                BuckyLoopVolume = 0.75f;
                GermDieVolume = 0.75f;
                SeedSplatVolume = 0.3f;
                SeedBoomVolume = 0.75f;
                BuckyBoomVolume = 0.75f;
                SmoulderImpactVolume = 0.75f;

                CircuitImpactVolume = 1f;
                HitIneffectiveVolume = 1f;
                StructureImpactVolume = 1f;
                StructureMeltVolume = 0.75f;

                CircuitDrawStartVolume = 0.85f;
                // A value of 0 keeps this loop silent unless the setting is raised elsewhere.
                CircuitDrawLoopVolume = 0f;
                CircuitDrawEndVolume = 0.3f;

                RadiationPulseVolume = 0.75f;

                // on or off only on a few screens
                HUDStaticVolume = 0f;
                HUDLoseVolume = 0.75f;
                HUDWinVolume = 0.75f;
                HUDButtonVolume = 0.75f;
                HUDWorseningVolume = 0f;
                HUDWinningVolume = 0f;
                // This second assignment replaces the 0.3f set earlier, so a new
                // CellSaveGameSettings starts with CircuitDrawEndVolume at 0.
                CircuitDrawEndVolume = 0f;
                // 0.15 × 3.25 = 0.4875.
                ComputerVoiceVolume = 0.15f*3.25f;

                MoanVolume = 0.45f;
                MembraneHitVolume = 0.33f;
                MedicalVolume = 0.525f;
                ElectricBoomVolume = 0.75f;
                CircuitHitVolume = 0.5f;
                ElectricLoopMinVolume = 0.3f;
                ElectricLoopMaxVolume = 0.75f;
                BuckyConnectVolume = 0.75f;
                daisyvolume = 0.75f;

                BodyMoveVolume = 0.15f;
            }
        }

        #endregion
        #region Public gameplay-variables
        /// <summary>
        /// Builds the CS14 sequence once. The null check means later calls reuse the same SEProcess
        /// and the same four widget boxes. The sequence is laid out from the current CellLevel's
        /// drawRect, screenCenter and scale, so a resolution or scale change made after the first
        /// build does not move it.
        /// </summary>
        public void BuildBonusCutSceneIfNecessary(){
            if (CS14 == null) {
                CellLevel cellLevel = (CellLevel)Level;
                // Bottom edge of the level's drawing rectangle, used as the lower bound for the
                // right-hand panel and the lower-left panel.
                int cs14Bottom = cellLevel.drawRect.Y + cellLevel.drawRect.Height;

                int cs14Width = tex_01_01.Width + tex_01_02.Width;
                // Width of the two side-by-side textures scaled to screen. For example, widths 400
                // + 600 at scale 0.5 give 500.
                int cs14WidthScaled = (int)(cellLevel.scale * cs14Width);

                int cs14Height = tex_01_01.Height + tex_01_03.Height;
                int cs14HeightScaled = (int)(cellLevel.scale * cs14Height);

                // Centers the pair horizontally. With a center X of 640 and a scaled width of 500,
                // the left edge is 390.
                int cs14Left = cellLevel.screenCenter.X - cs14WidthScaled / 2;
                // The first panel's right edge, which is also the second panel's left edge. In the
                // example, 390 + 400 × 0.5 = 590.
                int cs14Right = (int)(cs14Left + tex_01_01.Width * cellLevel.scale);
                // Right edge of the second panel. In the example, 590 + 600 × 0.5 = 890.
                int cs14Round2Left = (int)(cs14Right + tex_01_02.Width * cellLevel.scale);

                // Y coordinate where the top-left panel ends and the lower-left panel begins.
                int cs14Dividing = (int)(cellLevel.drawRect.Y + tex_01_01.Height * cellLevel.scale);

                // textbox
                SEWidgetBox subtitle1 = new SEWidgetBox(spriteBatch, tex_01_01);
                subtitle1.Listeners.Add(this);
                // Fills the upper-left cell, from the top of drawRect down to the dividing line.
                subtitle1.Extent = new Rectangle(cs14Left, cellLevel.drawRect.Y, cs14Right - cs14Left, cs14Dividing - cellLevel.drawRect.Y);
                subtitle1.Layer = 1001;

                // textbox2
                SEWidgetBox subtitle2 = new SEWidgetBox(spriteBatch, tex_01_02);
                subtitle2.Listeners.Add(this);
                // Fills the right column across the full height, from the top of drawRect to the
                // bottom edge.
                subtitle2.Extent = new Rectangle(cs14Right, cellLevel.drawRect.Y, cs14Round2Left - cs14Right, cs14Bottom - cellLevel.drawRect.Y);
                subtitle2.Layer = 1002;

                // textbox3
                SEWidgetBox subtitle3 = new SEWidgetBox(spriteBatch, tex_01_03);
                subtitle3.Listeners.Add(this);
                // Fills the lower-left cell, from the dividing line to the bottom edge.
                subtitle3.Extent = new Rectangle(cs14Left, cs14Dividing, cs14Right - cs14Left, cs14Bottom - cs14Dividing);
                subtitle3.Layer = 1003;

                // panel
                SEWidgetBox panel = new SEWidgetBox(spriteBatch, tex_02_01);
                panel.Listeners.Add(this);
                // The final panel is placed by the level's own centering helper rather than by the
                // grid above.
                panel.Extent = cellLevel.GetPanelExtentCentered(tex_02_01);
                panel.Layer = 1004;



                // Groups the three fade-outs into one process so CS14 can add them as a single
                // step of its series.
                SEProcess tweenOff = new SEProcess();
                tweenOff.Processor = new SEProcessSynchronizerStatic();
                tweenOff.Add( subtitle1.GetFadeOutScript(3000));
                tweenOff.Add( subtitle2.GetFadeOutScript(3000));
                tweenOff.Add( subtitle3.GetFadeOutScript(3000));



                // Series type means each added step runs after the previous one ends, so the
                // SEPauser values below add up to the cutscene's timing.
                CS14 = new SEProcess();
                CS14.Type = SEProcessType.Series;

                // The first step switches the screen to CS14 and force-plays the cutscene voice
                // track, so the subtitles below are timed against that audio.
                CS14.Add(new SEDelegator(o => {
                    screenCurrent = CellScreens.CS14;
                    audioManager.ForcePlay("Voice/CS14/CS14");
                }));

                CS14.Add(new SEPauser(1000));
                CS14.Add(subtitle1.GetFadeInScript(1000));

                CS14.Add(new SEDelegator(o => {
                    SetSongJumpTarget("CutSceneMoodTrack", 1);
                }));
                CS14.Add(new SEPauser(2000));
                CS14.Add(new SEDelegator(o => {
                    ShowSubtitle(CellGame.Resources.Strings.CS14A, 4000);
                }));
                // The subtitle asks for 4000 ms, but the pause is 7000 ms, so there is a gap
                // before the second panel fades in.
                CS14.Add(new SEPauser(7000));

                CS14.Add(subtitle2.GetFadeInScript(1000));
                CS14.Add(new SEPauser(9000));
                CS14.Add(subtitle3.GetFadeInScript(1000));
                CS14.Add(new SEPauser(2000));

                CS14.Add(new SEDelegator(o => {
                    ShowSubtitle(CellGame.Resources.Strings.CS14B, 6000);
                }));
                CS14.Add(new SEPauser(9000));

                // Fades out the three subtitle panels before the full panel appears, so their
                // layers do not overlap it.
                CS14.Add(tweenOff);
                CS14.Add(new SEPauser(1000));

                CS14.Add(panel.GetFadeInScript(3000));
                CS14.Add(new SEPauser(1000));

                CS14.Add(new SEDelegator(o => {
                    ShowSubtitle(CellGame.Resources.Strings.CS14C, 6000);
                }));
                CS14.Add(new SEPauser(10000));
                CS14.Add(panel.GetFadeOutScript(3000));

                // Moves the music to "PulseLoopLight" with a 5000 argument, while only 3000 ms
                // pass before the intro menu is queued.
                CS14.Add(new SEDelegator(o => {
                    SetSongTarget("PulseLoopLight", 5000);
                }));
                CS14.Add(new SEPauser(3000));

                // The last step queues showIntroMenuFromBlack, so CS14 ends by returning to the
                // intro menu.
                CS14.Add(new SEDelegator(delegate(object o) {
                    processHost.Add(showIntroMenuFromBlack);
                }));
            }
        }

        /// <summary>
        /// Builds CS14 if needed, then queues it. processHost.Add is given the same instance on
        /// each call.
        /// </summary>
        public void RunBonusCutScene() {
            BuildBonusCutSceneIfNecessary();
            processHost.Add(CS14);
        }

        /// <summary>
        /// Stops the camera scripts, any running return-to-main script and all looping sounds, then
        /// clears the black overlay and switches to the GameOver UI state. It makes sure the
        /// failure x-ray overlay is running, then queues a sequence that waits for the lose voice
        /// line before starting levelLostScript.
        /// </summary>
        public virtual void RunGameOverScript(CellLevelLostReason reason) {

            camera.StopAllScripts();
            // End is called only when the script is already in processHost, so ending is tied to
            // it actually running.
            if (processHost.Processables.Contains(returnToMainScript))
                returnToMainScript.End();
            StopLoopingSounds();

            // kill the blue fading on screen while the dialog happens
            black.End();
            black.Alpha = 0;

            screenCurrent = CellScreens.GameOver;
            GameState = GameState.UI;

            // Guards against adding the overlay twice. While adding it, any wait-for-overlay
            // script still pending is ended so the overlay does not get queued a second time by
            // that path.
            if (!processHost.Processables.Contains(failureXRayOverlayScript)) {
                if (processHost.Processables.Contains(waitForFailureOverlayScript)){
                    waitForFailureOverlayScript.End();
                }

                processHost.Add(failureXRayOverlayScript);
            }

            SEProcess seq = new SEProcess();
            seq.Type = SEProcessType.Series;
            // set pulse loop
            seq.Add(new SEDelegator(o => {
                SetSongJumpTarget("PulseLoop", 1);
            }));
            // wait 2s
            seq.Add(new SEPauser(2000));
            // voice line
            seq.Add(new SEDelegator(delegate(object o) {
                audioManager.PlayAndWatch("Voice/Global/g_lose_generic_01");
            }));
            // wait for voice line to end
            seq.Add(new SEPauser(audioManager, "SoundStopped", new object[] { "Voice/Global/g_lose_generic_01" }));
            seq.Add(new SEDelegator(delegate(object o) {
                processHost.Add(levelLostScript);
            }));

            processHost.Add(seq);
        }

        /// <summary>
        /// Clears the screen and goes to the pulse loop, waits 2 s, then stops loops and the x-ray
        /// pulse. Based on the reason, it plays an outro voice cue and hands off to levelWonScript.
        /// </summary>
        public virtual void RunLevelWonScript(CellLevelWonReason reason) {

            camera.StopAllScripts();
            if (processHost.Processables.Contains(returnToMainScript))
                returnToMainScript.End();

            SEProcess seq = new SEProcess();
            seq.Type = SEProcessType.Series;

            // The first step hides gameplay rendering by switching to LoadingLevel in the UI
            // state, stops the level's voice and jumps the music to PulseLoop.
            seq.Add(new SEDelegator(delegate(object o) {
                // do not render any on-screen stuff
                ((CellLevel)this.Level).StopVoice();
                black.Alpha = 0;
                screenCurrent = CellScreens.LoadingLevel;
                GameState = GameState.UI;

                SetSongJumpTarget("PulseLoop", 1);
            }));
            seq.Add(new SEPauser(2000));
            seq.Add(new SEDelegator(delegate(object o) {
                StopLoopingSounds();

                // XRayAlphaPulseTweener is ended only when the failure overlay script is still in
                // processHost.
                if (processHost.Processables.Contains(failureXRayOverlayScript)) {
                    XRayAlphaPulseTweener.End();
                }

                // Each branch plays one cue and writes the same cue name into
                // waitForWinDialoguePauser's termination arguments, so that pauser waits for that
                // cue to stop. Reasons without a branch use the generic win line. A new branch
                // must keep both strings identical.
                if (reason == CellLevelWonReason.Tut4Done) {
                    audioManager.PlayAndWatch("Voice/Level02/02_outro");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level02/02_outro" };
                } else if (reason == CellLevelWonReason.Lev2Done) {
                    audioManager.PlayAndWatch("Voice/Level02/02_info1");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level02/02_info1" };
                } else if (reason == CellLevelWonReason.Lev5Done) {
                    audioManager.PlayAndWatch("Voice/Level05/05_outro");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level05/05_outro" };
                } else if (reason == CellLevelWonReason.Lev6Done) {
                    audioManager.PlayAndWatch("Voice/Level06/06_outro");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level06/06_outro" };
                } else if (reason == CellLevelWonReason.Lev8Done) {
                    audioManager.PlayAndWatch("Voice/Level08/08_outro");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level08/08_outro" };
                } else if (reason == CellLevelWonReason.Lev10Done) {
                    audioManager.PlayAndWatch("Voice/Level10/10_info3");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level10/10_info3" };
                } else if (reason == CellLevelWonReason.Lev11Done) {
                    audioManager.PlayAndWatch("Voice/Level11/11_info3");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level11/11_info3" };
                } else if (reason == CellLevelWonReason.Lev12Done) {
                    audioManager.PlayAndWatch("Voice/Level12/12_outro");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level12/12_outro" };
                } else if (reason == CellLevelWonReason.Lev13Done) {
                    audioManager.PlayAndWatch("Voice/Level14/14_outro");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level14/14_outro" };
                } else if (reason == CellLevelWonReason.Lev15Done) {
                    audioManager.PlayAndWatch("Voice/Level15/15_outro");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Level15/15_outro" };
                } else {
                    audioManager.PlayAndWatch("Voice/Global/g_win_cleared_adequate_01");
                    waitForWinDialoguePauser.terminationMessage.args = new object[] { "Voice/Global/g_win_cleared_adequate_01" };
                }
                // levelWonScript is queued only after the cue has started and the pauser's
                // arguments are set, so the pauser is waiting on the right cue.
                processHost.Add(levelWonScript);
            }));

            processHost.Add(seq);
        }

        /// <summary>
        /// Replaces Level with the level that follows the current one by name: Tut01, Tut02, Tut03,
        /// Lev02, Lev01, Tut04, Lev03, Lev05, Lev06, Lev08, Lev09, Lev10, Lev11, Lev12, Lev13,
        /// Lev15, then Lev18. A name not listed, including Lev18 itself, leaves Level unchanged.
        /// </summary>
        public virtual void StartNextLevel() {
            switch (Level.Name) {
                case "Tut01":
                    Level = new CellTutorial02(this);
                    break;
                case "Tut02":
                    Level = new CellTutorial03(this);
                    break;
                case "Tut03":
                    Level = new CellLevel02(this);
                    break;
                case "Lev01":
                    Level = new CellTutorial04(this);
                    break;
                case "Lev02":
                    Level = new CellLevel01(this);
                    break;

                case "Tut04":
                    Level = new CellLevel03(this);
                    break;

                case "Lev03":
                    Level = new CellLevel05(this);
                    break;

                case "Lev05":
                    Level = new CellLevel06(this);
                    break;

                case "Lev06":
                    Level = new CellLevel08(this);
                    break;

                case "Lev08":
                    Level = new CellLevel09(this);
                    break;

                case "Lev09":
                    Level = new CellLevel10(this);
                    break;

                case "Lev10":
                    Level = new CellLevel11(this);
                    break;

                case "Lev11":
                    Level = new CellLevel12(this);
                    break;

                case "Lev12":
                    Level = new CellLevel13(this);
                    break;

                case "Lev13":
                    Level = new CellLevel15(this);
                    break;

                case "Lev15":
                    Level = new CellLevel18(this);
                    break;
            }
        }

        /// <summary>
        /// Same name-to-level mapping as StartNextLevel except for the early levels. Here Tut03
        /// leads to Lev01, Lev01 to Lev02 and Lev02 to Tut04. Unlisted names leave Level unchanged.
        /// </summary>
        public virtual void StartLevel() {
            switch (Level.Name) {
                case "Tut01":
                    Level = new CellTutorial02(this);
                    break;
                case "Tut02":
                    Level = new CellTutorial03(this);
                    break;
                case "Tut03":
                    Level = new CellLevel01(this);
                    break;
                case "Lev01":
                    Level = new CellLevel02(this);
                    break;
                case "Lev02":
                    Level = new CellTutorial04(this);
                    break;

                case "Tut04":
                    Level = new CellLevel03(this);
                    break;

                case "Lev03":
                    Level = new CellLevel05(this);
                    break;

                case "Lev05":
                    Level = new CellLevel06(this);
                    break;

                case "Lev06":
                    Level = new CellLevel08(this);
                    break;

                case "Lev08":
                    Level = new CellLevel09(this);
                    break;

                case "Lev09":
                    Level = new CellLevel10(this);
                    break;

                case "Lev10":
                    Level = new CellLevel11(this);
                    break;

                case "Lev11":
                    Level = new CellLevel12(this);
                    break;

                case "Lev12":
                    Level = new CellLevel13(this);
                    break;

                case "Lev13":
                    Level = new CellLevel15(this);
                    break;

                case "Lev15":
                    Level = new CellLevel18(this);
                    break;
            }
        }

        /// <summary>
        /// Runs the base start first, then zeroes juiceCount and flushes the update queues, so the
        /// new level does not inherit counts or queued updates from the previous one.
        /// </summary>
        public override void StartCurrentLevel() {
            base.StartCurrentLevel();
            juiceCount = 0;
            FlushUpdateQueues();
        }

        /// <summary>
        /// Empties every object pool, but only once the game is initialized. Before that, the call
        /// does nothing, which avoids touching pools that may not be built yet.
        /// </summary>
        public override void ResetPools() {
            if (initialized) {
                blockPool.Clear();
                buckyFragPool.Clear();
                burnPool.Clear();
                fragPool.Clear();
                germLightPool.Clear();
                germPool.Clear();
                juicePool.Clear();
                jumpSproutPool.Clear();
                nanitePool.Clear();
                spikePool.Clear();
            }
        }
        #endregion
        #region Effects

        /// <summary>
        /// Records a win in the save data. On the first win of a saved level it marks the slot,
        /// asks for a save and returns at once, so the next-level branch below is skipped on that
        /// call. A level already marked complete, or one not in saveGameNamesToNumbers, goes on to
        /// check waitingToLoadNextLevel.
        /// </summary>
        protected void UpdateSaveGameAfterWin() {



            // update savegame completion records
            if (saveGameNamesToNumbers.ContainsKey(Level.Name)) {
                int index = saveGameNamesToNumbers[Level.Name];
                // For example, a level mapped to slot 2 with Completed[2] false becomes true and
                // triggers RequestSaveGame. On the next call Completed[2] is already true, so
                // control reaches the next-level check.
                if (!saveGameData.Completions.Completed[index]) {
                    saveGameData.Completions.Completed[index] = true;
                    RequestSaveGame();
                    return;
                }
            }

            // if we need to load a new level after
            if (waitingToLoadNextLevel) {
                // The flag is cleared before queuing, so levelWonScriptFinish is added once per
                // pending load.
                waitingToLoadNextLevel = false;
                processHost.Add(levelWonScriptFinish);
            }
        }
        #endregion
        #region Draw
        public override void DrawHUD() {
            base.DrawHUD();
        }

        /// <summary>
        /// Caps the alpha of the first five slices of the entity grid along its first index, with a
        /// higher cap further in. The caps run 0, 50, 100, 150 and 200 for slices 0 to 4. Alpha
        /// already below a slice's cap is left alone, so repeated calls do not change the result.
        /// </summary>
        public virtual void FadeEdgesOfWorld() {
            SEInstanceColoredLite[][][] entities = gameReactor.view.Entities;
            for (int i = 0; i < 5; i++) {
                int fadeTo = i * 50;

                // do Y bounds
                for (int j = 0; j < gameReactor.model.BrushData.lengthY; j++) {
                    for (int z = 0; z < gameReactor.model.BrushData.lengthZ; z++) {
                        if (entities[i][j][z].Alpha > fadeTo) {
                            entities[i][j][z].Alpha = fadeTo;
                        }
                    }
                }
            }
        }
        #endregion

        public partial class GDSprout : GDColliderStreaker {
            /// <summary>
            /// Default bifurcation period of 1000, readable and writable through BifurcationPeriod.
            /// </summary>
            protected int bifurcationPeriod = 1000;

            private GDSproutState state;

            public SETweenerAlpha hatchAlphaTweener;
            public SEPauser hatchPause;
            public SEFunctionCosine pulseFunction;
            public SETweenerAlpha pulseAlphaTweener;
            public SEPauser growthTimer;

            protected SEMessageSender messageSender;
            protected SEProcess script;

            protected bool sproutDoneMessageSent;
            protected long bifurcateTime1;
            protected long bifurcateTime2;
            protected bool bifurcated1;
            protected bool bifurcated2;

            protected GDCellChangeList budCellChange;

            protected GDCell cellTmp;

            /// <summary>
            /// Static, so one timestamp is shared by every GDSprout instance rather than kept per
            /// sprout.
            /// </summary>
            private static long lastImpactTime;
            /// <summary>
            /// Static, so it is shared across all GDSprout instances, like lastImpactTime.
            /// </summary>
            private static long lastSproutTime;

            /// <summary>
            /// Each constructor passes its arguments straight to the matching GDColliderStreaker
            /// constructor and adds no setup of its own. The fields above keep their declared
            /// defaults.
            /// </summary>
            public GDSprout(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel)
                : base(_game, _cells, _parentModel) {
            }

            public GDSprout(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
                : base(_game, _cells, _parentModel, _parentView) {
            }

            public GDSprout(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel)
                : base(_game, _model, _parentModel) {
            }

            public GDSprout(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
                : base(_game, _model, _parentModel, _parentView) {
            }

            public int BifurcationPeriod {
                get {
                    return bifurcationPeriod;
                }
                set {
                    bifurcationPeriod = value;
                }
            }
        }
    }
