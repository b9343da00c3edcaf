/*
 * Turns a brush view into a light that appears only while its alpha is tweened. It is built from
 * generated light-ball cells or from a given model, and it always sits under a parent view. Flash
 * and Pulse differ only in the curve they give the tweener, and both run the same script. The
 * script tweens alpha, then removes the view, zeroes its alpha and sends DoneMessage.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using SimpleEngine;

namespace GameOfDeath {
	public class GDLight : GDEntity {
		public SETweenerAlpha alphaTweener;
		public SEFunctionFloat flashFunction;
		public SEFunctionFloat pulseFunction;
		public SEDelegator endDelegate;
		
		public SEProcess flashScript;
		public SEProcess pulseScript;

		public GDLight(GDGame _game, GDBrushView _parentView, int _diameter, int _color, float _brightness)
			: base(_game, GDUtils.GetLightBallCells(_diameter, _color, _brightness), _parentView) {
			Initialize();
		}

		public GDLight(GDGame _game, GDBrushModel _model, GDBrushView _parentView)
			: base(_game, _model, _parentView) {
			Initialize();
		}

		public void Initialize() {
			// Keeps the light out of the game's view list until Flash or Pulse adds it back.
			game.RemoveBrushView(view);

			model.Position = new Vector3(0,0,0);
			view.RenderOperation = GDRenderOperation.Light;

			alphaTweener = new SETweenerAlpha(view);
			alphaTweener.Duration = 500;
			flashFunction = new SEFunctionBump();
			flashFunction.Start = 0.5f;
			pulseFunction = new SEFunctionSine();
			alphaTweener.Function = flashFunction;

			// The game receives the tweener's messages.
			alphaTweener.Listeners.Add(game);

			endDelegate = new SEDelegator(delegate(object o) {
				game.RemoveBrushView(view);
				view.Alpha = 0;
				SendMessage(DoneMessage);
			});

			flashScript = new SEProcess();
			flashScript.Add(alphaTweener);
			flashScript.Add(endDelegate);
		}

		public void Flash() {
			alphaTweener.Function = flashFunction;
			// The Contains check avoids adding the view twice when a flash is started while it is
			// already shown.
			if(!game.brushViews.Contains(view)) game.AddBrushView(view);
			game.processHost.Add(flashScript);
		}

		public void Pulse() {
			alphaTweener.Function = pulseFunction;
			if(!game.brushViews.Contains(view)) game.AddBrushView(view);
			game.processHost.Add(flashScript);
		}

	}
}
