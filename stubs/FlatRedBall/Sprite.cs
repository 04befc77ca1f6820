// Stand-in for the FlatRedBall engine (not available here): a sprite keeps the state the game
// reads back each frame. Nothing is drawn.
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall.Graphics;
using FlatRedBall.Graphics.Animation;

namespace FlatRedBall
{
    public class Sprite : PositionedObject
    {
        AnimationChain mChain;
        int mFrameIndex;
        float mTimeIntoFrame;
        float mAlpha = 1;

        internal Layer mLayer;

        public Texture2D Texture { get; set; }
        public string Name { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public bool Visible { get; set; } = true;
        public bool Animate { get; set; }
        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
        public ColorOperation ColorOperation { get; set; }
        public BlendOperation BlendOperation { get; set; }
        public float PixelSize { get; set; }
        public TextureAddressMode TextureAddressMode { get; set; }
        public float LeftTextureCoordinate { get; set; }
        public float RightTextureCoordinate { get; set; } = 1;
        public float TopTextureCoordinate { get; set; }
        public float BottomTextureCoordinate { get; set; } = 1;

        /// <summary>
        /// Stays within 0 and 1.
        /// </summary>
        public float Alpha
        {
            get { return mAlpha; }
            set { mAlpha = System.Math.Clamp(value, 0, 1); }
        }

        /// <summary>
        /// Alpha change per second.
        /// </summary>
        public float AlphaRate { get; set; }

        /// <summary>
        /// True only during the frame in which the animation wrapped back to its first frame.
        /// </summary>
        public bool JustCycled { get; private set; }

        public AnimationChain CurrentChain
        {
            get { return mChain; }
        }

        /// <summary>
        /// With a chain, the frame's texture and slice are shown; an index past the chain's end
        /// shows its last frame.
        /// </summary>
        public int CurrentFrameIndex
        {
            get { return mFrameIndex; }
            set
            {
                mFrameIndex = value;
                mTimeIntoFrame = 0;
                if (mChain != null && mChain.Count > 0)
                {
                    mFrameIndex = System.Math.Clamp(value, 0, mChain.Count - 1);
                    AnimationFrame frame = mChain[mFrameIndex];
                    Texture = frame.Texture;
                    LeftTextureCoordinate = frame.LeftCoordinate;
                    RightTextureCoordinate = frame.RightCoordinate;
                }
            }
        }

        public void SetAnimationChain(AnimationChain chain)
        {
            mChain = chain;
            Animate = true;
            CurrentFrameIndex = 0;
        }

        internal void Update(float seconds)
        {
            JustCycled = false;
            UpdatePosition(seconds);
            Alpha += AlphaRate * seconds;

            if (Animate && mChain != null && mChain.Count > 0)
            {
                mTimeIntoFrame += seconds;
                float timeIntoFrame = mTimeIntoFrame;
                int frame = mFrameIndex;
                while (timeIntoFrame >= mChain[frame].FrameLength)
                {
                    timeIntoFrame -= mChain[frame].FrameLength;
                    frame++;
                    if (frame == mChain.Count)
                    {
                        frame = 0;
                        JustCycled = true;
                    }
                }
                if (frame != mFrameIndex)
                {
                    CurrentFrameIndex = frame;
                }
                mTimeIntoFrame = timeIntoFrame;
            }
        }
    }
}
