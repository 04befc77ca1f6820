/*
 * Puzzle-select menu. The constructor starts menu music and draws the background and the player
 * name. It also adds one window sprite with a number label for each shown puzzle, lit or dark
 * according to completion, and preselects the first incomplete puzzle. Activity reads the
 * controller each frame to move the highlight left or right, return to the main menu, or start the
 * chosen puzzle on the Board screen. ChangeSelection moves the highlight and relies on
 * mSelectedIndex still naming the previously highlighted window. Window positions come from
 * GetWindowLocation, which lays puzzles out in rows of 13 with some special slots at the end.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.Graphics;

namespace PrismaticXNA.Screens
{
    class PuzzleMenuScreen : Screen
    {

        /// <summary>
        /// Indexed by zero-based puzzle index, so the puzzle number is index + 1; mLevelLabels uses
        /// the same indexing.
        /// </summary>
        FlatRedBall.Sprite[] mLevelButton;
        FlatRedBall.Graphics.Text[] mLevelLabels;
        FlatRedBall.Sprite mBackButton;

        /// <summary>
        /// The largest index the player may move right to; it is computed once in the constructor.
        /// </summary>
        int mHighestAvailableLevel;
        /// <summary>
        /// Zero-based index of the highlighted window; it starts at 0 before the constructor's
        /// search.
        /// </summary>
        int mSelectedIndex;

        public PuzzleMenuScreen()
            : base("", "PuzzleMenuScreen")
        {

            // go to the first incomplete puzzle
            while (StaticStuff.mUser.IsPuzzleComplete(mSelectedIndex+1)) // adjust for puzzle #
            {
                // Stops at the first incomplete puzzle. With puzzles 1 to 3 complete, the loop
                // exits with index 3, which is puzzle 4.
                mSelectedIndex = mSelectedIndex + 1;
                // If every shown puzzle is complete, the index would run past the arrays, so it
                // wraps back to the first puzzle.
                if (mSelectedIndex >= StaticStuff.NUM_SHOWN_PUZZLES)
                {
                    mSelectedIndex = 0;
                    break;
                }
            }


            // play music

            // have the user won yet?
            if (!StaticStuff.mUser.HasWon() || StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.ENDING))
            {
                // Music starts only when nothing is already playing, so a track still playing from
                // another screen keeps going. Dark music plays until the player has won, and also
                // while the ending tutorial is still due.
                if (MediaPlayer.State != MediaState.Playing)
                {
                    StaticStuff.PlayMusic("Content/Music/menu dark", ContentManagerName, true);
                }
            }
            else
            {
                if (MediaPlayer.State != MediaState.Playing)
                {
                    StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
                }
            }


            // add the pictures
            FlatRedBall.Sprite puzzlemenubg = FlatRedBall.SpriteManager.AddSprite("Content/Images/puzzlebg", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(puzzlemenubg, -80, -60);
            mSprites.Add(puzzlemenubg);


            FlatRedBall.Sprite ironrod = FlatRedBall.SpriteManager.AddSprite("Content/Images/puzzleironrod", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(ironrod, 15, 525);
            mSprites.Add(ironrod);

            String playerName = "Aurora"; // Default name if none is found

            // Uses the gamertag of the gamer signed in on the active controller when there is one;
            // otherwise the default name stays.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[StaticStuff.controllerIndex] != null)
            {
                playerName = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[StaticStuff.controllerIndex].Gamertag;
            }

            FlatRedBall.Graphics.Text puzzmenuplayer = FlatRedBall.Graphics.TextManager.AddText(playerName, StaticStuff.mGoldMediumFont);
            StaticStuff.ConvertFromPopCapPosition(puzzmenuplayer, 770, 580, ColorOperation.Subtract);
            puzzmenuplayer.HorizontalAlignment = HorizontalAlignment.Right;
            puzzmenuplayer.VerticalAlignment = VerticalAlignment.Center;
            puzzmenuplayer.Red = puzzmenuplayer.Green = puzzmenuplayer.Blue = 1;
            mTexts.Add(puzzmenuplayer);

            mBackButton = FlatRedBall.SpriteManager.AddSprite("Content/Images/puzzlemainmenuoff");
            StaticStuff.SetupFromPopCapPosition(mBackButton, 21, 565);
            mSprites.Add(mBackButton);

            mLevelButton = new FlatRedBall.Sprite[StaticStuff.NUM_SHOWN_PUZZLES];
            mLevelLabels = new FlatRedBall.Graphics.Text[StaticStuff.NUM_SHOWN_PUZZLES];

            for (int i = 0; i < StaticStuff.NUM_SHOWN_PUZZLES; i++)
            {
                // Completed puzzles get the "light" image for their row and others get the "dark"
                // one. Rows are blocks of 13 indices, so index 30 uses window03. Indices 91 to 96
                // share window08, and 97 onward use window09.
                if (StaticStuff.mUser.IsPuzzleComplete(i + 1))
                {
                    // Rows 01-7 have 13 squares in them
                    if (i < 13)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window01-light", ContentManagerName);
                    else if (i < 26)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window02-light", ContentManagerName);
                    else if (i < 39)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window03-light", ContentManagerName);
                    else if (i < 52)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window04-light", ContentManagerName);
                    else if (i < 65)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window05-light", ContentManagerName);
                    else if (i < 78)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window06-light", ContentManagerName);
                    else if (i < 91)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window07-light", ContentManagerName);
                    else if (i < 97)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window08-light", ContentManagerName);
                    else
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window09-light", ContentManagerName);
                }
                else
                {
                    // Same row bands as the light branch above.
                    if (i < 13)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window01-dark", ContentManagerName);
                    else if (i < 26)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window02-dark", ContentManagerName);
                    else if (i < 39)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window03-dark", ContentManagerName);
                    else if (i < 52)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window04-dark", ContentManagerName);
                    else if (i < 65)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window05-dark", ContentManagerName);
                    else if (i < 78)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window06-dark", ContentManagerName);
                    else if (i < 91)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window07-dark", ContentManagerName);
                    else if (i < 97)
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window08-dark", ContentManagerName);
                    else
                        mLevelButton[i] = FlatRedBall.SpriteManager.AddSprite("Content/Images/window09-dark", ContentManagerName);
                }

                // The same location is used for the window sprite and, offset to its center, for
                // its number label.
                IntPoint windowLocation = GetWindowLocation(i);
                StaticStuff.SetupFromPopCapPosition(mLevelButton[i], windowLocation.mX, windowLocation.mY);
                mSprites.Add(mLevelButton[i]);

                mLevelLabels[i] = FlatRedBall.Graphics.TextManager.AddText("" + (i + 1), StaticStuff.mSmallFont);
                // ScaleX and ScaleY are half the sprite's size, so adding them moves from the
                // window's position to its center, plus a small nudge of 1 and 3 units.
                StaticStuff.ConvertFromPopCapPosition(mLevelLabels[i], windowLocation.mX + (int)(mLevelButton[i].ScaleX) + 1, windowLocation.mY + (int)(mLevelButton[i].ScaleY) + 3,
                                                   ColorOperation.ColorOnlyAdd);
                mLevelLabels[i].VerticalAlignment = VerticalAlignment.Center;
                mLevelLabels[i].HorizontalAlignment = HorizontalAlignment.Center;

                // Unselected label colors: dark blue for completed puzzles and pale blue for the
                // rest. ChangeSelection restores the same values.
                if (StaticStuff.mUser.IsPuzzleComplete(i + 1))
                {
                    mLevelLabels[i].Red = 0.0f;
                    mLevelLabels[i].Green = 0.0f;
                    mLevelLabels[i].Blue = 0.55f;
                }
                else
                {
                    mLevelLabels[i].Red = 0.55f;
                    mLevelLabels[i].Green = 0.55f;
                    mLevelLabels[i].Blue = 0.86f;
                }

                mTexts.Add(mLevelLabels[i]);
            }

            // The highlight uses additive color, brightening the selected window by 0.2 in each
            // channel.
            mLevelButton[mSelectedIndex].ColorOperation = ColorOperation.Add;
            mLevelButton[mSelectedIndex].Red = 0.2f;
            mLevelButton[mSelectedIndex].Green = 0.2f;
            mLevelButton[mSelectedIndex].Blue = 0.2f;

            // The first selected label is white whether or not its puzzle is complete, while
            // ChangeSelection uses black for completed ones.
            mLevelLabels[mSelectedIndex].Red = 1.0f;
            mLevelLabels[mSelectedIndex].Green = 1.0f;
            mLevelLabels[mSelectedIndex].Blue = 1.0f;


            // the high-water mark doesn't go just to the last-completed puzzle, but to the *next* puzzle after the last completed puzzle (or last row in progress)
            mHighestAvailableLevel = (StaticStuff.mUser.NumberOfPuzzlesCompleted() + 13) / 13 * 13 - 1;
            // The line above rounds the completed count up to the end of the row after it: 0
            // completed gives 12, and both 13 and 20 give 25. This line caps the result at index
            // 99.
            mHighestAvailableLevel = Math.Min(mHighestAvailableLevel, 99);


        }


        public override void Activity(bool firstTimeCalled)
        {
            base.Activity(firstTimeCalled);

            // Only the controller stored in StaticStuff.controllerIndex is read.
            FlatRedBall.Input.Xbox360GamePad gamepad = FlatRedBall.Input.InputManager.Xbox360GamePads[(int)StaticStuff.controllerIndex];

            if (gamepad.ButtonPushed(Xbox360GamePad.Button.Back) || gamepad.ButtonPushed(Xbox360GamePad.Button.B))
            {
                // Back and B both return to the main menu.
                IsActivityFinished = true;
                NextScreen = "PrismaticXNA.Screens.MainMenuScreen";
            }

            else if (gamepad.ButtonPushed(Xbox360GamePad.Button.A))
            {
                Microsoft.Xna.Framework.Audio.SoundEffect selectionSound = FlatRedBall.FlatRedBallServices.Load<SoundEffect>("Content/Sounds/mouseclick", this.ContentManagerName);
                selectionSound.Play();

                // Game mode, puzzle number and player count are left in shared static state before
                // the screen switches to Board.
                StaticStuff.currentGameMode = GameMode.PUZZLE;
                StaticStuff.puzzle = mSelectedIndex + 1; // + 1 since we're zero indexed; all puzzles start counting from 1
                StaticStuff.numPlayers = 1;

                this.IsActivityFinished = true;
                this.NextScreen = "PrismaticXNA.Screens.Board";
            }

            else if( gamepad.ButtonRepeatRate(Xbox360GamePad.Button.DPadRight, StaticStuff.RepeatDelay, StaticStuff.RepeatRate) || gamepad.LeftStick.AsDPadPushedRepeatRate(Xbox360GamePad.DPadDirection.Right, StaticStuff.RepeatDelay, StaticStuff.RepeatRate) ) 
            {
                // Right is accepted from the D-pad or from the left stick, both with key repeat,
                // but only up to mHighestAvailableLevel. The return skips the left check, so one
                // frame never moves the highlight both ways.
                if( mSelectedIndex < mHighestAvailableLevel )
                {
                    ChangeSelection(mSelectedIndex + 1);
                    return;
                }
            }

            // Left is a separate if, so it is evaluated even on frames where Back or A was
            // handled; it stops at index 0.
            if( gamepad.ButtonRepeatRate(Xbox360GamePad.Button.DPadLeft, StaticStuff.RepeatDelay, StaticStuff.RepeatRate) || gamepad.LeftStick.AsDPadPushedRepeatRate(Xbox360GamePad.DPadDirection.Left, StaticStuff.RepeatDelay, StaticStuff.RepeatRate) ) 
            {
                if( mSelectedIndex > 0 )
                    ChangeSelection(mSelectedIndex - 1);
            }
        }

        // call when left or right is pressed
        private void ChangeSelection( int newIndex )
        {
            // Subtracting zero leaves the old window's colors unchanged, which undoes its additive
            // highlight.
            mLevelButton[mSelectedIndex].ColorOperation = ColorOperation.Subtract;
            mLevelButton[mSelectedIndex].Red = 0;
            mLevelButton[mSelectedIndex].Green = 0;
            mLevelButton[mSelectedIndex].Blue = 0;

            // The old label gets back its unselected color, chosen by completion, before the index
            // changes.
            if (StaticStuff.mUser.IsPuzzleComplete(mSelectedIndex+1))
            {
                mLevelLabels[mSelectedIndex].Red = 0.0f;
                mLevelLabels[mSelectedIndex].Green = 0.0f;
                mLevelLabels[mSelectedIndex].Blue = 0.55f;
            }
            else
            {
                mLevelLabels[mSelectedIndex].Red = 0.55f;
                mLevelLabels[mSelectedIndex].Green = 0.55f;
                mLevelLabels[mSelectedIndex].Blue = 0.86f;
            }

            // The index must change between the two halves, because both halves reach the arrays
            // through mSelectedIndex.
            mSelectedIndex = newIndex;
            mLevelButton[mSelectedIndex].ColorOperation = ColorOperation.Add;
            mLevelButton[mSelectedIndex].Red = 0.2f;
            mLevelButton[mSelectedIndex].Green = 0.2f;
            mLevelButton[mSelectedIndex].Blue = 0.2f;

            // The selected label is black for completed puzzles and white otherwise.
            if (StaticStuff.mUser.IsPuzzleComplete(mSelectedIndex + 1))
            {
                mLevelLabels[mSelectedIndex].Red = 0.0f;
                mLevelLabels[mSelectedIndex].Green = 0.0f;
                mLevelLabels[mSelectedIndex].Blue = 0.0f;
            }
            else
            {
                mLevelLabels[mSelectedIndex].Red = 1.0f;
                mLevelLabels[mSelectedIndex].Green = 1.0f;
                mLevelLabels[mSelectedIndex].Blue = 1.0f;
            }
        }

        /// <summary>
        /// IntPoint is filled in field by field without new, so every branch must set both mX and
        /// mY before the return.
        /// </summary>
        private IntPoint GetWindowLocation( int index )
        {
            IntPoint ptret;

            // The first three rows share one formula: 60 units per column and 64 per row. For
            // example, index 27 is column 1 of row 2, giving (69, 365).
            if (index < 39)
            {
               ptret.mX = 9 + ( 60 * (index % 13) );
               ptret.mY = 493 - ( 64 * (index / 13) );
            }
            else if (index < 52)
            {
                // Rows four to seven each have a fixed y and their own x start, and index % 13
                // still gives the column.
                ptret.mX = 14 + ( 60 * (index % 13) );
                ptret.mY = 297;
            }
            else if (index < 65)
            {
                ptret.mX = 16 + ( 60 * (index % 13) );
                ptret.mY = 232;
            }
            else if (index < 78)
            {
                ptret.mX = 6 + ( 60 * (index % 13) );
                ptret.mY = 181;
            }
            else if( index < 91 )
            {
                ptret.mX = 12 + ( 60 * (index % 13) );
                ptret.mY = 96;
            }
            else if( index < 94 )
            {
                // Indices 91 to 93 and 94 to 96 form two groups of three windows spaced 73 units
                // apart, starting at x 5 and x 579.
                ptret.mX = 5 + ( 73 * (index - 91) );
                ptret.mY = 19;
            }
            else if( index < 97 )
            {
                ptret.mX = 579 + ( 73 * (index - 94) );
                ptret.mY = 19;
            }
            else
            {
                // Indices from 97 on sit 80 units apart, starting at x 290 on y 7.
                ptret.mX = 290 + ( 80 * (index - 97) );
                ptret.mY = 7;
            }

            return ptret;
        }
    }
}
