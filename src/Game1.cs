/*
 * Runs the game loop on FlatRedBall. Initialize starts the engine, sizes a pixel camera by the
 * screen's aspect ratio, hooks gamer services and starts the splash screen. Each Update advances
 * the engine and screens, then either opens the storage device selector or, at most every half
 * second, saves user and score data. Update and ErrorBoxCallback share the save flags and failure
 * counter, so a Retry or decline in the error box changes what later frames do.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FlatRedBall;
using FlatRedBall.Input;
using PrismaticXNA.Screens;

namespace PrismaticXNA
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// Created in the constructor and handed to FlatRedBall in Initialize.
        /// </summary>
        GraphicsDeviceManager graphics;

        /// <summary>
        /// Once cleared by the error box, no save is attempted again during this run.
        /// </summary>
        bool mShouldSave;
        /// <summary>
        /// Set at start and after a Retry; cleared once the selector opens without throwing.
        /// </summary>
        bool mNeedToChooseStorageLocation;
        /// <summary>
        /// Seeded with the start time, so the first save waits at least 0.5 seconds.
        /// </summary>
        double mLastTimeSaveAttempted;
        /// <summary>
        /// Only a Retry resets this, so after the fifth failed round every later failed round opens
        /// the error box again.
        /// </summary>
        int mNumSaveFailures;

        public Game1()
        {
            mShouldSave = true;
            mNeedToChooseStorageLocation = true;
            mLastTimeSaveAttempted = TimeManager.CurrentTime;
            mNumSaveFailures = 0;
            graphics = new GraphicsDeviceManager(this);
        }

        protected override void Initialize()
        {
            FlatRedBallServices.InitializeFlatRedBall( this, graphics );
            // A ratio above 1.5 takes the wide layout, e.g. 1280/720 ≈ 1.78; 1024/768 ≈ 1.33 takes
            // the 960x720 layout.
            if( (float)FlatRedBallServices.GraphicsOptions.ResolutionWidth / (float)FlatRedBallServices.GraphicsOptions.ResolutionHeight > 1.5 )
            {
                SpriteManager.Camera.UsePixelCoordinates( true, 1280, 720 );
                SpriteManager.Camera.X -= 240.0f;
                SpriteManager.Camera.Y -= 60;
                // The two side panels sit at x -240 and 874; the left one is turned 180 degrees.
                var panel = SpriteManager.AddSprite("Content/Images/sidepanel", "Global", SpriteManager.TopLayer);
                StaticStuff.SetupFromPopCapPosition(panel, -240, -60);
                panel.RotationZ = MathHelper.Pi;
                var panel2 = SpriteManager.AddSprite("Content/Images/sidepanel", "Global", SpriteManager.TopLayer);
                StaticStuff.SetupFromPopCapPosition( panel2, 874, -60 );

                // Persistent sprites are kept when ScreenManager switches screens, so the panels
                // stay for the whole run.
                ScreenManager.PersistentSprites.Add( panel );
                ScreenManager.PersistentSprites.Add( panel2 );
            }
            else
            {
                SpriteManager.Camera.UsePixelCoordinates( true, 960, 720 );
                SpriteManager.Camera.X -= 80.0f;
                SpriteManager.Camera.Y -= 60;
            }

            StaticStuff.LoadFonts();
            MediaPlayer.IsMuted = false;
            
            GamerServicesDispatcher.WindowHandle = Window.Handle;
            GamerServicesDispatcher.Initialize(Services);
            // Every sign-in re-initializes the user data.
            SignedInGamer.SignedIn += HandleGamerSignIn;

            bool usePS3ControllerInput = false;
            if( usePS3ControllerInput ) {
                var keyboardButtonMap = new KeyboardButtonMap();
                keyboardButtonMap.A = Keys.A;
                keyboardButtonMap.Y = Keys.Y;
                keyboardButtonMap.DPadUp = Keys.Up;
                keyboardButtonMap.DPadDown = Keys.Down;
                keyboardButtonMap.DPadLeft = Keys.Left;
                keyboardButtonMap.DPadRight = Keys.Right;
                keyboardButtonMap.LeftShoulder = Keys.L;
                FlatRedBall.Input.InputManager.Xbox360GamePads[0].ButtonMap = keyboardButtonMap;
            }

            ScreenManager.Start( typeof( NorbeliaSplashScreen ).FullName );

        }

        void HandleGamerSignIn(object sender, SignedInEventArgs args) {
            StaticStuff.mUser.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            FlatRedBallServices.Update( gameTime );
            ScreenManager.Activity();

            GamerServicesDispatcher.Update();

            // If we need to choose the storage device, do that first; otherwise, if it's been more than 0.5 seconds since the last attempt to save, let's save
            if (mNeedToChooseStorageLocation && !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible) {
                // BeginShowStorageDeviceSelector throws GuideAlreadyVisibleException when another
                // guide UI is already showing. The flag then stays set, so the next frame tries
                // again.
                try {
                    StaticStuff.stateobj = "GetDevice for Player One";
                    Guide.BeginShowStorageDeviceSelector(StaticStuff.GetDevice, StaticStuff.stateobj);
                    mNeedToChooseStorageLocation = false;
                }
                catch (Microsoft.Xna.Framework.GamerServices.GuideAlreadyVisibleException) {
                }
            }
            else if (mShouldSave && !Guide.IsVisible && TimeManager.CurrentTime - mLastTimeSaveAttempted > 0.5) {
                // The time is stamped before saving, so a failed round also waits half a second
                // before the next try.
                mLastTimeSaveAttempted = TimeManager.CurrentTime;
                bool success = true;
                // The non-short-circuit &= still runs the score save when the user save fails.
                success &= StaticStuff.mUser.TryToSaveIfNeeded();
                success &= StaticStuff.theScores.TryToSaveIfNeeded();

                if (!success) {
                    mNumSaveFailures++;
                    // Greater than 4 means the box first appears on the fifth failed round.
                    if (mNumSaveFailures > 4) {
                        Guide.BeginShowMessageBox(StaticStuff.controllerIndex, "Storage Error", "Error while attempting to save or load data", new string[] { "Retry", "Continue Without Saving" }, 0, MessageBoxIcon.Error, ErrorBoxCallback, null);
                    }
                }
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            FlatRedBallServices.Draw();

            base.Draw(gameTime);
        }

        void ErrorBoxCallback(IAsyncResult result) {
            // The button index follows the array order, 0 for Retry and 1 for Continue Without
            // Saving; null means no button was chosen.
            int? l_result = Guide.EndShowMessageBox(result);
            if (l_result.HasValue) {
                switch (l_result.Value) {
                    // Retry makes the next Update open the device selector again and starts the
                    // failure count over.
                    case 0: mNeedToChooseStorageLocation = true; mNumSaveFailures = 0; break;
                    case 1: mShouldSave = false; break;
                }
            }
            else {
                // They dismissed the dialog without choosing an option
                mShouldSave = false;
            }
        }
    }
}
