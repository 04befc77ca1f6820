/*
 * Speech box shown over a paused parent. The constructor pauses the parent and places a speaker
 * portrait, a text panel and a wrapped message on the parent's dialog layer. It then adds either
 * Yes/No buttons or a pulsing continue arrow. The owner calls Activity once per frame, which
 * animates the arrow and checks the controller. When a choice is made, the dialog removes every
 * sprite and text it created, then either unpauses the parent or sends it to bonus mode.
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
using FlatRedBall.Graphics;


namespace PrismaticXNA
{
    class SpeechDialog
    {
        protected PauseInterface mParent;

        /// <summary>
        /// Every sprite and text made here is added to these lists, so Destroy can remove them
        /// together.
        /// </summary>
        protected FlatRedBall.SpriteList mSprites = new FlatRedBall.SpriteList();
        protected FlatRedBall.Math.PositionedObjectList<FlatRedBall.Graphics.Text> mTexts = new FlatRedBall.Math.PositionedObjectList<FlatRedBall.Graphics.Text>();

        protected FlatRedBall.Sprite mSpeaker;
   
        protected bool mShowButtons;
        protected FlatRedBall.Sprite mYesButton;
        protected FlatRedBall.Sprite mNoButton;
      
        protected FlatRedBall.Sprite mContinueArrow;
        /// <summary>
        /// Alpha of the continue arrow, moving between 0 and 1; glowingReverse records whether it
        /// is currently falling.
        /// </summary>
        protected float glowingTimer;
        protected bool glowingReverse;


        public SpeechDialog(PauseInterface parent, string speakerFilename, int speakerX, String text, bool showButtons)
        {
            mParent = parent;
            mParent.Pause();

            mSpeaker = FlatRedBall.SpriteManager.AddSprite(speakerFilename, mParent.ContentManagerName);
            FlatRedBall.SpriteManager.AddToLayer(mSpeaker, parent.DialogLayer);
            mSprites.Add(mSpeaker);


            // A speakerX of -1 centers the portrait horizontally, so a texture 200 wide goes to x
            // 300. Otherwise the portrait's bottom edge is placed at y 600.
            if (speakerX == -1) // meaning "always center on the screen"
            {
                StaticStuff.SetupFromPopCapPosition(mSpeaker, 400 - mSpeaker.Texture.Width / 2, 0);
            }
            else // meaning "bottom left corner at my x-coordinate"
            {
                StaticStuff.SetupFromPopCapPosition(mSpeaker, speakerX, 600 - mSpeaker.Texture.Height);
            }

            FlatRedBall.Sprite textBkg = FlatRedBall.SpriteManager.AddSprite("Content/Images/TextBg", mParent.ContentManagerName);
            FlatRedBall.SpriteManager.AddToLayer(textBkg, parent.DialogLayer);
            mSprites.Add(textBkg);
            StaticStuff.SetupFromPopCapPosition(textBkg, 50, 488);

            FlatRedBall.Graphics.Text writtenText = FlatRedBall.Graphics.TextManager.AddText(text, StaticStuff.mMediumFont);
            FlatRedBall.Graphics.TextManager.AddToLayer(writtenText, parent.DialogLayer);
            mTexts.Add(writtenText);
            StaticStuff.ConvertFromPopCapPosition(writtenText, 64, 488, ColorOperation.ColorOnlyAdd);
            // Wraps the message into lines at most 672 units wide, matching the panel that starts
            // at x 50.
            writtenText.InsertNewLines(672);



            glowingTimer = 0;
            glowingReverse = false;
            mShowButtons = showButtons;
            if (mShowButtons)
            {
                mYesButton = FlatRedBall.SpriteManager.AddSprite("Content/Images/buttonyes", mParent.ContentManagerName);
                FlatRedBall.SpriteManager.AddToLayer(mYesButton, parent.DialogLayer);
                mSprites.Add(mYesButton);
                StaticStuff.SetupFromPopCapPosition(mYesButton, 220, 555);

                mNoButton = FlatRedBall.SpriteManager.AddSprite("Content/Images/buttonno", mParent.ContentManagerName);
                FlatRedBall.SpriteManager.AddToLayer(mNoButton, parent.DialogLayer);
                mSprites.Add(mNoButton);
                StaticStuff.SetupFromPopCapPosition(mNoButton, 440, 555);
            }
            else
            {
                mContinueArrow = FlatRedBall.SpriteManager.AddSprite("Content/Images/Continue", mParent.ContentManagerName);
                FlatRedBall.SpriteManager.AddToLayer(mContinueArrow, parent.DialogLayer);
                mSprites.Add(mContinueArrow);
                StaticStuff.SetupFromPopCapPosition(mContinueArrow, 712, 543);
                // The arrow starts fully transparent, because glowingTimer is 0.
                mContinueArrow.Alpha = glowingTimer;
            }
        }

        public void Destroy()
        {
            FlatRedBall.SpriteManager.RemoveSpriteList(mSprites);
            FlatRedBall.Graphics.TextManager.RemoveText(mTexts);
        }

        public void Activity(bool firstTimeCalled)
        {
            // update message arrow, if shown
            if (!glowingReverse)
            {
                // The step is applied per call, not per elapsed time, so one fade-in takes about
                // 50 calls and the pulse speed follows the frame rate.
                glowingTimer += 0.02f;
                if (glowingTimer >= 1)
                    glowingReverse = true;
            }
            else
            {
                glowingTimer -= 0.02f;
                if (glowingTimer <= 0)
                    glowingReverse = false;
            }

            // With buttons shown, mContinueArrow is never created, so it is only touched in this
            // case.
            if (!mShowButtons)
            {
                mContinueArrow.Alpha = glowingTimer;
            }

            CheckForInput();
        }

        private void CheckForInput()
        {
            FlatRedBall.Input.Xbox360GamePad gamepad = FlatRedBall.Input.InputManager.Xbox360GamePads[(int)StaticStuff.controllerIndex];

            // With buttons shown, A means yes and sends the parent to bonus mode.
            if (mShowButtons && gamepad.ButtonPushed(Xbox360GamePad.Button.A))
            {
                Microsoft.Xna.Framework.Audio.SoundEffect selectionSound = FlatRedBall.FlatRedBallServices.Load<SoundEffect>("Content/Sounds/mouseclick", mParent.ContentManagerName);
                selectionSound.Play();

                // Destroy runs before the parent is notified, so the dialog's visuals are gone
                // before the parent changes state.
                Destroy();
                mParent.GoToBonusMode();
            }
            else if (mShowButtons && gamepad.ButtonPushed(Xbox360GamePad.Button.B) || !mShowButtons && gamepad.ButtonPushed(Xbox360GamePad.Button.A))
            {
                // && binds tighter than ||, so this branch runs for B with buttons shown or A
                // without them; both dismiss the dialog and resume the parent.
                Microsoft.Xna.Framework.Audio.SoundEffect selectionSound = FlatRedBall.FlatRedBallServices.Load<SoundEffect>("Content/Sounds/mouseclick", mParent.ContentManagerName);
                selectionSound.Play();

                Destroy();
                mParent.Unpause();
            }

        }
    }
}
