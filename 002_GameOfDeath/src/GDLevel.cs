/*
 * Base level process. Start records the level start time and resets the voice bookkeeping. Each
 * Process call lowers music volume by 0.01 after FadeOutMusic, then stops playback and sends
 * "MusicDoneFadingOut". PlayVoice plays a sound and queues a process that waits for its
 * "SoundStopped" before calling VoiceDone; Preload, StartFinalize and Draw are empty hooks.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using Microsoft.Xna.Framework; using Microsoft.Xna.Framework.Input; using Microsoft.Xna.Framework.Graphics; using Microsoft.Xna.Framework.Audio; using Microsoft.Xna.Framework.Content; using Microsoft.Xna.Framework.Media; using SimpleEngine;

namespace GameOfDeath
{
    public class GDLevel : SEProcessable
    {
        protected GDGame game;

        public bool muteVolume;
        public bool hideSprites;
        /// <summary>
        /// Set from the time passed to Start.
        /// </summary>
        public long levelStartTime;        

        public bool voicePlaying;
        public long voiceLastFinishTime;
        public bool voiceActive = true;
        /// <summary>
        /// Latest play time per voice line name; playing a line again overwrites its entry.
        /// </summary>
        public Dictionary<string, long> voiceLinesPlayed = new Dictionary<string,long>();

        public bool fadingOutMusic;

        public GDLevel(GDGame _game)
        {
            game = _game;
            name = "GDLevel_" + SECore.ObjectCounter;
        }

        public virtual void Preload()
        {

        }

        public override void Start(long now)
        {
            base.Start(now);

            levelStartTime = now;
            voicePlaying = false;
            voiceLastFinishTime = SECore.stopwatch.ElapsedMilliseconds;
            voiceLinesPlayed.Clear();
        }

        public virtual void StartFinalize()
        {
        }

        public override Boolean Process(long now)
        {
            if (terminated)
            {
                return true;
            }

            // At one step per call, full volume takes about 100 calls to reach zero.
            if (fadingOutMusic)
            {
                float volume = MediaPlayer.Volume;
                volume -= 0.01f;
                if (volume <= 0)
                {
                    fadingOutMusic = false;
                    MediaPlayer.Stop();
                    SendMessage("MusicDoneFadingOut");
                }
                else
                {
                    MediaPlayer.Volume = volume;
                }
            }

            return false;
        }
        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);
            switch (message.name)
            {
                case "Done":
                    break;
            }
        }
        public void FadeOutMusic()
        {
            fadingOutMusic = true;
        }

        public virtual void PlayVoice(string soundName)
        {
            SEProcess voiceProcess = new SEProcess();
            // The pauser is built to wait for the audio manager's "SoundStopped" with this sound's
            // name.
            SEPauser voicePauser = new SEPauser(game.audioManager, "SoundStopped", new object[] { soundName });
            game.audioManager.PlayAndWatch(soundName);

            voicePlaying = true;

            // The pauser is added before the delegator, so VoiceDone runs only after the sound has
            // stopped.
            voiceProcess.Add(voicePauser);
            voiceProcess.Add(new SEDelegator(delegate(object o)
                {
                    VoiceDone();
                }));

            game.processHost.Add(voiceProcess);

            if (voiceLinesPlayed.ContainsKey(soundName))
            {
                voiceLinesPlayed[soundName] = SECore.now;
            }
            else
            {
                voiceLinesPlayed.Add(soundName, SECore.now);
            }
        }
        /// <summary>
        /// Clears the playing flag and stamps the finish time.
        /// </summary>
        public virtual void VoiceDone()
        {
            voicePlaying = false;
            voiceLastFinishTime = SECore.now;
        }

        public virtual void Draw()
        {

        }
    }
}
