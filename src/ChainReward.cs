/*
 * Shows a short-lived reward effect on the board: an additive explosion animation whose texture
 * depends on the chain length, plus either a gold text label or a combo-word sprite. The static
 * constructor loads the shared textures once into the "Global" content manager. Activate builds
 * the visuals for one reward. Update must then be called every frame to start the fade, drop the
 * explosion after one animation cycle and clear the reward once its label has fully faded. An
 * instance can be activated again and again, because Activate first removes whatever the previous
 * activation left behind.
 */
using System.Text;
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
    /// <summary>
    /// The constructor leaves the reward inactive and with no visuals; nothing is shown until
    /// Activate is called.
    /// </summary>
    class ChainReward
    {
        #region Fields

        // Class members stuff
        public bool active;
        /// <summary>
        /// Time since the last Activate, accumulated from the elapsedTime values passed to Update.
        /// </summary>
        public float time;
        public RewardType type;
        /// <summary>
        /// The chain length, combo count or time bonus passed to Activate; how it is read depends
        /// on type.
        /// </summary>
        public int length;
        FlatRedBall.Sprite mVisibleRepresentation;
        FlatRedBall.Graphics.Text mText;
        FlatRedBall.Sprite mComboText;
        FlatRedBall.Graphics.Layer mLayer;
        /// <summary>
        /// Activate indexes this by chain-length band: 0 below 5, 1 below 10, 2 below 15, and 3 for
        /// 15 and above.
        /// </summary>
        static Texture2D[] ExplosionTextures;
        /// <summary>
        /// Indexed 0 for a combo of 2, 1 for a combo of 3, and 2 for every other length.
        /// </summary>
        static Texture2D[] ComboTextures;

        #endregion
        #region Constructors

        /// <summary>
        /// Runs once before the first instance is used, so every reward shares these textures
        /// instead of loading its own.
        /// </summary>
        static ChainReward()
        {
            ExplosionTextures = new Texture2D[4];
            ExplosionTextures[0] =
                FlatRedBallServices.Load<Texture2D>("Content/Images/chainexplosion1", "Global");
            ExplosionTextures[1] =
                FlatRedBallServices.Load<Texture2D>("Content/Images/chainexplosion2", "Global");
            ExplosionTextures[2] =
                FlatRedBallServices.Load<Texture2D>("Content/Images/chainexplosion3", "Global");
            ExplosionTextures[3] =
                FlatRedBallServices.Load<Texture2D>("Content/Images/chainexplosion4", "Global");

            ComboTextures = new Texture2D[3];
            ComboTextures[0] =
                FlatRedBallServices.Load<Texture2D>("Content/Images/text_double", "Global");
            ComboTextures[1] =
                FlatRedBallServices.Load<Texture2D>("Content/Images/text_triple", "Global");
            ComboTextures[2] =
                FlatRedBallServices.Load<Texture2D>("Content/Images/text_astounding", "Global");
        }

        public ChainReward(RewardType t, FlatRedBall.Graphics.Layer layer)
        {
            type = t;
            active = false;
            time = 0.0f;
            mVisibleRepresentation = null;
            mText = null;

            // Every sprite and text that Activate creates is added to this layer.
            mLayer = layer;
        }

        #endregion

        #region Methods

        public void Activate(int chainLength, float startx, float starty)
        {
            // Removes the visuals of any earlier activation, so they do not stay registered with
            // the managers once the fields are overwritten.
            if (mText != null) 
            { 
                TextManager.RemoveText(mText); 
            }
            if (mVisibleRepresentation != null) 
            { 
                SpriteManager.RemoveSprite(mVisibleRepresentation); 
            }
            if (mComboText != null)
            {
                SpriteManager.RemoveSprite(mComboText);
            }

            active = true;
            time = 0.0f;
            length = chainLength;

            // Longer chains use later textures with smaller position offsets. For example, a
            // length of 7 picks texture 1 and is placed at startx + 45, starty + 45.
            if( length < 5 ) 
            {
                mVisibleRepresentation = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(ExplosionTextures[0], 15, 24));
                StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation, (int)startx + 67, (int)starty + 67, 15);
            }
            else if (length < 10) 
            {
                mVisibleRepresentation = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(ExplosionTextures[1], 15, 24));
                StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation, (int)startx + 45, (int)starty + 45, 15);
            }
            else if (length < 15) 
            {
                mVisibleRepresentation = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(ExplosionTextures[2], 15, 24));
                StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation, (int)startx + 23, (int)starty + 23, 15);
            }
            else 
            {
                mVisibleRepresentation = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(ExplosionTextures[3], 15, 24));
                StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation, (int)startx, (int)starty, 15);
            }

            // Additive blending brightens whatever lies underneath instead of covering it.
            mVisibleRepresentation.BlendOperation = BlendOperation.Add;

            SpriteManager.AddToLayer(mVisibleRepresentation, mLayer);
            mVisibleRepresentation.Animate = true;
            mVisibleRepresentation.Visible = true;
            // Restarting at frame 0 matters because Update removes the sprite as soon as it
            // reports JustCycled.
            mVisibleRepresentation.CurrentFrameIndex = 0;

            switch( type )
            {
                case RewardType.eCHAIN: 
                {
                    mText = TextManager.AddText(length + " Chain!", StaticStuff.mGoldSmallFont);
                    FlatRedBall.Graphics.TextManager.AddToLayer(mText, mLayer);
                    // The label is placed at the explosion sprite's position and centered on it by
                    // the alignment settings below.
                    mText.X = mVisibleRepresentation.X;
                    mText.Y = mVisibleRepresentation.Y;
                    // Scale and spacing are derived from the font's line height, and spacing is
                    // always 5% larger than scale.
                    mText.Scale = 0.5f * mText.Font.LineHeightInPixels;
                    mText.Spacing = mText.Scale * 1.05f;
                    mText.ColorOperation = ColorOperation.Subtract;
                    mText.VerticalAlignment = VerticalAlignment.Center ;
                    mText.HorizontalAlignment = HorizontalAlignment.Center;

                    break;				
                }
                case RewardType.eCOMBO: 
                {
                    // Any length other than 2 or 3, including 4 and higher, uses the third combo
                    // texture.
                    if (length == 2)
                    {
                        mComboText = SpriteManager.AddSprite(ComboTextures[0]);
                    }
                    else if (length == 3)
                    {
                        mComboText = SpriteManager.AddSprite(ComboTextures[1]);
                    }
                    else
                    {
                        mComboText = SpriteManager.AddSprite(ComboTextures[2]);
                    }
                    // FlatRedBall scale is measured from the center to an edge, so each axis gets
                    // half the texture size.
                    mComboText.ScaleX = mComboText.Texture.Width / 2.0f;
                    mComboText.ScaleY = mComboText.Texture.Height / 2.0f;
                    mComboText.X = mVisibleRepresentation.X;
                    mComboText.Y = mVisibleRepresentation.Y;
                    FlatRedBall.SpriteManager.AddToLayer(mComboText, mLayer);

                    break;				
                }
                case RewardType.eTIME: 
                {
                    StringBuilder text = new StringBuilder();
                    // The length is read as hundredths of a second: a length of 250 becomes "+2.5
                    // seconds!".
                    text.AppendFormat("+{0:F1} seconds!", length/100.0f);
                    mText = TextManager.AddText(text.ToString(), StaticStuff.mGoldSmallFont);
                    FlatRedBall.Graphics.TextManager.AddToLayer(mText, mLayer);
                    mText.X = mVisibleRepresentation.X;
                    mText.Y = mVisibleRepresentation.Y;
                    mText.Scale = 0.5f * mText.Font.LineHeightInPixels;
                    mText.Spacing = mText.Scale * 1.05f;
                    mText.ColorOperation = ColorOperation.Subtract;
                    mText.VerticalAlignment = VerticalAlignment.Center;
                    mText.HorizontalAlignment = HorizontalAlignment.Center;

                    break;				
                }
            }

        }

        public void Update(float elapsedTime)
        {
            time += elapsedTime;

            // Fade out text at end of lifetime.
            if ( (time > 0.54165804f) && (mText != null) )
            {
                // AlphaRate is set only while it is still zero, so the fade starts once and is not
                // restarted on later frames.
                if( mText.AlphaRate == 0.0f )
                {
                    mText.AlphaRate = -1.8461833f;
                }
            }
            // Fade out sprite at end of lifetime.
            if ((time > 0.54165804f) && (mComboText != null))
            {
                if (mComboText.AlphaRate == 0.0f)
                {
                    mComboText.AlphaRate = -1.8461833f;
                }
            }

            // The explosion is removed after its animation completes one full cycle; this does not
            // change active.
            if( (mVisibleRepresentation != null) && mVisibleRepresentation.JustCycled )
            {
                SpriteManager.RemoveSprite(mVisibleRepresentation);
                mVisibleRepresentation = null;
            }

            // Only the label or the combo sprite reaching zero alpha clears active, so the reward
            // stays active until its fade completes, whatever state the explosion is in.
            if ( (mText != null) && (mText.Alpha == 0.0f) )
            {
                active = false;
                FlatRedBall.Graphics.TextManager.RemoveText(mText);
                mText = null;
            }
            if ((mComboText != null) && (mComboText.Alpha == 0.0f))
            {
                active = false;
                FlatRedBall.SpriteManager.RemoveSprite(mComboText);
                mComboText = null;
            }
        }

        #endregion
    }
}
