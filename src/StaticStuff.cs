namespace PrismaticXNA {
	#region Usings

	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	using FlatRedBall;
	using FlatRedBall.Graphics;

	using FlatRedBall.Graphics.Animation;

	using Microsoft.Xna.Framework.GamerServices;
	using Microsoft.Xna.Framework.Media;
	using Microsoft.Xna.Framework.Storage;
	#endregion

	public struct IntPoint {
		public int mX;
		public int mY;

		public IntPoint(int x, int y) {
			mX = x;
			mY = y;
		}
	}

	public static class StaticStuff {
		public const int NUM_SHOWN_PUZZLES = 100;
		public const int NUM_SAVED_PUZZLES = 101;

		public const int SCORES = 7;
		public const int MENU = 8;
		public const int EXIT = 9;
		public const int SAVE = 10;
		public const int GO = 11;
		public const int NAME = 12;
		public const int OPTIONS = 13;
		public const int SOLVE = 14;
		public const int RESTART = 15;
		public const int NEXT_LEVEL = 16;
		public const int BACK = 21;
		public const int BONUS = 22;
		public const int HINT = 23;

		// repeat delay that editor sets keys to receive upon KeyDown after delay
		// NOTE: every entry should have a longer keydown period in this instance!
		public const double RepeatDelay = 0.5;
		/// <summary>
		/// Seconds between repeats once the delay passes; holding 1 second gives the first repeat
		/// at 0.5, then about 8 more.
		/// </summary>
		public const double RepeatRate = 0.06;

		// Static UserInfo for 360
		public static UserInfo360 mUser = new UserInfo360();

		// controlling player index
		public static PlayerIndex controllerIndex = PlayerIndex.One;// default

		public static Puzzles mPuzzles = new Puzzles();
		public static HighScores theScores = new HighScores();

		// track the volume level between menus
		private static float mMusicVolume;
		public static float MusicVolume {
			get { return mMusicVolume; }
			// Also pushes the level to MediaPlayer, so the stored value and playback stay in step.
			set {
				mMusicVolume = value;
				MediaPlayer.Volume = value;
			}
		}

		public static GameMode currentGameMode = GameMode.PUZZLE;

		public static TutorialPhase currentTutorialPhase = TutorialPhase.INTRO;
		public static int puzzle = 1;// for cycling working puzzles
		public static int numPlayers = 1;

		#region Fonts

		public static BitmapFont mSmallFont;
		public static BitmapFont mMediumFont;
		public static BitmapFont mBigFont;

		public static BitmapFont mGoldSmallFont;
		public static BitmapFont mGoldMediumFont;
		public static BitmapFont mGoldBigFont;

		#endregion

		// User device for 360
		public static Microsoft.Xna.Framework.Storage.StorageDevice mDevice;

		/// <summary>
		/// Sets MediaPlayer to half volume the first time this class is used.
		/// </summary>
		static StaticStuff() {
			MusicVolume = 0.5f;
		}

		public static AnimationChain CreateAnimationChain(string filename, int frameCount, int frameRate, string contentManagerName) {

			AnimationChain chain = new AnimationChain();

			for (int i = 0; i < frameCount; i++) {
				chain.Add(new AnimationFrame(filename, 1.0f / frameRate, contentManagerName));
			}
			// Each frame shows its own equal horizontal slice of the texture; e.g. with 4 frames,
			// frame 1 spans 0.25 to 0.5. Frame time is 1/frameRate seconds, and frameCount 0
			// yields an empty chain.
			for (int i = 0; i < frameCount; i++) {
				chain[i].LeftCoordinate = (float)i / frameCount;
				chain[i].RightCoordinate = (float)(i + 1) / frameCount;
			}

			return chain;
		}
		public static AnimationChain CreateAnimationChain(Texture2D texture, int frameCount, int frameRate) {
			AnimationChain chain = new AnimationChain();

			for (int i = 0; i < frameCount; i++) {
				chain.Add(new AnimationFrame(texture, 1.0f / frameRate));
			}
			for (int i = 0; i < frameCount; i++) {
				chain[i].LeftCoordinate = (float)i / frameCount;
				chain[i].RightCoordinate = (float)(i + 1) / frameCount;
			}

			return chain;
		}

		public static AnimationChain CreateBackwardsAnimationChain(Texture2D texture, int frameCount, int frameRate) {
			AnimationChain chain = new AnimationChain();

			for (int i = 0; i < frameCount; i++) {
				chain.Add(new AnimationFrame(texture, 1.0f / frameRate));
			}
			// Slices run right to left, so with 4 frames, frame 0 spans 0.75 to 1.0.
			for (int i = 0; i < frameCount; i++) {
				chain[i].LeftCoordinate = (float)(frameCount - i - 1) / frameCount;
				chain[i].RightCoordinate = (float)(frameCount - i) / frameCount;
			}

			return chain;
		}

		public static void SetupFromPopCapPosition(Sprite sprite, int x, int y) {
			StaticStuff.SetupFromPopCapPosition(sprite, x, y, 1);
		}

		/// <summary>
		/// Centres the sprite on a top-left box. ScaleX is half of one frame's width; e.g. a
		/// 400-wide texture with 4 frames gives ScaleX 50, so x=100 puts X at 150. Width /
		/// frameCount is integer division, and frameCount 0 throws.
		/// </summary>
		public static void SetupFromPopCapPosition(Sprite sprite, int x, int y, int frameCount) {
			// convert PopCap's upper-left x,y coords to that of FRB
			// PopCap has a button's image from x,y extending down and right
			// UPDATE: using exact screen dimensions for coords
			sprite.ScaleX = sprite.Texture.Width /frameCount / 2.0f;
			sprite.ScaleY = sprite.Texture.Height / 2.0f;

			sprite.X = x + (int)(sprite.ScaleX + 0.5f);
			// 600 is treated as the top edge, flipping y downward into Y upward; e.g. y=100 with
			// ScaleY 30 gives Y 470. Adding 0.5 before the cast rounds the half-size.
			sprite.Y = 600 - y - (int)(sprite.ScaleY + 0.5f);

			// Only a multi-frame sheet animates; a single frame stays static.
			if (frameCount > 1) {
				sprite.Animate = true;
			}
		}

		public static void ConvertFromPopCapPosition(this Text text, int x, int y, ColorOperation colorOperation) {
			// the X and Y values here are relative to the top left of the widget
			// UPDATE: using exact screen dimensions for coords
			text.Scale = 0.5f * text.Font.LineHeightInPixels;
			text.Spacing = text.Scale * 1.05f;
			text.NewLineDistance = text.Scale * 2f;
			text.VerticalAlignment = VerticalAlignment.Top;
			text.ColorOperation = colorOperation;

			// Channels start at zero; colorOperation decides how they combine with the font texture.
			text.Red = text.Blue = text.Green = 0;

			text.X = x;
			text.Y = 600 - y;
		}

		/// <summary>
		/// Uses the ScaleX and ScaleY the sprite already has, so set its scale first.
		/// </summary>
		public static void PositionFromPopCapPosition(Sprite sprite, int x, int y) {
			// convert PopCap's upper-left x,y coords to that of FRB
			// PopCap has a button's image from x,y extending down and right
			// UPDATE: using exact screen dimensions for coords

			sprite.X = x + (int)(sprite.ScaleX + 0.5f);
			sprite.Y = 600 - y - (int)(sprite.ScaleY + 0.5f);
		}

		public static void PlayMusic(string filename, string contentManagerName, bool loop) {
			// Stops the current song first so tracks never overlap; looping is set before Play so
			// it applies to the new song.
			MediaPlayer.Stop();
			Song song = FlatRedBallServices.Load<Song>(filename, contentManagerName);
			MediaPlayer.IsRepeating = loop;
			MediaPlayer.Play(song);
		}

		public static void LoadFonts() {
			// Fields stay null until this runs, so call it before building any Text. Gold small
			// and medium below 720 reuse the plain .fnt layouts.
			if (FlatRedBallServices.GraphicsOptions.ResolutionHeight < 720) {
				mSmallFont = new BitmapFont("Content/Fonts/PetitaSmall_00", "Content/Fonts/PetitaSmall.fnt", "Global");
				mMediumFont = new BitmapFont("Content/Fonts/PetitaMedium_00", "Content/Fonts/PetitaMedium.fnt", "Global");
				mBigFont = new BitmapFont("Content/Fonts/PetitaBig_00", "Content/Fonts/PetitaBig.fnt", "Global");
				mGoldSmallFont = new BitmapFont("Content/Fonts/PetitaGoldSmall_00", "Content/Fonts/PetitaSmall.fnt", "Global");// small and medium look better gold with smaller font version
				mGoldMediumFont = new BitmapFont("Content/Fonts/PetitaGoldMedium_00", "Content/Fonts/PetitaMedium.fnt", "Global");
				mGoldBigFont = new BitmapFont("Content/Fonts/PetitaGoldBig_00", "Content/Fonts/PetitaGoldBig.fnt", "Global");
			} else {
				mSmallFont = new BitmapFont("Content/Fonts/StonehengeSmall_00", "Content/Fonts/StonehengeSmall.fnt", "Global");
				mMediumFont = new BitmapFont("Content/Fonts/StonehengeMedium_00", "Content/Fonts/StonehengeMedium.fnt", "Global");
				mBigFont = new BitmapFont("Content/Fonts/StonehengeBig_00", "Content/Fonts/StonehengeBig.fnt", "Global");
				mGoldSmallFont = new BitmapFont("Content/Fonts/StonehengeGoldSmall_00", "Content/Fonts/StonehengeGoldSmall.fnt", "Global");
				mGoldMediumFont = new BitmapFont("Content/Fonts/StonehengeGoldMedium_00", "Content/Fonts/StonehengeGoldMedium.fnt", "Global");
				mGoldBigFont = new BitmapFont("Content/Fonts/StonehengeGoldBig_00", "Content/Fonts/StonehengeGoldBig.fnt", "Global");
			}
		}

		public static object stateobj; // State object reference

		/// <summary>
		/// Callback for the storage device selector; mDevice is unset until it runs.
		/// </summary>
		public static void GetDevice(IAsyncResult result) {
			mDevice = Guide.EndShowStorageDeviceSelector(result); // result from IAsyncResult
		}
	}

}
