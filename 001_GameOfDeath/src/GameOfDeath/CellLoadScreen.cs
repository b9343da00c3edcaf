/*
 * Shows the save-game load screen. It has a header message, a grid of up to 20 level thumbnails
 * laid out four per row and joined by stepped wires, and a footer with a resume-or-new-game option
 * on the left and a cancel option on the right. The constructor fixes all geometry once from the
 * screen size. Start resets to a Searching state, and DataLoaded or NoDataFound switch to the list
 * or no-data state and set lastLevel. HandleInput moves one selection index across thumbnails
 * 0..lastLevel, then the left footer option (lastLevel+1), then the right one (lastLevel+2).
 * CalculateLayout sets fade targets and footer colours, and Draw eases the drawn alphas toward
 * those targets each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SimpleEngine;

namespace GameOfDeath
{
    public class CellLoadScreen : SEWidget
    {
        /// <summary>
        /// Searching hides the left footer option and centres Cancel; ShowingList and NoData show
        /// both footer options, with the left one reading ResumeLast or NewGame.
        /// </summary>
        public enum CellLoadScreenState { Searching, ShowingList, NoData }
        private Cell game;
        #region Attributes
        //
        public SEWidgetText MessageWidget;
        public SEWidgetText YesWidget;
        public SEWidgetText NoWidget;
        //
        protected CellLoadScreenState state;
        /// <summary>
        /// Every assignment re-runs CalculateLayout, so changing State repositions the footer text
        /// at once.
        /// </summary>
        public virtual CellLoadScreenState State 
        { 
            get { return state; }
            set
            { 
                state = value;
                CalculateLayout();
            }
        }
        /// <summary>
        /// Selection index shared by thumbnails and footer: 0..lastLevel pick a level, lastLevel+1
        /// is YesWidget and lastLevel+2 is NoWidget.
        /// </summary>
        public int currentLevel;
        /// <summary>
        /// Index of the last thumbnail shown; at -1 no thumbnails are drawn and the two footer
        /// options sit at indices 0 and 1.
        /// </summary>
        protected int lastLevel = -1;
        private Texture2D[] levelThumbnails;
        private SEWidgetBox[] levelWidgets;
        public int activeButton;
        /// <summary>
        /// Game time in milliseconds of the last accepted input; it is reset to 0 whenever nothing
        /// is held, so a fresh press acts at once.
        /// </summary>
        public long lastInput;
        /// <summary>
        /// Milliseconds between repeated actions while a key, button or stick stays held.
        /// </summary>
        public int inputCooldown = 300;
        //
        private SEMessage deactivateMessage;
        //
        //
        // Base
        public override Color Color { set { base.Color = value; CalculateLayout(); } }
        /// <summary>
        /// The highlight alpha follows the screen alpha so the selected footer text fades together
        /// with the screen.
        /// </summary>
        public override int Alpha { set { base.Alpha = value; highlightColor.A = (byte)value; CalculateLayout(); } }
        public Color HighlightColor { get { return highlightColor; } set { highlightColor = value; CalculateLayout(); } }
        public SpriteFont Font { get { return font; } set { font = value; MessageWidget.Font = value; YesWidget.Font = value; NoWidget.Font = value; } }
        public override Boolean Active { set { base.Active = value; CalculateLayout(); } }
        //
        public Point safeArea;
        public float scale;
        public Rectangle drawRect;
        public Point screenCenter;
        //
        Point headerCenter;
        Point footerCenter;
        Point headerUpperLeft;
        Point headerLowerRight;
        Point footerUpperLeft;
        Point footerLowerRight;
        Color backgroundColor = Color.Red;
        //
        protected Texture2D texture;
        protected Color wireColor = Color.Red;
        /// <summary>
        /// Current and target alphas per level, for the thumbnail border (level) and for the wire
        /// leading into that thumbnail (wire); Draw moves the current values toward the targets.
        /// </summary>
        protected int[] levelAlphas;
        protected int[] wireAlphas;
        protected int[] levelAlphaTargets;
        protected int[] wireAlphaTargets;
        /// <summary>
        /// Vertical shift per grid slot in units of jigSize (-1 up, 0 level, +1 down), indexed by
        /// level index; 24 entries.
        /// </summary>
        protected int[] levelYOffests;
        /// <summary>
        /// Largest Y (bottom reach) and smallest Y (top reach) a thumbnail in that slot's row could
        /// take with any offset, used to route row-wrapping wires between rows.
        /// </summary>
        protected int[] highestY;
        protected int[] lowestY;
        /// <summary>
        /// Set in the constructor to half the jig height; it is both the thumbnail offset step and
        /// the length of wire stubs.
        /// </summary>
        protected int jigSize = 15;
        protected Color highlightColor = Color.Red;
        protected Color wireNormalColor = Color.Gray;
        protected Color levelNormalColor = Color.Black;
        protected int dimAlpha = 80;
        protected int brightAlpha = 255;
        protected long lastDrawTime;
        //
        public SpriteFont font;
        public SpriteFont littleFont;
        private string str;
        //
        #endregion

        #region Construction, Destruction

        public CellLoadScreen(SpriteBatch _batch, SpriteFont _font) : base(_batch)
        {
            font = _font;
            game = (Cell)GDUtils.game;
            texture = SECore.texture;
            littleFont = game.uiFontSmall;
            //
            deactivateMessage.from = this;
            // Built once and reused in HandleInput after a thumbnail is chosen.
            deactivateMessage.name = "Deactivate";
            //
            safeArea = new Point(game.screenWidth - 30, game.screenHeight - 20);
            // Scale that fits a 1024 by 576 reference area into the safe area, taking the smaller
            // axis ratio; a 1280 by 720 screen gives a 1250 by 700 safe area, ratios 1.215 and
            // 1.221, so scale is 1.215.
            float scaleX = safeArea.Y / (float)576;
            float scaleY = safeArea.X / (float)1024;
            scale = scaleY;
            if (scaleX < scaleY) scale = scaleX;
            //
            drawRect = new Rectangle((int)(game.screenWidth - safeArea.X) / 2, (int)(game.screenHeight - safeArea.Y) / 2, safeArea.X, safeArea.Y);
            screenCenter = new Point(game.screenWidth / 2, game.screenHeight / 2);
            //
            string[] levelList = game.saveGameData.Indices.LevelNames;
            levelThumbnails = new Texture2D[levelList.Length];
            levelWidgets = new SEWidgetBox[levelList.Length];
            levelAlphaTargets = new int[levelList.Length];
            wireAlphaTargets = new int[levelList.Length];
            levelAlphas = new int[levelList.Length];
            wireAlphas = new int[levelList.Length];
            highestY = new int[levelList.Length];
            lowestY = new int[levelList.Length];
            //
            levelYOffests = new int[] { -1, 0, 1, -1, 0, 1, 0, -1, 1, -1, 0, 1, 0, -1, 1, 0, 0, 1, 0, 1, -1, 1, -1, 0 };
            //
            for (int i = 0; i < levelList.Length; i++)
            {
                // Thumbnails load through the content manager by level name, and game is
                // registered as a listener on each box.
                levelThumbnails[i] = game.Content.Load<Texture2D>("Textures/Levels/" + levelList[i]);
                levelWidgets[i] = new SEWidgetBox(batch, levelThumbnails[i]);
                levelWidgets[i].Listeners.Add(game);
                //
                levelWidgets[i].borderColor = highlightColor;
                // The border starts fully transparent; Draw raises its alpha when the level is
                // selected.
                levelWidgets[i].borderColor.A = 0;
            }
            //
            int heightAvailable = 5;
            int headerHeight = 80;
            int footerHeight = 40;
            int availableForBody = safeArea.Y - headerHeight - footerHeight;
            float sectionHeight = availableForBody / (float)heightAvailable;
            int jigHeigth = (int)(sectionHeight * 0.4f);
            int space = 15;
            int thumbHeight = (int)sectionHeight - space - jigHeigth;
            // Width keeps the first thumbnail's aspect ratio, so every thumbnail is drawn at that
            // one size.
            float thumbScale = thumbHeight / (float)levelThumbnails[0].Height;
            int thumbWidth = (int)(levelThumbnails[0].Width * thumbScale);
            // Columns are centred at 1/5 through 4/5 of the safe width, four per row.
            float widthSection = safeArea.X / (float)5;
            //
            float x = drawRect.X + widthSection;
            jigSize = jigHeigth / 2;
            float currentX = x;
            // The first row's centre sits below the header by half the jig plus half a thumbnail,
            // so an upward shift stays clear of the header; with the numbers above, 10 + 80 + 23 +
            // 27 = 140.
            float currentY = drawRect.Y + headerHeight + (jigHeigth / 2) + (thumbHeight / 2);
            int index = 0;
            for (int y = 0; y < heightAvailable && index < levelWidgets.Length; y++)
            {
                for (int i = 0; i < 4 && index < levelWidgets.Length; i++)
                {
                    // Each box is centred on its column and row centre, shifted up or down by
                    // jigSize times the slot's offset; the grid holds at most 5 rows of 4, and
                    // later levels get no extent here.
                    levelWidgets[index].Extent = new Rectangle((int)(currentX - (thumbWidth / 2)), (int)(currentY + jigSize * levelYOffests[index] - (thumbHeight / 2)), thumbWidth, thumbHeight);
                    levelWidgets[index].borderColor = highlightColor;
                    levelWidgets[index].borderColor.A = 0;
                    levelWidgets[index].BorderWidth = 2;
                    //
                    highestY[index] = (int)(currentY + jigSize + (thumbHeight / 2));
                    lowestY[index] = (int)(currentY - jigSize - (thumbHeight / 2));
                    //
                    index++;
                    currentX += widthSection;
                }
                currentX = x;
                currentY += sectionHeight;
            }
            //
            headerCenter = new Point(screenCenter.X, drawRect.Y + headerHeight / 2);
            // The footer centre lies after header and body, in the middle of the last 40 pixels.
            footerCenter = new Point(screenCenter.X, drawRect.Y + headerHeight + availableForBody + footerHeight / 2);
            //
            backgroundColor.A = 40;
            headerUpperLeft = new Point(drawRect.X, drawRect.Y);
            headerLowerRight = new Point(drawRect.X + drawRect.Width, drawRect.Y + headerHeight);
            footerUpperLeft = new Point(drawRect.X, drawRect.Y + drawRect.Height - footerHeight);
            footerLowerRight = new Point(drawRect.X + drawRect.Width, drawRect.Y + drawRect.Height);
            //
            MessageWidget = new SEWidgetText(batch, font);
            YesWidget = new SEWidgetText(batch, font);
            NoWidget = new SEWidgetText(batch, font);
            //
            MessageWidget.Text = global::CellGame.Resources.Strings.Loading;
            YesWidget.Text = global::CellGame.Resources.Strings.ResumeLast;
            NoWidget.Text = global::CellGame.Resources.Strings.Cancel;
            //
            (MessageWidget).Color = color;
            (NoWidget).Color = color;
            (YesWidget).Color = highlightColor;
            //
            CalculateLayout();
            //
            MessageWidget.Listeners.Add(this);
            YesWidget.Listeners.Add(this);
            NoWidget.Listeners.Add(this);
        }
        #endregion

        #region Functions
        //
        //
        public override void Start(long now)
        {
            base.Start(now);
            //
            Active = true;
            //
            lastLevel = -1;
            // Selects lastLevel+2, the Cancel option, since no thumbnails are visible yet.
            currentLevel = lastLevel + 2;
            lastDrawTime = SECore.now;
            //
            for (int index = 0; index < levelWidgets.Length; index++)
            {
                levelAlphas[index] = 0;
                levelAlphaTargets[index] = 0;
                wireAlphas[index] = dimAlpha;
                wireAlphaTargets[index] = dimAlpha;
            }
            //
            MessageWidget.Text = global::CellGame.Resources.Strings.Loading;
            NoWidget.Text = global::CellGame.Resources.Strings.Cancel;
            YesWidget.Text = global::CellGame.Resources.Strings.ResumeLast;
            // Setting State also recalculates layout, which hides the left footer option while
            // searching.
            State = CellLoadScreenState.Searching;
            CalculateLayout();
        }
        //
        public virtual void DataLoaded()
        {
            MessageWidget.Text = global::CellGame.Resources.Strings.LoadDialog;
            State = CellLoadScreenState.ShowingList;
            //
            bool[] completed = game.saveGameData.Completions.Completed;
            string[] levels = game.saveGameData.Indices.LevelNames;
            //
            lastLevel = -1;
            bool stillCounting = false;
            // Counts only the leading run of completed levels and stops counting at the first
            // incomplete one; for example, [true, true, false, true] leaves lastLevel at 1, and
            // the increment below makes it 2, so the first unfinished level is the last thumbnail
            // shown.
            for (int i = 0; i < completed.Length; i++)
            {
                if (!stillCounting)
                {
                    if (completed[i])
                    {
                        lastLevel++;
                    }
                    else
                    {
                        stillCounting = true;
                    }
                }
            }
            lastLevel++;
            // The selection starts on the ResumeLast option.
            currentLevel = lastLevel + 1;
            // When every level is complete, lastLevel would pass the last index and is clamped;
            // for example, 10 completed levels give 10, clamped to 9, and currentLevel stays on
            // the Yes option.
            if (lastLevel > game.saveGameData.Indices.LevelNames.Length - 1)
            {
                lastLevel = game.saveGameData.Indices.LevelNames.Length - 1;
                currentLevel = lastLevel + 1;
            }
            YesWidget.Text = global::CellGame.Resources.Strings.ResumeLast;
            //
            CalculateLayout();
        }
        //
        public virtual void NoDataFound()
        {
            MessageWidget.Text = global::CellGame.Resources.Strings.NoSaveGames;
            // lastLevel is not changed here, so the selectable slots are whatever lastLevel
            // already allows plus the two footer options.
            State = CellLoadScreenState.NoData;
            YesWidget.Text = global::CellGame.Resources.Strings.NewGame;

            CalculateLayout();
        }
        //
        public virtual void CalculateLayout()
        {
            // Only shown levels get targets: the selected level gets a bright border, and wires
            // currentLevel and currentLevel+1 (into and out of it) go bright while the rest stay
            // dim. A footer selection leaves every border dark.
            for (int index = 0; index <= lastLevel; index++)
            {
                levelWidgets[index].Alpha = Alpha;
                //
                if (index == currentLevel)
                {
                    levelAlphaTargets[index] = brightAlpha;
                }
                else
                {
                    levelAlphaTargets[index] = 0;
                }
                //
                if (index == currentLevel || index == currentLevel + 1)
                {
                    wireAlphaTargets[index] = brightAlpha;
                }
                else
                {
                    wireAlphaTargets[index] = dimAlpha;
                }
            }
            //
            Vector2 messageWidth = font.MeasureString(MessageWidget.Text);
            // The message is centred horizontally, 15 pixels above the header centre.
            int messageX = (int)(screenCenter.X - (messageWidth.X / 2));
            int messageY = headerCenter.Y - 15;
            //
            int yesTextY = footerCenter.Y - 15;
            int noTextY = footerCenter.Y - 15;
            int yesTextX = drawRect.X + 10;
            // The No text is right-aligned 10 pixels in from the safe-area edge; the Yes text is
            // left-aligned 10 pixels in.
            int noTextX = drawRect.X + drawRect.Width - 10 - (int)(font.MeasureString(NoWidget.Text)).X;
            //
            if (state == CellLoadScreenState.Searching)
            {
                // Moves the Yes text off-screen while searching and centres Cancel instead.
                yesTextX = 5000;
                noTextX = screenCenter.X - (int)(font.MeasureString(NoWidget.Text).X / 2);
            }
            //
            MessageWidget.Position = new Vector3(messageX, messageY, 0);
            YesWidget.Position = new Vector3(yesTextX, yesTextY, 0);
            NoWidget.Position = new Vector3(noTextX, noTextY, 0);
            //
            MessageWidget.Color = color;
            if (active)
            {
                // The footer highlight follows the selection index; an inactive screen shows both
                // options in the normal colour.
                if (currentLevel == lastLevel + 1)
                {
                    YesWidget.Color = highlightColor;
                    NoWidget.Color = color;
                }
                else if (currentLevel == lastLevel + 2)
                {
                    YesWidget.Color = color;
                    NoWidget.Color = highlightColor;
                }
                else
                {
                    YesWidget.Color = color;
                    NoWidget.Color = color;
                }
            }
            else
            {
                YesWidget.Color = color;
                NoWidget.Color = color;
            }
        }
        //
        //
        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);
        }
        //
        public override void HandleInput(GameTime gameTime)
        {
            if (!active)
            {
                return;
            }
            //
            GamePadState p1State = GamePad.GetState(player);
            KeyboardState kbState = Keyboard.GetState();
            //
            bool anyKeyPressed = kbState.IsKeyDown(Keys.Enter) || p1State.Buttons.A == ButtonState.Pressed || p1State.Buttons.B == ButtonState.Pressed
                || kbState.IsKeyDown(Keys.Left) || kbState.IsKeyDown(Keys.Right) || kbState.IsKeyDown(Keys.Up) || kbState.IsKeyDown(Keys.Down)
                || p1State.DPad.Left == ButtonState.Pressed || p1State.DPad.Right == ButtonState.Pressed 
                || p1State.DPad.Up == ButtonState.Pressed || p1State.DPad.Down == ButtonState.Pressed
                || game.mouseState.LeftButton == ButtonState.Pressed
                || Math.Abs(p1State.ThumbSticks.Left.X) >= 0.4f || Math.Abs(p1State.ThumbSticks.Left.Y) >= 0.4f;
            // Releasing everything clears lastInput, so the next press passes the cooldown at
            // once, while held input repeats every inputCooldown ms. A stick tilted to 0.4 counts
            // as held, but movement below needs 0.5.
            if (!anyKeyPressed)
            {
                lastInput = 0;
            }
            //
            long now = (long)gameTime.TotalGameTime.TotalMilliseconds;
            if (now - lastInput < inputCooldown)
            {
                return;
            }
            //
            if (game.mouseState.LeftButton == ButtonState.Pressed || kbState.IsKeyDown(Keys.Enter) || p1State.Buttons.A == ButtonState.Pressed)
            {
                // Confirm comes from the mouse left button, Enter or pad A; the action depends on
                // which slot is selected.
                game.audioManager.ForcePlay("FX_UI_choose");
                
                lastInput = now;
                if (currentLevel == lastLevel + 1)
                {
                    // With no save data, the left option starts a new game: it rebuilds default
                    // save data and requests a new game while the game state stays UI.
                    if (state == CellLoadScreenState.NoData)
                    {
                        this.SendMessage(global::CellGame.Resources.Strings.NewGame);
                        //
                        game.screenCurrent = CellScreens.LoadingLevel;
                        game.GameState = GameState.UI;
                        //
                        game.BuildDefaultSaveGameData();
                        game.RequestStartNewGame();
                    }
                    else
                    {
                        // Resume runs the last shown level, which is the first unfinished one.
                        currentLevel = lastLevel;
                        RunSelectedLevel();
                    }
                }
                else if (currentLevel == lastLevel + 2)
                {
                    this.SendMessage(global::CellGame.Resources.Strings.Cancel);
                }
                else 
                {
                    RunSelectedLevel();
                    // After a thumbnail choice, the deactivate message goes to this widget's own
                    // MessageReceived, which hands it to the base widget.
                    MessageReceived(deactivateMessage);
                }
            }
            else if (kbState.IsKeyDown(Keys.Left) || p1State.DPad.Left == ButtonState.Pressed || p1State.ThumbSticks.Left.X < -.5f
                || kbState.IsKeyDown(Keys.Up) || p1State.DPad.Up == ButtonState.Pressed || p1State.ThumbSticks.Left.Y > .5f)
            {
                game.audioManager.ForcePlay("FX_UI_change");
                //
                lastInput = now;
                // Left or up steps back, skipping the hidden Yes slot while searching, and going
                // below 0 wraps to the Cancel slot; for example, while searching with lastLevel
                // -1, 1 goes to 0, is skipped to -1, and wraps to 1.
                currentLevel--;
                if (state == CellLoadScreenState.Searching && currentLevel == lastLevel + 1)
                {
                    currentLevel--;
                }
                if (currentLevel < 0)
                {
                    currentLevel = lastLevel + 2;
                }
                CalculateLayout();
            }
            else if (kbState.IsKeyDown(Keys.Right) || p1State.DPad.Right == ButtonState.Pressed || p1State.ThumbSticks.Left.X > 0.5f
                || kbState.IsKeyDown(Keys.Down) || p1State.DPad.Down == ButtonState.Pressed || p1State.ThumbSticks.Left.Y < -.5f)
            {
                game.audioManager.ForcePlay("FX_UI_change");
                //
                lastInput = now;
                // Right or down steps forward, skipping the hidden slot while searching, and wraps
                // past Cancel to 0; the skip check runs before the wrap.
                currentLevel++;
                if (state == CellLoadScreenState.Searching && currentLevel == lastLevel + 1)
                {
                    currentLevel++;
                }
                if (currentLevel > lastLevel + 2)
                {
                    currentLevel = 0;
                }
                CalculateLayout();
            }
            else if (p1State.Buttons.B == ButtonState.Pressed)
            {
                // Pad B sends UIChoose, then the Cancel message.
                this.SendMessage("UIChoose");
                this.SendMessage(global::CellGame.Resources.Strings.Cancel);
            }
        }
        //
        public void RunSelectedLevel()
        {
            // Switches the music toward PulseLoop, announces Load to listeners, queues the game's
            // play-selected-level script and moves the game into the loading screen and Playing
            // state.
            game.SetSongTarget("PulseLoop", 2000);
            //
            this.SendMessage(global::CellGame.Resources.Strings.Load);
            game.processHost.Add(game.playSelectedLevelScript);
            game.screenCurrent = CellScreens.LoadingLevel;
            game.GameState = GameState.Playing;
        }
        //
        public override void Draw()
        {
            MessageWidget.Draw();
            YesWidget.Draw();
            NoWidget.Draw();
            //
            int elapsed = (int)(SECore.now - lastDrawTime);
            // Fade steps come from the milliseconds since the last Draw: borders move 1 alpha per
            // ms and wires 0.2, each capped at 255; a 16 ms frame gives steps of 16 and 3.
            int secondsElapsed = (int)((elapsed / 1000f) * 1000);
            int secondsElapsedWire = (int)((elapsed / 1000f) * 200);
            secondsElapsed = Math.Min(secondsElapsed, 255);
            secondsElapsedWire = Math.Min(secondsElapsedWire, 255);

            for (int i = 0; i <= lastLevel; i++)
            {
                if (levelAlphas[i] != levelAlphaTargets[i])
                {
                    int diffTarget = levelAlphaTargets[i] - levelAlphas[i];
                    // Snaps to the target when it is within one step, so the value never
                    // overshoots.
                    if (Math.Abs(diffTarget) <= secondsElapsed)
                    {
                        levelAlphas[i] = levelAlphaTargets[i];
                    }
                    else
                    {
                        if (Math.Sign(diffTarget) > 0)
                        {
                            levelAlphas[i] += secondsElapsed;
                        }
                        else
                        {
                            levelAlphas[i] -= secondsElapsed;
                        }
                    }
                }
                // Border alpha is the eased value scaled by the widget's alpha; for example, 255
                // at widget alpha 128 gives 128.
                int alpha = (int)(((float)levelAlphas[i]) * ((float)levelWidgets[i].Alpha / (float)255));
                levelWidgets[i].borderColor.A = (byte)(alpha);
                //
                if (wireAlphas[i] != wireAlphaTargets[i])
                {
                    int diffTarget = wireAlphaTargets[i] - wireAlphas[i];
                    if (Math.Abs(diffTarget) <= secondsElapsedWire)
                    {
                        wireAlphas[i] = wireAlphaTargets[i];
                    }
                    else
                    {
                        if (Math.Sign(diffTarget) > 0)
                        {
                            wireAlphas[i] += secondsElapsedWire;
                        }
                        else
                        {
                            wireAlphas[i] -= secondsElapsedWire;
                        }
                    }
                }
            }

            //Draw wires
            for (int i = 0; i <= lastLevel; i++)
            {
                // Wires are drawn before thumbnails so the boxes cover the wire ends.
                DrawWire(i);
            }

            //Draw Thumbnails
            for (int i = 0; i <= lastLevel; i++)
            {
                levelWidgets[i].Draw();
            }
            // Draw Names.
            Vector2 pos = new Vector2(0, 0);
            Color nameColor;
            for (int i = 0; i <= lastLevel; i++)
            {
                // The display name is looked up in saveGameLongNames by the level's name.
                str = game.saveGameLongNames[game.saveGameData.Indices.LevelNames[i]];
                Vector2 messageWidth = littleFont.MeasureString(str);
                Rectangle thumbExtent = levelWidgets[i].Extent;
                // Slots shifted down (offset 1) get their name 3 pixels above the thumbnail; all
                // others get it 3 pixels below.
                if (levelYOffests[i] == 1)
                {
                    pos = new Vector2(thumbExtent.X + (thumbExtent.Width / 2) - (messageWidth.X / 2), thumbExtent.Y - messageWidth.Y - 3);
                }
                else
                {
                    pos = new Vector2(thumbExtent.X + (thumbExtent.Width / 2) - (messageWidth.X / 2), thumbExtent.Y + thumbExtent.Height + 3);
                }
                if (i == currentLevel)
                {
                    nameColor = Color.Red;
                }
                else
                {
                    nameColor = Color.White;
                }
                // The colour is multiplied by its own alpha/255 (1 for these colours) and by the
                // screen alpha, scaling every channel.
                nameColor *= ((((float)nameColor.A) / 255) * ((float)Alpha / 255f));
                batch.DrawString(littleFont, str, pos, nameColor);
            }
            // Storing the time here makes the next frame's fade steps measure a single frame.
            lastDrawTime = SECore.now;
        }
        //
        protected void DrawWire(int wire)
        {
            // The wire colour is scaled by the wire's eased alpha and by the screen alpha.
            Color usedWireColor = wireColor;
            usedWireColor *= ((((float)wireAlphas[wire]) / 255) * ((float)Alpha / 255f));
            // Wire 0 runs from the left screen edge, starting jigSize above the first box's
            // middle, into that box's left side.
            if (wire == 0)
            {
                Rectangle box = levelWidgets[wire].Extent;
                Point start = new Point(box.X, box.Y + box.Height / 2);
                Point end = new Point(0, box.Y + box.Height / 2 - jigSize);
                DrawJig(end, start, usedWireColor);
            }
            else if (wire == 4 || wire == 8 || wire == 12 || wire == 16 || wire == 20)
            {
                // Indices 4, 8, 12, 16 and 20 start a new row. The wire leaves the right of the
                // previous box, drops to a horizontal run between the rows, crosses left and drops
                // into this box's left side.
                Rectangle thisBox = levelWidgets[wire].Extent;
                Rectangle prevBox = levelWidgets[wire - 1].Extent;

                // Line above opposite end
                int currentY = (lowestY[wire] + highestY[wire - 1]) / 2 + 2;
                Point lineStart = new Point(thisBox.X - jigSize, currentY - 2);
                Point lineEnd = new Point(prevBox.X + prevBox.Width + jigSize, currentY);
                DrawRect(lineStart, lineEnd, usedWireColor);

                // Opposite End
                int prevMidY = prevBox.Y + prevBox.Height / 2;
                DrawRect(new Point(prevBox.X + prevBox.Width, prevMidY), new Point(prevBox.X + prevBox.Width + jigSize, prevMidY + 2), usedWireColor);
                DrawRect(new Point(prevBox.X + prevBox.Width + jigSize, prevMidY), new Point(prevBox.X + prevBox.Width + jigSize + 2, currentY), usedWireColor);

                // target side
                int thisMidX = thisBox.Y + thisBox.Height / 2;
                // thisMidX holds the vertical middle of this box.
                DrawRect(new Point(thisBox.X - jigSize, thisMidX - 2), new Point(thisBox.X, thisMidX), usedWireColor);
                DrawRect(new Point(thisBox.X - jigSize - 2, currentY - 2), new Point(thisBox.X - jigSize, thisMidX), usedWireColor);

            }
            else
            {
                // Neighbours within a row are joined by a stepped jig from the previous box's
                // right middle to this box's left middle.
                Rectangle prevBox = levelWidgets[wire - 1].Extent;
                Rectangle currBox = levelWidgets[wire].Extent;
                Point start = new Point(prevBox.X + prevBox.Width, prevBox.Y + prevBox.Height / 2);
                Point end = new Point(currBox.X, currBox.Y + currBox.Height / 2);

                DrawJig(start, end, usedWireColor);
            }
        }
        //
        protected void DrawJig(Point start, Point end, Color lineColor)
        {
            // thirdY is the X midway between the two ends; the path runs horizontal to it, then
            // vertical, then horizontal to the end, each segment 2 pixels thick.
            int thirdY = (start.X + end.X) / 2;
            DrawRect(start, new Point(thirdY, start.Y - 2), lineColor);
            DrawRect(new Point(thirdY - 2, start.Y - 2), new Point(thirdY, end.Y), lineColor);
            DrawRect(new Point(thirdY, end.Y), new Point(end.X, end.Y + 2), lineColor);
        }
        //
        protected void DrawRect(Point start, Point end, Color lineColor)
        {
            // Fills the axis-aligned rectangle between two corners with the texture tinted
            // lineColor; corners are swapped so width is not negative, and a negative height
            // starts the rectangle at end.Y.
            if (end.X < start.X)
            {
                Point swap = start;
                start = end;
                end = swap;
            }
            int height = end.Y - start.Y;
            int width = end.X - start.X;
            if (height < 0)
            {
                batch.Draw(texture, new Rectangle(start.X, end.Y, width, -height), lineColor);
            }
            else
            {
                batch.Draw(texture, new Rectangle(start.X, start.Y, width, height), lineColor);
            }
        }

        #endregion
        #region Accessors

        /// <summary>
        /// Reports a fixed 5000 by 5000 extent from the origin, whatever the layout.
        /// </summary>
        public override Rectangle Extent { get { return new Rectangle(0, 0, 5000, 5000); } }
        #endregion
    }
}
