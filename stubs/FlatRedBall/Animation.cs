// Stand-in for the FlatRedBall engine (not available here): animation chains, a list of frames
// that each show a slice of a texture for a given time.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace FlatRedBall.Graphics.Animation
{
    public class AnimationFrame
    {
        public Texture2D Texture;
        /// <summary>
        /// Seconds this frame stays on screen.
        /// </summary>
        public float FrameLength;
        public float LeftCoordinate;
        public float RightCoordinate = 1;

        public AnimationFrame(Texture2D texture, float frameLength)
        {
            Texture = texture;
            FrameLength = frameLength;
        }

        public AnimationFrame(string textureName, float frameLength, string contentManagerName)
            : this(FlatRedBallServices.Load<Texture2D>(textureName, contentManagerName), frameLength)
        {
        }
    }

    public class AnimationChain : List<AnimationFrame>
    {
    }
}
