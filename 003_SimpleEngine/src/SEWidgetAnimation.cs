/*
 * Drives fade and flash effects on one widget, which by default is a box covering the whole
 * viewport. Initialize builds reusable SEProcess scripts once, and Flash, FadeIn and FadeOut each
 * hand one of them to SECore.ProcessHost to run. The flash script tweens alpha along a bump curve,
 * then hides and ends the widget and sends DoneMessage. Both fade scripts send "Show" to the
 * widget before their tween starts. Initialize needs widget and listener already set, and both
 * constructors set them before calling it.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SimpleEngine
{
    public class SEWidgetAnimation : SEProcessable
    {
        public SEWidget widget;
        protected Color color;
        protected SpriteBatch spriteBatch;
        protected IMessageReceiver listener;
        public SETweenerAlpha alphaTweener;
        public SETweenerAlpha fadeInTweener;
        public SETweenerAlpha fadeOutTweener;
        public SEFunctionBumpBetter flashFunction;
        public SEDelegator endDelegate;
        public SEProcess flashScript;
        public SEProcess fadeInScript;
        public SEProcess fadeOutScript;

        public SEWidgetAnimation(Color _color, SpriteBatch _spriteBatch, IMessageReceiver _listener)
            : base()
        {
            color = _color;
            spriteBatch = _spriteBatch;
            listener = _listener;

            // The box covers the viewport size at construction time and sits at layer -1000. Here
            // the listener also gets the widget's messages, which the second constructor does not
            // arrange.
            widget = new SEWidgetBox(spriteBatch, SECore.texture);
            widget.Layer = -1000;
            widget.Extent = new Rectangle(0, 0, SECore.Device.Viewport.Width, SECore.Device.Viewport.Height);
            widget.Color = color;

            widget.Listeners.Add(listener);
            Initialize();
        }
        public SEWidgetAnimation(Color _color, SpriteBatch _spriteBatch, IMessageReceiver _listener, SEWidget _widget)
            : base()
        {
            color = _color;
            spriteBatch = _spriteBatch;
            listener = _listener;

            widget = _widget;

            Initialize();
        }

        public virtual void Initialize()
        {
            alphaTweener = new SETweenerAlpha(widget);
            alphaTweener.Duration = 500;
            flashFunction = new SEFunctionBumpBetter();
            flashFunction.Coeff = .2f;
            flashFunction.Start = .4f;
            alphaTweener.Function = flashFunction;
            alphaTweener.Listeners.Add(listener);

            // Runs after the alpha tween in flashScript, so the widget is already invisible and
            // ended when DoneMessage goes out.
            endDelegate = new SEDelegator(delegate(Object o) { widget.Alpha = 0; widget.End(); SendMessage(DoneMessage); });

            flashScript = new SEProcess();
            flashScript.Add(alphaTweener);
            flashScript.Add(endDelegate);


            fadeInTweener = new SETweenerAlpha(widget, 1000, 0, 1);
            fadeInScript = new SEProcess();
            fadeInScript.Add(new SEMessageSender(widget, "Show"));
            fadeInScript.Add(fadeInTweener);

            // Built the same way as the fade-in script, except that the last two tweener arguments
            // are swapped.
            fadeOutTweener = new SETweenerAlpha(widget, 1000, 1, 0);
            fadeOutScript = new SEProcess();
            fadeOutScript.Add(new SEMessageSender(widget, "Show"));
            fadeOutScript.Add(fadeOutTweener);

            this.Type = 1;
            alphaTweener.Type = 1;
            fadeOutTweener.Type = 1;
            fadeInScript.Type = 1;
            fadeOutScript.Type = 1;
            flashScript.Type = 1;

        }

        public void Flash()
        {
            // The bump function is assigned again on every call, so any function set on
            // alphaTweener elsewhere is replaced before the flash starts.
            alphaTweener.Function = flashFunction;
            
            widget.Start();
            SECore.ProcessHost.Add(flashScript);
        }
        public void FadeIn()
        {
            SECore.ProcessHost.Add(fadeInScript);
        }
        public void FadeOut()
        {
            SECore.ProcessHost.Add(fadeOutScript);
        }
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                widget.Color = value;
            }
        }
    }
}
