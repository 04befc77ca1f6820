/*
 * Shows a high-score table for one of three game modes and lets the player cycle between modes
 * with the gamepad or go back to the main menu. The static constructor builds per-mode tables of
 * highlight textures and button positions, indexed by the GameMode value cast to int. The instance
 * constructor builds the page, heading and buttons and asks the shared score store to set up the
 * current mode. The ten score lines are created later in Activity, once the store reports its
 * scores ready, and RefreshText rewrites those same Text objects whenever the mode changes. The
 * highlight sprite is never put in mSprites, so it is swapped by hand on each change and removed
 * in Destroy.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Math;
using FlatRedBall.Input;

namespace PrismaticXNA.Screens
{
		internal class HighScoresScreen : Screen
		{
            private Sprite mTimedButton;
            private Sprite mPiecesButton;
            private Sprite mPointsButton;
            private Sprite mMenuButton;
            private Sprite mButtonHighlight;

            /// <summary>
            /// Both static tables have three slots indexed by (int)TIMED, (int)LIMITED_PIECES and
            /// (int)BIG_POINTS, so those values must lie in 0 to 2 or the static constructor throws
            /// when it fills them.
            /// </summary>
            private static Texture2D[] mHighlightTextures;
            private static IntPoint[] mButtonPositions;

            private Text mHeadingText;
            /// <summary>
            /// Stays null until the store's scores are ready; Activity uses null to know it still
            /// has to build the rows, and RefreshText uses it to skip copying.
            /// </summary>
            private Text[] mScoreText;

            private SoundEffect clickSfx;

            /// <summary>
            /// Only TIMED, LIMITED_PIECES and BIG_POINTS are ever assigned, which keeps every index
            /// into the three-slot static tables in range.
            /// </summary>
            private GameMode mCurrentMode;

			public HighScoresScreen():base("","HighScoresScreen")
			{
                // The mode must be set before SetupScores and before the highlight sprite below,
                // since both read it.
                mCurrentMode = GameMode.TIMED;
                
                // Load scores
                StaticStuff.theScores.SetupScores(mCurrentMode);

                // Loaded once per screen and played by RefreshText on every mode change.
                clickSfx = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/mouseclick", ContentManagerName);

                // Set up heading text and page body
                Sprite page = SpriteManager.AddSprite("Content/Images/highscores", ContentManagerName);
                StaticStuff.SetupFromPopCapPosition(page, -80, -60);
                mSprites.Add(page);
                // The heading is read from the store after SetupScores has run; RefreshText
                // re-reads it the same way after each mode change.
                mHeadingText = TextManager.AddText(StaticStuff.theScores.mHeading, StaticStuff.mBigFont);
                mHeadingText.HorizontalAlignment = HorizontalAlignment.Center;
                StaticStuff.ConvertFromPopCapPosition(mHeadingText, 512, 128, ColorOperation.ColorTextureAlpha);
                mTexts.Add(mHeadingText);

                // Set up buttons
                mTimedButton = SpriteManager.AddSprite("Content/Images/highscorebtntimedoff", ContentManagerName);
                // The three mode buttons take their positions from the static table, so the
                // highlight sprite later placed from the same table sits exactly over the selected
                // button.
                StaticStuff.SetupFromPopCapPosition(mTimedButton, mButtonPositions[0].mX, mButtonPositions[0].mY);
                mSprites.Add(mTimedButton);
                mPiecesButton = SpriteManager.AddSprite("Content/Images/highscorebtn100off", ContentManagerName);
                StaticStuff.SetupFromPopCapPosition(mPiecesButton, mButtonPositions[1].mX, mButtonPositions[1].mY);
                mSprites.Add(mPiecesButton);
                mPointsButton = SpriteManager.AddSprite("Content/Images/highscorebtnpointsoff", ContentManagerName);
                StaticStuff.SetupFromPopCapPosition(mPointsButton, mButtonPositions[2].mX, mButtonPositions[2].mY);
                mSprites.Add(mPointsButton);
                mMenuButton = SpriteManager.AddSprite("Content/Images/highscorebtnmainmenuoff", ContentManagerName);
                // The menu button has no highlight texture and no table entry, so its position is
                // written out here.
                StaticStuff.SetupFromPopCapPosition(mMenuButton, 90, 388);
                mSprites.Add(mMenuButton);
                // Added from a texture alone and left out of mSprites, so this sprite's lifetime
                // is managed only by RefreshText and Destroy.
                mButtonHighlight = SpriteManager.AddSprite(mHighlightTextures[(int)mCurrentMode]);
                StaticStuff.SetupFromPopCapPosition(mButtonHighlight, mButtonPositions[(int)mCurrentMode].mX, mButtonPositions[(int)mCurrentMode].mY);
			} // Constructor

            /// <summary>
            /// Runs once, before the first instance is built, so the highlight textures are loaded
            /// once and shared by every HighScoresScreen.
            /// </summary>
            static HighScoresScreen()
            {
                mHighlightTextures = new Texture2D[3];
                mButtonPositions = new IntPoint[3];

                // Highlight texture for each button:
                mHighlightTextures[(int)GameMode.TIMED] = FlatRedBallServices.Load<Texture2D>("Content/Images/highscorebtntimedon");
                mButtonPositions[(int)GameMode.TIMED] = new IntPoint(90, 152);
                mHighlightTextures[(int)GameMode.LIMITED_PIECES] = FlatRedBallServices.Load<Texture2D>("Content/Images/highscorebtn100on");
                mButtonPositions[(int)GameMode.LIMITED_PIECES] = new IntPoint(90, 220);
                mHighlightTextures[(int)GameMode.BIG_POINTS] = FlatRedBallServices.Load<Texture2D>("Content/Images/highscorebtnpointson");
                mButtonPositions[(int)GameMode.BIG_POINTS] = new IntPoint(90, 288);
            } // Static constructor

            public override void Destroy()
            {
                // The highlight was never added to mSprites, so it has to be removed here by hand.
                SpriteManager.RemoveSprite(mButtonHighlight);
                base.Destroy();
            } // Destroy

			public override void Activity(bool firstTimeCalled)
			{
                // Base activity runs first; then the score rows are built if needed, and input is
                // read last in the frame.
                base.Activity(firstTimeCalled);

                // Upon fading in, score list won't load after initial load, so we do it here, once scores are ready
                if (mScoreText == null && StaticStuff.theScores.ScoresAreReady)
                {
                    // Ten rows, so the store's names, levels and scores arrays must each hold at
                    // least ten entries.
                    mScoreText = new Text[10];
                    string displayString = String.Format("{0} - Lvl {1} - {2} pts", StaticStuff.theScores.mData.names[0],
                                                                                     StaticStuff.theScores.mData.levels[0],
                                                                                     StaticStuff.theScores.mData.scores[0]);
                    // The top entry uses the medium font at y 209; the other nine use the small
                    // font below it.
                    mScoreText[0] = TextManager.AddText(displayString, StaticStuff.mMediumFont);
                    StaticStuff.ConvertFromPopCapPosition(mScoreText[0], 512, 209, ColorOperation.ColorTextureAlpha);
                    mScoreText[0].HorizontalAlignment = HorizontalAlignment.Center;
                    mScoreText[0].VerticalAlignment = VerticalAlignment.Top;
                    mTexts.Add(mScoreText[0]);
                    for (int i = 1; i < 10; i++)
                    {
                        displayString = String.Format("{0} - Lvl {1} - {2} pts", StaticStuff.theScores.mData.names[i],
                                                                                 StaticStuff.theScores.mData.levels[i],
                                                                                 StaticStuff.theScores.mData.scores[i]);
                        mScoreText[i] = TextManager.AddText(displayString, StaticStuff.mSmallFont);
                        // Rows step 28 apart from a base of 207: row 1 lands at 235 and row 9 at
                        // 207 + 9 × 28 = 459.
                        StaticStuff.ConvertFromPopCapPosition(mScoreText[i], 512, 207 + i * 28, ColorOperation.ColorTextureAlpha);
                        mScoreText[i].HorizontalAlignment = HorizontalAlignment.Center;
                        mScoreText[i].VerticalAlignment = VerticalAlignment.Top;
                        mTexts.Add(mScoreText[i]);
                    } // for
                } // if (mScoreText == null)


                // Input is read even before the rows exist; RefreshText handles that case by
                // updating only the highlight and heading.
                HandleInput();
			} // Activity

            /// <summary>
            /// The else-if chain acts on at most one of down, up or back per frame, and
            /// ButtonPushed or AsDPadPushed makes a held input count once.
            /// </summary>
            private void HandleInput()
            {
                // Only the pad at StaticStuff.controllerIndex is read, so other controllers cannot
                // change the mode.
                Xbox360GamePad myPad = InputManager.Xbox360GamePads[(int)StaticStuff.controllerIndex];

                // Select a game type
                if (myPad.ButtonPushed(Xbox360GamePad.Button.DPadDown) || myPad.LeftStick.AsDPadPushed(Xbox360GamePad.DPadDirection.Down)) // Cycle selection down
                {
                    // Down cycles TIMED → LIMITED_PIECES → BIG_POINTS and then wraps back to
                    // TIMED.
                    if (mCurrentMode == GameMode.TIMED)
                    {
                        mCurrentMode = GameMode.LIMITED_PIECES;
                    }
                    else if (mCurrentMode == GameMode.LIMITED_PIECES)
                    {
                        mCurrentMode = GameMode.BIG_POINTS;
                    }
                    else if (mCurrentMode == GameMode.BIG_POINTS)
                    {
                        mCurrentMode = GameMode.TIMED; // Yay symmetry
                    }
                    // Each change plays the click, moves the highlight and reloads the scores for
                    // the new mode.
                    RefreshText();
                } // if pressing down to select the next game mode

                // Select a game type (up)
                else if (myPad.ButtonPushed(Xbox360GamePad.Button.DPadUp) || myPad.LeftStick.AsDPadPushed(Xbox360GamePad.DPadDirection.Up)) // Cycle selection up
                {
                    // Up walks the same cycle in reverse: TIMED wraps to BIG_POINTS.
                    if (mCurrentMode == GameMode.TIMED)
                    {
                        mCurrentMode = GameMode.BIG_POINTS;
                    }
                    else if (mCurrentMode == GameMode.LIMITED_PIECES)
                    {
                        mCurrentMode = GameMode.TIMED;
                    }
                    else if (mCurrentMode == GameMode.BIG_POINTS)
                    {
                        mCurrentMode = GameMode.LIMITED_PIECES;
                    }
                    RefreshText();
                } // if pressing up to select the previous game mode
                // Go back
                else if (myPad.ButtonPushed(Xbox360GamePad.Button.Back) || myPad.ButtonPushed(Xbox360GamePad.Button.B))
                {
                    // Back and B both end the screen, and the next screen is named by its full
                    // type name.
                    IsActivityFinished = true;
                    NextScreen = "PrismaticXNA.Screens.MainMenuScreen";
                }
            } // HandleInput

            // Updates button, texts and scorelist
            private void RefreshText()
            {
                // The click plays before anything is rebuilt.
                clickSfx.Play();

                // Set up buttons
                SpriteManager.RemoveSprite(mButtonHighlight);
                // The old highlight was removed just above, and a fresh sprite is added for the
                // new mode at that mode's button position from the static table.
                mButtonHighlight = SpriteManager.AddSprite(mHighlightTextures[(int)mCurrentMode]);
                StaticStuff.SetupFromPopCapPosition(mButtonHighlight, mButtonPositions[(int)mCurrentMode].mX, mButtonPositions[(int)mCurrentMode].mY);
                
                // Load scores
                StaticStuff.theScores.SetupScores(mCurrentMode);

                // Update texts
                mHeadingText.DisplayText = StaticStuff.theScores.mHeading;
                
                // Until the scores are ready there are no texts; Activity creates them then
                if (mScoreText == null)
                {
                    // The heading has already changed by this point; once the scores are ready,
                    // Activity builds the rows from whichever mode is then loaded.
                    return;
                }

                // Copy scores
                for (int i = 0; i < 10; i++)
                {
                    // The existing Text objects are rewritten in place, so their fonts and
                    // positions from Activity stay as they were.
                    string displayString = String.Format("{0} - Lvl {1} - {2} pts", StaticStuff.theScores.mData.names[i],
                                                                                     StaticStuff.theScores.mData.levels[i],
                                                                                     StaticStuff.theScores.mData.scores[i]);
                    mScoreText[i].DisplayText = displayString;
                }
            } // RefreshText
	} // class HighScoresScreen
} // namespace PrismaticXNA.Screens
