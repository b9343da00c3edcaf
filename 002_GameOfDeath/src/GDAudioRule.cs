/*
 * Drives one named sound from game state each time Process is called. GDAudioRule holds the shared
 * manager, the sound name and a playing flag, and its own Process does nothing but return true.
 * The continuous rule reads live cell counts from manager.Stats and maps a count inside a range to
 * a volume through a float curve. It then starts, adjusts or fades out the sound. The external
 * rule instead takes a Level set from outside, lets it decay on every call, and plays or stops the
 * sound from the curved level.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using SimpleEngine;

namespace GameOfDeath {
	public class GDAudioRule : SEProcessable {
		protected GDAudioManager manager;
		protected string sound;
		protected bool soundPlaying = false;

		public string Sound {
			get { return sound; }
			set { sound = value; }
		}

		public GDAudioRule(GDAudioManager _manager) {
			manager = _manager;
		}

		public override bool Process(long now) {
			return true;
		}
	}


	public class GDAudioRuleContinuous : GDAudioRule {
		protected int color = 0;
		protected int cellType = 0;
		protected SEFunctionFloat function = new SEFunctionLine();

		/// <summary>
		/// The first entry is the count at which the sound starts; the second is the count at which
		/// the volume reaches full.
		/// </summary>
		protected int[] range = new int[] { 1, 100000000 };
		protected float[] rangeVolume = new float[] { 1, 1 };

		/// <summary>
		/// Counts above this stop the sound even though they are past the range.
		/// </summary>
		protected int cutoff = 1000000;

		public SEFunctionFloat Function {
			get { return function; }
			set { function = value; }
		}
		public int Cutoff {
			get { return cutoff; }
			set { cutoff = value; }
		}
		public int Color {
			get { return color; }
			set { color = value; }
		}
		public int CellType {
			get { return cellType; }
			set { cellType = value; }
		}
		public int[] Range {
			get { return range; }
			set { range = value; }
		}
		public float[] RangeVolume {
			get { return rangeVolume; }
			set {
				rangeVolume = value;
				// Assigning Function later replaces the curve without copying these bounds onto
				// it.
				function.Start = rangeVolume[0];
				function.End = rangeVolume[1];
			}
		}

		public GDAudioRuleContinuous(GDAudioManager _manager)
			: base(_manager) {
			function.Start = rangeVolume[0];
			function.End = rangeVolume[1];
		}

		public override bool Process(long now) {
			
			Dictionary<int, int> counts = manager.Stats.ColorCounts;
			// A nonzero cellType takes precedence, switching both the dictionary and the key from
			// color to cell type.
			if(cellType != 0) counts = manager.Stats.TypeCounts;
			
			int key = color;
			if(cellType != 0) key = cellType;

			if(manager.Sounds[sound].CurrentInstance.State == Microsoft.Xna.Framework.Audio.SoundState.Playing) {
				soundPlaying = true;
			}
			else {
				soundPlaying = false;
			}

			if(!soundPlaying) {

				// A key of 0 never starts the sound.
				if(key != 0 && counts.ContainsKey(key) && counts[key] >= range[0] && counts[key] <= cutoff) {
					float volume = 1;
					if(counts[key] < range[1]) {
						// With range {10, 110} and a count of 60, this gives (60-10)/100 = 0.5,
						// which the curve then reshapes; counts of 110 or more keep 1.
						volume = (counts[key] - range[0]) / (float)(range[1] - range[0]);
					}
					volume = function.Value(volume);
					
					manager.Play(sound, volume);
					soundPlaying = true;
				}
			}
			else {

				if(!counts.ContainsKey(key)) {
					// The fade happens over several calls, and the sound is stopped only once the
					// instance volume has fallen to 0.05 or less.
					manager.AdjustVolumeSmoothly(sound, 0);
					if(manager.Sounds[sound].CurrentInstance.Volume <= 0.05) {
						manager.Stop(sound);
						soundPlaying = false;
					}
				}
				else if(counts[key] < range[0] || counts[key] > cutoff) {
					manager.AdjustVolumeSmoothly(sound, 0);
					if(manager.Sounds[sound].CurrentInstance.Volume <= 0.05) {
						manager.Stop(sound);
						soundPlaying = false;
					}
				}
				else {
					float volume = 1;
					if(counts[key] < range[1]) {
						volume = (counts[key] - range[0]) / (float)(range[1] - range[0]);
					}
					volume = function.Value(volume);
					manager.AdjustVolumeSmoothly(sound, volume);
				}
			}
			return false;
		}
	}


	public class GDAudioRuleExternal : GDAudioRule {
		protected float level = 0;
		protected SEFunctionFloat function = new SEFunctionLine();
		/// <summary>
		/// The FadeSpeed setter ignores zero or negative values, so the level always decays.
		/// </summary>
		protected float fadeSpeed = 0.01f;

		public float FadeSpeed {
			get { return fadeSpeed; }
			set {
				if(value > 0) {
					fadeSpeed = value;
				}
			}
		}

		public float Level {
			get { return level; }
			set {
				if(value < 0) value = 0;
				if(value > 1) value = 1;
				level = value;
			}
		}
		public SEFunctionFloat Function {
			get { return function; }
			set { function = value; }
		}

		public GDAudioRuleExternal(GDAudioManager _manager)
			: base(_manager) {
			// The default curve runs from 0 up to 1.
			function.Start = 0;
			function.End = 1;
		}

		public override bool Process(long now) {

			// At the default 0.01, a level of 1 reaches 0 after 100 calls unless Level is set
			// again; the field is clamped directly here, bypassing the setter.
			level -= fadeSpeed;
			if(level < 0) level = 0;
			
			if(manager.Sounds[sound].CurrentInstance.State == Microsoft.Xna.Framework.Audio.SoundState.Playing) {
				soundPlaying = true;
			}
			else {
				soundPlaying = false;
			}

			float volume = function.Value(level);

			if(volume > 0) {
				if(!soundPlaying) {
					manager.Play(sound, volume);	
					soundPlaying = true;
				}
				else {
					manager.AdjustVolumeSmoothly(sound, volume);
				}
			}
			else {
				if(soundPlaying) {
					// Unlike the continuous rule, this stops at once, with no smooth fade.
					manager.Stop(sound);
					soundPlaying = false;
				}
			}
			
			return false;
		}
	}
}
