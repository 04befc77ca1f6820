/*
 * Shows an options dialog on its own sprite layer with three rows, a music-volume slider, a
 * guide-beam checkbox and a Done button, which the player walks through with up and down on the
 * pad. Edits are kept on the screen, in mMusicSliderPosition and in the checkbox's frame, until A
 * on Done writes them to StaticStuff; B leaves without writing anything. Each move of
 * selectedOption is bracketed by DeselectCurrentOption and SelectCurrentOption, which restyle the
 * row being left and the row being entered. Every sprite and text is also added to mLayer, which
 * Destroy removes before the base cleanup.
 */
using System.Security.Permissions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FlatRedBall;
using FlatRedBall.Math;
using FlatRedBall.Graphics;
using FlatRedBall.Input;

namespace PrismaticXNA.Screens
{
    // Must be at least internal due to Screen instantiation by string name
    internal class OptionsScreen : Screen
    {
        // declare class level variables here :

        // Selected menu option
        enum SelectionOption
        {
            /// <summary>
            /// Activity moves the selection with ++ and --, so the order here is the on-screen
            /// order from top to bottom, and MusicVolume and DoneButton are the two ends it is
            /// clamped to.
            /// </summary>
            MusicVolume,
            GuideBeam,
            DoneButton
        };
        SelectionOption selectedOption;

        // Sprites
        Sprite mMusicVolumeBar;
        Sprite mMusicVolumeSlider;
        Sprite mSfxVolumeSlider;
        Sprite mGuideBeamCheckbox;

        // Texts
        Text mMusicText;
        Text mGuideText;
        Text mDoneText;
        /// <summary>
        /// Kept in 0 to 1 and mapped linearly onto the slider bar; it is written to
        /// StaticStuff.MusicVolume only on Done.
        /// </summary>
        float mMusicSliderPosition;

        /// <summary>
        /// Rows sit at YOffset + n × YSpacing, so the music label is at 161, the bar at 224, the
        /// guide beam at 287 and Done at 350.
        /// </summary>
        static int XOffset = 100;
        static int YOffset = 161;
        static int YSpacing = 63;

        /// <summary>
        /// Every sprite and text on this screen is added to this layer.
        /// </summary>
        Layer mLayer;
        /// <summary>
        /// OptionsScreen class constructor :
        /// Create all object that are necessary for the 
        /// OptionsScreen Activity to take place
        /// </summary>
        public OptionsScreen()
            : base("", "OptionsScreen")
        {
            // The layer is created before anything else so that each element can be added to it as
            // soon as it exists.
            mLayer = SpriteManager.AddLayer();

            // The slider starts from the volume now in use, so leaving with B leaves it unchanged.
            mMusicSliderPosition = StaticStuff.MusicVolume;

            // No SelectCurrentOption call is made at start, so the music label below is created
            // directly in the selected style, with the gold font and Modulate.
            selectedOption = SelectionOption.MusicVolume;

            // Background
            Sprite dialog = SpriteManager.AddSprite("Content/images/dialog", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(dialog, 20, 30);
            mSprites.Add(dialog);
            SpriteManager.AddToLayer(dialog, mLayer);

            // Header text
            Text headerText = TextManager.AddText("Options", StaticStuff.mBigFont);
            StaticStuff.ConvertFromPopCapPosition(headerText, (int)dialog.X, 62, ColorOperation.ColorTextureAlpha);
            headerText.HorizontalAlignment = HorizontalAlignment.Center;
            mTexts.Add(headerText);
            TextManager.AddToLayer(headerText, mLayer);

            // Music Volume --> Text, bar and slider
            mMusicText = TextManager.AddText("Music Volume:", StaticStuff.mGoldSmallFont);
            // Modulate together with the gold font is the selected look that SelectCurrentOption
            // also applies.
            StaticStuff.ConvertFromPopCapPosition(mMusicText, 20 + XOffset, YOffset, ColorOperation.Modulate);
            mTexts.Add(mMusicText);
            TextManager.AddToLayer(mMusicText, mLayer);
            mMusicVolumeBar = SpriteManager.AddSprite("Content/Images/slider", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mMusicVolumeBar, XOffset, YOffset + YSpacing);
            // The bar is centred on the dialog; because FlatRedBall's ScaleX is half the width,
            // setting it to the dialog's ScaleX minus XOffset leaves the bar 100 units short of
            // the dialog at each end.
            mMusicVolumeBar.X = dialog.X;
            mMusicVolumeBar.ScaleX = dialog.ScaleX - XOffset;
            mSprites.Add(mMusicVolumeBar);
            SpriteManager.AddToLayer(mMusicVolumeBar, mLayer);
            mMusicVolumeSlider = SpriteManager.AddSprite("Content/Images/slider_thumb", ContentManagerName);
            // Scales are half-extents, so halving the texture size makes the thumb as large as its
            // texture.
            mMusicVolumeSlider.ScaleX = mMusicVolumeSlider.Texture.Width / 2.0f;
            mMusicVolumeSlider.ScaleY = mMusicVolumeSlider.Texture.Height / 2.0f;
            // X = bar centre + half-width × (2p − 1): p = 0 gives the left end, 0.5 the centre and
            // 1 the right end; with half-width 200 and p = 0.25, the thumb sits 100 left of
            // centre.
            mMusicVolumeSlider.X = mMusicVolumeBar.X + mMusicVolumeBar.ScaleX * (2.0f * mMusicSliderPosition - 1.0f);
            // The thumb is placed directly in world units from the bar, not through the PopCap
            // conversion.
            mMusicVolumeSlider.Y = mMusicVolumeBar.Y;
            mSprites.Add(mMusicVolumeSlider);
            SpriteManager.AddToLayer(mMusicVolumeSlider, mLayer);

            
            // Guide Beam --> Text and checkbox
            mGuideText = TextManager.AddText("Guide Beam:", StaticStuff.mSmallFont);
            StaticStuff.ConvertFromPopCapPosition(mGuideText, 20 + XOffset, YOffset + 2*YSpacing, ColorOperation.ColorTextureAlpha);
            mTexts.Add(mGuideText);
            TextManager.AddToLayer(mGuideText, mLayer);
            // A two-frame chain with Animate off, so the frame changes only when code sets
            // CurrentFrameIndex.
            mGuideBeamCheckbox = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain("Content/Images/checkbox", 2, 1, ContentManagerName));
            StaticStuff.SetupFromPopCapPosition(mGuideBeamCheckbox, XOffset + 155, YOffset + 2 * YSpacing, 2);
            mGuideBeamCheckbox.Animate = false;
            // The checkbox starts from the stored setting; the frame later decides what Done
            // saves.
            if (StaticStuff.mUser.ShouldShowGuideBeam())
            {
                mGuideBeamCheckbox.CurrentFrameIndex = 1; // 0 = unchecked, 1 = checked
            }
            mSprites.Add(mGuideBeamCheckbox);
            SpriteManager.AddToLayer(mGuideBeamCheckbox, mLayer);

            Sprite doneButton = SpriteManager.AddSprite("Content/Images/dialog_btn", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(doneButton, 0, YOffset + 3 * YSpacing);
            // Only X is overwritten to centre the button on the dialog, and Y still comes from the
            // row layout.
            doneButton.X = dialog.X; // Center it
            mSprites.Add(doneButton);
            SpriteManager.AddToLayer(doneButton, mLayer);
            mDoneText = TextManager.AddText("Done", StaticStuff.mSmallFont);
            StaticStuff.ConvertFromPopCapPosition(mDoneText, XOffset, YOffset + 3 * YSpacing, ColorOperation.ColorTextureAlpha);
            mDoneText.X = doneButton.X; // Center text
            mDoneText.HorizontalAlignment = HorizontalAlignment.Center;
            mDoneText.Y = doneButton.Y - 2.0f; // Centers to whole button including highlight, not just base button; this looks better.
            mDoneText.VerticalAlignment = VerticalAlignment.Center;
            mTexts.Add(mDoneText);
            TextManager.AddToLayer(mDoneText, mLayer);
        }

        /// <summary>
        /// Destroys the OptionsScreen instance
        /// </summary>
        public override void Destroy()
        {
            // Removes the layer created in the constructor; the sprites and texts themselves are
            // also held in mSprites and mTexts.
            SpriteManager.RemoveLayer(mLayer);
            base.Destroy();
        }

        /// <summary>
        /// OptionsScreen Activity
        /// </summary>
        /// <param name="firstTimeCalled"></param>
        public override void Activity(bool firstTimeCalled)
        {
            base.Activity(firstTimeCalled);

            Xbox360GamePad myPad = InputManager.Xbox360GamePads[(int)StaticStuff.controllerIndex];

            // The stick input repeats while held, unlike the D-pad press; the DoneButton guard
            // keeps ++ from stepping past the last row.
            if ((myPad.ButtonPushed(Xbox360GamePad.Button.DPadDown) || myPad.LeftStick.AsDPadPushedRepeatRate(Xbox360GamePad.DPadDirection.Down)) && selectedOption != SelectionOption.DoneButton) // Go down
            {
                DeselectCurrentOption();
                // Each change of selection is wrapped by deselect and select, so exactly one row
                // is styled as selected.
                selectedOption++;
                SelectCurrentOption();
            }
            else if (myPad.ButtonPushed(Xbox360GamePad.Button.DPadUp) || myPad.LeftStick.AsDPadPushedRepeatRate(Xbox360GamePad.DPadDirection.Up)) // Go up
            {
                // Stops at the top row, so -- never goes below MusicVolume.
                if (selectedOption != SelectionOption.MusicVolume)
                {
                    DeselectCurrentOption();
                    selectedOption--;
                    SelectCurrentOption();
                }
            }

            // Some menu options have special controls (not just up and down)
            if (selectedOption == SelectionOption.MusicVolume)
            {
                // ButtonDown is true on every held frame, so the slider moves 0.01 per frame and
                // crosses the full range in about 100 frames; the stick must be past half
                // deflection.
                if (myPad.ButtonDown(Xbox360GamePad.Button.DPadRight) || myPad.LeftStick.Position.X > 0.5) // Volume up
                {
                    // The step stops at the ends, so the float never leaves 0 to 1.
                    if (mMusicSliderPosition < 1.0f)
                    {
                        // The clamp takes the last step to the end: 0.995 + 0.01 becomes 1.0.
                        mMusicSliderPosition = MathHelper.Min(mMusicSliderPosition + 0.010f, 1.0f);
                        // The thumb is recomputed with the same formula as in the constructor, so
                        // it stays on the bar.
                        mMusicVolumeSlider.X = mMusicVolumeBar.X + mMusicVolumeBar.ScaleX * (2.0f * mMusicSliderPosition - 1.0f);
                    }
                }
                // Checked separately from the right input, so holding both in one frame adds a
                // step and then removes it, except where a clamp applies.
                if (myPad.ButtonDown(Xbox360GamePad.Button.DPadLeft) || myPad.LeftStick.Position.X < -0.5) // Volume down
                {
                    if (mMusicSliderPosition > 0.0f)
                    {
                        mMusicSliderPosition = MathHelper.Max(mMusicSliderPosition - 0.010f, 0.0f);
                        mMusicVolumeSlider.X = mMusicVolumeBar.X + mMusicVolumeBar.ScaleX * (2.0f * mMusicSliderPosition - 1.0f);
                    }
                }
            }
            else if(selectedOption == SelectionOption.GuideBeam)
            {
                if (myPad.ButtonPushed(Xbox360GamePad.Button.A)) // Check or uncheck
                {
                    SoundEffect clickSfx = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/mouseover", ContentManagerName);
                    clickSfx.Play();

                    // Each A press flips the frame between 0 and 1; the frame itself is the
                    // pending setting.
                    if (mGuideBeamCheckbox.CurrentFrameIndex == 0)
                    {
                        mGuideBeamCheckbox.CurrentFrameIndex = 1;
                    }
                    else
                    {
                        mGuideBeamCheckbox.CurrentFrameIndex = 0;
                    }
                }
            }
            else if (selectedOption == SelectionOption.DoneButton)
            {
                if (myPad.ButtonPushed(Xbox360GamePad.Button.A)) // Save and return to main menu
                {
                    SoundEffect clickSfx = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/mouseclick", ContentManagerName);
                    clickSfx.Play();

                    // SetShowGuideBeam also marks a save as pending in UserInfo360; the volume
                    // goes to StaticStuff.MusicVolume.
                    StaticStuff.mUser.SetShowGuideBeam(mGuideBeamCheckbox.CurrentFrameIndex == 1);
                    StaticStuff.MusicVolume = mMusicSliderPosition;
                    this.IsActivityFinished = true;
                }
            }

            // Checked after the option handling for every row, so B finishes the screen from any
            // row, and the slider position and checkbox frame are discarded without being written.
            if (myPad.ButtonPushed(Xbox360GamePad.Button.B)) // Don't save, but still exit
            {
                SoundEffect clickSfx = FlatRedBallServices.Load<SoundEffect>("Content/Sounds/mouseclick", ContentManagerName);
                clickSfx.Play();

                this.IsActivityFinished = true;
            }
        }

        // The functions below will change the per-option display to represent the currently selected option //
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        
        // Private- Changes current option's display to be unselected
        private void DeselectCurrentOption()
        {
            // The music and guide rows return to the small font with ColorTextureAlpha; Done is
            // marked only by its text's green channel.
            switch (selectedOption)
            {
                case SelectionOption.MusicVolume:
                    {
                        mMusicText.Font = StaticStuff.mSmallFont;
                        mMusicText.ColorOperation = ColorOperation.ColorTextureAlpha;
                        break;
                    }
                case SelectionOption.GuideBeam:
                    {
                        mGuideText.Font = StaticStuff.mSmallFont;
                        mGuideText.ColorOperation = ColorOperation.ColorTextureAlpha;
                        break;
                    }
                case SelectionOption.DoneButton:
                    {
                        // Green 0 here against 0.7 when selected is the only visual sign that the
                        // Done row is selected.
                        mDoneText.Green = 0.0f;
                        break;
                    }
            }
        }

        // Private - Changes current option's display to be selected
        private void SelectCurrentOption()
        {
            // Mirrors DeselectCurrentOption case by case, so a change made to one needs the same
            // change in the other.
            switch (selectedOption)
            {
                case SelectionOption.MusicVolume:
                    {
                        mMusicText.Font = StaticStuff.mGoldSmallFont;
                        mMusicText.ColorOperation = ColorOperation.Modulate;
                        break;
                    }
                case SelectionOption.GuideBeam:
                    {
                        mGuideText.Font = StaticStuff.mGoldSmallFont;
                        mGuideText.ColorOperation = ColorOperation.Modulate;
                        break;
                    }
                case SelectionOption.DoneButton:
                    {
                        mDoneText.Green = 0.7f;
                        break;
                    }
            }
        }
    }
}
