/*
 * Plays the game's scripted story as a sequence of numbered phases, and defines a quad that draws
 * a shader fade between two textures. StoryScreen picks a starting phase in its constructor from
 * StaticStuff.currentTutorialPhase. Each frame, Activity either advances the phase by itself or
 * waits for the A button once CanContinue allows it. It advances by itself when the black overlay
 * has faded in or when a sound's duration has elapsed. AdvancePhase increments mCurrentPhase and
 * runs that phase's case, which swaps scenes, portraits and dialogue through ChangeScene,
 * ChangeSpeaker, ChangeText and HideText; each of these replaces the sprite or text held in a
 * shared field. The final phase of each sequence records the tutorial as complete, destroys the
 * screen and names the next screen, while FaderDrawableBatch builds a fixed clip-space rectangle
 * once and feeds its textures and fade amount to an effect on each Draw.
 */
using System.Linq;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace PrismaticXNA.Screens
{
    /// <summary>
    /// Runs one of two sequences: phases 1 to 31 form the intro and 33 to 36 the ending.
    /// mCurrentPhase only ever increases, so a single instance never crosses from one sequence into
    /// the other.
    /// </summary>
    public class StoryScreen : Screen
    {
        /// <summary>
        /// Wrap width for dialogue in the bottom box. LeftTextX goes with a portrait on the right
        /// at x 608, so text runs 67 to 577, short of that frame at x 600. RightTextX goes with a
        /// portrait on the left at x 42.
        /// </summary>
        private const int TextWidth = 510;
        private const int LeftTextX = 67;
        private const int RightTextX = 207;

        // MISC PIECES
        private int mCurrentPhase;
        /// <summary>
        /// Pulses only while CanContinue is true and is held fully transparent otherwise.
        /// </summary>
        private Sprite mContinueArrow;
        /// <summary>
        /// Full-screen quad on the top layer; fades to black are driven by its AlphaRate, and cuts
        /// back happen by zeroing Alpha and AlphaRate.
        /// </summary>
        private Sprite mBlackOverlay;

        // LAYERS
        private Layer mBackgroundLayer;
        private Layer mTextBgLayer;
        private Layer mTextLayer;
        private Layer mPortraitLayer;
        private Layer mFrameLayer;
        private Layer mTopLayer;

        // SOUND
        private SoundEffect mCurrentSound;

        // SCENE
        private Sprite mCurrentScene;  

        // TEXT
        private Text mCurrentText;
        /// <summary>
        /// One text box sprite reused by every phase; it starts at the top (y 10) for narration and
        /// moves to the bottom (y 488) in phase 7 or 33.
        /// </summary>
        private Sprite mTextBackground;
        /// <summary>
        /// Replaced rather than moved whenever the speaker changes. HideText removes it but leaves
        /// this reference in place.
        /// </summary>
        private Sprite mCurrentSpeaker;
        /// <summary>
        /// Created once in phase 7 or 33, then only moved or shown and hidden, so ChangeSpeaker and
        /// HideText need it to exist.
        /// </summary>
        private Sprite mPortraitBackground;
        private Sprite mPortraitFrame;
        /// <summary>
        /// While true, Activity widens the scene's texture coordinates each frame until the bottom
        /// coordinate reaches 1.
        /// </summary>
        private bool mZoomingOut;
        /// <summary>
        /// Direction of the continue arrow's pulse: false while brightening, true while dimming.
        /// </summary>
        private bool glowingReverse;
        /// <summary>
        /// Counts Activity calls since the last advance, not seconds; CanContinue needs at least
        /// 25.
        /// </summary>
        private int mPhaseTimer;

        /// <summary>
        /// Exists only from phase 17 to 18, as a copy of the previous scene that fades out over the
        /// new one.
        /// </summary>
        private Sprite mFadingScene;
        /// <summary>
        /// Absolute TimeManager.CurrentTime at which a sound-timed phase advances; set to the time
        /// the sound starts plus its duration.
        /// </summary>
        private double mTimeToContinue;
        


        // CONSTRUCTOR
        public StoryScreen() : base(contentManagerName: "", name: "StoryScreen")
        {
            // set up the layers
            mBackgroundLayer = SpriteManager.AddLayer();
            // Layers are created from bottom to top: scene, text box, text, portrait, frame,
            // overlay. The portrait background sits on the text layer so that it draws under the
            // speaker, and the frame draws over the speaker.
            mTextBgLayer = SpriteManager.AddLayer();
            mTextLayer = SpriteManager.AddLayer();
            mPortraitLayer = SpriteManager.AddLayer();
            mFrameLayer = SpriteManager.AddLayer();
            mTopLayer = SpriteManager.AddLayer();

            #region Tutorial
            // The intro starts at phase 0, which has no case of its own, so the first A press runs
            // case 1.
            if (StaticStuff.currentTutorialPhase == TutorialPhase.INTRO)
            {
                mCurrentPhase = 0;
                mCurrentScene = SpriteManager.AddSprite(textureFilename: "Content/Images/Scene-01", contentManagerName: ContentManagerName, layerToAddTo: mBackgroundLayer); 
                // ScaleX and ScaleY are half extents, so this is a 960 by 720 quad centred at
                // (400,300). It spans x from -80 to 880 and y from -60 to 660, the same offsets
                // ChangeScene passes to SetupFromPopCapPosition.
                mCurrentScene.ScaleX = 480;
                mCurrentScene.ScaleY = 360;
                mCurrentScene.X = 400;
                mCurrentScene.Y = 300;
                // Showing only U 0 to 0.5 and V 0 to 0.5, the top-left quarter of the image, makes
                // the scene look zoomed in; the zoom-out in Activity widens these back toward 1.
                mCurrentScene.BottomTextureCoordinate = .5f;
                mCurrentScene.RightTextureCoordinate = .5f;
                mCurrentSpeaker = null;
            }
            #endregion
            #region Ending
            else if (StaticStuff.currentTutorialPhase == TutorialPhase.ENDING)
            {
                // The ending starts at 32, which has no case, so the first advance runs case 33.
                mCurrentPhase = 32;
                mCurrentScene = SpriteManager.AddSprite(textureFilename: "Content/Images/Scene-07", contentManagerName: ContentManagerName, layerToAddTo: mBackgroundLayer);
                StaticStuff.SetupFromPopCapPosition(mCurrentScene, -80, -60);
                mCurrentSpeaker = null;
                StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
            }
            #endregion

            // set up the textbox
            mTextBackground = SpriteManager.AddSprite("Content/Images/TextBg", ContentManagerName, mTextBgLayer);
            // The box starts at the top for the opening narration and stays hidden until case 1 or
            // 33 shows it.
            StaticStuff.SetupFromPopCapPosition(mTextBackground, 50, 10);
            mTextBackground.Visible = false;
            
            // full screen overlay
            mBlackOverlay = SpriteManager.AddSprite((Texture2D)null, mTopLayer);
            mBlackOverlay.ScaleX = 480;
            mBlackOverlay.ScaleY = 360;
            mBlackOverlay.X = 400;
            mBlackOverlay.Y = 300;
            mBlackOverlay.Alpha = 0;

            mCurrentSound = null;
            mZoomingOut = false;
            glowingReverse = false;
            mPhaseTimer = 0;

            mContinueArrow = SpriteManager.AddSprite("Content/Images/Continue", ContentManagerName, mTopLayer);
            // This is the only sprite added to the screen's own mSprites list, and Destroy below
            // does not remove it directly.
            mSprites.Add(item: mContinueArrow);
            StaticStuff.SetupFromPopCapPosition(mContinueArrow, 712, 543);
            mContinueArrow.Alpha = 0;
        }

        /// <summary>
        /// Most sprite fields are created only in certain phases (mFadingScene in 17, the portrait
        /// parts in 7, 33 or later), so each is null-checked. The overlay always exists from the
        /// constructor, and base.Destroy runs after every layer is removed.
        /// </summary>
        public override void Destroy()
        {
            SpriteManager.RemoveSprite(mBlackOverlay);
            if (mCurrentScene != null) SpriteManager.RemoveSprite(mCurrentScene);
            if (mFadingScene != null) SpriteManager.RemoveSprite(mFadingScene);
            if (mCurrentSpeaker != null) SpriteManager.RemoveSprite(mCurrentSpeaker);
            if (mPortraitBackground != null) SpriteManager.RemoveSprite(mPortraitBackground);
            if (mPortraitFrame != null) SpriteManager.RemoveSprite(mPortraitFrame);
            if (mTextBackground != null) SpriteManager.RemoveSprite(mTextBackground);
            // mCurrentText may already have been removed by HideText or ChangeText, because those
            // leave the reference set.
            if (mCurrentText != null) TextManager.RemoveText(mCurrentText);
            SpriteManager.RemoveLayer(mBackgroundLayer);
            SpriteManager.RemoveLayer(mTextBgLayer);
            SpriteManager.RemoveLayer(mTextLayer);
            SpriteManager.RemoveLayer(mPortraitLayer);
            SpriteManager.RemoveLayer(mFrameLayer);
            SpriteManager.RemoveLayer(mTopLayer);

            base.Destroy();
        }

        /// <summary>
        /// Order per frame: tick the phase timer, apply any zoom, check the automatic advances
        /// (which return at once so the new phase is not also fed input this frame), adjust the
        /// phase 17 volume, then pulse the arrow and read input.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
        {
            mPhaseTimer++;

            // if zooming out, scale down the scene
            if (mZoomingOut && mCurrentScene.BottomTextureCoordinate < 1)
            {
                // The bottom coordinate grows by 1/16 per second, so zooming from 0.5 to 1 takes
                // about 8 seconds whatever the frame rate.
                mCurrentScene.BottomTextureCoordinate += TimeManager.SecondDifference / 16;
                // Scene-01 starts at Left 0, so only the right edge grows, at the bottom's rate,
                // keeping the top-left corner fixed. Scene-03 starts at 0.25 to 0.75, so each side
                // moves at half that rate. It widens symmetrically and reaches 0 to 1 over the
                // same 8 seconds (0.25 - 8/32 = 0).
                if (mCurrentScene.LeftTextureCoordinate == 0) mCurrentScene.RightTextureCoordinate += TimeManager.SecondDifference / 16;
                else
                {
                    mCurrentScene.LeftTextureCoordinate -= TimeManager.SecondDifference / 32;
                    mCurrentScene.RightTextureCoordinate += TimeManager.SecondDifference / 32;
                }

            }

            // events triggered when screen is fully black
            if (mCurrentPhase == 5 && mBlackOverlay.Alpha >= 1)
            {
                // Phase 5 sets AlphaRate to 0.4, so the overlay goes from 0 to 1 in about 2.5
                // seconds before this fires.
                AdvancePhase();
                return;
            }

            // events triggered when sound has finished playing
            if (mCurrentPhase == 6 || mCurrentPhase == 10 || mCurrentPhase == 27
                || mCurrentPhase == 30)
            {
                // The phases listed are the ones that start a sound and set mTimeToContinue, so
                // each lasts exactly that sound's length.
                if (TimeManager.CurrentTime > mTimeToContinue)
                {
                    AdvancePhase();
                    return;
                }
            }

            if (mCurrentPhase == 17)
            {
                // Ties the music level to the fading copy of Scene-04-A. With AlphaRate -0.8 its
                // alpha falls from 1 to 0 in about 1.25 seconds, taking the volume down with it;
                // case 18 restores the full volume.
                MediaPlayer.Volume = StaticStuff.MusicVolume * mFadingScene.Alpha;
            }

            // check for input at the end of each block
            if (CanContinue())
            {
                // Brightens at 2 per second up to 1 (0.5 seconds from 0), then dims to 0.2 (0.4
                // seconds) and repeats, so it never fully vanishes while input is accepted.
                if (!glowingReverse)
                {
                    mContinueArrow.Alpha += TimeManager.SecondDifference * 2;
                    if (mContinueArrow.Alpha >= 1)
                    {
                        mContinueArrow.Alpha = 1;
                        glowingReverse = true;
                    }
                }
                else
                {
                    mContinueArrow.Alpha -= TimeManager.SecondDifference * 2;
                    if (mContinueArrow.Alpha <= .2f) glowingReverse = false;
                }

                CheckForInput();
            }
            else
            {
                // Resetting here makes the arrow fade in from 0 each time a phase becomes ready to
                // continue.
                mContinueArrow.Alpha = 0;
                glowingReverse = false;
            }

        }

        private void CheckForInput()
        {
            // ButtonPushed reports a new press, so holding A does not chain advances, and the
            // 25-call gap in CanContinue separates presses. The pad is chosen by
            // StaticStuff.controllerIndex.
            if (CanContinue() && InputManager.Xbox360GamePads[(int)StaticStuff.controllerIndex].ButtonPushed(Xbox360GamePad.Button.A))
            {
                AdvancePhase();
            }
        }

        /// <summary>
        /// The increment happens before the switch, so each case sets up the phase it is entering.
        /// Phases with no case (0, 32 and anything after 36) only reset the timer.
        /// </summary>
        private void AdvancePhase()
        {
            mCurrentPhase++;
            mPhaseTimer = 0;
            switch (mCurrentPhase)
            {
                case 1:
                    // open text box
                    mTextBackground.Visible = true;
                    // Narration sits in the top box and wraps at 640, wider than the bottom box's
                    // TextWidth.
                    mCurrentText = TextManager.AddText(displayText: "My name is Aurora.  It has been 13 years since I was awoken from my magical slumber by true love's kiss.\n" +
                                                                    "Now I'm living happily ever after.",
                                                          font: StaticStuff.mMediumFont);
                    TextManager.AddToLayer(mCurrentText, mTextLayer);
                    StaticStuff.ConvertFromPopCapPosition(mCurrentText, 70, 10, colorOperation: ColorOperation.ColorTextureAlpha);
                    mCurrentText.InsertNewLines(640);

                    break;

                case 2:
                    // zoom out slightly
                    mZoomingOut = true;
                    // mZoomingOut stays set across cases 2 to 4, so the zoom keeps running while
                    // the narration changes.
                    ChangeText("Most of the time.  Today was a very long day.  My husband is currently negotiating a trade agreement with King Arthur.  He has been away for nearly three weeks.", 70, 10, 640);
                    break;

                case 3:
                    mZoomingOut = true;
                    ChangeText("Prince William has been terrorizing his sister, and Prince Geoffrey has been ill for the last two days.  He screamed through most of last night and all of today.", 70, 10, 640);
                    break;

                case 4:
                    mZoomingOut = true;
                    ChangeText("Ah well, the sun will come out tomorrow.", 70, 10, 640);
                    break;

                case 5:
                    // hide the text and fade to black
                    mTextBackground.Visible = false;
                    // The text is removed but mCurrentText keeps the reference, which case 7
                    // overwrites.
                    TextManager.RemoveText(mCurrentText);
                    mZoomingOut = false;

                    // Starts the fade to black; Activity advances out of phase 5 once Alpha
                    // reaches 1.
                    mBlackOverlay.AlphaRate = .4f;
                    break;

                case 6:
                    // play sound
                    mCurrentSound = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/storyBedroomDoor", ContentManagerName);
                    // The advance is timed by the sound's length; this phase is excluded from
                    // CanContinue, so A cannot skip it.
                    mTimeToContinue = TimeManager.CurrentTime + mCurrentSound.Duration.TotalSeconds;
                    mCurrentSound.Play();
                    break;

                case 7:
                    // finish fading from black
                    mBlackOverlay.Alpha = 0;
                    mBlackOverlay.AlphaRate = 0;
                    ChangeScene("Content/Images/Scene-02");
                    // Moves the reused text box from the top to the bottom dialogue position.
                    StaticStuff.PositionFromPopCapPosition(mTextBackground, 50, 488);
                    mTextBackground.Visible = true;
                    mPortraitBackground = SpriteManager.AddSprite("Content/Images/PortraitBg", ContentManagerName, mTextLayer);
                    StaticStuff.SetupFromPopCapPosition(mPortraitBackground, 42, 432);
                    mCurrentSpeaker = SpriteManager.AddSprite("Content/Images/RobertPortrait", ContentManagerName, mPortraitLayer);
                    StaticStuff.SetupFromPopCapPosition(mCurrentSpeaker, 42, 432);
                    mPortraitFrame = SpriteManager.AddSprite("Content/Images/PortraitFrame", ContentManagerName, mFrameLayer);
                    StaticStuff.SetupFromPopCapPosition(mPortraitFrame, 34, 424);
                    mCurrentText = TextManager.AddText(displayText: "Your Highness!  Please come quickly!",
                                                           font: StaticStuff.mMediumFont);
                    TextManager.AddToLayer(mCurrentText, mTextLayer);
                    // Robert's portrait is at x 42 on the left, so his line starts at RightTextX
                    // to its right.
                    StaticStuff.ConvertFromPopCapPosition(mCurrentText, RightTextX, 488, colorOperation: ColorOperation.ColorTextureAlpha);
                    mCurrentText.InsertNewLines(TextWidth);
                    break;

                case 8:
                    // Moving the portrait to 608 on the right puts the text at LeftTextX; this
                    // pairing repeats in every later dialogue case.
                    ChangeSpeaker("Content/Images/AuroraPortrait", 608);
                    ChangeText(newText: "What's going on, Robert?  Why are you waking me in the middle of the night?", x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 9:
                    ChangeSpeaker("Content/Images/RobertPortrait", 42);
                    ChangeText(newText: "That's just it, Your Majesty!  It is not the middle of the night!  Come look at the clock!", x: RightTextX, y: 488, width: TextWidth);
                    break;

                case 10:
                    // load a footstep sound, fade to black, wait for sound to end
                    HideText();
                    mZoomingOut = false;
                    // The fade and the footstep sound start together; the advance follows the
                    // sound's end, not the overlay.
                    mBlackOverlay.AlphaRate = .4f;
                    mCurrentSound = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/storyDualFootsteps", ContentManagerName);
                    mTimeToContinue = TimeManager.CurrentTime + mCurrentSound.Duration.TotalSeconds;
                    mCurrentSound.Play();
                    break;

                case 11:
                    mBlackOverlay.Alpha = 0;
                    mBlackOverlay.AlphaRate = 0;
                    // Scene-03 is built by hand instead of through ChangeScene because it needs
                    // the zoomed-in coordinates below.
                    SpriteManager.RemoveSprite(mCurrentScene);
                    mCurrentScene = SpriteManager.AddSprite("Content/Images/Scene-03", ContentManagerName, mBackgroundLayer);
                    mCurrentScene.ScaleX = 480;
                    mCurrentScene.ScaleY = 360;
                    mCurrentScene.X = 400;
                    mCurrentScene.Y = 300;
                    mCurrentScene.BottomTextureCoordinate = .5f;
                    // Centred half-width view (U 0.25 to 0.75), which the zoom widens
                    // symmetrically.
                    mCurrentScene.LeftTextureCoordinate = .25f;
                    mCurrentScene.RightTextureCoordinate = .75f;
                    mZoomingOut = true;
                    mCurrentSound = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/storyClock", ContentManagerName);
                    mTimeToContinue = TimeManager.CurrentTime + mCurrentSound.Duration.TotalSeconds;
                    mCurrentSound.Play();
                    break;

                case 12:
                    // Restores the parts HideText hid. The speaker was removed there, so a new one
                    // is added here instead of calling ChangeSpeaker.
                    mTextBackground.Visible = true;
                    mPortraitBackground.Visible = true;
                    mPortraitFrame.Visible = true;
                    StaticStuff.PositionFromPopCapPosition(mPortraitBackground, 608, 432);
                    StaticStuff.PositionFromPopCapPosition(mPortraitFrame, 600, 424);
                    mCurrentSpeaker = SpriteManager.AddSprite("Content/Images/AuroraPortrait", ContentManagerName, mPortraitLayer);
                    StaticStuff.SetupFromPopCapPosition(mCurrentSpeaker, 608, 432);
                    ChangeText(newText: "Can this be true?  The clock shows that it should be well past dawn, and yet the sun has not risen?  Surely the clock is broken.",
                               x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 13:
                    ChangeSpeaker("Content/Images/SinistraSilhouettePortrait", 42);
                    ChangeText(newText: "The clock is not broken, my dear little Aurora.",
                               x: RightTextX, y: 488, width: TextWidth);
                    break;

                case 14:
                    // Stops the zoom before ChangeScene swaps in a full-view scene sprite.
                    mZoomingOut = false;
                    ChangeScene("Content/Images/Scene-04-A");
                    ChangeSpeaker("Content/Images/AuroraPortrait", 42);
                    ChangeText("Sinistra!", RightTextX, 488, TextWidth);
                    StaticStuff.PlayMusic("Content/Music/sinistra", ContentManagerName, true);
                    break;

                case 15:
                    ChangeSpeaker("Content/Images/SinistraPortrait", 608);
                    ChangeText(newText: "My long-awaited vengeance is upon you!  Now you shall pay for my sister's death!",
                                   x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 16:
                    ChangeText(newText: "You, your castle, and all your people will be trapped in eternal darkness!  And your precious husband will never be able to return!",
                                   x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 17:
                    // Scene-04-B becomes the current scene, and a copy of Scene-04-A is laid over
                    // it at the same offsets and faded out at 0.8 per second, giving a crossfade.
                    ChangeScene("Content/Images/Scene-04-B");
                    mFadingScene = SpriteManager.AddSprite("Content/Images/Scene-04-A", ContentManagerName, mBackgroundLayer);
                    StaticStuff.SetupFromPopCapPosition(mFadingScene, -80, -60);
                    mFadingScene.AlphaRate = -.8f;

                    ChangeText("Ah ha ha ha ha!",
                                   x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 18:
                    // Removes the fading copy. The volume is then set explicitly because phase 17
                    // left it scaled by that copy's alpha.
                    SpriteManager.RemoveSprite(mFadingScene);
                    ChangeSpeaker("Content/Images/AuroraPortrait", 42);
                    ChangeText("How could this have happened, Robert?", RightTextX, 488, TextWidth);
                    StaticStuff.PlayMusic("Content/Music/menu dark", ContentManagerName, true);
                    MediaPlayer.Volume = StaticStuff.MusicVolume;
                    break;

                case 19:
                    ChangeSpeaker("Content/Images/RobertPortrait", 608);
                    ChangeText("I don't know, Your Majesty.  But take a look at this.",
                                   x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 20:
                    ChangeScene("Content/Images/Scene-05");
                    // Hides the dialogue so the new scene is shown alone until case 21.
                    HideText();
                    break;

                case 21:
                    mTextBackground.Visible = true;
                    mPortraitBackground.Visible = true;
                    // A fresh speaker sprite is needed because HideText in case 20 removed the
                    // previous one.
                    mCurrentSpeaker = SpriteManager.AddSprite("Content/Images/RobertPortrait", ContentManagerName, mPortraitLayer);
                    StaticStuff.SetupFromPopCapPosition(mCurrentSpeaker, 42, 432);
                    mPortraitFrame.Visible = true;
                    StaticStuff.PositionFromPopCapPosition(mPortraitBackground, 42, 432);
                    StaticStuff.PositionFromPopCapPosition(mPortraitFrame, 34, 424);
                    ChangeText(newText: "We have found these scattered all over the castle.",
                               x: RightTextX, y: 488, width: TextWidth);
                    break;

                case 22:
                    ChangeSpeaker("Content/Images/AuroraPortrait", 608);
                    ChangeText(newText: "These dark orbs must be part of Sinistra's curse.  If we can destroy them, perhaps we can break her spell.",
                               x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 23:
                    ChangeSpeaker("Content/Images/RobertPortrait", 42);
                    ChangeText(newText: "We have been unable to move them or break them, Your Majesty.",
                               x: RightTextX, y: 488, width: TextWidth);
                    break;

                case 24:
                    ChangeSpeaker("Content/Images/AuroraPortrait", 608);
                    ChangeText(newText: "I think I know of something that will help us.  On our wedding day, the good fairies gave us a most precious gift.",
                               x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 25:
                    ChangeText(newText: "A portable, magical window that opens to the fairy kingdom of Elysia.  They said it could bring light to even the darkest night.",
                               x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 26:
                    ChangeText(newText: "Thankfully, I believe that Sinistra does not know of it.  Come with me to the cellar, Robert.",
                               x: LeftTextX, y: 488, width: TextWidth);
                    break;

                case 27:
                    // fade to black, wait for sound to end
                    HideText();
                    // Same pattern as case 10: fade to black while the cellar door sound plays,
                    // then advance when it ends.
                    mBlackOverlay.AlphaRate = .4f;
                    mCurrentSound = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/storyCellarDoor", ContentManagerName);
                    mTimeToContinue = TimeManager.CurrentTime + mCurrentSound.Duration.TotalSeconds;
                    mCurrentSound.Play();
                    break;

                case 28:
                    // Cuts back from black to the cellar scene with no dialogue until case 29.
                    mBlackOverlay.Alpha = 0;
                    mBlackOverlay.AlphaRate = 0;
                    ChangeScene("Content/Images/Scene-06");
                    break;

                case 29:
                    mTextBackground.Visible = true;
                    mPortraitBackground.Visible = true;
                    StaticStuff.PositionFromPopCapPosition(mPortraitBackground, 42, 432);
                    StaticStuff.PositionFromPopCapPosition(mPortraitFrame, 34, 424);
                    // Added directly rather than through ChangeSpeaker, since HideText in case 27
                    // already removed the old speaker.
                    mCurrentSpeaker = SpriteManager.AddSprite("Content/Images/AuroraPortrait", ContentManagerName, mPortraitLayer);
                    StaticStuff.SetupFromPopCapPosition(mCurrentSpeaker, 42, 432);
                    mPortraitFrame.Visible = true;
                    ChangeText(newText: "Thank goodness!  It's still here.",
                               x: RightTextX, y: 488, width: TextWidth);
                    break;

                case 30:
                    // play heavy footsteps, fade to black, go to tutorial board
                    HideText();
                    // The last timed phase; when the sound ends Activity moves to 31, which leaves
                    // the screen.
                    mBlackOverlay.AlphaRate = .4f;
                    mCurrentSound = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/storyHeavySteps", ContentManagerName);
                    mTimeToContinue = TimeManager.CurrentTime + mCurrentSound.Duration.TotalSeconds;
                    mCurrentSound.Play();
                    break;

                case 31:
                    // Records the intro as done and sets the global state for the first puzzle
                    // (puzzle 101, one player) before switching to Board.
                    StaticStuff.mUser.CompleteTutorial(TutorialPhase.INTRO);
                    StaticStuff.currentGameMode = GameMode.PUZZLE;
                    StaticStuff.puzzle = 101;
                    StaticStuff.numPlayers = 1;
                    this.IsActivityFinished = true;
                    this.Destroy();
                    this.NextScreen = typeof(Board).FullName;
                    break;
                case 33:
                    // The ending's first dialogue phase; it builds the text box, portrait parts
                    // and text the way case 7 does, with the text at x 210 and no scene change.
                    StaticStuff.PositionFromPopCapPosition(mTextBackground, 50, 488);
                    mTextBackground.Visible = true;
                    mPortraitBackground = SpriteManager.AddSprite("Content/Images/PortraitBg", ContentManagerName, mTextLayer);
                    StaticStuff.SetupFromPopCapPosition(mPortraitBackground, 42, 432);
                    mCurrentSpeaker = SpriteManager.AddSprite("Content/Images/RobertPortrait", ContentManagerName, mPortraitLayer);
                    StaticStuff.SetupFromPopCapPosition(mCurrentSpeaker, 42, 432);
                    mPortraitFrame = SpriteManager.AddSprite("Content/Images/PortraitFrame", ContentManagerName, mFrameLayer);
                    StaticStuff.SetupFromPopCapPosition(mPortraitFrame, 34, 424);
                    mCurrentText = TextManager.AddText(displayText: "By the way, if you're not too busy living happily ever after, you can still play all the bonus modes.", 
                                                       font: StaticStuff.mMediumFont);
                    TextManager.AddToLayer(mCurrentText, mTextLayer);
                    // The ending places its text at x 210 rather than RightTextX, with the
                    // portrait fixed at x 42.
                    StaticStuff.ConvertFromPopCapPosition(mCurrentText, 210, 488, colorOperation: ColorOperation.ColorTextureAlpha);
                    mCurrentText.InsertNewLines(TextWidth);
                    break;
                case 34:
                    ChangeText(newText: "The first three are now extended bonus modes, in which you'll try to light as many rooms as you can.",
                               x: 210, y: 488, width: TextWidth);
                    break;
                case 35:
                    ChangeText(newText: "I'll track your high scores in the Trophy Room.  Try to beat all your high scores!",
                               x: 210, y: 488, width: TextWidth);
                    break;
                case 36:
                    // Marks the ending as done and returns to the main menu.
                    StaticStuff.mUser.CompleteTutorial(TutorialPhase.ENDING);
                    this.Destroy();
                    this.IsActivityFinished = true;
                    this.NextScreen = typeof(MainMenuScreen).FullName;
                    break;
            }
        }

        /// <summary>
        /// Removes the current scene sprite and adds the new one at the full-screen offsets, so any
        /// zoomed texture coordinates are dropped.
        /// </summary>
        private void ChangeScene(string filename)
        {
            SpriteManager.RemoveSprite(mCurrentScene);
            mCurrentScene = SpriteManager.AddSprite(filename, ContentManagerName, mBackgroundLayer);
            StaticStuff.SetupFromPopCapPosition(mCurrentScene, -80, -60);
        }

        /// <summary>
        /// x is the portrait's left edge; the frame sits 8 units left and up of it (x - 8, y 424),
        /// so x 608 puts the frame at 600. The portrait background and frame must already exist;
        /// only the speaker sprite is recreated.
        /// </summary>
        private void ChangeSpeaker(string filename, int x)
        {
            StaticStuff.PositionFromPopCapPosition(mPortraitBackground, x, 432);
            StaticStuff.PositionFromPopCapPosition(mPortraitFrame, x - 8, 424);
            SpriteManager.RemoveSprite(mCurrentSpeaker);
            mCurrentSpeaker = SpriteManager.AddSprite(filename, ContentManagerName, mPortraitLayer);
            StaticStuff.SetupFromPopCapPosition(mCurrentSpeaker, x, 432);
        }

        /// <summary>
        /// Replaces rather than edits the text: removes the old object, creates a new one in the
        /// medium font, places it on the text layer, positions it, then wraps it to width.
        /// </summary>
        private void ChangeText(string newText, int x, int y, int width)
        {
            TextManager.RemoveText(mCurrentText);
            mCurrentText = TextManager.AddText(displayText: newText, font: StaticStuff.mMediumFont);
            TextManager.AddToLayer(mCurrentText, mTextLayer);
            StaticStuff.ConvertFromPopCapPosition(mCurrentText, x, y, colorOperation: ColorOperation.ColorTextureAlpha);
            mCurrentText.InsertNewLines(width);
        }

        /// <summary>
        /// The box, portrait background and frame are only hidden for reuse, while the speaker and
        /// text are removed. Their fields still reference the removed objects until a later phase
        /// replaces them.
        /// </summary>
        private void HideText()
        {
            mTextBackground.Visible = false;
            mPortraitBackground.Visible = false;
            SpriteManager.RemoveSprite(mCurrentSpeaker);
            mPortraitFrame.Visible = false;
            TextManager.RemoveText(mCurrentText);
        }
        /// <summary>
        /// Input is refused for the first 25 Activity calls of every phase. It is also always
        /// refused in the fade and sound phases, which Activity advances by itself.
        /// </summary>
        private bool CanContinue()
        {
            if (mPhaseTimer < 25) return false;
            switch (mCurrentPhase)
            {
                case 5:
                case 6:
                case 10:
                case 27:
                case 30:
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Draws one screen-space quad through a fade shader that blends two textures under a mask. The
    /// amount is set by SetFadeValue, and UpdateEveryFrame is false.
    /// </summary>
    public class FaderDrawableBatch : PositionedObject, IDrawableBatch
    {
        /// <summary>
        /// Loaded with FlatRedBallServices' default content manager, as are the three textures
        /// below.
        /// </summary>
        private Effect mEffect;
        private VertexDeclaration mVertexDeclaration;
        private VertexPositionTexture[] mVertices;
        private short[] mIndices;
        /// <summary>
        /// Value handed to the shader's FadeValue parameter; it is 0 until SetFadeValue is called.
        /// </summary>
        private float mFadeValue;
        private Texture2D mTexture0;
        private Texture2D mTexture1;
        private Texture2D mAnimMask;

        public bool UpdateEveryFrame
        {
            get { return false; }
        }

        #region Methods

        /// <summary>
        /// The rectangle is computed once from the camera at construction time, so later camera
        /// moves or resizes do not move the quad.
        /// </summary>
        public FaderDrawableBatch()
        {
            mEffect = FlatRedBallServices.Load<Effect>(@"Content/Shaders/ElsavexFader");

            mVertexDeclaration = VertexPositionTexture.VertexDeclaration;

            mFadeValue = 0;
            mTexture0 = FlatRedBallServices.Load<Texture2D>(@"Content/Images/winAnimation0");
            mTexture1 = FlatRedBallServices.Load<Texture2D>(@"Content/Images/winAnimation1");
            mAnimMask = FlatRedBallServices.Load<Texture2D>(@"Content/Images/winAnimationAnimMask");

            // Converts a 445 by 550 pixel box, offset 20 right and 50 down, into fractions of the
            // view. With an 800 by 600 view centred at (400,300), left = 20/800 = 0.025 and right
            // = 465/800 = 0.58125.
            float left = 20 + SpriteManager.Camera.OrthogonalWidth / 2 - SpriteManager.Camera.X;
            float top = 50 + SpriteManager.Camera.OrthogonalHeight / 2 - SpriteManager.Camera.Y;
            float right = left + 445;
            float bottom = top + 550;

            const float MaxCoord = 1;

            left /= SpriteManager.Camera.OrthogonalWidth;
            right /= SpriteManager.Camera.OrthogonalWidth;
            top /= SpriteManager.Camera.OrthogonalHeight;
            bottom /= SpriteManager.Camera.OrthogonalHeight;

            // have to doubel-convert to fit within -1 to 1
            left *= 2;
            // Continuing the example: left becomes 0.025 × 2 - 1 = -0.95 and right becomes 0.58125
            // × 2 - 1 = 0.1625.
            left -= 1;
            right *= 2;
            right -= 1;

            // Clip-space y runs up, so offsets from the top are flipped.
            top *= -2;
            // Continuing the example: top = 50/600 × -2 + 1 ≈ 0.833 and bottom = 600/600 × -2 + 1
            // = -1, so the quad reaches the bottom edge of the screen.
            top += 1;
            bottom *= -2;
            bottom += 1;


            mVertices = new VertexPositionTexture[4];
            // The vertices are given directly in clip space, so no world, view or projection
            // transform is applied. Texture V runs from 0 at top to 1 at bottom.
            mVertices[0] = new VertexPositionTexture(new Vector3(left, top, 0), new Vector2(0, 0)); // Top-left
            mVertices[1] = new VertexPositionTexture(new Vector3(left, bottom, 0), new Vector2(0, MaxCoord)); // Bottom-left
            mVertices[2] = new VertexPositionTexture(new Vector3(right, bottom, 0), new Vector2(MaxCoord, MaxCoord)); // Bottom-right
            mVertices[3] = new VertexPositionTexture(new Vector3(right, top, 0), new Vector2(MaxCoord, 0)); // Top-right

            // Two triangles that share the 0–2 diagonal: top-left, bottom-left, bottom-right, then
            // top-left, bottom-right, top-right.
            mIndices = new short[] { 0, 1, 2, 0, 2, 3 };
        }

        public void Draw(FlatRedBall.Camera camera)
        {
            // Culling is turned off so the quad draws whichever way its winding faces.
            FlatRedBallServices.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // All four parameters are set on every Draw, so a new value from SetFadeValue shows on
            // the next frame.
            mEffect.Parameters["FadeValue"].SetValue(mFadeValue);
            mEffect.Parameters["Texture0"].SetValue(mTexture0);
            mEffect.Parameters["Texture1"].SetValue(mTexture1);
            mEffect.Parameters["AnimMask"].SetValue(mAnimMask);

            foreach (EffectPass currentPass in mEffect.CurrentTechnique.Passes)
            {

                currentPass.Apply();

                // The primitive count is 6 indices / 3 = 2 triangles, drawn once per pass of the
                // current technique.
                FlatRedBallServices.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionTexture>(
                    PrimitiveType.TriangleList, mVertices, 0, mVertices.Length,
                    mIndices, 0, mIndices.Length / 3, mVertexDeclaration);
            }
        }

        public void Update()
        {
        }

        public void Destroy()
        { }

        /// <summary>
        /// Stores the amount narrowed to float; nothing is drawn until the next Draw call.
        /// </summary>
        internal void SetFadeValue(double t)
        {
            mFadeValue = (float)t;
        }

        #endregion
    }
}
