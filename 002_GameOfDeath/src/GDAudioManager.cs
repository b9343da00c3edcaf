/*
 * Keeps a table of named sounds and plays them through XNA SoundEffectInstance objects, handling
 * mute, per-sound volume, 3D placement and a "duck" state in which sounds marked ShouldDuck fade
 * down while a sound marked ShouldCauseDuck plays. Every Play variant funnels into PlayInternal,
 * which picks the volume, starts the instance or parks it paused, and records it in the
 * instance-keyed tables watchedSounds, fadingSounds, delayedSounds and startTimes. Process, run
 * once per update, works through those tables: it reports and forgets finished watched sounds
 * (unducking when a ducking sound ends), steps fading volumes toward their targets, and resumes
 * delayed sounds once their due time passes. Duck and Unduck only write fade targets, so their
 * effect appears over later Process calls. A "NewStats" message reruns the rule list unless audio
 * is ducked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using SimpleEngine;

namespace GameOfDeath
{
    /// <summary>
    /// Music and sound effect management.
    /// </summary>
    public class GDAudioManager : SimpleEngine.SEProcessable
    {
        #region Variables

        protected GDGame game;
        protected ContentManager Content;
        public GDStats Stats;

        /// <summary>
        /// Rules are run in list order by UpdateRules and emptied by Reset.
        /// </summary>
        protected List<GDAudioRule> rules = new List<GDAudioRule>();

        /// <summary>
        /// Checked by the Play, PlayDucked, PlayAndWatch and Apply3D methods; ForcePlay and the
        /// volume and stop methods ignore it.
        /// </summary>
        protected bool mute;
        protected bool ducked = false;

        /// <summary>
        /// Keyed by the name as passed to the load and play methods, without the contentRoot
        /// prefix.
        /// </summary>
        protected Dictionary<string, SESound> sounds = new Dictionary<string, SESound>();

        /// <summary>
        /// Instance-to-sound-name map; Process uses the name to send "SoundStopped" and to decide
        /// whether the instance's end should trigger Unduck.
        /// </summary>
        protected Dictionary<SoundEffectInstance, string> watchedSounds = new Dictionary<SoundEffectInstance, string>();
        /// <summary>
        /// Reused buffer of keys to remove, so removals happen after the scan of watchedSounds
        /// instead of during it.
        /// </summary>
        protected List<SoundEffectInstance> watchedSoundsToDelete = new List<SoundEffectInstance>();

        /// <summary>
        /// Target volume for each instance being faded; Process moves the live volume a small step
        /// toward it on every call.
        /// </summary>
        protected Dictionary<SoundEffectInstance, float> fadingSounds = new Dictionary<SoundEffectInstance, float>();
        protected List<SoundEffectInstance> fadingSoundsToDelete = new List<SoundEffectInstance>();

        /// <summary>
        /// Due time in stopwatch milliseconds for each instance parked by SchedulePlay; Process
        /// resumes it once the stopwatch passes that value.
        /// </summary>
        protected Dictionary<SoundEffectInstance, long> delayedSounds = new Dictionary<SoundEffectInstance, long>();
        protected List<SoundEffectInstance> delayedSoundsToDelete = new List<SoundEffectInstance>();

        /// <summary>
        /// Stopwatch milliseconds at which PlayInternal last started each instance, used by Process
        /// to ignore a Stopped state seen in the first 250 ms.
        /// </summary>
        protected Dictionary<SoundEffectInstance, long> startTimes = new Dictionary<SoundEffectInstance, long>();

        protected AudioListener audioListener = new AudioListener();
        /// <summary>
        /// Single-element array holding audioListener, passed to SESound.Apply3D; because it holds
        /// the same object, moving audioListener in Process also moves what Apply3D uses.
        /// </summary>
        protected AudioListener[] audioListenerArray = new AudioListener[1];

        /// <summary>
        /// Shared scratch array into which dictionary keys and delete lists are copied before
        /// looping, so each dictionary can be modified after its scan.
        /// </summary>
        protected SoundEffectInstance[] soundEffectsArray = new SoundEffectInstance[100];

        /// <summary>
        /// Prefix joined to a sound name to form the asset path; an empty value means the name
        /// itself is the path.
        /// </summary>
        private string contentRoot = "";

        protected float duckDrop = 0.75f;
        protected float duckRise = 1.3333334f;

        /// <summary>
        /// Milliseconds added to the current stopwatch time when a ducking sound is scheduled,
        /// giving the other sounds a head start on their fade.
        /// </summary>
        public long DuckDelay = 15;

        /// <summary>
        /// Multiplier applied on top of the chosen volume for every sound except one marked
        /// ShouldCauseDuck.
        /// </summary>
        public float globalSquelch = 1.0f;

        #endregion

        #region Initialization

        /// <summary>
        /// Registers with the stats object so "NewStats" messages reach MessageReceived, and places
        /// the listener at the board centre facing +Z until Process first moves it to the camera.
        /// </summary>
        public GDAudioManager(GDGame _game)
        {
            game = _game;
            Content = game.Content;
            Stats = game.Stats;
            Stats.Listeners.Add(this);

            Name = "AudioManager_" + SECore.ObjectCounter;
            Type = SEProcessType.AUDIO;

            audioListener.Position = new Vector3(game.BoardSize[0] / 2, game.BoardSize[1] / 2, 0);
            audioListener.Forward = Vector3.UnitZ;
            audioListenerArray[0] = audioListener;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Changing this affects only sounds loaded afterwards; already loaded sounds keep the path
        /// they were built with.
        /// </summary>
        public string ContentRoot
        {
            get { return contentRoot; }
            set { contentRoot = value; }
        }

        /// <summary>
        /// Setting this runs Duck or Unduck only on a real change. The field stays set when Unduck
        /// returned early because a ducking sound is still playing.
        /// </summary>
        public bool Ducked
        {
            get { return ducked; }
            set
            {
                if (value && !ducked)
                {
                    Duck();
                }
                if (!value && ducked)
                {
                    Unduck();
                }
                ducked = value || ducked;
            }
        }

        public List<GDAudioRule> Rules
        {
            get { return rules; }
        }

        public bool Mute
        {
            get { return mute; }
            set { mute = value; }
        }

        public Dictionary<string, SESound> Sounds
        {
            get { return sounds; }
        }

        #endregion

        #region General Functions

        /// <summary>
        /// Loads a sound once; a name already in the table is left as is, including its duck type
        /// and volume.
        /// </summary>
        public virtual void LoadSound(string name)
        {
            if (!sounds.ContainsKey(name))
            {
                SESound sound = new SESound(contentRoot + name, Content);
                sounds.Add(name, sound);
            }
        }

        public virtual void LoadSound(string name, bool dynamic)
        {
            if (!sounds.ContainsKey(name))
            {
                SESound sound = new SESound(contentRoot + name, Content, dynamic);
                sounds.Add(name, sound);
            }
        }

        /// <summary>
        /// Loads through the shared scratch content manager and marks the sound so
        /// FlushScratchContent can drop it; Play and its variants call this for names not yet
        /// loaded.
        /// </summary>
        public virtual void LoadSoundScratch(string name)
        {
            if (!sounds.ContainsKey(name))
            {
                SESound sound = new SESound(contentRoot + name, SECore.contentScratch);
                sound.Scratch = true;
                sounds.Add(name, sound);
            }
        }

        /// <summary>
        /// Stops every instance of the sound; the entry itself stays in the sounds table.
        /// </summary>
        public virtual void UnloadSound(string name)
        {
            if (sounds.ContainsKey(name))
            {
                StopAll(name);
            }
        }

        /// <summary>
        /// Removes every scratch-loaded sound and then purges its instances from the watched,
        /// fading and delayed tables, so Process never touches an instance of a removed sound.
        /// </summary>
        public virtual void FlushScratchContent()
        {
            List<string> toRemove = new List<string>();
            List<SoundEffectInstance> removedSounds = new List<SoundEffectInstance>();
            // Names are collected first and removed in a second loop because a Dictionary cannot
            // be modified while its keys are being enumerated.
            foreach (string key in sounds.Keys)
            {
                if (sounds[key].Scratch)
                {
                    toRemove.Add(key);
                    foreach (var item in sounds[key].Instances)
                    {
                        removedSounds.Add(item);
                    }
                }
            }
            foreach (string key in toRemove)
            {
                sounds.Remove(key);
            }
            if (watchedSounds.Count > 0)
            {
                watchedSounds.Keys.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < watchedSounds.Count; i++)
                {
                    SoundEffectInstance currentSound = soundEffectsArray[i];
                    if (removedSounds.Contains(currentSound))
                    {
                        watchedSoundsToDelete.Add(currentSound);
                    }
                }
            }
            // Runs outside the Count check above; with an empty buffer the loop simply does
            // nothing.
            watchedSoundsToDelete.CopyTo(soundEffectsArray, 0);
            for (int i = 0; i < watchedSoundsToDelete.Count; i++)
            {
                watchedSounds.Remove(soundEffectsArray[i]);
            }
            watchedSoundsToDelete.Clear();
            if (fadingSounds.Count > 0)
            {
                fadingSounds.Keys.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < fadingSounds.Count; i++)
                {
                    SoundEffectInstance currentSound = soundEffectsArray[i];
                    if (removedSounds.Contains(currentSound))
                    {
                        fadingSoundsToDelete.Add(currentSound);
                    }
                }
                fadingSoundsToDelete.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < fadingSoundsToDelete.Count; i++)
                {
                    fadingSounds.Remove(soundEffectsArray[i]);
                }
                fadingSoundsToDelete.Clear();
            }
            if (delayedSounds.Count > 0)
            {
                delayedSounds.Keys.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < delayedSounds.Count; i++)
                {
                    if (removedSounds.Contains(soundEffectsArray[i]))
                    {
                        delayedSoundsToDelete.Add(soundEffectsArray[i]);
                    }
                }
                delayedSoundsToDelete.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < delayedSoundsToDelete.Count; i++)
                {
                    delayedSounds.Remove(soundEffectsArray[i]);
                }
                delayedSoundsToDelete.Clear();
            }
        }

        /// <summary>
        /// Play a specified sound.
        /// </summary>
        /// <param name="name"></param>
        public virtual void Play(string name)
        {
            if (!mute)
            {
                if (sounds.ContainsKey(name))
                {
                    PlayInternal(name);
                }
                else
                {
                    LoadSoundScratch(name);
                    if (sounds.ContainsKey(name))
                    {
                        PlayInternal(name);
                    }
                }
            }
        }

        /// <summary>
        /// Plays a loaded sound even while muted; unlike Play it never loads an unknown name.
        /// </summary>
        public virtual void ForcePlay(string name)
        {
            if (sounds.ContainsKey(name))
            {
                PlayInternal(name);
            }
        }

        /// <summary>
        /// Play a specified sound at a specific volume.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="volume">from 0.0 to 1.0</param>
        public virtual void Play(string name, float volume)
        {
            if (!mute)
            {
                if (sounds.ContainsKey(name))
                {
                    PlayInternal(name, volume);
                }
                else
                {
                    LoadSoundScratch(name);
                    if (sounds.ContainsKey(name))
                    {
                        PlayInternal(name, volume);
                    }
                }
            }
        }

        /// <summary>
        /// The pitch is set on the instance NextInstance returns before PlayInternal sets its
        /// volume and plays, so it applies to the instance about to be used.
        /// </summary>
        public virtual void Play(string name, float volume, float pitch)
        {
            if (!mute)
            {
                if (sounds.ContainsKey(name))
                {
                    sounds[name].NextInstance.Pitch = pitch;
                    PlayInternal(name, volume);
                }
                else
                {
                    LoadSoundScratch(name);
                    if (sounds.ContainsKey(name))
                    {
                        sounds[name].NextInstance.Pitch = pitch;
                        PlayInternal(name, volume);
                    }
                }
            }
        }

        /// <summary>
        /// Play a specified sound and cause a duck afterwards.
        /// </summary>
        /// <param name="name"></param>
        public virtual void PlayDucked(string name)
        {
            if (!mute)
            {
                if (sounds.ContainsKey(name))
                {
                    sounds[name].DuckType = SEDuckType.ShouldCauseDuck;
                    PlayInternal(name);
                }
                else
                {
                    LoadSoundScratch(name);
                    if (sounds.ContainsKey(name))
                    {
                        sounds[name].DuckType = SEDuckType.ShouldCauseDuck;
                        PlayInternal(name);
                    }
                }
            }
        }

        /// <summary>
        /// Play a specified sound and cause a duck afterwards. Specified to play at a given volume.
        /// </summary>
        /// <param name="name"></param>
        public virtual void PlayDucked(string name, float volume)
        {
            if (!mute)
            {
                if (sounds.ContainsKey(name))
                {
                    sounds[name].DuckType = SEDuckType.ShouldCauseDuck;
                    PlayInternal(name, volume);
                }
                else
                {
                    LoadSoundScratch(name);
                    if (sounds.ContainsKey(name))
                    {
                        sounds[name].DuckType = SEDuckType.ShouldCauseDuck;
                        PlayInternal(name, volume);
                    }
                }
            }
        }

        /// <summary>
        /// All similar PlayInternal methods do the following:
        /// If this sound should initiate a duck, do so before playing.
        /// If duck has occurred in the past, adjust volume for a ducked state.
        /// If this sound should initiate a duck, don't instantly start playing sound, wait while the duck completes.
        /// Play sound.
        /// Record playing time.
        /// If sound is "dynamic", watch it (manage more than one instance).
        /// Watch a ducked sound.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="volume"></param>
        protected virtual void PlayInternal(string name)
        {
            // Duck runs before the volume is chosen so the other playing sounds begin fading at
            // once; it returns immediately if audio is already ducked.
            if (sounds[name].DuckType == SEDuckType.ShouldCauseDuck)
            {
                Duck();
            }
            // While ducked a ShouldDuck sound starts straight at its DuckVolume, since Duck only
            // adjusts instances already playing.
            if (ducked && sounds[name].DuckType == SEDuckType.ShouldDuck)
            {
                sounds[name].NextInstance.Volume = sounds[name].DuckVolume;
            }
            else
            {
                sounds[name].NextInstance.Volume = sounds[name].Volume;
            }
            // A ducking sound keeps its unscaled volume, so globalSquelch never quiets it.
            if (sounds[name].DuckType != SEDuckType.ShouldCauseDuck)
            {
                sounds[name].NextInstance.Volume *= globalSquelch;
            }
            // A ducking sound is parked paused and resumed by Process once DuckDelay milliseconds
            // have passed; every other sound starts now.
            if (sounds[name].DuckType == SEDuckType.ShouldCauseDuck)
            {
                SchedulePlay(name, SECore.stopwatch.ElapsedMilliseconds + DuckDelay);
            }
            else
            {
                sounds[name].Play();
            }
            // The start time is overwritten when an instance is reused, so the 250 ms grace in
            // Process always counts from the latest play.
            SoundEffectInstance currentInstance = sounds[name].CurrentInstance;
            if (startTimes.ContainsKey(currentInstance))
            {
                startTimes[currentInstance] = SECore.stopwatch.ElapsedMilliseconds;
            }
            else
            {
                startTimes.Add(currentInstance, SECore.stopwatch.ElapsedMilliseconds);
            }
            // Dynamic sounds are watched so Process can reset NumInstances to zero once the last
            // one stops.
            if (sounds[name].Dynamic)
            {
                Watch(name);
            }
            // Ducking sounds are watched so Process calls Unduck when they finish; Watch ignores
            // an instance that is already present, so a sound both dynamic and ducking is added
            // once.
            if (sounds[name].DuckType == SEDuckType.ShouldCauseDuck)
            {
                Watch(name);
            }
        }

        /// <summary>
        /// Same steps as the overload above, except the caller's volume replaces the sound's stored
        /// Volume.
        /// </summary>
        protected virtual void PlayInternal(string name, float volume)
        {
            if (sounds[name].DuckType == SEDuckType.ShouldCauseDuck)
            {
                Duck();
            }
            if (ducked && sounds[name].DuckType == SEDuckType.ShouldDuck)
            {
                // The caller's volume is scaled by the same ratio as the duck, for example 0.8 *
                // (0.3 / 0.6) = 0.4. A sound whose Volume is zero is given zero instead.
                sounds[name].NextInstance.Volume = sounds[name].Volume > 0 ? volume * (sounds[name].DuckVolume / sounds[name].Volume) : 0;
            }
            else
            {
                sounds[name].NextInstance.Volume = volume;
            }
            if (sounds[name].DuckType != SEDuckType.ShouldCauseDuck)
            {
                sounds[name].NextInstance.Volume *= globalSquelch;
            }
            if (sounds[name].DuckType == SEDuckType.ShouldCauseDuck)
            {
                SchedulePlay(name, SECore.stopwatch.ElapsedMilliseconds + DuckDelay);
            }
            else
            {
                sounds[name].Play();
            }
            SoundEffectInstance currentInstance = sounds[name].CurrentInstance;
            if (startTimes.ContainsKey(currentInstance))
            {
                startTimes[currentInstance] = SECore.stopwatch.ElapsedMilliseconds;
            }
            else
            {
                startTimes.Add(currentInstance, SECore.stopwatch.ElapsedMilliseconds);
            }
            if (sounds[name].Dynamic)
            {
                Watch(name);
            }
            if (sounds[name].DuckType == SEDuckType.ShouldCauseDuck)
            {
                Watch(name);
            }
        }

        /// <summary>
        /// Apply a 3D sound effect on a sound.
        /// </summary>
        /// <param name="name">The sound to affect</param>
        /// <param name="position">The source of the sound</param>
        /// <param name="velocity">Velocity of the sound source</param>
        public virtual void Apply3D(string name, Vector3 position, Vector3 velocity)
        {
            if (!mute)
            {
                if (sounds.ContainsKey(name))
                {
                    // Direction from the source toward the camera, normalised, handed to
                    // SESound.Apply3D together with the listener array.
                    Vector3 lookRed = game.camera.camera.Position - position;
                    lookRed.Normalize();
                    sounds[name].Apply3D(audioListenerArray, position, velocity, lookRed);
                }
            }
        }

        /// <summary>
        /// Play a specified sound and add it to the watchlist to keep an eye on when it finishes.
        /// </summary>
        /// <param name="name"></param>
        public virtual void PlayAndWatch(string name)
        {
            if (!mute)
            {
                if (sounds.ContainsKey(name))
                {
                    PlayInternal(name);
                    SoundEffectInstance sound = sounds[name].CurrentInstance;
                    if (!watchedSounds.ContainsKey(sound))
                    {
                        watchedSounds.Add(sound, name);
                    }
                }
                else
                {
                    LoadSoundScratch(name);
                    if (sounds.ContainsKey(name))
                    {
                        PlayInternal(name);
                        SoundEffectInstance sound = sounds[name].CurrentInstance;
                        if (!watchedSounds.ContainsKey(sound))
                        {
                            watchedSounds.Add(sound, name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add a specific sound in the SESound to the watchlist.
        /// </summary>
        /// <param name="name"></param>
        public virtual void Watch(string name)
        {
            if (sounds.ContainsKey(name))
            {
                SoundEffectInstance sound = sounds[name].CurrentInstance;
                if (!watchedSounds.ContainsKey(sound))
                {
                    watchedSounds.Add(sound, name);
                }
            }
        }

        /// <summary>
        /// Change the volume of a sound that's playing.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="volume"></param>
        public virtual void AdjustVolume(string name, float volume)
        {
            // Touches only CurrentInstance, without clamping the value, and leaves the stored
            // Volume unchanged so later plays use the old level.
            if (sounds.ContainsKey(name))
            {
                SoundEffectInstance sound = sounds[name].CurrentInstance;
                // If sound is waiting for duck to finish, don't adjust the volume
                if (sounds[name].DuckType != SEDuckType.ShouldCauseDuck)
                {
                    sound.Volume = volume * globalSquelch;
                }
            }
        }

        /// <summary>
        /// Clamps to 0..1, applies globalSquelch, and sets a fade target that Process approaches in
        /// steps; a second call before the fade ends simply replaces the target.
        /// </summary>
        public virtual void AdjustVolumeSmoothly(string name, float volume)
        {
            if (volume < 0)
            {
                volume = 0;
            }
            if (volume > 1)
            {
                volume = 1;
            }
            if (sounds.ContainsKey(name))
            {
                if (sounds[name].DuckType != SEDuckType.ShouldCauseDuck)
                {
                    volume *= globalSquelch;
                }
                SoundEffectInstance sound = sounds[name].CurrentInstance;
                if (!fadingSounds.ContainsKey(sound))
                {
                    fadingSounds.Add(sound, volume);
                }
                else
                {
                    fadingSounds[sound] = volume;
                }
            }
        }

        /// <summary>
        /// Changes the stored Volume as well as every instance at once, so later plays and the duck
        /// ratios in Duck and Unduck use the new value; note the stored value already includes
        /// globalSquelch.
        /// </summary>
        public virtual void AdjustVolumes(string name, float volume)
        {
            if (volume < 0)
            {
                volume = 0;
            }
            if (volume > 1)
            {
                volume = 1;
            }
            if (sounds.ContainsKey(name))
            {
                if (sounds[name].DuckType != SEDuckType.ShouldCauseDuck)
                {
                    volume *= globalSquelch;
                }
                sounds[name].Volume = volume;
                for (int i = 0; i < sounds[name].Instances.Length; i++)
                {
                    SoundEffectInstance sound = sounds[name].Instances[i];
                    sound.Volume = volume;
                }
            }
        }

        /// <summary>
        /// If the next instance is already waiting, the call is ignored so its first due time is
        /// kept.
        /// </summary>
        protected virtual void SchedulePlay(string name, long time)
        {
            if (sounds.ContainsKey(name))
            {
                SoundEffectInstance sound = sounds[name].NextInstance;
                if (!delayedSounds.ContainsKey(sound))
                {
                    sounds[name].PlayPaused();
                    delayedSounds.Add(sound, time);
                }
            }
        }

        /// <summary>
        /// Stop the most recently used instance of a specified sound, if it's playing.
        /// </summary>
        /// <param name="name"></param>
        public virtual void Stop(string name)
        {
            // Only the CurrentInstance is stopped; other instances of the same sound keep playing.
            if (sounds.ContainsKey(name) && sounds[name].NumInstances > 0)
            {
                SoundEffectInstance sound = sounds[name].CurrentInstance;
                sound.Stop(true);
            }
        }

        /// <summary>
        /// Stop all instances of a specified sound, if any are playing.
        /// </summary>
        /// <param name="name"></param>
        public virtual void StopAll(string name)
        {
            if (sounds.ContainsKey(name))
            {
                // Loops to NumInstances, not Instances.Length as Duck does, so only the first
                // NumInstances entries are stopped.
                for (int i = 0; i < sounds[name].NumInstances; i++)
                {
                    SoundEffectInstance sound = sounds[name].Instances[i];
                    sound.Stop(true);
                }
            }
        }

        /// <summary>
        /// Stop all instances of every sound the AudioManager knows about.
        /// </summary>
        public virtual void StopAll()
        {
            foreach (string sound in sounds.Keys)
            {
                StopAll(sound);
            }
        }

        #endregion

        #region Duck Functions

        /// <summary>
        /// Duck all playing sounds by a predefined amount.
        /// </summary>
        protected virtual void Duck()
        {
            // The early return keeps the DuckVolume/Volume ratio from being applied twice to
            // sounds already ducked.
            if (ducked)
            {
                return;
            }
            ducked = true;
            // Notify that the audio manager is now ducked
            SendMessage("Ducked");
            foreach (string sound in sounds.Keys)
            {
                if (sounds[sound].DuckType == SEDuckType.ShouldDuck)
                {
                    for (int i = 0; i < sounds[sound].Instances.Length; i++)
                    {
                        SoundEffectInstance instance = sounds[sound].Instances[i];
                        if (instance.State == SoundState.Playing)
                        {
                            float duckToThis = 0;
                            // Sounds with a stored Volume of 0.05 or less are faded to zero; above
                            // that the target keeps the ratio, for example 0.6 * (0.3 / 0.6) =
                            // 0.3.
                            if (sounds[sound].Volume > 0.05f)
                            {
                                // If the instance is mid-fade its pending target is scaled instead
                                // of its current level, so the duck lands relative to where the
                                // fade was heading.
                                if (fadingSounds.ContainsKey(instance))
                                {
                                    duckToThis = fadingSounds[instance] * (sounds[sound].DuckVolume / sounds[sound].Volume);
                                }
                                else
                                {
                                    duckToThis = instance.Volume * (sounds[sound].DuckVolume / sounds[sound].Volume);
                                }
                            }
                            if (duckToThis > 1)
                            {
                                duckToThis = 1;
                            }
                            if (!fadingSounds.ContainsKey(instance))
                            {
                                fadingSounds.Add(instance, duckToThis);
                            }
                            else
                            {
                                fadingSounds[instance] = duckToThis;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undo the last duck.
        /// </summary>
        protected virtual void Unduck()
        {
            if (!ducked)
            {
                return;
            }
            foreach (string sound in sounds.Keys)
            {
                // Any playing ShouldCauseDuck instance aborts the unduck and leaves ducked set;
                // Process calls Unduck again when the next watched ducking sound stops.
                if (sounds[sound].DuckType == SEDuckType.ShouldCauseDuck)
                {
                    for (int i = 0; i < sounds[sound].Instances.Length; i++)
                    {
                        SoundEffectInstance instance = sounds[sound].Instances[i];
                        if (instance.State == SoundState.Playing)
                        {
                            return;
                        }
                    }
                }
            }
            ducked = false;
            // Notify that the audio manager is no longer ducked
            SendMessage("Unducked");
            foreach (string sound in sounds.Keys)
            {
                if (sounds[sound].DuckType == SEDuckType.ShouldDuck)
                {
                    for (int i = 0; i < sounds[sound].Instances.Length; i++)
                    {
                        SoundEffectInstance instance = sounds[sound].Instances[i];
                        if (instance.State == SoundState.Playing)
                        {
                            // Reverses the duck ratio from the instance's present level, for
                            // example 0.3 * (0.6 / 0.3) = 0.6, clamped to 1.
                            float unduckToThis = instance.Volume * (sounds[sound].Volume / sounds[sound].DuckVolume);
                            if (unduckToThis > 1)
                            {
                                unduckToThis = 1;
                            }
                            if (!fadingSounds.ContainsKey(instance))
                            {
                                fadingSounds.Add(instance, unduckToThis);
                            }
                            else
                            {
                                fadingSounds[instance] = unduckToThis;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Process

        /// <summary>
        /// Checks volumes of currently playing sounds and smoothly fades towards the goal volume specified in fadingSounds.
        /// Checks if any watched sounds have finished playing, and if so, removes them from the watch list.
        /// Checks the delay list, and plays sounds if they have waited long enough.
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public override bool Process(long now)
        {
            // Moves the listener to the camera position, clipped by the reactor, and turns it to
            // face the camera's look direction before this update's sounds are handled.
            audioListener.Position = (Vector3)game.gameReactor.reactor.Clip(new GDVector3Int(game.camera.camera.Position));
            audioListener.Forward = game.camera.camera.Look;

            if (watchedSounds.Count > 0)
            {
                // When a watched sound finishes, get rid of it (since there is no need to keep track of it).
                watchedSounds.Keys.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < watchedSounds.Count; i++)
                {
                    SoundEffectInstance currentSound = soundEffectsArray[i];
                    // An instance still parked in delayedSounds is skipped, since it reports a
                    // non-playing state only because it has not been resumed yet.
                    if (!delayedSounds.ContainsKey(currentSound) && currentSound.State == SoundState.Stopped)
                    {
                        // The stop is accepted only when more than 250 ms have passed since
                        // PlayInternal recorded the start, or when no start time exists.
                        if (!startTimes.ContainsKey(currentSound) || startTimes[currentSound] + 250 < SECore.stopwatch.ElapsedMilliseconds)
                        {
                            SendMessage("SoundStopped", watchedSounds[currentSound]);
                            watchedSoundsToDelete.Add(currentSound);
                            if (sounds[watchedSounds[currentSound]].DuckType == SEDuckType.ShouldCauseDuck)
                            {
                                Unduck();
                            }
                            // A dynamic sound whose single counted instance has ended is reset to
                            // zero instances.
                            if (sounds.ContainsKey(watchedSounds[currentSound]) && sounds[watchedSounds[currentSound]].Dynamic && sounds[watchedSounds[currentSound]].NumInstances == 1)
                            {
                                sounds[watchedSounds[currentSound]].NumInstances = 0;
                            }
                        }
                    }
                }
                watchedSoundsToDelete.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < watchedSoundsToDelete.Count; i++)
                {
                    watchedSounds.Remove(soundEffectsArray[i]);
                }
                watchedSoundsToDelete.Clear();
            }

            // Smooth fades
            if (fadingSounds.Count > 0)
            {
                fadingSounds.Keys.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < fadingSounds.Count; i++)
                {
                    SoundEffectInstance currentSound = soundEffectsArray[i];
                    // An instance that is no longer playing drops its fade target rather than
                    // being adjusted.
                    if (currentSound.State != SoundState.Playing)
                    {
                        fadingSoundsToDelete.Add(currentSound);
                        continue;
                    }
                    float target = fadingSounds[currentSound];
                    float current = currentSound.Volume;
                    float diff = target - current;
                    // Within 0.02 of the target the fade ends: a target of zero with the current
                    // level below 0.1 stops the instance, otherwise the volume snaps to the
                    // target.
                    if (Math.Abs(diff) < 0.02)
                    {
                        fadingSoundsToDelete.Add(currentSound);
                        if (target == 0.0f && current < 0.1f)
                        {
                            currentSound.Stop();
                        }
                        else
                        {
                            currentSound.Volume = target;
                        }
                    }
                    else if (Math.Abs(diff) >= 0.05)
                    {
                        if (diff > 0.0f)
                        {
                            currentSound.Volume += 0.04f;
                        }
                        else
                        {
                            currentSound.Volume -= 0.04f;
                        }
                    }
                    else
                    {
                        if (diff > 0.0f)
                        {
                            currentSound.Volume += 0.01f;
                        }
                        else
                        {
                            currentSound.Volume -= 0.01f;
                        }
                    }
                }
                fadingSoundsToDelete.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < fadingSoundsToDelete.Count; i++)
                {
                    fadingSounds.Remove(soundEffectsArray[i]);
                }
                fadingSoundsToDelete.Clear();
            }

            if (delayedSounds.Count > 0)
            {
                delayedSounds.Keys.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < delayedSounds.Count; i++)
                {
                    // Due time is strictly compared, so a sound scheduled for now plus DuckDelay
                    // resumes on the first Process call after that instant.
                    if (delayedSounds[soundEffectsArray[i]] < SECore.stopwatch.ElapsedMilliseconds)
                    {
                        SoundEffectInstance played = soundEffectsArray[i];
                        soundEffectsArray[i].Resume();
                        delayedSoundsToDelete.Add(played);
                    }
                }
                delayedSoundsToDelete.CopyTo(soundEffectsArray, 0);
                for (int i = 0; i < delayedSoundsToDelete.Count; i++)
                {
                    delayedSounds.Remove(soundEffectsArray[i]);
                }
                delayedSoundsToDelete.Clear();
            }

            // Always reports false to the engine.
            return false;
        }

        #endregion

        #region Rules

        /// <summary>
        /// Rule updates are held back while ducked and resume on the next "NewStats" message after
        /// unducking.
        /// </summary>
        public virtual void UpdateRules()
        {
            if (ducked)
            {
                return;
            }
            for (int i = 0; i < rules.Count; i++)
            {
                rules[i].Process();
            }
        }

        /// <summary>
        /// Stop all sounds and clear the rules list.
        /// </summary>
        public virtual void Reset()
        {
            rules.Clear();
            foreach (string name in sounds.Keys)
            {
                Stop(name);
            }
        }

        #endregion

        #region Message Handling

        public override void MessageReceived(SEMessage message)
        {
            // The base handler runs first, then "NewStats" triggers UpdateRules; other message
            // names are ignored here.
            base.MessageReceived(message);

            switch (message.name)
            {
                case "NewStats":
                    UpdateRules();
                    break;
            }
        }

        #endregion
    }
}
