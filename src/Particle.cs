/*
 * Drives short, additively blended sprite animations used as effects. Particle takes a sprite
 * whose texture is a strip of frames and keeps it hidden until Activate places it, gives it a
 * velocity and drag, and starts the animation. Activity hides it again once the animation has run
 * one cycle, so the same object can be reused. Sparkle uses the same placement with faster,
 * drag-free motion and never hides itself.
 */
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Math;
using Microsoft.Xna.Framework.Graphics;

namespace PrismaticXNA
{
    public class Particle
    {
		/// <summary>
		/// Frames across the texture. ScaleX is half of one frame's width, so a 300-unit-wide
		/// texture gives 300/15/2 = 10; the integer division drops remainders.
		/// </summary>
		protected const int NUM_FRAMES = 15;
		private const float VISCOSITY = 2f;

		protected Sprite mVisibleRepresentation;
        public Sprite VisibleRepresentation 
        {
            get { return mVisibleRepresentation; }
        }
        public int frame;
        public int timeToNextFrame;
        public bool isAlive;
        public DirectionType orientation;

		public Particle(Sprite sprite)
		{
			mVisibleRepresentation = sprite;
			mVisibleRepresentation.ScaleX = mVisibleRepresentation.Texture.Width / NUM_FRAMES/2;
			mVisibleRepresentation.ScaleY = mVisibleRepresentation.Texture.Height / 2;
			mVisibleRepresentation.Visible = false;
			mVisibleRepresentation.Animate = false;
			mVisibleRepresentation.BlendOperation = BlendOperation.Add;

			isAlive = false;
		}

		public void Destroy()
		{
			SpriteManager.RemoveSprite(mVisibleRepresentation);
		}

		public virtual void Activate(float locx, float locy, float velx, float vely)
		{
			// Maps a top-left position, with y growing downward in a 600-high space, to the
			// sprite's centre with y growing upward, the half-sizes rounded to whole units. The
			// velocity's y is negated for the same reason.
			mVisibleRepresentation.X = locx + (int)(mVisibleRepresentation.ScaleX + .5f) + 2;
			mVisibleRepresentation.Y = 600f - locy - (int)(mVisibleRepresentation.ScaleY + .5f);
			mVisibleRepresentation.Animate = true;
			mVisibleRepresentation.CurrentFrameIndex = 0;
			mVisibleRepresentation.Velocity.X = velx;
			mVisibleRepresentation.Velocity.Y = -vely;
			mVisibleRepresentation.Drag = VISCOSITY;
			mVisibleRepresentation.Visible = true;

			isAlive = true;
		}

		public virtual void Activity()
		{
			// Ends the particle when its animation wraps back to the start.
			if (isAlive && mVisibleRepresentation.JustCycled)
			{
				isAlive = false;
				mVisibleRepresentation.Animate = false;
				mVisibleRepresentation.Visible = false;
			}
		}
	}

    /// <summary>
    /// Activity is empty, so a sparkle stays alive and visible until another caller hides or
    /// destroys its sprite.
    /// </summary>
    public class Sparkle : Particle
    {
		public static int NumFrames = 15;

        /// <summary>
        /// Inverse of the mapping in Activate, so reading X after setting it returns the same
        /// value.
        /// </summary>
        public float X
        {
            get
            {
                return mVisibleRepresentation.X - (int)(mVisibleRepresentation.ScaleX + .5f) - 2;
            }
            set
            {
                mVisibleRepresentation.X = value + (int)(mVisibleRepresentation.ScaleX + .5f) + 2;
            }
		}
        public float Y
        {
            get
			{
                return 600f - mVisibleRepresentation.Y - (int)(mVisibleRepresentation.ScaleY + .5f);
            }
            set
            {
                mVisibleRepresentation.Y = 600f - value - (int)(mVisibleRepresentation.ScaleY + .5f);
            }
        }

		public Sparkle(Sprite sprite)
			: base(sprite)
		{
			mVisibleRepresentation = sprite;
			mVisibleRepresentation.ScaleX = mVisibleRepresentation.Texture.Width / NumFrames/2;
			mVisibleRepresentation.ScaleY = mVisibleRepresentation.Texture.Height / 2;
			mVisibleRepresentation.Visible = false;
			mVisibleRepresentation.BlendOperation = BlendOperation.Add;

			isAlive = false;
		}

		public override void Activate(float locx, float locy, float velx, float vely)
		{
			// Velocities are scaled by 100 before the base placement, and the drag the base sets
			// is then cleared, so a sparkle is not slowed by drag.
			base.Activate(locx, locy, velx * 100f, vely * 100f);
			mVisibleRepresentation.Drag = 0;
		}

		public override void Activity()
		{
		}
	}
}
