/*
 * Drives timed transitions. Each tweener adds up frame time, turns it into a fraction of Duration,
 * passes that through an easing function and hands the result to the abstract Update, which
 * subclasses apply to their target through an interface such as ISizable, ITranslatable or
 * IFadable. Callers run Start, then call Process every frame until it returns true. Listeners get
 * the done event on completion, or from End if the tween had not completed. The rectangle and
 * vector subclasses add a path function that maps the eased value to a shape or point, and
 * SETweenerAlphaPulse replaces the timing with a beat-locked alpha cycle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using System.Diagnostics;

namespace SimpleEngine
{
	/// <summary>
	/// Abstract base tweener.
	/// Each subclass should create a new Path of the appropriate type, and "aim" 
	/// the path toward its target.  By "aim" I mean set the start and end points
	/// appropriate to the target (i.e. sprite size, sprite position, etc.)
	/// 
	/// </summary>
	public abstract class SETweener : IProcessable, INameable, IUpdatable
	{
		protected SEFunctionFloat function = new SEFunctionLine();
		protected string name = "SETweener";
		protected string doneEvent = "Done";
		protected List<IMessageReceiver> listeners = new List<IMessageReceiver>();
		protected object target;
		protected IProcessable targetProcessable;
		/// <summary>
		/// Duration is in the units of SECore.elapsedTime, which Process adds up. A duration of 0
		/// or less finishes on the first Process call, before any division.
		/// </summary>
		protected long duration = 1000;
		protected int elapsedTime;
		protected int type;
		/// <summary>
		/// Recorded by Start. The base Process never reads it; only SETweenerAlphaPulse.End does.
		/// </summary>
		public long startTime;
		protected bool terminated;
		protected bool completed;
		protected bool endAllWhenInterrupted = true;
		protected bool processTargetImmediately;

		public int Type
		{
			get;
			set;
		}
		public long Duration
		{
			get { return duration; }
			set { duration = value; }
		}
		public SEFunctionFloat Function //ease in/out
		{
			get { return function; }
			set { function = value; }
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public bool Terminated
		{
			get { return terminated; }
			set { terminated = value; }
		}
		public bool Completed
		{
			get { return completed; }
			set { completed = value; }
		}
		public bool EndAllWhenInterrupted
		{
			get { return endAllWhenInterrupted; }
			set { endAllWhenInterrupted = value; }
		}
		public bool ProcessTargetImmediately
		{
			get { return processTargetImmediately; }
			set
			{
				// Turning this on succeeds only when the target implements IProcessable; otherwise
				// the value is left as it was. When on, the target is processed right after each
				// Update, in the same frame.
				if (value == true)
				{
					targetProcessable = target as IProcessable;
					if (targetProcessable != null)
					{
						processTargetImmediately = true;
					}
				}
				else
				{
					processTargetImmediately = false;
				}
			}
		}
		public string DoneEvent
		{
			get { return doneEvent; }
			set { doneEvent = value; }
		}
		public List<IMessageReceiver> Listeners
		{
			get { return listeners; }
			set { listeners = value; }
		}
		public SETweener(object _target)
		{
			target = _target;
			// Appends SECore.ObjectCounter to the default name.
			name = "SETweener_" + SECore.ObjectCounter;
		}
		public virtual void Start()
		{
			Start(SECore.now);
		}
		/// <summary>
		/// Progress restarts from zero here. The now argument is only stored in startTime, because
		/// Process measures progress by summing SECore.elapsedTime.
		/// </summary>
		public virtual void Start(long now)
		{
			terminated = false;
			completed = false;
			startTime = now;
			elapsedTime = 0;
			function.Setup();
		}
		public virtual void End()
		{
			terminated = true;
			if (!completed) //if ended early, send event
			{
				SendMessage(doneEvent);
			}
			// The target's End call depends only on endAllWhenInterrupted, so it also happens
			// after a normal completion.
			if (endAllWhenInterrupted)	//if ended early, and end all, send event to any processable objects
			{
				IProcessable iMyTarget = target as IProcessable;
				if (iMyTarget != null)
				{
					iMyTarget.End();
				}
			}
		}
		public virtual bool Process()
		{
			return Process(SECore.now);
		}
		public virtual bool Process(long now)
		{
			// Once terminated, every later Process call reports finished and, with
			// endAllWhenInterrupted set, ends the target again.
			if (terminated)
			{
				if (endAllWhenInterrupted)	//if ended early, and end all, send event to any processable objects
				{
					IProcessable iMyTarget = target as IProcessable;
					if (iMyTarget != null)
					{
						iMyTarget.End();
					}
				}
				return true;    //return true for 'isFinished'
			}
			
			// The now argument plays no part in timing. With Duration 1000 and 250 accumulated,
			// the fraction is 0.25 before easing.
			elapsedTime += SECore.elapsedTime;
			if (elapsedTime >= duration)
			{
				bool wasCompleted = completed;
				completed = true;
				// On overshoot the function is evaluated at exactly 1, so the final value lands on
				// the end point. wasCompleted keeps the done event from going out again if Process
				// is called after completion.
				Update(function.Value(1.0f));
				if (processTargetImmediately)
				{
					targetProcessable.Process(now);
				}
				if (!wasCompleted)
				{
					SendMessage(doneEvent);
				}
				return true;    //returns true for 'isFinished'
			}
			float percentDone = (float)elapsedTime / (float)duration;
			percentDone = function.Value(percentDone);
			Update(percentDone);
			if (processTargetImmediately)
			{
				targetProcessable.Process(now);
			}
			return false;       //return false for 'isFinished'
		}
		public abstract void Update(float _percentDone);
		
		protected virtual void SendMessage(string messageName)
		{
			// Each call builds a fresh SEMessage naming this tweener as sender and delivers it to
			// the listeners in list order.
			SEMessage msg = new SEMessage();
			msg.name = messageName;
			msg.from = this;
			if (listeners.Count > 0)
			{
				foreach (IMessageReceiver listener in listeners)
				{
					listener.MessageReceived(msg);
				}
			}
		}


	}
	public abstract class SETweenerVector3 : SETweener
	{
		protected SEFunctionVector3 path = new SEFunctionLineVector3();
		public SETweenerVector3(object _target)
			: base(_target)
		{ }
		public SEFunctionVector3 Path
		{
			get { return path; }
			set { path = value; }
		}
		public override void Start(long now)
		{
			// The path is set up after the base resets timing and sets up the easing function.
			base.Start(now);
			path.Setup();
		}
	}
	public abstract class SETweenerRect : SETweener
	{
		protected SEFunctionRect path = new SEFunctionLineRect();
		public SETweenerRect(object _target)
			: base(_target)
		{ }
		public SEFunctionRect Path
		{
			get { return path; }
			set { path = value; }
		}
		public override void Start(long now)
		{
			base.Start(now);
			path.Setup();
		}
	}
	public class SETweenerSize : SETweenerRect
	{
		protected ISizable sizer;
		public SETweenerSize(object _target)
			: base(_target)
		{
			sizer = target as ISizable;
			// A target without ISizable is reported through SECore.ErrorMessage, but construction
			// still finishes, with sizer null.
			if (sizer == null)
			{
				string errorStr = "SETweenerSize() - bad object type.  Object must implement interface ISizable in order to be tweened in position.\n";
				SECore.ErrorMessage(errorStr);
			}
		}
		public override void Update(float _percentDone)
		{
			// The eased fraction picks a rectangle along the path, which becomes the target's
			// Extent.
			sizer.Extent = path.Value(_percentDone);
		}
	}
	public class SETweenerCrop : SETweenerRect
    {
        protected ICropable cropper;
        public SETweenerCrop(object _target)
            : base(_target)
        {
            cropper = target as ICropable;
            if (cropper == null)
            {
                string errorStr = "SETweenerCrop() - bad object type.  Object must implement interface ICropable in order to be tweened in position.\n";
                SECore.ErrorMessage(errorStr);
            }
        }
        public override void Update(float _percentDone)
        {
            // The eased fraction picks a rectangle along the path, which becomes the target's
            // SourceRectangle.
            cropper.SourceRectangle = path.Value(_percentDone);
        }
    }
	public class SETweenerPosition : SETweenerVector3
	{
		protected ITranslatable translator;
		public SETweenerPosition(object _target)
			: base(_target)
		{
			translator = target as ITranslatable;
			if (translator == null)
			{
				string errorStr = "SETweenerPosition() - bad object type.  Object must implement interface ITranslatable in order to be tweened in position.\n";
                SECore.ErrorMessage(errorStr);
			}
		}
		public override void Update(float _percentDone)
		{
			// The eased fraction picks a point along the path, which becomes the target's
			// Position.
			translator.Position = path.Value(_percentDone);
		}
	}
	public class SETweenerAlpha : SETweener
	{
		protected IFadable fader;
		public SETweenerAlpha(object _target)
			: base(_target)
		{
			fader = target as IFadable;
			if (fader == null)
			{
				string errorStr = "SETweenerAlpha() - bad object type.  Object must implement interface IFader in order to be tweened in alpha.\n";
                SECore.ErrorMessage(errorStr);
			}
		}
		public SETweenerAlpha(object _target, int _duration, float _start, float _end)
			: base(_target)
		{
			fader = target as IFadable;
			if (fader == null)
			{
				string errorStr = "SETweenerAlpha() - bad object type.  Object must implement interface IFader in order to be tweened in alpha.\n";
                SECore.ErrorMessage(errorStr);
			}
			this.Duration = _duration;
			// Start and end go into the easing function itself, so its output is the alpha
			// fraction rather than a 0–1 progress.
			this.Function.Start = _start;
			this.Function.End = _end;
		}
		public override void Start(long now)
		{
			base.Start(now);
			// Applies the starting alpha at once, so the target shows it before the first Process.
			fader.Alpha = (int)(255 * function.Value(0));
		}
		public override void Update(float _value)
		{
			// A value of 0.5 gives (int)127.5, which is 127.
			fader.Alpha = (int)(255 * _value);		//the 'setter' expects 0-255
		}
	}
	public class SETweenerUpdate : SETweener
	{
		protected IUpdatable updater;
		public SETweenerUpdate(object _target)
			: base(_target)
		{
			updater = target as IUpdatable;
			if (updater == null)
			{
				string errorStr = "SETweenerUpdate() - bad object type.  Object must implement interface IUpdatable in order to be tweened in alpha.\n";
                SECore.ErrorMessage(errorStr);
			}
		}
		public SETweenerUpdate(object _target, int _duration, float _start, float _end)
			: base(_target)
		{
			updater = target as IUpdatable;
			if (updater == null)
			{
				string errorStr = "SETweenerUpdate() - bad object type.  Object must implement interface IUpdatable in order to be tweened in alpha.\n";
                SECore.ErrorMessage(errorStr);
			}
			this.Duration = _duration;
			this.Function.Start = _start;
			this.Function.End = _end;
		}
		public override void Start(long now)
		{
			base.Start(now);
			updater.Update(function.Value(0));
		}
		public override void Update(float _value)
		{
			// The eased value is handed straight to the target's own Update.
			updater.Update(_value);
		}
	}
	public class SETweenerMediaVolume : SETweener
	{
		/// <summary>
		/// The target is only stored; the volume is written to MediaPlayer.Volume directly.
		/// </summary>
		public SETweenerMediaVolume(object _target)
			: base(_target)
		{}
		public SETweenerMediaVolume(object _target, int _duration, float _start, float _end)
			: base(_target)
		{
			this.Duration = _duration;
			this.Function.Start = _start;
			this.Function.End = _end;
		}
		public override void Start(long now)
		{
			base.Start(now);
			MediaPlayer.Volume = (float)function.Value(0);
		}
		public override void Update(float _value)
		{
			MediaPlayer.Volume = _value;
		}
	}
	public class SETweenerAudioEngine : SETweener
	{
		private AudioEngine audioEngine;
		private string globalVariable;

		public AudioEngine AudioEngine
		{
			get { return audioEngine; }
			set { audioEngine = value; }
		}
		public string GlobalVariable
		{
			get { return globalVariable; }
			set { globalVariable = value; }
		}
		public SETweenerAudioEngine(AudioEngine _audioEngine, string _globalVariable)
			: base(_audioEngine)
		{
			AudioEngine = _audioEngine;
			GlobalVariable = _globalVariable;
			// Defaults to a 2000-unit ramp of the global variable from 0 to 1.
			Duration = 2000;
			Function.Start = 0.0f;
			Function.End = 1.0f;
		}
		public SETweenerAudioEngine(AudioEngine _audioEngine, string _globalVariable, float _start, float _end, long _duration)
			: base(_audioEngine)
		{
			AudioEngine = _audioEngine;
			GlobalVariable = _globalVariable;
			Duration = _duration;
			Function.Start = _start;
			Function.End = _end;
		}
		#region Updatable
		public override void Start(long now)
		{
			base.Start(now);
			audioEngine.SetGlobalVariable(globalVariable, function.Value(0));
		}
		public override void Update(float _value)
		{
			audioEngine.SetGlobalVariable(globalVariable, _value);
		}
		#endregion
		/// <summary>
		/// Recomputes the eased value from elapsedTime alone, the same input Process uses, without
		/// applying it.
		/// </summary>
		public virtual float Value()
		{
			float percent = (float)elapsedTime / (float)duration;
			percent = function.Value(percent);
			return percent;
		}

	}
	public class SETweenerFace : SETweenerVector3
	{
		protected IFaceable facer;
		public SETweenerFace(object _target)
			: base(_target)
		{
			facer = target as IFaceable;
			if (facer == null)
			{
				string errorStr = "SETweenerFace() - bad object type.  Object must implement interface IFaceable in order for the facing vector to be tweened.\n";
                SECore.ErrorMessage(errorStr);
			}
		}
		public override void Update(float _percentDone)
		{
			// The eased fraction picks a vector along the path, which is passed to SetFace.
			facer.SetFace(path.Value(_percentDone));
		}
	}

	//Decays to a low alpha value at ramped pace between beats, and ramps to peak alpha in a Layback value before each beat
	public class SETweenerAlphaPulse : SETweener
	{
		protected IFadable fader;
		/// <summary>
		/// AlphaBase has no initializer and starts at 0; only AlphaTop starts at 220.
		/// </summary>
		public int AlphaBase, AlphaTop = 220;				//160, 180, 220
		protected bool pulsing;
		protected bool ending;
		protected bool starting;
		protected long startingEndTime;
		/// <summary>
		/// Beats fall at TimeBase plus whole multiples of DurationBeat, measured on
		/// SECore.stopwatch.
		/// </summary>
		public long TimeBase;						//in ms
		public int DurationRamp = 100;				//beat ramping
		public int DurationDecay = 700;				//beat falling, after initial modulation
		public int DurationBeat = 1000;
		protected long endTime;
		protected long endFadeTime;
		public int CyclesMin = 6;					//a min time for off-beat feedback
		/// <summary>
		/// When true, Start fades in from 0 over the first beat, and End fades out to 0 rather than
		/// to AlphaBase.
		/// </summary>
		public bool AutoFade = true;				

		public SETweenerAlphaPulse(object _target)
			: base(_target)
		{
			fader = target as IFadable;
			if (fader == null)
			{
				string errorStr = "SETweenerAlphaPulse() - bad object type.  Object must implement interface IFader in order to be tweened in alpha.\n";
                SECore.ErrorMessage(errorStr);
			}
		}

		#region Updatable
		public override void Start(long now)
		{
			base.Start(now);
			pulsing = true;
			ending = false;
			if (AutoFade)
			{
				starting = true;
				// starting stays set until the first beat after Start has passed. Meanwhile the
				// flat section leaves alpha alone and the ramp rises from 0.
				startingEndTime = NextBeatTime();
				fader.Alpha = 0;
			}
		}
		public override bool Process(long now)
		{
			// The base call still advances elapsed time and can send the done event once Duration
			// has passed, but its result is ignored; this tween finishes only through End.
			base.Process(now);
			long currentTime = SECore.stopwatch.ElapsedMilliseconds;
			long nextBeatTime = NextBeatTime();
			long rampStartTime = nextBeatTime - DurationRamp;
			// Take TimeBase 0, DurationBeat 1000, DurationRamp 100 and DurationDecay 700 at time
			// 2350. The next beat is 3000, the ramp runs from 2900, and decay runs from 2000 to
			// 2700. So 2350 takes the decay branch with percent 0.5, giving alpha AlphaTop -
			// 0.25*(AlphaTop - AlphaBase), which is 165 with the defaults.
			long decayEndTime = nextBeatTime - DurationBeat + DurationDecay;

			// After End, Process reports finished only once the stopwatch passes endTime, and then
			// clears ending.
			if (ending && (currentTime > endTime))
			{
				ending = false;
				return true;
			}

			//flat before ramp time and after decay complete
			if (currentTime < rampStartTime && currentTime > decayEndTime)
			{
				if (!ending && !starting)	//keep at minimum if ending
				{
					fader.Alpha = AlphaBase;
				}
			}
			//ramping off
			else if (currentTime > rampStartTime)
			{
				// The ramp is a quadratic ease-in. Halfway through, alpha is a quarter of the way
				// from AlphaBase (or from 0 while starting) to AlphaTop.
				float percent = (float)(currentTime - rampStartTime) / DurationRamp;
				if (starting)
				{
					fader.Alpha = (int)(percent * percent * (float)AlphaTop);
				}
				else
				{
					fader.Alpha = AlphaBase + (int)(percent * percent * (float)(AlphaTop - AlphaBase));
				}
			}
			//decaying
			else
			{
				if (starting)
				{
					if (currentTime > startingEndTime)
					{
						starting = false;
					}
				}
				if (!starting)
				{
					float percent = (float)(currentTime - (nextBeatTime - DurationBeat)) / DurationDecay;
					// After endFadeTime with AutoFade set, decay runs to 0 instead of AlphaBase.
					// The flat branch skips writes while ending, so the faded value holds.
					if (ending && (currentTime > endFadeTime) && AutoFade)
					{
						fader.Alpha = AlphaTop - (int)(percent * percent * (float)AlphaTop);
					}
					else
					{
						fader.Alpha = AlphaTop - (int)(percent * percent * (float)(AlphaTop - AlphaBase));
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Overrides the base End without setting terminated or sending the done event. It only
		/// schedules the finish, so the pulse keeps running past the call.
		/// </summary>
		public override void End()
		{
			long currentTime = SECore.stopwatch.ElapsedMilliseconds;
			long nextBeatTime = NextBeatTime();
			int elapsed = (int)(currentTime - startTime);
			int totalCycles = (int)Math.Floor((double)elapsed / DurationBeat);
			// Ending 2500 ms after start with DurationBeat 1000 gives 2 cycles. With CyclesMin 6,
			// the fade starts four beats after the next beat, and the tween finishes 800 ms after
			// that.
			if (totalCycles < CyclesMin)
			{
				//end a beat later if we were going to have less than the min
				endTime = nextBeatTime + DurationDecay + ((CyclesMin - totalCycles) * DurationBeat) + 100;
				endFadeTime = nextBeatTime + ((CyclesMin - totalCycles) * DurationBeat);
			}
			else
			{
				endTime = nextBeatTime + DurationDecay + 100;
				endFadeTime = nextBeatTime;
			}
			ending = true;	//skip doing anything in Tween, because the End(), which does the functionality a 'client' expects, must be called before the delay is over
		}
		#endregion
		/// <summary>
		/// Alpha is written directly in Process, so the eased value the base passes here is
		/// discarded.
		/// </summary>
		public override void Update(float _percentDone)
		{
		}
		public long NextBeatTime()
		{
			long now = SECore.stopwatch.ElapsedMilliseconds;
			long elapsed = now - TimeBase;
			int cycles = (int)Math.Floor((double)elapsed / DurationBeat);
			// TimeBase 0, DurationBeat 1000 and stopwatch 2350 give 2 whole cycles and a next beat
			// at 3000. At exactly 3000 the result is 4000, because floor counts the current beat
			// as already passed.
			long nextBeatTime = TimeBase + (long)Math.Round((double)(DurationBeat * (cycles + 1)));
			return nextBeatTime;
		}
	}


}
