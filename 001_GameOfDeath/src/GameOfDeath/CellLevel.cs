/*
 * Runs one playable level of the cell simulation, from board setup through HUD drawing, music and
 * spoken commentary. Preload clears the board and starts a background thread that runs BuildLevel,
 * PreloadThreaded, InitializeVoice and InitializeHUD, then hides the load screen; StartFinalize
 * registers the level as a stats listener and schedules StartMusic and PlayIntro. Each "NewStats"
 * message calls UpdateState, which recomputes a failure score to pick songs, moves the cancer,
 * circuit, seed and membrane gauges through Won/Winning/Normal/Losing/Lost, and may queue a
 * computer voice line or an ambient moan. Voice playback reuses SEProcess chains built once in the
 * constructor; one line plays at a time and one more can wait in a single queue slot. The rest are
 * helpers that fill voxels for level building, grow a random vine of spheres, and format numbers
 * into a shared StringBuilder for the HUD.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SimpleEngine;
using GameOfDeath;
using CellLib;

namespace GameOfDeath
{
    /// <summary>
    /// Base level that subclasses extend through BuildLevel, PlayIntro, StartMusic, the Preload*
    /// hooks and the UpdateVoiceFor* methods. The public threshold fields must be set before
    /// InitializeHUD runs, because the gauge radii and line rectangles are computed there once and
    /// are not recomputed while drawing.
    /// </summary>
    public class CellLevel : GDLevel
    {

        /// <summary>
        /// Bands of cancer count that UpdateVoiceForCancerSize reports. The band last reported is
        /// kept in voiceLastCancerSize, so a band is not announced again until the count has moved
        /// into a different band.
        /// </summary>
        public enum CancerSizeComment
        {
            None,
            NearlyGone,
            Invading,
            Overgrown,
            Critical
        }

        /// <summary>
        /// Trend categories for cancer commentary; voiceLastCancerFight holds one of these and
        /// starts at None.
        /// </summary>
        public enum CancerFightComment
        {
            None,
            StillStrong,
            Growing,
            Shrinking
        }

        /// <summary>
        /// Circuit counterpart of CancerSizeComment. UpdateVoiceForCircuitSize also sets None when
        /// the count reaches zero, which lets the NearlyGone band be announced again.
        /// </summary>
        public enum CircuitSizeComment
        {
            None,
            NearlyGone,
            Invading,
            Overgrown,
            Critical
        }

        /// <summary>
        /// Trend categories for circuit commentary, held in voiceLastCircuitFight.
        /// </summary>
        public enum CircuitFightComment
        {
            None,
            StillStrong,
            Growing,
            Shrinking
        }

        /// <summary>
        /// Membrane bands run the other way from the cancer bands: NearlyGone is the fewest
        /// membrane cells and Fine the most.
        /// </summary>
        public enum MembraneSizeComment
        {
            None,
            NearlyGone,
            Weakened,
            Damaged,
            Fine
        }

        protected bool stopMusicWhenDone = true;

        /// <summary>
        /// When false, UpdateState skips the whole failure-score block, so the song is left as it
        /// is and lastFailureScore stops updating.
        /// </summary>
        protected bool updateFailureSongs = true;

        /// <summary>
        /// Lifecycle marker: Frozen on construction, Loading once Preload runs, Playing at the end
        /// of StartFinalize, and Simulating once End runs.
        /// </summary>
        public CellLevelStates State = CellLevelStates.Frozen;
        
        /// <summary>
        /// Taken from the game in the constructor. The HUD draw methods queue into it and assume
        /// the caller has already begun the batch.
        /// </summary>
        public SpriteBatch spriteBatch;                                             //primary sprite batch for the game

        //IMPORTANT assets used directly be the level model
        public Texture2D texture;                                                   //primary game texture, could probably do away with. Only used for HUD draw -- that's it
        /// <summary>
        /// Copied from the game in Preload; DrawCircle sets its Thickness and BaseColor parameters
        /// per call, so Preload must run before any HUD draw.
        /// </summary>
        Effect circleEffect;                                                        //instanced model for all bud draw calls
        /// <summary>
        /// Also copied in Preload. DrawCircle moves it by writing CenterAndDiameter before each
        /// render.
        /// </summary>
        SECircleCenteredQuad circleQuad;                                            //model used for all bud drawing calls

        /// <summary>
        /// The game's stats tracker. TypeCounts is keyed by a CellTypes value cast to int, and a
        /// type with no entry is treated as absent by the HUD code.
        /// </summary>
        protected GDStats stats;

        /// <summary>
        /// Song field for subclasses; the base methods pick songs by name through SetSongTarget
        /// instead of reading this field.
        /// </summary>
        protected Song music;                                                       //the song for this level

        /// <summary>
        /// Duration of the first pauser in StartFinalize's script, before StartMusic runs.
        /// </summary>
        public int pauseBeforeMusic = 25;                                                    //for any pacing moves you need to do before starting the song
        /// <summary>
        /// Second pauser in the same series, counted after StartMusic, so PlayIntro starts
        /// pauseBeforeMusic + pauseBeforeIntro after StartFinalize (75 with the defaults).
        /// </summary>
        public int pauseBeforeIntro = 50;                                                    //for any intro scripting you need to do before calling PlayIntro

        /// <summary>
        /// Built by PlayTransitionDialogue. End uses its Name to remove it from the game's
        /// persistent process list.
        /// </summary>
        SEProcess transitionDialogue;                                               //used for when you turn in a successful level, you can play a line while transitioning to the next location

        /// <summary>
        /// Failure score from the previous UpdateState, where 1 means healthy. UpdateState compares
        /// it with the new score to spot the crossing back above 0.6; InitializeHUD resets it to 1.
        /// </summary>
        public float lastFailureScore = 1f;

        /// <summary>
        /// Latch so that the membrane shed effect starts once, the first time the membrane count
        /// drops below membraneThresholdDamaged. InitializeHUD clears it.
        /// </summary>
        bool membraneDamaged = false;

        /// <summary>
        /// Reusable cell-change record passed by pointer to WriteCell in FillJumpingCancer. The
        /// constructor presets its type, state and change flags, so each write only updates
        /// modifier, colour and coordinates. Being taken with fixed, it is a value type stored in
        /// this object.
        /// </summary>
        protected GDCellChangeList ac;

        /// <summary>
        /// Largest 16:9 box that fits the screen less a 60-pixel width margin and a 40-pixel height
        /// margin, set in the constructor.
        /// </summary>
        public Point safeArea;
        /// <summary>
        /// Smaller of the width and height ratios of safeArea to a 1024x576 reference;
        /// GetPanelExtentCentered scales textures by it.
        /// </summary>
        public float scale;
        /// <summary>
        /// safeArea centred on the screen.
        /// </summary>
        public Rectangle drawRect;
        /// <summary>
        /// Screen midpoint in pixels; GetPanelExtentCentered centres panels on it.
        /// </summary>
        public Point screenCenter;

        //debris level adjustments, for debris demo we need to tweak these numbers up to ensure the clouds proliferate
        public int cancerInitialSproutTime = 300;                                           //prolif coeff when a cancer first hits the membrane
        public float cancerInitialSproutVariation = 1;                                      //amound of randomness in the time to prolif when a cancer first hits membrane
        public int cancerInitialSproutChance1 = 99;                                         //random chance out of 100 that an incoming cancer will become a stem cell instead of a prolif pump
        public int cancerInitialSproutChance2 = 75;                                         //random chance out of 100 that an incoming cancer will become a stem cell if the above branch didn't hit
        /// <summary>
        /// Tuning field for subclasses; the base class does not push it into JumpingCancer the way
        /// Preload does with the chance and speed fields.
        /// </summary>
        public int sproutHatchTime = 1000;                                                  //the amount of time after a stem cell is generated that it trickles into the membrane
        public int sproutGestationTime = 5000;                                             //the time after which a stem cell will become a prolif pump after it is created
        public int cancerInhibitionFactor = 92;                                             //inhibition factor
        public int cancerSpeedInMembrane = 4;                                              //and an inverse measure of how fast cancers move through spaces that are already inhibited
        public int budFormationChance1 = 2;                                                 //chance out of 100 that a prolif pump will create a stem cell every cycle
        /// <summary>
        /// Preload copies this and budFormationChance1 into JumpingCancer's static fields together
        /// with the speed and inhibition values.
        /// </summary>
        public int budFormationChance2 = 10;

        /// <summary>
        /// Candidate voice lines gathered during one UpdateVoice pass. The UpdateVoiceFor* methods
        /// append at scratchStringIndex, and ChooseVoiceLine compacts the list in place and picks
        /// one. It has 200 slots, and the index returns to 0 at the start of each UpdateVoice.
        /// </summary>
        public string[] scratchStringArray = new string[200];
        /// <summary>
        /// Number of valid entries in scratchStringArray; InitializeVoice and UpdateVoice reset it
        /// to 0.
        /// </summary>
        public int scratchStringIndex = 0;

        //geometry for marrow
        protected int LSystemRadius = 3;                                                    //start radius for the l system, pretty much set it to whatever a bud can replicate into at the start
        /// <summary>
        /// LSystemGrowVine overwrites this before each draw call, and DrawMarrow replaces it with
        /// its transformed value.
        /// </summary>
        protected GDVector3Int LSystemCenter;                                               //center of the current system, always defaults to origin an it's up to you to adjust it
        /// <summary>
        /// Allocated at 40x40x40 by LSystemInit, indexed by grid step rather than voxel, and reset
        /// by LSystemClear. Cells are marked before LSystemGrowVine recurses, so a grid slot is
        /// drawn at most once per growth.
        /// </summary>
        protected bool[,,] LSystemCellWritten;                      //map of cells already traversed, used for determining survival and stopping
        protected GDVector3Int LSystemStart;                                                //some systems need a start more than a center, but LSystemCenter will always be the current point
        /// <summary>
        /// DrawMarrow applies this to LSystemCenter and keeps the result, so a transform that is
        /// not the identity compounds if the same centre is drawn again.
        /// </summary>
        protected Matrix LSystemTransform = Matrix.Identity;                                   //allows each regrowth to already have the next transform to apply, not an integer as sometimes they'd have to be ~= 1.0f or ~= 0.9f
        /// <summary>
        /// Upper grid bounds checked by LSystemGrowVine before stepping in +x, +y or +z.
        /// </summary>
        public GDVector3Int LSystemRange;                                              //range of the current L System, the bounds, used to prevent overflow in some grow vine systems
        /// <summary>
        /// Called once for each grid slot the vine visits; LSystemInit sets it to the no-op
        /// LSystemNullFunction.
        /// </summary>
        protected SEDelegateNoArgs LSystemDrawFunction;                             //you can assigne a custom draw function to be called each growth iteration
        /// <summary>
        /// Indices 0 to 5 gate steps toward -x, +x, -y, +y, -z and +z in LSystemGrowVine; each
        /// entry is compared against a fresh GDUtils.Random() roll. LSystemInit fills it with
        /// zeros, so no branching happens until a level sets it.
        /// </summary>
        protected int[] LSystemProbabilityVector;                                           //6-tuple of levels that define vector to then branch, a 4-length prob vector of all 25% chance to branch, would be [25, 25, 25, 25, 5, 5] for a premium fractal tree

        /// <summary>
        /// Texel grid read by FillMarrow as [row, column], with an offset of radius + 10 from the
        /// sphere centre.
        /// </summary>
        public Color[,] marrowPixels;  //this will allow for an L-system draw that reads from this texture to host the marrow texture, mapping its own circles to the pixels of the texture
        public Texture2D marrowTexture;

        /// <summary>
        /// Foreground and background colours given to every widget made by GetTutorialText.
        /// </summary>
        protected Color visualTutorialTextColor = new Color(113, 221, 113);
        protected Color visualTutorialTextBackgroundColor = Color.DarkGreen;

        /// <summary>
        /// Starts as a copy of hudSeedTextColor with alpha raised to 170; Color is a struct, so
        /// changing A here leaves the seed colour alone. HUDSetDarkColors copies it again.
        /// </summary>
        protected Color hudOrdersColor;                             //current instructions for the player
        /// <summary>
        /// Text drawn by DrawHUD under the gauges whenever the game is not paused. The single space
        /// draws nothing visible.
        /// </summary>
        protected string hudOrders = " ";
        /// <summary>
        /// Pixel offset between the upper and lower line of each gauge; the short vertical jig
        /// joining them is hudJigSize + 2 tall.
        /// </summary>
        protected int hudJigSize = 15;
        /// <summary>
        /// Gap, as a multiple of the gauge radius, that InitializeHUD leaves between each gauge
        /// circle and one edge of the title-safe area.
        /// </summary>
        protected float hudCircleSpacing = 1.92f;
        /// <summary>
        /// True for a single DrawHUD pass each time a measure boundary passes during play. The
        /// per-gauge draw methods start burst effects on that pass.
        /// </summary>
        protected bool timeForBurst = true;

        /// <summary>
        /// Set in DrawHUD to the next whole multiple of musicMeasureLength after
        /// jumpTrackStartTime.
        /// </summary>
        protected long burstNextTime = 0;                                                   //timed on music ticks, every quarter note, at that time each circle shader delivers a "burst"

        //cancer hud 
        public int cancerThresholdNearlyGone = 5000;
        public int cancerThresholdInvading = 10000;
        public int cancerThresholdOvergrown = 20000;
        public int cancerThresholdCritical = 30000;
        public int cancerThresholdLose = 40000;
        public int cancerThresholdWin = 2000;
        public int cancerThresholdWinningRegion = 3000;
        public int cancerThresholdLosingRegion = 10000;
        protected bool hudCancerDraw = false;                       //is the cancer hud showing this level?
        /// <summary>
        /// UpdateVoice appends the current cancer count at most once per cancerSampleInterval;
        /// UpdateVoiceForCancerFight compares the last three entries.
        /// </summary>
        public List<int> cancerSamples = new List<int>() {};               //use this to track how many cancers there are at any given moment (sampled regularly)
        /// <summary>
        /// Compared with SECore.now minus lastCancerSampleTime in UpdateVoice.
        /// </summary>
        public int cancerSampleInterval = 30000;                            //how often to sample the number of cancers currently in the sim
        /// <summary>
        /// Pixel centre of the cancer gauge, near the lower-right corner of the title-safe area;
        /// set in InitializeHUD.
        /// </summary>
        protected Vector2 hudCancerCenter;                          //the position of the central animation on screen
        /// <summary>
        /// The same centre in the -1..1 coordinates DrawCircle hands to the circle shader.
        /// </summary>
        protected Vector2 hudCancerCenterTransformed;               //converted to shader coordinates for the animation
        /// <summary>
        /// Outer radius, 5% of the title-safe height (36 pixels for a 720-pixel safe area).
        /// </summary>
        protected float hudCancerRadius;                            //radius of hte winning animation
        /// <summary>
        /// Radius of the goal ring, scaled like the fill circle: (win + padding) / (lose + padding)
        /// of hudCancerRadius. With the defaults that is 3000 / 41000 × 36 ≈ 2.6 pixels.
        /// </summary>
        protected float hudCancerWinRadius;                         //radius of the winning region animation
        Rectangle hudCancerLine1Rect;                               //the hud line above the hud animation
        Rectangle hudCancerJigRect;                                 //the line that juts up and links the hud animations
        Rectangle hudCancerLine2Rect;                               //the line below the hud animations
        /// <summary>
        /// When false, DrawHUDCancer lowers the gauge alphas to 15 or 40 so it reads as inactive.
        /// UpdateState still runs its state machine.
        /// </summary>
        protected bool hudCancerBeingScored = true;                    //should the cancers be counted towards your score, this is what the stat tracker loop checks every frame
        /// <summary>
        /// The padding is added to both the count and the lose threshold when sizing the fill
        /// circle, so zero cancers still shows (1000 + 0) / (1000 + 40000) ≈ 2.4% of the radius,
        /// and small counts move the circle less.
        /// </summary>
        protected int hudCancerCenterPadding = 1000;                //inflate the center of the graph to make bigger changes, in levels where you may start the "so-so" range at a small total of game entities, you don't want to be able to pass the level by being alive still
        /// <summary>
        /// When false, a Winning or Won result is forced back to Normal at the end of the cancer
        /// block in UpdateState, and the win sound and implode bursts are skipped.
        /// </summary>
        protected bool hudCancerShowWinning = true;                 //play band win animations?
        /// <summary>
        /// When false, Losing and Lost are forced back to Normal and the lose sound is skipped.
        /// </summary>
        protected bool hudCancerShowLosing = true;                  //play iridescent fail band and failure song?
        protected Color hudCancerLineColor = new Color(200, 100, 200, 60);               //color "non-animated" lines with this color (for each)
        protected Color hudCancerTextColor = new Color(200, 100, 200, 60);              //color for text, not important
        protected Color hudCancerFillColor = new Color(200, 100, 200, 100);             //color for the filling center circle that expands
        protected Color hudCancerGoalColor = Color.Yellow;              //color for the win region
        protected Color hudCancerLoseColor = Color.Red;             //color for the lose HUD strip
        protected Color[] hudCancerPulseColors = { new Color(255, 0, 255, 100), new Color(255, 20, 255, 110), new Color(255, 40, 255, 120), new Color(255, 60, 255, 130),
                                                      new Color(255, 80, 255, 140), new Color(255, 100, 255, 150), new Color(255, 120, 255, 160), new Color(255, 140, 255, 170),
                                                      new Color(255, 120, 255, 160), new Color(255, 100, 255, 150), new Color(255, 80, 255, 140), new Color(255, 60, 255, 130),
                                                      new Color(255, 40, 255, 120), new Color(255, 20, 255, 110), };
        /// <summary>
        /// Line colour in the Won state, and the WinColor handed to both cancer line effects.
        /// </summary>
        private Color hudCancerWonColor = new Color(255, 140, 255, 170);              //color for the win strip in the hud
        /// <summary>
        /// Starts at Won, so the first UpdateState that finds the cancer count in another band runs
        /// that band's entry branch.
        /// </summary>
        protected HUDState hudCancerState = HUDState.Won;                               //the current state of the cancer hud
        /// <summary>
        /// Setting through this property resets the flicker counter when entering Losing and the
        /// pulse counter when entering Winning. UpdateState writes the field directly when it
        /// suppresses effects, which skips those resets.
        /// </summary>
        public HUDState HUDCancerState
        {
            get { return hudCancerState; }
            set
            {
                hudCancerState = value;
                switch (hudCancerState)
                {
                    case HUDState.Losing: hudCancerFlicker = 0; break;
                    case HUDState.Winning: hudCancerPulse = 0; break;
                }
            }
        }
        /// <summary>
        /// Toggled between 0 and 1 while Losing; 0 selects the dark grey line colour on the frame
        /// of a toggle check.
        /// </summary>
        protected int hudCancerFlicker = 0;                         //for winning/losing strips on the hud
        protected int hudCancerPulse = 0;                           //so they may rise and fall with sound
        /// <summary>
        /// SECore.now of the last flicker check; the Losing branch checks again once more than 100
        /// units have passed.
        /// </summary>
        protected long hudCancerLastTime = 0;                       //lost/win/losing strips do not necessarily update every frame, this let's you know how much time has passed

        //circuit hud
        public int circuitThresholdNearlyGone = 2000;
        public int circuitThresholdInvading = 4000;
        public int circuitThresholdOvergrown = 7000;
        public int circuitThresholdCritical = 15000;
        public int circuitThresholdLose = 20000;
        public int circuitThresholdWin = 1000;
        public int circuitThresholdWinningRegion = 3000;
        public int circuitThresholdLosingRegion = 5000;
        protected bool hudCircuitDraw = false;                      //is the circuit hud showing in this level?
        /// <summary>
        /// Filled by UpdateVoice on the same pattern as cancerSamples, at most once per
        /// circuitSampleInterval.
        /// </summary>
        public List<int> circuitSamples = new List<int>() { };              //use this to track how many circuit there are at any given moment (sampled regularly)
        public int circuitSampleInterval = 30000;                           //how often to sample the number of circuits currently in the sim
        /// <summary>
        /// Pixel centre of the circuit gauge near the upper-left corner of the title-safe area.
        /// </summary>
        protected Vector2 hudCircuitCenter;                         //the position of the central animation on screen
        protected Vector2 hudCircuitCenterTransformed;              //converted to shader coordinates for the animation
        protected float hudCircuitRadius;                           //radius of hte winning animation
        /// <summary>
        /// Goal ring radius: (1000 + 20) / (20000 + 20) of the outer radius with the defaults,
        /// about 1.8 pixels when the radius is 36.
        /// </summary>
        protected float hudCircuitWinRadius;                        //radius of the winning region animation
        Rectangle hudCircuitLine1Rect;                              //the hud line above the hud animation
        Rectangle hudCircuitJigRect;                                //the line that juts up and links the hud animations
        Rectangle hudCircuitLine2Rect;                              //the line below the hud animations
        protected bool hudCircuitBeingScored = true;                   //should the Circuit be counted towards your score, this is what the stat tracker loop checks every frame
        /// <summary>
        /// Padding for the circuit fill circle, which is small here, so the circle tracks the raw
        /// count closely.
        /// </summary>
        protected int hudCircuitCenterPadding = 20;                 //inflate the center of the graph to make bigger changes, in levels where you may start the "so-so" range at a small total of game entities, you don't want to be able to pass the level by being alive still
        protected bool hudCircuitShowWinning = true;                //play band win animations?
        protected bool hudCircuitShowLosing = true;                 //play iridescent fail band and failure song?
        /// <summary>
        /// When false, circuit counts are left out of the failure score that picks the failure
        /// song.
        /// </summary>
        protected bool hudCircuitDrivesDynamicMusic = true;         //the setting based on hte number of circuits in the simulation can dynamically trigger effects in the music -- you might want to turn this off, for instance, if you want the music to remain static until an event triggers it.
        protected Color hudCircuitLineColor = new Color(255, 100, 100, 60);              //color "non-animated" lines with this color (for each)
        protected Color hudCircuitTextColor = new Color(255, 100, 100, 60);             //color for text, not important
        protected Color hudCircuitFillColor = new Color(255, 0, 0, 100);            //color for the filling center circle that expands
        protected Color hudCircuitGoalColor = Color.Yellow;             //color for the win region
        protected Color hudCircuitLoseColor = Color.Red;            //color for the lose HUD strip
        protected Color[] hudCircuitPulseColors = { new Color(255, 0, 0, 100), new Color(255, 20, 0, 110), new Color(255, 40, 0, 120), new Color(255, 60, 0, 130),
                                                      new Color(255, 80, 0, 140), new Color(255, 100, 0, 150), new Color(255, 120, 0, 160), new Color(255, 140, 0, 170),
                                                      new Color(255, 120, 0, 160), new Color(255, 100, 0, 150), new Color(255, 80, 0, 140), new Color(255, 60, 0, 130),
                                                      new Color(255, 40, 0, 120), new Color(255, 20, 0, 110), };
        /// <summary>
        /// Won line colour and the effects' WinColor for the circuit gauge. HUDSetDarkColors does
        /// not change it.
        /// </summary>
        private Color hudCircuitWonColor = new Color(255, 0, 0, 170);             //color for the win strip in the hud
        protected HUDState hudCircuitState = HUDState.Won;                              //the current state of the circuit hud
        /// <summary>
        /// Same reset rules as HUDCancerState: flicker resets on entering Losing and pulse resets
        /// on entering Winning.
        /// </summary>
        public HUDState HUDCircuitState
        {
            get { return hudCircuitState; }
            set
            {
                hudCircuitState = value;
                switch (hudCircuitState)
                {
                    case HUDState.Losing: hudCircuitFlicker = 0; break;
                    case HUDState.Winning: hudCircuitPulse = 0; break;
                }
            }
        }
        protected int hudCircuitFlicker = 0;                        //for winning/losing strips on the hud
        protected int hudCircuitPulse = 0;                          //so they may rise and fall with sound
        protected long hudCircuitLastTime = 0;                      //lost/win/losing strips do not necessarily update every frame, this let's you know how much time has passed

        //t cell hud
        public int seedThresholdStart = 20000;                          //t cell seed or enemy nanite count at beginning and what hud lengths are relative to
        public int seedThresholdLose = 20000;                           //t cell seed or enemy nanite count after which goes peach and false lark plays
        /// <summary>
        /// Left at 0 unless a level sets it, which makes the seed Won band exactly zero seeds. The
        /// other seed defaults give Winning from 1 to 100, Normal from 101 to 19989, Losing from
        /// 19990 to 19999 and Lost from 20000.
        /// </summary>
        public int seedThresholdWin;
        public int seedThresholdWinningRegion = 100;
        public int seedThresholdLosingRegion = 10;
        /// <summary>
        /// Enables DrawHUDSeed and the seed block in UpdateState. DrawHUD also uses it to decide
        /// where the orders text goes.
        /// </summary>
        protected bool hudSeedDraw = false;                         //is the seed hud displaying this level?
        /// <summary>
        /// Pixel centre of the seed gauge, in the lower-right corner above the cancer gauge's row.
        /// </summary>
        protected Vector2 hudSeedCenter;                            //the center of hte hud strips
        protected Vector2 hudSeedCenterTransformed;                 //shader coordinates of the center of the hud strips
        protected float hudSeedRadius;                              //brightly lit circle with current size radius
        protected float hudSeedWinRadius;                           //ilumination radius for winning threshold
        protected float hudSeedStartRadius;                         //ilumination radius for the starting count threshold
        protected int hudSeedCenterPadding = 20;                    //inflate the center of the graph to make bigger changes, in levels where you may start the "so-so" range at a small total of game entities, you don't want to be able to pass the level by being alive still
        protected bool hudSeedShowWinning = true;                           //play band win animations?
        /// <summary>
        /// Defaults to false, so seed Losing and Lost are forced back to Normal, and the shed
        /// effect on entering Normal is skipped.
        /// </summary>
        protected bool hudSeedShowLosing;                                   //play iridescent fail band and failure song?
        protected bool hudSeedBeingScored = true;                           //should the seeds be counted towards your score
        Rectangle hudSeedLine1Rect;                                 //the hud line above the hud animation
        Rectangle hudSeedJigRect;                                   //the line that juts up and links the hud animations
        Rectangle hudSeedLine2Rect;                                 //the line below the hud animations
        protected Color hudSeedLineColor = new Color(100, 100, 100, 60);              //color "non-animated" lines with this color (for each)
        protected Color hudSeedTextColor = new Color(100, 100, 100, 60);             //color for text, not important
        protected Color hudSeedFillColor = new Color(200, 200, 255, 100);            //color for the filling center circle that expands
        protected Color hudSeedGoalColor = Color.Yellow;             //color for the win region
        protected Color hudSeedLoseColor = Color.Red;            //color for the lose HUD strip
        protected Color[] hudSeedPulseColors = {  new Color(120, 120, 120, 100), new Color(140, 140, 140, 100), new Color(160, 160, 160, 100), new Color(180, 180, 180, 100),
                                                      new Color(200, 200, 200, 100), new Color(220, 220, 220, 100), new Color(240, 240, 240, 100), new Color(255, 255, 255, 100),
                                                      new Color(240, 240, 240, 100), new Color(220, 220, 220, 100), new Color(200, 200, 200, 100), new Color(180, 180, 180, 100),
                                                      new Color(160, 160, 160, 100), new Color(140, 140, 140, 100), };
        private Color hudSeedWonColor = new Color(255, 255, 255, 100);             //color for the win strip in the hud
        protected HUDState hudSeedState = HUDState.Won;                                 //the current state of the seed hud
        public HUDState HUDSeedState
        {
            get { return hudSeedState; }
            set
            {
                hudSeedState = value;
                switch (hudSeedState)
                {
                    case HUDState.Losing: hudSeedFlicker = 0; break;
                    case HUDState.Winning: hudSeedPulse = 0; break;
                }
            }
        }
        protected int hudSeedFlicker = 0;                           //for winning/losing strips on the hud
        protected int hudSeedPulse = 0;                             //so they may rise and fall with sound
        protected long hudSeedLastTime = 0;                         //lost/win/losing strips do not necessarily update every frame, this let's you know how much time has passed
        /// <summary>
        /// The manual count can be negative; DrawHUDSeed clamps it to 0 before drawing, while
        /// UpdateState uses it as it is.
        /// </summary>
        public bool hudSeedUseManualCount = false;                  //rather than using the internal seed count, use the game's EnemySeedCount, which a heartbeat function can copy an object's count into

        //membrane hud
        public int membraneThresholdNearlyGone = 6000;
        public int membraneThresholdWeakened = 10000;
        public int membraneThresholdDamaged = 25000;
        public int membraneThresholdFine = 40000;
        public int membraneThresholdLose;
        public int membraneThresholdStart = 20000;
        public int membraneThresholdWin = 3001;                                // 3001 represents infinity for this module, we don't need a separate "player lost" band
        public int membraneThresholdWinningRegion;
        public int membraneThresholdLosingRegion = 3000;
        /// <summary>
        /// Enables DrawHUDMembrane, the membrane part of the failure score, and the membrane block
        /// of UpdateState.
        /// </summary>
        protected bool hudMembraneDraw = false;                         //is the seed hud displaying this level?
        /// <summary>
        /// Pixel centre of the membrane gauge near the upper-left corner, beside the circuit gauge.
        /// </summary>
        protected Vector2 hudMembraneCenter;                            //the center of hte hud strips
        protected Vector2 hudMembraneCenterTransformed;                 //shader coordinates of the center of the hud strips
        protected float hudMembraneRadius;                              //brightly lit circle with current size radius
        /// <summary>
        /// (lose + padding) / (start + padding + 1) of the outer radius: 3000 / 23001 × 36 ≈ 4.7
        /// pixels with the defaults.
        /// </summary>
        protected float hudMembraneLoseRadius;                           //ilumination radius for loseing threshold (the goal no mattere what, we don't show an ilumination level for membrane in this sense
        protected float hudMembraneStartRadius;                         //ilumination radius for the starting count threshold
        /// <summary>
        /// (win + padding) / (start + padding + 1) of the outer radius: 6001 / 23001 × 36 ≈ 9.4
        /// pixels with the defaults. DrawHUDMembrane draws its rings from the lose and outer radii.
        /// </summary>
        protected float hudMembraneWinRadius;
        /// <summary>
        /// Large padding, so the membrane fill circle changes slowly compared with the raw count.
        /// </summary>
        protected int hudMembraneCenterPadding = 3000;                    //inflate the center of the graph to make bigger changes, in levels where you may start the "so-so" range at a small total of game entities, you don't want to be able to pass the level by being alive still
        /// <summary>
        /// Defaults to false, so with the defaults a membrane Won state is forced back to Normal
        /// and no win sound plays.
        /// </summary>
        protected bool hudMembraneShowWinning;                          //play band win animations?
        protected bool hudMembraneShowLosing = true;                 //play iridescent fail band and failure song?
        Rectangle hudMembraneLine1Rect;                                 //the hud line above the hud animation
        Rectangle hudMembraneJigRect;                                   //the line that juts up and links the hud animations
        Rectangle hudMembraneLine2Rect;                                 //the line below the hud animations
        protected bool hudMembraneBeingScored = true;                    //should the membrane be counted towards your score, this is what the stat tracker loop checks every frame
        protected Color hudMembraneLineColor = new Color(200, 200, 100, 60);              //color "non-animated" lines with this color (for each)
        protected Color hudMembraneTextColor = new Color(200, 200, 100, 60);            //color for text, not important
        protected Color hudMembraneFillColor = new Color(200, 200, 30, 100);            //color for the filling center circle that expands
        protected Color hudMembraneGoalColor = Color.Yellow;             //color for the win region
        protected Color hudMembraneLoseColor = Color.Red;            //color for the lose HUD strip
        protected Color[] hudMembranePulseColors = {  new Color(190, 190, 100, 190), new Color(200, 200, 80, 200), new Color(210, 10, 60, 210), new Color(220, 220, 40, 220),
                                                      new Color(230, 230, 20, 230), new Color(240, 240, 0, 240), new Color(250, 250, 0, 250), new Color(255, 255, 0, 255),
                                                      new Color(250, 250, 0, 250), new Color(240, 240, 0, 240), new Color(230, 230, 20 ,230), new Color(220, 220, 40, 220),
                                                      new Color(210, 10, 60, 210), new Color(200, 200, 80, 200), new Color(190, 190, 100, 190), };
        /// <summary>
        /// Used as the line colour for Normal, Winning and Won alike in DrawHUDMembrane.
        /// </summary>
        private Color hudMembraneWonColor = new Color(200, 200, 100, 200);             //color for the win strip in the hud
        protected HUDState hudMembraneState = HUDState.Won;                                 //the current state of the humemn hud
        /// <summary>
        /// Same reset rules as the other gauge properties.
        /// </summary>
        public HUDState HUDMembraneState
        {
            get { return hudMembraneState; }
            set
            {
                hudMembraneState = value;
                switch (hudMembraneState)
                {
                    case HUDState.Losing: hudMembraneFlicker = 0; break;
                    case HUDState.Winning: hudMembranePulse = 0; break;
                }
            }
        }
        protected int hudMembraneFlicker = 0;                           //for winning/losing strips on the hud
        protected int hudMembranePulse = 0;                             //so they may rise and fall with sound
        protected long hudMembraneLastTime = 0;                         //lost/win/losing strips do not necessarily update every frame, this let's you know how much time has passed

        //voice parameters
        public int voiceCoolDown = 40000;                             //how long in milliseconds until the next voice activates after a recent voice playback
        /// <summary>
        /// ChooseVoiceLine drops a candidate played less than this long ago, judged by its stamp in
        /// voiceLinesPlayed.
        /// </summary>
        public int voiceLineCooldown = 120000;
        public bool hudSoundWinningPlaying = false;                         //have we started playing the related states? losing playing while winning is happening shouldn't turn the sounds off
        /// <summary>
        /// HUDSetDarkColors changes this to black.
        /// </summary>
        public Color subtitleColor = Color.Maroon;                           //the color of the text in the subtitles
        public Color subtitleShadowColor = Color.Yellow;                     //the shadow color of the text
        //voice persistance variables
        public CancerSizeComment voiceLastCancerSize = CancerSizeComment.None;                 //we keep track of all the last played commentary and avoid repetition
        public CancerFightComment voiceLastCancerFight = CancerFightComment.None;
        public MembraneSizeComment voiceLastMembraneSize = MembraneSizeComment.None;
        public CircuitSizeComment voiceLastCircuitSize = CircuitSizeComment.None;
        public CircuitFightComment voiceLastCircuitFight = CircuitFightComment.None;
        public int computerPlayMode = 0;                                                //timed three-line dialogue
        /// <summary>
        /// Series run for one voice line: a setup delegator that randomises pause durations and
        /// starts computerTimeout, then sentenceTwo, which waits, plays the line and waits for it
        /// to stop, then a cleanup delegator that cancels the timeout and calls VoiceDone. It is
        /// built once and added to the process host again for each line.
        /// </summary>
        public SEProcess computerScript;
        /// <summary>
        /// Waits computerScriptBootPause and then adds computerScript to the host.
        /// PlayComputerVoice starts lines through this process rather than adding computerScript
        /// directly.
        /// </summary>
        public SEProcess computerScriptBooter;
        /// <summary>
        /// Waits 12000 and then ends computerScript and calls VoiceDone, so a line whose stop
        /// message never arrives cannot hold voicePlaying forever. The cleanup delegator ends it on
        /// the normal path.
        /// </summary>
        public SEProcess computerTimeout;
        /// <summary>
        /// 1000 at construction. The setup delegator sets it to 500 for later lines, and VoiceDone
        /// sets it to 3500 before starting a queued line.
        /// </summary>
        public SEPauser computerScriptBootPause;
        public SEPauser computerPause1;
        /// <summary>
        /// The setup delegator sets this to its random overlap value; it is the delay inside
        /// sentenceTwo before the line plays.
        /// </summary>
        public SEPauser computerPause2;
        public SEPauser computerPause3;
        public SEPauser computerPause4;
        /// <summary>
        /// Pauser that waits for the audio manager's "SoundStopped" message. The "" argument is a
        /// placeholder that the setup delegator replaces with the current line name on each run.
        /// </summary>
        public SEPauser computerLinePauser;
        /// <summary>
        /// Line being played by computerScript. StopVoice uses it to stop that sound.
        /// </summary>
        public string computerVoiceLineCurrent = null;
        /// <summary>
        /// Single-slot queue. A line requested while another is playing lands here and overwrites
        /// any line already waiting; VoiceDone starts it.
        /// </summary>
        public string computerVoiceLineQueued = null;
        /// <summary>
        /// Series: an initial pause, playing playAmbientSoundCurrent, running both light tweeners
        /// together, then stamping ambientVoiceLastFinishTime.
        /// </summary>
        private SEProcess playAmbient;                                                  //ambient moan voice lines
        private SEPauser playAmbientInitialPause;
        private SETweenerAmbientLight playAmbientTweenerLight;
        private SETweenerWhiteLight playWhiteTweenerLight;
        /// <summary>
        /// Set by UpdateVoiceAmbient before each run. The play delegator reads it through the
        /// game's current level, not through this instance.
        /// </summary>
        public string playAmbientSoundCurrent = "Voice/Global/g_moan_1";
        /// <summary>
        /// UpdateState starts a moan attempt only when this long has passed since
        /// ambientVoiceLastFinishTime.
        /// </summary>
        public long ambientVoiceCoolDown = 30000;
        /// <summary>
        /// End colour for the ambient light during a moan; PlayConfiguredMoan clamps it to 0..1 on
        /// each component.
        /// </summary>
        public Vector3 ambientThrobColor = new Vector3(0.5f, 0.0f, 0.0f);
        public Vector3 whiteThrobColor = new Vector3(0.7f, 0.7f, 0.7f);
        /// <summary>
        /// Set at the end of each moan and when a moan attempt starts. InitializeVoice sets it
        /// 20000 ahead of the clock, so with the 30000 cooldown the first attempt comes no sooner
        /// than 50000 after voice starts.
        /// </summary>
        public long ambientVoiceLastFinishTime = 0;

        //level end state variables
        StringBuilder strBuilder = new StringBuilder(1024);
        /// <summary>
        /// After the first UpdateState this refers to the same dictionary object as
        /// stats.TypeCounts, since it is a reference assignment, so later stat changes show through
        /// it too.
        /// </summary>
        protected Dictionary<int, int> counts = new Dictionary<int, int>();                                              //stats table
        /// <summary>
        /// Set in StartThreaded after BuildLevel and PreloadThreaded, so loading time is not
        /// counted. UpdateVoiceForStrategy compares against it.
        /// </summary>
        public long levelStartTime;                                                         //for special commentary on levels that last way too long
        public int tooLongDuration = 180000;                                                //time in miliseconds after which some of the complaining is going to happen
        /// <summary>
        /// Bit mask tested against a circuit cell's state in InsulateCircuits; a cell qualifies
        /// when its state shares at least one bit with the mask.
        /// </summary>
        int pulsableMask = 39;
        /// <summary>
        /// Scratch array for the 26 cells surrounding one voxel (a 3x3x3 block minus its centre),
        /// filled by GetAllNeighborsFast.
        /// </summary>
        protected GDCell[] neighborCells = new GDCell[26];


        /// <summary>
        /// Builds the screen geometry and the reusable voice and moan scripts. Board content is
        /// built later, in Preload and StartThreaded.
        /// </summary>
        public CellLevel(GDGame _game) : base(_game)
        {
            Name = "CellLevel";

            stats = game.Stats;

            // Registers the level as a Level brush type with the brush model's type system.
            Type = (int)GDBrushModel.GDBrushType.Level;

            spriteBatch = game.spriteBatch;

            // Orders text uses the seed text colour at alpha 170; the copy is a struct, so the
            // seed colour keeps its own alpha.
            hudOrdersColor = hudSeedTextColor;
            hudOrdersColor.A = 170;

            // Presets the change record as a budding jumping cancer with modifier 300.
            // FillJumpingCancer then only changes the modifier, colour and position for each cell,
            // and the preset state is what WriteCell applies.
            ac.cellType = (int)CellTypes.JumpingCancer;
            ac.cellTypeChanged = true;
            ac.colorChanged = true;
            ac.color = JumpingCancer.GetBudColor(300);
            ac.cellState = (int)JumpingCancerStates.Budding;
            ac.cellStateChanged = true;
            ac.cellModifierChanged = true;
            ac.cellModifier = 300;

            // Sends "LevelBuilt" and resets voice bookkeeping. Preload and StartThreaded call it
            // again later.
            InitializeVoice();

            // Margins taken off the height (buffer1) and the width (buffer2) before the 16:9 box
            // is fitted.
            int buffer1 = 40;
            int buffer2 = 60;
            //set the safe area
            int winHeight = game.screenHeight - buffer1;
            int winWidth = game.screenWidth - buffer2;
            // Picks the binding dimension. For a 1280x720 screen: winWidth 1220, winHeight 680;
            // 1220/1024 ≈ 1.191 is more than 680/576 ≈ 1.181, so height binds and safeArea becomes
            // (1208, 680).
            if (winWidth / 1024.0f > winHeight / 576.0f)
            {
                safeArea = new Point((int)(winHeight * (16.0f / 9.0f)), winHeight);
            }
            else
            {
                safeArea = new Point(winWidth, (int)(winWidth * (9.0f / 16.0f)));
            }

            // Scale is the smaller of the two ratios. In the 1280x720 example that is 1208/1024 ≈
            // 1.1797 rather than 680/576 ≈ 1.1806.
            float hScaleFactor = safeArea.Y / 576.0f;
            float wScaleFactor = safeArea.X / 1024.0f;
            scale = wScaleFactor;
            if (hScaleFactor < wScaleFactor)
            {
                scale = hScaleFactor;
            }

            // Centres the safe area: in the example the rectangle is (36, 20, 1208, 680).
            drawRect = new Rectangle((game.screenWidth - safeArea.X) / 2, (game.screenHeight - safeArea.Y) / 2, safeArea.X, safeArea.Y);
            screenCenter = new Point(game.screenWidth / 2, game.screenHeight / 2);

            playAmbient = new SEProcess();
            playAmbient.Type = SEProcessType.Series;
            // The 3000 here is replaced with 1000 by PlayConfiguredMoan before each moan run.
            playAmbientInitialPause = new SEPauser(3000);
            playAmbientTweenerLight = new SETweenerAmbientLight();
            playAmbientTweenerLight.Function = new SEFunctionBumpBetter();
            playWhiteTweenerLight = new SETweenerWhiteLight();
            playWhiteTweenerLight.Function = new SEFunctionBumpBetter();
            playAmbientSoundCurrent = "Voice/Global/g_moan_1";
            // Holds both light tweeners under a synchronizer processor, so the ambient and white
            // lights move at the same time rather than one after the other.
            SEProcess playLights = new SEProcess();
            playLights.Processor = new SEProcessSynchronizerStatic();
            playLights.Add(playAmbientTweenerLight);
            playLights.Add(playWhiteTweenerLight);
            playAmbient.Add(playAmbientInitialPause);
            playAmbient.Add(new SEDelegator((o) =>
            {
                // Plays at the player's moan volume setting, looking up the sound name through the
                // game's current level.
                game.audioManager.Play(((CellLevel)((Cell)game).Level).playAmbientSoundCurrent, ((Cell)game).saveGameData.Settings.MoanVolume);
            }));
            playAmbient.Add(playLights);
            // Stamped after the lights finish, so the ambient cooldown counts from the end of the
            // moan.
            playAmbient.Add(new SEDelegator((o) =>
            {
                ambientVoiceLastFinishTime = SECore.stopwatch.ElapsedMilliseconds;
            }));

            computerScript = new SEProcess();
            computerScript.Type = SEProcessType.Series;
            computerPause1 = new SEPauser();
            computerPause2 = new SEPauser();
            computerPause3 = new SEPauser();
            computerPause4 = new SEPauser();
            computerLinePauser = new SEPauser(game.audioManager, "SoundStopped", new object[] { "" });
            computerTimeout = new SEProcess();
            computerTimeout.Add(new SEPauser(12000));
            // Only ends computerScript if it is still hosted, then calls VoiceDone so a queued
            // line can start.
            computerTimeout.Add(new SEDelegator((o) =>
            {
                if (game.processHost.Processables.Contains(computerScript))
                {
                    computerScript.End();
                }
                VoiceDone();
            }));
            // Randomises the timing of a line. For example, with Random2 giving 10 and then 20:
            // first = 620, sentence = 740, overlap = 740, last = (620 + 740) × 3 = 4080. The low
            // branch gives overlap 518, first 1360 and sentence 100. The other branch adds extra =
            // 222, giving overlap 962, sentence 620 + 740 + 444 = 1804 and first 100.
            computerScript.Add(new SEDelegator((o) =>
            {
                // This affects the next boot, not the current one, which has already waited by the
                // time the delegator runs.
                computerScriptBootPause.duration = 500;
                int randomFirstLength = 500 + GDUtils.Random2() * 12;
                int randomSentenceLength = 500 + GDUtils.Random2() * 12;
                int randomOverlap = randomSentenceLength;
                int randomLastPause = (randomFirstLength + randomSentenceLength) * 3;
                //we want the last pauser to be three times the length of the two pauses, I'm going to do that by taking a random overlap between one and two and then a random pause overlap time, thus creating different overlapping scenarios
                //of the two tracks. I'm going to vary which is held off the longest based on my random overlap line. I'll also vary the time the second sentence plays for to add a little uncertainty to when it will end.
                if (GDUtils.Random() < 50)
                {
                    //if it's less than 50, we push the first sentence fully forward and reduce the overlap time, then push the second sentence back to make up the difference
                    randomOverlap = (int)(randomOverlap * 0.7f);
                    randomFirstLength = (randomFirstLength + randomSentenceLength);
                    randomSentenceLength = 100;
                }
                else
                {
                    //otherwise we keep the first sentence at all spot and add the overlap time on
                    int extraOverlap = (int)(randomOverlap * 0.3f);
                    randomOverlap = randomOverlap + extraOverlap;
                    randomSentenceLength = randomFirstLength + randomSentenceLength + extraOverlap * 2;
                    randomFirstLength = 100;
                }
                // Of these, only computerPause2 (the overlap) lies inside computerScript's
                // sequence, so it sets how long sentenceTwo waits before playing.
                computerPause1.duration = randomFirstLength;
                computerPause2.duration = randomOverlap;
                computerPause3.duration = randomSentenceLength;
                computerPause4.duration = randomLastPause;
                // Points the stop pauser at the current line so that it ends on that sound's
                // "SoundStopped" message.
                computerLinePauser.terminationMessage.args = new object[] { computerVoiceLineCurrent };
                computerPlayMode = GDUtils.Random(3);
                // The 12000 timeout clock starts when the script actually begins, not when the
                // line was requested.
                game.processHost.Add(computerTimeout);
            }));
            SEProcess timedLocal = new SEProcess();
            timedLocal.Processor = new SEProcessSynchronizerStatic();
            SEProcess sentenceOne = new SEProcess();
            sentenceOne.Add(computerPause1);
            SEProcess sentenceTwo = new SEProcess();
            sentenceTwo.Add(computerPause2);
            // Plays the line ducked at the player's computer voice volume and asks the audio
            // manager to watch it.
            sentenceTwo.Add(new SEDelegator((o) =>
            {
                game.audioManager.PlayDucked(computerVoiceLineCurrent, ((Cell)game).saveGameData.Settings.ComputerVoiceVolume);
                game.audioManager.Watch(computerVoiceLineCurrent);
            }));
            sentenceTwo.Add(computerLinePauser);
            // Gap after the line stops before cleanup runs, which spaces consecutive lines.
            sentenceTwo.Add(new SEPauser(3000));
            SEProcess lastPause = new SEProcess();
            lastPause.Add(computerPause3);
            SEProcess ducking = new SEProcess();
            ducking.Add(computerPause4);
            timedLocal.Add(sentenceOne);
            timedLocal.Add(sentenceTwo);
            timedLocal.Add(lastPause);
            // Only sentenceTwo is placed into computerScript, after the setup delegator.
            computerScript.Add(sentenceTwo);
            computerScript.Add(new SEDelegator((o) =>
            {
                // On the normal path the timeout is cancelled, so its own VoiceDone call does not
                // happen as well.
                if (game.processHost.Processables.Contains(computerTimeout))
                {
                    computerTimeout.End();
                }
                // For a dynamic sound, the instance count is set back to 0 once it has played;
                // PreloadComputerLine sets it to 3.
                if (game.audioManager.Sounds.ContainsKey(computerVoiceLineCurrent) && game.audioManager.Sounds[computerVoiceLineCurrent].Dynamic)
                {
                    game.audioManager.Sounds[computerVoiceLineCurrent].NumInstances = 0;
                }
                VoiceDone();
            }));

            computerScriptBooter = new SEProcess();
            computerScriptBooter.Type = SEProcessType.Series;
            computerScriptBootPause = new SEPauser(1000);
            computerScriptBooter.Add(computerScriptBootPause);
            computerScriptBooter.Add(new SEDelegator((o) =>
            {
                game.processHost.Add(computerScript);
            }));
        }

        
        /// <summary>
        /// Runs on the calling thread: subclass voice preloads, asset handles, pushing tuning into
        /// JumpingCancer, clearing the board, then starting StartThreaded on a new thread. The
        /// level is not playable when this returns.
        /// </summary>
        public override void Preload()
        {
            // Subclass preloads run before ClearGameBoard and InitializeVoice.
            PreloadVoiceForCancerSize();
            PreloadVoiceForCancerFight();
            PreloadVoiceForMembraneSize();

            State = CellLevelStates.Loading;
            // Default completion message, which holds unless later code replaces it.
            DoneMessage = "Aborted";

            texture = game.texture;
            circleEffect = game.circleEffect;
            circleQuad = game.circleQuad;

            // These are static fields on JumpingCancer, so the values from the most recent Preload
            // apply to every jumping cancer.
            JumpingCancer.budFormationChance1 = budFormationChance1;
            JumpingCancer.budFormationChance2 = budFormationChance2;
            JumpingCancer.cancerSpeedInMembrane = cancerSpeedInMembrane;
            JumpingCancer.cancerInhibitionFactor = cancerInhibitionFactor;

            ((Cell)game).spikeChargeCoeff = 75;     //so no one loses by accident

            //read in the marrow pixels, now for expediency the file has to have dimensions 39x39. In the future, it'll be cut up into different sized files.
            marrowPixels = GDUtils.LoadTextureData("Textures/marrow");

            //clear the model, make new board, assert voice actors before this, scripts come after
            game.ClearGameBoard();

			((Cell)game).StopLoopingSounds();

            InitializeVoice();

            // StartThreaded runs on a separate thread, so BuildLevel and PreloadThreaded overrides
            // run off the main loop while it keeps going.
            Thread preloadThread = new Thread(new ThreadStart(StartThreaded));
            preloadThread.Start();
        }


        /// <summary>
        /// Hook that runs on the background thread right after BuildLevel.
        /// </summary>
        public virtual void PreloadThreaded()
        {

        }

        public virtual void PreloadVoiceForCancerSize() { }
        public virtual void PreloadVoiceForCancerFight() { }
        public virtual void PreloadVoiceForMembraneSize() { }

        /// <summary>
        /// Loads a computer line and allows 3 instances of it; computerScript's cleanup sets
        /// dynamic sounds back to 0 instances after playing.
        /// </summary>
        public virtual void PreloadComputerLine(string name)
        {
            game.audioManager.LoadSound(name);
            game.audioManager.Sounds[name].NumInstances = 3;
        }

        /// <summary>
        /// Plays a line while the next level loads and runs the caller's delegator once both have
        /// happened, or after 15000 if either stalls. Three processes run side by side: one waits
        /// for the line's "SoundStopped", one waits for this level's "LevelBuilt" message, and one
        /// is the timeout. Whichever of the first two finishes second ends the timeout; if the
        /// timeout fires, it ends the other two. After that come a 1000 pause and the delegator.
        /// </summary>
        public void PlayTransitionDialogue(string soundName, SEDelegator delegator)
        {
            transitionDialogue = new SEProcess();
            transitionDialogue.Type = SEProcessType.Series;
            SEProcess orGroup = new SEProcess();
            orGroup.Processor = new SEProcessSynchronizerStatic();
            SEProcess waitForLevel = new SEProcess();
            SEProcess playLine = new SEProcess();
            SEProcess timeOutProcess = new SEProcess();
            playLine.Add(new SEPauser(game.audioManager, "SoundStopped", new object[] { soundName }));
            playLine.Add(new SEDelegator((o) =>
            {
                // Runs when the line has stopped; if the level was already built, both conditions
                // now hold and the timeout is cancelled.
                if (waitForLevel.Terminated)
                {
                    timeOutProcess.End();
                }
            }));
            int timeOutDuration = 15000;
            // "LevelBuilt" is the message InitializeVoice sends, and StartThreaded calls
            // InitializeVoice once BuildLevel has finished.
            waitForLevel.Add(new SEPauser(this, "LevelBuilt"));
            waitForLevel.Add(new SEDelegator((o) =>
            {
                if (playLine.Terminated)
                {
                    timeOutProcess.End();
                }
            }));
            timeOutProcess.Add(new SEPauser(timeOutDuration));
            timeOutProcess.Add(new SEDelegator((o) =>
            {
                waitForLevel.End();
                playLine.End();
            }));
            orGroup.Add(playLine);
            orGroup.Add(waitForLevel);
            orGroup.Add(timeOutProcess);
            transitionDialogue.Add(orGroup);
            transitionDialogue.Add(new SEPauser(1000));      //just to give a little breathing room after the previous line
            transitionDialogue.Add(delegator);
            // Goes through the normal voice path, so if another line is playing this one is
            // queued, and a later queue request would replace it.
            PlayComputerVoice(soundName);

            // Marks the script as persistent by name; End removes the name again.
            game.PersistentProcesses.Add(transitionDialogue.Name);
            game.processHost.Add(transitionDialogue);
        }

        public override void Start(long now)
        {
            base.Start(now);
        }

        /// <summary>
        /// Order matters here: the board is built first, then level-specific threaded preloads,
        /// then the start time is stamped, then "LevelBuilt" is sent through InitializeVoice.
        /// InitializeHUD reads thresholds a subclass may have set during building, and the load
        /// screen hides last, once reactivity has been computed.
        /// </summary>
        public virtual void StartThreaded()
        {
            BuildLevel();                           //build the level from the brush model, virtual function, if you do it right, this works no matter

            PreloadThreaded();                      //call the virtual PreloadThreaded, allow for specific dialogue related to level time
            
            levelStartTime = SECore.stopwatch.ElapsedMilliseconds;  //when finished, note the current time so you can reference how long the level is taking if you wish to comment on it

            InitializeVoice();

            InitializeHUD();

            game.gameReactor.reactor.CalculateReactivityAll();
            game.gameReactor.view.Refresh();

            //Once the above lines finish, we can safely say the game is playable (under the presumption that the level file we're using is mathcing the dimensions and canvas objects exactly)
            ((Cell)game).LoadScreenHide();
        }



        /// <summary>
        /// Runs once loading is done: resets the camera, cursor and stats, registers for
        /// "NewStats", and schedules music and intro through a timed series.
        /// </summary>
        public override void StartFinalize()
        {
            base.StartFinalize();

            ((Cell)game).SetCameraWide();

            game.MoveCursorToDefaultPosition();
            ((Cell)game).cursorOrientation = GDDirection.Down;

            stats.Reset();
            stats.Active = true;

            // Checks first, so the listener is not registered twice when StartFinalize runs again
            // on a restart.
            if (!stats.Listeners.Contains(this))
            {
                stats.Listeners.Add(this);
            }

            SEProcess startFinalizeScript = new SEProcess();
            startFinalizeScript.Type = SEProcessType.Series;
            startFinalizeScript.Add(new SEPauser(pauseBeforeMusic));
            startFinalizeScript.Add(new SEDelegator((o) =>
            {
                StartMusic();
            }));
            startFinalizeScript.Add(new SEPauser(pauseBeforeIntro));
            startFinalizeScript.Add(new SEDelegator((o) =>
            {
                PlayIntro();
            }));
            game.processHost.Add(startFinalizeScript);

            // Set as soon as the script is queued, so UpdateState can run before the music and
            // intro have started.
            State = CellLevelStates.Playing;
        }


        /// <summary>
        /// The base version only restores globalSquelch to 1, the value UpdateState also sets when
        /// it returns to the normal song.
        /// </summary>
        public virtual void StartMusic()        //calls when it's time to start the music after level finalize, for most tutorial levels this means calling the universal play music mehtod and starting the mix music method
        {
            game.audioManager.globalSquelch = 1;
        }

        /// <summary>
        /// Song names follow the convention level Name + "Song"; UpdateState uses the same pattern
        /// for the recovery song.
        /// </summary>
        public virtual void SetDefaultSong()
        {
            ((Cell)game).SetSongJumpTarget(Name + "Song", 1);
        }

        public virtual void PlayIntro()
        {

        }

        /// <summary>
        /// Resets voice state: nothing playing, cooldown counted from now, played-line history and
        /// candidate list emptied, and the first moan delayed. It ends by sending "LevelBuilt",
        /// which PlayTransitionDialogue waits for.
        /// </summary>
        public virtual void InitializeVoice()
        {
            voicePlaying = false;
            voiceLastFinishTime = SECore.stopwatch.ElapsedMilliseconds;
            ambientVoiceLastFinishTime = SECore.stopwatch.ElapsedMilliseconds + 20000;      //the player just got on, gives the computer a little time to say something first
            voiceLinesPlayed.Clear();
            scratchStringIndex = 0;
            SendMessage("LevelBuilt");
        }

        /// <summary>
        /// Computes gauge geometry from the current viewport's title-safe area and the threshold
        /// fields, hands line rectangles and colours to the eight HUD line effects, and stops them.
        /// It resets the failure score and the membrane damage latch. Changing a threshold after
        /// this runs does not move the rings until it runs again.
        /// </summary>
        public virtual void InitializeHUD()
        {
            Viewport vp = game.device.Viewport;
            Rectangle titleSafeArea = vp.TitleSafeArea;

            membraneDamaged = false;
            lastFailureScore = 1f;

            //set cancer HUD center
            ((Cell)game).cancerHUDEffect1.StartShed();
            ((Cell)game).cancerHUDEffect2.StartShed();
            // Radius is 5% of the safe height. For a 720-high area at y = 0 that is 36, and the
            // centre sits at x = right − 36 − 1.92 × 36 ≈ right − 105 and y = 720 − 41 = 679.
            hudCancerRadius = titleSafeArea.Height * 0.05f;
            hudCancerCenter = new Vector2((float)(titleSafeArea.X + titleSafeArea.Width - hudCancerRadius - hudCircleSpacing * hudCancerRadius), (float)(titleSafeArea.Y + titleSafeArea.Height - hudCancerRadius - 5));
            // The transform uses the full viewport size, so the shader centre matches the pixel
            // centre on screen.
            hudCancerCenterTransformed = TransformPointToCircleShaderCoords(hudCancerCenter, titleSafeArea);
            // Same formula as the live fill circle in DrawHUDCancer, so the fill reaches the goal
            // ring exactly when the count equals cancerThresholdWin.
            hudCancerWinRadius = (float)(cancerThresholdWin + hudCancerCenterPadding) / (float)(cancerThresholdLose + hudCancerCenterPadding);
            hudCancerWinRadius *= hudCancerRadius;

            //set circuit HUD center
            hudCircuitRadius = titleSafeArea.Height * 0.05f;
            hudCircuitCenter = new Vector2((float)(titleSafeArea.X + hudCircuitRadius + 5), (float)(titleSafeArea.Y + hudCircuitRadius + hudCircleSpacing * hudCircuitRadius));
            hudCircuitCenterTransformed = TransformPointToCircleShaderCoords(hudCircuitCenter, titleSafeArea);
            hudCircuitWinRadius = (float)(circuitThresholdWin + hudCircuitCenterPadding) / (float)(circuitThresholdLose + hudCircuitCenterPadding);
            hudCircuitWinRadius *= hudCircuitRadius;

            //set seed HUD center
            hudSeedRadius = titleSafeArea.Height * 0.05f;
            hudSeedCenter = new Vector2((float)(titleSafeArea.X + titleSafeArea.Width - hudSeedRadius - 5), (float)(titleSafeArea.Y + titleSafeArea.Height - hudSeedRadius - hudCircleSpacing * hudSeedRadius));
            hudSeedCenterTransformed = TransformPointToCircleShaderCoords(hudSeedCenter, titleSafeArea);
            // The +1 in the denominator keeps the start ring just inside the outer ring when start
            // equals lose, as it does with the defaults: 20020 / 20021.
            hudSeedStartRadius = (float)(seedThresholdStart + hudSeedCenterPadding) / (float)(seedThresholdLose + hudSeedCenterPadding + 1);
            hudSeedStartRadius *= hudSeedRadius;
            hudSeedWinRadius = (float)(seedThresholdWin + hudSeedCenterPadding) / (float)(seedThresholdLose + hudSeedCenterPadding + 1);
            hudSeedWinRadius *= hudSeedRadius;

            //set membrane HUD center
            hudMembraneRadius = titleSafeArea.Height * 0.05f;
            hudMembraneCenter = new Vector2((float)(titleSafeArea.X + hudMembraneRadius + hudCircleSpacing * hudMembraneRadius), (float)(titleSafeArea.Y + hudMembraneRadius + 5));
            hudMembraneCenterTransformed = TransformPointToCircleShaderCoords(hudMembraneCenter, titleSafeArea);
            // The membrane scale is relative to membraneThresholdStart, matching the fill formula
            // in DrawHUDMembrane.
            hudMembraneWinRadius = (float)(membraneThresholdWin + hudMembraneCenterPadding) / (float)(membraneThresholdStart + hudMembraneCenterPadding + 1);
            hudMembraneWinRadius *= hudMembraneRadius;
            hudMembraneLoseRadius = (float)(membraneThresholdLose + hudMembraneCenterPadding) / (float)(membraneThresholdStart + hudMembraneCenterPadding + 1);
            hudMembraneLoseRadius *= hudMembraneRadius;

            //update lines for cancer HUD
            hudCancerLine1Rect = new Rectangle(0, (int)hudCancerCenter.Y + (hudJigSize), (int)(hudCancerCenter.X / 2.0f), 2);
            hudCancerJigRect = new Rectangle((int)(hudCancerCenter.X / 2.0f), (int)hudCancerCenter.Y, 2, (hudJigSize + 2));
            int xIndex = (int)((hudCancerCenter.X / 2.0f) + 1);
            hudCancerLine2Rect = new Rectangle(xIndex, (int)hudCancerCenter.Y, (int)hudCancerCenter.X - (int)hudCancerRadius - xIndex + 1, 2);
            ((Cell)game).cancerHUDEffect1.BaseColor = hudCancerLineColor;
            ((Cell)game).cancerHUDEffect1.WinColor = hudCancerWonColor;
            ((Cell)game).cancerHUDEffect1.BaseRect = hudCancerLine1Rect;
            ((Cell)game).cancerHUDEffect2.BaseColor = hudCancerLineColor;
            ((Cell)game).cancerHUDEffect2.WinColor = hudCancerWonColor;
            ((Cell)game).cancerHUDEffect2.BaseRect = hudCancerLine2Rect;

            //update lines for membrane HUD
            int midpoint = (int)((hudMembraneCenter.X + hudMembraneRadius + titleSafeArea.X + titleSafeArea.Width) / 2.0f);
            hudMembraneLine1Rect = new Rectangle((int)hudMembraneCenter.X + (int)hudMembraneRadius, (int)hudMembraneCenter.Y, midpoint - (int)hudMembraneCenter.X - (int)hudMembraneRadius, 2);
            hudMembraneJigRect = new Rectangle(midpoint, (int)hudMembraneCenter.Y - hudJigSize, 2, (hudJigSize + 2));
            hudMembraneLine2Rect = new Rectangle(midpoint, (int)(hudMembraneCenter.Y - hudJigSize), game.device.Viewport.Width - midpoint, 2);
            ((Cell)game).membraneHUDEffect1.BaseColor = hudMembraneLineColor;
            ((Cell)game).membraneHUDEffect1.WinColor = hudMembraneWonColor;
            ((Cell)game).membraneHUDEffect1.BaseRect = hudMembraneLine1Rect;
            ((Cell)game).membraneHUDEffect2.BaseColor = hudMembraneLineColor;
            ((Cell)game).membraneHUDEffect2.WinColor = hudMembraneWonColor;
            ((Cell)game).membraneHUDEffect2.BaseRect = hudMembraneLine2Rect;

            //update lines for circuit HUD
            midpoint = (int)((hudCircuitCenter.X + hudCircuitRadius + titleSafeArea.X + titleSafeArea.Width) / 2.0f);
            hudCircuitLine1Rect = new Rectangle((int)hudCircuitCenter.X + (int)hudCircuitRadius, (int)hudCircuitCenter.Y, midpoint - (int)hudCircuitCenter.X - (int)hudCircuitRadius, 2);
            hudCircuitJigRect = new Rectangle(midpoint, (int)hudCircuitCenter.Y - hudJigSize, 2, (hudJigSize + 2));
            hudCircuitLine2Rect = new Rectangle(midpoint, (int)(hudCircuitCenter.Y - hudJigSize), game.device.Viewport.Width - midpoint, 2);
            ((Cell)game).circuitHUDEffect1.BaseColor = hudCircuitLineColor;
            ((Cell)game).circuitHUDEffect1.WinColor = hudCircuitWonColor;
            ((Cell)game).circuitHUDEffect1.BaseRect = hudCircuitLine1Rect;
            ((Cell)game).circuitHUDEffect2.BaseColor = hudCircuitLineColor;
            ((Cell)game).circuitHUDEffect2.WinColor = hudCircuitWonColor;
            ((Cell)game).circuitHUDEffect2.BaseRect = hudCircuitLine2Rect;

            //update lines for seed HUD
            hudSeedLine1Rect = new Rectangle(0, (int)hudSeedCenter.Y + (hudJigSize), (int)(hudSeedCenter.X / 2.0f), 2);
            hudSeedJigRect = new Rectangle((int)(hudSeedCenter.X / 2.0f), (int)hudSeedCenter.Y, 2, (hudJigSize + 2));
            xIndex = (int)((hudSeedCenter.X / 2.0f) + 1);
            hudSeedLine2Rect = new Rectangle(xIndex, (int)hudSeedCenter.Y, (int)hudSeedCenter.X - (int)hudSeedRadius - xIndex + 1, 2);
            ((Cell)game).seedHUDEffect1.BaseColor = hudSeedLineColor;
            ((Cell)game).seedHUDEffect1.WinColor = hudSeedWonColor;
            ((Cell)game).seedHUDEffect1.BaseRect = hudSeedLine1Rect;
            ((Cell)game).seedHUDEffect2.BaseColor = hudSeedLineColor;
            ((Cell)game).seedHUDEffect2.WinColor = hudSeedWonColor;
            ((Cell)game).seedHUDEffect2.BaseRect = hudSeedLine2Rect;

            ((Cell)game).circuitHUDEffect1.Stop();
            ((Cell)game).circuitHUDEffect2.Stop();
            ((Cell)game).cancerHUDEffect1.Stop();
            ((Cell)game).cancerHUDEffect2.Stop();
            ((Cell)game).seedHUDEffect1.Stop();
            ((Cell)game).seedHUDEffect2.Stop();
            ((Cell)game).membraneHUDEffect1.Stop();
            ((Cell)game).membraneHUDEffect2.Stop();
        }

        /// <summary>
        /// If no line is playing, it marks voice busy, records the line, starts the boot script and
        /// stamps the line's play time for ChooseVoiceLine's cooldown. Otherwise it stores the name
        /// in the single queue slot, replacing anything waiting. voicePlaying ends up true either
        /// way.
        /// </summary>
        public void PlayComputerVoice(string soundName)
        {
            if (!voicePlaying)
            {
                voicePlaying = true;
                computerVoiceLineCurrent = soundName;
                game.processHost.Add(computerScriptBooter);
                if (voiceLinesPlayed.ContainsKey(soundName))
                {
                    voiceLinesPlayed[soundName] = SECore.stopwatch.ElapsedMilliseconds;
                }
                else
                {
                    voiceLinesPlayed.Add(soundName, SECore.stopwatch.ElapsedMilliseconds);
                }
            }
            else
            {
                computerVoiceLineQueued = soundName;
            }
            voicePlaying = true;
        }

        public void PlayScriptedLine(string soundName)
        {
            PlayComputerVoice(soundName);
        }

        /// <summary>
        /// Removes computerScript from the host and stops every playing instance of the current
        /// line. A queued line is left in place.
        /// </summary>
        public void StopVoice()
        {
            voicePlaying = false;
            game.processHost.Remove(computerScript);
            if (computerVoiceLineCurrent != null)
            {
                game.audioManager.StopAll(computerVoiceLineCurrent);
            }
        }

        /// <summary>
        /// Shared end point for the normal cleanup delegator and the timeout. It clears the
        /// level-transition flag, ends the three voice processes so they can be hosted again, and
        /// starts a queued line after a longer 3500 boot pause.
        /// </summary>
        public override void VoiceDone()
        {
            base.VoiceDone();
            ((Cell)game).transitioningFromPreviousLevel = false;
            computerScript.End();
            computerTimeout.End();
            computerScriptBooter.End();
            if (computerVoiceLineQueued != null)
            {
                computerScriptBootPause.duration = 3500;
                PlayComputerVoice(computerVoiceLineQueued);
                computerVoiceLineQueued = null;
            }
        }

        /// <summary>
        /// Maps pixels to -1..1 device coordinates with y flipped. On a 1280x720 viewport, (1175,
        /// 679) becomes (1175 × 2 / 1280 − 1, −679 × 2 / 720 + 1) ≈ (0.836, −0.886).
        /// </summary>
        public Vector2 TransformPointToCircleShaderCoords(Vector2 v, Rectangle bounds)
        {
            return new Vector2((float)(v.X * 2.0f / ((float)game.device.Viewport.Width)) - 1.0f, (((float)(-v.Y)) * 2.0f / (float)game.device.Viewport.Height) + 1.0f);
        }

        /// <summary>
        /// Switches the gauges to a darker palette and pushes the new line colours straight into
        /// the line effects, so it takes effect whether it runs before or after InitializeHUD. The
        /// circuit won colour is left as it is.
        /// </summary>
        public void HUDSetDarkColors()
        {
            subtitleColor = Color.Black;
            
            hudCancerLineColor = new Color(100, 0, 100, 60);
            hudCancerTextColor = new Color(100, 0, 100, 60);
            hudCancerFillColor = new Color(100, 0, 100, 100);
            hudCancerGoalColor = new Color(200, 150, 0, 60);
            hudCancerWonColor = new Color(190, 100, 190, 170);

            //update lines for cancer HUD
            ((Cell)game).cancerHUDEffect1.BaseColor = hudCancerLineColor;
            ((Cell)game).cancerHUDEffect1.WinColor = hudCancerWonColor;
            ((Cell)game).cancerHUDEffect2.BaseColor = hudCancerLineColor;
            ((Cell)game).cancerHUDEffect2.WinColor = hudCancerWonColor;

            hudCircuitLineColor = new Color(255, 0, 0, 120);
            hudCircuitTextColor = new Color(255, 0, 0, 120);
            hudCircuitFillColor = new Color(255, 0, 0, 100);
            hudCircuitGoalColor = new Color(255, 0, 0, 120);

            //update lines for circuit HUD
            ((Cell)game).circuitHUDEffect1.BaseColor = hudCircuitLineColor;
            ((Cell)game).circuitHUDEffect1.WinColor = hudCircuitWonColor;
            ((Cell)game).circuitHUDEffect2.BaseColor = hudCircuitLineColor;
            ((Cell)game).circuitHUDEffect2.WinColor = hudCircuitWonColor;

            hudSeedLineColor = new Color(100, 100, 100, 170);
            hudSeedTextColor = new Color(50, 50, 50, 170);
            hudSeedFillColor = new Color(100, 100, 128, 100);

            //update lines for seed HUD
            ((Cell)game).seedHUDEffect1.BaseColor = hudSeedLineColor;
            ((Cell)game).seedHUDEffect1.WinColor = hudSeedWonColor;
            ((Cell)game).seedHUDEffect2.BaseColor = hudSeedLineColor;
            ((Cell)game).seedHUDEffect2.WinColor = hudSeedWonColor;

            hudMembraneLineColor = new Color(150, 150, 0, 120);
            hudMembraneTextColor = new Color(150, 150, 0, 120);
            hudMembraneFillColor = new Color(150, 150, 0, 100);
            hudMembraneGoalColor = new Color(200, 150, 0, 120);

            //update lines for membrane HUD
            ((Cell)game).membraneHUDEffect1.BaseColor = hudMembraneLineColor;
            ((Cell)game).membraneHUDEffect1.WinColor = hudMembraneWonColor;
            ((Cell)game).membraneHUDEffect2.BaseColor = hudMembraneLineColor;
            ((Cell)game).membraneHUDEffect2.WinColor = hudMembraneWonColor;

            // Copies the new seed text colour again so the orders text follows the darker palette.
            hudOrdersColor = hudSeedTextColor;
            hudOrdersColor.A = 170;
        }

        /// <summary>
        /// log base 0.2 of 6 ≈ −1.113, the value of the numerator when the ratio is 1.
        /// </summary>
        public static double cellSkewBound = (Math.Log(6.0, 0.2));

        /// <summary>
        /// Maps 0..1 onto a logarithmic curve that is steeper near 0: the 0.2 bases cancel, giving
        /// ln(5r + 1) / ln 6. Both r = 0 and r = 1 map to themselves, and r = 0.2 gives ln 2 / ln 6
        /// ≈ 0.387.
        /// </summary>
        public static float SkewCellRatio(float ratio)
        {
            return (float)(Math.Log(ratio * 5.0f + 1, 0.2) / cellSkewBound);
        }

        public override void Draw()
        {
            DrawHUD();
        }

        /// <summary>
        /// Handles the beat timer, then draws whichever gauges are enabled and the orders text.
        /// When timeForBurst is true on entry it is cleared here and the next boundary is scheduled
        /// before the gauges draw. When the boundary passes during play it becomes true and stays
        /// true for the next pass, so bursts fire on that one frame.
        /// </summary>
        public virtual void DrawHUD()           //in overloads, this baseline class version just does the cancer/circuit/membrane windows, use older instruction class as example for seed/org/etc HUD
        {
            if (timeForBurst)
            {
                timeForBurst = false;
                long now = SECore.stopwatch.ElapsedMilliseconds;
                // Schedules the next whole measure after the track start. With start 10000,
                // measure 2000 and now 15500: elapsed 5500, quotient 2, next = 10000 + 2000 × 3 =
                // 16000.
                long countemup = now - ((Cell)game).jumpTrackStartTime;
                int quotient = (int)Math.Floor((float)countemup / (float)((Cell)game).musicMeasureLength);
                burstNextTime = ((Cell)game).jumpTrackStartTime + (int)Math.Round((float)((Cell)game).musicMeasureLength * (float)(quotient + 1));
            }
            else if (SECore.stopwatch.ElapsedMilliseconds > burstNextTime)
            {
                // Boundaries that pass while paused or in other states do not raise a burst.
                if (((Cell)game).GameState == GameState.Playing)
                {
                    timeForBurst = true;
                }
            }

            if (hudCancerDraw)
            {
                DrawHUDCancer();
            }

            if (hudCircuitDraw)
            {
                DrawHUDCircuit();
            }

            if (hudMembraneDraw)
            {
                DrawHUDMembrane();
            }

            if (hudSeedDraw)
            {
                DrawHUDSeed();
            }

            if (game.GameState != GameState.Paused)
            {
                //write some orders text if there are any
                Vector2 ordersDimensions = ((Cell)game).uiFontHUD.MeasureString(hudOrders);
                // Centres the orders text vertically between the lower seed line and the cancer
                // gauge centre, 10 pixels inside the left of the safe area. Without a seed gauge
                // it sits just above the cancer centre instead.
                int minYSeed = (int)hudSeedCenter.Y + (int)hudJigSize;
                int midpoint = (minYSeed + (int)hudCancerCenter.Y) / 2;
                int orY = midpoint - (int)ordersDimensions.Y / 2;
                int orX = (game.screenWidth - safeArea.X) / 2 + 10;
                if (!hudSeedDraw)
                {
                    orY = (int)hudCancerCenter.Y - (int)ordersDimensions.Y;
                }
                game.spriteBatch.DrawString(((Cell)game).uiFontHUD, hudOrders, new Vector2(orX, orY), hudOrdersColor);
            }
        }

        /// <summary>
        /// Draws the cancer gauge: line effects, a flickering or state-coloured connecting line, a
        /// fill circle sized by the current count, the count label, the lose | win labels, and the
        /// goal and outer rings. The Color fields are copied into locals, so the alpha changes here
        /// do not touch the fields.
        /// </summary>
        public virtual void DrawHUDCancer()
        {
            Rectangle titleSafeArea = game.device.Viewport.TitleSafeArea;
            Color lineColor = hudCancerLineColor;
            Color fillColor = hudCancerFillColor;
            Color textColor = hudCancerTextColor;
            Color goalColor = hudCancerGoalColor;
            Color loseColor = hudCancerLoseColor;
            textColor.A = 170;
            goalColor.A = 170;
            loseColor.A = 170;

            ((Cell)game).cancerHUDEffect1.Update();
            ((Cell)game).cancerHUDEffect2.Update();
            ((Cell)game).cancerHUDEffect1.Draw();
            ((Cell)game).cancerHUDEffect2.Draw();
            switch (hudCancerState)     //this switch statement checks if we're in a state that should be animating a peach/iridescent page indicator background strip
            {
                case HUDState.Losing:
                    // The flicker check runs when more than 100 units of SECore.now have passed
                    // since the last one. The dark grey or base colour chosen here applies only on
                    // that frame; frames in between draw the base line colour.
                    if (SECore.now > hudCancerLastTime + 100)
                    {
                        hudCancerLastTime = SECore.now;
                        if (GDUtils.Random() < 40)
                        {
                            if (hudCancerFlicker == 0)
                            {
                                hudCancerFlicker = 1;
                            }
                            else
                            {
                                hudCancerFlicker = 0;
                            }
                        }
                        if (hudCancerFlicker == 0)
                        {
                            lineColor = new Color(25, 25, 25, 255);
                        }
                        else
                        {
                            lineColor = hudCancerLineColor;
                        }
                    }
                    // On a beat frame the burst effects start and the line returns to its base
                    // colour.
                    if (timeForBurst)
                    {
                        lineColor = hudCancerLineColor;
                        ((Cell)game).cancerHUDEffect1.StartBurst();
                        ((Cell)game).cancerHUDEffect2.StartBurst();
                    }
                    break;
                case HUDState.Lost:
                    lineColor = Color.Black;
                    break;
                case HUDState.Won:
                    lineColor = hudCancerWonColor;
                    break;
                case HUDState.Normal:
                    break;
                default: break;
            }

            // An unscored gauge is drawn faintly but still updates.
            if (!hudCancerBeingScored)
            {
                lineColor.A = 15;
                fillColor.A = 40;
                goalColor.A = 40;
                loseColor.A = 40;
                textColor.A = 40;
            }

            if (stats.TypeCounts.ContainsKey((int)CellTypes.JumpingCancer))
            {
                int numCancers = stats.TypeCounts[(int)CellTypes.JumpingCancer];

                // For 20000 cancers with the defaults: (1000 + 20000) / (1000 + 40000) ≈ 0.512,
                // times a radius of 36 ≈ 18.4 pixels. DrawCircle is given the diameter, about
                // 36.9.
                float ratio = (float)(hudCancerCenterPadding + numCancers) / (float)(hudCancerCenterPadding + cancerThresholdLose);
                ratio *= hudCancerRadius;

                DrawCircle(hudCancerCenterTransformed, ratio * 2, 2, fillColor);

                CreateNumberString(numCancers, " kAMU");
                Vector2 measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                // The count label is right-aligned 3 pixels to the left of the circle and sits
                // above the centre line.
                int x = (int)hudCancerCenter.X - (int)hudCancerRadius - (int)measureString.X - 3;
                int y = (int)hudCancerCenter.Y - (int)measureString.Y + 2;
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), textColor);
                // The labels under it are laid out right to left: the win number next to the
                // circle, then " | " and then the lose number to its left, each shifted by its
                // measured width.
                CreateNumberString(cancerThresholdWin, "");
                measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                x = (int)hudCancerCenter.X - (int)hudCancerRadius - (int)measureString.X - 3;
                y = (int)hudCancerCenter.Y + 1;
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), goalColor);
                strBuilder.Remove(0, strBuilder.Length);
                strBuilder.Append(" | ");
                measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                x -= (int)measureString.X;
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), lineColor);
                CreateNumberString(cancerThresholdLose, "");
                measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                x -= (int)measureString.X;
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), loseColor);
            }

            //some refined alpha construction
            float distanceFromEdge = (hudCancerRadius - hudCancerWinRadius);
            // The ring thickness grows as the goal ring shrinks: with radius 36 and win radius
            // 2.6, d = 33.4 and thickness = 0.03 + 0.6 × 33.4² / 36² ≈ 0.55.
            DrawCircle(hudCancerCenterTransformed, hudCancerWinRadius * 2, 0.03f + 0.6f * (distanceFromEdge * distanceFromEdge) / (hudCancerRadius * hudCancerRadius), goalColor);
            DrawCircle(hudCancerCenterTransformed, hudCancerRadius * 2, 0.09f, loseColor);
            spriteBatch.Draw(texture, hudCancerLine1Rect, lineColor);
            spriteBatch.Draw(texture, hudCancerJigRect, lineColor);
            spriteBatch.Draw(texture, hudCancerLine2Rect, lineColor);

        }

        /// <summary>
        /// Circuit version of the cancer gauge. It sits at the upper left, so its labels start to
        /// the right of the circle and run left to right: win, then " | ", then lose.
        /// </summary>
        public virtual void DrawHUDCircuit()
        {
            Rectangle titleSafeArea = game.device.Viewport.TitleSafeArea;
            Color lineColor = hudCircuitLineColor;
            Color fillColor = hudCircuitFillColor;
            Color textColor = hudCircuitTextColor;
            Color goalColor = hudCircuitGoalColor;
            Color loseColor = hudCircuitLoseColor;
            textColor.A = 170;
            goalColor.A = 170;
            loseColor.A = 170;

            ((Cell)game).circuitHUDEffect1.Update();
            ((Cell)game).circuitHUDEffect2.Update();
            ((Cell)game).circuitHUDEffect1.Draw();
            ((Cell)game).circuitHUDEffect2.Draw();
            switch (hudCircuitState)     //this switch statement checks if we're in a state that should be animating a peach/iridescent page indicator background strip
            {
                case HUDState.Losing:
                    if (SECore.now > hudCircuitLastTime + 100)
                    {
                        hudCircuitLastTime = SECore.now;
                        if (GDUtils.Random() < 40)
                        {
                            if (hudCircuitFlicker == 0)
                            {
                                hudCircuitFlicker = 1;
                            }
                            else
                            {
                                hudCircuitFlicker = 0;
                            }
                        }
                        if (hudCircuitFlicker == 0)
                        {
                            lineColor = new Color(25, 25, 25, 255);
                        }
                        else
                        {
                            lineColor = hudCircuitLineColor;
                        }
                    }
                    if (timeForBurst)
                    {
                        ((Cell)game).circuitHUDEffect1.StartBurst();
                        ((Cell)game).circuitHUDEffect2.StartBurst();
                        lineColor = hudCircuitLineColor;
                    }
                    break;
                case HUDState.Lost:
                    lineColor = Color.Black;
                    break;
                case HUDState.Won:
                    lineColor = hudCircuitWonColor;
                    break;
                case HUDState.Normal:
                    break;
                default: break;
            }

            if (!hudCircuitBeingScored)
            {
                lineColor.A = 15;
                fillColor.A = 40;
                goalColor.A = 40;
                loseColor.A = 40;
                textColor.A = 40;
            }

            if (stats.TypeCounts.ContainsKey((int)CellTypes.Circuit))
            {
                int numCircuit = stats.TypeCounts[(int)CellTypes.Circuit];

                float ratio = (float)(hudCircuitCenterPadding + numCircuit) / (float)(hudCircuitCenterPadding + circuitThresholdLose);
                ratio *= hudCircuitRadius;

                DrawCircle(hudCircuitCenterTransformed, ratio * 2, 2, fillColor);

                CreateNumberString(numCircuit, " kAMU");
                Vector2 measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                int x = (int)hudCircuitCenter.X + (int)hudCircuitRadius + 3;
                int y = (int)hudCircuitCenter.Y - (int)measureString.Y - 1;
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), textColor);
                CreateNumberString(circuitThresholdWin, "");
                measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                y = (int)hudCircuitCenter.Y + 1;
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), goalColor);
                // Each label is advanced by the measured width of the one before it, which keeps
                // the three parts touching.
                x = x + (int)measureString.X;
                strBuilder.Remove(0, strBuilder.Length);
                strBuilder.Append(" | ");
                measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), lineColor);
                x = x + (int)measureString.X;
                CreateNumberString(circuitThresholdLose, "");
                spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), loseColor);
            }

            //some refined alpha construction
            
            float distanceFromEdge = (hudCircuitRadius - hudCircuitWinRadius);
            DrawCircle(hudCircuitCenterTransformed, hudCircuitWinRadius * 2, 0.03f + 0.6f * (distanceFromEdge * distanceFromEdge) / (hudCircuitRadius * hudCircuitRadius), goalColor);
            DrawCircle(hudCircuitCenterTransformed, hudCircuitRadius * 2, 0.09f, loseColor);
            spriteBatch.Draw(texture, hudCircuitLine1Rect, lineColor);
            spriteBatch.Draw(texture, hudCircuitJigRect, lineColor);
            spriteBatch.Draw(texture, hudCircuitLine2Rect, lineColor);

        }

        /// <summary>
        /// Seed version of the gauge. Unlike the cancer and circuit gauges it draws even when the
        /// stats have no seed entry, showing zero.
        /// </summary>
        public virtual void DrawHUDSeed()       //this might be particular to the t cell support signal model
        {
            Rectangle titleSafeArea = game.device.Viewport.TitleSafeArea;
            Color lineColor = hudSeedLineColor;
            Color fillColor = hudSeedFillColor;
            Color goalColor = hudSeedGoalColor;
            Color loseColor = hudSeedLoseColor;
            Color textColor = hudSeedTextColor;
            textColor.A = 170;
            goalColor.A = 170;
            loseColor.A = 170;

            ((Cell)game).seedHUDEffect1.Update();
            ((Cell)game).seedHUDEffect2.Update();
            ((Cell)game).seedHUDEffect1.Draw();
            ((Cell)game).seedHUDEffect2.Draw();
            switch (hudSeedState)     //this switch statement checks if we're in a state that should be animating a peach/iridescent page indicator background strip
            {
                case HUDState.Losing:
                    if (SECore.now > hudSeedLastTime + 100)
                    {
                        hudSeedLastTime = SECore.now;
                        if (GDUtils.Random() < 40)
                        {
                            if (hudSeedFlicker == 0)
                            {
                                hudSeedFlicker = 1;
                            }
                            else
                            {
                                hudSeedFlicker = 0;
                            }
                        }
                        if (hudSeedFlicker == 0)
                        {
                            lineColor = Color.SlateGray;
                        }
                        else
                        {
                            lineColor = hudSeedLineColor;
                        }
                    }
                    if (timeForBurst)
                    {
                        ((Cell)game).seedHUDEffect1.StartBurst();
                        ((Cell)game).seedHUDEffect2.StartBurst();
                        lineColor = hudSeedLineColor;
                    }
                    break;
                case HUDState.Lost:
                    lineColor = Color.Black;
                    break;
                case HUDState.Won:
                    lineColor = hudSeedWonColor;
                    break;
                case HUDState.Normal:
                    break;
                default: break;
            }

            if (!hudSeedBeingScored)
            {
                lineColor.A = 15;
                fillColor.A = 40;
                goalColor.A = 40;
                loseColor.A = 40;
                textColor.A = 40;
            }

            int numSeeds = 0;
            if(hudSeedUseManualCount)
            {
                numSeeds = ((Cell)game).EnemySeedCount;
            }else if (stats.TypeCounts.ContainsKey((int)CellTypes.Seed))        //Node contains all t cell producers for the purpose of this level
            {
                numSeeds = stats.TypeCounts[(int)CellTypes.Seed]; 
            }
            // A manual count can go below zero; it is clamped here for drawing, while UpdateState
            // uses the unclamped value.
            if(numSeeds < 0)
            {
                numSeeds = 0;
            }

            
            float ratio = (float)(hudSeedCenterPadding + numSeeds) / (float)(hudSeedCenterPadding + seedThresholdLose);
            ratio *= hudSeedRadius;

            DrawCircle(hudSeedCenterTransformed, ratio * 2, 2, fillColor);

            CreateNumberString(numSeeds, " kAMU");
            Vector2 measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
            int x = (int)hudSeedCenter.X - (int)hudSeedRadius - (int)measureString.X - 3;
            int y = (int)hudSeedCenter.Y - (int)measureString.Y + 2;
            spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), textColor);
            CreateNumberString(seedThresholdWin, "");
            measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
            x = (int)hudSeedCenter.X - (int)hudSeedRadius - (int)measureString.X - 3;
            y = (int)hudSeedCenter.Y + 1;
            spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), goalColor);
            strBuilder.Remove(0, strBuilder.Length);
            strBuilder.Append(" | ");
            measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
            x -= (int)(measureString.X);
            spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), lineColor);
            strBuilder.Remove(0, strBuilder.Length);
            // The lose slot shows a glyph from the symbol font instead of a number, raised 3
            // pixels to line up with the text.
            strBuilder.Append('¥');
            measureString = ((Cell)game).uiFontSymbol.MeasureString(strBuilder);
            y = y - 3;
            x -= (int)(measureString.X);
            spriteBatch.DrawString(((Cell)game).uiFontSymbol, strBuilder, new Vector2(x, y), loseColor);


            //some refined alpha construction
            float distanceFromEdge = (hudSeedRadius - hudSeedWinRadius);
            DrawCircle(hudSeedCenterTransformed, hudSeedWinRadius * 2, 0.03f + 0.6f * (distanceFromEdge * distanceFromEdge) / (hudSeedRadius * hudSeedRadius), goalColor);
            DrawCircle(hudSeedCenterTransformed, hudSeedRadius * 2, 0.09f, loseColor);
            spriteBatch.Draw(texture, hudSeedLine1Rect, lineColor);
            spriteBatch.Draw(texture, hudSeedJigRect, lineColor);
            spriteBatch.Draw(texture, hudSeedLine2Rect, lineColor);
        }

        /// <summary>
        /// Membrane version of the gauge, with the roles reversed: shrinking is bad. Normal,
        /// Winning and Won share the won line colour, and the fill and labels are drawn only while
        /// the count is above the lose threshold.
        /// </summary>
        public virtual void DrawHUDMembrane()
        {
            Rectangle titleSafeArea = game.device.Viewport.TitleSafeArea;
            Color lineColor = hudMembraneLineColor;
            Color textColor = hudMembraneTextColor;
            Color fillColor = hudMembraneFillColor;
            Color goalColor = hudMembraneGoalColor;
            Color loseColor = hudMembraneLoseColor;
            textColor.A = 130;
            loseColor.A = 130;
            goalColor.A = 130;

            ((Cell)game).membraneHUDEffect1.Update();
            ((Cell)game).membraneHUDEffect2.Update();
            ((Cell)game).membraneHUDEffect1.Draw();
            ((Cell)game).membraneHUDEffect2.Draw();
            switch (hudMembraneState)     //this switch statement checks if we're in a state that should be animating a peach/iridescent page indicator background strip
            {
                case HUDState.Normal:
                case HUDState.Winning:
                case HUDState.Won:
                    lineColor = hudMembraneWonColor;
                    break;
                case HUDState.Losing:
                    if (SECore.now > hudMembraneLastTime + 100)
                    {
                        hudMembraneLastTime = SECore.now;
                        if (GDUtils.Random() < 40)
                        {
                            if (hudMembraneFlicker == 0)
                            {
                                hudMembraneFlicker = 1;
                            }
                            else
                            {
                                hudMembraneFlicker = 0;
                            }
                        }
                        if (hudMembraneFlicker == 0)
                        {
                            lineColor = Color.SlateGray;
                        }
                        else
                        {
                            lineColor = hudMembraneLineColor;
                        }
                    }
                    if (timeForBurst)
                    {
                        ((Cell)game).membraneHUDEffect1.StartBurst();
                        ((Cell)game).membraneHUDEffect2.StartBurst();
                        lineColor = hudMembraneLineColor;
                    }
                    break;
                case HUDState.Lost:
                    lineColor = Color.Black;
                    break;
            }

            if (!hudMembraneBeingScored)
            {
                lineColor.A = 15;
                fillColor.A = 60;
                goalColor.A = 60;
                textColor.A = 60;
                loseColor.A = 60;
            }

            if (stats.TypeCounts.ContainsKey((int)CellTypes.Membrane))
            {
                int numMembrane = stats.TypeCounts[(int)CellTypes.Membrane];

                if (numMembrane > membraneThresholdLose)                           //only draw the hud for membranes until they're already losing, because that's what they're supposed to be doing
                {

                    // The fill is scaled against membraneThresholdStart, so a membrane at its
                    // starting size fills close to the outer ring. For 10000 cells: (3000 + 10000)
                    // / (3000 + 20000) ≈ 0.565 of the radius.
                    float ratio = (float)(hudMembraneCenterPadding + numMembrane) / (float)(hudMembraneCenterPadding + membraneThresholdStart);
                    ratio *= hudMembraneRadius;

                    DrawCircle(hudMembraneCenterTransformed, ratio * 2, 2, fillColor);

                    CreateNumberString(numMembrane, " kAMU");
                    Vector2 measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                    int x = (int)hudMembraneCenter.X + (int)hudMembraneRadius + 3;
                    int y = (int)hudMembraneCenter.Y - (int)measureString.Y - 1;
                    spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), textColor);
                    strBuilder.Remove(0, strBuilder.Length);
                    // The goal slot shows the symbol glyph, after which the line drops 3 pixels
                    // for " | " and the lose number.
                    strBuilder.Append('¥');
                    measureString = ((Cell)game).uiFontSymbol.MeasureString(strBuilder);
                    y = (int)hudMembraneCenter.Y - 2;
                    spriteBatch.DrawString(((Cell)game).uiFontSymbol, strBuilder, new Vector2(x, y), goalColor);
                    x = x + (int)measureString.X;
                    y = y + 3;
                    strBuilder.Remove(0, strBuilder.Length);
                    strBuilder.Append(" | ");
                    measureString = ((Cell)game).uiFontHUD.MeasureString(strBuilder);
                    spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), lineColor);
                    x = x + (int)measureString.X;
                    CreateNumberString(membraneThresholdLose, "");
                    spriteBatch.DrawString(((Cell)game).uiFontHUD, strBuilder, new Vector2(x, y), loseColor);
                }
            }

            //some refined alpha construction
            float distanceFromEdge = (hudMembraneRadius - hudMembraneLoseRadius);
            // Here the inner ring marks the lose threshold in the lose colour and the outer ring
            // uses the line colour, the reverse of the other gauges.
            DrawCircle(hudMembraneCenterTransformed, hudMembraneLoseRadius * 2, 0.03f + 0.6f * (distanceFromEdge * distanceFromEdge) / (hudMembraneRadius * hudMembraneRadius), loseColor);
            DrawCircle(hudMembraneCenterTransformed, hudMembraneRadius * 2, 0.09f, lineColor);
            spriteBatch.Draw(texture, hudMembraneLine1Rect, lineColor);
            spriteBatch.Draw(texture, hudMembraneJigRect, lineColor);
            spriteBatch.Draw(texture, hudMembraneLine2Rect, lineColor);
        }

        /// <summary>
        /// Draws a ring with the shared circle shader. center is in the -1..1 shader coordinates,
        /// diameter is what callers pass (twice a pixel radius), and thickness and colour go
        /// straight to effect parameters. The blend state is set on every call because sprite
        /// batches can change it between calls.
        /// </summary>
        public void DrawCircle(Vector2 center, float diameter, float thickness, Color color)
        {
            game.GraphicsDevice.BlendState = blendCircle;
            circleQuad.CenterAndDiameter = new Vector3(center.X, center.Y, diameter);
            circleEffect.Parameters["Thickness"].SetValue(thickness);
            circleEffect.Parameters["BaseColor"].SetValue(color.ToVector4());

            foreach (EffectPass pass in circleEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                circleQuad.Render();
            }
        }

        /// <summary>
        /// Standard alpha blending (source × alpha + destination × (1 − alpha)) for both colour and
        /// alpha, so faint rings and low-alpha colours mix over the scene.
        /// </summary>
        public static BlendState blendCircle = new BlendState()
        {
            ColorSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.InverseSourceAlpha,
            AlphaSourceBlend = Blend.SourceAlpha,
            AlphaDestinationBlend = Blend.InverseSourceAlpha,
        };

        /// <summary>
        /// Subclass hook that fills the board; it runs on the background thread started by Preload.
        /// </summary>
        public virtual void BuildLevel() { }

        /// <summary>
        /// Fills the box from start to end with func, then sends two enemy nanites from opposite
        /// reaction-area walls to it. Orientation follows the box's strictly thinnest axis. When no
        /// axis is strictly thinnest (for example dims 4, 4, 4), no branch runs: the box is filled,
        /// but neither nanite is shown.
        /// </summary>
        public virtual void BuildCircuitBox(GDDelegateCell func, GDVector3Int start, GDVector3Int end, bool vertical)
        {
            GDVector3Int dims = end - start;
            // An inverted box (end below start on any axis) is skipped entirely.
            if(dims.X < 0 || dims.Y < 0 || dims.Z < 0)
            {
                return;
            }
            // Integer midpoint, rounded toward zero by the division.
            GDVector3Int centerBox = (start + end) / 2;
            GDUtils.FillBox(func, start, end);
            CellEnemyNanite enemy = ((Cell)game).GetEnemyNanite();
            EnemyNaniteJigArgs firstArgs = new EnemyNaniteJigArgs();
            firstArgs.spikeOnWire1Location = -1;
            firstArgs.spikeOnWire2Location = -1;
            CellEnemyNanite enemy2 = ((Cell)game).GetEnemyNanite();
            EnemyNaniteJigArgs secondArgs = new EnemyNaniteJigArgs();
            secondArgs.spikeOnWire1Location = -1;
            secondArgs.spikeOnWire2Location = -1;

            // Thin in Z. Vertical: nanites rise along Y from each wall and turn along X. For start
            // (10, 20, 5) and end (30, 40, 7): centre (20, 30, 6) and xPosOne = 25. The first
            // turns at (25, 19, 6) heading −X for 25 − 9 = 16 cells, ending one cell outside the
            // box at x = 9; the second turns at (25, 41, 6) heading +X for 31 − 25 = 6 cells to x
            // = 31.
            if (dims.Z < dims.X && dims.Z < dims.Y)
            {
                //xy oriented wire, parallel to reaction base center
                if (vertical)
                {
                    int xPosOne = centerBox.X + (int)(dims.X * 0.25);
                    firstArgs.startPos = new Vector3(xPosOne, (float)game.gameReactor.reactor.ReactionAreaStart.Y + 1, (float)centerBox.Z);
                    firstArgs.startOrientation = new Vector3(0, 1, 0);
                    firstArgs.turnPosition = new Vector3(xPosOne, start.Y - 1, (float)centerBox.Z);
                    firstArgs.turnOrientation = new Vector3(-1, 0, 0);
                    firstArgs.jigLength = xPosOne - (start.X - 1);
                    enemy.Show();
                    enemy.DrawAJig(firstArgs, true);

                    secondArgs.startPos = new Vector3(xPosOne, (float)game.gameReactor.reactor.ReactionAreaEnd.Y - 1, (float)centerBox.Z);
                    secondArgs.startOrientation = new Vector3(0, -1, 0);
                    secondArgs.turnPosition = new Vector3(xPosOne, end.Y + 1, (float)centerBox.Z);
                    secondArgs.turnOrientation = new Vector3(1, 0, 0);
                    secondArgs.jigLength = end.X + 1 - xPosOne;
                    enemy2.Show();
                    enemy2.DrawAJig(secondArgs, true);
                }
                else
                {
                    // Thin in Z, not vertical: the nanites come in along X from the side walls at
                    // a quarter offset in Y and turn along Y to pass one cell beyond the box's Y
                    // extent.
                    int yPosOne = centerBox.Y + (int)(dims.Y * 0.25);
                    firstArgs.startPos = new Vector3((float)game.gameReactor.reactor.ReactionAreaStart.X + 1, yPosOne, (float)centerBox.Z);
                    firstArgs.startOrientation = new Vector3(1, 0, 0);
                    firstArgs.turnPosition = new Vector3(start.X - 1, yPosOne, (float)centerBox.Z);
                    firstArgs.turnOrientation = new Vector3(0, -1, 0);
                    firstArgs.jigLength = yPosOne - (start.Y - 1);
                    enemy.Show();
                    enemy.DrawAJig(firstArgs, true);

                    secondArgs.startPos = new Vector3((float)game.gameReactor.reactor.ReactionAreaEnd.X - 1, yPosOne, (float)centerBox.Z);
                    secondArgs.startOrientation = new Vector3(-1, 0, 0);
                    secondArgs.turnPosition = new Vector3(end.X + 1, yPosOne, (float)centerBox.Z);
                    secondArgs.turnOrientation = new Vector3(0, 1, 0);
                    secondArgs.jigLength = end.Y + 1 - yPosOne;
                    enemy2.Show();
                    enemy2.DrawAJig(secondArgs, true);
                }
            }
            else if (dims.X < dims.Y && dims.X < dims.Z)
            {
                //yz oriented wire, parallel to x
                if (vertical)
                {
                    int zPosOne = centerBox.Z + (int)(dims.Z * 0.25);
                    firstArgs.startPos = new Vector3((float)centerBox.X, (float)game.gameReactor.reactor.ReactionAreaStart.Y + 1, zPosOne);
                    firstArgs.startOrientation = new Vector3(0, 1, 0);
                    firstArgs.turnPosition = new Vector3((float)centerBox.X, start.Y - 1, zPosOne);
                    firstArgs.turnOrientation = new Vector3(0, 0, -1);
                    firstArgs.jigLength = zPosOne - (start.Z - 1);
                    enemy.Show();
                    enemy.DrawAJig(firstArgs, true);

                    secondArgs.startPos = new Vector3((float)centerBox.X, (float)game.gameReactor.reactor.ReactionAreaEnd.Y - 1, zPosOne);
                    secondArgs.startOrientation = new Vector3(0, -1, 0);
                    secondArgs.turnPosition = new Vector3((float)centerBox.X, end.Y + 1, zPosOne);
                    secondArgs.turnOrientation = new Vector3(0, 0, 1);
                    secondArgs.jigLength = end.Z + 1 - zPosOne;
                    enemy2.Show();
                    enemy2.DrawAJig(secondArgs, true);
                }
                else
                {
                    int yPosOne = centerBox.Y + (int)(dims.Y * 0.25);
                    firstArgs.startPos = new Vector3((float)centerBox.X, yPosOne, (float)game.gameReactor.reactor.ReactionAreaStart.Z + 1);
                    firstArgs.startOrientation = new Vector3(0, 0, 1);
                    firstArgs.turnPosition = new Vector3((float)centerBox.X, yPosOne, start.Z - 1);
                    firstArgs.turnOrientation = new Vector3(0, -1, 0);
                    firstArgs.jigLength = yPosOne - (start.Y - 1);
                    enemy.Show();
                    enemy.DrawAJig(firstArgs, true);

                    secondArgs.startPos = new Vector3((float)centerBox.X, yPosOne, (float)game.gameReactor.reactor.ReactionAreaEnd.Z - 1);
                    secondArgs.startOrientation = new Vector3(0, 0, -1);
                    secondArgs.turnPosition = new Vector3((float)centerBox.X, yPosOne, end.Z + 1);
                    secondArgs.turnOrientation = new Vector3(0, 1, 0);
                    secondArgs.jigLength = end.Y + 1 - yPosOne;
                    enemy2.Show();
                    enemy2.DrawAJig(secondArgs, true);
                }
            }
            else if (dims.Y < dims.X && dims.Y < dims.Z)
            {
                //xz oriented wire, parallel to y
                if (vertical)
                {
                    int zPosOne = centerBox.Z + (int)(dims.Z * 0.25);
                    firstArgs.startPos = new Vector3((float)game.gameReactor.reactor.ReactionAreaStart.X + 1, (float)centerBox.Y, zPosOne);
                    firstArgs.startOrientation = new Vector3(1, 0, 0);
                    firstArgs.turnPosition = new Vector3(start.X - 1, (float)centerBox.Y, zPosOne);
                    firstArgs.turnOrientation = new Vector3(0, 0, -1);
                    firstArgs.jigLength = zPosOne - (start.Z - 1);
                    enemy.Show();
                    enemy.DrawAJig(firstArgs, true);

                    secondArgs.startPos = new Vector3((float)game.gameReactor.reactor.ReactionAreaEnd.X - 1, (float)centerBox.Y, zPosOne);
                    secondArgs.startOrientation = new Vector3(-1, 0, 0);
                    secondArgs.turnPosition = new Vector3(end.X + 1, (float)centerBox.Y, zPosOne);
                    secondArgs.turnOrientation = new Vector3(0, 0, 1);
                    secondArgs.jigLength = end.Z + 1 - zPosOne;
                    enemy2.Show();
                    enemy2.DrawAJig(secondArgs, true);
                }
                else
                {
                    int xPosOne = centerBox.X + (int)(dims.X * 0.25);
                    firstArgs.startPos = new Vector3(xPosOne, (float)centerBox.Y, (float)game.gameReactor.reactor.ReactionAreaStart.Z + 1);
                    firstArgs.startOrientation = new Vector3(0, 0, 1);
                    firstArgs.turnPosition = new Vector3(xPosOne, (float)centerBox.Y, start.Z - 1);
                    firstArgs.turnOrientation = new Vector3(-1, 0, 0);
                    firstArgs.jigLength = xPosOne - (start.X - 1);
                    enemy.Show();
                    enemy.DrawAJig(firstArgs, true);

                    secondArgs.startPos = new Vector3(xPosOne, (float)centerBox.Y, (float)game.gameReactor.reactor.ReactionAreaEnd.Z - 1);
                    secondArgs.startOrientation = new Vector3(0, 0, -1);
                    secondArgs.turnPosition = new Vector3(xPosOne, (float)centerBox.Y, end.Z + 1);
                    secondArgs.turnOrientation = new Vector3(1, 0, 0);
                    secondArgs.jigLength = end.X + 1 - xPosOne;
                    enemy2.Show();
                    enemy2.DrawAJig(secondArgs, true);
                }
            }
        }

        /// <summary>
        /// Builds a hollow cube from six slabs of thickness 2 × thickness, centred on the face
        /// planes. For centre (50, 50, 50), unit 20 and thickness 1: half = 10, the front slab
        /// spans z 39..41 and the left slab x 39..41. Each slab is thinnest along its own face
        /// normal, so BuildCircuitBox picks a matching orientation branch. Odd units lose one cell
        /// to the integer half.
        /// </summary>
        public virtual void BuildCircuitCube(GDDelegateCell func, GDVector3Int cubeCenter, int cubeUnit, int thickness)                 //center of cube, unit is dimensions of cube, thickness is how thick to make the circuit walls
        {
            int half = (int)(cubeUnit / 2);
            
            //front and back faces
            GDVector3Int minFront = new GDVector3Int(cubeCenter.X - half, cubeCenter.Y - half, cubeCenter.Z - half - thickness);
            GDVector3Int maxFront = new GDVector3Int(cubeCenter.X + half, cubeCenter.Y + half, cubeCenter.Z - half + thickness);
            GDVector3Int minRear = new GDVector3Int(cubeCenter.X - half, cubeCenter.Y - half, cubeCenter.Z + half - thickness);
            GDVector3Int maxRear = new GDVector3Int(cubeCenter.X + half, cubeCenter.Y + half, cubeCenter.Z + half + thickness);

            //left and right faces
            GDVector3Int minLeft = new GDVector3Int(cubeCenter.X - half - thickness, cubeCenter.Y - half, cubeCenter.Z - half);
            GDVector3Int maxLeft = new GDVector3Int(cubeCenter.X - half + thickness, cubeCenter.Y + half, cubeCenter.Z + half);
            GDVector3Int minRight = new GDVector3Int(cubeCenter.X + half - thickness, cubeCenter.Y - half, cubeCenter.Z - half);
            GDVector3Int maxRight = new GDVector3Int(cubeCenter.X + half + thickness, cubeCenter.Y + half, cubeCenter.Z + half);

            //bottom and top faces
            GDVector3Int minBottom = new GDVector3Int(cubeCenter.X - half, cubeCenter.Y - half - thickness, cubeCenter.Z - half);
            GDVector3Int maxBottom = new GDVector3Int(cubeCenter.X + half, cubeCenter.Y - half + thickness, cubeCenter.Z + half);
            GDVector3Int minTop = new GDVector3Int(cubeCenter.X - half, cubeCenter.Y + half - thickness, cubeCenter.Z - half);
            GDVector3Int maxTop = new GDVector3Int(cubeCenter.X + half, cubeCenter.Y + half + thickness, cubeCenter.Z + half);

            BuildCircuitBox(func, minFront, maxFront, true);    //for the box constructor, a vertical construction will be a xy construction, as the z axis is the 'up' axis in this game
            BuildCircuitBox(func, minRear, maxRear, true);
            BuildCircuitBox(func, minLeft, maxLeft, false);
            BuildCircuitBox(func, minRight, maxRight, false);
            BuildCircuitBox(func, minTop, maxTop, true);
            BuildCircuitBox(func, minBottom, maxBottom, true);

        }

        /// <summary>
        /// Marks the cell as a jumping cancer, then chooses one of two outcomes from two random
        /// rolls. A stem cell is written directly into the cell; otherwise a budding cancer with a
        /// randomised sprout timer is written through the model by pointer. With the defaults 99
        /// and 75, the budding path happens only when both rolls reach their thresholds.
        /// </summary>
        public virtual unsafe void FillJumpingCancer(GDCell cell)
        {
            cell.cellType = (int)CellTypes.JumpingCancer;
            int duration;
            int fillCheck = GDUtils.Random();
            int fillCheck2 = GDUtils.Random2();
            if (fillCheck < cancerInitialSproutChance1 || fillCheck2 < cancerInitialSproutChance2)
            {
                //draw a stem cell
                int sproutStemRand = GDUtils.Random3();
                // Shade is a cosine of the roll: a Random3 value of 25 gives 250 ms, cos(π/2) = 0,
                // pulse 0.5 and shade 32 + 32 = 64. The shade range is 32..96.
                int sproutStemModeMillisec = sproutStemRand * 10;
                float pulse = 0.5f + (float)Math.Cos((float)sproutStemModeMillisec / 1000.0f * 2.0f * Math.PI) / 2.0f;
                int stemShade = (int)(32.0f + 64.0f * pulse);
                // Packs 255 in the top byte and the shade into bytes 2 and 0, with byte 1 zero.
                int stemColor = (255 << 24) | (stemShade << 16) | (0 << 8) | stemShade;
                cell.cellState = (int)JumpingCancerStates.Mature;
                cell.voxel.color = stemColor;
            }
            else
            {
                // Sprout time is the base time plus a scaled roll; for example, variation 1 and a
                // roll of 40 give 340.
                duration = (int)(GDUtils.Random() * cancerInitialSproutVariation) + cancerInitialSproutTime;
                ac.cellModifier = duration;
                ac.color = JumpingCancer.GetBudColor(duration);
                ac.x = cell.voxel.X;
                ac.y = cell.voxel.Y;
                ac.z = cell.voxel.Z;
                // Pins the ac field so its address can be passed to WriteCell, which applies the
                // preset budding state together with the cancerBudAuto automaton from the level's
                // game definition.
                fixed (GDCellChangeList* acptr = &ac)
                {
                    GDUtils.gameReactor.model.WriteCell(acptr, GDUtils.gameReactor.model.uberCells[cell.voxel.X][cell.voxel.Y][cell.voxel.Z], ((CellGameDef)((GDBrushModel)GDUtils.gameReactor.model).BrushData.GameDef).cancerBudAuto);
                }
            }
        }

        /// <summary>
        /// Writes the same constant into both the modifier and the voxel colour, matching how
        /// FillMarrow stores its colour in both.
        /// </summary>
        public virtual void FillMembrane(GDCell cell)
        {
            cell.cellType = (int)CellTypes.Membrane;
            cell.cellState = (int)CellStates.Null;
            cell.cellModifier = 0x11FED074;
            cell.voxel.color = 0x11FED074;
        }


        /// <summary>
        /// Empties a cell in place during building; it only changes the cell object.
        /// </summary>
        public virtual void FillNull(GDCell cell)
        {
            cell.cellType = (int)CellTypes.Null;
            cell.cellState = (int)CellStates.Null;
            cell.cellModifier = 0;
            cell.voxel.color = 0;
        }

        /// <summary>
        /// Empties a cell once the board is live by writing zeros through the model at the voxel's
        /// coordinates, where FillNull only edits the cell object.
        /// </summary>
        public void FillNullRealTime(GDCell cell)
        {
            game.gameReactor.model.WriteCellUnthreaded(new GDVector3Int(cell.voxel.X, cell.voxel.Y, cell.voxel.Z), 0, 0, 0, 0);
        }

        /// <summary>
        /// Only converts empty cells, so overlapping boxes and cubes do not overwrite what is
        /// already there.
        /// </summary>
        public virtual void FillCicuitStructure(GDCell cell)
        {
            if (cell.cellType == (int)CellTypes.Null)
            {
                cell.cellType = (int)CellTypes.Circuit;
                cell.cellState = (int)CircuitStates.Structure;
                cell.cellModifier = 0;
                cell.voxel.color = 0x08FF0088;
            }
        }

        /// <summary>
        /// Packs the Color into the int form used by voxel.color.
        /// </summary>
        public virtual void FillTCell(GDCell cell)
        {
            cell.cellType = (int)CellTypes.TCell;
            cell.cellState = (int)CellStates.Null;
            cell.cellModifier = 0;
            cell.voxel.color = (int)new Color(255, 119, 119).PackedValue;
        }

        /// <summary>
        /// Surrounds qualifying circuit cells with circuit structure: every empty neighbour of a
        /// circuit cell whose state matches pulsableMask becomes structure. The scan skips a
        /// one-cell border on each side (from start + 1 up to end − 2).
        /// </summary>
        public void InsulateCircuits()
        {
            //insulate all of the circuit structure that it can find where a circuit cell is adjacent to a null cell
            GDCell[][][] fastCells = ((GDBrushModel)game.gameReactor.model).BrushData.fastCells;
            for (int x = game.gameReactor.reactor.ReactionAreaStart.X + 1; x < game.gameReactor.reactor.ReactionAreaEnd.X - 1; x++)
            {
                for (int y = game.gameReactor.reactor.ReactionAreaStart.Y + 1; y < game.gameReactor.reactor.ReactionAreaEnd.Y - 1; y++)
                {
                    for (int z = game.gameReactor.reactor.ReactionAreaStart.Z + 1; z < game.gameReactor.reactor.ReactionAreaEnd.Z - 1; z++)
                    {
                        if (fastCells[x][y][z].cellType == (int)CellTypes.Circuit && (fastCells[x][y][z].cellState & pulsableMask) != 0)
                        {
                            GDUtils.GetAllNeighborsFast(ref fastCells[x][y][z], ref fastCells, ref neighborCells);
                            for (int i = 0; i < 26; i++)
                            {
                                // The InBoundsPadded test uses the centre cell's position shifted
                                // by the model's StartPosition, not the neighbour's position.
                                if (neighborCells[i].cellType == (int)CellTypes.Null && game.gameReactor.reactor.InBoundsPadded(new Vector3(x + ((GDBrushModel)game.gameReactor.model).StartPosition.X, y + ((GDBrushModel)game.gameReactor.model).StartPosition.Y, z + ((GDBrushModel)game.gameReactor.model).StartPosition.Z)))
                                {
                                    neighborCells[i].cellType = (int)CellTypes.Circuit;
                                    neighborCells[i].cellState = (int)CircuitStates.Structure;
                                    neighborCells[i].cellModifier = 0;
                                    neighborCells[i].voxel.color = 0x08FF0088;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draw function for marrow spheres. It transforms the current centre by LSystemTransform,
        /// stores the result back, and fills a sphere of LSystemRadius around it with FillMarrow,
        /// which reads the updated centre.
        /// </summary>
        public void DrawMarrow()
        {
            Vector3 cent = Vector3.Transform((Vector3)LSystemCenter, LSystemTransform);
            LSystemCenter = new GDVector3Int(cent);
            GDUtils.FillEllipsoid(new GDDelegateCell(FillMarrow), new GDVector3Int(cent), LSystemRadius, LSystemRadius, LSystemRadius);
        }

        /// <summary>
        /// Splits the sphere into a shell and a core by rounded distance from LSystemCenter. With
        /// radius 3, distances that round to 2 or 3 become membrane painted from marrowPixels, and
        /// 0 or 1 are emptied. The texture column is dx + radius + 10, so dx −3..3 reads columns
        /// 10..16.
        /// </summary>
        public void FillMarrow(GDCell cell)
        {
            float dist = (float)Math.Sqrt(((cell.voxel.X - LSystemCenter.X) * (cell.voxel.X - LSystemCenter.X)) + 
                                ((cell.voxel.Y - LSystemCenter.Y) * (cell.voxel.Y - LSystemCenter.Y)) + 
                                ((cell.voxel.Z - LSystemCenter.Z) * (cell.voxel.Z - LSystemCenter.Z)));
            dist = (float)Math.Round(dist);
            if (dist > LSystemRadius - 2)
            {
                //outer coat, normal grab depends on marrow texture having an exact fit
                int bcol = cell.voxel.X - LSystemCenter.X + LSystemRadius + 10;
                int brow = cell.voxel.Y - LSystemCenter.Y + LSystemRadius + 10;

                Color texPaint = marrowPixels[brow, bcol];
                // Forces the painted alpha to 17 whatever the texture holds.
                texPaint.A = 17;

                cell.cellType = (int)CellTypes.Membrane;
                cell.cellState = (int)CellStates.Null;
                cell.cellModifier = (int)texPaint.PackedValue;
                cell.voxel.color = (int)texPaint.PackedValue;
            }
            else
            {
                cell.cellType = (int)CellTypes.Null;
                cell.cellState = (int)CellStates.Null;
                cell.cellModifier = 0;
                cell.voxel.color = 0;
            }
        }
        
        /// <summary>
        /// Allocates a 40-cube visited map and bounds, a zeroed probability vector (so no branching
        /// until a level fills it), and the no-op draw function.
        /// </summary>
        public void LSystemInit()
        {
            LSystemCenter = new GDVector3Int();
            LSystemCellWritten = new bool[40, 40, 40];
            LSystemRange = new GDVector3Int(40, 40, 40);
            LSystemProbabilityVector = new int[6];

            LSystemDrawFunction = new SEDelegateNoArgs(LSystemNullFunction);
        }

        /// <summary>
        /// Clears the centre and visited map so a new vine can grow. Range, probabilities,
        /// transform and draw function are kept.
        /// </summary>
        public void LSystemClear()
        {
            LSystemCenter = new GDVector3Int();
            
            for (int i = 0; i < LSystemCellWritten.GetLength(0); i++)
            {
                for (int j = 0; j < LSystemCellWritten.GetLength(1); j++)
                {
                    for (int k = 0; k < LSystemCellWritten.GetLength(2); k++)
                    {
                        LSystemCellWritten[i, j, k] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first random growth on a grid whose step is 2 × radius − 2, so neighbouring
        /// spheres overlap. Radius 3 gives step 4: grid (2, 1, 0) from start (10, 10, 10) is centre
        /// (18, 14, 10). The slot is drawn and marked, then each of six directions gets its own
        /// roll and recurses with one fewer iteration, so recursion depth is at most
        /// iterationsLeft.
        /// </summary>
        public void LSystemGrowVine(int xCoord, int yCoord, int zCoord, int iterationsLeft)
        {
            LSystemCenter.X = LSystemStart.X + xCoord * ((LSystemRadius * 2) - 2);
            LSystemCenter.Y = LSystemStart.Y + yCoord * ((LSystemRadius * 2) - 2);
            LSystemCenter.Z = LSystemStart.Z + zCoord * ((LSystemRadius * 2) - 2);

            LSystemDrawFunction();
            LSystemCellWritten[xCoord, yCoord, zCoord] = true;

            if (iterationsLeft > 0)
            {
                // Here the roll comes before the bounds test; for the other five directions the
                // bounds test comes first and short-circuits, so no roll is used when out of
                // range.
                if (GDUtils.Random() < LSystemProbabilityVector[0] && xCoord > 0)
                {
                    if (LSystemCellWritten[xCoord - 1, yCoord, zCoord] == false)
                    {
                        LSystemGrowVine(xCoord - 1, yCoord, zCoord, iterationsLeft - 1);
                    }
                }
                if (xCoord < LSystemRange.X && GDUtils.Random() < LSystemProbabilityVector[1])
                {
                    if (LSystemCellWritten[xCoord + 1, yCoord, zCoord] == false)
                    {
                        LSystemGrowVine(xCoord + 1, yCoord, zCoord, iterationsLeft - 1);
                    }
                }
                if (yCoord > 0 && GDUtils.Random() < LSystemProbabilityVector[2])
                {
                    if (LSystemCellWritten[xCoord, yCoord - 1, zCoord] == false)
                    {
                        LSystemGrowVine(xCoord, yCoord - 1, zCoord, iterationsLeft - 1);
                    }
                }
                if (yCoord < LSystemRange.Y && GDUtils.Random() < LSystemProbabilityVector[3])
                {
                    if (LSystemCellWritten[xCoord, yCoord + 1, zCoord] == false)
                    {
                        LSystemGrowVine(xCoord, yCoord + 1, zCoord, iterationsLeft - 1);
                    }
                }
                if (zCoord > 0 && GDUtils.Random() < LSystemProbabilityVector[4])
                {
                    if (LSystemCellWritten[xCoord, yCoord, zCoord - 1] == false)
                    {
                        LSystemGrowVine(xCoord, yCoord, zCoord - 1, iterationsLeft - 1);
                    }
                }
                if (zCoord < LSystemRange.Z && GDUtils.Random() < LSystemProbabilityVector[5])
                {
                    if (LSystemCellWritten[xCoord, yCoord, zCoord + 1] == false)
                    {
                        LSystemGrowVine(xCoord, yCoord, zCoord + 1, iterationsLeft - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Default draw function used until a level assigns one.
        /// </summary>
        public void LSystemNullFunction() { }

        /// <summary>
        /// Integer test with the boundary included: offset (3, 4, 0) and radius 5 give 25 ≤ 25, so
        /// the point is inside.
        /// </summary>
        public bool InsideSphere(GDVector3Int point, GDVector3Int center, int radius)
        {
            GDVector3Int offPoint = point - center;
            int sqrMagnitude = offPoint.X * offPoint.X + offPoint.Y * offPoint.Y + offPoint.Z * offPoint.Z;
            if (sqrMagnitude <= radius * radius)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Normalised squared distance with the surface included: offset (2, 0, 0) with radii (4,
        /// 2, 2) gives 4 / 16 = 0.25, inside.
        /// </summary>
        public bool InsideEllipsoid(GDVector3Int point, GDVector3Int center, int rX, int rY, int rZ)
        {
            GDVector3Int offPoint = point - center;
            int preDivideX = offPoint.X * offPoint.X;
            int preDiveY = offPoint.Y * offPoint.Y;
            int preDiveZ = offPoint.Z * offPoint.Z;
            float sqrMagnitude = ((float)preDivideX / (float)(rX * rX)) + ((float)preDiveY / (float)(rY * rY)) + ((float)preDiveZ / (float)(rZ * rZ));
            if (sqrMagnitude <= 1.0f)
            {
                return true;
            }
            return false;
        }

        public override bool Process(long now)
        {
            if (terminated || base.Process(now))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called on each "NewStats" during play. In order: it may start a voice line or moan,
        /// returns when paused, updates the failure score and song, then steps the four gauge state
        /// machines. Only one gauge should decide winning and losing for a level.
        /// </summary>
        public virtual void UpdateState()
        {
            //this gets called every time the sim state changes, use this to dynamically update the dialogue and music accordingly using HUD impact measurements
            counts = stats.TypeCounts;

            // Needs voice enabled, no line playing, play in progress and the cooldown elapsed. The
            // timer restarts even when the roll below declines, so the next chance waits another
            // full cooldown.
            if (voiceActive && !voicePlaying && game.GameState == GameState.Playing && SECore.stopwatch.ElapsedMilliseconds - voiceLastFinishTime > voiceCoolDown)
            {
                voiceLastFinishTime = SECore.stopwatch.ElapsedMilliseconds;

                // UpdateVoice gathers candidates from the stats and ChooseVoiceLine plays one, if
                // any are left after the repeat filter.
                if (GDUtils.Random() < 35)
                {
                    //update voice should use the stat summarizer to determine the kind of commentary we should give the player
                    UpdateVoice();
                    ChooseVoiceLine();
                }
            }

            // Starts a moan attempt when none is running and its cooldown has passed;
            // UpdateVoiceAmbient makes its own random roll before playing.
            if (!game.processHost.Processables.Contains(playAmbient) && game.GameState == GameState.Playing && SECore.stopwatch.ElapsedMilliseconds - ambientVoiceLastFinishTime > ambientVoiceCoolDown)
            {
                ambientVoiceLastFinishTime = SECore.stopwatch.ElapsedMilliseconds;
                UpdateVoiceAmbient(false);
            }

            if(game.GameState == GameState.Paused)
            {
                return;
            }

            if (updateFailureSongs && game.GameState != GameState.GameOver)
            {
                //update failure song scores based on cancer/circuit/membrane HUDs, for demo, this 'failure score' tracker is what triggers the specific failure song, based on the worst case out of all of the possible HUDs  up on screen
                //,it's used later in the state code check
                float calculatedFail = 1.0f;                                        //this is where we're going to measure our failure loop
                float localFail = 0.0f;
                if (hudMembraneDraw && stats.TypeCounts.ContainsKey((int)CellTypes.Membrane))
                {
                    int numMembrane = stats.TypeCounts[(int)CellTypes.Membrane];
                    localFail = (float)(numMembrane - membraneThresholdLose) / (float)(membraneThresholdStart - membraneThresholdLose);
                    if (localFail < calculatedFail)
                    {
                        calculatedFail = localFail;
                    }
                }
                if (hudCancerDraw && stats.TypeCounts.ContainsKey((int)CellTypes.JumpingCancer))
                {
                    int numCancers = stats.TypeCounts[(int)CellTypes.JumpingCancer];
                    if (numCancers > cancerThresholdWin)
                    {
                        //the first threshold is your win
                        localFail = (float)(cancerThresholdLose - numCancers) / (float)(cancerThresholdLose - cancerThresholdWin);
                        if (localFail < calculatedFail)
                        {
                            calculatedFail = localFail;
                        }
                    }
                }
                if (hudCircuitDraw && hudCircuitDrivesDynamicMusic && stats.TypeCounts.ContainsKey((int)CellTypes.Circuit))
                {
                    int numCircuits = stats.TypeCounts[(int)CellTypes.Circuit];
                    if (numCircuits > circuitThresholdWin)
                    {
                        //the first threshold is your win
                        localFail = (float)(circuitThresholdLose - numCircuits) / (float)(circuitThresholdLose - circuitThresholdWin);
                        if (localFail < calculatedFail)
                        {
                            calculatedFail = localFail;
                        }
                    }
                }

                //choose the failure song based on the value found as the lowest failure ratio of all on-screen objects dictating it
                float moodThreshold = 0.6f;
                int fadeInTime = 3000;
                // Crossing back above 0.6 from at or below it returns to the level's own song and
                // full sound-effect level.
                if (calculatedFail > moodThreshold && lastFailureScore <= moodThreshold)          //play the transition to normal song
                {
                    ((Cell)game).SetSongTarget(name + "Song", fadeInTime);
                    game.audioManager.globalSquelch = 1;
                }
                else if (calculatedFail <= moodThreshold && game.audioManager.Ducked == false)
                {
                    // Splits 0..0.6 into failLevels windows and picks the first index i where
                    // score > 0.6 − (i + 1) × window. With 3 levels (window 0.2): 0.5 picks 0, 0.3
                    // picks 1, 0.1 picks 2. A score of 0 or below matches no window and leaves the
                    // song as it is.
                    float failIterativeThreshold = moodThreshold;
                    float failWindowSize = failIterativeThreshold / ((Cell)game).failLevels;
                    float iterFail = moodThreshold;
                    string[] songs = ((Cell)game).failSongNames[name];
                    for (int i = 0; i < ((Cell)game).failLevels; i++)
                    {
                        if (calculatedFail > iterFail - failWindowSize)
                        {
                            // Acts only on a change of song: it fades in the new song, lowers
                            // globalSquelch by failSFXDropRate per level, adds the X-ray overlay
                            // at the worst level, and ends its pulse tweener at the others.
                            if (((Cell)game).curSong != songs[i])
                            {
                                ((Cell)game).SetSongTarget(songs[i], fadeInTime);
                                game.audioManager.globalSquelch = 1.0f - (float)i * ((Cell)game).failSFXDropRate;
                                if (i == ((Cell)game).failLevels - 1)
                                {
                                    //add the xray effect
                                    if (!game.processHost.Processables.Contains(((Cell)game).failureXRayOverlayScript))
                                    {
                                        game.processHost.Add(((Cell)game).failureXRayOverlayScript);
                                    }
                                }
                                else
                                {
                                    if (game.processHost.Processables.Contains(((Cell)game).failureXRayOverlayScript))
                                    {
                                        ((Cell)game).XRayAlphaPulseTweener.End();
                                    }
                                }
                            }
                            break;
                        }
                        iterFail -= failWindowSize;
                    }
                }
                
                // Stored even while the audio is ducked, so a crossing that happens during a
                // ducked line is not replayed later.
                lastFailureScore = calculatedFail;
            }


            //you're just going to have to choose one of these to base winning/losing on, you can't have a win state on the cancers, a lose state on the membranes, and a win/lose state on the seeds, and have the level end only when all three indicators fill out, so there has to be
            //one state that is definitive
            if (hudCancerDraw)      //cancer HUD follows cancer count actions
            {
                if (stats.TypeCounts.ContainsKey((int)CellTypes.JumpingCancer))
                {
                    int numObjects = stats.TypeCounts[(int)CellTypes.JumpingCancer];
                    if (numObjects <= cancerThresholdWin && hudCancerState != HUDState.Won)
                    {
                        if (hudCancerShowWinning)
                        {
                            game.audioManager.Play("HUD_won");
                            ((Cell)game).cancerHUDEffect1.StartImplodeBurst();
                            ((Cell)game).cancerHUDEffect2.StartImplodeBurst();
                        }
                        HUDCancerState = HUDState.Won;
                    }
                    else if (numObjects > cancerThresholdWin && numObjects <= cancerThresholdWin + cancerThresholdWinningRegion && hudCancerState != HUDState.Winning)
                    {
                        if (HUDCancerState == HUDState.Won)
                        {
                            ((Cell)game).cancerHUDEffect1.StartShed();
                            ((Cell)game).cancerHUDEffect2.StartShed();
                        }
                        else
                        {
                            ((Cell)game).cancerHUDEffect1.StartImplode();
                            ((Cell)game).cancerHUDEffect2.StartImplode();
                        }
                        hudCancerLastTime = SECore.now;
                        HUDCancerState = HUDState.Winning;
                    }
                    else if (numObjects > cancerThresholdWin + cancerThresholdWinningRegion && numObjects < cancerThresholdLose - cancerThresholdLosingRegion && hudCancerState != HUDState.Normal)
                    {
                        HUDCancerState = HUDState.Normal;
                        ((Cell)game).cancerHUDEffect1.StartShed();
                        ((Cell)game).cancerHUDEffect2.StartShed();
                    }
                    else if (numObjects >= cancerThresholdLose - cancerThresholdLosingRegion && numObjects < cancerThresholdLose && hudCancerState != HUDState.Losing)
                    {
                        hudCancerLastTime = SECore.now;
                        HUDCancerState = HUDState.Losing;
                        ((Cell)game).cancerHUDEffect1.Stop();
                        ((Cell)game).cancerHUDEffect2.Stop();
                    }
                    else if (numObjects >= cancerThresholdLose && hudCancerState != HUDState.Lost)
                    {
                        if (hudCancerShowLosing)
                        {
                            game.audioManager.Play("HUD_lose");
                        }
                        HUDCancerState = HUDState.Lost;
                    }

                    //stop letting it play effects if we don't want effects
                    if (hudCancerState == HUDState.Losing || hudCancerState == HUDState.Lost)
                    {
                        if(!hudCancerShowLosing)
                        {
                            hudCancerState = HUDState.Normal;
                        }
                    }
                    if (hudCancerState == HUDState.Winning || hudCancerState == HUDState.Won)
                    {
                        if (!hudCancerShowWinning)
                        {
                            hudCancerState = HUDState.Normal;
                        }
                    }
                }
            }

            // Circuit state machine, using the same bands and entry actions as the cancer gauge.
            if (hudCircuitDraw)      //circuit HUD follows circuit count actions
            {
                if (stats.TypeCounts.ContainsKey((int)CellTypes.Circuit))
                {
                    int numObjects = stats.TypeCounts[(int)CellTypes.Circuit];
                    if (numObjects <= circuitThresholdWin && hudCircuitState != HUDState.Won)
                    {
                        if (hudCircuitShowWinning)
                        {
                            game.audioManager.Play("HUD_won");
                            ((Cell)game).circuitHUDEffect1.StartImplodeBurst();
                            ((Cell)game).circuitHUDEffect2.StartImplodeBurst();
                        }
                        HUDCircuitState = HUDState.Won;
                    }
                    else if (numObjects > circuitThresholdWin && numObjects <= circuitThresholdWin + circuitThresholdWinningRegion && hudCircuitState != HUDState.Winning)
                    {
                        if (HUDCircuitState == HUDState.Won)
                        {
                            ((Cell)game).circuitHUDEffect1.StartShed();
                            ((Cell)game).circuitHUDEffect2.StartShed();
                        }
                        else
                        {
                            ((Cell)game).circuitHUDEffect1.StartImplode();
                            ((Cell)game).circuitHUDEffect2.StartImplode();
                        }
                        hudCircuitLastTime = SECore.now;
                        HUDCircuitState = HUDState.Winning;
                    }
                    else if (numObjects > circuitThresholdWin + circuitThresholdWinningRegion && numObjects < circuitThresholdLose - circuitThresholdLosingRegion && hudCircuitState != HUDState.Normal)
                    {
                        ((Cell)game).circuitHUDEffect1.StartShed();
                        ((Cell)game).circuitHUDEffect2.StartShed();
                        HUDCircuitState = HUDState.Normal;
                    }
                    else if (numObjects >= circuitThresholdLose - circuitThresholdLosingRegion && numObjects < circuitThresholdLose && hudCircuitState != HUDState.Losing)
                    {
                        hudCircuitLastTime = SECore.now;
                        HUDCircuitState = HUDState.Losing;
                        ((Cell)game).circuitHUDEffect1.Stop();
                        ((Cell)game).circuitHUDEffect2.Stop();
                    }
                    else if (numObjects >= circuitThresholdLose && hudCircuitState != HUDState.Lost)
                    {
                        if (hudCircuitShowLosing)
                        {
                            game.audioManager.Play("HUD_lose");
                        }
                        HUDCircuitState = HUDState.Lost;
                    }

                    //stop letting it play effects if we don't want effects
                    if (hudCircuitState == HUDState.Losing || hudCircuitState == HUDState.Lost)
                    {
                        if (!hudCircuitShowLosing)
                        {
                            hudCircuitState = HUDState.Normal;
                        }
                    }
                    if (hudCircuitState == HUDState.Winning || hudCircuitState == HUDState.Won)
                    {
                        if (!hudCircuitShowWinning)
                        {
                            hudCircuitState = HUDState.Normal;
                        }
                    }
                }
            }

            // Seed state machine. The count comes from EnemySeedCount in manual mode, otherwise
            // from counts, and is 0 when neither source supplies one.
            if (hudSeedDraw)     //seed hud follows citokine count
            {
                int numObjects = 0;
                if (hudSeedUseManualCount)
                {
                    numObjects = ((Cell)game).EnemySeedCount;
                }else if (counts.ContainsKey((int)CellTypes.Seed))
                {
                    numObjects = counts[(int)CellTypes.Seed];
                }

                if (numObjects <= seedThresholdWin && hudSeedState != HUDState.Won)
                {
                    if (hudSeedShowWinning)
                    {
                        game.audioManager.Play("HUD_won");
                        ((Cell)game).seedHUDEffect1.StartImplodeBurst();
                        ((Cell)game).seedHUDEffect2.StartImplodeBurst();
                    }
                    HUDSeedState = HUDState.Won;
                }
                else if (numObjects > seedThresholdWin && numObjects <= seedThresholdWin + seedThresholdWinningRegion && hudSeedState != HUDState.Winning)
                {
                    if (HUDSeedState == HUDState.Won)
                    {
                        ((Cell)game).seedHUDEffect1.StartShed();
                        ((Cell)game).seedHUDEffect2.StartShed();
                    }
                    else
                    {
                        ((Cell)game).seedHUDEffect1.StartImplode();
                        ((Cell)game).seedHUDEffect2.StartImplode();
                    }
                    hudSeedLastTime = SECore.now;
                    HUDSeedState = HUDState.Winning;
                }
                else if (numObjects > seedThresholdWin + seedThresholdWinningRegion && numObjects < seedThresholdLose - seedThresholdLosingRegion && hudSeedState != HUDState.Normal)
                {
                    HUDSeedState = HUDState.Normal;
                    if (hudSeedShowLosing)
                    {
                        ((Cell)game).seedHUDEffect1.StartShed();
                        ((Cell)game).seedHUDEffect2.StartShed();
                    }
                }
                else if (numObjects >= seedThresholdLose - seedThresholdLosingRegion && numObjects < seedThresholdLose && hudSeedState != HUDState.Losing)
                {
                    hudSeedLastTime = SECore.now;
                    HUDSeedState = HUDState.Losing;
                    ((Cell)game).seedHUDEffect1.Stop();
                    ((Cell)game).seedHUDEffect2.Stop();
                }
                else if (numObjects >= seedThresholdLose && hudSeedState != HUDState.Lost)
                {
                    if (hudSeedShowLosing)
                    {
                        game.audioManager.Play("HUD_lose");
                    }
                    HUDSeedState = HUDState.Lost;
                }
                //stop letting it play effects if we don't want effects
                if (hudSeedState == HUDState.Losing || hudSeedState == HUDState.Lost)
                {
                    if (!hudSeedShowLosing)
                    {
                        hudSeedState = HUDState.Normal;
                    }
                }
                if (hudSeedState == HUDState.Winning || hudSeedState == HUDState.Won)
                {
                    if (!hudSeedShowWinning)
                    {
                        hudSeedState = HUDState.Normal;
                    }
                }
            }

            // Membrane state machine with the order reversed: low counts are Lost and high counts
            // are Won.
            if (hudMembraneDraw && stats.TypeCounts.ContainsKey((int)CellTypes.Membrane))
            {
                int numMembrane = stats.TypeCounts[(int)CellTypes.Membrane];

                if (numMembrane <= membraneThresholdLose && hudMembraneState != HUDState.Lost)
                {
                    if (hudMembraneShowLosing)
                    {
                        game.audioManager.Play("HUD_lose");
                    }
                    HUDMembraneState = HUDState.Lost;

                }
                else if (numMembrane > membraneThresholdLose && numMembrane <= membraneThresholdLose + membraneThresholdLosingRegion && hudMembraneState != HUDState.Losing)
                {
                    hudMembraneLastTime = SECore.now;
                    HUDMembraneState = HUDState.Losing;
                    ((Cell)game).membraneHUDEffect1.Stop();
                    ((Cell)game).membraneHUDEffect2.Stop();
                }
                else if (numMembrane > membraneThresholdLose + membraneThresholdLosingRegion && numMembrane < membraneThresholdWin - membraneThresholdWinningRegion && hudMembraneState != HUDState.Normal)
                {
                    HUDMembraneState = HUDState.Normal;
                }
                else if (numMembrane >= membraneThresholdWin - membraneThresholdWinningRegion && numMembrane < membraneThresholdWin && hudMembraneState != HUDState.Winning)
                {
                    hudMembraneLastTime = SECore.now;
                    HUDMembraneState = HUDState.Winning;
                }
                else if (numMembrane >= membraneThresholdWin && hudMembraneState != HUDState.Won)
                {
                    if (hudMembraneShowWinning)
                    {
                        game.audioManager.Play("HUD_won");
                    }
                    HUDMembraneState = HUDState.Won;
                }

                //stop letting it play effects if we don't want effects
                if (hudMembraneState == HUDState.Losing || hudMembraneState == HUDState.Lost)
                {
                    if (!hudMembraneShowLosing)
                    {
                        hudMembraneState = HUDState.Normal;
                    }
                }
                if (hudMembraneState == HUDState.Winning || hudMembraneState == HUDState.Won)
                {
                    if (!hudMembraneShowWinning)
                    {
                        hudMembraneState = HUDState.Normal;
                    }
                }

                // Starts the membrane shed effect once, the first time the count falls below the
                // damaged threshold after InitializeHUD.
                if (numMembrane < membraneThresholdDamaged && membraneDamaged == false)
                {
                    membraneDamaged = true;
                    ((Cell)game).membraneHUDEffect1.StartShed();
                    ((Cell)game).membraneHUDEffect2.StartShed();
                }
            }

        }

        /// <summary>
        /// Rebuilds the candidate list: it records periodic cancer and circuit samples, then lets
        /// each commentary method append at most a few candidate names. Circuit commentary is
        /// included only when circuits are scored.
        /// </summary>
        public virtual void UpdateVoice()
        {
            scratchStringIndex = 0;

            if (SECore.now - lastCancerSampleTime > cancerSampleInterval && counts.ContainsKey((int)CellTypes.JumpingCancer))
            {
                lastCancerSampleTime = SECore.now;
                cancerSamples.Add(counts[(int)CellTypes.JumpingCancer]);
            }
            if (SECore.now - lastCircuitSampleTime > circuitSampleInterval && counts.ContainsKey((int)CellTypes.Circuit))
            {
                lastCircuitSampleTime = SECore.now;
                circuitSamples.Add(counts[(int)CellTypes.Circuit]);
            }

            UpdateVoiceForCancerSize();
            UpdateVoiceForCancerFight();
            UpdateVoiceForMembraneSize();
            if (hudCircuitBeingScored)             //we don't have any commentary on the player's circuits right now so we won't run these when they aren't meaningful
            {
                UpdateVoiceForCircuitSize();
                UpdateVoiceForCircuitFight();
            }
            UpdateVoiceForStrategy();
        }

        /// <summary>
        /// SECore.now of the last cancer sample; with the 30000 interval, at most one sample is
        /// taken per 30000 even though UpdateVoice runs more often.
        /// </summary>
        public long lastCancerSampleTime = 0;               //things that need continuous analysis for voice content will need to use a time stamp
        public long lastCircuitSampleTime = 0;              //like growing and shrinking count analysis

        /// <summary>
        /// Picks a moan matching how badly things are going, then plays it with the light throb.
        /// Without force, a Random2 roll above 35 skips the moan. A level without a visible
        /// membrane gauge counts membrane as 200000, so membrane never pushes the tier up there.
        /// </summary>
        public virtual void UpdateVoiceAmbient(bool force)            //occasionally moaning or crying, whispering or something
        {
            if (!force && GDUtils.Random2() > 35)
            {
                return;
            }
            int pattern = -1;
            int cancerCount = 0;
            int circuitCount = 0;
            int membraneCount = 200000;
            if (counts.ContainsKey((int)CellTypes.JumpingCancer))
            {
                cancerCount = counts[(int)CellTypes.JumpingCancer];
            }
            if (counts.ContainsKey((int)CellTypes.Circuit))
            {
                circuitCount = counts[(int)CellTypes.Circuit];
            }
            if (hudMembraneDraw && counts.ContainsKey((int)CellTypes.Membrane))
            {
                membraneCount = counts[(int)CellTypes.Membrane];
            }

            // Critical tier when cancers exceed 30000, circuits exceed 15000, or membrane falls
            // below 6000 (the defaults). The second tier uses 10000, 4000 and 25000, and
            // everything else falls to the mildest tier.
            if (cancerCount > cancerThresholdCritical || circuitCount > circuitThresholdCritical || membraneCount < membraneThresholdNearlyGone)
            {
                pattern = 0;
                int pickMoan = GDUtils.Random(6);
                switch (pickMoan)
                {
                    case 0:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P3_1";
                        // Light tweens are given the same duration as the chosen moan's entry
                        // here, so the throb lasts about as long as the sound.
                        playAmbientTweenerLight.Duration = 7000;
                        playWhiteTweenerLight.Duration = 7000;
                        break;
                    case 1:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P3_2";
                        playAmbientTweenerLight.Duration = 5000;
                        playWhiteTweenerLight.Duration = 5000;
                        break;
                    case 2:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P3_3";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 3:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P3_4";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 4:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P3_5";
                        playAmbientTweenerLight.Duration = 5000;
                        playWhiteTweenerLight.Duration = 5000;
                        break;
                    case 5:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P3_6";
                        playAmbientTweenerLight.Duration = 5000;
                        playWhiteTweenerLight.Duration = 5000;
                        break;
                    default: break;
                }
            }
            else if (cancerCount > cancerThresholdInvading || circuitCount > circuitThresholdInvading || membraneCount < membraneThresholdDamaged)
            {
                //most common
                int maxConditionalMoan = 6;
                if (force)
                {
                    maxConditionalMoan = 6;
                }
                int pickMoan = GDUtils.Random(maxConditionalMoan);
                switch (pickMoan)
                {
                    case 0:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P2_1";
                        playAmbientTweenerLight.Duration = 5000;
                        playWhiteTweenerLight.Duration = 5000;
                        break;
                    case 1:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P2_2";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 2:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P2_3";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 3:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P2_4";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 4:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P2_5";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 5:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P2_6";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    default: break;
                }
            }
            else
            {
                int pickMoan = GDUtils.Random(6);
                switch (pickMoan)
                {
                    case 0:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P1_1";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 1:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P1_2";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 2:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P1_3";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 3:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P1_4";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 4:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P1_5";
                        playAmbientTweenerLight.Duration = 4000;
                        playWhiteTweenerLight.Duration = 4000;
                        break;
                    case 5:
                        playAmbientSoundCurrent = "Voice/Global/MOAN_P1_6";
                        playAmbientTweenerLight.Duration = 5000;
                        playWhiteTweenerLight.Duration = 5000;
                        break;
                    default: break;
                }
            }
            PlayConfiguredMoan(pattern);
        }

        /// <summary>
        /// Primes the moan script: a 1000 initial pause, and the ambient and white light tweeners
        /// going from the instanced model's current lights to the throb colours clamped to 0..1. It
        /// then hosts the script. The argument is accepted but the body does not read it.
        /// </summary>
        public void PlayConfiguredMoan(int soundType)
        {
            playAmbientInitialPause.duration = 1000;
            Vector3 minClamp = Vector3.Zero;
            Vector3 maxClamp = Vector3.One;
            Vector3 startPoint = new Vector3(SECore.DefaultInstancedModel.AmbientLight.X, SECore.DefaultInstancedModel.AmbientLight.Y, SECore.DefaultInstancedModel.AmbientLight.Z);
            playAmbientTweenerLight.Path.Start = startPoint;
            Vector3 endPoint = ambientThrobColor;
            Vector3.Clamp(ref endPoint, ref minClamp, ref maxClamp, out endPoint);
            playAmbientTweenerLight.Path.End = endPoint;
            startPoint = new Vector3(SECore.DefaultInstancedModel.WhiteLight.X, SECore.DefaultInstancedModel.WhiteLight.Y, SECore.DefaultInstancedModel.WhiteLight.Z);
            playWhiteTweenerLight.Path.Start = startPoint;
            endPoint = whiteThrobColor;
            Vector3.Clamp(ref endPoint, ref minClamp, ref maxClamp, out endPoint);
            playWhiteTweenerLight.Path.End = endPoint;
            game.processHost.Add(playAmbient);
        }

        /// <summary>
        /// Plays a moan now, skipping the random roll, unless one is already running; it restamps
        /// the cooldown so the regular cycle waits after it.
        /// </summary>
        public void TriggerAppropriateMoan()
        {
            if (!game.processHost.Processables.Contains(playAmbient))
            {
                ambientVoiceLastFinishTime = SECore.stopwatch.ElapsedMilliseconds;
                UpdateVoiceAmbient(true);
            }
        }

        /// <summary>
        /// Compacts the candidates in place, keeping lines never played or played more than
        /// voiceLineCooldown ago, then plays one at random from the kept part. For [A, B, C] with B
        /// played 60000 ago and a 120000 cooldown, [A, C] remain and one of them is played. With
        /// nothing left, no line plays.
        /// </summary>
        public virtual void ChooseVoiceLine()
        {
            int curPos = 0;
            for (int i = 0; i < scratchStringIndex; i++)
            {
                if (!voiceLinesPlayed.ContainsKey(scratchStringArray[i]))
                {
                    scratchStringArray[curPos] = scratchStringArray[i];
                    curPos++;
                }
                else if (SECore.now - voiceLinesPlayed[scratchStringArray[i]] > voiceLineCooldown)
                {
                    scratchStringArray[curPos] = scratchStringArray[i];
                    curPos++;
                }
            }
            if (curPos > 0)
            {
                PlayComputerVoice(GDUtils.PickString(scratchStringArray, curPos));
            }
        }

        /// <summary>
        /// Adds one candidate when the cancer count has moved into a band different from the last
        /// one reported. With the defaults, 7000 cancers falls in Invading (5000 to 9999). No
        /// cancer entry in the stats means no candidate.
        /// </summary>
        public virtual void UpdateVoiceForCancerSize()
        {
            int cancerCount = 0;
            if (counts.ContainsKey((int)CellTypes.JumpingCancer))
            {
                cancerCount = counts[(int)CellTypes.JumpingCancer];
                if (cancerCount < cancerThresholdNearlyGone && voiceLastCancerSize != CancerSizeComment.NearlyGone)
                {
                    voiceLastCancerSize = CancerSizeComment.NearlyGone;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_cancersize_neargone_01",
                                                                                                        "Voice/Global/g_cancersize_neargone_02"});
                    return;
                }
                else if (cancerCount >= cancerThresholdNearlyGone && cancerCount < cancerThresholdInvading && voiceLastCancerSize != CancerSizeComment.Invading)
                {
                    voiceLastCancerSize = CancerSizeComment.Invading;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_cancersize_invading_01",
                                                                                                        "Voice/Global/g_cancersize_invading_02",
                                                                                                        "Voice/Global/g_cancersize_invading_03"});
                    return;
                }
                else if (cancerCount >= cancerThresholdInvading && cancerCount < cancerThresholdOvergrown && voiceLastCancerSize != CancerSizeComment.Overgrown)
                {
                    voiceLastCancerSize = CancerSizeComment.Overgrown;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_cancersize_overgrown_01",
                                                                                                        "Voice/Global/g_cancersize_overgrown_02",
                                                                                                        "Voice/Global/g_cancersize_overgrown_03"});
                    return;
                }
                else if (cancerCount >= cancerThresholdOvergrown && voiceLastCancerSize != CancerSizeComment.Critical)
                {
                    voiceLastCancerSize = CancerSizeComment.Critical;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_cancersize_critical_01",
                                                                                                        "Voice/Global/g_cancersize_critical_02" });
                    return;
                }
            }
        }
        /// <summary>
        /// Needs at least three samples. "Still strong" means the latest is above the invading
        /// threshold and has not fallen more than 8000 against either of the previous two;
        /// "growing" and "shrinking" compare only against the previous sample. Samples 15000,
        /// 20000, 30000 add both a still-strong and a growing candidate.
        /// </summary>
        public virtual void UpdateVoiceForCancerFight()
        {
            int threshold = 8000;
            if (cancerSamples.Count > 2)
            {
                int lastSampleIndex = cancerSamples.Count - 1;
                if (cancerSamples[lastSampleIndex] > cancerThresholdInvading && cancerSamples[lastSampleIndex] - cancerSamples[lastSampleIndex - 1] > -threshold && cancerSamples[lastSampleIndex] - cancerSamples[lastSampleIndex - 2] > -threshold)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_cancerfight_stillstrong_01",
                                                                                                           "Voice/Global/g_cancerfight_stillstrong_02",
                                                                                                           "Voice/Global/g_cancerfight_stillstrong_03" });

                }
                if (cancerSamples[lastSampleIndex] - cancerSamples[lastSampleIndex - 1] > threshold)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_cancerfight_growing_01",
                                                                                                           "Voice/Global/g_cancerfight_growing_02" });

                }
                if (cancerSamples[lastSampleIndex] - cancerSamples[lastSampleIndex - 1] < -threshold)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_cancerfight_shrinking_01",
                                                                                                           "Voice/Global/g_cancerfight_shrinking_02",
                                                                                                           "Voice/Global/g_strategy_quickprogress_01",
                                                                                                           "Voice/Global/g_strategy_quickprogress_02",
                                                                                                           "Voice/Global/g_strategy_quickprogress_03" });

                }
            }
        }
        /// <summary>
        /// Adds one candidate when the membrane count moves into a different band: below 6000, 6000
        /// to 9999, 10000 to 24999, or 25000 and up with the defaults.
        /// </summary>
        public virtual void UpdateVoiceForMembraneSize()
        {
            int membraneCount = 0;
            if (counts.ContainsKey((int)CellTypes.Membrane))
            {
                membraneCount = counts[(int)CellTypes.Membrane];
                if (membraneCount < membraneThresholdNearlyGone && voiceLastMembraneSize != MembraneSizeComment.NearlyGone)
                {
                    voiceLastMembraneSize = MembraneSizeComment.NearlyGone;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_membranesize_nearlygone_01",
                                                                                                        "Voice/Global/g_membranesize_nearlygone_02",
                                                                                                        "Voice/Global/g_membranesize_nearlygone_03" });
                    return;
                }
                else if (membraneCount >= membraneThresholdNearlyGone && membraneCount < membraneThresholdWeakened && voiceLastMembraneSize != MembraneSizeComment.Weakened)
                {
                    voiceLastMembraneSize = MembraneSizeComment.Weakened;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_membranesize_weakened_01",
                                                                                                        "Voice/Global/g_membranesize_weakened_02",
                                                                                                        "Voice/Global/g_membranesize_weakened_03" });
                    return;
                }
                else if (membraneCount >= membraneThresholdWeakened && membraneCount < membraneThresholdDamaged && voiceLastMembraneSize != MembraneSizeComment.Damaged)
                {
                    voiceLastMembraneSize = MembraneSizeComment.Damaged;
                    scratchStringArray[scratchStringIndex++] = scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_membranesize_damaged_01",
                                                                                                        "Voice/Global/g_membranesize_damaged_02" });
                    return;
                }
                else if (membraneCount >= membraneThresholdDamaged && voiceLastMembraneSize != MembraneSizeComment.Fine)
                {
                    voiceLastMembraneSize = MembraneSizeComment.Fine;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_membranesize_fine_01",
                                                                                                        "Voice/Global/g_membranesize_fine_02",
                                                                                                        "Voice/Global/g_membranesize_fine_03" });
                    return;
                }
            }

        }
        /// <summary>
        /// A count of zero adds a "none" candidate and resets the band to None. Since 0 is below
        /// the nearly-gone threshold, the next check then adds a nearly-gone candidate in the same
        /// pass.
        /// </summary>
        public virtual void UpdateVoiceForCircuitSize()
        {
            int circuitCount = 0;
            if (counts.ContainsKey((int)CellTypes.Circuit))
            {
                circuitCount = counts[(int)CellTypes.Circuit];

                if (circuitCount == 0)
                {
                    voiceLastCircuitSize = CircuitSizeComment.None;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemysize_none_01",
                                                                                                            "Voice/Global/g_enemysize_none_02" });
                }
                if (circuitCount < circuitThresholdNearlyGone && voiceLastCircuitSize != CircuitSizeComment.NearlyGone)
                {
                    voiceLastCircuitSize = CircuitSizeComment.NearlyGone;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemysize_nearlygone_01",
                                                                                                        "Voice/Global/g_enemysize_nearlygone_02" });
                    return;
                }
                else if (circuitCount >= circuitThresholdNearlyGone && circuitCount < circuitThresholdInvading && voiceLastCircuitSize != CircuitSizeComment.Invading)
                {
                    voiceLastCircuitSize = CircuitSizeComment.Invading;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemysize_invading_01",
                                                                                                        "Voice/Global/g_enemysize_invading_02" });
                    return;
                }
                else if (circuitCount >= circuitThresholdInvading && circuitCount < circuitThresholdOvergrown && voiceLastCircuitSize != CircuitSizeComment.Overgrown)
                {
                    voiceLastCircuitSize = CircuitSizeComment.Overgrown;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemysize_overgrown_01",
                                                                                                        "Voice/Global/g_enemysize_overgrown_02"});
                    return;
                }
                else if (circuitCount >= circuitThresholdOvergrown && voiceLastCircuitSize != CircuitSizeComment.Critical)
                {
                    voiceLastCircuitSize = CircuitSizeComment.Critical;
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemysize_critical_01",
                                                                                                        "Voice/Global/g_enemysize_critical_02" });
                    return;
                }
            }
        }
        /// <summary>
        /// Same test as the cancer trend but with a fixed 3000 step. It also adds a win candidate
        /// when the latest sample differs from the one before and the circuit count is now zero.
        /// </summary>
        public virtual void UpdateVoiceForCircuitFight()
        {
            if (circuitSamples.Count > 2)
            {
                int lastSampleIndex = circuitSamples.Count - 1;
                if (circuitSamples[lastSampleIndex] > circuitThresholdInvading && circuitSamples[lastSampleIndex] - circuitSamples[lastSampleIndex - 1] > -3000 && circuitSamples[lastSampleIndex] - circuitSamples[lastSampleIndex - 2] > -3000)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemyfight_stillstrong_01",
                                                                                                           "Voice/Global/g_enemyfight_stillstrong_02",
                                                                                                           "Voice/Global/g_enemyfight_stillstrong_03" });

                }
                if (circuitSamples[lastSampleIndex] - circuitSamples[lastSampleIndex - 1] > 3000)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemyfight_growing_01",
                                                                                                           "Voice/Global/g_enemyfight_growing_02" });

                }
                if (circuitSamples[lastSampleIndex] - circuitSamples[lastSampleIndex - 1] < -3000)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemyfight_shrinking_01",
                                                                                                           "Voice/Global/g_enemyfight_shrinking_02",
                                                                                                           "Voice/Global/g_strategy_quickprogress_04",
                                                                                                           "Voice/Global/g_strategy_quickprogress_05"});

                }
                if (circuitSamples[lastSampleIndex] - circuitSamples[lastSampleIndex - 1] != 0 && counts[(int)CellTypes.Circuit] == 0)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_enemyfight_win_01",
                                                                                                           "Voice/Global/g_enemyfight_win_02"});

                }
            }
        }

        /// <summary>
        /// After tooLongDuration (180000 with the default) from levelStartTime, adds a complaint if
        /// cancers or circuits are still above their overgrown thresholds.
        /// </summary>
        public virtual void UpdateVoiceForStrategy()
        {
            int circuitCount = 0;
            int cancerCount = 0;
            if (counts.ContainsKey((int)CellTypes.Circuit))
            {
                circuitCount = counts[(int)CellTypes.Circuit];
            }
            if (counts.ContainsKey((int)CellTypes.JumpingCancer))
            {
                cancerCount = counts[(int)CellTypes.JumpingCancer];
            }

            //if the level has been going on for a very long time, then check if there's still a lot of stuff happening, check this only if none of the others count
            if (SECore.now - levelStartTime > tooLongDuration)
            {
                if (cancerCount > cancerThresholdOvergrown || circuitCount > circuitThresholdOvergrown)
                {
                    scratchStringArray[scratchStringIndex++] = GDUtils.PickString(new string[] {"Voice/Global/g_strategy_takingtoolong_01",
                                "Voice/Global/g_strategy_takingtoolong_02",
                                "Voice/Global/g_strategy_takingtoolong_03",
                                "Voice/Global/g_strategy_takingtoolong_04",
                                "Voice/Global/g_strategy_takingtoolong_05",
                                "Voice/Global/g_strategy_takingtoolong_06",
                                "Voice/Global/g_strategy_takingtoolong_07" });

                }
            }
        }

        /// <summary>
        /// Restores the sound level, marks the level Simulating, unregisters from stats and unpins
        /// the transition dialogue. It also counts repeats: ending the same level again increments
        /// lastLevelRepeats, while a different level resets it to 0 and becomes lastLevel.
        /// </summary>
        public override void End()
        {
            game.audioManager.globalSquelch = 1;
            State = CellLevelStates.Simulating;

            if (stats.Listeners.Contains(this))
            {
                stats.Listeners.Remove(this);
            }
            if (transitionDialogue != null && game.PersistentProcesses.Contains(transitionDialogue.Name))
            {
                game.PersistentProcesses.Remove(transitionDialogue.Name);
            }

            if (((Cell)game).lastLevel == name)
            {
                ((Cell)game).lastLevelRepeats++;
            }else
            {
                ((Cell)game).lastLevel = name;
                ((Cell)game).lastLevelRepeats = 0;
            }

            base.End();
        }

        /// <summary>
        /// Stats updates are acted on only during play, so pauses and menus do not change HUD
        /// states or music.
        /// </summary>
        public override void MessageReceived(SEMessage message)
        {
            base.MessageReceived(message);
            switch (message.name)
            {
                case "NewStats":
                    if (((Cell)game).GameState == GameState.Playing)
                    {
                        UpdateState();
                    }
                    break;
            }
        }

        /// <summary>
        /// Centres a texture scaled by scale on the screen. With scale ≈ 1.1797 and a 400x300
        /// texture on 1280x720: size 471x353, top-left (640 − 235, 360 − 176) = (405, 184).
        /// </summary>
        public virtual Rectangle GetPanelExtentCentered(Texture2D tex)
        {
            return new Rectangle(screenCenter.X - (int)(scale * tex.Width) / 2, screenCenter.Y - (int)(scale * tex.Height) / 2, (int)(scale * tex.Width), (int)(scale * tex.Height));
        }

        /// <summary>
        /// Maps a point given in a texture's own pixels into a scaled extent, such as one from
        /// GetPanelExtentCentered.
        /// </summary>
        public virtual Point GetMappedPoint(int x, int y, Rectangle extent, float scale)
        {
            return new Point((int)(extent.Left + (float)x * scale), (int)(extent.Top + (float)y * scale));
        }

        //create a text tutorial mark
        public virtual SEWidgetText GetTutorialText(string str, Point loc, GDDirection dir, Rectangle bounds)
        {
            SEWidgetText widgetText = new SEWidgetText(spriteBatch, ((Cell)game).uiFontSmallTitle);
            widgetText.Layer = 10000;
            widgetText.Text = str;
            widgetText.Color = visualTutorialTextColor;
            widgetText.backgroundColor = visualTutorialTextBackgroundColor;
            widgetText.shadowAlpha = 0.4f;
            widgetText.Listeners.Add(game);
            Vector2 scratch = ((Cell)game).uiFontSmallTitle.MeasureString(str);
            switch (dir)
            {
                case GDDirection.Left: widgetText.Center = new Vector2(loc.X - scratch.X / 2.0f - 10.0f, loc.Y); break;
                case GDDirection.Right: widgetText.Center = new Vector2(loc.X + scratch.X / 2.0f + 10.0f, loc.Y); break;
                case GDDirection.Up: widgetText.Center = new Vector2(loc.X, loc.Y - scratch.Y / 2.0f - 10.0f); break;
                case GDDirection.Down: widgetText.Center = new Vector2(loc.X, loc.Y + scratch.Y / 2.0f + 10.0f); break;
            }
            if (widgetText.Extent.Left < bounds.Left)
            {
                widgetText.Center = new Vector2(widgetText.Center.X + (bounds.Left - widgetText.Extent.Left) + 10.0f, widgetText.Center.Y);
            }
            else if (widgetText.Extent.Right > bounds.Right)
            {
                widgetText.Center = new Vector2(widgetText.Center.X - (widgetText.Extent.Right - bounds.Right) - 10.0f, widgetText.Center.Y);
            }
            return widgetText;
        }

        /// <summary>
        /// Builds a modal help script: it positions the lines and an OK label invisibly, fades them
        /// all in together over 250, waits for the user, and fades them all out. An empty string
        /// array gives an empty process. colors needs at least as many entries as strings.
        /// </summary>
        public virtual SEProcess GetHelpTextScript(string[] strings, Color[] colors)
        {

            if (strings.Length > 0)
            {
                SpriteFont sf;
                // The font depends on whether the localised BuyGame resource matches the literal
                // "Buy Game"; a mismatch selects uiFontSmall.
                if (CellGame.Resources.Strings.BuyGame != "Buy Game")
                {
                    sf = ((Cell)game).uiFontSmall;
                }
                else
                {
                    sf = ((Cell)game).uiFontSmallTitle;
                }
                SEWidgetText[] helpText = new SEWidgetText[strings.Length];
                for (int i = 0; i < strings.Length; i++)
                {
                    helpText[i] = new SEWidgetText(game.spriteBatch, sf);
                    helpText[i].Listeners.Add(game);
                    helpText[i].Text = strings[i];
                    helpText[i].Color = colors[i];
                }
                SEWidgetText okText = new SEWidgetText(game.spriteBatch, sf);
                okText.Listeners.Add(game);
                okText.Text = CellGame.Resources.Strings.Okay;
                okText.Color = Color.Red;
                int linePadding = 10;
                int center = game.screenHeight / 2 - 20;
                int textHeight = helpText[0].Extent.Height;
                // Block height is n line heights plus n − 1 gaps, centred 20 pixels above
                // mid-screen. For 3 lines of height 30 on a 720-high screen: total 110, start 340
                // − 55 = 285, OK label at 285 + 110 + 20 = 415.
                int totalTextHeight = textHeight * strings.Length + linePadding * (strings.Length - 1);
                int textStartY = center - totalTextHeight / 2;
                SEProcess myScript = new SEProcess();
                myScript.Type = SEProcessType.Series;

                myScript.Add(new SEDelegator((o) =>
                {
                    for (int i = 0; i < strings.Length; i++)
                    {
                        helpText[i].Alpha = 0;
                        helpText[i].Center = new Vector2(game.screenWidth / 2, textStartY + i * (textHeight + linePadding));
                    }

                    okText.Alpha = 0;
                    okText.Center = new Vector2(game.screenWidth / 2, textStartY + totalTextHeight + linePadding * 2);
                }));

                SEProcess fadeTexts = new SEProcess();
                fadeTexts.Processor = new SEProcessSynchronizerStatic();
                for (int i = 0; i < strings.Length; i++)
                {
                    fadeTexts.Add(helpText[i].GetFadeInScript(250));
                }
                fadeTexts.Add(okText.GetFadeInScript(250));

                myScript.Add(fadeTexts);

                SEPauser userPause = GetPauserWaitForUser();
                myScript.Add(userPause);

                //go back through and pick everything back off
                SEProcess fadeOut = new SEProcess();
                fadeOut.Processor = new SEProcessSynchronizerStatic();
                for (int i = 0; i < strings.Length; i++)
                {
                    fadeOut.Add(helpText[i].GetFadeOutScript(250));
                }
                fadeOut.Add(okText.GetFadeOutScript(250));

                myScript.Add(fadeOut);
                return myScript;
            }
            return new SEProcess();
        }

        /// <summary>
        /// Ends when Enter, Escape, Space, the left mouse button, or pad A or Start is down, and
        /// plays the UI choose sound. It tests for a held button rather than a fresh press, so a
        /// button already down when the wait begins ends it on the first check.
        /// </summary>
        protected SEPauser GetPauserWaitForUser()
        {
            return new SEPauser()
                {
                    Until = (long now) =>
                    {
                        GamePadState gamepad = GamePad.GetState(game.PlayerOne);
                        KeyboardState kb = Keyboard.GetState();
                        MouseState mouse = Mouse.GetState();
                        if (kb.IsKeyDown(Keys.Enter) || kb.IsKeyDown(Keys.Escape) || kb.IsKeyDown(Keys.Space) ||
                            mouse.LeftButton == ButtonState.Pressed ||
                            gamepad.Buttons.A == ButtonState.Pressed ||
                            gamepad.Buttons.Start == ButtonState.Pressed)
                        {
                            ((Cell)game).audioManager.ForcePlay("FX_UI_choose");
                            return true;
                        }
                        return false;
                    }
                };
        }


        /// <summary>
        /// Writes a count into strBuilder using the game.numbers lookup, so nothing is allocated.
        /// Counts up to 1000 index the table directly, so it needs at least 1001 entries. Up to
        /// 1000000 the count is split into thousands and a remainder padded to three digits. Above
        /// that only the cleared buffer remains.
        /// </summary>
        protected void CreateNumberString(int count, string suffix)
        {
            strBuilder.Remove(0, strBuilder.Length);
            if (count <= 1000)
            {
                strBuilder.Append(game.numbers[count]);
                strBuilder.Append(suffix);
            }
            else if (count <= 1000000)
            {
                // IEEERemainder rounds the quotient to the nearest integer, so the remainder can
                // be negative and is shifted back up. For 1600: 1600 − 2 × 1000 = −400, plus 1000
                // = 600; the whole part 1600 / 1000 = 1 gives "1600". For 1005 the remainder 5 is
                // padded to "005".
                int fraction = (int)Math.IEEERemainder((double)count, 1000);
                if (fraction < 0)
                {
                    fraction += 1000;
                }
                int whole = count / 1000;
                strBuilder.Append(game.numbers[whole]);
                if (fraction < 10)
                {
                    strBuilder.Append("00");
                }
                else if (fraction < 100)
                {
                    strBuilder.Append("0");
                }
                strBuilder.Append(game.numbers[fraction]);
                strBuilder.Append(suffix);
            }
        }

        /// <summary>
        /// Formats "[ a - b ]" followed by suffix, with the same thousands split as
        /// CreateNumberString. A negative first count prints "N/A"; the second count has no such
        /// case.
        /// </summary>
        protected void CreateDoubleNumberString(int count1, int count2, string suffix)
        {
            strBuilder.Remove(0, strBuilder.Length);
            strBuilder.Append("[ ");
            if (count1 < 0)
            {
                strBuilder.Append("N/A");
            }
            else if (count1 <= 1000)
            {
                strBuilder.Append(game.numbers[count1]);
            }
            else if (count1 <= 1000000)
            {
                int fraction = (int)Math.IEEERemainder((double)count1, 1000);
                if (fraction < 0)
                {
                    fraction += 1000;
                }
                int whole = count1 / 1000;
                strBuilder.Append(game.numbers[whole]);
                if (fraction < 10)
                {
                    strBuilder.Append("00");
                }
                else if (fraction < 100)
                {
                    strBuilder.Append("0");
                }
                strBuilder.Append(game.numbers[fraction]);
            }
            strBuilder.Append(" - ");
            if (count2 <= 1000)
            {
                strBuilder.Append(game.numbers[count2]);
            }
            else if (count2 <= 1000000)
            {
                int fraction = (int)Math.IEEERemainder((double)count2, 1000);
                if (fraction < 0)
                {
                    fraction += 1000;
                }
                int whole = count2 / 1000;
                strBuilder.Append(game.numbers[whole]);
                if (fraction < 10)
                {
                    strBuilder.Append("00");
                }
                else if (fraction < 100)
                {
                    strBuilder.Append("0");
                }
                strBuilder.Append(game.numbers[fraction]);
            }
            strBuilder.Append(" ]");
            strBuilder.Append(suffix);
        }
    }

}
