/*
 * Represents one cell of the puzzle grid: its piece type, orientation and position, the sprite
 * that draws it, and a second sprite for crack and shine overlays. SetTypeAndOrientation and
 * Randomize discard the old main sprite and build one for the new type, placed through StaticStuff
 * with per-image offsets. Enlighten starts a monster's cracking or a shiner's opening. Update,
 * called repeatedly with the elapsed time, advances frame counters, removes overlays that have
 * played once, runs the cracking and now and then starts a shine on an idle monster. Destroy
 * removes whichever sprites exist.
 */
using System;
using FlatRedBall;
using FlatRedBall.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrismaticXNA
{
    public class Tile
    {
		const float FrameTime = 0.05f;
		const int NumCrackFrames = 26;
		const int NumBonusCrackFrames = 49;
		const int NumShineFrames = 10;

		/// <summary>
		/// Holds BONUS_MONSTER as such; GetType reports it as MONSTER, so code here tests mType to
		/// tell the two apart.
		/// </summary>
		TileType mType;
		public IntPoint location;
		DirectionType mOrientation = DirectionType.NORTH;

		public int numFrames;
		public int currentFrame;
		public int currentShineFrame;
		public float timeSinceLastFrame;
		/// <summary>
		/// Zero while the tile is intact. Enlighten makes it slightly positive, and Update then
		/// adds elapsed time to it, which drives the crack overlay.
		/// </summary>
		public float dying;
		/// <summary>
		/// Set once a shiner's opening animation has started; Update uses it to stop that animation
		/// on its last frame.
		/// </summary>
		public bool isActive;
		public float alpha;

		Sprite mVisibleRepresentation;
		Sprite mShineAnimation;

		/// <summary>
		/// Shared by all tiles and loaded by the first one constructed, using that tile's content
		/// manager name.
		/// </summary>
		static Texture2D mShineTexture;

		string contentManagerName;
		Layer mLayer;

		public DirectionType litDir;
		public int litPhase;
		public int branchID;

		public DirectionType Orientation
		{
			get { return mOrientation; }
		}

		#region Methods
		/// <summary>
		/// Creates an empty tile at grid position 0, 0 with no sprite; a sprite appears only once a
		/// type is set.
		/// </summary>
		public Tile(string contentManager, Layer layer)
        {
			contentManagerName = contentManager;
            mLayer = layer;
			if (mShineTexture == null)
			{
				mShineTexture = FlatRedBallServices.Load<Texture2D>("Content/Images/shine", contentManagerName);
			}
			mType  = TileType.NONE;
			location.mX = 0;
			location.mY = 0;
			dying = 0;
			litDir = DirectionType.NODIR;
			litPhase = -1;
			branchID = -1;
			currentFrame = 0;
			timeSinceLastFrame = 0;
			isActive = false;
			alpha = 1f;
		}

		public Tile(int x, int y, string contentManager, Layer layer)
        {
			contentManagerName = contentManager;
            mLayer = layer;
			if (mShineTexture == null)
			{
				mShineTexture = FlatRedBallServices.Load<Texture2D>("Content/Images/shine", contentManagerName);
			}
			mType  = TileType.NONE;
			location.mX = x;
			location.mY = y;
			dying = 0;
			litDir = DirectionType.NODIR;
			litPhase = -1;
			branchID = -1;
			currentFrame = 0;
			currentShineFrame = -1;
			timeSinceLastFrame = 0;
			isActive = false;
			alpha = 1f;
		}

        public void Destroy()
        {
            if (mVisibleRepresentation != null)
            {
                SpriteManager.RemoveSprite(mVisibleRepresentation);
            }
            if (mShineAnimation != null)
            {
                SpriteManager.RemoveSprite(mShineAnimation);
            }
        }

		public void SetTypeAndOrientation(TileType t)
		{
			SetTypeAndOrientation(t, DirectionType.NODIR);
		}

		public void SetTypeAndOrientation(TileType t, DirectionType d)
		{
			SetTypeAndOrientation(t, d, true);
		}

		/// <summary>
		/// Sets the type and orientation and resets dying and isActive. With refreshSprite false
		/// the existing sprite is left untouched.
		/// </summary>
		public void SetTypeAndOrientation(TileType t, DirectionType d, bool refreshSprite)
		{
			mType = t;
			mOrientation = d;
			dying = 0;
			isActive = false;

			if (refreshSprite)
			{ 
				if (mVisibleRepresentation != null)
				{
					SpriteManager.RemoveSprite(mVisibleRepresentation);
					mVisibleRepresentation = null;
				}

				switch (mType)
				{
					case TileType.MIRROR:
						mVisibleRepresentation = SpriteManager.AddSprite("Content/Images/mirror");
						// Mirror art is turned 90 degrees for NORTH and SOUTH, so opposite
						// orientations look the same. Prisms are drawn the same for every
						// orientation.
						if (mOrientation == DirectionType.NORTH || mOrientation == DirectionType.SOUTH)
						{
							mVisibleRepresentation.RotationZ = MathHelper.ToRadians(90);
						}
						StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
															location.mX, location.mY);
						numFrames = 1;
						break;
					case TileType.PRISM:
						mVisibleRepresentation = SpriteManager.AddSprite("Content/Images/prism");
						StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
															location.mX, location.mY);
						numFrames = 1;
						break;
					case TileType.SHINER:
						// A 19-frame chain; each orientation gets its own rotation and an offset
						// that lines the rotated art up with the cell. With any other orientation
						// the sprite is neither rotated nor positioned.
						mVisibleRepresentation
							= SpriteManager.AddSprite(
									StaticStuff.CreateAnimationChain("Content/Images/mirrorclosed",
																	 19, 20, contentManagerName));
						if (mOrientation == DirectionType.NORTH)
						{
							mVisibleRepresentation.RotationZ = 0;
							StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
																location.mX - 16, location.mY - 11, 19);
						}
						else if (mOrientation == DirectionType.WEST)
						{
							mVisibleRepresentation.RotationZ = MathHelper.ToRadians(90);
							StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
																location.mX - 14, location.mY - 13, 19);
						}
						else if (mOrientation == DirectionType.SOUTH)
						{
							mVisibleRepresentation.RotationZ = MathHelper.ToRadians(180);
							StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
																location.mX - 16, location.mY - 16, 19);
						}
						else if (mOrientation == DirectionType.EAST)
						{
							mVisibleRepresentation.RotationZ = MathHelper.ToRadians(270);
							StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
																location.mX - 17, location.mY - 13, 19);
						}
						mVisibleRepresentation.Animate = true;
						numFrames = 19;
						break;
					case TileType.MONSTER:
						mVisibleRepresentation
							= SpriteManager.AddSprite(
									StaticStuff.CreateAnimationChain("Content/Images/orb_body",
																	 30, 20, contentManagerName));
						StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
															location.mX, location.mY, 30);
						mVisibleRepresentation.Animate = true;
						numFrames = 30;
						break;
					case TileType.BONUS_MONSTER:
						mVisibleRepresentation
							= SpriteManager.AddSprite("Content/Images/haypile");
						StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
															location.mX-8, location.mY-2);
						// Update looks for this name to swap the hay art for the gold pile while
						// the tile is dying.
						mVisibleRepresentation.Name = "hay";
						numFrames = 1;
						break;
					case TileType.HINT_MIRROR:
						// The two axes use separate art rather than one rotated image.
						if (mOrientation == DirectionType.NORTH || mOrientation == DirectionType.SOUTH)
						{
							mVisibleRepresentation
								= SpriteManager.AddSprite(
										StaticStuff.CreateAnimationChain("Content/Images/hintmirrornorth",
																		 30, 20, contentManagerName));
						}
						else
						{
							mVisibleRepresentation
								= SpriteManager.AddSprite(
										StaticStuff.CreateAnimationChain("Content/Images/hintmirroreast",
																		 30, 20, contentManagerName));
						}
						StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
															location.mX-10, location.mY-10, 30);
						mVisibleRepresentation.Animate = true;
						numFrames = 30;
						break;
					case TileType.HINT_PRISM:
						mVisibleRepresentation
							= SpriteManager.AddSprite(
									StaticStuff.CreateAnimationChain("Content/Images/hintprism",
																	 30, 20, contentManagerName));
						StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
															location.mX-9, location.mY-8, 30);
						mVisibleRepresentation.Animate = true;
						numFrames = 30;
						break;
					default:
						numFrames = 1;
						break;
				}
				if (mVisibleRepresentation != null)
				{
					SpriteManager.AddToLayer(mVisibleRepresentation, mLayer);
					mVisibleRepresentation.Alpha = alpha;
					// Starts at a random frame from 0 to numFrames-1, so animated tiles of one
					// type do not move in step; single-frame types always get 0.
					mVisibleRepresentation.CurrentFrameIndex = FlatRedBallServices.Random.Next() % numFrames;
				}
			}
		}

		/// <summary>
		/// Hides object.GetType with a parameterless method of the same name, so callers get a
		/// TileType in which a bonus monster counts as an ordinary monster.
		/// </summary>
		public TileType GetType()
		{
			if (mType == TileType.BONUS_MONSTER)
			{
				return TileType.MONSTER;
			}
			return mType;
		}

		/// <summary>
		/// Moves the existing sprite rather than rebuilding it; with no sprite only the stored
		/// location changes.
		/// </summary>
		public void SetLocation(int x, int y, bool visible)
		{
			location.mX = x;
			location.mY = y;
			if (mVisibleRepresentation != null)
			{
				StaticStuff.PositionFromPopCapPosition(mVisibleRepresentation,
													   location.mX, location.mY);
				mVisibleRepresentation.Visible = visible;
			}
		}

		/// <summary>
		/// Picks a mirror or a prism with a random one of the first four DirectionType values and
		/// rebuilds the sprite. Unlike SetTypeAndOrientation, it leaves dying, isActive and the
		/// frame index as they were.
		/// </summary>
		public void Randomize()
		{
			if (mVisibleRepresentation != null)
			{
				SpriteManager.RemoveSprite(mVisibleRepresentation);
				mVisibleRepresentation = null;
			}

			if (FlatRedBallServices.Random.Next() % 4 == 0)
			{ // 1 in 4 chance of it being a prism
				mType = TileType.PRISM;
			}
			else
			{ // otherwise a mirror...
				mType = TileType.MIRROR;
			}
			mOrientation = (DirectionType)(FlatRedBallServices.Random.Next()%4);
			if (mType == TileType.MIRROR)
			{
				mVisibleRepresentation = SpriteManager.AddSprite("Content/Images/mirror");
				if (mOrientation == DirectionType.NORTH || mOrientation == DirectionType.SOUTH)
				{
					mVisibleRepresentation.RotationZ = MathHelper.ToRadians(90);
				}
				StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
													location.mX, location.mY);
				numFrames = 1;
			}
			else if (mType == TileType.PRISM)
			{
				mVisibleRepresentation = SpriteManager.AddSprite("Content/Images/prism");
				StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
													location.mX, location.mY);
				numFrames = 1;
			}
			if (mVisibleRepresentation != null)
			{
				SpriteManager.AddToLayer(mVisibleRepresentation, mLayer);
				mVisibleRepresentation.Alpha = alpha;
			}
		}

		/// <summary>
		/// Returns true only for the first hit on an intact monster or bonus monster; later hits,
		/// shiners and other types return false. A shiner restarts its opening animation on every
		/// call.
		/// </summary>
		public bool Enlighten()
		{
			if (mType == TileType.MONSTER || mType == TileType.BONUS_MONSTER)
			{
				if (dying == 0)
				{
					// FrameTime/8 = 0.00625, just above zero, so the dying branch of Update starts
					// and this branch is not entered again.
					dying = FrameTime/8;
					// Any shine already playing is replaced by the crack overlay.
					if (mShineAnimation != null)
					{
						SpriteManager.RemoveSprite(mShineAnimation);
						mShineAnimation = null;
					}

					if (mType == TileType.MONSTER)
					{
						numFrames = NumCrackFrames;
						mShineAnimation = SpriteManager.AddParticleSprite(null);
						mShineAnimation.SetAnimationChain(
							StaticStuff.CreateAnimationChain("Content/Images/orb_crack", numFrames, 20, contentManagerName));
						StaticStuff.SetupFromPopCapPosition(mShineAnimation,
															location.mX-22, location.mY-22, numFrames);
					}
					else if (mType == TileType.BONUS_MONSTER)
					{
						// Bonus monsters get a 49-frame hay-to-gold overlay with its own larger
						// offset.
						numFrames = NumBonusCrackFrames;
						mShineAnimation = SpriteManager.AddSprite(
							StaticStuff.CreateAnimationChain("Content/Images/haytogold", NumBonusCrackFrames, 20, contentManagerName));
						StaticStuff.SetupFromPopCapPosition(mShineAnimation,
															location.mX-41, location.mY-38, numFrames);
					}
					mShineAnimation.BlendOperation = BlendOperation.Add;
					SpriteManager.AddToLayer(mShineAnimation, mLayer);
					mShineAnimation.CurrentFrameIndex = 0;

					return true;
				}
			}
			else if (mType == TileType.SHINER)
			{
				SpriteManager.RemoveSprite(mVisibleRepresentation);
				// One frame more than NumShineFrames, so Update can hold the animation on index
				// NumShineFrames, its last frame.
				numFrames = NumShineFrames + 1;
				mVisibleRepresentation = SpriteManager.AddParticleSprite(null);
				mVisibleRepresentation.SetAnimationChain(
					StaticStuff.CreateAnimationChain("Content/Images/mirroropening", numFrames, 20, contentManagerName));

				// Same rotations and offsets as when a shiner is built, so the opening art
				// replaces the closed art in place.
				if (mOrientation == DirectionType.NORTH)
				{
					mVisibleRepresentation.RotationZ = 0;
					StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
														location.mX - 16, location.mY - 11, numFrames);
				}
				else if (mOrientation == DirectionType.WEST)
				{
					mVisibleRepresentation.RotationZ = MathHelper.ToRadians(90);
					StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
														location.mX - 14, location.mY - 13, numFrames);
				}
				else if (mOrientation == DirectionType.SOUTH)
				{
					mVisibleRepresentation.RotationZ = MathHelper.ToRadians(180);
					StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
														location.mX - 16, location.mY - 16, numFrames);
				}
				else if (mOrientation == DirectionType.EAST)
				{
					mVisibleRepresentation.RotationZ = MathHelper.ToRadians(270);
					StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
														location.mX - 17, location.mY - 13, numFrames);
				}
				SpriteManager.AddToLayer(mVisibleRepresentation, mLayer);
				mVisibleRepresentation.CurrentFrameIndex = 0;
				mVisibleRepresentation.Animate = true;
				isActive = true;
			}

			return false;
		}

		/// <summary>
		/// elapsedTime drives only the dying overlay; the frame counters advance by a fixed step
		/// per call.
		/// </summary>
		public void Update(float elapsedTime)
		{
			// queue up shine effect
			if (isActive)
			{
				// When the opening animation wraps, it is stopped on the open frame rather than
				// starting over.
				if (mVisibleRepresentation.JustCycled)
				{
					mVisibleRepresentation.Animate = false;
					mVisibleRepresentation.CurrentFrameIndex = NumShineFrames;
				}
			}

			if (mShineAnimation != null)
			{
			    // Crack and shine overlays are removed after playing through once.
			    if (mShineAnimation.JustCycled)
			    {
				    SpriteManager.RemoveSprite(mShineAnimation);
				    mShineAnimation = null;
			    }
			}

			// A fixed 0.01 per call against a FrameTime of 0.05, so currentFrame advances about
			// every fifth or sixth call and wraps at numFrames; the subtraction keeps the
			// remainder.
			timeSinceLastFrame += 0.01f;
			if (timeSinceLastFrame > FrameTime)
			{
				timeSinceLastFrame -= FrameTime;
				currentFrame++;
				if (currentFrame >= numFrames)
				{
					currentFrame = 0;
				}
				// -1 means no shine is running; a running shine counts up to NumShineFrames and
				// then returns to -1.
				if (currentShineFrame != -1)
				{
					currentShineFrame++;
					if (currentShineFrame >= NumShineFrames)
					{
						currentShineFrame = -1;
					}
				}
			}

			if (dying > 0)
			{ // still dying?
				dying += elapsedTime;
				if (mShineAnimation != null)
				{
	        		// The crack frame follows the dying time: with 26 frames, dying 0.5 shows
	        		// frame 13.
	        		mShineAnimation.CurrentFrameIndex = (int)(dying*numFrames);
				}
				// Past 0.45 the bonus monster's main sprite takes the gold pile texture and is
				// placed again with the hay's offset.
				if (dying > 0.45f && mVisibleRepresentation.Name == "hay")
				{ // work around problems with bonus monsters!
					mVisibleRepresentation.Texture = FlatRedBallServices.Load<Texture2D>("Content/Images/goldpile");
					StaticStuff.SetupFromPopCapPosition(mVisibleRepresentation,
														location.mX-8, location.mY-2);
				}
			}
			else if (mType == TileType.MONSTER)
			{
				if (mShineAnimation == null)
				{
					// About a 1 in 1000 chance per call for an intact monster with no overlay to
					// start a 10-frame shine.
					if (FlatRedBallServices.Random.Next()%1000 == 0)
					{
						mShineAnimation = SpriteManager.AddParticleSprite(null);
						mShineAnimation.SetAnimationChain(
							StaticStuff.CreateAnimationChain(mShineTexture, NumShineFrames, 20));
						StaticStuff.SetupFromPopCapPosition(mShineAnimation,
															location.mX, location.mY, NumShineFrames);
						SpriteManager.AddToLayer(mShineAnimation, mLayer);
						currentShineFrame = 0;
					}
				}
			}
        }
		#endregion
    }
}
