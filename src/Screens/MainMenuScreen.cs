/*
 * Runs the title menu. It builds layered scenery, lit windows and two sets of button sprites. Each
 * frame it moves a highlight between the buttons on gamepad input, and then opens another screen,
 * a popup or the chosen game mode. Progress read from StaticStuff.mUser decides how many windows
 * and bonus modes appear, and whether the menu starts dark, lit or in the ending sequence. Both
 * button sets sit on one position grid: SwitchMode flips their visibility, and SetSelectedItem
 * rebuilds the highlight from whichever set mMode names, so mMode must change before the highlight
 * does. The ending is a chain of SpeechDialog objects, which Unpause advances while Activity
 * drives the timed dark-to-light fade.
 */
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace PrismaticXNA.Screens
{
    /// <summary>
    /// Screen that also implements PauseInterface. While mPaused is set, Activity updates only
    /// mDialog, so every speech dialog shown here blocks menu input and scene updates until Unpause
    /// is called.
    /// </summary>
    public class MainMenuScreen : Screen, PauseInterface
    {
        /// <summary>
        /// Picks the visible button set and the array that mSelectedItem indexes: 0–5 into
        /// mMainItems for MAIN, 0–7 into mBonusModeItems for BONUS.
        /// </summary>
        private enum MainMenuMode
        {
            MAIN,
            BONUS
        }

        /// <summary>
        /// Look of the scene. The constructor picks DARK or LIGHT. TRANSFORMING is entered only
        /// from Unpause in ending phase 1, and Activity turns it into LIGHT once the daylight
        /// overlay reaches full alpha.
        /// </summary>
        private enum MainMenuState
        {
            DARK,
            TRANSFORMING,
            LIGHT
        }

        /// <summary>
        /// Shared x column for every button and the top of the bonus column. Bonus button k sits at
        /// BUTTONY + BUTTON_SPACING × k, so k = 3 gives 200 + 132 = 332.
        /// </summary>
        private const int BUTTONX = 551;
        private const int BUTTONY = 200;
        private const int BUTTON_SPACING = 44;
        private const int DIVIDER_OFFSETX = 26;
        /// <summary>
        /// Drops each divider 28 below its row, so divider i lands at 228 + 44 × i, between button
        /// i (200 + 44 × i) and button i + 1 (244 + 44 × i).
        /// </summary>
        private const int DIVIDER_OFFSETY = 28;
        /// <summary>
        /// Anchor for the welcome text (534 + 88 = 622) and for the dividers (534 + 43 = 577).
        /// </summary>
        private const int BANNERX = 534;

        private MainMenuMode mMode;
        private MainMenuState mState;

        private Text mWelcomeText;

        private Sprite[] mMainItems;
        private Sprite[] mBonusModeItems;
        private Sprite[] mDividers;
        /// <summary>
        /// Number of unlocked bonus modes, 0 to 7, set in the constructor at one per 13 completed
        /// puzzles. Bonus items 0 through this count minus 1 can be selected, and item 7 (back)
        /// always can.
        /// </summary>
        private int mNumBonusModesAvailable;

        /// <summary>
        /// Base scenery, picked dark or daylight by SetupBackgroundAndFlags from mState.
        /// </summary>
        private Sprite background;
        private Sprite leftFlag;
        private Sprite rightFlag;

        /// <summary>
        /// Daylight copies of the background and flags, created at alpha 0 on
        /// mLightBackgroundLayer. They are faded in over the dark ones during TRANSFORMING, and
        /// their alpha decides when LIGHT begins.
        /// </summary>
        private Sprite lightBackground;
        private Sprite lightLeftFlag;
        private Sprite lightRightFlag;

        /// <summary>
        /// One lit window per completed puzzle, built only when the menu does not start LIGHT.
        /// Entry i uses WindowImages[i] placed at WindowPoints[i].
        /// </summary>
        private Sprite[] windowSprites;

        /// <summary>
        /// Null until BeginFirework runs. After that the same sprite is reused and moved to a new
        /// random spot each time its animation cycles.
        /// </summary>
        private Sprite mFirework;
        /// <summary>
        /// Three effects; BeginFirework and RestartFirework each play one chosen at random.
        /// </summary>
        private SoundEffect[] FireworkSounds;

        /// <summary>
        /// TimeManager.CurrentTime when the fade began. Activity subtracts it to get the elapsed
        /// seconds of the transformation.
        /// </summary>
        private double mAnimationStartTime;
        /// <summary>
        /// Drawable batch added in Unpause at the start of the fade. Activity feeds it a fade value
        /// each frame for the first 12 seconds.
        /// </summary>
        private FaderDrawableBatch mWinAnimation;
        /// <summary>
        /// Ending dialog step: 0 when no ending runs, and 1 from BeginEnding until the ending music
        /// stops after the fade. It then steps through 2 to 6 as each later dialog is dismissed
        /// through Unpause; 6 leaves for the story screen.
        /// </summary>
        private int mEndingPhase;
        /// <summary>
        /// Current speech dialog, built with this screen as its PauseInterface. Replaced at each
        /// ending step.
        /// </summary>
        private SpeechDialog mDialog;
        /// <summary>
        /// Set by Pause and cleared by Unpause. While true, Activity updates only mDialog.
        /// </summary>
        private bool mPaused;

        /// <summary>
        /// Gamepad at StaticStuff.controllerIndex, fetched once in the constructor and read only by
        /// HandleInput.
        /// </summary>
        private Xbox360GamePad gamepad;
        /// <summary>
        /// Index of the highlighted button within the array that mMode selects. Written only
        /// through SetSelectedItem, so the highlight sprite stays in step with it.
        /// </summary>
        private int mSelectedItem;
        /// <summary>
        /// Highlight drawn over the selected button and recreated on every selection change. It is
        /// not added to mSprites, so Destroy removes it itself.
        /// </summary>
        private Sprite mSelectionSprite;
        /// <summary>
        /// Played on every up or down press, even when the selection cannot move.
        /// </summary>
        private Microsoft.Xna.Framework.Audio.SoundEffect rolloverSfx;

        /// <summary>
        /// The constructor creates these in this order: background and windows, then daylight
        /// overlay with flags and firework, then buttons and text, then the top layer handed out
        /// through DialogLayer.
        /// </summary>
        private Layer mBackgroundLayer;
        private Layer mLightBackgroundLayer;
        private Layer mButtonLayer;
        private Layer mTopLayer;

        private const int TOOLTIP_SLIDE_SPEED = 10;
        private const int TOOLTIP_ALPHA_SPEED = 5;

        /// <summary>
        /// Exposes the last-created layer, which sits above the scenery and buttons.
        /// </summary>
        public Layer DialogLayer
        {
            get
            {
                return mTopLayer;
            }
        }

        private const double WIN_ANIMATION_LENGTH = 12;
        /// <summary>
        /// 12 seconds × 20 = 240.
        /// </summary>
        private const int WIN_ANIMATION_FRAMES = (int)(WIN_ANIMATION_LENGTH * 20);
        /// <summary>
        /// Positions of the lit windows, 100 entries, paired by index with WindowImages. The window
        /// loop indexes this by completed-puzzle count, so that count must not exceed the table
        /// length.
        /// </summary>
        private static readonly IntPoint[] WindowPoints = {
                                                              new IntPoint(65, 495),    new IntPoint(218, 521),   new IntPoint(249, 521),   new IntPoint(409, 483),
                                                              new IntPoint(137, 495),   new IntPoint(154, 498),   new IntPoint(171, 501),   new IntPoint(274, 497),
                                                              new IntPoint(375, 475),   new IntPoint(63, 463),    new IntPoint(220, 488),   new IntPoint(251, 487),
                                                              new IntPoint(412, 452),   new IntPoint(144, 461),   new IntPoint(161, 465),   new IntPoint(62, 431),
                                                              new IntPoint(219, 453),   new IntPoint(250, 452),   new IntPoint(413, 421),   new IntPoint(93, 417),
                                                              new IntPoint(133, 423),   new IntPoint(151, 426),   new IntPoint(169, 428),   new IntPoint(191, 430),
                                                              new IntPoint(280, 427),   new IntPoint(381, 410),   new IntPoint(61, 398),    new IntPoint(219, 418),
                                                              new IntPoint(250, 418),   new IntPoint(413, 390),   new IntPoint(92, 383),    new IntPoint(190, 394),
                                                              new IntPoint(280, 391),   new IntPoint(380, 376),   new IntPoint(52, 354),    new IntPoint(146, 371),
                                                              new IntPoint(164, 375),   new IntPoint(174, 380),   new IntPoint(183, 383),   new IntPoint(215, 370),
                                                              new IntPoint(249, 370),   new IntPoint(293, 380),   new IntPoint(306, 379),   new IntPoint(318, 377),
                                                              new IntPoint(331, 375),   new IntPoint(418, 347),   new IntPoint(90, 349),    new IntPoint(190, 359),
                                                              new IntPoint(279, 357),   new IntPoint(381, 343),   new IntPoint(145, 341),   new IntPoint(163, 343),
                                                              new IntPoint(172, 347),   new IntPoint(182, 350),   new IntPoint(292, 351),   new IntPoint(305, 350),
                                                              new IntPoint(318, 349),   new IntPoint(331, 347),   new IntPoint(93, 316),    new IntPoint(115, 314),
                                                              new IntPoint(184, 323),   new IntPoint(202, 323),   new IntPoint(267, 323),   new IntPoint(289, 321),
                                                              new IntPoint(358, 310),   new IntPoint(377, 311),   new IntPoint(143, 309),   new IntPoint(163, 311),
                                                              new IntPoint(172, 313),   new IntPoint(296, 313),   new IntPoint(306, 312),   new IntPoint(318, 310),
                                                              new IntPoint(331, 309),   new IntPoint(190, 293),   new IntPoint(210, 294),   new IntPoint(365, 282),
                                                              new IntPoint(142, 278),   new IntPoint(189, 259),   new IntPoint(208, 259),   new IntPoint(364, 250),
                                                              new IntPoint(142, 248),   new IntPoint(262, 248),   new IntPoint(273, 248),   new IntPoint(290, 247),
                                                              new IntPoint(301, 247),   new IntPoint(141, 217),   new IntPoint(200, 225),   new IntPoint(221, 225),
                                                              new IntPoint(341, 219),   new IntPoint(357, 219),   new IntPoint(309, 203),   new IntPoint(111, 163),
                                                              new IntPoint(132, 163),   new IntPoint(159, 163),   new IntPoint(179, 163),   new IntPoint(309, 175),
                                                              new IntPoint(254, 126),   new IntPoint(270, 126),   new IntPoint(293, 125),   new IntPoint(314, 125)
                                                          };
        /// <summary>
        /// Static, so every texture loads once, when the type is first used, through
        /// FlatRedBallServices.Load with no content manager name. The initializer count must equal
        /// StaticStuff.NUM_SHOWN_PUZZLES or the code does not compile.
        /// </summary>
        private static Texture2D[] WindowImages = new Texture2D[StaticStuff.NUM_SHOWN_PUZZLES]
                                                      {
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-01"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-01"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-02"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-11"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-03"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-04"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-05"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-01"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-02"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-02"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-03"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-04"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-12"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-06"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-07"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-03"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-05"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-06"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-13"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-06"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-08"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-09"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window3-10"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-11"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-16"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-16"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-04"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-07"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-08"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-14"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-07"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-12"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-17"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-17"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-05"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-01"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-38"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-39"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-40"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-09"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-10"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-46"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-46b"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-46c"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-46d"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-15"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-08"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-13"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-18"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-18"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-03"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-41"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-42"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-43"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-47"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-47b"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-47c"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-47d"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-09"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-10"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-15"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-14"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-19"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window1-20"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-20"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window2-19"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-05"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-44"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-45"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-48"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-48b"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-48c"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-48d"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-26"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-27"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-33"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-07"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-28"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-29"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-34"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-09"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-50"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-50b"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-50c"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-50d"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-11"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-31"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-32"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-35"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-36"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-19"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-14"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-15"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-16"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-17"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-20"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-21"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-22"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-23"),
                                                          FlatRedBall.FlatRedBallServices.Load<Texture2D>("Content/Images/window4-24")
                                                      };

        /// <summary>
        /// Builds every sprite up front; later code only toggles visibility and alpha. mState must
        /// be set before SetupBackgroundAndFlags and the window loop, and all three button arrays
        /// must exist before SwitchMode runs.
        /// </summary>
        public MainMenuScreen()
            : base("", "MainMenuScreen")
        {
            // FlatRedBall draws layers in the order they were added, so each of these layers
            // renders above the ones created before it.
            mBackgroundLayer = SpriteManager.AddLayer();
            mLightBackgroundLayer = SpriteManager.AddLayer();
            mButtonLayer = SpriteManager.AddLayer();
            mTopLayer = SpriteManager.AddLayer();

            gamepad = InputManager.Xbox360GamePads[(int)StaticStuff.controllerIndex];

            // Starts lit only after a win whose ending tutorial is no longer pending. A win with
            // the ending still pending starts DARK so that BeginEnding can fade it to light.
            if (StaticStuff.mUser.HasWon() && !StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.ENDING))
            {
                mState = MainMenuState.LIGHT;
                StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
            }
            else
            {
                mState = MainMenuState.DARK;
                StaticStuff.PlayMusic("Content/Music/menu dark", ContentManagerName, true);
            }

            SetupBackgroundAndFlags();

            #region Setup Windows

            // The daylight background stands in for the windows, so none are built in LIGHT. The
            // loop re-reads NumberOfPuzzlesCompleted on every pass and uses i for the window array
            // and both static tables.
            if (mState != MainMenuState.LIGHT)
            {
                windowSprites = new Sprite[StaticStuff.mUser.NumberOfPuzzlesCompleted()];
                for (int i = 0; i < StaticStuff.mUser.NumberOfPuzzlesCompleted(); i++)
                {
                    windowSprites[i] = SpriteManager.AddSprite(WindowImages[i]);
                    StaticStuff.SetupFromPopCapPosition(windowSprites[i], WindowPoints[i].mX, WindowPoints[i].mY);
                    SpriteManager.AddToLayer(windowSprites[i], mBackgroundLayer);
                    mSprites.Add(windowSprites[i]);
                }
            }

            #endregion

            #region Setup Buttons

            // One bonus mode per 13 completed puzzles, capped at 7. For example, 12 gives 0, 13
            // gives 1, 40 gives 3, and 91 or more gives 7.
            if (StaticStuff.mUser.NumberOfPuzzlesCompleted() < 13) mNumBonusModesAvailable = 0;
            else if (StaticStuff.mUser.NumberOfPuzzlesCompleted() < 26) mNumBonusModesAvailable = 1;
            else if (StaticStuff.mUser.NumberOfPuzzlesCompleted() < 39) mNumBonusModesAvailable = 2;
            else if (StaticStuff.mUser.NumberOfPuzzlesCompleted() < 52) mNumBonusModesAvailable = 3;
            else if (StaticStuff.mUser.NumberOfPuzzlesCompleted() < 65) mNumBonusModesAvailable = 4;
            else if (StaticStuff.mUser.NumberOfPuzzlesCompleted() < 78) mNumBonusModesAvailable = 5;
            else if (StaticStuff.mUser.NumberOfPuzzlesCompleted() < 91) mNumBonusModesAvailable = 6;
            else mNumBonusModesAvailable = 7;

            // Built in every state, even LIGHT, at the background's own position and starting
            // invisible. Only the transformation raises its alpha.
            lightBackground = SpriteManager.AddSprite("Content/Images/mainmenudaylight", ContentManagerName);
            SpriteManager.AddToLayer(lightBackground, mLightBackgroundLayer);
            StaticStuff.SetupFromPopCapPosition(lightBackground, -80, -60);
            lightBackground.Alpha = 0;
            mSprites.Add(lightBackground);

            // The flag animation chains use the same arguments as the ones in
            // SetupBackgroundAndFlags, and the sprites are placed at the same spots, so they cover
            // the dark flags exactly as they fade in.
            lightLeftFlag = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/flagleftlight", 20, 20, ContentManagerName));
            lightRightFlag = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/flagrightlight", 20, 20, ContentManagerName));

            mSprites.Add(lightLeftFlag);
            SpriteManager.AddToLayer(lightLeftFlag, mLightBackgroundLayer);
            StaticStuff.SetupFromPopCapPosition(lightLeftFlag, 141, 40, 20);
            lightLeftFlag.Alpha = 0;

            mSprites.Add(lightRightFlag);
            SpriteManager.AddToLayer(lightRightFlag, mLightBackgroundLayer);
            StaticStuff.SetupFromPopCapPosition(lightRightFlag, 286, 14, 20);
            lightRightFlag.Alpha = 0;

            // Sits on the button layer so that it draws above both background layers.
            Sprite banner = SpriteManager.AddSprite("Content/Images/prismatic01", ContentManagerName);
            SpriteManager.AddToLayer(banner, mButtonLayer);
            mSprites.Add(banner);
            StaticStuff.SetupFromPopCapPosition(banner, 0, 422);

            #region Setup Main Items

            // Trial layout: play at y 212, then buy now, bonus modes, options, high scores and
            // quit at 244 + 44 × i, so quit is at 464. In the full version SwitchMode moves items
            // 2–5 to 200 + 44 × i, so bonus modes moves to 288.
            mMainItems = new Sprite[6];

            mMainItems[0] = SpriteManager.AddSprite("Content/Images/menuplay", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mMainItems[0], BUTTONX, 212);

            mMainItems[1] = SpriteManager.AddSprite("Content/Images/menubuynow", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mMainItems[1], BUTTONX, 244 + BUTTON_SPACING);

            mMainItems[2] = SpriteManager.AddSprite("Content/Images/menubonusmodes", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mMainItems[2], BUTTONX, 244 + BUTTON_SPACING * 2);

            mMainItems[3] = SpriteManager.AddSprite("Content/Images/menuoptions", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mMainItems[3], BUTTONX, 244 + BUTTON_SPACING * 3);

            mMainItems[4] = SpriteManager.AddSprite("Content/Images/menuhighscores", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mMainItems[4], BUTTONX, 244 + BUTTON_SPACING * 4);

            mMainItems[5] = SpriteManager.AddSprite("Content/Images/menuquit", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mMainItems[5], BUTTONX, 244 + BUTTON_SPACING * 5);

            // Buttons go on mButtonLayer and into mSprites, so they draw above both background
            // layers.
            for (int i = 0; i < mMainItems.Length; i++)
            {
                SpriteManager.AddToLayer(mMainItems[i], mButtonLayer);
                mSprites.Add(mMainItems[i]);
            }

            #endregion

            #region Setup Bonus Mode Items

            // Indexes 0–6 are game modes in unlock order, and 7 is back. Together they fill a
            // 44-pixel column from y 200 to 508, so back keeps its place however many modes are
            // unlocked.
            mBonusModeItems = new Sprite[8];

            mBonusModeItems[0] = SpriteManager.AddSprite("Content/Images/menu100pieces", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[0], BUTTONX, BUTTONY);

            mBonusModeItems[1] = SpriteManager.AddSprite("Content/Images/menupoints", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[1], BUTTONX, BUTTONY + BUTTON_SPACING);

            mBonusModeItems[2] = SpriteManager.AddSprite("Content/Images/menutimed", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[2], BUTTONX, BUTTONY + BUTTON_SPACING * 2);

            mBonusModeItems[3] = SpriteManager.AddSprite("Content/Images/menugoldpieces", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[3], BUTTONX, BUTTONY + BUTTON_SPACING * 3);

            mBonusModeItems[4] = SpriteManager.AddSprite("Content/Images/menugoldpoints", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[4], BUTTONX, BUTTONY + BUTTON_SPACING * 4);

            mBonusModeItems[5] = SpriteManager.AddSprite("Content/Images/menugoldtimed", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[5], BUTTONX, BUTTONY + BUTTON_SPACING * 5);

            mBonusModeItems[6] = SpriteManager.AddSprite("Content/Images/menuversus", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[6], BUTTONX, BUTTONY + BUTTON_SPACING * 6);

            mBonusModeItems[7] = SpriteManager.AddSprite("Content/Images/menuback", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mBonusModeItems[7], BUTTONX, BUTTONY + BUTTON_SPACING * 7);

            for (int i = 0; i < mBonusModeItems.Length; i++)
            {
                SpriteManager.AddToLayer(mBonusModeItems[i], mButtonLayer);
                mSprites.Add(mBonusModeItems[i]);
            }

            #endregion

            #region Setup Dividers

            // Seven separators at x 577, one below each of bonus rows 0–6. SwitchMode hides some
            // of them in MAIN.
            mDividers = new Sprite[7];

            for (int i = 0; i < mDividers.Length; i++)
            {
                mDividers[i] = SpriteManager.AddSprite("Content/Images/menudivider", ContentManagerName);
                mSprites.Add(mDividers[i]);
                SpriteManager.AddToLayer(mDividers[i], mButtonLayer);
                StaticStuff.SetupFromPopCapPosition(mDividers[i], BANNERX + 43, BUTTONY + BUTTON_SPACING * i + DIVIDER_OFFSETY);
            }

            #endregion

            // Loaded through this screen's content manager, like the other per-screen assets.
            rolloverSfx = FlatRedBall.FlatRedBallServices.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Content/Sounds/mouseover", ContentManagerName);
            FireworkSounds = new SoundEffect[3];
            FireworkSounds[0] = FlatRedBall.FlatRedBallServices.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Content/Sounds/firework1", ContentManagerName);
            FireworkSounds[1] = FlatRedBall.FlatRedBallServices.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Content/Sounds/firework2", ContentManagerName);
            FireworkSounds[2] = FlatRedBall.FlatRedBallServices.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Content/Sounds/firework3", ContentManagerName);

            // Uses a fixed name when no profile is signed in on the active controller.
            string gamertag = "Aurora";
            if (Gamer.SignedInGamers[StaticStuff.controllerIndex] != null)
            {
                gamertag = Gamer.SignedInGamers[StaticStuff.controllerIndex].Gamertag;
            }
            mWelcomeText = TextManager.AddText("Welcome, " + gamertag + "!", StaticStuff.mGoldMediumFont);
            // Centred on x 622, y 72, and placed on the button layer with the banner.
            StaticStuff.ConvertFromPopCapPosition(mWelcomeText, BANNERX + 88, 72, ColorOperation.ColorTextureAlpha);
            mWelcomeText.VerticalAlignment = VerticalAlignment.Center;
            mWelcomeText.HorizontalAlignment = HorizontalAlignment.Center;
            TextManager.AddToLayer(mWelcomeText, mButtonLayer);
            mTexts.Add(mWelcomeText);

            #endregion

            // Set to BONUS only so that the SwitchMode call below takes its MAIN branch. That
            // branch hides the bonus buttons and some dividers and places the first highlight on
            // play.
            mMode = MainMenuMode.BONUS;
            SwitchMode();

            // The ending is pending, so the menu stays dark, mEndingPhase becomes 1 and the first
            // dialog pauses the screen. The fade begins only when that dialog is dismissed through
            // Unpause.
            if (StaticStuff.mUser.HasWon() && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.ENDING))
            {
                BeginEnding();
            }

            // Only a menu that starts lit gets a firework here; during the ending, Unpause starts
            // one when the fade begins.
            if (mState != MainMenuState.DARK)
            {
                BeginFirework();
            }
        }

        /// <summary>
        /// Per-frame update. It skips everything but the dialog while paused, does nothing else on
        /// the first call, and otherwise runs the layout check, the fade, the ending trigger and
        /// the firework loop before any input.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
        {
            // Read before base.Activity, so the popup count from the start of the frame decides
            // whether input is handled, whatever the base call does to mPopups.
            bool popupActive = mPopups.Count > 0;

            base.Activity(firstTimeCalled);

            // Returning here also freezes the fade bookkeeping and menu input until Unpause.
            if (mPaused)
            {
                mDialog.Activity(firstTimeCalled);
                return;
            }

            // On the first call the screen only runs base.Activity, so input and the ending checks
            // start one frame later.
            if (!firstTimeCalled)
            {
                // The constructor's SwitchMode call never hides buy now (item 1) in the full
                // version. This round trip through BONUS hides every main button and then shows
                // all but item 1, moving items 2–5 up. It also resets the highlight to play.
                if (!Guide.IsTrialMode)
                {
                    if (mMode == MainMenuMode.MAIN && mMainItems[1].Visible)
                    {
                        SwitchMode();
                        SwitchMode();
                    }
                }
                if (mState == MainMenuState.TRANSFORMING)
                {
                    // The fade value is elapsed / 12.8. At 6 seconds that is 0.46875, and it stays
                    // below 12 / 12.8 = 0.9375 because updates stop at 12 seconds.
                    if (TimeManager.CurrentTime - mAnimationStartTime < WIN_ANIMATION_LENGTH)
                    {
                        mWinAnimation.SetFadeValue((TimeManager.CurrentTime - mAnimationStartTime) / 12.8f);
                    }
                    else
                    {
                        // After 12 seconds the daylight sprites fade in at 0.19 alpha per second,
                        // which takes about 1 / 0.19 ≈ 5.3 seconds to reach full alpha. These
                        // assignments repeat every frame until LIGHT begins.
                        lightBackground.AlphaRate = 0.19f;
                        lightLeftFlag.AlphaRate = 0.19f;
                        lightRightFlag.AlphaRate = 0.19f;
                    }
                }
                // The background's alpha alone decides when TRANSFORMING ends, because the three
                // overlays rise at the same rate.
                if (mState == MainMenuState.TRANSFORMING && lightBackground.Alpha >= 1)
                {
                    mState = MainMenuState.LIGHT;
                }
                // The ending music is started without looping, so Stopped here means it has
                // finished after the fade. The second dialog then pauses the screen again, and its
                // dismissal continues the chain in Unpause.
                if (mState == MainMenuState.LIGHT && mEndingPhase == 1 && MediaPlayer.State == MediaState.Stopped)
                {
                    mEndingPhase = 2;
                    mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400, "I've never been so grateful to see the sun rise.", false);
                }
                // Each time the firework animation finishes a loop, it is moved and another sound
                // plays.
                if (mFirework != null && mFirework.JustCycled)
                {
                    RestartFirework();
                }

                // Input is ignored while a popup such as options was open at the start of this
                // frame.
                if (!popupActive)
                {
                    HandleInput();
                }
            }
        }

        /// <summary>
        /// Removes the highlight sprite, which is not in mSprites, and the four layers this screen
        /// created, before the base cleanup runs.
        /// </summary>
        public override void Destroy()
        {
            if (mSelectionSprite != null)
            {
                SpriteManager.RemoveSprite(mSelectionSprite);
            }
            SpriteManager.RemoveLayer(mBackgroundLayer);
            SpriteManager.RemoveLayer(mLightBackgroundLayer);
            SpriteManager.RemoveLayer(mButtonLayer);
            SpriteManager.RemoveLayer(mTopLayer);

            base.Destroy();
        }

        /// <summary>
        /// Reads the gamepad once per frame. It handles up and down movement, then A, then B. Down
        /// and up may both act in one frame, and each plays the rollover sound.
        /// </summary>
        private void HandleInput()
        {
            #region Check for Movement Input

            // ButtonRepeatRate and AsDPadPushedRepeatRate fire again while the input is held, so a
            // held direction keeps stepping through the buttons.
            if (gamepad.ButtonRepeatRate(Xbox360GamePad.Button.DPadDown) || gamepad.LeftStick.AsDPadPushedRepeatRate(Xbox360GamePad.DPadDirection.Down))
            {
                if (mMode == MainMenuMode.MAIN)
                {
                    // In the full version buy now is hidden, so down from play goes straight to
                    // bonus modes (2). Down from quit (5) wraps to play.
                    if (!Guide.IsTrialMode && mSelectedItem == 0)
                    {
                        SetSelectedItem(2);
                    }
                    else if (mSelectedItem == 5)
                    {
                        SetSelectedItem(0);
                    }
                    else
                    {
                        SetSelectedItem(mSelectedItem + 1);
                    }
                }

                if (mMode == MainMenuMode.BONUS)
                {
                    // With n unlocked modes the column reads 0 through n − 1, then back. Down from
                    // n − 1 jumps to 7, and down from 7 wraps to 0 only if n > 0. For n = 3: 2 → 7
                    // → 0.
                    if (mSelectedItem == 7)
                    {
                        if (mNumBonusModesAvailable > 0)
                        {
                            SetSelectedItem(0);
                        }
                    }
                    else if (mSelectedItem == mNumBonusModesAvailable - 1)
                    {
                        SetSelectedItem(7);
                    }
                    else
                    {
                        SetSelectedItem(mSelectedItem + 1);
                    }
                }

                // Plays even when the selection did not change, for example with no bonus modes
                // unlocked.
                rolloverSfx.Play();
            }
            if (gamepad.ButtonRepeatRate(Xbox360GamePad.Button.DPadUp) || gamepad.LeftStick.AsDPadPushedRepeatRate(Xbox360GamePad.DPadDirection.Up))
            {
                if (mSelectedItem == 0)
                {
                    // Up from the first item wraps to the last: quit in MAIN, back in BONUS.
                    SetSelectedItem((mMode == MainMenuMode.MAIN) ? 5 : 7);
                }
                else if (mMode == MainMenuMode.MAIN && !Guide.IsTrialMode && mSelectedItem == 2)
                {
                    SetSelectedItem(0);
                }
                else if (mMode == MainMenuMode.BONUS && mSelectedItem == 7)
                {
                    // Up from back goes to the last unlocked mode. For n = 3 that is 2, and with
                    // none unlocked the selection stays on back.
                    if (mNumBonusModesAvailable > 0)
                    {
                        SetSelectedItem(mNumBonusModesAvailable - 1);
                    }
                }
                else
                {
                    SetSelectedItem(mSelectedItem - 1);
                }

                rolloverSfx.Play();
            }

            #endregion

            #region Select Input

            // mSelectedItem always refers to a visible button here, because only SwitchMode and
            // the movement rules above change it.
            if (gamepad.ButtonPushed(Xbox360GamePad.Button.A))
            {
                if (mMode == MainMenuMode.MAIN)
                {
                    switch (mSelectedItem)
                    {
                        case 0:
                            {
                                // A player who still has the intro pending goes to the story
                                // screen with the INTRO phase set first. Otherwise the puzzle menu
                                // opens.
                                if (StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.INTRO))
                                {
                                    StaticStuff.currentTutorialPhase = TutorialPhase.INTRO;
                                    IsActivityFinished = true;
                                    NextScreen = "PrismaticXNA.Screens.StoryScreen";
                                }
                                else
                                {
                                    IsActivityFinished = true;
                                    NextScreen = "PrismaticXNA.Screens.PuzzleMenuScreen";
                                }
                                break;
                            }
                        case 1:
                            {
                                // ShowMarketplace throws GamerPrivilegeException when the current
                                // profile cannot buy content. The catch shows a message box
                                // without a callback instead.
                                try
                                {
                                    Guide.ShowMarketplace(StaticStuff.controllerIndex);
                                }
                                catch (GamerPrivilegeException)
                                {
                                    Guide.BeginShowMessageBox(
                                        StaticStuff.controllerIndex,
                                        "Unable to Purchase",
                                        "Your profile cannot purchase content.  Please sign in with an Xbox Live profile.",
                                        new string[] { "OK" },
                                        0,
                                        MessageBoxIcon.Alert,
                                        null,
                                        null);
                                }
                                break;
                            }
                        case 2:
                            {
                                SwitchMode();
                                break;
                            }
                        case 3:
                            {
                                // Opens options as a popup over this screen; Activity skips input
                                // while it is open.
                                LoadPopup("PrismaticXNA.Screens.OptionsScreen", true);
                                break;
                            }
                        case 4:
                            {
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.HighScoresScreen";
                                break;
                            }
                        case 5:
                            {
                                // Quits the whole game, not just this screen.
                                FlatRedBallServices.Game.Exit();
                                break;
                            }
                    }
                }
                else
                {
                    // Each mode sets the shared StaticStuff fields before requesting the Board
                    // screen.
                    switch (mSelectedItem)
                    {
                        case 0:
                            {
                                StaticStuff.currentGameMode = GameMode.LIMITED_PIECES;
                                StaticStuff.numPlayers = 1;
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.Board";
                                break;
                            }
                        case 1:
                            {
                                StaticStuff.currentGameMode = GameMode.BIG_POINTS;
                                StaticStuff.numPlayers = 1;
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.Board";
                                break;
                            }
                        case 2:
                            {
                                StaticStuff.currentGameMode = GameMode.TIMED;
                                StaticStuff.numPlayers = 1;
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.Board";
                                break;
                            }
                        case 3:
                            {
                                StaticStuff.currentGameMode = GameMode.GOLD_PIECES;
                                StaticStuff.numPlayers = 1;
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.Board";
                                break;
                            }
                        case 4:
                            {
                                StaticStuff.currentGameMode = GameMode.GOLD_POINTS;
                                StaticStuff.numPlayers = 1;
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.Board";
                                break;
                            }
                        case 5:
                            {
                                StaticStuff.currentGameMode = GameMode.GOLD_TIMED;
                                StaticStuff.numPlayers = 1;
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.Board";
                                break;
                            }
                        case 6:
                            {
                                // Versus reuses the BIG_POINTS mode with two players instead of
                                // one.
                                StaticStuff.currentGameMode = GameMode.BIG_POINTS;
                                StaticStuff.numPlayers = 2;
                                IsActivityFinished = true;
                                NextScreen = "PrismaticXNA.Screens.Board";
                                break;
                            }
                        case 7:
                            {
                                SwitchMode();
                                break;
                            }
                    }
                }
            }

            #endregion

            #region Check for Mode Input

            // Checked after A, so B in BONUS returns to the main buttons. Pressing A on bonus
            // modes and B in the same frame enters BONUS and switches straight back.
            if (gamepad.ButtonPushed(Xbox360GamePad.Button.B) && mMode == MainMenuMode.BONUS)
            {
                SwitchMode();
            }

            #endregion
        }

        /// <summary>
        /// Toggles between the two button sets. It changes mMode first, because SetSelectedItem at
        /// the end reads it to choose the array and the highlight art.
        /// </summary>
        private void SwitchMode()
        {
            if (mMode == MainMenuMode.MAIN)
            {
                mMode = MainMenuMode.BONUS;

                for (int i = 0; i < mMainItems.Length; i++)
                {
                    mMainItems[i].Visible = false;
                }

                // Only unlocked modes are shown; the rest stay hidden from the MAIN branch, and
                // back (7) is always shown.
                for (int i = 0; i < mNumBonusModesAvailable; i++)
                {
                    mBonusModeItems[i].Visible = true;
                }
                mBonusModeItems[7].Visible = true;

                for (int i = 0; i < mDividers.Length; i++)
                {
                    mDividers[i].Visible = true;
                }
            }
            else
            {
                mMode = MainMenuMode.MAIN;

                // In trial all six main buttons show at their constructor positions. The full
                // version leaves buy now in whatever state it had and lifts items 2–5 into rows
                // 2–5 of the bonus grid.
                if (Guide.IsTrialMode)
                {
                    for (int i = 0; i < mMainItems.Length; i++)
                    {
                        mMainItems[i].Visible = true;
                    }
                }
                else
                {
                    mMainItems[0].Visible = true;
                    for (int i = 2; i < mMainItems.Length; i++)
                    {
                        StaticStuff.SetupFromPopCapPosition(mMainItems[i], BUTTONX, BUTTONY + BUTTON_SPACING * i);
                        mMainItems[i].Visible = true;
                    }
                }

                for (int i = 0; i < mBonusModeItems.Length; i++)
                {
                    mBonusModeItems[i].Visible = false;
                }

                // Dividers 1–4 stay between the main buttons, and divider 5 also stays in trial,
                // where quit sits one row lower.
                mDividers[0].Visible = false;
                if (!Guide.IsTrialMode) mDividers[5].Visible = false;
                mDividers[6].Visible = false;
            }

            // In BONUS with nothing unlocked, back is the only selectable item, so the highlight
            // goes there; every other switch starts at item 0.
            if (mMode == MainMenuMode.BONUS && mNumBonusModesAvailable == 0)
            {
                SetSelectedItem(7);
            }
            else
            {
                SetSelectedItem(0);
            }
        }

        /// <summary>
        /// Rebuilds the highlight for item which: 0–5 in MAIN and 0–7 in BONUS, read from the
        /// current mMode. It takes the old highlight off, picks the matching art and copies the
        /// button's scale and position.
        /// </summary>
        private void SetSelectedItem(int which)
        {
            mSelectedItem = which;

            // Only one highlight exists at a time: the old sprite is removed before the new one is
            // created.
            if (mSelectionSprite != null)
            {
                SpriteManager.RemoveSprite(mSelectionSprite);
            }
            if (mMode == MainMenuMode.MAIN)
            {
                switch (which)
                {
                    case 0:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menuplay_over", ContentManagerName);
                        break;
                    case 1:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menubuynow_over", ContentManagerName);
                        break;
                    case 2:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menubonusmodes_over", ContentManagerName);
                        break;
                    case 3:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menuoptions_over", ContentManagerName);
                        break;
                    case 4:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menuhighscores_over", ContentManagerName);
                        break;
                    case 5:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menuquit_over", ContentManagerName);
                        break;
                }
                // Copying scale and position from the button puts the highlight exactly over it,
                // including main items 2–5 after SwitchMode moves them.
                mSelectionSprite.ScaleX = mMainItems[which].ScaleX;
                mSelectionSprite.ScaleY = mMainItems[which].ScaleY;
                mSelectionSprite.Position = mMainItems[which].Position;
            }
            else
            {
                switch (which)
                {
                    case 0:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menu100pieces_over", ContentManagerName);
                        break;
                    case 1:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menupoints_over", ContentManagerName);
                        break;
                    case 2:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menutimed_over", ContentManagerName);
                        break;
                    case 3:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menugoldpieces_over", ContentManagerName);
                        break;
                    case 4:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menugoldpoints_over", ContentManagerName);
                        break;
                    case 5:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menugoldtimed_over", ContentManagerName);
                        break;
                    case 6:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menuversus_over", ContentManagerName);
                        break;
                    case 7:
                        mSelectionSprite = SpriteManager.AddSprite("Content/Images/menuback_over", ContentManagerName);
                        break;
                }
                mSelectionSprite.ScaleX = mBonusModeItems[which].ScaleX;
                mSelectionSprite.ScaleY = mBonusModeItems[which].ScaleY;
                mSelectionSprite.Position = mBonusModeItems[which].Position;
            }

            // Added to the button layer after the buttons, so the highlight is drawn over the
            // normal button art.
            SpriteManager.AddToLayer(mSelectionSprite, mButtonLayer);
        }

        /// <summary>
        /// Start of the ending. It stops the menu music and shows the first dialog, with
        /// mEndingPhase at 1, so that dismissing this dialog through Unpause starts the fade.
        /// </summary>
        private void BeginEnding()
        {
            MediaPlayer.Stop();
            mEndingPhase = 1;
            mDialog = new SpeechDialog(this, "Content/Images/Robert", 0, "You've destroyed all of Sinistra's orbs, Your Majesty!  Look!  The curse is breaking!", false);
        }

        /// <summary>
        /// Plays a random firework sound and replaces any existing firework sprite with a new one
        /// at a random spot on the daylight layer. It is also tracked in mSprites.
        /// </summary>
        private void BeginFirework()
        {
            // Random.Next() is never negative, so Next() % 3 gives an index from 0 to 2.
            FireworkSounds[FlatRedBallServices.Random.Next() % 3].Play();
            if (mFirework != null)
            {
                SpriteManager.RemoveSprite(mFirework);
            }
            mFirework = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/firework01", 35, 20, ContentManagerName));
            // Random placement: x from 0 to 399 and y from -150 to 149. Additive blending makes
            // the burst brighten what lies beneath it.
            StaticStuff.SetupFromPopCapPosition(mFirework, FlatRedBallServices.Random.Next() % 400, -150 + FlatRedBallServices.Random.Next() % 300, 35);
            mFirework.BlendOperation = BlendOperation.Add;
            SpriteManager.AddToLayer(mFirework, mLightBackgroundLayer);
            mSprites.Add(mFirework);
        }

        /// <summary>
        /// Reuses the existing sprite, so it must only run after BeginFirework. It plays a random
        /// sound and moves the firework to a new spot in the same ranges.
        /// </summary>
        private void RestartFirework()
        {
            FireworkSounds[FlatRedBallServices.Random.Next() % 3].Play();
            StaticStuff.PositionFromPopCapPosition(mFirework, FlatRedBallServices.Random.Next() % 400, -150 + FlatRedBallServices.Random.Next() % 300);
        }

        /// <summary>
        /// Creates the base background and flags from mState, which must already be set: daylight
        /// art in LIGHT, dark art otherwise. The daylight overlays are built separately in the
        /// constructor.
        /// </summary>
        private void SetupBackgroundAndFlags()
        {
            if (mState == MainMenuState.LIGHT)
            {
                background = FlatRedBall.SpriteManager.AddSprite("Content/Images/mainmenudaylight", ContentManagerName);
                leftFlag = FlatRedBall.SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/flagleftlight", 20, 20, ContentManagerName));
                rightFlag = FlatRedBall.SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/flagrightlight", 20, 20, ContentManagerName));
            }
            else
            {
                background = FlatRedBall.SpriteManager.AddSprite("Content/Images/mainmenu", ContentManagerName);
                leftFlag = FlatRedBall.SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/flagleftdark", 20, 20, ContentManagerName));
                rightFlag = FlatRedBall.SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/flagrightdark", 20, 20, ContentManagerName));
            }
            // The background goes on the lowest layer, so the lit windows, also on that layer, and
            // everything else draw with it underneath.
            SpriteManager.AddToLayer(background, mBackgroundLayer);
            mSprites.Add(background);
            StaticStuff.SetupFromPopCapPosition(background, -80, -60);

            // The flags go on the daylight layer, at the same spots as the fading daylight flags.
            SpriteManager.AddToLayer(leftFlag, mLightBackgroundLayer);
            mSprites.Add(leftFlag);
            StaticStuff.SetupFromPopCapPosition(leftFlag, 141, 40, 20);

            SpriteManager.AddToLayer(rightFlag, mLightBackgroundLayer);
            mSprites.Add(rightFlag);
            StaticStuff.SetupFromPopCapPosition(rightFlag, 286, 14, 20);
        }

        /// <summary>
        /// Called through PauseInterface. It makes Activity update only the dialog until Unpause.
        /// </summary>
        public void Pause()
        {
            mPaused = true;
        }

        /// <summary>
        /// Resumes the screen and, during the ending, moves to the next step. Each dialog dismissal
        /// advances mEndingPhase one step, except phase 1, which waits for the music to end in
        /// Activity.
        /// </summary>
        public void Unpause()
        {
            mPaused = false;
            // Phase 1: the first dialog is done, so the dark-to-light fade starts. The fade batch,
            // the one-shot ending music and the firework all begin here.
            if (mEndingPhase == 1)
            {
                mState = MainMenuState.TRANSFORMING;
                mAnimationStartTime = TimeManager.CurrentTime;
                mWinAnimation = new FaderDrawableBatch();
                // Z 1 on the background layer for the fade batch.
                mWinAnimation.Z = 1;
                SpriteManager.AddDrawableBatch(mWinAnimation);
                SpriteManager.AddToLayer(mWinAnimation, mBackgroundLayer);
                // Played without looping, so that Activity can detect MediaState.Stopped and move
                // to phase 2.
                StaticStuff.PlayMusic("Content/Music/ending", ContentManagerName, false);
                BeginFirework();
            }
            else if (mEndingPhase == 2)
            {
                // Phases 2–5 each replace mDialog with the next line and bump the phase, so the
                // dialogs play strictly in order.
                mEndingPhase = 3;
                mDialog = new SpeechDialog(this, "Content/Images/Robert", 0, "Neither have I, Your Majesty.", false);
            }
            else if (mEndingPhase == 3)
            {
                mEndingPhase = 4;
                mDialog = new SpeechDialog(this, "Content/Images/Robert", 0, "Look!  Down the road!  His Majesty is returning!", false);
            }
            else if (mEndingPhase == 4)
            {
                mEndingPhase = 5;
                mDialog = new SpeechDialog(this, "Content/Images/King", 200, "Aurora!  I'm so glad you're alright!  A wall of darkness has been blocking anyone from entering the kingdom!\nWhat happened?", false);
            }
            else if (mEndingPhase == 5)
            {
                mEndingPhase = 6;
                mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400, "I'll tell you all about it later.  We have more important business to attend to first.", false);
            }
            else if (mEndingPhase == 6)
            {
                // Last dialog dismissed: the story screen opens in its ENDING phase.
                StaticStuff.currentTutorialPhase = TutorialPhase.ENDING;
                IsActivityFinished = true;
                NextScreen = "PrismaticXNA.Screens.StoryScreen";
            }
        }
        public void GoToBonusMode()
        {
        }
    }
}
