/*
 * Defines Cell's state balls: brush-shaped objects placed over a region of a parent dynamic brush
 * model. Each one adds itself to the game's process host when shown and removes itself when
 * hidden. The blocker, burn and spike types gather the matching cells under their brush into a
 * watch list on Show. Each frame they stop as soon as any of those cells is no longer a circuit or
 * has become MeltingInert. CellJuice runs a script instead: a pause aligned to a 750 ms clock
 * phase, a 7500 ms alpha pulse, then a "TimeToDie" message. The shared MessageReceived handler
 * answers that message by undoing the state and hiding. The spike charges energy while nearby
 * fading circuit cells are bright, pulses its glow light once full, and sends a hatch message when
 * the pulse ends.
 */
using System;
using System.Collections.Generic;
using SimpleEngine;
using GameOfDeath;

public partial class Cell : GDGame
{
	public partial class GDStateBall : GDCollider
	{
		/// <summary>
		/// Returns true when the base collider reports it is finished or the ball is terminated.
		/// Otherwise it rewrites the state on every frame when WriteEveryFrame is set, and returns
		/// false so it keeps being processed.
		/// </summary>
		public override bool Process(long now)
		{
			if (base.Process(now) || terminated)
			{
				return true;
			}
			
			if (WriteEveryFrame)
			{
				WriteState();
			}
			
			return false;
		}
		
		public override void MessageReceived(SEMessage message)
		{
			base.MessageReceived(message);
			switch (message.name)
			{
				// Undoes the ball's state and hides it. Because doneMessageSent is only set here,
				// the done message goes out at most once per instance, even if TimeToDie arrives
				// again.
				case "TimeToDie":
					UndoState();
				
					if (!doneMessageSent)
					{
						doneMessageSent = true;
						this.SendMessage(doneMessage);
					}
					Hide();
					break;
				default:
					break;
			}
		}
	}
	
	public class CellCircuitBlocker : GDStateBall
	{
		/// <summary>
		/// Sized in Initialize to the brush's full box volume, so the scan in Show can never
		/// overflow it. Only the first watchCount entries are valid; entries past that may be left
		/// over from an earlier Show.
		/// </summary>
		protected GDCell[] watchList;
		protected int watchCount;
			
		public CellCircuitBlocker(GDGame _game, Int32[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _cells, _parentModel, _parentView)
		{
		}
		
		public CellCircuitBlocker(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _model, _parentModel, _parentView)
		{
		}
		
		protected override void Initialize(GDBrushModelDynamic _parentModel)
		{
			base.Initialize(_parentModel);
			// One slot per voxel of the brush box; for example, a 3x3x2 brush gives 18 slots.
			watchList = new GDCell[model.BrushData.lengthX * model.BrushData.lengthY * model.BrushData.lengthZ];
		}
		
		public override void Show()
		{
			base.Show();
			
			// The Contains check keeps a repeated Show from registering the ball twice.
			if (!game.processHost.Processables.Contains(this))
			{
				game.processHost.Add(this);
			}
			
			watchCount = 0;
			// Maps brush-local indices to parent model coordinates. With Position (10,5,2) and
			// Center (1,1,0), local (0,0,0) reads parent cell (9,4,2).
			GDVector3Int translate = new GDVector3Int(((GDBrushMover)collider).Position) - model.BrushData.Center;
			for (int x = 0; x < model.BrushData.lengthX; x++)
			{
				for (int y = 0; y < model.BrushData.lengthY; y++)
				{
					for (int z = 0; z < model.BrushData.lengthZ; z++)
					{
						GDCell cell = parentModel.CellAt(new GDVector3Int(x + translate.X, y + translate.Y, z + translate.Z));
						// Only cells whose type shares a bit with TargetMask are watched.
						if ((cell.cellType & TargetMask) != 0)
						{
							watchList[watchCount++] = cell;
						}
					}
				}
			}
		}

		public override void Hide()
		{
			base.Hide();
			
			if (game.processHost.Processables.Contains(this))
			{
				game.processHost.Remove(this);
			}
		}
		
		public override bool Process(long now)
		{
			for (int i = 0; i < watchCount; i++)
			{
				// If a watched cell changed type or began melting inert, the blocker hides and
				// returns true before base processing runs.
				if (watchList[i].cellType != (int)CellTypes.Circuit || watchList[i].cellState == (int)CircuitStates.MeltingInert)
				{
					Hide();
					return true;
				}
			}
			
			if (base.Process(now) || terminated)
			{
				return true;
			}
			
			return false;
		}
	}
	
	public class CellJuice : GDStateBall
	{
		public SEFunctionAccelDecelComplex pulseFunction;
		public SETweenerAlpha pulseAlphaTweener;
		public SEPauser syncPause;
			
		public CellJuice(GDGame _game, Int32[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _cells, _parentModel, _parentView)
		{
		}
		
		public CellJuice(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _model, _parentModel, _parentView)
		{
		}
		
		protected override void Initialize(GDBrushModelDynamic _parentModel)
		{
			base.Initialize(_parentModel);
			
			// The duration of 1 is only a placeholder; Show overwrites it before each appearance.
			syncPause = new SEPauser(1);
			
			script = new SEProcess();
			script.Add(syncPause);
			
			// coeff appears in both the numerator and the denominator, so Pivot works out to
			// 2/7.5, about 0.267.
			float coeff = 180f / 6.4f;
			
			pulseFunction = new SEFunctionAccelDecelComplex();
			pulseFunction.A = 28.125f;
			pulseFunction.Pivot = (2f * coeff) / (7.5f * coeff);
			pulseFunction.Sign = -0.1f;
			// Ten cycles over 7500 ms gives 750 ms per cycle, the same period that Show aligns the
			// start to.
			pulseFunction.Cycles = 10f;
			pulseAlphaTweener = new SETweenerAlpha(view);
			pulseAlphaTweener.Duration = 7500;
			pulseAlphaTweener.Function = pulseFunction;
			script.Add(pulseAlphaTweener);
			
			// Sends TimeToDie to this ball once the pulse is over, which triggers the shared
			// undo-and-hide handler.
			script.Add(new SEMessageSender(this, "TimeToDie"));
		}
		
		public override void Show()
		{
			// IEEERemainder returns a value between -375 and 375, not 0 to 749. At 1000 ms:
			// 1000/750 rounds to 1, leaving a remainder of 250 and a wait of 500, which ends at
			// 1500. At 1400 ms: the quotient rounds to 2, leaving -100 and a wait of 850, which
			// ends at 2250. Either way the pause ends on a multiple of 750 ms.
			int time = (int)Math.IEEERemainder(SECore.stopwatch.ElapsedMilliseconds, 7500 / 10);
			int wait = (int)((7500 / 10) - time);
			syncPause.duration = wait;
			
			base.Show();
			
			if (!game.processHost.Processables.Contains(this))
			{
				game.processHost.Add(this);
			}
		}
		
		public override void Hide()
		{
			base.Hide();
			
			if (game.processHost.Processables.Contains(this))
			{
				game.processHost.Remove(this);
			}
		}
		
		public override bool Process(long now)
		{
			if (base.Process(now) || terminated)
			{
				return true;
			}
			
			return false;
		}
	}
	
	public class CellCircuitBurn : GDStateBall
	{
		protected GDCell[] watchList;
		protected int watchCount;
		/// <summary>
		/// Lifetime in milliseconds, counted from the last Show.
		/// </summary>
		int duration = 15000;
		long burnStartTime;
			
		public CellCircuitBurn(GDGame _game, Int32[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _cells, _parentModel, _parentView)
		{
		}
		
		public CellCircuitBurn(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _model, _parentModel, _parentView)
		{
		}
		
		protected override void Initialize(GDBrushModelDynamic _parentModel)
		{
			base.Initialize(_parentModel);
			watchList = new GDCell[model.BrushData.lengthX * model.BrushData.lengthY * model.BrushData.lengthZ];
		}
		
		public override void Show()
		{
			base.Show();
			
			// Restarted on every Show, so showing the ball again resets its burn time.
			burnStartTime = SECore.now;
			
			if (!game.processHost.Processables.Contains(this))
			{
				game.processHost.Add(this);
			}
			
			watchCount = 0;
			GDVector3Int translate = new GDVector3Int(((GDBrushMover)collider).Position) - model.BrushData.Center;
			for (int x = 0; x < model.BrushData.lengthX; x++)
			{
				for (int y = 0; y < model.BrushData.lengthY; y++)
				{
					for (int z = 0; z < model.BrushData.lengthZ; z++)
					{
						GDCell cell = parentModel.CellAt(new GDVector3Int(x + translate.X, y + translate.Y, z + translate.Z));
						if ((cell.cellType & TargetMask) != 0)
						{
							watchList[watchCount++] = cell;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Left empty because the burn drives its own timing and flicker in Process rather than
		/// through a script.
		/// </summary>
		public override void RunScript()
		{
			// Do nothing;
		}
		
		public override void RemoveScript()
		{
			// Do nothing;
		}
		
		public override void Hide()
		{
			base.Hide();
			
			if (game.processHost.Processables.Contains(this))
			{
				game.processHost.Remove(this);
			}
		}
		
		public override bool Process(long now)
		{
			// Measured with SECore.now, the same clock that set burnStartTime in Show.
			int timeAlive = (int)(SECore.now - burnStartTime);
			if (timeAlive > duration)
			{
				// Once past the duration, the burn restores the state it changed and stops.
				UndoState();
				Hide();
				return true;
			}
			else if (timeAlive > 100)
			{
				// min falls linearly from 192 just after Show to 64 at 15000 ms. At 7500 ms it is
				// 128*0.5+64 = 128, so alpha becomes 64 plus GDUtils.Random(128). The flicker is
				// skipped for the first 100 ms.
				int min = (int)(128f * ((float)(duration - timeAlive) / (float)duration)) + 64;
				view.Alpha = 64 + GDUtils.Random(min);
			}
			
			for (int i = 0; i < watchCount; i++)
			{
				if (watchList[i].cellType != (int)CellTypes.Circuit || watchList[i].cellState == (int)CircuitStates.MeltingInert)
				{
					Hide();
					return true;
				}
			}
			
			if (base.Process(now) || terminated)
			{
				return true;
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// WaitingForPulse means the spike is charging; Pulsing means the glow pulse tweener is
	/// running.
	/// </summary>
	public enum CellCircuitSpikeState
	{
		WaitingForPulse = 0,
		Pulsing = 1
	}
	
	public class CellCircuitSpike : GDStateBall
	{
		/// <summary>
		/// Kept between 0 and 255 in practice and copied directly into the glow light's alpha.
		/// </summary>
		protected float energyLevel;
		public CellCircuitSpikeState state;
		public SETweenerAlpha spawnAlphaTweener;
		
		public SEFunctionCosine pulseFunction;
		public SETweenerAlpha pulseAlphaTweener;
		
		public SEProcess fadeOutScript;
		
		protected GDCell[] watchList;
		protected int watchCount;
		
		protected GDLight lightFlash;
		public GDLight lightGlow;
		
		public float EnergyLevel
		{
			get
			{
				return energyLevel;
			}
			set
			{
				energyLevel = value;
				// Any value above 250 snaps to 255, switches the spike to Pulsing and starts the
				// glow pulse. Because Process only charges while waiting, the pulse starts once
				// per charge.
				if (energyLevel > 250)
				{
					energyLevel = 255;
					state = CellCircuitSpikeState.Pulsing;
					game.processHost.Add(pulseAlphaTweener);
				}
				lightGlow.view.Alpha = (int)energyLevel;
			}
		}
		
		protected string hatchMessage = "SpikeHatched";
		protected string destroyedMessage = "SpikeDestroyed";
		protected static GDBrushData lightFlashData = GDUtils.GetLightBallData(5, unchecked((int)0xffff0000), 0.8f);
		protected static GDBrushData lightGlowData = GDUtils.GetLightBallData(5, unchecked((int)0x80ff8080), 0.3f);
		
		/// <summary>
		/// Stopwatch time of the last waiting-state frame, so each charge step covers only the time
		/// since the previous frame.
		/// </summary>
		protected long chargeLastTime;

		public float chargeCoeff = 26f;
		
		public CellCircuitSpike(GDGame _game, Int32[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _cells, _parentModel, _parentView)
		{
		}
		
		public CellCircuitSpike(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _model, _parentModel, _parentView)
		{
		}
		
		public String HatchMessage
		{
			get { return hatchMessage; }
			set { hatchMessage = value; }
		}
		
		public String DestroyedMessage
		{
			get { return destroyedMessage; }
			set { destroyedMessage = value; }
		}
		
		protected override void Initialize(GDBrushModelDynamic _parentModel)
		{
			base.Initialize(_parentModel);
			
			((GDBrushMover)collider).BrushModel.OrientationEnabled = true;
			collider.CollisionMask = 0;
			DoneMessage = "SpikeDone";
			collider.CollideMessage = "SpikeCollided";
			
			watchList = new GDCell[model.BrushData.lengthX * model.BrushData.lengthY * model.BrushData.lengthZ];
			view.RenderOperation = GDRenderOperation.Average;
			
			// Centers x and y and puts the anchor on the last z layer. Math.Round rounds halves to
			// even, so lengthX 5 gives round(2.5) - 1 = 1, and lengthX 6 gives 2.
			model.BrushData.Center = new GDVector3Int((int)Math.Round(model.BrushData.lengthX / 2f) - 1, (int)Math.Round(model.BrushData.lengthY / 2f) - 1, model.BrushData.lengthZ - 1);
			lightFlash = new GDLight(GDUtils.game, new GDBrushModel(lightFlashData), GDUtils.game.gameReactor.view);
			lightFlash.view.Layer = (int)ViewFloors.Over;
			lightFlash.alphaTweener.Duration = 2000;
			lightGlow = new GDLight(GDUtils.game, new GDBrushModel(lightGlowData), GDUtils.game.gameReactor.view);
			lightGlow.model.BrushData.fastCells[2][2][2].voxel.color = unchecked((int)0x80ff8080);
			lightGlow.view.Layer = (int)ViewFloors.Cell;
			lightGlow.view.RenderOperation = GDRenderOperation.Average;
			
			spawnAlphaTweener = new SETweenerAlpha(view, 2000, 0f, 1f);
			
			pulseFunction = new SEFunctionCosine();
			pulseFunction.Cycles = 6f;
			pulseAlphaTweener = new SETweenerAlpha(lightGlow.view);
			pulseAlphaTweener.Duration = 10000;
			pulseAlphaTweener.Function = pulseFunction;
			// Lets MessageReceived see the pulse's done event, which completes the hatch cycle.
			pulseAlphaTweener.Listeners.Add(this);
			
			fadeOutScript = new SEProcess();
			fadeOutScript.Processor = new SEProcessSynchronizerStatic();
			// Both tweeners fade from 1 to 0 over 10000 ms. Their shared "FadeOutDone" message
			// makes MessageReceived hide the spike.
			fadeOutScript.Add(new SETweenerAlpha(lightGlow.view, 10000, 1, 0));
			fadeOutScript.Add(new SETweenerAlpha(view, 10000, 1, 0));
			fadeOutScript.Listeners.Add(this);
			fadeOutScript.DoneMessage = "FadeOutDone";
		}
		
		public override void Show()
		{
			base.Show();
			
			// The spike drives itself through Process, so any script registered by base.Show is
			// taken back out of the host.
			if (game.processHost.Processables.Contains(script))
			{
				game.processHost.Remove(script);
			}
			
			if (!game.processHost.Processables.Contains(this))
			{
				game.processHost.Add(this);
			}
			
			// Written to the field rather than the property so that the reset neither starts a
			// pulse nor touches the glow, which is cleared just below.
			energyLevel = 0;
			state = CellCircuitSpikeState.WaitingForPulse;
			
			view.Alpha = 0;
			game.processHost.Add(spawnAlphaTweener);
			
			lightFlash.model.Position = ((GDBrushMover)collider).Position;
			// The glow sits 4 units along the brush's first orientation axis from the spike's
			// position.
			lightGlow.model.Position = ((GDBrushMover)collider).Position + (((GDBrushMover)collider).BrushModel.Orientation[0] * 4);
			
			lightGlow.view.Alpha = 0;
			lightGlow.Show();
			
			watchCount = 0;
			GDVector3Int translate = new GDVector3Int(((GDBrushMover)collider).Position) - model.BrushData.Center;
			for (int x = 0; x < model.BrushData.lengthX; x++)
			{
				for (int y = 0; y < model.BrushData.lengthY; y++)
				{
					for (int z = 0; z < model.BrushData.lengthZ; z++)
					{
						GDCell cell = parentModel.CellAt(new GDVector3Int(x + translate.X, y + translate.Y, z + translate.Z));
						if ((cell.cellType & TargetMask) != 0)
						{
							watchList[watchCount++] = cell;
						}
					}
				}
			}
		}

		public override void Hide()
		{
			base.Hide();
			
			lightFlash.Hide();
			lightGlow.Hide();
			// Ends the spawn fade, then pulls every process the spike may have registered out of
			// the host, so none keeps running after it hides.
			spawnAlphaTweener.End();
			
			if (game.processHost.Processables.Contains(this))
			{
				game.processHost.Remove(this);
			}
			
			if (game.processHost.Processables.Contains(fadeOutScript))
			{
				game.processHost.Remove(fadeOutScript);
			}
			
			if (game.processHost.Processables.Contains(pulseAlphaTweener))
			{
				game.processHost.Remove(pulseAlphaTweener);
			}
		}
		
		public override bool Process(long now)
		{
			if (terminated)
			{
				return true;
			}
			
			for (int i = 0; i < watchCount; i++)
			{
				if (watchList[i].cellType != (int)CellTypes.Circuit || watchList[i].cellState == (int)CircuitStates.MeltingInert)
				{
					// Unlike the other balls, the spike reports its destruction with
					// destroyedMessage before hiding.
					this.SendMessage(destroyedMessage);
					Hide();
					return true;
				}
			}
			
			if (state == CellCircuitSpikeState.WaitingForPulse)
			{
				bool hit = false;
				
				for (int i = 0; i < watchCount; i++)
				{
					if (watchList[i].cellType == (int)CellTypes.Circuit && watchList[i].cellState == (int)CircuitStates.Fading)
					{
						// Reads the top byte of the voxel colour (0 to 255). Only fading circuit
						// cells with a value above 220 count as a hit.
						int brightness = (int)(((uint)watchList[i].voxel.color & 0xff000000) >> 24);
						if (brightness > 220)
						{
							hit = true;
						}
					}
				}
				
				if (hit)
				{
					if (!game.processHost.Processables.Contains(lightFlash.flashScript))
					{
						lightFlash.Flash();
					}
					
					// Capped at 46 ms below, so a long stall between frames cannot grant a large
					// jump in energy.
					float chargeElapsed = SECore.stopwatch.ElapsedMilliseconds - chargeLastTime;
					
					float coeff = 1;
					
					// Slow updates scale the charge down. For example, an updateTime of 100 gives
					// coeff 0.5, while anything at or below 50 leaves it at 1.
					if (game.updateTime > 0)
					{
						if (game.updateTime > 50)
						{
							coeff = 50f / game.updateTime;
						}
					}
					
					if (chargeElapsed > 46)
					{
						chargeElapsed = 46;
					}
					
					// Charge is added only when GDUtils.Random() is below 66. With 20 ms elapsed,
					// a spikeChargeCoeff of 26 and coeff 1, one step adds 0.02*26 = 0.52.
					if (GDUtils.Random() < 66)
					{
						EnergyLevel += (float)((chargeElapsed / 1000f) * ((Cell)game).spikeChargeCoeff * coeff);
					}
					// Updated even when the random check fails, so the time from a skipped frame
					// is not carried over.
					chargeLastTime = SECore.stopwatch.ElapsedMilliseconds;
					
					// Returning false here skips base processing for the whole time the spike is
					// charging.
					return false;
				}
				else
				{
					// Frames without a hit only move the timestamp forward, so time spent unlit
					// never turns into charge later.
					chargeLastTime = SECore.stopwatch.ElapsedMilliseconds;
				}
			}
			
			if (base.Process(now))
			{
				return true;
			}
			
			return false;
		}

		public override void MessageReceived(SEMessage message)
		{
			base.MessageReceived(message);
			if (message.from == pulseAlphaTweener)
			{
				if (message.name == pulseAlphaTweener.DoneEvent)
				{
					// Setting the property to 0 also clears the glow's alpha before the hatch
					// message is sent.
					state = CellCircuitSpikeState.WaitingForPulse;
					EnergyLevel = 0f;
					this.SendMessage(hatchMessage);
				}
			}
			if (message.from == fadeOutScript)
			{
				if (message.name == fadeOutScript.DoneMessage)
				{
					Hide();
				}
			}
		}
	}
		
	public enum CellSaveLoadState
	{
		Idle,
		InformingPlayer,
		WaitingToSave,
		WaitingToLoad,
		WaitingToStartNewGame
	}
	
	public enum CellMusicState
	{
		NotStarted = 0,
		WaitingForStart,
		WaitingForJump,
		Playing
	}
}
