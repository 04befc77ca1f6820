using FlatRedBall;
using FlatRedBall.Graphics.Animation;

namespace PrismaticXNA
{
	/// <summary>
	/// One pooled slot for what an orb leaves when it finishes dying: the explosion animation, or
	/// in the gold modes a gold pile. An animated slot frees itself after one pass of its
	/// animation; a gold pile stays.
	/// </summary>
	public class Explosion
	{
		const int NUM_FRAMES = 15;
		const int FRAME_RATE = 20;

		Sprite mVisibleRepresentation;
		int mNumFrames;
		public bool active;

		public Sprite VisibleRepresentation
		{
			get { return mVisibleRepresentation; }
		}

		public static AnimationChain CreateAnimationChain(string contentManagerName)
		{
			return StaticStuff.CreateAnimationChain("Content/Images/orbexplosion", NUM_FRAMES, FRAME_RATE, contentManagerName);
		}

		public Explosion(Sprite sprite)
		{
			mVisibleRepresentation = sprite;
			mNumFrames = (sprite.CurrentChain != null) ? sprite.CurrentChain.Count : 1;
			mVisibleRepresentation.Visible = false;
			mVisibleRepresentation.Animate = false;
			active = false;
		}

		/// <summary>
		/// x and y are the top-left corner in screen coordinates.
		/// </summary>
		public void Activate(float x, float y)
		{
			StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation, (int)x, (int)y, mNumFrames);
			mVisibleRepresentation.CurrentFrameIndex = 0;
			mVisibleRepresentation.Visible = true;
			active = true;
		}

		public void Update()
		{
			if (mVisibleRepresentation.JustCycled)
			{
				mVisibleRepresentation.Animate = false;
				mVisibleRepresentation.Visible = false;
				active = false;
			}
		}
	}
}
