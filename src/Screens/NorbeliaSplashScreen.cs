/*
 * Shows a splash logo that fades in, blinks a "press any button" prompt, and waits for a gamepad
 * button before moving on. The CurrentScreenState setter drives the fades by changing alpha rates,
 * and Activity moves the state forward each frame. A button press records the pad's index, then
 * asks for sign-in or loads the user. Once the user is loaded, both items fade out and control
 * passes to FrbSplashScreen, which is told to continue to MainMenuScreen afterwards.
 */
using Microsoft.Xna.Framework;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.Graphics.Animation;
using FlatRedBall.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace PrismaticXNA.Screens
{
    class NorbeliaSplashScreen : Screen
    {
        #region Enums
        /// <summary>
        /// States only move forward, in the order listed.
        /// </summary>
        public enum ScreenState { NotStarted, FadingIn, FadedIn, FadingOut}
        #endregion

        #region Fields
        Sprite mSplash;
        Text mContinueText;

        ScreenState mScreenState = ScreenState.NotStarted;
        #endregion

        #region Properties
        public ScreenState CurrentScreenState
        {
            get { return mScreenState; }
            // Rates change only when the state really changes, so setting the same state again
            // leaves the fades untouched. NotStarted sets no rate.
            set
            {
                if (value != mScreenState)
                {
                    switch (value)
                    {
                        case ScreenState.FadingIn:
                            mSplash.AlphaRate = 0.75f;
                            break;
                        case ScreenState.FadedIn:
                            mSplash.AlphaRate = 0;
                            break;
                        case ScreenState.FadingOut:
                            mSplash.AlphaRate = -1;
                            // A negative rate equal to the text's current alpha empties it over
                            // the same span as the splash. For example, splash 1 at rate -1 and
                            // text 0.5 at rate -0.5 both reach 0 together.
                            mContinueText.AlphaRate = -mContinueText.Alpha;
                            break;
                    }
                }
                mScreenState = value;
            }
        }
        #endregion

        public NorbeliaSplashScreen()
            : base("", "NorbeliaSplashScreen")
        {
            mSplash = SpriteManager.AddSprite("Content/Images/norbelialogo");
            StaticStuff.SetupFromPopCapPosition(mSplash, 85, 64);
            mSplash.Alpha = 0;

            mContinueText = TextManager.AddText("Press any button to continue", StaticStuff.mMediumFont);
            StaticStuff.ConvertFromPopCapPosition(mContinueText, 400, 550, ColorOperation.ColorTextureAlpha);
            mContinueText.Red = mContinueText.Green = mContinueText.Blue = 1.0f;
            mContinueText.HorizontalAlignment = HorizontalAlignment.Center;
            mContinueText.Alpha = 0;
            mTexts.Add(mContinueText);
        }

        /// <summary>
        /// Checks pads in order and stops at the first one with A, B, X, Y or Start pushed this
        /// frame, so later pads are not examined.
        /// </summary>
        private bool AnyXbox360ButtonsPushed()
        {
            for (int i = 0; i < InputManager.Xbox360GamePads.Length; ++i)
            {
                if (InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.A) ||
                    InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.B) ||
                    InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.X) ||
                    InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.Y) ||
                    InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.Start))
                {
                    // a button push counts as signed in, so save the controller's index so singin isnt required
                    StaticStuff.controllerIndex = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        private void ActivityIsOver()
        {
            IsActivityFinished = true;
            // Set before leaving so the framework splash forwards on to the main menu rather than
            // stopping.
            FrbSplashScreen.NextScreen = "PrismaticXNA.Screens.MainMenuScreen";
            NextScreen = "PrismaticXNA.Screens.FrbSplashScreen";
        }

        public override void Activity(bool firstTimeCalled)
        {
            // Returning before base.Activity pauses all fading and input while the system guide is
            // on screen.
            if (Guide.IsVisible)
                return;

            base.Activity(firstTimeCalled);

            // The fade-in starts on the second call, not the first.
            if (!firstTimeCalled && CurrentScreenState == ScreenState.NotStarted)
            {
                CurrentScreenState = ScreenState.FadingIn;
            }

            // if we just faded in to full brightness
            if (mSplash.Alpha == 1.0f && CurrentScreenState == ScreenState.FadingIn)
            {
                CurrentScreenState = ScreenState.FadedIn;
            }

            // ActivityIsOver runs once the splash has faded fully out.
            if (CurrentScreenState == ScreenState.FadingOut && mSplash.Alpha <= 0.0f)
            {
                ActivityIsOver();
            }

            // The prompt pulses between 0 and 1 by flipping the sign of its rate at each limit.
            if (CurrentScreenState == ScreenState.FadedIn)
            {
                // blink the text
                if (mContinueText.Alpha <= 0.0f)
                    mContinueText.AlphaRate = 1.0f;
                else if (mContinueText.Alpha >= 1.0f)
                    mContinueText.AlphaRate = -1.0f;

                // check for any Xbox360 button being pushed
                if (AnyXbox360ButtonsPushed())
                {
                    // Uses the index just saved by AnyXbox360ButtonsPushed.
                    Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer = Gamer.SignedInGamers[StaticStuff.controllerIndex];

                    // prompt sign in on first game screen if there is no gamer
                    if (signedInGamer == null)
                    {
                        // Opens one sign-in pane, not limited to online profiles. Activity then
                        // returns early while the guide is visible.
                        Guide.ShowSignIn(1, false);
                    }
                    // if the user has been signed in, they must not have cancelled out of the dialog, but the game
                    // might still not be loaded. keep calling load until it is, then continue to the next screen
                    else if (!StaticStuff.mUser.Loaded)
                    {
                        // Runs on each qualifying press until the user reports Loaded.
                        StaticStuff.mUser.Load();
                        mContinueText.DisplayText = "Loading...";
                    }
                }

                // check to see if the user has been signed in and loaded
                if (StaticStuff.mUser.Loaded)
                {
                    CurrentScreenState = ScreenState.FadingOut;
                }
            }
        }

        public override void Destroy()
        {
            // Only the splash sprite is removed here; the prompt text was added to mTexts.
            SpriteManager.RemoveSprite(mSplash);

            base.Destroy();
        }
    }
}
