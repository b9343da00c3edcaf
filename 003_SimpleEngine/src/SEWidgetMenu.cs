/*
 * A keyboard and gamepad menu of named text items laid out inside a rectangle, with an optional
 * label above it. Item names and their text widgets live in two dictionaries keyed by the same
 * integers, and activeItem indexes both. Changes to color, alpha, font, activity, extent or
 * selection rerun CalculateLayout, which spreads the items across the extent and paints the active
 * one in highlightColor. HandleInput moves the selection with wraparound, and on Enter or A it
 * sends "UIChoose" followed by the active item's name.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace SimpleEngine
{
    public class SEWidgetMenu : SEWidget
    {
        public int activeItem;
        /// <summary>
        /// Add uses the current count as each new key, so keys run from 0 to Count - 1 with no
        /// gaps.
        /// </summary>
        public Dictionary<int, String> menuItemNames = new Dictionary<int, string>();
        public Dictionary< int, SEWidgetText> menuItemWidgets = new Dictionary<int,SEWidgetText>();
        public int inputCooldown = 300;
        protected long lastInput;
        protected SEWidgetOrientation orientation;
        protected Rectangle extent = new Rectangle(100, 100, 200, 200);
        protected Vector2 center = new Vector2(200, 200);
        protected Boolean centerUsed;
        protected Color highlightColor = Color.Red;
        public SpriteFont font;
        private SEWidgetText labelWidget;
        public int ActiveItem
        {
            get
            {
                return activeItem;
            }
            set
            {
                // Out-of-range values are ignored and leave the selection unchanged.
                if (value >= 0 && value < menuItemNames.Count)
                {
                    activeItem = value;
                    CalculateLayout();
                }
            }
        }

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
        public override Color Color
        {
            set
            {
                base.Color = value;
                CalculateLayout();
            }
        }
        public override int Alpha
        {
            set
            {
                base.Alpha = value;
                // The highlight and label alphas follow the widget alpha, so a fade reaches every
                // drawn part of the menu.
                highlightColor.A = (byte)value;
                if (labelWidget != null)
                {
                    labelWidget.Alpha = value;
                }
                CalculateLayout();
            }
        }

        public Color HighlightColor
        {
            get
            {
                return highlightColor;
            }
            set
            {
                highlightColor = value;
                CalculateLayout();
            }
        }

        public SpriteFont Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
                CalculateLayout();
            }
        }

        public virtual string Label
        {
            set
            {
                if (labelWidget == null)
                {
                    // The label is created on first use with the current font, and later calls
                    // only update it.
                    labelWidget = new SEWidgetText(batch, font);
                }
                labelWidget.Color = color;
                labelWidget.Alpha = Alpha;
                labelWidget.Layer = Layer;
                labelWidget.Type = type;
                labelWidget.Text = value;
                Vector2 size = font.MeasureString(value);
                // The label is centered over the extent and placed 130 pixels above its top.
                // Example: an extent of (100, 100, 200, 200) and a label 80 wide give the position
                // (160, -30).
                labelWidget.Position = new Vector3(extent.X + (extent.Width / 2) - size.X / 2.0f, extent.Y - 130, 0);

            }
        }

        public override Boolean Active
        {
            set
            {
                base.Active = value;
                CalculateLayout();
            }
        }

        public SEWidgetMenu(SpriteBatch _batch, SpriteFont _font)
            : base(_batch)
        {
            font = _font;
        }

        public virtual void Add(String itemName)
        {
            // A name that is already present is ignored, so each name appears only once.
            int itemNums = menuItemNames.Count;
            if (!menuItemNames.ContainsValue(itemName))
            {
                SEWidgetText newWidget = new SEWidgetText(batch, font);
                newWidget.Text = itemName;
                newWidget.Color = color;
                newWidget.Listeners.Add(this);
                menuItemNames.Add(itemNums, itemName);
                menuItemWidgets.Add(itemNums, newWidget);
                CalculateLayout();
            }
        }

        public virtual void CalculateLayout()
        {
            // With zero or one item, nothing is placed or highlighted, so a lone item keeps the
            // position it was created with. This early return also keeps count - 1 below from
            // being zero.
            if (menuItemNames.Count <= 1)
            {
                return;
            }
            int width = extent.Width;
            int height = extent.Height;
            int centerX = extent.X + (extent.Width / 2);
            int centerY = extent.Y + (extent.Height / 2);
            int itemX, itemY, gap;

            int count = menuItemNames.Count;
            // Only the first item's height is used to place the whole row vertically.
            SEWidgetText item = (SEWidgetText)menuItemWidgets[0];
            Vector2 tempSize = font.MeasureString(item.Text);
            if (labelWidget != null)
            {
                Vector2 labelSize = font.MeasureString(labelWidget.Text);
                labelWidget.Position = new Vector3(extent.X + (extent.Width / 2) - labelSize.X / 2.0f, extent.Y - 130, 0);
            }
            // Only the horizontal orientation places items; in any other orientation the items
            // keep their positions and only the active one is recolored.
            switch (orientation)
            {
                case SEWidgetOrientation.Horizontal:
                    {
                        itemY = centerY - ((int)tempSize.Y / 2);
                        int totalSize = 0;
                        foreach (SEWidgetText itemWidget in menuItemWidgets.Values)
                        {
                            totalSize += (int)font.MeasureString(itemWidget.Text).X;
                        }
                        // Spreads the leftover width evenly between items, so the first starts at
                        // the left edge and the last ends at the right edge. Example: extent x
                        // 100, width 200, and three items 40, 60 and 40 wide give a gap of (200 -
                        // 140) / 2 = 30. The items then sit at x 100, 170 and 260, and the last
                        // ends at 300. If the items are wider than the extent, the gap goes
                        // negative and they overlap.
                        gap = (width - totalSize) / (count - 1);
                        
                        itemX = Extent.X;
                        foreach (SEWidgetText itemWidget in menuItemWidgets.Values)
                        {
                            itemWidget.Position = new Vector3(itemX, itemY, 0);
                            // Every item is reset to the base color here, and the active item is
                            // repainted in the highlight color just after the loop.
                            itemWidget.Color = color;
                            itemX += (int)(font.MeasureString(itemWidget.Text).X + gap);
                        }
                        break;
                    }
            }
            SEWidgetText activeWidget = (SEWidgetText)menuItemWidgets[activeItem];
            activeWidget.Color = highlightColor;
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

        public override void HandleInput(GameTime gameTime)
        {

            if (!active)
            {
                return;
            }
            GamePadState padState = GamePad.GetState(player);
            KeyboardState keyboardState = Keyboard.GetState();
            // lastInput returns to 0 only when no watched key, button or stick direction is held.
            // A new press therefore acts at once, and only input that stays held waits for
            // inputCooldown.
            if (!keyboardState.IsKeyDown(Keys.Enter))
            {
                if (padState.Buttons.A != ButtonState.Pressed 
                    && !keyboardState.IsKeyDown(Keys.Left) 
                    && !keyboardState.IsKeyDown(Keys.Up))
                {
                    if (padState.DPad.Left != ButtonState.Pressed)
                    {
                        if (padState.DPad.Right != ButtonState.Pressed)
                        {
                            if (padState.DPad.Up != ButtonState.Pressed)
                            {
                                if (padState.DPad.Down != ButtonState.Pressed)
                                {
                                    if (Math.Abs(padState.ThumbSticks.Left.X) < 0.4f)
                                    {
                                        if (Math.Abs(padState.ThumbSticks.Left.Y) < 0.4f 
                                            && !keyboardState.IsKeyDown(Keys.Down)
                                            && !keyboardState.IsKeyDown(Keys.Right))
                                        {
                                            lastInput = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            long current = (long)gameTime.TotalGameTime.TotalMilliseconds;
            // A held direction repeats at most once per inputCooldown, which is 300 ms by default.
            if (current - lastInput < inputCooldown)
            {
                return;
            }
            
            if (keyboardState.IsKeyDown(Keys.Enter) || padState.Buttons.A == ButtonState.Pressed)
            {
                // Blocks another choice for 3000 ms plus the cooldown while Enter or A stays held,
                // and releasing the input resets lastInput. Example: a choice at 10000 ms allows
                // the next held choice at 13300.
                lastInput = current + 3000;
                SendMessage("UIChoose");
                SendMessage(menuItemNames[activeItem]);
            }
            else if (keyboardState.IsKeyDown(Keys.Left) || padState.DPad.Left == ButtonState.Pressed || padState.ThumbSticks.Left.X < -0.5f)
            {
                SendMessage("UIMove");
                lastInput = current;
                // Left and Up step back and wrap, so with four items the selection goes from 0 to
                // 3. Right and Down step forward and wrap from 3 back to 0.
                activeItem--;
                if (activeItem < 0)
                {
                    activeItem = menuItemNames.Count - 1;
                }
                CalculateLayout();
            }
            else if (keyboardState.IsKeyDown(Keys.Right) || padState.DPad.Right == ButtonState.Pressed || padState.ThumbSticks.Left.X > 0.5f)
            {
                SendMessage("UIMove");
                lastInput = current;
                activeItem++;
                if (activeItem > menuItemNames.Count - 1)
                {
                    activeItem = 0;
                }
                CalculateLayout();
            }
            else if (keyboardState.IsKeyDown(Keys.Up) || padState.DPad.Up == ButtonState.Pressed || padState.ThumbSticks.Left.Y < -0.5f)
            {
                // Up reacts to a stick Y below -0.5 and Down to one above 0.5, the same sign
                // pattern that the X checks use for Left and Right.
                SendMessage("UIMove");
                lastInput = current;
                activeItem--;
                if (activeItem < 0)
                {
                    activeItem = menuItemNames.Count - 1;
                }
                CalculateLayout();
            }
            else if (keyboardState.IsKeyDown(Keys.Down) || padState.DPad.Down == ButtonState.Pressed || padState.ThumbSticks.Left.Y > 0.5f)
            {
                SendMessage("UIMove");
                lastInput = current;
                activeItem++;
                if (activeItem > menuItemNames.Count - 1)
                {
                    activeItem = 0;
                }
                CalculateLayout();
            }
        }

        public override void Draw()
        {
            foreach (SEWidgetText widget in menuItemWidgets.Values)
            {
                widget.Draw();
            }
            if (labelWidget != null)
            {
                labelWidget.Draw();
            }
        }

        #region pickable
        public override Rectangle Extent
        {
            get
            {
                // The pick area is the layout rectangle itself, not the combined bounds of the
                // items and the label.
                return extent;
            }
            set
            {
                extent = value;
                // Setting the extent lays the items out again. The label moves only when there are
                // at least two items, because CalculateLayout returns early otherwise.
                CalculateLayout();
            }
        }
        #endregion pickable
    }
}
