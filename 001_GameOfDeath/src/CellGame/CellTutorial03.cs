/*
 * Runs the third tutorial level of the cell game. It plays a three-panel cut scene, then a visual
 * tutorial page and help text, then hands control to the player on a board that holds a textured
 * membrane shell, a pod of seed cells and a few T-cells. PlayIntro queues the cut scene process,
 * whose last step queues introScript, which in turn queues delayedHelpDialogue after the intro
 * voice line, so the three scripts run as a chain. While those scripts hold GameState at GameWon,
 * UpdateState skips its win and loss checks until introScript restores Playing. Preload must fill
 * membranePixels before BuildLevel draws the membrane, and BuildLevel sets seedPodCenter before
 * the seed pod fill reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;
using GameOfDeath; 
using CellGame.Resources;
namespace CellGame
{
    public class CellTutorial03 : CellLevel
    {
        /// <summary>
        /// Maps the arctangent plus a quarter turn, which lies between 0 and pi, onto 0 to 100,
        /// giving FillMembrane a texture column index.
        /// </summary>
        private const float cylindricalScale = 100 / (float)Math.PI;

        public SEProcess introScript;
        public SEProcess delayedHelpDialogue;
        /// <summary>
        /// Assigned in BuildLevel just before the pod ellipsoid is filled, and read by FillSeedPod
        /// for every cell to measure that cell's distance from the pod center.
        /// </summary>
        protected GDVector3Int seedPodCenter;
        /// <summary>
        /// Template for the cells a bud turns into: jumping cancer, state 2 and modifier 300, with
        /// each value paired with its Changed flag.
        /// </summary>
        protected GDCellChangeList budChanges;
        /// <summary>
        /// CPU copy of the membrane texture, read by FillMembrane with Z as the row and the angle
        /// as the column; it stays null until Preload runs.
        /// </summary>
        private Microsoft.Xna.Framework.Color[] membranePixels;
        private Texture2D membraneTexture;


        public SEProcess CS02;
        private Texture2D tex_01_01;
        private Texture2D tex_01_02;
        private Texture2D tex_01_03;
        public float yOrientation = -1;

        /// <summary>
        /// Sets the level name, the orders text, the subtitle and tutorial text colors, the bud
        /// change template and budFormationChance2.
        /// </summary>
        public CellTutorial03(GameOfDeath.GDGame _game)
            : base(_game)
        {
            Name = "Tut03";
            hudOrders = Strings.OrdersTut03;

            subtitleColor = Color.DarkSlateGray;
            subtitleShadowColor = Color.Yellow;

            visualTutorialTextColor = new Color(1, 168, 1); // For contrast on light background.
            visualTutorialTextBackgroundColor = Color.White;
            
            budChanges.cellType = (int)CellTypes.JumpingCancer;
            budChanges.cellTypeChanged = true;
            budChanges.colorChanged = true;
            // The color comes from GetBudColor(300), so it agrees with the modifier of 300 set
            // below.
            budChanges.color = JumpingCancer.GetBudColor(300);
            budChanges.cellState = 2;
            budChanges.cellStateChanged = true;
            budChanges.cellModifierChanged = true;
            budChanges.cellModifier = 300;

            budFormationChance2 = 45;
        }
        

        public override void Preload()
        {
            // GetData copies all Width*Height pixels in row-major order into the array, which
            // FillMembrane indexes as Z*Width+theta; this happens before base.Preload.
            membraneTexture = game.Content.Load<Texture2D>("Textures/Tut03Membrane");
            membranePixels = new Microsoft.Xna.Framework.Color[membraneTexture.Width*membraneTexture.Height];
            membraneTexture.GetData(membranePixels);
            base.Preload();
        }


        public override void PreloadThreaded()
        {
            base.PreloadThreaded();
            // Built here but only queued by the last step of introScript; it pauses 10000, shows
            // Help_X4A for 4000, pauses 8000, shows Help_X4B, pauses 7000 and then plays the help
            // voice line.
            delayedHelpDialogue = new SEProcess();
            delayedHelpDialogue.Add(new SEPauser(10000));
            delayedHelpDialogue.Add(new SEDelegator(delegate(object o)
            {
                (game as Cell).ShowHelpText(Strings.Help_X4A, 4000);
            }));
            delayedHelpDialogue.Add(new SEPauser(8000));
            delayedHelpDialogue.Add(new SEDelegator(delegate(object o)
            {
                (game as Cell).ShowHelpText(Strings.Help_X4B, 4000);
            }));
            delayedHelpDialogue.Add(new SEPauser(7000));
            delayedHelpDialogue.Add(new SEDelegator(delegate(object o)
            {
                PlayScriptedLine("Voice/Tut03/tut03_help1");
            }));

            SEProcess fadeOut = game.black.GetFadeOutScript(1000);
            Texture2D tutPage = SECore.contentScratch.Load<Texture2D>("Textures/Tutorials/Tutorial_Tut03");
            SEWidgetBox bgImage = new SEWidgetBox(game.spriteBatch, tutPage);
            bgImage.Listeners.Add(game);
            // Scales the tutorial page so its height equals the screen height minus 120, then
            // centers it; for a 720-high screen and a 1200-high page the factor is 0.5 and the
            // page becomes 600 high.
            float scaleFactor = (game.screenHeight - 120) / (float)tutPage.Height;
            bgImage.Extent = new Rectangle(screenCenter.X - (int)(scaleFactor * tutPage.Width) / 2, screenCenter.Y - (int)(scaleFactor * tutPage.Height) / 2,
                (int)(scaleFactor * tutPage.Width), (int)(scaleFactor * tutPage.Height));

            SEWidgetText okay = new SEWidgetText(game.spriteBatch, (game as Cell).uiFontSmallTitle);
            okay.Listeners.Add(game);
            okay.Text = Strings.Okay;
            okay.Color = Color.Red;
            // Placed 26 below the page's bottom edge and started fully transparent, so it appears
            // only with the fade-in.
            okay.Center = new Vector2(screenCenter.X, bgImage.Extent.Bottom + 26);
            okay.Alpha = 0;

            // Each anchor is a point in unscaled page pixels, passed with the page extent and
            // scale factor, and every hint uses the Down direction and the same page extent.
            SEWidgetText hint_x4 = GetTutorialText(Strings.Help_X4B, GetMappedPoint(778, 127, bgImage.Extent, scaleFactor), GDDirection.Down, bgImage.Extent);
            SEWidgetText hint_antibodies = GetTutorialText(Strings.Help_Visual_Tut03_Antibodies, GetMappedPoint(256, 348, bgImage.Extent, scaleFactor), GDDirection.Down, bgImage.Extent);
            SEWidgetText hint_prionGel = GetTutorialText(Strings.Help_Visual_Tut03_Prion_Gel, GetMappedPoint(857, 445, bgImage.Extent, scaleFactor), GDDirection.Down, bgImage.Extent);
            SEWidgetText hint_T_Cell = GetTutorialText(Strings.Help_Visual_Tut03_T_Cell, GetMappedPoint(207, 757, bgImage.Extent, scaleFactor), GDDirection.Down, bgImage.Extent);
            SEWidgetText hint_num_seeds = GetTutorialText(Strings.Help_Visual_Tut03_Num_Seeds, GetMappedPoint(996, 773, bgImage.Extent, scaleFactor), GDDirection.Down, bgImage.Extent);
            SEWidgetText hint_win_seeds = GetTutorialText(Strings.Help_Visual_Tut03_Win_Seeds, GetMappedPoint(1157, 661, bgImage.Extent, scaleFactor), GDDirection.Down, bgImage.Extent);

            int visTutFadeTime = 500;
            // All eight widgets fade in over the same 500 inside one process with an
            // SEProcessSynchronizerStatic processor, which introScript adds as a single step;
            // visTutFadeOut mirrors it for the same widgets.
            SEProcess visTutFadeIn = new SEProcess();
            visTutFadeIn.Processor = new SEProcessSynchronizerStatic();
            visTutFadeIn.Add(bgImage.GetFadeInScript(visTutFadeTime));
            visTutFadeIn.Add(okay.GetFadeInScript(visTutFadeTime));
            visTutFadeIn.Add(hint_x4.GetFadeInScript(visTutFadeTime));
            visTutFadeIn.Add(hint_antibodies.GetFadeInScript(visTutFadeTime));
            visTutFadeIn.Add(hint_prionGel.GetFadeInScript(visTutFadeTime));
            visTutFadeIn.Add(hint_T_Cell.GetFadeInScript(visTutFadeTime));
            visTutFadeIn.Add(hint_num_seeds.GetFadeInScript(visTutFadeTime));
            visTutFadeIn.Add(hint_win_seeds.GetFadeInScript(visTutFadeTime));
            SEProcess visTutFadeOut = new SEProcess();
            visTutFadeOut.Processor = new SEProcessSynchronizerStatic();
            visTutFadeOut.Add(bgImage.GetFadeOutScript(visTutFadeTime));
            visTutFadeOut.Add(okay.GetFadeOutScript(visTutFadeTime));
            visTutFadeOut.Add(hint_x4.GetFadeOutScript(visTutFadeTime));
            visTutFadeOut.Add(hint_antibodies.GetFadeOutScript(visTutFadeTime));
            visTutFadeOut.Add(hint_prionGel.GetFadeOutScript(visTutFadeTime));
            visTutFadeOut.Add(hint_T_Cell.GetFadeOutScript(visTutFadeTime));
            visTutFadeOut.Add(hint_num_seeds.GetFadeOutScript(visTutFadeTime));
            visTutFadeOut.Add(hint_win_seeds.GetFadeOutScript(visTutFadeTime));

            // helpTextScript1 is added to the intro only under the condition below, while the
            // second and third scripts are always added.
            SEProcess helpTextScript1 = GetHelpTextScript(
                new string[] { Strings.Hint, Strings.Hint_Tut03_A0 }, 
                new Color[] {Color.LightYellow, Color.White});
            SEProcess helpTextScript2 = GetHelpTextScript(
                new string[] { Strings.Help_Tut03_A0, Strings.Help_Tut03_A1 }, 
                new Color[] { Color.LightYellow, Color.White });
            SEProcess helpTextScript3 = GetHelpTextScript(
                new string[] { Strings.Help_Tut03_B0, Strings.Help_Tut03_B1 }, 
                new Color[] { Color.LightYellow, Color.White });
            SEProcess helpTextScript4 = GetHelpTextScript(
                new string[] { Strings.Help_Tut02_B0, Strings.Help_Tut02_B1_PC, Strings.Alternatives, Strings.Help_Tut02_B2_PC },
                new Color[] { Color.LightBlue, Color.White, Color.LightBlue, Color.White });

            // Steps are added in this order: hold play on the help screen, pause 1000, fade the
            // tutorial page in, wait for the user, fade it out, show the help text, resume play,
            // fade the black overlay out, and after 4000 play the intro voice line.
            introScript = new SEProcess(); introScript.Type = 1;
            introScript.Add(new SEDelegator(delegate(object o)
            {
                // Setting GameWon here is what makes UpdateState return early, so the level cannot
                // be won or lost while the tutorial page and help text are up.
                game.GameState = GameOfDeath.GameState.GameWon;
                (game as Cell).screenCurrent = CellScreens.Help;
            }));
            
            introScript.Add(new SEPauser(1000));
            introScript.Add(visTutFadeIn);
            introScript.Add(GetPauserWaitForUser());
            introScript.Add(visTutFadeOut);
            // The hint text is added only when the last level recorded is this one and its repeat
            // count is zero; otherwise the intro goes straight to the help scripts.
            if (((game as Cell).lastLevel == this.name && (game as Cell).lastLevelRepeats == 0))
            {
                introScript.Add(helpTextScript1);
            }
            introScript.Add(helpTextScript2);
            introScript.Add(helpTextScript3);
            introScript.Add(new SEDelegator(delegate(object o)
            {
                // Clears the voice flag and sets voiceLastFinishTime to 5000 past now as play
                // resumes; the intro voice line follows only after fadeOut and a further 4000
                // pause.
                voicePlaying = false;
                voiceLastFinishTime = SECore.now + 5000;
                game.GameState = GameOfDeath.GameState.Playing;
                (game as Cell).screenCurrent = CellScreens.Playing;
                SetDefaultSong();
            }));
            introScript.Add(fadeOut);
            introScript.Add(new SEPauser(4000));
            introScript.Add(new SEDelegator(delegate(object o)
            {
                PlayScriptedLine("Voice/Tut03/tut03_intro");
				// The delayed help dialogue starts its own timing here, at the moment the intro
				// voice line starts, not at level start.
				game.processHost.Add(delayedHelpDialogue);
            }));
            

            // The three panels are loaded into the scratch content manager before BuildCutScene
            // runs, because it sizes the widgets from their widths and heights.
            tex_01_01 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS02/CS02_Sheet01_Panel01");
            tex_01_02 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS02/CS02_Sheet01_Panel02");
            tex_01_03 = SECore.contentScratch.Load<Texture2D>("Textures/Scenes/CS02/CS02_Sheet01_Panel03");

            BuildCutScene();

     
            // Both tutorial voice lines are loaded up front; End unloads them along with the cut
            // scene voice.
            game.audioManager.LoadSoundScratch("Voice/Tut03/tut03_intro");
            game.audioManager.LoadSoundScratch("Voice/Tut03/tut03_help1");

        }

        public override void InitializeHUD()
        {
            // Cancer thresholds run from a win at 2000 up to a loss at 40000; UpdateState reads
            // only cancerThresholdWin and cancerThresholdLose directly.
            cancerThresholdLose = 40000;
            cancerThresholdWin = 2000;
            cancerThresholdNearlyGone = 5000;
            cancerThresholdInvading = 13000;
            cancerThresholdOvergrown = 22000;
            cancerThresholdCritical = 32000;
            hudCancerDraw = true;
            hudCancerBeingScored = true;

            // The seed loss and start values are the count of type-8 cells with either of two
            // modifiers; -65281 is the modifier FillSeedPod gives to live seeds.
            seedThresholdLose = game.gameReactor.model.CountCellsOfTypeAndModifier(8, -65536) + game.gameReactor.model.CountCellsOfTypeAndModifier(8, -65281);
            seedThresholdStart = seedThresholdLose;
            // UpdateState compares the type-8 count against this value of 25 as half of the win
            // condition.
            seedThresholdWin = 25;

            hudSeedDraw = true;

            // The membrane start and win values both equal the count of type-16 cells on the board
            // when the HUD is set up.
            membraneThresholdStart = game.gameReactor.model.CountCellsOfType(16);
            membraneThresholdWin = membraneThresholdStart;
            membraneThresholdWinningRegion = 0;
            membraneThresholdLose = 20000;
            membraneThresholdLosingRegion = 4997;
            membraneThresholdFine = 52000;
            membraneThresholdDamaged = 44000;
            membraneThresholdWeakened = 36000;
            membraneThresholdNearlyGone = 28000;
            hudMembraneDraw = true;

            HUDSetDarkColors();

            // Starts the cancer HUD in the Won state, in line with the GameWon state held while
            // the intro runs; it is set before base.InitializeHUD.
            hudCancerState = HUDState.Won;

            base.InitializeHUD();
        }

        public override void Start(long now)
        {
            // After base.Start, the weapon flags leave the player only bullets, and the level is
            // held in GameWon on the help screen until introScript resumes play.
            base.Start(now);
            (game as Cell).hasBuckyfiber = false;
            (game as Cell).hasBullets = true;
            (game as Cell).hasCutter = false;
            hudCancerState = HUDState.Won;
            game.GameState = GameOfDeath.GameState.GameWon;
            (game as Cell).screenCurrent = CellScreens.Help;
            (game as Cell).EnemySeedCount = game.gameReactor.model.CountCellsOfTypeAndState(8,(int)CellColors.JumpingStartVerySlowly) +
                game.gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingStartSlowly) +
                game.gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingStart) +
                game.gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.JumpingStartQuickly) +
                game.gameReactor.model.CountCellsOfTypeAndState(8, (int)CellColors.DudSeedStart);
        }






        /// <summary>
        /// Builds the cut scene process only on the first call; later calls keep the existing CS02
        /// and only reset the black overlay's alpha.
        /// </summary>
        public void BuildCutScene()
        {
            if (CS02 == null)
            {
                // One factor scales all three panels so that panel 1 and panel 2 stacked would fit
                // the screen height minus 160; the panels sit in a row centered on panel 2, with
                // gaps of 10.
                float scaleFactor = (game.screenHeight - 160) / (float)(tex_01_01.Height + tex_01_02.Height);
                SEWidgetBox bgImage01 = new SEWidgetBox(game.spriteBatch, tex_01_01);
                bgImage01.Listeners.Add(game);
                SEWidgetBox bgImage02 = new SEWidgetBox(game.spriteBatch, tex_01_02);
                bgImage02.Listeners.Add(game);
                SEWidgetBox bgImage03 = new SEWidgetBox(game.spriteBatch, tex_01_03);
                bgImage03.Listeners.Add(game);

                // For a 1280-wide screen and scaled panel widths of 300, panel 2 starts at x 490,
                // panel 1 at 640-300-150-10 = 180 and panel 3 at 640+150+10 = 800; all three use
                // the top edge computed from panel 1's height.
                bgImage01.Extent = new Rectangle(game.screenWidth / 2 - (int)(scaleFactor * tex_01_01.Width) - (int)(scaleFactor * tex_01_02.Width) / 2 - 10,
                    game.screenHeight / 2 - (int)(scaleFactor * tex_01_01.Height) / 2, (int)(scaleFactor * tex_01_01.Width), (int)(scaleFactor * tex_01_01.Height));
                bgImage02.Extent = new Rectangle(game.screenWidth / 2 - (int)(scaleFactor * tex_01_02.Width) / 2, game.screenHeight / 2 - (int)(scaleFactor * tex_01_01.Height) / 2,
                    (int)(scaleFactor * tex_01_02.Width), (int)(scaleFactor * tex_01_02.Height));
                bgImage03.Extent = new Rectangle(game.screenWidth / 2 + (int)(scaleFactor * tex_01_02.Width) / 2 + 10, game.screenHeight / 2 - (int)(scaleFactor * tex_01_01.Height) / 2,
                    (int)(scaleFactor * tex_01_03.Width), (int)(scaleFactor * tex_01_03.Height));

                // Crossfade: panel 1 fades out over 1000 while panel 2 fades in over 500, grouped
                // so that CS02 adds them as one step.
                SEProcess fadeInOut1 = new SEProcess{Processor = new SEProcessSynchronizerStatic()};
                fadeInOut1.Add(bgImage01.GetFadeOutScript(1000));
                fadeInOut1.Add(bgImage02.GetFadeInScript(500));

                SEProcess fadeInOut2 = new SEProcess { Processor = new SEProcessSynchronizerStatic() };
                fadeInOut2.Add(bgImage02.GetFadeOutScript(1000));
                fadeInOut2.Add(bgImage03.GetFadeInScript(500));

                CS02 = new SEProcess(); CS02.Type = 1;
                // The first step holds play in GameWon on the CS02 screen, marks the voice as
                // playing and starts the cut scene voice.
                CS02.Add(new SEDelegator(delegate(object o)
                {
                    game.GameState = GameOfDeath.GameState.GameWon;
                    (game as Cell).screenCurrent = CellScreens.CS02;
                    voicePlaying = true;
                    game.audioManager.Play("Voice/CS02/CS02");
                }));

                CS02.Add(new SEPauser(1000));
                CS02.Add(bgImage01.GetFadeInScript(3500));
                CS02.Add(new SEPauser(4000));
                CS02.Add(fadeInOut1);
                CS02.Add(new SEPauser(1500));
                CS02.Add(fadeInOut2);
                CS02.Add(new SEPauser(1500));
                CS02.Add(bgImage03.GetFadeOutScript(1000));
                // The last step queues introScript, which chains the tutorial page and help text
                // after the cut scene.
                CS02.Add(new SEDelegator(delegate(object o){game.processHost.Add(introScript);}));

            }

            // Just make sure it looks good when we start its fade in.
            game.black.Alpha = 255;
        }

        /// <summary>
        /// Has no body and no base call, so nothing starts music here; introScript calls
        /// SetDefaultSong when play resumes.
        /// </summary>
        public override void StartMusic()
         {
         
         }

        /// <summary>
        /// Starts the whole intro chain; CS02 is created by BuildCutScene, which PreloadThreaded
        /// calls.
        /// </summary>
        public override void PlayIntro()
        {
            game.processHost.Add(CS02);
        }

        public override void InitializeVoice()
        {
            base.InitializeVoice();
         }

        public override void BuildLevel()
        {
            base.BuildLevel();
 
            

            game.skybox = new SESkyBox(game.Content, @"skyboxes\Lungs2");


            // Sets a pale blue ambient light and the throb colors used for this level's look.
            SECore.DefaultInstancedModel.AmbientLight = new Vector4(0.757f, 0.886f, 0.965f, 1);
            ambientThrobColor = new Vector3(0.9f, 0.95f, 1);
            whiteThrobColor = new Vector3(0.15f, 0.15f, 0.15f);

            (game as Cell).LoadScreenMove(0.5f);

            

            int[] boardSize = game.BoardSize;
            GDCell[][][] boardData = (game.gameReactor.model as GDBrushModel).BrushData.fastCells;
            

            // The membrane comes from DrawFlipper with an ellipse centered in X, 10 past center in
            // Y and at Z equal to the board depth, with radii of 45% of board width and 40% of
            // board height and a thickness of 3; each cell it draws is passed to FillMembrane.
            GDShapeFlipperArgs args = new GDShapeFlipperArgs();
            args.startEllipsis.center = new GDVector3Int((int)(boardSize[0] / 2.0f), (int)(boardSize[1] / 2.0f) + 10, boardSize[2]);
            args.startEllipsis.rShort = (int)(boardSize[1]*0.4f);
            args.startEllipsis.rLong = (int)(boardSize[0]*0.45f);
            args.startEllipsis.thickness = 3;
            args.startEllipsis.orientation = new Vector3(0,-0.02f,-1);
            args.startEllipsis.longAxisOffset = 0;
            args.startEllipsis.function = new GDDelegateCell(FillMembrane);
            // args.distance is the board depth plus 5, and both radius functions are
            // SEFunctionSquishCylinder instances.
            args.distance = boardSize[2] + 5;
            args.offsetVector = new Vector3(7, -15, 0);
            args.startEllipsis.rLongFunction = new SEFunctionSquishCylinder();
            args.startEllipsis.rShortFunction = new SEFunctionSquishCylinder();
            // Both axis attenuations share this one bump instance, so changing its settings
            // changes both.
            SEFunctionBumpBetter bump = new SEFunctionBumpBetter();
            bump.Power = 4;
            bump.Coeff = -0.3f;
            bump.C = 1;
            args.functionAttenuationLong = bump;
            args.functionAttenuationShort = bump;

            GDUtils.DrawFlipper(args);

            (game as Cell).LoadScreenMove(0.9f);

            // The pod center is 5 left of board center in X and 15 past mid depth in Z; it must be
            // assigned before FillEllipsoid, since FillSeedPod reads it for each cell.
            seedPodCenter = new GDVector3Int((int)(boardSize[0] / 2.0f)-5, (int)(boardSize[1] / 2.0f), (int)(boardSize[2] / 2.0f) + 15);
            GDUtils.FillEllipsoid(FillSeedPod, seedPodCenter, 7, 7, 7);

            // Some t-cells floating in there somewhere.
            GDVector3Int globalCenter = new GDVector3Int((int)(boardSize[0] / 2.0f), 5, 5);
            // Four T-cell blobs go near (half board width, 5, 5), each offset by GDUtils random
            // values divided by 20 minus 2 and sized 2 plus random values divided by 25.
            for (int i = 0;i < 4;i++)
            {
                GDVector3Int localOffset = new GDVector3Int((int)GDUtils.Random() / 20 - 2, (int)GDUtils.Random2() / 20 - 2, (int)GDUtils.Random3() / 20 - 2);
                GDUtils.FillEllipsoid(FillTCell, globalCenter + localOffset, 2 + (int)GDUtils.Random() / 25, 2 + (int)GDUtils.Random2() / 25, 2 + (int)GDUtils.Random3() / 25);
            }        

            (game as Cell).LoadScreenMove(1.0f);
        }


        public override void FillMembrane(GDCell cell)
        {
            // Determine the angle for the pixel.
            float x = cell.voxel.X - game.BoardSize[0] / 2;
            // A cell with an X offset of zero would divide by zero in the arctangent, so it takes
            // column 100, the top of the range.
            int theta = 100;
            if (x != 0)
            {
                // The angle is shifted by pi/2 into 0..pi and scaled to 0..100; with equal X and Y
                // offsets atan gives pi/4, so theta is 75, and points mirrored through the center
                // share a column.
                theta = (int)(cylindricalScale * ((float)Math.Atan((cell.voxel.Y - game.BoardSize[1] / 2) / x) + 0.5f * (float)Math.PI));
            }

            // The row is the cell's Z and the column is theta, so the texture must be wider than
            // 100 pixels and have at least as many rows as the board's Z extent.
            Color color = membranePixels[cell.voxel.Z * membraneTexture.Width + theta];
            // Alpha is forced to 34 before packing, and the packed color is stored both as the
            // cell modifier and as the voxel color.
            color.A = 34;
            cell.cellType = (int)CellTypes.Membrane;
            cell.cellState = 0;
            cell.cellModifier = (int)color.PackedValue;
            cell.voxel.color = (int)color.PackedValue;
        }

        public virtual void FillSeedPod(GDCell cell)
        {
            float distance = (float)Math.Sqrt((cell.voxel.X - seedPodCenter.X) * (cell.voxel.X - seedPodCenter.X) +
                (cell.voxel.Y - seedPodCenter.Y) * (cell.voxel.Y - seedPodCenter.Y) +
                (cell.voxel.Z - seedPodCenter.Z) * (cell.voxel.Z - seedPodCenter.Z));

            // Rounding to whole units lets the tests below match the exact distances 2, 3 and 4.
            distance = (float)Math.Round(distance);

            // Cells at a rounded distance of 2 or 3 get chance 75 and cells at 4 get 50; the
            // center, distance 1 and anything at 5 or beyond keep a chance of 0.
            int drawSeedChance = 0;
            if (distance == 2 || distance == 3)
            {
                drawSeedChance = 75;
            }

            if (distance == 4)
            {
                drawSeedChance = 50;
            }
            
            int drawSeedChance1 = GDUtils.Random();

            // A roll below the chance makes a live jumping-start seed with modifier -65281;
            // otherwise the cell still becomes a seed, but a dud with a black modifier, so every
            // cell passed in becomes type Seed.
            if (drawSeedChance1 < drawSeedChance)
            {
                cell.cellType = (int)CellTypes.Seed;
                cell.cellState = (int)CellColors.JumpingStart;
                cell.cellModifier = -65281;
                cell.voxel.color = (int)CellColors.JumpingStart;
            }
            else
            {
                cell.cellType = (int)CellTypes.Seed;
                cell.cellState = (int)CellColors.DudSeedStart;
                cell.cellModifier = (int)Color.Black.PackedValue;
                cell.voxel.color = (int)CellColors.DudSeedStart;		              

            }
        }
        


        public override void UpdateState()
        {
            base.UpdateState();
            // base.UpdateState always runs first; the level checks below are skipped while the cut
            // scene or intro holds GameWon.
            if (game.GameState == GameState.GameWon)
            {
                return;
            }
            // The checks below run in a fixed order: no membrane at all, then the win test, then
            // the loss test.
            if (!counts.ContainsKey((int)CellTypes.JumpingCancer))
            {
                counts.Add((int)CellTypes.JumpingCancer, 0);
            }
            if (!counts.ContainsKey(8))
            {
                counts.Add(8, 0);
            }
            // Membrane missing from counts is treated as total membrane loss and ends the level at
            // once.
            if (!counts.ContainsKey((int)CellTypes.Membrane))
            {
                DoneMessage = "LevelLost";
                CallData = CellLevelLostReason.MembraneFailed;
                End();
                return;
            }
            // A win needs both the jumping cancer count at or under 2000 and the type-8 count at or
            // under 25. Both counts were given a zero entry above, so a type that has disappeared
            // counts as zero rather than throwing.
            if (counts[(int)CellTypes.JumpingCancer] <= cancerThresholdWin && counts[8] <= seedThresholdWin)
            {
                DoneMessage = "LevelWon";
                CallData = CellLevelWonReason.ContainedAdequately;
                End();
                return;
            }

            // This runs after the win test, so cancer at 1500, a type-8 count of 20 and membrane
            // at 15000 ends as a win even though the membrane is under the 20000 loss line.
            if (counts[(int)CellTypes.Membrane] <= membraneThresholdLose || counts[(int)CellTypes.JumpingCancer] >= cancerThresholdLose)
            {
                DoneMessage = "LevelLost";
                CallData = CellLevelLostReason.MembraneFailed;
                End();
                return;
            }
        }

        public override void UpdateVoice()
        {
            base.UpdateVoice();
        }

        /// <summary>
        /// Removes introScript from the process host if it is still queued, so its remaining steps
        /// are dropped, then unloads the voice sounds before base.End.
        /// </summary>
        public override void End()
        {
            if (game.processHost.Processables.Contains(introScript))
            {
                game.processHost.Remove(introScript);
            }

            game.audioManager.UnloadSound("Voice/CS02/CS02");
            game.audioManager.UnloadSound("Voice/Tut03/Tut03_intro");
            game.audioManager.UnloadSound("Voice/Tut03/tut03_help1");

            base.End();
        }

        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);
        }
	}
}
