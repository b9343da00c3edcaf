/*
 * Shows a centered message with Yes and No choices below it, moves the highlight between them from
 * keyboard or gamepad, and reports a choice by sending messages. Every setter that changes color,
 * alpha or activity reruns CalculateLayout, which recomputes positions from the viewport and font
 * and recolors the active choice. HandleInput applies a cooldown to held input and sends "UIMove"
 * or "UIChoose", followed by the chosen string. An empty No text turns the dialog into a single
 * Yes button.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SimpleEngine
{
    public class SEWidgetDialogYesNo : SEWidget
    {
        public SEWidgetText MessageWidget;
        public SEWidgetText YesWidget;
        public SEWidgetText NoWidget;

        /// <summary>
        /// 0 selects Yes and 1 selects No; CalculateLayout picks the highlighted widget from this
        /// value.
        /// </summary>
        public int activeButton;
        public long lastInput;
        public SpriteFont font;

        protected Color highlightColor = Color.Red;

        public int inputCooldown = 300;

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
                // The highlight alpha follows the widget alpha, so a fade also reaches the active
                // choice.
                highlightColor.A = (byte)value;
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
                MessageWidget.Font = value;
                YesWidget.Font = value;
                NoWidget.Font = value;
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

        public SEWidgetDialogYesNo(SpriteBatch _batch, SpriteFont _font)
            : base(_batch)
        {
            // The three child widgets must exist before CalculateLayout runs, because it measures
            // and moves all of them.
            font = _font;
            MessageWidget = new SEWidgetText(batch, font);
            YesWidget = new SEWidgetText(batch, font);
            NoWidget = new SEWidgetText(batch, font);
            MessageWidget.Text = "Game Over.  Play again?";
            // HandleInput sends these same strings as the choice message.
            YesWidget.Text = SECore.Strings.Yes;
            NoWidget.Text = SECore.Strings.No;
            MessageWidget.Color = color;
            NoWidget.Color = color;
            YesWidget.Color = highlightColor;
            CalculateLayout();

            MessageWidget.Listeners.Add(this);
            YesWidget.Listeners.Add(this);
            NoWidget.Listeners.Add(this);
        }

        public virtual void CalculateLayout()
        {
            // Example with an 800x600 viewport, a 200x30 message and LineSpacing 30: gap is 60,
            // the message sits at (300, 255), both buttons sit at y 345, Yes is at x 310, and No
            // is placed so that its right edge is at 490, 10 pixels inside the message's right
            // edge.
            Vector2 size = font.MeasureString(MessageWidget.Text);
            int gap = (int)(font.LineSpacing * 2.0f);
            int messageX = SECore.Device.Viewport.Width / 2 - (int)(size.X / 2.0f);
            int messageY = (SECore.Device.Viewport.Height / 2) - ((font.LineSpacing + gap) / 2);

            int yesY = messageY + (int)size.Y + gap;
            int yesX = messageX + 10;
            int noY = yesY;
            int noX = messageX + (int)size.X - (int)(font.MeasureString(NoWidget.Text).X) - 10;
            // With no No text, the selection is forced to Yes and No is pushed far to the right.
            // Yes is then placed so that its right edge sits at the viewport's horizontal center.
            if (NoWidget.Text == "")
            {
                activeButton = 0;
                noX = 5000;
                yesX = SECore.Device.Viewport.Width / 2 - (int)(font.MeasureString(YesWidget.Text).X);
            }

            MessageWidget.Position = new Vector3(messageX, messageY, 0);
            YesWidget.Position = new Vector3(yesX, yesY, 0);
            NoWidget.Position = new Vector3(noX, noY, 0);
            MessageWidget.Color = color;
            if (activeButton == 0)
            {
                YesWidget.Color = highlightColor;
                NoWidget.Color = color;
            }
            else
            {
                YesWidget.Color = color;
                NoWidget.Color = highlightColor;
            }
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
            // lastInput is reset to 0 only when none of the watched keys, buttons or stick
            // directions are held. A fresh press therefore acts at once, and only an input that
            // stays held has to wait for the cooldown.
            if (!keyboardState.IsKeyDown(Keys.Enter))
            {
                if (padState.Buttons.A != ButtonState.Pressed && !keyboardState.IsKeyDown(Keys.Left))
                {
                    if (padState.DPad.Left != ButtonState.Pressed)
                    {
                        if (Math.Abs(padState.ThumbSticks.Left.X) < 0.4f)
                        {
                            if (padState.DPad.Right != ButtonState.Pressed && !keyboardState.IsKeyDown(Keys.Right))
                            {
                                lastInput = 0;
                            }
                        }
                    }
                }
            }

            long current = (long)gameTime.TotalGameTime.TotalMilliseconds;
            // Limits repeats while an input stays held: with the default cooldown of 300, a held
            // Left toggles the selection at most once every 300 ms.
            if (current - lastInput < inputCooldown)
            {
                return;
            }


            if (keyboardState.IsKeyDown(Keys.Enter) || padState.Buttons.A == ButtonState.Pressed)
            {
                SendMessage("UIChoose");
                // Moves lastInput 3000 ms ahead, so a held Enter or A cannot choose again until
                // 3300 ms later; releasing the input resets lastInput to 0. Example: a choice at
                // 10000 allows the next held choice at 13300.
                lastInput = current + 3000;
                if (activeButton == 0)
                {
                    SendMessage(SECore.Strings.Yes);
                }
                else
                {
                    SendMessage(SECore.Strings.No);
                }
            }
            else if (keyboardState.IsKeyDown(Keys.Left) || padState.DPad.Left == ButtonState.Pressed || padState.ThumbSticks.Left.X < -0.5f)
            {
                SendMessage("UIMove");
                lastInput = current;
                // Left always toggles the selection, but when No is empty, CalculateLayout sets
                // activeButton back to 0.
                if (activeButton == 0)
                {
                    activeButton = 1;
                }
                else
                {
                    activeButton = 0;
                }
                CalculateLayout();
            }
            else if (keyboardState.IsKeyDown(Keys.Right) || padState.DPad.Right == ButtonState.Pressed || padState.ThumbSticks.Left.X > 0.5f)
            {
                // Right does nothing when the dialog has only the Yes button.
                if (NoWidget.Text != "")
                {
                    SendMessage("UIMove");
                    lastInput = current;
                    if (activeButton == 0)
                    {
                        activeButton = 1;
                    }
                    else
                    {
                        activeButton = 0;
                    }
                    CalculateLayout();
                }
            }
        }

        public override void Draw()
        {
            MessageWidget.Draw();
            YesWidget.Draw();
            NoWidget.Draw();
        }

        #region pickable
        public override Rectangle Extent
        {
            get
            {
                // The pick area is a fixed 5000 by 5000 rectangle starting at the origin, not the
                // drawn bounds of the children.
                return new Rectangle(0, 0, 5000, 5000);
            }
        }
        #endregion pickable

    }
}
