/*
 * Keeps an ordered list of child widgets without duplicates inside a rectangle. It stacks them
 * from the top in a column, draws them in order, and can build an animation that scrolls them in.
 * Children added with Add or AddText are not positioned until CalculateLayout runs, which the
 * Extent, Center and Orientation setters trigger. Text items whose text is a single space act as
 * group separators, and these groups decide when stacking restarts at the top.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SimpleEngine
{
    public class SEWidgetList : SEWidget
    {
        public int PaddingVertical = 10;
        public int PaddingHorizontal = 10;
        public int FadeTime = 2000;
        protected List<SEWidget> widgets = new List<SEWidget>();
        protected SEWidgetOrientation orientation = SEWidgetOrientation.Vertical;
        protected Rectangle extent = new Rectangle(100, 100, 200, 200);
        protected Vector2 center = new Vector2(200, 200);
        protected Boolean centerUsed;
        private SEWidget widget;

        public virtual SEWidgetOrientation Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                orientation = value;
                CalculateLayout();
            }
        }

        public virtual Vector2 Center
        {
            get
            {
                return center;
            }
            set
            {
                center = value;
                centerUsed = true;
                CalculateLayout();
            }
        }

        public SEWidgetList(SpriteBatch _batch)
            : base(_batch)
        {
        }

        public virtual void Add( SEWidget _widget)
        {
            int itemNums = widgets.Count;
            // Adding a widget that is already in the list changes nothing, and Add does not
            // recompute the layout.
            if (!widgets.Contains(_widget))
            {
                widgets.Add(_widget);
            }
        }

        public virtual void CalculateLayout()
        {
            int centerX = extent.X + (extent.Width / 2);
            int centerY = extent.Y + (extent.Height / 2);
            int itemX, itemY;

            int count = widgets.Count;
            // Only the vertical orientation places children; with any other orientation their
            // positions are left as they were.
            if (orientation == SEWidgetOrientation.Vertical)
            {
                itemY = Extent.Y + 10;
                itemX = centerX;
                // Each entry is the summed height plus padding of one group, where a group ends
                // just before a separator. The separator counts toward the group it opens, and the
                // final group gets no entry.
                List<Int32> lineHeights = new List<Int32>();
                int lineTotal = 0;
                for (int j = 0; j < widgets.Count; j++)
                {
                    SEWidgetText text = widgets[j] as SEWidgetText;
                    if (text != null && text.Text == " ")
                    {
                        lineHeights.Add(lineTotal);
                        lineTotal = 0;
                    }
                    lineTotal += widgets[j].Extent.Height + PaddingVertical;
                }
                int lineIndex = 0;
                int y = itemY;
                for (int i = 0; i < count; i++)
                {
                    widget = widgets[i];
                    widget.Position = new Vector3(itemX, y, 0);
                    y += widget.Extent.Height + PaddingVertical;
                    SEWidgetText text = widget as SEWidgetText;
                    // At each separator, the code checks whether the group this separator opens
                    // would end below the extent's bottom, counting from the current y. If it
                    // would, y goes back to the top while x stays unchanged.
                    if (text != null && text.Text == " " && lineIndex < lineHeights.Count - 1)
                    {
                        lineIndex++;
                        if (y + lineHeights[lineIndex] > extent.Y + extent.Height)
                        {
                            y = itemY;
                        }
                    }
                }
            }
        }

        public virtual SEProcess GetScrollAnimation(int startX)
        {
            SEProcess scrollProcess = new SEProcess();
            for (int i = 0; i < widgets.Count; i++)
            {
                SEWidget localWidget = widgets[i];
                // Positions are read when the animation is built, so CalculateLayout should
                // already have placed the children. Each widget slides from startX to its current
                // x while keeping the same y.
                int localY = (int)localWidget.Position.Y;
                Vector3 startPoint = new Vector3(startX, localY, 0);
                // These variables are declared inside the loop, so each delegate captures its own
                // widget and start point.
                SEDelegator setupAnimationDelegate = new SEDelegator( delegate( object o )
                {
                    localWidget.Position = startPoint;
                    localWidget.Alpha = 255;
                    localWidget.Start();
                });
                SEProcess localAnimation = localWidget.GetMoveScript(300, startPoint, new Vector3(localWidget.Position.X, localY, 0));

                // The fade runs as a separate process through ProcessHost, alongside the rest of
                // the scroll. Each item waits FadeTime and then fades out over 5000, while the
                // next item begins its slide after a 100 pause.
                SEProcess fadeAway = new SEProcess();
                ((SEProcess)fadeAway).Type = 1;
                ((SEProcess)fadeAway).Add(new SEPauser(FadeTime));
                ((SEProcess)fadeAway).Add(localWidget.GetFadeOutScript(5000));
                SEDelegator startFadeDelegate = new SEDelegator(delegate( object o )
                {
                    SECore.ProcessHost.Add(fadeAway);
                });

                scrollProcess.Add(setupAnimationDelegate);
                scrollProcess.Add(localAnimation);
                scrollProcess.Add(startFadeDelegate);
                scrollProcess.Add(new SEPauser(100));
            }
            scrollProcess.Type = 1;
            return scrollProcess;
        }

        public virtual void AddText(String text, SpriteFont font, Color color, IMessageReceiver listener)
        {
            SEWidgetText item = new SEWidgetText(batch, font);
            item.Listeners.Add(listener);
            item.Text = text;
            item.Color = color;
            // The item gets a zero center before Add, and it receives its actual place on the next
            // CalculateLayout.
            item.Center = new Vector2(0, 0);
            this.Add(item);
        }

        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);
            switch (message.name)
            {
                case "TouchTap":
                case "MouseClick":
                    break;
                case "PropertyChanged":
                    break;
            }
        }

        public override void Draw()
        {
            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].Draw();
            }
        }

        #region pickable
        public override Rectangle Extent
        {
            get
            {
                return extent;
            }
            set
            {
                extent = value;
                CalculateLayout();
            }
        }
        #endregion pickable
    }
}
