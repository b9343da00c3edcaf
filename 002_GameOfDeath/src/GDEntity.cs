/*
 * Bundles a brush model with its view and, in subclasses, a process object (mover, collider,
 * reactor or streaker), all created through GDGame. Show registers every part with the game and
 * its processHost, and Hide unregisters them again. Each base class first builds the model, either
 * from a cell array or by reusing an existing model. It then builds either a standalone view on
 * game.Device or a child of a given parent view. Subclasses create their extra part in Initialize
 * after that base constructor has set the model. Colliders listen to their own collider's messages
 * and hide themselves when it reports it is done. The streaker variant adds a timer that ends it
 * after a set duration.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using SimpleEngine;

namespace GameOfDeath {
	public class GDEntity : SEProcessable {
		public GDGame game;
		public GDBrushView view;
		public GDBrushModel model;

		public GDEntity(GDGame _game, int[,,] _cells) {
			game = _game;
			model = game.CreateBrushModel(_cells);
			view = game.CreateBrushView(model, game.Device);
		}

		public GDEntity(GDGame _game, int[,,] _cells, GDBrushView _parentView) {
			game = _game;
			model = game.CreateBrushModel(_cells);
			view = game.CreateChildView(model, _parentView);
		}

		public GDEntity(GDGame _game, GDBrushModel _model) {
			game = _game;
			model = _model;
			view = game.CreateBrushView(model, game.Device);
		}

		public GDEntity(GDGame _game, GDBrushModel _model, GDBrushView _parentView) {
			game = _game;
			model = _model;
			view = game.CreateChildView(model, _parentView);
		}

		public virtual void Show() {
			game.AddBrushModel(model);
			game.AddBrushView(view);
		}
		public virtual void Hide() {
			game.RemoveBrushModel(model);
			game.RemoveBrushView(view);
		}
	}


	/// <summary>
	/// Stands apart from GDEntity: it always uses a dynamic model and a standalone view, plus a
	/// reactor built with the given thread count.
	/// </summary>
	public class GDReactorDynamic : SEProcessable {
		public GDGame game;
		public GDBrushView view;
		public GDBrushModelDynamic model;
		public GDBrushReactor reactor;

		public GDReactorDynamic(GDGame _game, int[,,] _cells, int threads) {
			game = _game;
			model = game.CreateBrushModelDynamic(_cells);
			view = game.CreateBrushView(model, game.Device);
			reactor = game.CreateBrushReactor(model, threads);
		}

		public virtual void Show() {
			game.AddBrushModel(model);
			game.AddBrushView(view);
			game.AddBrushReactor(reactor);
		}
		public virtual void Hide() {
			game.RemoveBrushModel(model);
			game.RemoveBrushView(view);
			game.RemoveBrushReactor(reactor);
		}
	}



	public class GDMover : GDEntity {
		public GDBrushMover mover;
		
		public GDMover(GDGame _game, int[,,] _cells)
			: base(_game, _cells) {
			Initialize();
		}

		public GDMover(GDGame _game, int[,,] _cells, GDBrushView _parentView)
			: base(_game, _cells, _parentView) {
			Initialize();
		}

		public GDMover(GDGame _game, GDBrushModel _model)
			: base(_game, _model) {
			Initialize();
		}

		public GDMover(GDGame _game, GDBrushModel _model, GDBrushView _parentView)
			: base(_game, _model, _parentView) {
			Initialize();
		}

		/// <summary>
		/// Runs after the base constructor, so model is already set when the mover is created from
		/// it.
		/// </summary>
		private void Initialize() {
			mover = game.CreateBrushMover(model);
		}

		public override void Show() {
			base.Show();
			// The mover is added to the process host only after the model and view are registered.
			game.processHost.Add(mover);
		}
		public override void Hide() {
			base.Hide();
			game.processHost.Remove(mover);
		}
	}




	public class GDCollider : GDEntity, IMessageReceiver {
		public GDBrushCollider collider;
		public GDBrushModelDynamic parentModel;
		/// <summary>
		/// Initialize does not assign collider.AutoTerminate, so the two are only linked once
		/// AutoRemove is set.
		/// </summary>
		protected bool autoRemove = true;

		public GDCollider(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel)
			: base(_game, _cells) {
			Initialize(_parentModel);
		}

		public GDCollider(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _cells, _parentView) {
			Initialize(_parentModel);
		}

		public GDCollider(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel)
			: base(_game, _model) {
			Initialize(_parentModel);
		}

		public GDCollider(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _model, _parentView) {
			Initialize(_parentModel);
		}

		/// <summary>
		/// This is called from GDCollider's constructors, so an override runs before a subclass's
		/// constructor body.
		/// </summary>
		protected virtual void Initialize(GDBrushModelDynamic _parentModel) {
			parentModel = _parentModel;
			collider = game.CreateBrushCollider(model, parentModel);
			// Registers this entity as a listener, which routes the collider's messages to
			// MessageReceived.
			collider.Listeners.Add(this);
		}

		public virtual bool AutoRemove {
			get { return autoRemove; }
			set {
				autoRemove = value;
				collider.AutoTerminate = value;
			}
		}

		public override void MessageReceived(SEMessage message) {
			// Hides only for the done message sent by this entity's own collider, and only while
			// autoRemove is true.
			if(autoRemove && message.name == collider.DoneMessage && message.from == collider) {
				Hide();
			}
		}

		public override void Show() {
			base.Show();
			game.processHost.Add(collider);
		}
		public override void Hide() {
			base.Hide();
			game.processHost.Remove(collider);
		}
	}



	public class GDColliderStreaker : GDCollider {
		public GDBrushStreaker streaker;
		protected SEProcess timerScript;
		/// <summary>
		/// Field initializers run before the base constructor, so timer already exists when the
		/// overridden Initialize adds it to timerScript.
		/// </summary>
		public SEPauser timer = new SEPauser(0);

		public GDColliderStreaker(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel)
			: base(_game, _cells, _parentModel) {
		}

		public GDColliderStreaker(GDGame _game, int[,,] _cells, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _cells, _parentModel, _parentView) {
		}

		public GDColliderStreaker(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel)
			: base(_game, _model, _parentModel) {
		}

		public GDColliderStreaker(GDGame _game, GDBrushModel _model, GDBrushModelDynamic _parentModel, GDBrushView _parentView)
			: base(_game, _model, _parentModel, _parentView) {
		}

		protected override void Initialize(GDBrushModelDynamic _parentModel) {
			base.Initialize(_parentModel);
			streaker = new GDBrushStreaker(model, _parentModel);
			timerScript = new SEProcess();
			timerScript.Add(timer);
			// The script waits out the timer, then sends "TimeToDie" back to this entity.
			timerScript.Add(new SEMessageSender(this, "TimeToDie"));
		}

		public override void Show() {
			base.Show();
			game.processHost.Add(streaker);
			// With the default duration of 0, the timer script is never started, and the entity
			// lives until its collider ends it.
			if(timer.duration > 0) game.processHost.Add(timerScript);
		}
		public override void Hide() {
			base.Hide();
			game.processHost.Remove(streaker);
		}

		public override void MessageReceived(SEMessage message) {
			// This check is separate from the chain below, so an out-of-world message also reaches
			// the base handler.
			if(streaker.ShouldStreakToEdge && message.name == collider.OutOfWorldMessage) {
				streaker.StreakToEdge();
			}
			// Ends the entity through Hide whatever the value of autoRemove, after a final
			// streaker.Process.
			if(message.name == "TimeToDie") {
				streaker.Process();
				Hide();
			}
			else if(message.name == collider.CollideMessage) {
				streaker.Process();
				base.MessageReceived(message);
			}
			else {
				base.MessageReceived(message);
			}
		}
	}


}
