/*
 * Wraps a loaded SoundEffect in a ring of SoundEffectInstance objects with matching AudioEmitters,
 * so overlapping plays can use separate instances. Play and PlayPaused use the instance at
 * nextToPlay and then advance it, wrapping around. CurrentInstance returns the instance played
 * most recently. A dynamic sound starts with empty arrays, and CheckDynamic builds the target
 * number of instances on first use. Setting Volume also recomputes DuckVolume as a fraction of it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace GameOfDeath {
	public class SESound {
		protected SoundEffect effect;
		protected SoundEffectInstance[] instances;
		
		protected int priority;
		protected int nextToPlay;
		public static float DuckPercent = 0.7f;
		public float DuckVolume = 0.7f;
		public bool Scratch = false;
		
		public SEDuckType DuckType = SEDuckType.None;

		public AudioEmitter[] audioEmitters;
		protected float dopplerScale = 1;

		protected bool dynamic = false;

		protected float volume = 1;
		public float Volume
		{
		    get { return volume; }
		    set 
			{ 
				volume = value; 
				// With Volume 0.5 this gives 0.35; with Volume 0.05 it would be 0.035, so it is
				// raised to the 0.05 floor.
				DuckVolume = volume * DuckPercent;
				if(DuckVolume < 0.05f) DuckVolume = 0.05f;
			}
		
		}
		protected int targetNumInstances = 1;

		public SESound(string _file, ContentManager _content) {
			effect = _content.Load<SoundEffect>(_file);
			dynamic = false;
			Initialize();
		}

		public SESound(string _file, ContentManager _content, bool _dynamic) {
			dynamic = _dynamic;
			effect = _content.Load<SoundEffect>(_file);
			Initialize();
		}

		protected void Initialize() {
			Priority = 0;
			nextToPlay = 0;
			Volume = 1;
			targetNumInstances = 1;
			if(!dynamic) {
				instances = new SoundEffectInstance[1];
				audioEmitters = new AudioEmitter[1];
				if(effect != null) {
					instances[0] = effect.CreateInstance();
					audioEmitters[0] = new AudioEmitter();
					audioEmitters[0].DopplerScale = dopplerScale;
				}
			}
			else {
				// There are no instances yet; the first instance access goes through CheckDynamic
				// and builds targetNumInstances of them.
				instances = new SoundEffectInstance[0];
				audioEmitters = new AudioEmitter[0];
			}
		}

		public int Priority {
			get { return priority; }
			set { priority = value; }
		}

		public SoundEffect SoundEffect {
			get { return effect; }
		}

		public bool Dynamic {
			get { return dynamic; }
			set {
				if(value) {
					NumInstances = 0;
				} else {
					dynamic = false;
					if(NumInstances == 0) NumInstances = 1;
				}
			}
		}
		public int NumInstances {
			get { return instances.Length; }
			set { 
				targetNumInstances = value;
				// The target never drops below one, so asking for 0 instances still yields one
				// once built, while marking the sound dynamic.
				if(targetNumInstances < 1) targetNumInstances = 1;
				if(value == 0) dynamic = true;
				// A dynamic sound that has no instances yet defers building to CheckDynamic.
				if(!dynamic || (dynamic && NumInstances > 0)) BuildInstances();
			}
		}

		protected void BuildInstances() {
			int i;
			int oldNum = instances.Length;
			SoundEffectInstance[] newInstances = new SoundEffectInstance[targetNumInstances];
			AudioEmitter[] newEmitters = new AudioEmitter[targetNumInstances];

			// Existing instances and emitters are kept in order; when shrinking, those past the
			// new count are dropped from the arrays.
			for(i = 0; i < instances.Length && i < targetNumInstances; i++) {
				newInstances[i] = instances[i];
				newEmitters[i] = audioEmitters[i];
			}
			if(targetNumInstances > oldNum) {
				for(i = oldNum; i < targetNumInstances; i++) {
					newInstances[i] = effect.CreateInstance();
					newEmitters[i] = new AudioEmitter();
					newEmitters[i].DopplerScale = dopplerScale;
				}
			}

			instances = newInstances;
			audioEmitters = newEmitters;
			// Keeps the play cursor valid after shrinking.
			if(nextToPlay >= instances.Length) nextToPlay = 0;
		}

		public SoundEffectInstance NextInstance {
			get {
				CheckDynamic();
				return instances[nextToPlay];
			}
		}

		public SoundEffectInstance CurrentInstance {
			get {
				CheckDynamic();
				// With three instances and nextToPlay at 0, this wraps to index 2, the one last
				// played.
				int toPlay = nextToPlay - 1;
				if(toPlay < 0) toPlay = instances.Length-1;
				return instances[toPlay];
			}
		}

		protected void CheckDynamic() {
			if(dynamic && NumInstances != targetNumInstances) {
				BuildInstances();
			}
		}

		public SoundEffectInstance[] Instances {
			get { return instances; }
		}

		public void Apply3D(AudioListener[] listeners, Vector3 position, Vector3 velocity, Vector3 look) {
			CheckDynamic();
			SoundEffectInstance effect = instances[nextToPlay];
			AudioEmitter emitter = audioEmitters[nextToPlay];

			// Stops and positions the next instance but does not advance nextToPlay, so the
			// following Play uses this same instance.
			effect.Stop();
			emitter.Position = position;
			emitter.Velocity = velocity;
			emitter.Forward = look;

			effect.Apply3D(listeners, emitter);
		}

		public void Play() {
			CheckDynamic();
			SoundEffectInstance effect = instances[nextToPlay];
			effect.Stop();
			effect.Play();
			nextToPlay++;
			if(nextToPlay >= instances.Length) nextToPlay = 0;
		}
		public void PlayPaused() {
			CheckDynamic();
			SoundEffectInstance effect = instances[nextToPlay];
			effect.Stop();
			effect.Play();
			// Leaves the instance started but paused, and still advances the cursor as Play does.
			effect.Pause();
			nextToPlay++;
			if(nextToPlay >= instances.Length) nextToPlay = 0;
		}
	}
}
