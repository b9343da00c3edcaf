/*
 * Plays a fixed list of sound names through the audio manager, either in list order or in a
 * shuffled order built once in Initialize. The constructor stores the names and builds the
 * shuffled array immediately, so both play styles work straight away. Each play method advances
 * its own index and wraps it to zero at the end of its array, so the shuffled order repeats as the
 * same cycle.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GameOfDeath
{
    public class GDSoundSequence
    {
        protected string[] sounds;
        protected GDAudioManager audioManager;
        /// <summary>
        /// Position in sounds for PlayNext and PlayNext3D.
        /// </summary>
        protected int currentIndex;
        /// <summary>
        /// Position in randomSounds for the PlayRandom methods.
        /// </summary>
        protected int currentRandom;

        /// <summary>
        /// Indices into sounds, filled once by Initialize and replayed cyclically.
        /// </summary>
        protected int[] randomSounds;

        /// <summary>
        /// How long before a specific item in the sequence can appear again.
        /// </summary>
        protected int noRepeatDuration;

        public GDSoundSequence(GDAudioManager _audioManager, int _noRepeatDuration, params string[] _sounds)
        {
            audioManager = _audioManager;
            noRepeatDuration = _noRepeatDuration;
            sounds = _sounds;
            Initialize();
        }

        /// <summary>
        /// Generates the random sound sequence, ensuring that sounds cannot repeat in a given amount of time.
        /// </summary>
        protected virtual void Initialize()
        {
            int numSounds = sounds.Length;
            int bagSize = 8; // total number of copies of sounds to throw into the bag, to draw from randomly
            List<int> soundBag = new List<int>(numSounds * bagSize);
            // Five of the eight copies of each sound are drawn, so three copies per sound stay
            // unused; with 3 sounds the bag holds 24 items and randomSounds gets 15.
            randomSounds = new int[numSounds * (bagSize - 3)];
            for (int i = 0; i < numSounds; i++)
            {
                for (int j = 0; j < bagSize; j++)
                {
                    soundBag.Add(i);
                }
            }
            int[] soundTimes = new int[numSounds];
            for (int i = 0; i < numSounds; i++)
            {
                // Starting far in the past makes every sound eligible at the first positions.
                soundTimes[i] = -100000;
            }
            int index = 0;
            while (index < randomSounds.Length)
            {
                int soundIndex;
                // The upper bound of Random.Next is exclusive, so every bag item can be drawn.
                int drawIndex = GDUtils.random.Next(0, soundBag.Count);
                soundIndex = soundBag[drawIndex];
                // A rejected draw loops again without removing anything. If every remaining sound
                // is too recent the draw is accepted anyway so the sequence can still be filled.
                bool anyAllowed = soundBag.Any(s => soundTimes[s] < index - noRepeatDuration);
                // A sound placed at position p is eligible again only at positions greater than p
                // + noRepeatDuration; with a duration of 2, a sound at 4 may reappear at 7 but not
                // 6.
                if (!anyAllowed || soundTimes[soundIndex] < index - noRepeatDuration)
                {
                    soundTimes[soundIndex] = index;
                    randomSounds[index] = soundIndex;
                    soundBag.RemoveAt(drawIndex);
                    index++;
                }
            }
        }

        public void PlayNext()
        {
            audioManager.Play(sounds[currentIndex++]);
            if (currentIndex >= sounds.Length)
            {
                currentIndex = 0;
            }
        }

        public void PlayNext(float volume)
        {
            audioManager.Play(sounds[currentIndex++], volume);
            if (currentIndex >= sounds.Length)
            {
                currentIndex = 0;
            }
        }

        public void PlayNext3D(Vector3 position, Vector3 velocity)
        {
            // 3D settings are applied to the same name before the index advances, so position and
            // play target one sound; Apply3D does nothing for a name not yet loaded, while Play
            // loads it.
            audioManager.Apply3D(sounds[currentIndex], position, velocity);
            audioManager.Play(sounds[currentIndex++]);
            if (currentIndex >= sounds.Length)
            {
                currentIndex = 0;
            }
        }

        public void PlayNext3D(Vector3 position, Vector3 velocity, float volume)
        {
            audioManager.Apply3D(sounds[currentIndex], position, velocity);
            audioManager.Play(sounds[currentIndex++], volume);
            if (currentIndex >= sounds.Length)
            {
                currentIndex = 0;
            }
        }

        public void PlayRandom()
        {
            // The spacing rule is only enforced inside the array, so at the wrap the end and start
            // of the cycle can place the same sound close together.
            audioManager.Play(sounds[randomSounds[currentRandom++]]);
            if (currentRandom >= randomSounds.Length)
            {
                currentRandom = 0;
            }
        }

        public void PlayRandom(float volume)
        {
            audioManager.Play(sounds[randomSounds[currentRandom++]], volume);
            if (currentRandom >= randomSounds.Length)
            {
                currentRandom = 0;
            }
        }

        public void PlayRandom3D(Vector3 position, Vector3 velocity)
        {
            audioManager.Apply3D(sounds[randomSounds[currentRandom]], position, velocity);
            audioManager.Play(sounds[randomSounds[currentRandom++]]);
            if (currentRandom >= randomSounds.Length)
            {
                currentRandom = 0;
            }
        }

        public void PlayRandom3D(Vector3 position, Vector3 velocity, float volume)
        {
            audioManager.Apply3D(sounds[randomSounds[currentRandom]], position, velocity);
            audioManager.Play(sounds[randomSounds[currentRandom++]], volume);
            if (currentRandom >= randomSounds.Length)
            {
                currentRandom = 0;
            }
        }
    }
}
