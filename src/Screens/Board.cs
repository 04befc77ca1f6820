/*
 * Runs one game of a light-beam puzzle on a 12x12 grid of tiles: the player places mirrors and
 * prisms so that light from a single shiner tile reaches and destroys orbs, under rules that
 * change with StaticStuff.currentGameMode and the number of players. The constructor builds the
 * drawing layers, sounds, tiles and panel sprites, then StartGame fills the board for the current
 * mode. Each frame Activity advances the effects and the dying orbs, scores finished orbs into
 * chains and combos, passes turns, runs the timers and the staged level-complete sequence driven
 * by levelFinishedTimer, and then hands input to HandleInput. Every placement goes through
 * DropCurrentTile and PlaceTile, which refresh the live and guide beams. Enlighten, Darken and
 * their Fast variants trace light paths by writing litPhase, litDir and branchID into the shared
 * tiles, and the two-player AI search relies on those marks. Tutorial dialogs move forward through
 * currentTutorialPhase from Activity, HandleInput and Unpause.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FlatRedBall;
using FlatRedBall.Math;
using FlatRedBall.Graphics;
using FlatRedBall.Graphics.Animation;

using PrismaticXNA.Screens;
using Input = FlatRedBall.Input;

namespace PrismaticXNA.Screens
{
	public class Board : Screen, PauseInterface
	{
		/// <summary>
		/// Pixel origin and cell size of the grid: the cell in column i and row j has its top-left
		/// corner at (XOFFSET + 32i, YOFFSET + 32j), so cell (4,3) starts at (201, 204).
		/// </summary>
		public const int XOFFSET = 73;
		public const int YOFFSET = 108;
		public const int TILE_SIZE = 32;

		/// <summary>
		/// tiles is indexed [x, y] in most loops; the two counts are equal, so loops that swap the
		/// roles of NUM_ROWS and NUM_COLUMNS still stay inside the array.
		/// </summary>
		public const int NUM_ROWS = 12;
		public const int NUM_COLUMNS = 12;

		public const int PUZZLEX = 661;
		public const int PUZZLEY = 350;
		/// <summary>
		/// Horizontal step between neighbouring next-piece frames: frame i is laid out from
		/// mPuzzleX + i * 47, and the digit sprites and the frame highlight use the same step.
		/// </summary>
		public const int PUZZLESPACING = 47;
		const int AWARDXOFFSET = 130;
		const int AWARDYOFFSET = 250;

		const int MONSTERS_PER_LEVEL = 50;
		/// <summary>
		/// Starting values for timeLeft; the result texts divide the time counters by 100 to show
		/// seconds, so 12000 is shown as 120.0.
		/// </summary>
		const int TIME_LIMIT = 12000;
		const int GOLD_TIME_LIMIT = 3000;

		/// <summary>
		/// particles is divided into fixed index bands; BeginExplosion activates the 50 particles
		/// from FIRST_LEVEL_PARTICLE up to, but not including, LAST_LEVEL_PARTICLE.
		/// </summary>
		const int NUM_PARTICLES = 250;
		const int FIRST_CHAIN_PARTICLE = 0;
		const int LAST_CHAIN_PARTICLE = 50;
		const int FIRST_COMBO_PARTICLE = 50;
		const int LAST_COMBO_PARTICLE = 100;
		const int FIRST_LEVEL_PARTICLE = 100;    // also the first bonus particle
		const int LAST_LEVEL_PARTICLE = 150;    // also the last bonus particle

		/// <summary>
		/// CreateParticles fills this pool four at a time (north, south, east, west), so the count
		/// must stay a multiple of 4 or the i + 3 write runs past the end of the array.
		/// </summary>
		const int NUM_TRANS_PARTICLES = 600;
		const int NUM_FREE_LEVELS = 2;    // free levels in the trial version

		/// <summary>
		/// Size of nextTiles and mNextFrames; mTileNumbers holds two digit sprites per frame, which
		/// gives 8.
		/// </summary>
		const int MAX_NEXT_TILES = 4;
		const int MAX_BRANCHES = 20;

		const int TEXTX = 743;
		const int TEXTY = 141;
		const int TEXTWIDTH = 100;
		const int TEXTSPACING = 23;
		
		/// <summary>
		/// Size of the explosion pool; when every slot is active, an orb that finishes dying gets
		/// no explosion.
		/// </summary>
		const int MAX_EXPLOSIONS = 40;
		
		const int PRISM_COST = 5;	// cost to place a prism in Points and Gold Points mode
		const int MIRROR_COST = 2;	// cost to place a mirror in Points and Gold Points mode

		/// <summary>
		/// SetupPuzzle throws when a puzzle has more pieces than this, because mGivenHintIndices
		/// and mGivenHints are allocated with exactly this many slots.
		/// </summary>
		const int MAX_PIECES = 20;	// most pieces possible in any puzzle

		const int HINT_BUTTON_X = 699;
		const int HINT_BUTTON_Y = 420;
		
		const int NUM_MIRROR_SOUNDS = 4;
		const int NUM_PRISM_SOUNDS = 3;
		
		const int FIRST_HINT_LEVEL = 5;    // first level that can use hints

		/// <summary>
		/// Value copy of one solution piece, collected while a hint is chosen; location holds grid
		/// column and row, not pixels.
		/// </summary>
		private struct TileInfo
		{
			public TileType type;
			public DirectionType orientation;
			public IntPoint location;

			/// <summary>
			/// Sets both fields together, as Tile.SetTypeAndOrientation does for real tiles.
			/// </summary>
			public void SetTypeAndOrientation(TileType t, DirectionType d)
			{
				type = t;
				orientation = d;
			}

			public void SetLocation(int x, int y)
			{
				location.mX = x;
				location.mY = y;
			}
		};

		/// <summary>
		/// Every Tile is built once in the constructor at its fixed pixel position and then reused;
		/// the game changes only its type, orientation, dying progress and lit marks.
		/// </summary>
		public Tile[,] tiles;

		int mWhoseTurn = 0;                 // 0 = Aurora, 1 = Candide
		/// <summary>
		/// Orbs destroyed by each player; AddToScore adds one to the entry for mWhoseTurn for every
		/// orb that finishes dying, whatever its point value.
		/// </summary>
		int[] mPlayerScores = new int[2];

		#region Sounds
		/// <summary>
		/// DropCurrentTile plays one of these at random, using the NUM_ constants as the modulus,
		/// so the array sizes must match them.
		/// </summary>
		private SoundEffect[] MirrorPlacingSounds;
		private SoundEffect[] PrismPlacingSounds;
		private SoundEffect[] MonsterDeathSounds;
		private SoundEffect FinalMonsterDeathSound;
		private SoundEffect[] ChainRewardSounds;
		private SoundEffect DoubleSound;
		private SoundEffect TripleSound;
		private SoundEffect AstoundingSound;
		private SoundEffect ExplosionSound;
		private SoundEffect AuroraWinsSound;
		private SoundEffect CandideWinsSound;
		private Song LevelEndingMusic;
		#endregion

		/// <summary>
		/// The piece held under the cursor, drawn at half alpha; the SelectedPuzzleFrame setter
		/// gives it its type, except in timed modes, where it is taken from the front of nextTiles.
		/// </summary>
		Tile currentTile;
		/// <summary>
		/// In timed modes this is a queue that moves forward one place per placement; in other
		/// modes it only displays the three fixed kinds (north mirror, east mirror, prism).
		/// </summary>
		Tile[] nextTiles;
		FlatRedBall.Sprite mCurrentTileHighlight;
		FlatRedBall.Sprite[] mNextFrames;
		/// <summary>
		/// Two digit sprites per frame: index 2k holds the tens digit and index 2k + 1 the ones
		/// digit of the count for frame k.
		/// </summary>
		FlatRedBall.Sprite[] mTileNumbers;
		
		FlatRedBall.Sprite mTutorialHighlight = null;	// flashes around pieces when teaching the user about them

		/// <summary>
		/// Null while the window is closed; much of Activity and HandleInput reads mBeams == null
		/// as "light is off".
		/// </summary>
		Beam mBeams = null;
		/// <summary>
		/// Preview of the light path, rebuilt by RefreshGuideBeam after every PlaceTile and after a
		/// piece is picked up.
		/// </summary>
		Beam mGuideBeams = null;
		/// <summary>
		/// Rebuilt from mShinerX and mShinerY by RefreshTestBeam during the AI search; BeamExists
		/// consults it for BeamType.TestBeam.
		/// </summary>
		Beam mTestBeams = null;            // beams used to test different placements
		FlatRedBall.Sprite mStartBeam;
		/// <summary>
		/// Counts from 1 to 30 frames after OpenWindow; at 30 TurnOnTheLights runs and the count
		/// stays there, so the window cannot reopen until DestroyAllBeams sets it back to 0.
		/// </summary>
		int beamTimer = 0;                  // non-zero means window is open

		Particle[] particles;
		Transitioner[] transParticles;
		Explosion[] explosions;
		/// <summary>
		/// Pop-up counters for chain length, combo size and time added; Activity updates them at
		/// half speed once the board has no orbs left.
		/// </summary>
		ChainReward chainReward;
		ChainReward comboReward;
		ChainReward timeReward;

		FlatRedBall.Sprite mDarkBackground;
		FlatRedBall.Sprite mLightBackground;
		/// <summary>
		/// Set by SetBackgroundImage; CreateParticles builds the transitioner animation from it, so
		/// a background must be chosen before particles are created.
		/// </summary>
		Texture2D mTransitionerImage;

		FlatRedBall.Graphics.Text mNameText;
		FlatRedBall.Graphics.Text mLevelText;
		FlatRedBall.Graphics.Text mScoreTitleText;
		FlatRedBall.Graphics.Text mScoreText;
		FlatRedBall.Graphics.Text mGlassTitleText;
		FlatRedBall.Graphics.Text mGlassText;
		FlatRedBall.Sprite mLevelComplete;
		FlatRedBall.Graphics.Text mFirstBonusText;
		FlatRedBall.Graphics.Text mSecondBonusText;
		/// <summary>
		/// The three result lines are shown one at a time at levelFinishedTimer 50, 100 and 150.
		/// </summary>
		FlatRedBall.Graphics.Text mRatingText;

		FlatRedBall.Sprite mHintButton;
		FlatRedBall.Sprite mHintOverlay;
		FlatRedBall.Graphics.Text mHintText;
		FlatRedBall.Sprite mHintRollover;

		/// <summary>
		/// Timer widgets, shown only in the two timed modes; Activity resizes mTimerBar from
		/// timeLeft.
		/// </summary>
		FlatRedBall.Sprite mTimerHighlight;
		FlatRedBall.Sprite mTimerFrame;
		FlatRedBall.Sprite mTimerBackground;
		FlatRedBall.Sprite mTimerBar;

		/// <summary>
		/// Two-player score panel, hidden in one-player games.
		/// </summary>
		FlatRedBall.Sprite mScoresFrame;
		FlatRedBall.Sprite[] mScoreDividers;
		FlatRedBall.Graphics.Text mAuroraText;
		FlatRedBall.Graphics.Text mFairyText;
		FlatRedBall.Graphics.Text[] mPlayerScoreTexts;

		/// <summary>
		/// Button visibility also serves as state: HandleInput decides what A does by checking
		/// whether mRestartButton or mNextLevelButton is visible.
		/// </summary>
		FlatRedBall.Sprite mNextLevelButton;
		FlatRedBall.Sprite mRestartButton;
		FlatRedBall.Sprite mMenuButton;
		FlatRedBall.Sprite mPauseMenu;

		/// <summary>
		/// Grid cell under the cursor; HandleInput wraps it from one edge to the opposite one, so
		/// it always stays within 0..11.
		/// </summary>
		int mMouseTileX;
		int mMouseTileY;
		int mSelectedPuzzleFrame;
		/// <summary>
		/// Set only by RandomlyPlaceTile; RefreshTestBeam starts the AI's test beam from this cell.
		/// </summary>
		int mShinerX;
		int mShinerY;             // used when testing different placements
		
		/// <summary>
		/// Choosing a frame sets currentTile: 0 is a north mirror, 1 an east mirror and 2 a prism.
		/// In the two points modes glass pays for pieces, so the stock is ignored; elsewhere a kind
		/// with no stock leaves the cursor holding TileType.NONE. The setter then moves the frame
		/// highlight, for example to mPuzzleX + 92 for frame 2.
		/// </summary>
		int SelectedPuzzleFrame
		{
			get { return mSelectedPuzzleFrame; }
			set
			{
				mSelectedPuzzleFrame = value;
				switch (mSelectedPuzzleFrame)
				{
					case 0:
						if (numNorthMirrorsAvailable > 0 || StaticStuff.currentGameMode == GameMode.BIG_POINTS || StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
						{
							currentTile.SetTypeAndOrientation(TileType.MIRROR, DirectionType.NORTH);
						}
						else
						{
							currentTile.SetTypeAndOrientation(TileType.NONE);
						}
						break;
					case 1:
						if (numEastMirrorsAvailable > 0 || StaticStuff.currentGameMode == GameMode.BIG_POINTS || StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
						{
							currentTile.SetTypeAndOrientation(TileType.MIRROR, DirectionType.EAST);
						}
						else
						{
							currentTile.SetTypeAndOrientation(TileType.NONE);
						}
						break;
					case 2:
						if (numPrismsAvailable > 0 || StaticStuff.currentGameMode == GameMode.BIG_POINTS || StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
						{
							currentTile.SetTypeAndOrientation(TileType.PRISM, DirectionType.NODIR);
						}
						else
						{
							currentTile.SetTypeAndOrientation(TileType.NONE);
						}
						break;
					default:
						// Frame 3 is never reached by the shoulder buttons: they are disabled in
						// the timed modes, the only modes that show four frames.
						throw new InvalidOperationException("Illegal value for SelectedPuzzleFrame.");
				}
				// The setter also runs from SetupPuzzle inside the constructor, before
				// CreateSprites has made the highlight, so it can be null here.
				if (mFrameHighlight != null)
				{
					// Moves the highlight over frame mSelectedPuzzleFrame, two pixels left of that
					// frame's piece, at the row where the pieces are drawn.
					StaticStuff.PositionFromPopCapPosition(mFrameHighlight, mPuzzleX - 2 + mSelectedPuzzleFrame * PUZZLESPACING, 348);
				}
			}
		}
		int spawnRate;                      // how long until an orb reappears
		int spawnTimer;
		/// <summary>
		/// Changed only through SetLevelAndOrbNumber, which also picks the background image and the
		/// orb count.
		/// </summary>
		int currentLevel;
		int numOrbs;                        // how many orbs appear at start of game
		/// <summary>
		/// Value that stands for a full timer bar; combo bonuses can push timeLeft above it, and
		/// the bar is then drawn full.
		/// </summary>
		float timeStartedWith;
		float timeLeft;                      // in hundredths of seconds
		int totalScore;
		/// <summary>
		/// At the end of a puzzle, displayedBonus counts toward levelBonus by mScoreIncrement each
		/// frame, and GetRatingText shows the running value.
		/// </summary>
		int levelBonus;
		int displayedBonus;
		int mScoreIncrement;
		/// <summary>
		/// Orbs that have started their death animation and have not finished it; while it is above
		/// zero the chain is still running and turns do not pass.
		/// </summary>
		int numDyingMonsters;
		int numMonstersKilled;
		/// <summary>
		/// Remembered for the reward pop-ups: lastChainLength is a finished chain of two or more
		/// orbs, lastComboSize is the number of orbs that finished in the same frame.
		/// </summary>
		int lastChainLength;
		int lastComboSize;
		/// <summary>
		/// The level... counters are reset by ResetLevelVariables and read only by the end-of-level
		/// texts and rating.
		/// </summary>
		int levelChainCount;                // number of chains in current level
		int levelOrbsinChainsCount;         // number of orbs destroyed by chains in current level
		int levelChainBonus;                // total points earned for chains in current level
		int levelGlassUsed;                 // glass used in current level (for display at end)
		int levelMirrorsUsed;               // mirrors placed in current level (for display at end)
		int levelPrismsUsed;                // prisms placed in current level (for display at end)
		float levelTimeAdded;               // time added in current level (for display at end)
		float levelTimeUsed;                // time used in current level (for display at end)
		/// <summary>
		/// Once set, Activity skips all game logic, but HandleInput still runs so the restart and
		/// pause buttons keep working.
		/// </summary>
		bool gameOver;
		int numMonsters;
		/// <summary>
		/// 0 during play; set to 1 when the last orb dies, then increased every frame, which drives
		/// the staged results at 50, 100, 150 and 200, and progression at 400.
		/// </summary>
		int levelFinishedTimer;
		/// <summary>
		/// Counts down once per frame; reaching 0 moves the tutorial to its next step, and
		/// HandleInput sets it to 1 or 30 to time that step.
		/// </summary>
		int tutorialTimer;
		
		/// <summary>
		/// Glass is earned through AddToScore and spent at PRISM_COST or MIRROR_COST per piece; in
		/// the points modes the game ends when less than 2 is left once the beam is on.
		/// </summary>
		float glassStockpile;               // for GAMEMODE_BIG
		int currentChainLength;             // How many orbs we've destroyed since the beams started

		/// <summary>
		/// Pieces still in stock per kind; they change only through SetNumNorthMirrors,
		/// SetNumEastMirrors and SetNumPrisms, which keep the digit sprites in step.
		/// </summary>
		int numNorthMirrorsAvailable;
		int numEastMirrorsAvailable;
		int numPrismsAvailable;
		/// <summary>
		/// Number of solution pieces in the current puzzle; it caps how many hints can be given.
		/// </summary>
		int numTotalPieces;
		
		/// <summary>
		/// Game time at which each sound last started; a sound is skipped if it already played at
		/// the same TimeManager.CurrentTime, and -1 means never.
		/// </summary>
		double lastTimeHitSFXplayed;
		double lastTimeDeathSFXplayed;
		
		/// <summary>
		/// Number of piece frames shown, and the upper bound the shoulder buttons wrap around; it
		/// must be set before ResetGameVariables works out mPuzzleX.
		/// </summary>
		int numVisibleNextTiles;
		
		TutorialPhase currentTutorialPhase;

		int glowingTimer;                   // how much glow the current tile should have
		bool glowingReverse = false;        // whether the current tile is getting more or less glowy
		
		/// <summary>
		/// Set by Pause and cleared by Unpause, the PauseInterface members; while it is true,
		/// Activity hands the frame to mDialog instead of HandleInput.
		/// </summary>
		bool paused = false;                // whether we're on the pause menu
		
		/// <summary>
		/// The top layer, for dialogs that must be drawn above the board and the panel.
		/// </summary>
		public FlatRedBall.Graphics.Layer DialogLayer
		{
			get { return mTopLayer; }
		}

		#region hint variables
		FlatRedBall.Sprite mFrameHighlight;
		bool mHaveCheckedPlayerMoves;      // Used to prevent multiple AI checks in two player.
		/// <summary>
		/// Number of slots in use in both mGivenHintIndices and mGivenHints; puzzle setup and mode
		/// switches clear the hint tiles and set it back to 0.
		/// </summary>
		int mNumHintsGiven;
		/// <summary>
		/// Each entry is the position of a piece in the order HandleInput's hint scan meets
		/// solution pieces (rows outer, columns inner), so a piece keeps the same index across
		/// requests.
		/// </summary>
		int[] mGivenHintIndices;           // We use this to keep track of hints we've already given,
												// so the player is not able to use more hints than we have tiles.
		Tile[] mGivenHints;
		int mHintRolloverAlpha = 0;
		/// <summary>
		/// Worked out in ResetGameVariables as 755 - 47 * frames / 2 with integer division: 2
		/// frames give 708, 3 give 685 and 4 give 661.
		/// </summary>
		int mPuzzleX;                      // x-value of the next tile frames.  Changes in 3-piece game modes.
		#endregion

		/// <summary>
		/// The single pad all input is read from, chosen by StaticStuff.controllerIndex when the
		/// board is built.
		/// </summary>
		FlatRedBall.Input.Xbox360GamePad gamepad;

		/// <summary>
		/// The dialog most recently shown; each new line replaces the reference, and Activity
		/// forwards frames to it while paused.
		/// </summary>
		SpeechDialog mDialog;

		FlatRedBall.Sprite mHintButtonAnimation;
		FlatRedBall.Sprite mHintPieceAnimation;

		/// <summary>
		/// The constructor adds these layers in order from mBackgroundLayer to mTopLayer; Destroy
		/// removes all six.
		/// </summary>
		FlatRedBall.Graphics.Layer mBackgroundLayer;
		FlatRedBall.Graphics.Layer mBeamLayer;
		FlatRedBall.Graphics.Layer mTileLayer;
		FlatRedBall.Graphics.Layer mParticleLayer;
		FlatRedBall.Graphics.Layer mPanelLayer;
		FlatRedBall.Graphics.Layer mTopLayer;


		Texture2D mOrbCrack;
		
		/// <summary>
		/// Construction order matters. SetLevelAndOrbNumber(1) picks the transitioner image that
		/// CreateParticles needs, currentTile must exist before puzzle setup selects a frame,
		/// numVisibleNextTiles must be known before ResetGameVariables works out mPuzzleX, and
		/// CreateSprites positions its frames from that value. StartGame then fills the board for
		/// the current mode.
		/// </summary>
		public Board() : base("", "Board")
		{
			mBackgroundLayer = SpriteManager.AddLayer();
			mBeamLayer = SpriteManager.AddLayer();
			mTileLayer = SpriteManager.AddLayer();
			mParticleLayer = SpriteManager.AddLayer();
			mPanelLayer = SpriteManager.AddLayer();
			mTopLayer = SpriteManager.AddLayer();

			// The controller index is read once here; changing StaticStuff.controllerIndex later
			// does not affect this screen.
			gamepad = FlatRedBall.Input.InputManager.Xbox360GamePads[(int)StaticStuff.controllerIndex];

			mPlayerScores = new int[2] { 0, 0 };

			nextTiles = new Tile[MAX_NEXT_TILES];
			mGivenHintIndices = new int[MAX_PIECES];
			mGivenHints = new Tile[MAX_PIECES];

			// Each placing sound array is sized by its NUM_ constant, which DropCurrentTile uses
			// as the modulus when it picks one at random.
			MirrorPlacingSounds = new SoundEffect[NUM_MIRROR_SOUNDS];
			MirrorPlacingSounds[0] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/placeMirror1", ContentManagerName);
			MirrorPlacingSounds[1] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/placeMirror2", ContentManagerName);
			MirrorPlacingSounds[2] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/placeMirror3", ContentManagerName);
			MirrorPlacingSounds[3] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/placeMirror4", ContentManagerName);
			
			PrismPlacingSounds = new SoundEffect[NUM_PRISM_SOUNDS];
			PrismPlacingSounds[0] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/placePrism1", ContentManagerName);
			PrismPlacingSounds[1] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/placePrism1", ContentManagerName);
			PrismPlacingSounds[2] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/placePrism1", ContentManagerName);

			MonsterDeathSounds = new SoundEffect[3];
			MonsterDeathSounds[0] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/shatter1", ContentManagerName);
			MonsterDeathSounds[1] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/shatter2", ContentManagerName);
			MonsterDeathSounds[2] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/shatter3", ContentManagerName);

			// Ten chain sounds; Activity plays entry chain - 1 and uses the last entry for chains
			// of 10 or more.
			ChainRewardSounds = new SoundEffect[10];
			ChainRewardSounds[0] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain1", ContentManagerName);
			ChainRewardSounds[1] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain2", ContentManagerName);
			ChainRewardSounds[2] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain3", ContentManagerName);
			ChainRewardSounds[3] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain4", ContentManagerName);
			ChainRewardSounds[4] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain5", ContentManagerName);
			ChainRewardSounds[5] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain6", ContentManagerName);
			ChainRewardSounds[6] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain7", ContentManagerName);
			ChainRewardSounds[7] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain8", ContentManagerName);
			ChainRewardSounds[8] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain9", ContentManagerName);
			ChainRewardSounds[9] = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/chain10", ContentManagerName);

			FinalMonsterDeathSound = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/final shatter", ContentManagerName);
			DoubleSound = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/combo double", ContentManagerName);
			TripleSound = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/combo triple", ContentManagerName);
			AstoundingSound = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/combo astounding", ContentManagerName);
			ExplosionSound = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/explosion", ContentManagerName);

			LevelEndingMusic = FlatRedBallServices.Load<Song>(@"Content/Music/level ending", ContentManagerName);

			StaticStuff.PlayMusic("Content/Music/gameplay", ContentManagerName, true);

			tiles = new Tile[NUM_ROWS, NUM_COLUMNS];

			for (int i = 0; i < NUM_ROWS; i++)
			{
				for (int j = 0; j < NUM_COLUMNS; j++)
				{
					// Column i and row j give the cell's pixel position, so tiles[11, 11] sits at
					// (425, 460).
					tiles[i, j] = new Tile(XOFFSET + i * TILE_SIZE, YOFFSET + j * TILE_SIZE, ContentManagerName, mTileLayer);
				}
			}

			mBeams = null;
			mGuideBeams = null;

			mMouseTileX = 0;
			mMouseTileY = 0;
			mSelectedPuzzleFrame = 0;


			// Besides the level number, this picks the background, which sets mTransitionerImage
			// before CreateParticles reads it.
			SetLevelAndOrbNumber(1);
			spawnRate = 400; //tempo variable
			spawnTimer = spawnRate;

			lastTimeHitSFXplayed = -1.0;
			lastTimeDeathSFXplayed = -1.0;

			// No tutorial by default; StartGame and OpenTutorialIfNeeded switch to a tutorial
			// phase when the user's flags ask for one.
			currentTutorialPhase = TutorialPhase.DONE;

			#region Hint stuff
			glowingTimer = 250;
			glowingReverse = false;

			paused = false;
			mHintRolloverAlpha = 0;
			#endregion

			mNextLevelButton = null;
			mRestartButton = null;
			mMenuButton = null;

			// Created before puzzle setup because the SelectedPuzzleFrame setter writes into
			// currentTile.
			currentTile = new Tile(ContentManagerName, mPanelLayer);
			currentTile.alpha = 0.5f;
			nextTiles = new Tile[MAX_NEXT_TILES];
			for (int i = 0; i < MAX_NEXT_TILES; i++) nextTiles[i] = new Tile(ContentManagerName, mPanelLayer);

			// Only the frame count depends on the mode here; the board itself is filled later by
			// StartGame.
			if (StaticStuff.currentGameMode == GameMode.PUZZLE
				|| StaticStuff.currentGameMode == GameMode.LIMITED_PIECES
				|| StaticStuff.currentGameMode == GameMode.GOLD_PIECES
				|| StaticStuff.currentGameMode == GameMode.BIG_POINTS
				|| StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
			{
				if (StaticStuff.currentGameMode == GameMode.PUZZLE)
				{
					// The panel sprites do not exist yet, so the stock counts that SetupPuzzle
					// sets are not drawn here; CreateSprites applies them again once mTileNumbers
					// exists.
					SetLevelAndOrbNumber(StaticStuff.puzzle);
					SetupPuzzle(currentLevel);
					numVisibleNextTiles = 3;
				}
				else if (StaticStuff.currentGameMode == GameMode.LIMITED_PIECES
					|| StaticStuff.currentGameMode == GameMode.BIG_POINTS)
				{
					// Two frames in the two-player game, which means mirrors only, since prism
					// placement in the points modes requires a single player.
					if (StaticStuff.numPlayers > 1)
					{
						numVisibleNextTiles = 2;
					}
					else
					{
						numVisibleNextTiles = 3;
					}
				}
				else if (StaticStuff.currentGameMode == GameMode.GOLD_PIECES
					|| StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
				{
					numVisibleNextTiles = 3;
				}
			}
			else
			{
				// The timed modes show the current piece plus four queued ones.
				numVisibleNextTiles = 4;
			}

			// Loads sounds and textures that gameplay loads again by name, so those later loads
			// find them already in the content manager.
			PreloadAssets();

			// Runs before CreateSprites so that mPuzzleX is set; it skips the frame sprites while
			// mNextFrames is still null.
			ResetGameVariables();
			CreateSprites();
			CreateParticles();		// creates fire and chain particles
			CreateTexts();

			CreateButtons();

			// StartGame resets the variables again and places the shiner, the orbs and the stock
			// for the mode.
			StartGame();
		}

		/// <summary>
		/// Builds three effect pools once: spark particles, transitioners in four directions, and
		/// the explosion pool. Each sprite goes on the particle layer and into mSprites.
		/// </summary>
		private void CreateParticles()
		{
			Texture2D starTexture = FlatRedBallServices.Load<Texture2D>("Content/Images/sparkfx", ContentManagerName);
			AnimationChain tempAnim = StaticStuff.CreateBackwardsAnimationChain(starTexture, 15, 20);

			particles = new Particle[NUM_PARTICLES];

			int i;

			for (i = 0; i < NUM_PARTICLES; i++)
			{
				particles[i] = new Particle(SpriteManager.AddSprite(tempAnim));
				SpriteManager.AddToLayer(particles[i].VisibleRepresentation, mParticleLayer);
				mSprites.Add(particles[i].VisibleRepresentation);
			}

			AnimationChain transAnimation = StaticStuff.CreateAnimationChain(mTransitionerImage, 19, 20);

			transParticles = new Transitioner[NUM_TRANS_PARTICLES];
			// Steps by four so every group holds one transitioner per direction in the order
			// north, south, east, west.
			for (i = 0; i < NUM_TRANS_PARTICLES; i += 4)
			{
				transParticles[i] = new Transitioner(SpriteManager.AddSprite(transAnimation), DirectionType.NORTH);
				SpriteManager.AddToLayer(transParticles[i].VisibleRepresentation, mParticleLayer);
				mSprites.Add(transParticles[i].VisibleRepresentation);

				transParticles[i + 1] = new Transitioner(SpriteManager.AddSprite(transAnimation), DirectionType.SOUTH);
				SpriteManager.AddToLayer(transParticles[i + 1].VisibleRepresentation, mParticleLayer);
				mSprites.Add(transParticles[i + 1].VisibleRepresentation);

				transParticles[i + 2] = new Transitioner(SpriteManager.AddSprite(transAnimation), DirectionType.EAST);
				SpriteManager.AddToLayer(transParticles[i + 2].VisibleRepresentation, mParticleLayer);
				mSprites.Add(transParticles[i + 2].VisibleRepresentation);
				
				transParticles[i + 3] = new Transitioner(SpriteManager.AddSprite(transAnimation), DirectionType.WEST);
				SpriteManager.AddToLayer(transParticles[i + 3].VisibleRepresentation, mParticleLayer);
				mSprites.Add(transParticles[i + 3].VisibleRepresentation);
			}

			CreateExplosions();
		}
		/// <summary>
		/// Rebuilds the explosion pool. GoToBonusMode calls it again after changing the mode, and
		/// the mode decides whether each slot is a static gold pile or the animated explosion.
		/// </summary>
		private void CreateExplosions()
		{
			int i;
			// The old pool's sprites are removed first so repeated calls do not leave old
			// explosions on screen.
			if (explosions != null)
			{
				for (i = 0; i < MAX_EXPLOSIONS; i++)
				{
					SpriteManager.RemoveSprite(explosions[i].VisibleRepresentation);
				}
			}

			AnimationChain explosionChain = Explosion.CreateAnimationChain(ContentManagerName);
			explosions = new Explosion[MAX_EXPLOSIONS];
			for (i = 0; i < MAX_EXPLOSIONS; i++)
			{
				if (StaticStuff.currentGameMode == GameMode.GOLD_TIMED
					|| StaticStuff.currentGameMode == GameMode.GOLD_POINTS
					|| StaticStuff.currentGameMode == GameMode.GOLD_PIECES)
				{
					explosions[i] = new Explosion(SpriteManager.AddSprite("Content/Images/goldpile", ContentManagerName));
				}
				else
				{
					explosions[i] = new Explosion(SpriteManager.AddSprite(explosionChain));
				}
				SpriteManager.AddToLayer(explosions[i].VisibleRepresentation, mParticleLayer);
				mSprites.Add(explosions[i].VisibleRepresentation);
			}
		}
		/// <summary>
		/// Removes the six layers the constructor added, in the same order.
		/// </summary>
		public override void Destroy()
		{
			// Clear out drawable objects here
			SpriteManager.RemoveLayer(mBackgroundLayer);
			SpriteManager.RemoveLayer(mBeamLayer);
			SpriteManager.RemoveLayer(mTileLayer);
			SpriteManager.RemoveLayer(mParticleLayer);
			SpriteManager.RemoveLayer(mPanelLayer);
			SpriteManager.RemoveLayer(mTopLayer);
		}
		/// <summary>
		/// Per-frame loop. An open pause menu takes all input and freezes everything else.
		/// Otherwise Activity advances the effects, lets dying orbs progress and scores those that
		/// finish, runs turn, timer and end-of-level logic while the game is live, and then hands
		/// input to the dialog or HandleInput.
		/// </summary>
		public override void Activity(bool firstTimeCalled)
		{
			base.Activity(firstTimeCalled);

			// Returning early also stops the timers and orb deaths for as long as the menu is
			// open.
			if (mPauseMenu.Visible)
			{
				HandlePausedInput();
				return;
			}

			#region Hint flashing

			// Swings the tutorial square's alpha between 0 and 1 at 2 per second, so one fade up
			// and down takes one second.
			if (mTutorialHighlight != null)
			{
				if (mTutorialHighlight.AlphaRate > 0 && mTutorialHighlight.Alpha >= 1.0f)
				{
					mTutorialHighlight.AlphaRate = -2.0f;
				}
				if (mTutorialHighlight.AlphaRate < 0 && mTutorialHighlight.Alpha <= 0.0f)
				{
					mTutorialHighlight.AlphaRate = 2.0f;
				}
			}

			#endregion
			#region Hint Animation

			// Both hint animations play once and hide when the button animation completes its
			// cycle.
			if (mHintButtonAnimation.Visible == true && mHintButtonAnimation.JustCycled == true)
			{
				mHintButtonAnimation.Visible = false;
				mHintButtonAnimation.Animate = false;
				mHintPieceAnimation.Visible = false;
				mHintPieceAnimation.Animate = false;
			}
			#endregion

			int i;
			for (i = 0; i < NUM_PARTICLES; i++)
			{
				particles[i].Activity();
			}
			for (i = 0; i < mNumHintsGiven; i++)
			{
				mGivenHints[i].Update(TimeManager.SecondDifference);
			}

			// At most two transitioners per frame of levelFinishedTimer are handled, so none run
			// during play; by frame 100 the first 200 are running. New ones are started only
			// before frame 360.
			for (i = 0; i < NUM_TRANS_PARTICLES && i < levelFinishedTimer * 2; i++)
			{
				transParticles[i].Activity();

				if (levelFinishedTimer > 0 && levelFinishedTimer < 360 && !transParticles[i].isAlive)
				{
					transParticles[i].Activate(levelFinishedTimer);
				}
			}

			for (i = 0; i < MAX_EXPLOSIONS; i++)
			{
				if (explosions[i].active)
				{
					explosions[i].Update();
				}
			}

			// The pop-ups advance half as fast once no orbs are left.
			if (chainReward.active) { if (numMonsters == 0) chainReward.Update(0.005f); else chainReward.Update(0.01f); }
			if (comboReward.active) { if (numMonsters == 0) comboReward.Update(0.005f); else comboReward.Update(0.01f); }
			if (timeReward.active) { if (numMonsters == 0) timeReward.Update(0.005f); else timeReward.Update(0.01f); }

			// Open the window
			if (beamTimer > 0 && beamTimer < 30)
			{
				// The count keeps going until it reaches 30; it then stays at 30, so this block
				// does no more work until DestroyAllBeams resets it.
				beamTimer++;
				if (beamTimer == 30)
				{
					TurnOnTheLights();
				}
			}

			if (mBeams != null) mBeams.Update();
			if (mGuideBeams != null) mGuideBeams.Update();

			// Swings glowingTimer between 0 and 255 in steps of 5, one step per frame.
			if (glowingReverse)
			{
				glowingTimer -= 5;
				if (glowingTimer <= 0) glowingReverse = false;
			}
			else
			{
				glowingTimer += 5;
				if (glowingTimer >= 255) glowingReverse = true;
			}

			// Level-complete reveal: the bright background shows a centre square of its texture
			// that grows with the timer. halfWidth is timer / 720 up to 0.5, so at frame 180 the
			// middle half of the texture is shown, and from frame 360 all of it.
			if (levelFinishedTimer > 0)
			{
				levelFinishedTimer++;
				mLightBackground.Visible = true;
				mLightBackground.PixelSize = 0.5f;
				float halfWidth = System.Math.Min(levelFinishedTimer / 720f, 0.5f);
				mLightBackground.TopTextureCoordinate = 0.5f - halfWidth;
				mLightBackground.BottomTextureCoordinate = 0.5f + halfWidth;
				mLightBackground.LeftTextureCoordinate = 0.5f - halfWidth;
				mLightBackground.RightTextureCoordinate = 0.5f + halfWidth;
			}
			

			// HandleInput sets the timer to 1 when the right piece is chosen and to 30 when it is
			// placed on the right cell, so the next tutorial step starts one frame or half a
			// second later.
			if (tutorialTimer > 0)
			{
				tutorialTimer--;
				if (tutorialTimer == 0)
				{
					if(currentTutorialPhase == TutorialPhase.CHOOSEMIRROR)
					{
						currentTutorialPhase = TutorialPhase.PLACEMIRROR;
						mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
							"Now move the cursor to the the flashing square and press A to place the mirror there.",
							false);
						// The flashing square at (4, 3) is the same cell HandleInput requires in
						// the PLACEMIRROR phase.
						CreateFlashingSquare(4, 3);
					}
					else if (currentTutorialPhase == TutorialPhase.PLACEMIRROR)
					{
						SpriteManager.RemoveSprite(mTutorialHighlight);
						mTutorialHighlight = null;
						currentTutorialPhase = TutorialPhase.CHOOSEPRISMINTRO;
						mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400,
							"That should do it.  Let's see what happens when I open the window.",
							false);
					}
					else if (currentTutorialPhase == TutorialPhase.CHOOSEPRISM)
					{
						currentTutorialPhase = TutorialPhase.PLACEPRISM;
						mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
							"Now place it on the flashing square.",
							false);
						// The cell (5, 5) is the one HandleInput requires in the PLACEPRISM phase.
						CreateFlashingSquare(5, 5);
					}
					else if (currentTutorialPhase == TutorialPhase.PLACEPRISM)
					{
						SpriteManager.RemoveSprite(mTutorialHighlight);
						mTutorialHighlight = null;
						currentTutorialPhase = TutorialPhase.NEWLEVEL;
						mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400,
							"I think that will work.  Let me try opening the window.",
							false);
					}
				}
			}

			// Counts the orbs that finish dying in this frame; two or more in one frame count as a
			// combo.
			int numLightedThisTick = 0;     // How many orbs the light can hit
			// Scan position in the explosion pool, kept across the whole grid so each new death
			// searches from the last slot used; afterwards it points near the last explosion,
			// where the chain pop-up is placed.
			int newExplosion = 0;
			int x, y;
			for (x = 0; x < NUM_COLUMNS; x++)
			{
				for (y = 0; y < NUM_ROWS; y++)
				{
					// A dying orb advances by elapsed time scaled by 1 + chain / 10, so with 5
					// orbs already in the chain it runs at 1.5 times real time.
					if (tiles[x, y].GetType() == TileType.MONSTER && tiles[x, y].dying != 0.0f)
					{
						if (numMonsters == numDyingMonsters)		// final monster dies faster!
						{
							// When every remaining orb is already dying, each of them advances at
							// 0.8 times real time instead of the chain-scaled rate.
							tiles[x, y].Update(TimeManager.SecondDifference * 0.8f);
						}
						else
						{
							tiles[x, y].Update(TimeManager.SecondDifference * (1 + ((float)currentChainLength / 10.0f)));
						}

						// When an orb finishes, it scores ten times its position in the chain: a
						// chain of three gives 10 + 20 + 30 = 60. levelChainBonus adds the count
						// before the increment, which gives 0 + 1 + 2 = 3 for that chain.
						if (tiles[x, y].dying >= 1.0f)
						{
							numLightedThisTick++;
							numMonstersKilled++;
							levelChainBonus += currentChainLength;
							AddToScore(++currentChainLength * 10);
							tiles[x, y].SetTypeAndOrientation(TileType.NONE);
							numMonsters--;
							numDyingMonsters--;
							while (newExplosion < MAX_EXPLOSIONS && explosions[newExplosion].active) newExplosion++;
							// The explosion sprite is placed 36 pixels up and left of the tile's
							// position.
							if (newExplosion < MAX_EXPLOSIONS) explosions[newExplosion].Activate(tiles[x, y].location.mX - 36, tiles[x, y].location.mY - 36);

							// Orbs finishing in the same frame share one death sound; the last orb
							// of the board gets its own sound.
							if (lastTimeDeathSFXplayed != TimeManager.CurrentTime)
							{
								lastTimeDeathSFXplayed = TimeManager.CurrentTime;
								if (numMonsters == 0)
								{
									FinalMonsterDeathSound.Play();
								}
								else
								{
									MonsterDeathSounds[FlatRedBallServices.Random.Next()%3].Play();
								}
								// Chain sounds play only while orbs that are not dying remain;
								// currentChainLength is already at least 1 here, so the index is
								// at least 0.
								if (numMonsters - numDyingMonsters > 0)
								{
									if (currentChainLength >= 10)
									{
										ChainRewardSounds[9].Play();
									}
									else
									{
										ChainRewardSounds[currentChainLength - 1].Play();
									}
								}
							}
						}
					}
					else
					{
						// Tiles that are not dying orbs advance by a fixed 0.01 each frame instead
						// of by elapsed time.
						tiles[x, y].Update(0.01f);
					}
				}
			}

			// Scoring, turns, timers and the level-end sequence run only in live play.
			if (!gameOver && !paused)
			{
				if (numLightedThisTick > 0 && mBeams != null)
				{
					// When an orb disappears the beam is refreshed against the changed board.
					mBeams.Refresh(this, 0, ContentManagerName);
				}
				// Combo handling. In Timed mode each orb of the combo adds 100 to timeLeft;
				// levelTimeAdded and the pop-up receive that amount divided by the level's drain
				// rate, so a 3-orb combo on level 6 adds 300 to the clock and 150 to the display.
				if (numLightedThisTick > 1)
				{
					lastComboSize = numLightedThisTick;
					comboReward.Activate(lastComboSize, 168, -52);
					if (StaticStuff.currentGameMode == GameMode.TIMED)
					{
						timeLeft += lastComboSize * 100;
						float temp = (lastComboSize * 100) / (1 + (float)(currentLevel - 1) / 5.0f);
						levelTimeAdded += temp;
						timeReward.Activate((int)temp, 168, 430);
					}

					// The combo sound follows the combo size (2, 3, or more) and is skipped when
					// the board is clear.
					if (numMonsters > 0)
					{
						if (lastComboSize == 2) DoubleSound.Play();
						else if (lastComboSize == 3) TripleSound.Play();
						else AstoundingSound.Play();
					}
				}
				// Everything in this block runs only once the chain has settled and no orb is
				// dying.
				if (numDyingMonsters == 0)
				{
					// The turn passes only after a chain that destroyed at least one orb.
					if (currentChainLength > 0)
					{
						// Once the chain stops, it's the other player's turn:
						mWhoseTurn++;
						if (mWhoseTurn == StaticStuff.numPlayers) mWhoseTurn = 0;
					}
					// In a two-player game, if it's the non-AI player's turn
					// we should check to see if the AI can make a move and,
					// if not, then end the game.

					if (StaticStuff.numPlayers > 1 &&
						mWhoseTurn == 0 &&
						numMonsters > 0 &&
						!mHaveCheckedPlayerMoves)
					{
						// A one-ply search with placePiece false only checks whether any mirror
						// could light an orb; finding none ends the game. mHaveCheckedPlayerMoves
						// keeps the check to once per turn.
						if (MakeAIMove(1, 1, false) == 0) EndGame();
						mHaveCheckedPlayerMoves = true;
					}
					// If it's the AI's turn and it can't find a move, then
					// end the game.
					if (mWhoseTurn == 1 && numMonsters > 0) 
					{
						// On the AI's turn the search looks one reply ahead (depth 2) and places
						// the best mirror; if no mirror lights an orb, the game ends.
						if (MakeAIMove(2, 1, true) == 0) EndGame();
						mHaveCheckedPlayerMoves = false;
					}
					// Only chains of two or more orbs are counted and shown.
					if (currentChainLength > 1)
					{
						levelOrbsinChainsCount += currentChainLength;
						lastChainLength = currentChainLength;
						levelChainCount++;
						// The explosion scan can stop past the end of the pool, so the index is
						// pulled back to the last slot before it is read.
						if (newExplosion >= MAX_EXPLOSIONS) newExplosion = MAX_EXPLOSIONS - 1;
						// 600 minus the sprite's Y turns the upward world coordinate back into the
						// top-down position the pop-up expects.
						chainReward.Activate(lastChainLength, explosions[newExplosion].VisibleRepresentation.X - 100,
							600.0f - explosions[newExplosion].VisibleRepresentation.Y - 150);
					}
					currentChainLength = 0;
					numLightedThisTick = 0;
					// A puzzle attempt that left orbs standing after the light ran out offers the
					// retry button.
					if (StaticStuff.currentGameMode == GameMode.PUZZLE && mBeams != null && numMonsters > 0)
					{
						mRestartButton.Visible = true;
					}
				}
				// Level completion starts once, when the last orb is gone. A puzzle's bonus starts
				// from 1000 per floor, loses 100 per hint and gains 500 with the guide beam off.
				// On floor 2 with one hint and the guide off, the display counts from 2000 to 2400
				// in steps of 1 + 400 / 120 = 4. The extra 1 or -1 keeps the step from being 0
				// when the gap is under 120.
				if ((numMonsters == 0) && (!gameOver) && (levelFinishedTimer == 0))
				{
					if (StaticStuff.currentGameMode == GameMode.PUZZLE)
					{
						displayedBonus = GetFloorOfPuzzle(currentLevel) * 1000;
						levelBonus = displayedBonus - 100 * mNumHintsGiven + (StaticStuff.mUser.ShouldShowGuideBeam() ? 0 : 500);
						mScoreText.DisplayText = StaticStuff.mUser.GetTotalPuzzleScore().ToString();
						if (levelBonus - displayedBonus > 0)
						{
							mScoreIncrement = 1 + ((levelBonus - displayedBonus) / 120);
						}
						else
						{
							mScoreIncrement = -1 + ((levelBonus - displayedBonus) / 120);
						}
					}
					levelFinishedTimer = 1;
					mLevelComplete.Visible = true;
					BeginExplosion(270, 190);
					MediaPlayer.IsRepeating = false;
					MediaPlayer.Play(LevelEndingMusic);
				}
				// The three result lines appear 50 frames apart, each with its own burst of
				// particles.
				if (levelFinishedTimer == 50)
				{
					mFirstBonusText.DisplayText = GetFirstBonusText();
					mFirstBonusText.Visible = true;
					BeginExplosion(270, AWARDYOFFSET);
				}
				if (levelFinishedTimer == 100)
				{
					mSecondBonusText.DisplayText = GetSecondBonusText();
					mSecondBonusText.Visible = true;
					BeginExplosion(270, AWARDYOFFSET + 35);
				}
				if (levelFinishedTimer == 150)
				{
					mRatingText.DisplayText = GetRatingText();
					mRatingText.Visible = true;
					BeginExplosion(270, AWARDYOFFSET + 90);
				}
				if (levelFinishedTimer == 200)
				{
					if (StaticStuff.currentGameMode == GameMode.PUZZLE)
					{
						SoundEffect sfx = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/score counting", ContentManagerName);
						if (sfx != null) sfx.Play();
					}
				}
				// Count up to final score
				if (levelFinishedTimer > 200 && displayedBonus != levelBonus)
				{
					// To keep the correct final result:
					if (System.Math.Abs(levelBonus - displayedBonus) < System.Math.Abs(mScoreIncrement)) mScoreIncrement = levelBonus - displayedBonus;
					// With 7 hints and the guide on, the gap is -700 and the step -6, so after 116
					// steps 4 remain and the last step becomes -4.
					displayedBonus += mScoreIncrement;
					mRatingText.DisplayText = GetRatingText();
				}

				// Timed drain: 1 + (level - 1) / 5 per frame, so level 6 drains 2 per frame. The
				// clock stops while orbs are dying, so long chains save time.
				if (StaticStuff.currentGameMode == GameMode.TIMED && numDyingMonsters == 0 && timeLeft > 0 && levelFinishedTimer == 0)
				{
					timeLeft -= 1.0f + (((float)currentLevel - 1) / 5.0f);
					levelTimeUsed += 1.0f;
					if (timeLeft <= 0)
					{
						EndGame();
					}
				}
				// Gold Timed drains 1 per frame and keeps running while orbs are dying.
				if (StaticStuff.currentGameMode == GameMode.GOLD_TIMED && timeLeft > 0 && levelFinishedTimer == 0)
				{
					timeLeft -= 1.0f;
					levelTimeUsed += 1.0f;
					if (timeLeft <= 0)
					{
						EndGame();
					}
				}
				// Full width is a scale of 71. At half time the scale is 35 and X is 709; X is
				// always 674 + scale, so the bar shrinks toward its left end at 674.
				if (timeLeft >= timeStartedWith)
				{
					mTimerBar.ScaleX = 71;
				}
				else
				{
					mTimerBar.ScaleX = (int)(71 * timeLeft / timeStartedWith);
				}
				mTimerBar.X = 674 + mTimerBar.ScaleX;

				// Out of pieces in Limited Pieces:
				if (StaticStuff.currentGameMode == GameMode.LIMITED_PIECES
					|| StaticStuff.currentGameMode == GameMode.GOLD_PIECES)
				{
					// The game ends only after the beam is on and every dying orb has settled, so
					// the chain from the last piece still scores.
					if (mBeams != null && numDyingMonsters == 0 && !gameOver && levelFinishedTimer == 0 &&
						numPrismsAvailable == 0 && numNorthMirrorsAvailable == 0 && numEastMirrorsAvailable == 0)
					{
						EndGame();
					}
				}
				// Out of glass in Points:
				if (StaticStuff.currentGameMode == GameMode.BIG_POINTS
					|| StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
				{
					// With the beam on and the chain settled, the game ends when less than 2 glass
					// is left.
					if (glassStockpile < 2 && mBeams != null && numDyingMonsters == 0)
					{
						EndGame();
					}
				}

				// Progression runs once, at frame 400. The puzzle is marked complete before the
				// completion counts below are read; each fairy dialog appears when the count
				// reaches a multiple of 13 and that fairy's tutorial flag is still set.
				if (levelFinishedTimer == 400 && CanGoToNextLevel())
				{
					MediaPlayer.Stop();
					if (StaticStuff.currentGameMode == GameMode.PUZZLE)
					{
						StaticStuff.mUser.MarkPuzzleComplete(currentLevel, levelBonus);
					}
					if (currentTutorialPhase == TutorialPhase.OPENWINDOW)
					{
						currentTutorialPhase = TutorialPhase.CHOOSEMIRRORINTRO;
						mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400,
							"Yes, I was correct!  The light of Elysia has the power to destroy these orbs!  Robert, let's move the window to another room.",
							false);
					}
					if (StaticStuff.mUser.NumberOfPuzzlesCompleted() == 13 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FAIRY1))
					{
						currentTutorialPhase = TutorialPhase.FAIRY1PART2;
						mDialog = new SpeechDialog(this, "Content/Images/GoodFairy1", -1,
							"You've saved me!  I am one of the seven good fairies.  Sinistra imprisoned one of us on each floor of your castle.  We can help you earn more magic points",
							false);
						StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
					}
					if (StaticStuff.mUser.NumberOfPuzzlesCompleted() == 26 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FAIRY2))
					{
						currentTutorialPhase = TutorialPhase.FAIRY2PART2;
						mDialog = new SpeechDialog(this, "Content/Images/GoodFairy2", -1,
							"Thank you for rescuing me!  I'll let you play the Points bonus mode to earn more magic!",
							false);
						StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
					}
					if (StaticStuff.mUser.NumberOfPuzzlesCompleted() == 39 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FAIRY3))
					{
						currentTutorialPhase = TutorialPhase.FAIRY3PART2;
						mDialog = new SpeechDialog(this, "Content/Images/GoodFairy3", -1,
							"I'm free!  Now I can let you play the Timed bonus mode!",
							false);
						StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
					}
					if (StaticStuff.mUser.NumberOfPuzzlesCompleted() == 52 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FAIRY4))
					{
						currentTutorialPhase = TutorialPhase.FAIRY4PART2;
						mDialog = new SpeechDialog(this, "Content/Images/GoodFairy4", -1,
							"Thank you!  It's time for a different type of bonus mode!  Just because we're fairies doesn't mean we wouldn't appreciate some shopping money to take advantage of that",
							false);
						StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
					}
					if (StaticStuff.mUser.NumberOfPuzzlesCompleted() == 65 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FAIRY5))
					{
						currentTutorialPhase = TutorialPhase.FAIRY5PART2;
						// Fairies 5 and 6 mark their tutorial here because their first dialog
						// already asks the yes/no question; Unpause has no follow-up step for
						// them.
						StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY5);
						mDialog = new SpeechDialog(this, "Content/Images/GoodFairy5", -1,
							"Oh, thank you ever so much!  Are you ready for a new treasure collecting mode?",
							true);
						StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
					}
					if (StaticStuff.mUser.NumberOfPuzzlesCompleted() == 78 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FAIRY6))
					{
						currentTutorialPhase = TutorialPhase.FAIRY6PART2;
						StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY6);
						mDialog = new SpeechDialog(this, "Content/Images/GoodFairy6", -1,
							"You are wonderful!  I want to help you collect even more gold!  Are you ready?",
							true);
						StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
					}
					if (StaticStuff.mUser.NumberOfPuzzlesCompleted() == 91 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FAIRY7))
					{
						currentTutorialPhase = TutorialPhase.FAIRY7PART2;
						mDialog = new SpeechDialog(this, "Content/Images/GoodFairy7", -1,
							"Ah, free at last!  I'd love to repay you, but I'm not as frivolous as some of my sisters.  To earn my help, you'll have to beat me in a challenge of wits.",
							false);
						StaticStuff.PlayMusic("Content/Music/menu light", ContentManagerName, true);
					}
				}

				// After frame 400 the next-level button appears each frame if the mode allows
				// progression; otherwise EndGame runs and sets gameOver, which stops this block.
				if (levelFinishedTimer > 400)
				{
					if (CanGoToNextLevel())
					{
						mNextLevelButton.Visible = true;
					}
					else
					{
						EndGame();
					}
				}
			}

			// While paused the dialog receives the frame and HandleInput is skipped.
			if (paused)
			{
				mDialog.Activity(firstTimeCalled);
				return;
			}
			HandleInput();
		}

		/// <summary>
		/// Adds an untextured white square over grid cell (x, y) that Activity fades in and out.
		/// For (4, 3) the centre is X = 73 + 128 + 16 = 217 and Y = 600 - (108 + 96 + 16) = 380,
		/// since sprite Y counts upward from the bottom of a 600-pixel screen.
		/// </summary>
		private void CreateFlashingSquare(int x, int y)
		{
			mTutorialHighlight = SpriteManager.AddSprite((Texture2D)null);
			mTutorialHighlight.ScaleX = 16;
			mTutorialHighlight.ScaleY = 16;
			mTutorialHighlight.X = XOFFSET + x * TILE_SIZE + mTutorialHighlight.ScaleX;
			mTutorialHighlight.Y = 600.0f - (YOFFSET + y * TILE_SIZE + mTutorialHighlight.ScaleY);
			mTutorialHighlight.Alpha = 0;
			mTutorialHighlight.AlphaRate = 2;
			mTutorialHighlight.Red = mTutorialHighlight.Blue = mTutorialHighlight.Green = 1.0f;
			SpriteManager.AddToLayer(mTutorialHighlight, mTileLayer);
			mSprites.Add(mTutorialHighlight);
		}

		/// <summary>
		/// Builds the right-hand panel: hint button, piece frames and highlights, digit sprites,
		/// reward pop-ups, two-player score area, timer and pause menu. Frame positions use
		/// mPuzzleX, so ResetGameVariables must have run first.
		/// </summary>
		private void CreateSprites()
		{
			FlatRedBall.Sprite rightPanel = SpriteManager.AddSprite(@"Content/Images/rightpanel", ContentManagerName);
			SpriteManager.AddToLayer(rightPanel, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(rightPanel, 588, -60);
			mSprites.Add(rightPanel);

			#region Setup hint stuff
			mHintButton = SpriteManager.AddSprite(@"Content/Images/hintbuttonbase", ContentManagerName);
			SpriteManager.AddToLayer(mHintButton, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mHintButton, HINT_BUTTON_X, HINT_BUTTON_Y);
			mSprites.Add(mHintButton);

			mHintText = TextManager.AddText(StaticStuff.mUser.GetNumMagicPoints().ToString(), StaticStuff.mGoldBigFont);
			TextManager.AddToLayer(mHintText, mPanelLayer);
			// The magic-point count is anchored bottom-right, just past the button's lower-right
			// corner (position plus scale, plus 2).
			StaticStuff.ConvertFromPopCapPosition(mHintText, HINT_BUTTON_X + (int)mHintButton.ScaleX + 2, HINT_BUTTON_Y + (int)mHintButton.ScaleY + 2,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mHintText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mHintText.VerticalAlignment = FlatRedBall.Graphics.VerticalAlignment.Bottom;
			mHintText.ColorOperation = FlatRedBall.Graphics.ColorOperation.Modulate;
			mTexts.Add(mHintText);

			mHintRollover = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(@"Content/Images/hintbuttonparticles", 26, 20, ContentManagerName));
			SpriteManager.AddToLayer(mHintRollover, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mHintRollover, HINT_BUTTON_X, HINT_BUTTON_Y, 26);
			mHintRollover.Alpha = mHintRolloverAlpha;
			mHintRollover.BlendOperation = FlatRedBall.Graphics.BlendOperation.Add;
			mSprites.Add(mHintRollover);

			mHintOverlay = SpriteManager.AddSprite(@"Content/Images/hintbuttonoverlay", ContentManagerName);
			SpriteManager.AddToLayer(mHintOverlay, mTopLayer);
			StaticStuff.SetupFromPopCapPosition(mHintOverlay, HINT_BUTTON_X, HINT_BUTTON_Y);
			mHintOverlay.Alpha = 0.588f;
			mSprites.Add(mHintOverlay);
			// Only use hints starting at level 5.
			if (CanUseHints() == false)
			{
				mHintButton.Visible = false;
				mHintText.Visible = false;
				mHintRollover.Visible = false;
				mHintOverlay.Visible = false;
			}

			mHintButtonAnimation = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(@"Content/Images/hintbuttonclick", 19, 20, ContentManagerName));
			SpriteManager.AddToLayer(mHintButtonAnimation, mTopLayer);
			StaticStuff.SetupFromPopCapPosition(mHintButtonAnimation, HINT_BUTTON_X, HINT_BUTTON_Y, 19);
			mSprites.Add(mHintButtonAnimation);
			mHintButtonAnimation.Animate = false;
			mHintButtonAnimation.Visible = false;
			mHintButtonAnimation.BlendOperation = FlatRedBall.Graphics.BlendOperation.Add;

			mHintPieceAnimation = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(@"Content/Images/hintbuttonclick", 19, 20, ContentManagerName));
			SpriteManager.AddToLayer(mHintPieceAnimation, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mHintPieceAnimation, HINT_BUTTON_X, HINT_BUTTON_Y, 19);
			mSprites.Add(mHintPieceAnimation);
			mHintPieceAnimation.Animate = false;
			mHintPieceAnimation.Visible = false;
			mHintPieceAnimation.BlendOperation = FlatRedBall.Graphics.BlendOperation.Add;


			#endregion

			mNextFrames = new FlatRedBall.Sprite[MAX_NEXT_TILES];
			int i;
			for (i = 0; i < MAX_NEXT_TILES; i++)
			{
				mNextFrames[i] = SpriteManager.AddSprite(@"Content/Images/windowframesmall", ContentManagerName);
				SpriteManager.AddToLayer(mNextFrames[i], mPanelLayer);
				// Each frame is drawn 8 pixels left and 19 pixels above where ResetGameVariables
				// places that frame's piece (x + 1, y 351).
				StaticStuff.SetupFromPopCapPosition(mNextFrames[i], mPuzzleX + i * PUZZLESPACING - 8, 332);
				mSprites.Add(mNextFrames[i]);
				if (i >= numVisibleNextTiles)
				{
					mNextFrames[i].Visible = false;
				}
			}

			mFrameHighlight = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(@"Content/Images/framehighlight", 20, 20, ContentManagerName));
			SpriteManager.AddToLayer(mFrameHighlight, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mFrameHighlight, mPuzzleX - 2, 348, 20);
			mSprites.Add(mFrameHighlight);
			mFrameHighlight.BlendOperation = FlatRedBall.Graphics.BlendOperation.Add;

			// Starts at the top-left cell; HandleInput moves it to the cursor every frame.
			mCurrentTileHighlight = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(@"Content/Images/framehighlight", 20, 20, ContentManagerName));
			SpriteManager.AddToLayer(mCurrentTileHighlight, mParticleLayer);
			mCurrentTileHighlight.ScaleX = 16;
			mCurrentTileHighlight.ScaleY = 16;
			mCurrentTileHighlight.X = XOFFSET + 1 + (int)(mCurrentTileHighlight.ScaleX + 0.5f);
			mCurrentTileHighlight.Y = YOFFSET + 383 - (int)(mCurrentTileHighlight.ScaleY + 0.5f);
			mSprites.Add(mCurrentTileHighlight);
			mCurrentTileHighlight.BlendOperation = FlatRedBall.Graphics.BlendOperation.Add;

			mTileNumbers = new FlatRedBall.Sprite[8];
			for (i = 0; i < 8; i++)
			{
				mTileNumbers[i] = SpriteManager.AddSprite(StaticStuff.CreateAnimationChain(@"Content/Images/puzzlenumbersdark", 10, 10, ContentManagerName));
				SpriteManager.AddToLayer(mTileNumbers[i], mTopLayer);
				// Both digits of frame i / 2 start at the same spot; UpdateNextTileNumbers later
				// moves them apart for two-digit counts.
				StaticStuff.SetupFromPopCapPosition(mTileNumbers[i], mPuzzleX - 3 + (i / 2) * PUZZLESPACING, 347, 10);
				mTileNumbers[i].Animate = false;
				mTileNumbers[i].Visible = false;
				mSprites.Add(mTileNumbers[i]);
			}
			// Only the piece-stock modes show counts; the other modes keep every digit hidden.
			if (StaticStuff.currentGameMode == GameMode.PUZZLE
				|| StaticStuff.currentGameMode == GameMode.LIMITED_PIECES
				|| StaticStuff.currentGameMode == GameMode.GOLD_PIECES)
			{
				SetNumNorthMirrors(numNorthMirrorsAvailable);
				SetNumEastMirrors(numEastMirrorsAvailable);
				SetNumPrisms(numPrismsAvailable);
			}

			chainReward = new ChainReward(RewardType.eCHAIN, mParticleLayer);
			comboReward = new ChainReward(RewardType.eCOMBO, mParticleLayer);
			timeReward = new ChainReward(RewardType.eTIME, mParticleLayer);

			mScoresFrame = SpriteManager.AddSprite(@"Content/Images/scorearea", ContentManagerName);
			SpriteManager.AddToLayer(mScoresFrame, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mScoresFrame, 647, 398);
			mSprites.Add(mScoresFrame);

			mScoreDividers = new FlatRedBall.Sprite[2];
			mScoreDividers[0] = SpriteManager.AddSprite(@"Content/Images/scoreareadivider", ContentManagerName);
			SpriteManager.AddToLayer(mScoreDividers[0], mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mScoreDividers[0], 663, 436);
			mSprites.Add(mScoreDividers[0]);

			mScoreDividers[1] = SpriteManager.AddSprite(@"Content/Images/scoreareadivider", ContentManagerName);
			SpriteManager.AddToLayer(mScoreDividers[1], mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mScoreDividers[1], 663, 493);
			mSprites.Add(mScoreDividers[1]);

			// before presenting the timer and glass, see if we better put up a score bar
			if (StaticStuff.numPlayers == 1)
			{
				mScoresFrame.Visible = false;
				mScoreDividers[0].Visible = false;
				mScoreDividers[1].Visible = false;
			}

			// now the glass and timer:
			mTimerBackground = SpriteManager.AddSprite((Texture2D)null);
			// An untextured sprite with ColorOperation.Color is drawn as a flat colour rectangle;
			// this dark one sits behind the red bar.
			mTimerBackground.X = 745;
			mTimerBackground.Y = 145;
			mTimerBackground.ScaleX = 71;
			mTimerBackground.ScaleY = 10;
			mTimerBackground.ColorOperation = FlatRedBall.Graphics.ColorOperation.Color;
			mTimerBackground.Red = 0.35f;
			mTimerBackground.Green = 0.35f;
			mTimerBackground.Blue = 0.35f;
			SpriteManager.AddToLayer(mTimerBackground, mPanelLayer);
			mSprites.Add(mTimerBackground);

			// Same size and place as the background; Activity shrinks its ScaleX as time runs out.
			mTimerBar = SpriteManager.AddSprite((Texture2D)null);
			mTimerBar.X = 745;
			mTimerBar.Y = 145;
			mTimerBar.ScaleX = 71;
			mTimerBar.ScaleY = 10;
			mTimerBar.ColorOperation = FlatRedBall.Graphics.ColorOperation.Color;
			mTimerBar.Red = 0.7f;
			mTimerBar.Green = 0.0f;
			mTimerBar.Blue = 0.0f;
			SpriteManager.AddToLayer(mTimerBar, mPanelLayer);
			mSprites.Add(mTimerBar);


			mTimerHighlight = SpriteManager.AddSprite(@"Content/Images/meterhighlight", ContentManagerName);
			SpriteManager.AddToLayer(mTimerHighlight, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mTimerHighlight, 674, 445);
			mSprites.Add(mTimerHighlight);
			mTimerFrame = SpriteManager.AddSprite(@"Content/Images/timerframe", ContentManagerName);
			SpriteManager.AddToLayer(mTimerFrame, mPanelLayer);
			StaticStuff.SetupFromPopCapPosition(mTimerFrame, 648, 420);
			mSprites.Add(mTimerFrame);
			// Timed modes have no piece choice, so they hide the frame highlight; the other modes
			// hide the timer.
			if (StaticStuff.currentGameMode == GameMode.TIMED || StaticStuff.currentGameMode == GameMode.GOLD_TIMED)
			{
				mFrameHighlight.Visible = false;
			}
			else
			{
				mTimerBackground.Visible = false;
				mTimerBar.Visible = false;
				mTimerHighlight.Visible = false;
				mTimerFrame.Visible = false;
			}

			mPauseMenu = SpriteManager.AddSprite(@"Content/Images/pausemenu", ContentManagerName);
			SpriteManager.AddToLayer(mPauseMenu, mTopLayer);
			StaticStuff.SetupFromPopCapPosition(mPauseMenu, -49, 36);
			mSprites.Add(mPauseMenu);
			// Activity checks this flag every frame to decide whether input goes to the pause
			// menu.
			mPauseMenu.Visible = false;
		}

		/// <summary>
		/// Builds the level-complete banner, the three result lines, the side panel texts and the
		/// two-player score texts, and shows only those that fit the mode and player count.
		/// </summary>
		private void CreateTexts()
		{
			mLevelComplete = SpriteManager.AddSprite(@"Content/Images/levelcomplete", ContentManagerName);
			SpriteManager.AddToLayer(mLevelComplete, mParticleLayer);
			StaticStuff.SetupFromPopCapPosition(mLevelComplete, 110, 150);
			mLevelComplete.Visible = false;
			mSprites.Add(mLevelComplete);


			mFirstBonusText = TextManager.AddText("bonus", StaticStuff.mGoldBigFont);
			TextManager.AddToLayer(mFirstBonusText, mParticleLayer);
			StaticStuff.ConvertFromPopCapPosition(mFirstBonusText, 465, 280,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mFirstBonusText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Center;
			mFirstBonusText.VerticalAlignment = FlatRedBall.Graphics.VerticalAlignment.Center;
			mFirstBonusText.Visible = false;
			mTexts.Add(mFirstBonusText);

			mSecondBonusText = TextManager.AddText("bonus", StaticStuff.mGoldBigFont);
			TextManager.AddToLayer(mSecondBonusText, mParticleLayer);
			StaticStuff.ConvertFromPopCapPosition(mSecondBonusText, 465, 314,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mSecondBonusText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Center;
			mSecondBonusText.VerticalAlignment = FlatRedBall.Graphics.VerticalAlignment.Center;
			mSecondBonusText.Visible = false;
			mTexts.Add(mSecondBonusText);

			mRatingText = TextManager.AddText("bonus", StaticStuff.mGoldBigFont);
			TextManager.AddToLayer(mRatingText, mParticleLayer);
			StaticStuff.ConvertFromPopCapPosition(mRatingText, 465, 370,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mRatingText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Center;
			mRatingText.VerticalAlignment = FlatRedBall.Graphics.VerticalAlignment.Center;
			mRatingText.Visible = false;
			mTexts.Add(mRatingText);

			string playerName = "Aurora";

			// Shows the signed-in gamer's tag for the active controller, falling back to the
			// default name.
			if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[StaticStuff.controllerIndex] != null)
			{
				playerName =
					Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[StaticStuff.controllerIndex].Gamertag;
			}

			mNameText = TextManager.AddText(playerName, StaticStuff.mGoldSmallFont);
			TextManager.AddToLayer(mNameText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mNameText, TEXTX, TEXTY,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mNameText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mNameText);
			
			// Room 101 is shown as "Level 0"; OpenTutorialIfNeeded starts the window tutorial for
			// that room.
			if (currentLevel == 101)
			{
				mLevelText = TextManager.AddText("Level 0", StaticStuff.mGoldSmallFont);
			}
			else
			{
				mLevelText = TextManager.AddText("Level " + currentLevel, StaticStuff.mGoldSmallFont);
			}
			TextManager.AddToLayer(mLevelText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mLevelText, TEXTX, TEXTY + TEXTSPACING,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mLevelText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mLevelText);
			
			mScoreTitleText = TextManager.AddText("Score", StaticStuff.mGoldSmallFont);
			TextManager.AddToLayer(mScoreTitleText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mScoreTitleText, TEXTX, TEXTY + TEXTSPACING * 2,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mScoreTitleText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mScoreTitleText);
			
			// Puzzles show the saved total over all puzzles; other modes show the current game's
			// score.
			if (StaticStuff.currentGameMode == GameMode.PUZZLE)
			{
				mScoreText = TextManager.AddText("" + StaticStuff.mUser.GetTotalPuzzleScore(), StaticStuff.mGoldSmallFont);
			}
			else
			{
				mScoreText = TextManager.AddText("" + totalScore, StaticStuff.mGoldSmallFont);
			}
			TextManager.AddToLayer(mScoreText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mScoreText, TEXTX, TEXTY + TEXTSPACING * 3,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mScoreText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mScoreText);
			
			if (StaticStuff.numPlayers > 1)
			{
				mScoreTitleText.Visible = false;
				mScoreText.Visible = false;
			}
			mGlassTitleText = TextManager.AddText("Glass", StaticStuff.mGoldSmallFont);
			TextManager.AddToLayer(mGlassTitleText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mGlassTitleText, TEXTX, TEXTY + TEXTSPACING * 4,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mGlassTitleText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mGlassTitleText);

			mGlassText = TextManager.AddText("" + (int)glassStockpile, StaticStuff.mGoldSmallFont);
			TextManager.AddToLayer(mGlassText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mGlassText, TEXTX, TEXTY + TEXTSPACING * 5,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mGlassText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mGlassText);

			// && binds tighter than ||, so glass is hidden unless the mode is one of the two
			// points modes and only one person is playing.
			if (StaticStuff.currentGameMode != GameMode.BIG_POINTS &&
				StaticStuff.currentGameMode != GameMode.GOLD_POINTS ||
				StaticStuff.numPlayers > 1)
			{
				mGlassTitleText.Visible = false;
				mGlassText.Visible = false;
			}

			mAuroraText = TextManager.AddText(playerName, StaticStuff.mGoldMediumFont);
			TextManager.AddToLayer(mAuroraText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mAuroraText, 745, 410,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mAuroraText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mAuroraText);

			mFairyText = TextManager.AddText("Candide", StaticStuff.mGoldMediumFont);
			TextManager.AddToLayer(mFairyText, mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mFairyText, 745, 467,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mFairyText.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mFairyText);

			mPlayerScoreTexts = new FlatRedBall.Graphics.Text[2];
			mPlayerScoreTexts[0] = TextManager.AddText("0", StaticStuff.mGoldMediumFont);
			TextManager.AddToLayer(mPlayerScoreTexts[0], mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mPlayerScoreTexts[0], 745, 436,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mPlayerScoreTexts[0].HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mPlayerScoreTexts[0]);

			mPlayerScoreTexts[1] = TextManager.AddText("0", StaticStuff.mGoldMediumFont);
			TextManager.AddToLayer(mPlayerScoreTexts[1], mPanelLayer);
			StaticStuff.ConvertFromPopCapPosition(mPlayerScoreTexts[1], 745, 493,
				FlatRedBall.Graphics.ColorOperation.Modulate);
			mPlayerScoreTexts[1].HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
			mTexts.Add(mPlayerScoreTexts[1]);

			if (StaticStuff.numPlayers == 1)
			{
				mAuroraText.Visible = false;
				mFairyText.Visible = false;
				mPlayerScoreTexts[0].Visible = false;
				mPlayerScoreTexts[1].Visible = false;
			}
		}

		/// <summary>
		/// The next-level and retry buttons start hidden and are shown by Activity and EndGame; the
		/// menu button is always shown.
		/// </summary>
		private void CreateButtons()
		{
			mNextLevelButton = SpriteManager.AddSprite(@"Content/Images/nextleveloff", ContentManagerName);
			mNextLevelButton.Visible = false;
			SpriteManager.AddToLayer(mNextLevelButton, mParticleLayer);
			mSprites.Add(mNextLevelButton);
			StaticStuff.SetupFromPopCapPosition(mNextLevelButton, 197, 390);
			
			mRestartButton = SpriteManager.AddSprite(@"Content/Images/tryagainoff", ContentManagerName);
			mRestartButton.Visible = false;
			SpriteManager.AddToLayer(mRestartButton, mParticleLayer);
			mSprites.Add(mRestartButton);
			StaticStuff.SetupFromPopCapPosition(mRestartButton, 197, 490);

			mMenuButton = SpriteManager.AddSprite(@"Content/Images/mainmenubutton", ContentManagerName);
			SpriteManager.AddToLayer(mMenuButton, mTopLayer);
			mSprites.Add(mMenuButton);
			StaticStuff.SetupFromPopCapPosition(mMenuButton, 655, 535);
		}

		/// <summary>
		/// Handles at most one action per frame; the order of the else-if chain sets priority:
		/// trial block, retry, pause, next level, open window, cursor moves, hint, piece selection,
		/// place, pick up. The held piece and the cursor highlight then follow the cursor every
		/// frame.
		/// </summary>
		private void HandleInput()
		{
			// In trial mode, puzzles above floor 1 take no face-button action; each press only
			// opens the purchase dialog.
			if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode &&
				StaticStuff.currentGameMode == GameMode.PUZZLE &&
				GetFloorOfPuzzle(currentLevel) > 1 &&
				(gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.A) ||
					gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.B) ||
					gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.X) ||
					gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.Y)))
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy1", -1,
					"This is the end of the Trial Mode!  Buy the full game to continue!",
					true);

			}
			else if (mRestartButton.Visible && gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.A))
			{
				StartGame();
			}
			else if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.Start))
			{
				mPauseMenu.Visible = true;
			}
			else if (mNextLevelButton.Visible && gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.A))
			{
				// Next level: clears beams and every tile. Puzzles restart the search from 1 and
				// load the first room not yet completed, returning to the main menu when all shown
				// puzzles are done; other modes raise the level, then place fresh orbs and a new
				// shiner.
				mNextLevelButton.Visible = false;
				DestroyAllBeams();
				int i, j;
				for (i = 0; i < NUM_COLUMNS; i++)
				{
					for (j = 0; j < NUM_ROWS; j++)
					{
						tiles[i, j].SetTypeAndOrientation(TileType.NONE);
					}
				}

				if (StaticStuff.currentGameMode == GameMode.PUZZLE)
				{
					currentLevel = 1;
					while (StaticStuff.mUser.IsPuzzleComplete(currentLevel))
					{
						currentLevel++;
						if (currentLevel > StaticStuff.NUM_SHOWN_PUZZLES)
						{
							MediaPlayer.Stop();
							IsActivityFinished = true;
							NextScreen = "PrismaticXNA.Screens.MainMenuScreen";
							return;
						}
					}
					SetLevelAndOrbNumber(currentLevel);
					SetupPuzzle(currentLevel);
				}
				else
				{
					SetLevelAndOrbNumber(currentLevel + 1);
					for (i = 0; i < numOrbs; i++)
					{
						RandomlyPlaceTile(TileType.MONSTER);
					}
					RandomlyPlaceTile(TileType.SHINER);
				}
				SoundEffect sfx = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/level transition", ContentManagerName);
				sfx.Play();
				ResetLevelVariables();
				// Timed modes reopen the window at once; the others start with the guide beam so
				// the player can plan.
				if (StaticStuff.currentGameMode == GameMode.TIMED
					|| StaticStuff.currentGameMode == GameMode.GOLD_TIMED)
				{
					OpenWindow();
				}
				else
				{
					TurnOnGuideBeam(1);
				}
				StaticStuff.PlayMusic("Content/Music/gameplay", ContentManagerName, true);
				OpenTutorialIfNeeded();
			}
			else if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.X))
			{
				OpenWindow();
			}
			else if (gamepad.ButtonRepeatRate(FlatRedBall.Input.Xbox360GamePad.Button.DPadDown)
				|| gamepad.LeftStick.AsDPadPushedRepeatRate(FlatRedBall.Input.Xbox360GamePad.DPadDirection.Down))
			{
				// Cursor moves wrap around: moving down from row 11 lands on row 0.
				if (mMouseTileY == NUM_ROWS - 1)
				{
					mMouseTileY = 0;
				}
				else
				{
					mMouseTileY++;
				}
			}
			else if (gamepad.ButtonRepeatRate(FlatRedBall.Input.Xbox360GamePad.Button.DPadUp)
				|| gamepad.LeftStick.AsDPadPushedRepeatRate(FlatRedBall.Input.Xbox360GamePad.DPadDirection.Up))
			{
				if (mMouseTileY == 0)
				{
					mMouseTileY = NUM_ROWS - 1;
				}
				else
				{
					mMouseTileY--;
				}
			}
			else if (gamepad.ButtonRepeatRate(FlatRedBall.Input.Xbox360GamePad.Button.DPadRight)
				|| gamepad.LeftStick.AsDPadPushedRepeatRate(FlatRedBall.Input.Xbox360GamePad.DPadDirection.Right))
			{
				if (mMouseTileX == NUM_COLUMNS - 1)
				{
					mMouseTileX = 0;
				}
				else
				{
					mMouseTileX++;
				}
			}
			else if (gamepad.ButtonRepeatRate(FlatRedBall.Input.Xbox360GamePad.Button.DPadLeft)
				|| gamepad.LeftStick.AsDPadPushedRepeatRate(FlatRedBall.Input.Xbox360GamePad.DPadDirection.Left))
			{
				if (mMouseTileX == 0)
				{
					mMouseTileX = NUM_COLUMNS - 1;
				}
				else
				{
					mMouseTileX--;
				}
			}
			else if (StaticStuff.currentGameMode == GameMode.PUZZLE &&
				currentLevel >= FIRST_HINT_LEVEL &&
				gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.Y))
			{
				// A hint is given only while hints remain below the solution's piece count and the
				// user has magic points. Solution pieces not yet hinted are split into those the
				// player has not placed correctly and those already placed correctly, and a random
				// one is chosen, preferring the first group. With two pieces still wrong and one
				// right, one of the two wrong ones is picked.
				if (mNumHintsGiven < numTotalPieces && StaticStuff.mUser.GetNumMagicPoints() > 0)
				{
					int actualNonMatchingHints = 0;
					int actualMatchingHints = 0;
					int[] indicesIntoNonMatchingHintArray = new int[NUM_ROWS * NUM_COLUMNS];
					int[] indicesIntoMatchingHintArray = new int[NUM_ROWS * NUM_COLUMNS];
					TileInfo[] tileInfosForNonMatchingHints = new TileInfo[NUM_ROWS * NUM_COLUMNS];
					TileInfo[] tileInfosForMatchingHints = new TileInfo[NUM_ROWS * NUM_COLUMNS];
					int i;
					int j;
					int index = 0;
					TileType tempType = TileType.NONE;
					DirectionType tempOrientation = DirectionType.NODIR;
					for (i = 0; i < NUM_ROWS; i++)
					{
						for (j = 0; j < NUM_COLUMNS; j++)
						{
							// GetPieceAt takes column then row, so j is x and i is y here.
							StaticStuff.mPuzzles.GetPieceAt(currentLevel, j, i, ref tempType, ref tempOrientation);
							if (tempType == TileType.MIRROR || tempType == TileType.PRISM)
							{
								bool isHintPiece = false;
								for (int k = 0; k < mNumHintsGiven; k++)
								{
									if (mGivenHintIndices[k] == index)
									{
										isHintPiece = true;
									}
								}
								if (!isHintPiece)
								{
									// A piece counts as placed correctly only when both its type
									// and its orientation match the solution.
									if (tiles[j, i].GetType() == tempType
										&& tiles[j, i].Orientation == tempOrientation)
									{
										tileInfosForMatchingHints[actualMatchingHints] = new TileInfo();
										tileInfosForMatchingHints[actualMatchingHints].SetTypeAndOrientation(tempType, tempOrientation);
										tileInfosForMatchingHints[actualMatchingHints].SetLocation(j, i);
										indicesIntoMatchingHintArray[actualMatchingHints] = index;
										actualMatchingHints++;
									}
									else
									{
										tileInfosForNonMatchingHints[actualNonMatchingHints] = new TileInfo();
										tileInfosForNonMatchingHints[actualNonMatchingHints].SetTypeAndOrientation(tempType, tempOrientation);
										tileInfosForNonMatchingHints[actualNonMatchingHints].SetLocation(j, i);
										indicesIntoNonMatchingHintArray[actualNonMatchingHints] = index;
										actualNonMatchingHints++;
									}
								}
								// The index grows for every solution piece, including ones already
								// hinted, so a piece's index does not change between requests.
								index++;
							}
						}
					}
					// The index is stored in slot mNumHintsGiven before GiveHint increases that
					// count, so the index and the hint tile share a slot.
					if (actualNonMatchingHints > 0)
					{
						i = FlatRedBallServices.Random.Next() % actualNonMatchingHints;
						mGivenHintIndices[mNumHintsGiven] = indicesIntoNonMatchingHintArray[i];
						GiveHint(tileInfosForNonMatchingHints[i]);
					}
					else if (actualMatchingHints > 0)
					{
						i = FlatRedBallServices.Random.Next() % actualMatchingHints;
						mGivenHintIndices[mNumHintsGiven] = indicesIntoMatchingHintArray[i];
						GiveHint(tileInfosForMatchingHints[i]);
					}
				}
			}
			// Right shoulder
			else if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.RightShoulder) &&
				StaticStuff.currentGameMode != GameMode.TIMED && StaticStuff.currentGameMode != GameMode.GOLD_TIMED)
			{
				if (currentTutorialPhase == TutorialPhase.OPENWINDOW
					|| currentTutorialPhase == TutorialPhase.PLACEMIRROR
					|| currentTutorialPhase == TutorialPhase.PLACEPRISM)
				{
					return;	// don't let the user change pieces while tutorial is open or expecting a certain piece
				}

				// Wraps over the visible frames: with three frames, frame 2 goes to frame 0.
				if (SelectedPuzzleFrame == numVisibleNextTiles - 1)
				{
					SelectedPuzzleFrame = 0;
				}
				else
				{
					SelectedPuzzleFrame = SelectedPuzzleFrame + 1;
				}
				// Choosing the piece the tutorial asked for moves the tutorial on in the next
				// frame.
				if (currentTutorialPhase == TutorialPhase.CHOOSEMIRROR && SelectedPuzzleFrame == 1)
				{
					tutorialTimer = 1;
				}
				if (currentTutorialPhase == TutorialPhase.CHOOSEPRISM && SelectedPuzzleFrame == 2)
				{
					tutorialTimer = 1;
				}
			}
			// Left shoulder
			else if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.LeftShoulder) &&
				StaticStuff.currentGameMode != GameMode.TIMED && StaticStuff.currentGameMode != GameMode.GOLD_TIMED)
			{
				if (currentTutorialPhase == TutorialPhase.OPENWINDOW
					|| currentTutorialPhase == TutorialPhase.PLACEMIRROR
					|| currentTutorialPhase == TutorialPhase.PLACEPRISM)
				{
					return;	// don't let the user change pieces while tutorial is open or expecting a certain piece
				}

				if (SelectedPuzzleFrame == 0)
				{
					SelectedPuzzleFrame = numVisibleNextTiles - 1;
				}
				else
				{
					SelectedPuzzleFrame = SelectedPuzzleFrame - 1;
				}
				if (currentTutorialPhase == TutorialPhase.CHOOSEMIRROR && SelectedPuzzleFrame == 1)
				{
					tutorialTimer = 1;
				}
				if (currentTutorialPhase == TutorialPhase.CHOOSEPRISM && SelectedPuzzleFrame == 2)
				{
					tutorialTimer = 1;
				}
			}
			else if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.A))
			{
				// Placement needs a live game. Puzzles allow it only before the window opens;
				// other modes also allow it while the light is on.
				if (!gameOver && levelFinishedTimer == 0 && (mBeams == null || !(StaticStuff.currentGameMode == GameMode.PUZZLE)))
				{
					if ((mMouseTileX >= 0 && mMouseTileX < NUM_COLUMNS && mMouseTileY >= 0 && mMouseTileY < NUM_ROWS))
					{
						// Pressing A on the shiner opens the window, except while the tutorial is
						// waiting for a piece; it never places a piece there.
						if (tiles[mMouseTileX, mMouseTileY].GetType() == TileType.SHINER)
						{
							if (mBeams == null && currentTutorialPhase != TutorialPhase.CHOOSEMIRROR &&
								currentTutorialPhase != TutorialPhase.CHOOSEPRISM &&
								currentTutorialPhase != TutorialPhase.PLACEMIRROR &&
								currentTutorialPhase != TutorialPhase.PLACEPRISM)
							{
								OpenWindow();
							}
							return;
						}

						else
						{
							if (currentTutorialPhase == TutorialPhase.OPENWINDOW)
							{
								return;	// don't let the user place tiles while the tutorial is open
							}
							if (currentTutorialPhase == TutorialPhase.CHOOSEMIRROR ||
								currentTutorialPhase == TutorialPhase.CHOOSEPRISM)
							{
								return; // don't let the user place tiles while changing modes in the tutorial
							}
							if (currentTutorialPhase == TutorialPhase.PLACEMIRROR)
							{
								// In the mirror tutorial only cell (4, 3) accepts the piece, and
								// placing it starts a 30-frame wait before the next step.
								if (mMouseTileX == 4 && mMouseTileY == 3)
								{
									tutorialTimer = 30;
								}
								else
								{
									return;
								}
							}
							if (currentTutorialPhase == TutorialPhase.PLACEPRISM)
							{
								if (mMouseTileX == 5 && mMouseTileY == 5)
								{
									tutorialTimer = 30;
								}
								else
								{
									return;
								}
							}
							
							
							
							// Stock modes. In a puzzle, A on one of the player's own pieces first
							// returns that piece to stock and then places the held piece. For
							// example, over a north mirror while holding a prism with one prism
							// left, the north count goes up by 1, the prism is placed, and the
							// prism count drops to 0. In the other stock modes only empty cells
							// accept a piece.
							if ((StaticStuff.currentGameMode == GameMode.PUZZLE ||
								StaticStuff.currentGameMode == GameMode.LIMITED_PIECES ||
								StaticStuff.currentGameMode == GameMode.GOLD_PIECES) &&
								currentTile.GetType() != TileType.NONE)
							{
								TileType type = tiles[mMouseTileX, mMouseTileY].GetType();
								DirectionType dir = tiles[mMouseTileX, mMouseTileY].Orientation;
								// puzzle means you can't place something on the shiner or a monster, but limited/gold do allow this
								if (type != TileType.MONSTER && type != TileType.SHINER)
								{
									bool canReplace = false;
									if (type == TileType.NONE) canReplace = true;
									if (StaticStuff.currentGameMode == GameMode.PUZZLE &&
										type == TileType.MIRROR && dir == DirectionType.NORTH)
									{
										levelMirrorsUsed--;
										SetNumNorthMirrors(numNorthMirrorsAvailable + 1);
										canReplace = true;
									}
									else if (StaticStuff.currentGameMode == GameMode.PUZZLE &&
										type == TileType.MIRROR && dir == DirectionType.EAST)
									{
										levelMirrorsUsed--;
										SetNumEastMirrors(numEastMirrorsAvailable + 1);
										canReplace = true;
									}
									else if (StaticStuff.currentGameMode == GameMode.PUZZLE &&
										type == TileType.PRISM)
									{
										levelPrismsUsed--;
										SetNumPrisms(numPrismsAvailable + 1);
										canReplace = true;
									}

									if (canReplace)
									{
										if (currentTile.GetType() == TileType.PRISM && numPrismsAvailable > 0)
										{
											DropCurrentTile(mMouseTileX, mMouseTileY);
											SetNumPrisms(numPrismsAvailable - 1);
											levelPrismsUsed++;

											// After using a piece, the selection moves on to a
											// kind that still has stock.
											SetCurrentTileToNextAvailableType();
										}
										else if (currentTile.GetType() == TileType.MIRROR && currentTile.Orientation == DirectionType.NORTH && numNorthMirrorsAvailable > 0)
										{
											DropCurrentTile(mMouseTileX, mMouseTileY);
											SetNumNorthMirrors(numNorthMirrorsAvailable - 1);
											levelMirrorsUsed++;
										
											SetCurrentTileToNextAvailableType();
										}
										else if (currentTile.GetType() == TileType.MIRROR && currentTile.Orientation == DirectionType.EAST && numEastMirrorsAvailable > 0)
										{
											DropCurrentTile(mMouseTileX, mMouseTileY);
											SetNumEastMirrors(numEastMirrorsAvailable - 1);
											levelMirrorsUsed++;

											SetCurrentTileToNextAvailableType();
										}
									}
								}
							}
							else if (StaticStuff.currentGameMode == GameMode.BIG_POINTS ||
								StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
							{
								// don't break up monsters or shiners, even with a mirror
								if (tiles[mMouseTileX, mMouseTileY].GetType() == TileType.NONE &&
									mWhoseTurn == 0)
								{
									// only allow prism placement with a 1P game now
									if (StaticStuff.numPlayers == 1 &&
										currentTile.GetType() == TileType.PRISM &&
										glassStockpile >= PRISM_COST)
									{
										// note limited replacement is not allowed in POINTS modes, unlike puzzle
										DropCurrentTile(mMouseTileX, mMouseTileY);
										glassStockpile -= PRISM_COST;
										levelGlassUsed += PRISM_COST;
									}
									// with 1P or 2P games, beware not to replace a piece which would cause dying orbs to be missed:
									if (currentTile.GetType() == TileType.MIRROR && glassStockpile >= MIRROR_COST)
									{
										if (StaticStuff.numPlayers == 1)
										{
											DropCurrentTile(mMouseTileX, mMouseTileY);
											glassStockpile -= MIRROR_COST;
											levelGlassUsed += MIRROR_COST;
										}
										else
										{
											// A mirror in two-player mode must redirect light that
											// reaches the cell and hit at least one orb. The
											// reflected path is traced with Enlighten to count
											// orbs and then cleared with Darken, so the board's
											// lit marks are left as they were.
											bool doIt = tiles[mMouseTileX, mMouseTileY].litPhase != -1;
											if (doIt)
											{
												DirectionType newDir = GetReflectedDir(tiles[mMouseTileX, mMouseTileY].litDir,
													currentTile.Orientation);
												doIt = Enlighten(mMouseTileX, mMouseTileY, newDir) > 0;
												Darken(mMouseTileX, mMouseTileY, newDir);
											}
											if (doIt)
											{
												DropCurrentTile(mMouseTileX, mMouseTileY);
											}
											else
											{
												mDialog = new SpeechDialog(this, "Content/Images/GoodFairy7", -1,
													"You can't place that mirror there!  Remember, you must destroy at least one orb with each mirror you place.",
													false);
											}
										}									
									}
									mGlassText.DisplayText = "" + ((int)glassStockpile);
								}
							}
							else
							{
								// Timed modes: only empty cells accept the piece; the held piece
								// is then replaced by the front of the queue, the queue moves
								// forward, and its last slot gets a random piece.
								if (tiles[mMouseTileX, mMouseTileY].GetType() == TileType.NONE)
								{
									DropCurrentTile(mMouseTileX, mMouseTileY);
									if (StaticStuff.currentGameMode == GameMode.TIMED
										|| StaticStuff.currentGameMode == GameMode.GOLD_TIMED)
									{
										currentTile.SetTypeAndOrientation(nextTiles[0].GetType(), nextTiles[0].Orientation);
										for (int i = 0; i < MAX_NEXT_TILES - 1; i++)
										{
											nextTiles[i].SetTypeAndOrientation(nextTiles[i + 1].GetType(), nextTiles[i + 1].Orientation);
										}
										nextTiles[MAX_NEXT_TILES - 1].Randomize();
									}
								}
							}
						}
					}
				}
			}
			else if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.B) &&
				!gameOver &&
				levelFinishedTimer == 0 &&
				mBeams == null &&
				StaticStuff.currentGameMode == GameMode.PUZZLE)
			{
				// Puzzle pick-up before the window opens: the piece goes back to stock, its kind
				// becomes the selection so it can be placed again, and the guide beam is redrawn
				// without it.
				if (mMouseTileX >= 0 && mMouseTileX < NUM_COLUMNS && mMouseTileY >= 0 && mMouseTileY < NUM_ROWS &&
					(tiles[mMouseTileX, mMouseTileY].GetType() == TileType.MIRROR ||
					tiles[mMouseTileX, mMouseTileY].GetType() == TileType.PRISM))
				{
					TileType tileType = tiles[mMouseTileX, mMouseTileY].GetType();
					DirectionType tileDirection = tiles[mMouseTileX, mMouseTileY].Orientation;
					if (tileType == TileType.MIRROR && tileDirection == DirectionType.NORTH)
					{
						SetNumNorthMirrors(numNorthMirrorsAvailable + 1);
						SelectedPuzzleFrame = 0;
					}
					else if (tileType == TileType.MIRROR && tileDirection == DirectionType.EAST)
					{
						SetNumEastMirrors(numEastMirrorsAvailable + 1);
						SelectedPuzzleFrame = 1;
					}
					else if (tileType == TileType.PRISM)
					{
						SetNumPrisms(numPrismsAvailable + 1);
						SelectedPuzzleFrame = 2;
					}
					tiles[mMouseTileX, mMouseTileY].SetTypeAndOrientation(TileType.NONE);
					RefreshGuideBeam(1);
				}
			}

			// The held piece and the highlight follow the cursor even on frames when nothing else
			// happened.
			currentTile.SetLocation(XOFFSET + mMouseTileX * TILE_SIZE, YOFFSET + mMouseTileY * TILE_SIZE, true);
			StaticStuff.PositionFromPopCapPosition(mCurrentTileHighlight, XOFFSET + mMouseTileX * TILE_SIZE + 1, YOFFSET + mMouseTileY * TILE_SIZE + 1);
		}

		/// <summary>
		/// Back stops the music and beams and leaves for the puzzle menu or the main menu; Start
		/// closes the pause menu.
		/// </summary>
		private void HandlePausedInput()
		{
			if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.Back))
			{
				SoundEffect se = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/mouseclick", ContentManagerName);
				se.Play();
				MediaPlayer.Stop();
				DestroyAllBeams();
				IsActivityFinished = true;
				if (StaticStuff.currentGameMode == GameMode.PUZZLE)
				{
					NextScreen = "PrismaticXNA.Screens.PuzzleMenuScreen";
				}
				else
				{
					NextScreen = "PrismaticXNA.Screens.MainMenuScreen";
				}
			}
			else if (gamepad.ButtonPushed(FlatRedBall.Input.Xbox360GamePad.Button.Start))
			{
				mPauseMenu.Visible = false;
			}
		}

		/// <summary>
		/// Shows a hint tile over the solution cell, using HINT_MIRROR or HINT_PRISM with the
		/// solution's orientation; it costs one magic point and plays the click animations on the
		/// button and on the cell.
		/// </summary>
		private void GiveHint(TileInfo hintToGive)
		{
			mGivenHints[mNumHintsGiven] = new Tile(ContentManagerName, mParticleLayer);
			mGivenHints[mNumHintsGiven].SetLocation(XOFFSET + hintToGive.location.mX * TILE_SIZE,
								YOFFSET + hintToGive.location.mY * TILE_SIZE, true);
			mGivenHints[mNumHintsGiven].SetTypeAndOrientation(hintToGive.type == TileType.MIRROR ? TileType.HINT_MIRROR : TileType.HINT_PRISM,
				hintToGive.orientation);
			mNumHintsGiven++;
			AddMagicPoints(-1);
			mHintButtonAnimation.CurrentFrameIndex = 0;
			mHintButtonAnimation.Visible = true;
			mHintButtonAnimation.Animate = true;
			StaticStuff.PositionFromPopCapPosition(mHintPieceAnimation, XOFFSET + hintToGive.location.mX * TILE_SIZE - 33,
				YOFFSET + hintToGive.location.mY * TILE_SIZE - 33);
			mHintPieceAnimation.CurrentFrameIndex = 0;
			mHintPieceAnimation.Visible = true;
			mHintPieceAnimation.Animate = true;
			SoundEffect sfx = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/hint activate", ContentManagerName);
			sfx.Play();
		}

		/// <summary>
		/// Every change to the board goes through here. A shiner facing off the board is turned
		/// around (for example, north on row 0 becomes south), placed pieces refresh the live beam,
		/// orbs add to numMonsters, and the guide beam is always rebuilt.
		/// </summary>
		private void PlaceTile(TileType type, int x, int y, DirectionType direction)
		{
			tiles[x, y].SetTypeAndOrientation(type, direction);
			switch (type)
			{
				case TileType.SHINER:
					if (direction == DirectionType.NORTH && y == 0)
					{
						tiles[x, y].SetTypeAndOrientation(TileType.SHINER, DirectionType.SOUTH);
					}
					if (direction == DirectionType.SOUTH && y == 11)
					{
						tiles[x, y].SetTypeAndOrientation(TileType.SHINER, DirectionType.NORTH);
					}
					if (direction == DirectionType.WEST && x == 0)
					{
						tiles[x, y].SetTypeAndOrientation(TileType.SHINER, DirectionType.EAST);
					}
					if (direction == DirectionType.EAST && x == 11)
					{
						tiles[x, y].SetTypeAndOrientation(TileType.SHINER, DirectionType.WEST);
					}
					break;
				case TileType.MIRROR:
				case TileType.PRISM:
					if (mBeams != null)
					{
						mBeams.Refresh(this, 0, ContentManagerName);
					}
					break;
				case TileType.MONSTER:
					numMonsters++;
					break;
				case TileType.BONUS_MONSTER:
					numMonsters++;
					break;
			}
			RefreshGuideBeam(1);
		}
		private void BeginMonsterDeath()
		{
			// Counts one more dying orb. If no orb is left that is not dying, the music stops for
			// the final orb's sound; otherwise the hit sound plays at most once per game time.
			numDyingMonsters++;
			if ((numMonsters - numDyingMonsters) == 0)
			{
				MediaPlayer.Stop();
				SoundEffect sfx = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/hold your breath", ContentManagerName);
				sfx.Play();
			}
			else
			{
				if (lastTimeHitSFXplayed != TimeManager.CurrentTime)
				{
					lastTimeHitSFXplayed = TimeManager.CurrentTime;
					SoundEffect sfx = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/hit", ContentManagerName);
					// The hit sound's pitch rises with the chain: at chain length 6 the pitch is
					// 0.5. It stops at 1, the highest pitch a sound can take.
					SoundEffectInstance hit = sfx.CreateInstance();
					hit.Apply3D(new Microsoft.Xna.Framework.Audio.AudioListener(), new Microsoft.Xna.Framework.Audio.AudioEmitter());
					hit.Pitch = System.Math.Clamp((float)(currentChainLength-1) / 10.0f, -1.0f, 1.0f);
					hit.Play();
				}
			}
		}
		/// <summary>
		/// Switches the light off and sets beamTimer to 0 so OpenWindow can run again; the start
		/// beam sprite is removed only along with mBeams, since both are created together.
		/// </summary>
		private void DestroyAllBeams()
		{
			beamTimer = 0;
			if (mBeams != null)
			{
				SpriteManager.RemoveSprite(mStartBeam);
				mBeams.Destroy(this);
				mBeams = null;
			}
			if (mGuideBeams != null)
			{
				mGuideBeams.Destroy(this);
				mGuideBeams = null;
			}
		}

		/// <summary>
		/// Tries random cells until one is empty and not lit, so new pieces never appear in the
		/// light path. After 144 misses it takes the first free cell in a scan instead. If there is
		/// none, the game ends unless orbs are still dying. Shiner placements record their cell for
		/// the AI.
		/// </summary>
		private void RandomlyPlaceTile(TileType type)
		{
			int randomY;
			int randomX;

			int iterations = 0;
			do
			{
				randomX = FlatRedBallServices.Random.Next() % NUM_COLUMNS;
				randomY = FlatRedBallServices.Random.Next() % NUM_ROWS;
				iterations++;
				if (iterations > NUM_ROWS * NUM_COLUMNS)
				{
					// found stays true only when the scan finds no free cell.
					bool found = true;
					for (int i = 0; i < NUM_ROWS; i++)
					{
						for (int j = 0; j < NUM_COLUMNS; j++)
						{
							if (tiles[i, j].GetType() == TileType.NONE && tiles[i, j].litPhase < 0)
							{
								found = false;
								// A random value from 0 to 3 is cast to DirectionType; PlaceTile
								// uses the direction only for shiners.
								PlaceTile(type, i, j, (DirectionType)(FlatRedBallServices.Random.Next() % 4));
								if (type == TileType.SHINER)
								{
									mShinerX = i;
									mShinerY = j;
								}
								return;
							}
						}
					}
					if (found == true)
					{
						if (numDyingMonsters == 0)
						{
							gameOver = true;
						}
						return;
					}
				}
			} while (tiles[randomX, randomY].GetType() != TileType.NONE || tiles[randomX, randomY].litPhase >= 0);

			PlaceTile(type, randomX, randomY, (DirectionType)(FlatRedBallServices.Random.Next() % 4));
			if (type == TileType.SHINER)
			{
				mShinerX = randomX;
				mShinerY = randomY;
			}
		}

		/// <summary>
		/// Ends the game: stops the music, saves the score for a signed-in gamer, picks the fairy
		/// portrait for the mode, shows a dialog that depends on the result and may award magic
		/// points, and offers a retry.
		/// </summary>
		private void EndGame()
		{
			gameOver = true;
			MediaPlayer.Stop();
			if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[StaticStuff.controllerIndex] != null)
			{
				StaticStuff.theScores.SaveScore(StaticStuff.currentGameMode,
				  Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[StaticStuff.controllerIndex].Gamertag,
				  totalScore, currentLevel);
			}

			StringBuilder sb = new StringBuilder("Content/Images/");
			if (StaticStuff.currentGameMode == GameMode.LIMITED_PIECES)
			{
				sb.Append("GoodFairy1");
			}
			else if (StaticStuff.currentGameMode == GameMode.BIG_POINTS)
			{
				if (StaticStuff.numPlayers > 1)
				{
					sb.Append("GoodFairy7");
				}
				else
				{
					sb.Append("GoodFairy2");
				}
			}
			else if (StaticStuff.currentGameMode == GameMode.TIMED)
			{
				sb.Append("GoodFairy3");
			}
			if (StaticStuff.currentGameMode == GameMode.GOLD_PIECES)
			{
				sb.Append("GoodFairy4");
			}
			else if (StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
			{
				sb.Append("GoodFairy5");
			}
			else if (StaticStuff.currentGameMode == GameMode.GOLD_TIMED)
			{
				sb.Append("GoodFairy6");
			}
			
			if (StaticStuff.numPlayers > 1)
			{
				// In the two-player game a tie counts as a loss, because the player must have
				// strictly more orbs.
				if (mPlayerScores[0] > mPlayerScores[1])
				{
					mDialog = new SpeechDialog(this, sb.ToString(), -1,
						"Brilliantly done!  You destroyed more orbs than I did!  Let me give you 5 magic points!",
						false);
					AddMagicPoints(5);
				}
				else
				{
					mDialog = new SpeechDialog(this, sb.ToString(), -1,
						"Sorry!  I destroyed more orbs than you did!  Do you want to try again?",
						true);
					currentTutorialPhase = TutorialPhase.FAIRY7PART3;
				}
			}
			else if (StaticStuff.currentGameMode == GameMode.TIMED ||
				StaticStuff.currentGameMode == GameMode.LIMITED_PIECES ||
				StaticStuff.currentGameMode == GameMode.BIG_POINTS)
			{
				// Regular bonus modes give one magic point, and count a win, only when every orb
				// was destroyed and the user has not won the game yet.
				if (!StaticStuff.mUser.HasWon() && numMonsters == 0)
				{
					mDialog = new SpeechDialog(this, sb.ToString(), -1,
						"Great work!  You've earned another magic point!  You can play again to earn more magic power, or press Start to return to the main game.",
						false);
					if (StaticStuff.currentGameMode == GameMode.LIMITED_PIECES)
					{
						currentTutorialPhase = TutorialPhase.PIECES_WRAPUP;
					}
					AddMagicPoints(1);
					StaticStuff.mUser.IncrementWins(StaticStuff.currentGameMode);
				}
			}
			else if (StaticStuff.currentGameMode == GameMode.GOLD_TIMED ||
				StaticStuff.currentGameMode == GameMode.GOLD_PIECES ||
				StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
			{
				// Gold modes need 20 more gold piles for each earlier win. With 1 win and 75 piles
				// the threshold is 40 and the award is (75 - 20) / 20 = 2 points; the next
				// threshold becomes 60.
				if (numMonstersKilled >= (StaticStuff.mUser.GetNumWins(StaticStuff.currentGameMode) * 20 + 20))
				{
					int addMP = (numMonstersKilled - (StaticStuff.mUser.GetNumWins(StaticStuff.currentGameMode) * 20)) / 20;
					StaticStuff.mUser.IncrementWins(StaticStuff.currentGameMode);
					mDialog = new SpeechDialog(this, sb.ToString(), -1,
						"Great work!  You've earned " + addMP + " magic point" + (addMP > 1 ? "s" : "") +
						" for creating " + numMonstersKilled + " pile" + (numMonstersKilled > 1 ? "s" : "") + " of gold." +
						"  Next time, you'll need to create " +
						(StaticStuff.mUser.GetNumWins(StaticStuff.currentGameMode) * 20 + 20) +
						" before you start earning magic.",
						false);
					AddMagicPoints(addMP);
				}
				else
				{
					mDialog = new SpeechDialog(this, sb.ToString(), -1,
						"Hmmm . . . Yes, well, good job, but you need to create at least " + 
							(StaticStuff.mUser.GetNumWins(StaticStuff.currentGameMode) * 20 + 20) +
							" piles of gold in this mode before I can give you any more magic power.",
						false);
				}
			}
			mRestartButton.Visible = true;
		}
		/// <summary>
		/// Accessors for the beam code and other callers outside the class.
		/// </summary>
		public TileType GetTileType(int x, int y)
		{
			return tiles[x, y].GetType();
		}
		public DirectionType GetTileOrientation(int x, int y)
		{
			return tiles[x, y].Orientation;
		}
		public void BeginMonsterDeath(int x, int y)
		{
			// The death count starts only when the tile's Enlighten reports true.
			if (tiles[x, y].Enlighten())
			{
				BeginMonsterDeath();   // only called once
			}
		}
		/// <summary>
		/// Asks the beam tree of the given type whether the segment already exists; a tree that
		/// does not exist yet answers false, and any other BeamType throws.
		/// </summary>
		public bool BeamExists(BeamType type, int x, int y, DirectionType dir)
		{
			if (type == BeamType.FullBeam)
			{
				if (mBeams == null) return false;
				return mBeams.AlreadyExists(x, y, dir);
			}
			else if (type == BeamType.GuideBeam)
			{
				if (mGuideBeams == null) return false;
				return mGuideBeams.AlreadyExists(x, y, dir);
			}
			else if (type == BeamType.TestBeam)
			{
				if (mTestBeams == null) return false;
				return mTestBeams.AlreadyExists(x, y, dir);
			}
			else throw new ArgumentException("Invalid BeamType in BeamExists!");
		}

		/// <summary>
		/// Loads a puzzle room. Shiners and orbs go onto the board, but solution mirrors and prisms
		/// become stock instead. Pieces of a kind still on the board are subtracted first, so the
		/// stock is the solution count minus what is already placed; a mirror facing north or south
		/// counts as a north mirror.
		/// </summary>
		private void SetupPuzzle(int level)
		{
			TileType tempType = TileType.NONE;
			DirectionType tempOrientation = DirectionType.NODIR;

			// The hint widgets do not exist yet during construction, so this step is skipped then.
			if (mHintButton != null)
			{
				if (CanUseHints() == true)
				{
					mHintButton.Visible = true;
					mHintText.Visible = true;
					mHintRollover.Visible = true;
					mHintOverlay.Visible = true;
				}
			}

			for (int i = 0; i < mNumHintsGiven; i++)
			{
				mGivenHints[i].SetTypeAndOrientation(TileType.NONE);
			}

			mNumHintsGiven = 0;
			numNorthMirrorsAvailable = 0;
			numEastMirrorsAvailable = 0;
			numPrismsAvailable = 0;

			numMonsters = 0;
			for (int j = 0; j < NUM_ROWS; j++)
			{
				for (int k = 0; k < NUM_COLUMNS; k++)
				{
					tiles[k, j].dying = 0.0f;
					if (tiles[k, j].GetType() == TileType.PRISM)
					{
						numPrismsAvailable--;
					}
					else if (tiles[k, j].GetType() == TileType.MIRROR)
					{
						if (tiles[k, j].Orientation == DirectionType.NORTH || tiles[k, j].Orientation == DirectionType.SOUTH)
						{
							numNorthMirrorsAvailable--;
						}
						else
						{
							numEastMirrorsAvailable--;
						}
					}
					StaticStuff.mPuzzles.GetPieceAt(level, k, j, ref tempType, ref tempOrientation);
					switch (tempType)
					{
						case TileType.SHINER:
							// Shiners are set directly rather than through PlaceTile, so they keep
							// the stored orientation.
							tiles[k, j].SetTypeAndOrientation(TileType.SHINER, tempOrientation);
							break;
						case TileType.MONSTER:
							PlaceTile(TileType.MONSTER, k, j, DirectionType.NODIR);
							break;
						case TileType.PRISM:
							numPrismsAvailable++;
							break;
						case TileType.MIRROR:
							if (tempOrientation == DirectionType.NORTH)
							{
								numNorthMirrorsAvailable++;
							}
							else
							{
								numEastMirrorsAvailable++;
							}
							break;
					}
				}
			}

			// Hint arrays are sized by MAX_PIECES, so a larger puzzle cannot be loaded.
			numTotalPieces = numNorthMirrorsAvailable + numEastMirrorsAvailable + numPrismsAvailable;
			if (numTotalPieces > MAX_PIECES)
			{
				throw new Exception("ERROR! numTotalPieces is more than MAX_PIECES!");
			}
			SetNumNorthMirrors(numNorthMirrorsAvailable);
			SetNumEastMirrors(numEastMirrorsAvailable);
			SetNumPrisms(numPrismsAvailable);
			SelectedPuzzleFrame = 0;
			// Levels 1 and 2 keep frame 0 selected; from level 3 on, the selection moves to a kind
			// with stock.
			if (currentLevel > 2)
			{
				SetCurrentTileToNextAvailableType();
			}
		}

		/// <summary>
		/// Cycles 0 to 1 to 2 to 0 past kinds with no stock; doing the pass twice means any
		/// starting frame lands on a kind that has stock. Starting on 2 with no prisms, no north
		/// mirrors and 3 east mirrors, it ends on 1. When every count is 0 it ends on frame 0 and
		/// the setter gives currentTile NONE.
		/// </summary>
		private void SetCurrentTileToNextAvailableType()
		{
			if (SelectedPuzzleFrame == 0 && numNorthMirrorsAvailable <= 0)
			{
				SelectedPuzzleFrame = 1;
			}
			if (SelectedPuzzleFrame == 1 && numEastMirrorsAvailable <= 0)
			{
				SelectedPuzzleFrame = 2;
			}
			if (SelectedPuzzleFrame == 2 && numPrismsAvailable <= 0)
			{
				SelectedPuzzleFrame = 0;
			}
			if (SelectedPuzzleFrame == 0 && numNorthMirrorsAvailable <= 0)
			{
				SelectedPuzzleFrame = 1;
			}
			if (SelectedPuzzleFrame == 1 && numEastMirrorsAvailable <= 0)
			{
				SelectedPuzzleFrame = 2;
			}
			if (SelectedPuzzleFrame == 2 && numPrismsAvailable <= 0)
			{
				SelectedPuzzleFrame = 0;
			}
		}

		/// <summary>
		/// Retry setup: puts back the room's shiner and orbs and leaves the player's placed pieces
		/// and stock counts as they are.
		/// </summary>
		private void ResetPuzzle(int level)
		{
			TileType tempType = TileType.NONE;
			DirectionType tempOrientation = DirectionType.NODIR;

			numMonsters = 0;
			for (int j = 0; j < NUM_ROWS; j++)
			{
				for (int k = 0; k < NUM_COLUMNS; k++)
				{
					tiles[k, j].dying = 0.0f;
					StaticStuff.mPuzzles.GetPieceAt(level, k, j, ref tempType, ref tempOrientation);
					switch (tempType)
					{
						case TileType.SHINER:
							tiles[k, j].SetTypeAndOrientation(TileType.SHINER, tempOrientation);
							break;
						case TileType.MONSTER:
							PlaceTile(TileType.MONSTER, k, j, DirectionType.NODIR);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Places the held piece and plays a random placing sound for its kind.
		/// </summary>
		private void DropCurrentTile(int x, int y)
		{
			PlaceTile(currentTile.GetType(), x, y, currentTile.Orientation);
			if (currentTile.GetType() == TileType.PRISM)
			{
				PrismPlacingSounds[FlatRedBallServices.Random.Next() % NUM_PRISM_SOUNDS].Play();
			}
			else if (currentTile.GetType() == TileType.MIRROR)
			{
				MirrorPlacingSounds[FlatRedBallServices.Random.Next() % NUM_MIRROR_SOUNDS].Play();
			}
		}

		/// <summary>
		/// Works only while beamTimer is 0: starts the 30-frame countdown that ends in
		/// TurnOnTheLights and lights the first shiner found, scanning column by column.
		/// </summary>
		private void OpenWindow()
		{
			if (beamTimer == 0)
			{
				beamTimer = 1;
				SoundEffect sfx = FlatRedBallServices.Load<SoundEffect>(@"Content/Sounds/mirror activate", ContentManagerName);
				sfx.Play();
				int i, j;
				for (i = 0; i < NUM_COLUMNS; i++)
				{
					for (j = 0; j < NUM_ROWS; j++)
					{
						if (tiles[i, j].GetType() == TileType.SHINER)
						{
							tiles[i, j].Enlighten();
							return;
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds the full beam tree from the first shiner found, plus the start beam sprite on its
		/// cell; the sprite starts 0.2 down its texture and is turned a quarter turn for east or
		/// west shiners.
		/// </summary>
		private void TurnOnTheLights()
		{
			if (mBeams != null)
			{
				return;
			}
			int numBeams = 0;
			for (int i = 0; i < NUM_COLUMNS; i++)
			{
				for (int j = 0; j < NUM_ROWS; j++)
				{
					if (tiles[i, j].GetType() == TileType.SHINER)
					{
						mBeams = new Beam(BeamType.FullBeam, i, j, DirectionType.NODIR, tiles[i, j].Orientation, this, 0, ref numBeams, mBeamLayer);
						mBeams.CreateChildren(this, 0);
						mStartBeam = SpriteManager.AddSprite(@"Content/Images/longlightbeam");
						SpriteManager.AddToLayer(mStartBeam, mTileLayer);
						mStartBeam.ScaleX = 16;
						mStartBeam.ScaleY = 16;
						StaticStuff.PositionFromPopCapPosition(mStartBeam, XOFFSET + i * TILE_SIZE + 1, YOFFSET + j * TILE_SIZE + 1);
						mStartBeam.TopTextureCoordinate = 0.2f;
						if (tiles[i, j].Orientation == DirectionType.EAST || tiles[i, j].Orientation == DirectionType.WEST)
						{
							mStartBeam.RotationZ = (float)Math.PI / 2;
						}
						return;
					}
				}
			}
		}
		/// <summary>
		/// Builds the guide beam from the first shiner and returns how many beam pieces were
		/// counted; it returns 0 without doing anything if a guide beam already exists, so callers
		/// refresh through RefreshGuideBeam.
		/// </summary>
		private int TurnOnGuideBeam(int depth)
		{
			if (mGuideBeams != null)
			{
				return 0;
			}
			int guideBeams = 0;
			for (int i = 0; i < NUM_COLUMNS; i++)
			{
				for (int j = 0; j < NUM_ROWS; j++)
				{
					if (tiles[i, j].GetType() == TileType.SHINER)
					{
						mGuideBeams = new Beam(BeamType.GuideBeam, i, j, DirectionType.NODIR, tiles[i, j].Orientation, this, depth, ref guideBeams, mParticleLayer);
						guideBeams += mGuideBeams.CreateChildren(this, depth);
						return guideBeams;
					}
				}
			}
			return guideBeams;
		}
		private int RefreshGuideBeam(int depth)
		{
			if (mGuideBeams != null)
			{
				mGuideBeams.Destroy(this);
				mGuideBeams = null;
			}
			return TurnOnGuideBeam(depth);
		}
		/// <summary>
		/// Replaces the AI's test beam, traced from the recorded shiner cell at the given depth,
		/// and returns the count from the constructor and CreateChildren, which MakeAIMove uses as
		/// the number of orbs lit.
		/// </summary>
		private int RefreshTestBeam(int depth)
		{
			int numBeams = 0;
			if (mTestBeams != null)
			{
				mTestBeams.Destroy(this);
			}
			mTestBeams = new Beam(BeamType.TestBeam, mShinerX, mShinerY, DirectionType.NODIR, tiles[mShinerX, mShinerY].Orientation, this, depth, ref numBeams, mParticleLayer);
			numBeams += mTestBeams.CreateChildren(this, depth);
			return numBeams;
		}

		/// <summary>
		/// Puzzles always go on; regular bonus modes go on only after the user has won, and Points
		/// also requires a single player; gold modes never go on.
		/// </summary>
		private bool CanGoToNextLevel()
		{
			switch (StaticStuff.currentGameMode)
			{
				case GameMode.PUZZLE:
					return true;
				case GameMode.BIG_POINTS:
					if (StaticStuff.numPlayers > 1 || !StaticStuff.mUser.HasWon())
					{
						return false;
					}
					else
					{
						return true;
					}
				case GameMode.TIMED:
				case GameMode.LIMITED_PIECES:
					if (StaticStuff.mUser.HasWon())
					{
						return true;
					}
					else
					{
						return false;
					}
				case GameMode.GOLD_TIMED:
				case GameMode.GOLD_PIECES:
				case GameMode.GOLD_POINTS:
					return false;
				default:
					return true;
			}
		}
		int PointsNeededToUnlockLevel(int which)
		{
			// Triangular growth: level 4 needs 25 * 3 * 4 / 2 = 150 points, and each level adds 25
			// more than the one before.
			return 25 * (which - 1) * which / 2;
		}

		public void Pause()
		{
			paused = true;
		}
		/// <summary>
		/// Dialogs are split into parts: each branch shows the next part and moves to the phase
		/// that expects it, marking the tutorial complete at the right part. Phases without a
		/// branch just resume play.
		/// </summary>
		public void Unpause()
		{
			paused = false;
			if (currentTutorialPhase == TutorialPhase.WINDOWINTRO)
			{
				currentTutorialPhase = TutorialPhase.OPENWINDOW;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"Press X to open the curtains.",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.CHOOSEMIRRORINTRO2)
			{
				currentTutorialPhase = TutorialPhase.CHOOSEMIRROR;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"Use the shoulder buttons to change your selection.  Select the mirror.",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.CHOOSEPRISMINTRO2)
			{
				currentTutorialPhase = TutorialPhase.CHOOSEPRISM;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"Use the shoulder buttons to select a prism.",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.NEWLEVEL2)
			{
				currentTutorialPhase = TutorialPhase.HINTS;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"Then open the magical window to destroy them and light up the room.  You can press B to pick up a piece you have already placed.",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.HINTS2)
			{
				currentTutorialPhase = TutorialPhase.FLOORS;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"for a cost of one magic point.  You'll also lose points for each hint you use.  You have only 5 magic points now, but you'll be able to earn more later.",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.FLOORS2)
			{
				currentTutorialPhase = TutorialPhase.DONE;	// last one
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"then choose any window on the first floor.  When you complete all the rooms on a floor, something good will happen!",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.GUIDEBEAM2)
			{
				currentTutorialPhase = TutorialPhase.DONE;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"If you want the bonus points, select Options from the Main Menu and then uncheck the Guide Beam option.",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.FAIRY1PART2)
			{
				currentTutorialPhase = TutorialPhase.FAIRY1PART3;
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy1", -1,
					"by playing bonus modes.  I'll let you play the Pieces bonus mode!  Would you like to try it now?",
					true);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY1);
			}
			else if (currentTutorialPhase == TutorialPhase.FAIRY1PART3)
			{
				currentTutorialPhase = TutorialPhase.DONE;
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy1", -1,
					"If you change your mind, you can access Pieces mode from the Main Menu anytime.",
					false);
			}
			else if (currentTutorialPhase == TutorialPhase.FAIRY2PART2)
			{
				currentTutorialPhase = TutorialPhase.FAIRY2PART3;
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy2", -1,
					"Would you like to try it now?",
					true);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY2);
			}
			else if (currentTutorialPhase == TutorialPhase.FAIRY2PART3)
			{
				currentTutorialPhase = TutorialPhase.DONE;
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy2", -1,
					"Remember, you can access all the bonus modes that you have unlocked from the Main Menu at anytime.",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY2);
			}
			else if (currentTutorialPhase == TutorialPhase.FAIRY3PART2)
			{
				currentTutorialPhase = TutorialPhase.FAIRY3PART3;
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy3", -1,
					"Would you like to try it now?",
					true);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY3);
			}
			else if (currentTutorialPhase == TutorialPhase.FAIRY4PART2)
			{
				currentTutorialPhase = TutorialPhase.FAIRY4PART3;
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy4", -1,
					"trade agreement!  Would you like to collect some treasure with me?",
					true);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY4);
			}
			else if (currentTutorialPhase == TutorialPhase.FAIRY7PART2)
			{
				currentTutorialPhase = TutorialPhase.FAIRY7PART3;
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy7", -1,
					"Do you accept?",
					true);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.FAIRY7);
			}
			else if (currentTutorialPhase == TutorialPhase.PIECES_TUTORIAL)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy1", -1,
					"You can open the window at any time, and destroy the orbs at your leisure.  But be careful!  In the bonus modes you can't move pieces after you've placed them!",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.PIECES_TUTORIAL);
				currentTutorialPhase = TutorialPhase.DONE;
			}
			else if (currentTutorialPhase == TutorialPhase.PIECES_WRAPUP)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy1", -1,
					"You can access bonus modes from the Main Menu anytime.",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.PIECES_TUTORIAL);
				currentTutorialPhase = TutorialPhase.DONE;
			}
			else if (currentTutorialPhase == TutorialPhase.POINTS_TUTORIAL)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy2", -1,
					"As in other bonus modes, you don't need to destroy all the orbs in one big chain, but you'll get more Glass points for long chains.",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.POINTS_TUTORIAL);
				currentTutorialPhase = TutorialPhase.DONE;
			}
			else if (currentTutorialPhase == TutorialPhase.TIMED_TUTORIAL)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy3", -1,
					"so if you get one you can't use, just place it somewhere out of the way. The frames on the right show you what pieces will come next. The timer will not count down while",
					false);
				currentTutorialPhase = TutorialPhase.TIMED_TUTORIAL2;
			}
			else if (currentTutorialPhase == TutorialPhase.TIMED_TUTORIAL2)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy3", -1,
					"orbs are breaking, so chains will help you get farther. Destroying multiple orbs at the same time will add time to the clock, so make good use of prisms when you get them!",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.TIMED_TUTORIAL);
				currentTutorialPhase = TutorialPhase.DONE;
			}
			else if (currentTutorialPhase == TutorialPhase.GOLD_PIECES_TUTORIAL)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy4", -1,
					"some space.  Then place pieces carefully.  Turn as much straw into gold as you can with only a dozen pieces.",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.GOLD_PIECES_TUTORIAL);
				currentTutorialPhase = TutorialPhase.DONE;
			}
			else if (currentTutorialPhase == TutorialPhase.GOLD_POINTS_TUTORIAL)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy5", -1,
					"Can you set up long chains in this crowded room?",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.GOLD_POINTS_TUTORIAL);
				currentTutorialPhase = TutorialPhase.DONE;
			}
			else if (currentTutorialPhase == TutorialPhase.VERSUS_TUTORIAL)
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy7", -1,
					"I'll share my magic with you if you destroy more orbs than I do.",
					false);
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.VERSUS_TUTORIAL);
				currentTutorialPhase = TutorialPhase.DONE;
			}
		}



		/// <summary>
		/// Starts the bonus mode the current fairy dialog offered. In trial mode above floor 1 it
		/// opens the Marketplace and shows a message box if the profile cannot buy content.
		/// Otherwise it clears the hints, switches the mode and the panel widgets, and restarts.
		/// Gold modes set the mode before CreateExplosions, because the pool's look depends on it.
		/// </summary>
		public void GoToBonusMode()
		{
			paused = false;
			if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && GetFloorOfPuzzle(currentLevel) > 1)
			{
				try
				{
					Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(StaticStuff.controllerIndex);
				}
				catch (Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException)
				{
					Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(StaticStuff.controllerIndex, "Unable to Purchase",
						"Your profile cannot purchase content.  Please sign in with an Xbox Live profile.",
						new string[] { "OK" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Alert, null, null);
				}
			}
			else
			{
				// Hints will be off in the new game mode, so do some housekeeping as if we had just gotten one:
				mHintButton.Visible = false;
				mHintText.Visible = false;
				mHintRollover.Visible = false;
				mHintOverlay.Visible = false;
				for (int i = 0; i < mNumHintsGiven; i++)
				{
					mGivenHints[i].SetTypeAndOrientation(TileType.NONE);
				}
				mNumHintsGiven = 0;

				if (currentTutorialPhase == TutorialPhase.FAIRY1PART3)
				{
					StaticStuff.currentGameMode = GameMode.LIMITED_PIECES;
					numVisibleNextTiles = 3;
					StartGame();
				}
				else if (currentTutorialPhase == TutorialPhase.FAIRY2PART3)
				{
					StaticStuff.currentGameMode = GameMode.BIG_POINTS;
					numVisibleNextTiles = 3;
					mGlassTitleText.Visible = true;
					mGlassText.Visible = true;
					HideNextFrameNumbers();
					StartGame();
				}
				else if (currentTutorialPhase == TutorialPhase.FAIRY3PART3)
				{
					StaticStuff.currentGameMode = GameMode.TIMED;
					numVisibleNextTiles = 4;
					mFrameHighlight.Visible = false;
					mTimerBackground.Visible = true;
					mTimerBar.Visible = true;
					mTimerHighlight.Visible = true;
					mTimerFrame.Visible = true;
					HideNextFrameNumbers();
					StartGame();
				}
				else if (currentTutorialPhase == TutorialPhase.FAIRY4PART3)
				{
					StaticStuff.currentGameMode = GameMode.GOLD_PIECES;
					numVisibleNextTiles = 3;
					CreateExplosions();
					StartGame();
				}
				else if (currentTutorialPhase == TutorialPhase.FAIRY5PART2)
				{
					StaticStuff.currentGameMode = GameMode.GOLD_POINTS;
					numVisibleNextTiles = 3;
					mGlassTitleText.Visible = true;
					mGlassText.Visible = true;
					CreateExplosions();
					HideNextFrameNumbers();
					StartGame();
				}
				else if (currentTutorialPhase == TutorialPhase.FAIRY6PART2)
				{
					StaticStuff.currentGameMode = GameMode.GOLD_TIMED;
					numVisibleNextTiles = 4;
					mFrameHighlight.Visible = false;
					mTimerBackground.Visible = true;
					mTimerBar.Visible = true;
					mTimerHighlight.Visible = true;
					mTimerFrame.Visible = true;
					CreateExplosions();
					HideNextFrameNumbers();
					StartGame();
				}
				else if (currentTutorialPhase == TutorialPhase.FAIRY7PART3)
				{
					StaticStuff.currentGameMode = GameMode.BIG_POINTS;
					StaticStuff.numPlayers = 2;
					mScoreTitleText.Visible = false;
					mScoreText.Visible = false;
					mGlassTitleText.Visible = false;
					mGlassText.Visible = false;
					mScoresFrame.Visible = true;
					mScoreDividers[0].Visible = true;
					mScoreDividers[1].Visible = true;

					mAuroraText.Visible = true;
					mFairyText.Visible = true;
					mPlayerScoreTexts[0].DisplayText = "0";
					mPlayerScoreTexts[1].DisplayText = "0";
					mPlayerScoreTexts[0].Visible = true;
					mPlayerScoreTexts[1].Visible = true;

					numVisibleNextTiles = 2;
					HideNextFrameNumbers();
					StartGame();
				}
				else
				{
					// Only the fairy phases that offer a mode reach here.
					throw new Exception("ERROR! Bad TutorialPhase in GoToBonusMode!");
				}
			}
		}

		private void HideNextFrameNumbers()
		{
			for (int i = 0; i < 8; i++)
			{
				mTileNumbers[i].Visible = false;
			}
		}

		#region (Bad) AI stuff for two-player game
		/// <summary>
		/// Brute-force search for the two-player game: for each empty lit cell it tries a north and
		/// an east mirror and counts the orbs the test beam reaches. With lookahead it subtracts
		/// the opponent's best reply, so a move lighting 3 against a reply of 2 (net 1) loses to
		/// one lighting 2 against 0 (net 2). Only moves that light at least one orb count. It
		/// returns the chosen move's own orb count and can place that move.
		/// </summary>
		private int MakeAIMove(int searchDepth, int currentDepth, bool placePiece)
		{
			int mostLit = 0;
			// Starts far below any real net score so the first valid move always wins the
			// comparison.
			int mostLitThisDepth = -1000;
			int mostLitX = 0;
			int mostLitY = 0;
			TileType mostLitBestPiece = TileType.NONE;
			DirectionType mostLitBestOrientation = DirectionType.NODIR;

			for (int i = 0; i < NUM_COLUMNS; i++)
			{
				for(int j = 0; j < NUM_ROWS; j++)
				{
					// don't break up monsters or shiners, only place on illuminated squares
					if (tiles[i, j].GetType() == TileType.NONE &&
						tiles[i, j].litPhase != -1)
					{
						// try a northern mirror
						int numLightedYet = 0;
						int numThisDepth = 0;
						tiles[i, j].SetTypeAndOrientation(TileType.MIRROR, DirectionType.NORTH, false);
						numLightedYet = numThisDepth = RefreshTestBeam(currentDepth);
						// figure the switch in any advantage over our opponent:
						if (searchDepth > currentDepth)
							numThisDepth -= MakeAIMove(searchDepth, currentDepth + 1, false);
						if (numLightedYet > 0 && numThisDepth > mostLitThisDepth)
						{
							mostLit = numLightedYet;
							mostLitThisDepth = numThisDepth;
							mostLitX = i;
							mostLitY = j;
							mostLitBestPiece = TileType.MIRROR;
							mostLitBestOrientation = DirectionType.NORTH;
						}
						// Removes this depth's lit marks before the next try, leaving marks from
						// shallower depths in place.
						ClearAIInfo(currentDepth);
						// try an eastern mirror
						tiles[i, j].SetTypeAndOrientation(TileType.MIRROR, DirectionType.EAST, false);
						numLightedYet = numThisDepth = RefreshTestBeam(currentDepth);
						// figure the switch in any advantage over our opponent:
						if (searchDepth > currentDepth)
							numThisDepth -= MakeAIMove(searchDepth, currentDepth + 1, false);
						if (numLightedYet > 0 && numThisDepth > mostLitThisDepth)
						{
							mostLit = numLightedYet;
							mostLitThisDepth = numThisDepth;
							mostLitX = i;
							mostLitY = j;
							mostLitBestPiece = TileType.MIRROR;
							mostLitBestOrientation = DirectionType.EAST;
						}
						ClearAIInfo(currentDepth);
						// remove piece
						tiles[i, j].SetTypeAndOrientation(TileType.NONE, DirectionType.NODIR, false);
					}
				}
			}
			if (mostLit > 0)
			{
				if (placePiece)
				{
					if (mostLitBestPiece == TileType.MIRROR && mostLitBestOrientation == DirectionType.NORTH)
					{
						// Selecting the frame loads the chosen mirror into currentTile before it
						// is dropped.
						SelectedPuzzleFrame = 0;
					}
					else if (mostLitBestPiece == TileType.MIRROR && mostLitBestOrientation == DirectionType.EAST)
					{
						SelectedPuzzleFrame = 1;
					}
					DropCurrentTile(mostLitX, mostLitY);
				}
			}
			// and clean up the beams left behind!
			RefreshTestBeam(currentDepth);
			ClearAIInfo(currentDepth);

			return mostLit;
		}
		// same logic as enlighten, but no other tests, and can specify a clear option
		private int FastEnlighten(int startX, int startY, DirectionType dir, int phase, int branch, bool clear)
		{
			// Walks straight to the board edge without stopping at mirrors, marking cells that are
			// not yet lit with the direction, phase and branch; only orbs marked this way are
			// counted, and with clear set they are removed from the board.
			int numLighted = 0;
			int x;

			switch (dir)
			{
				case DirectionType.NORTH:
					for (x = startY - 1; x >= 0; x--)
					{
						if (tiles[startX, x].litPhase < 0)
						{
							tiles[startX, x].litDir = DirectionType.NORTH;
							tiles[startX, x].litPhase = phase;
							tiles[startX, x].branchID = branch;
							if (tiles[startX, x].GetType() == TileType.MONSTER)
							{
								numLighted++;
								if (clear)
								{
									tiles[startX, x].SetTypeAndOrientation(TileType.NONE);
								}
							}
						}
					}
					break;
				case DirectionType.SOUTH:
					for (x = startY + 1; x < NUM_ROWS; x++)
					{
						if (tiles[startX, x].litPhase < 0)
						{
							tiles[startX, x].litDir = DirectionType.SOUTH;
							tiles[startX, x].litPhase = phase;
							tiles[startX, x].branchID = branch;
							if (tiles[startX, x].GetType() == TileType.MONSTER)
							{
								numLighted++;
								if (clear)
								{
									tiles[startX, x].SetTypeAndOrientation(TileType.NONE);
								}
							}
						}
					}
					break;
				case DirectionType.WEST:
					for (x = startX - 1; x >= 0; x--)
					{
						if (tiles[x, startY].litPhase < 0)
						{
							tiles[x, startY].litDir = DirectionType.WEST;
							tiles[x, startY].litPhase = phase;
							tiles[x, startY].branchID = branch;
							if (tiles[x, startY].GetType() == TileType.MONSTER)
							{
								numLighted++;
								if (clear)
								{
									tiles[x, startY].SetTypeAndOrientation(TileType.NONE);
								}
							}
						}
					}
					break;
				case DirectionType.EAST:
					for (x = startX + 1; x < NUM_COLUMNS; x++)
					{
						if (tiles[x, startY].litPhase < 0)
						{
							tiles[x, startY].litDir = DirectionType.EAST;
							tiles[x, startY].litPhase = phase;
							tiles[x, startY].branchID = branch;
							if (tiles[x, startY].GetType() == TileType.MONSTER)
							{
								numLighted++;
								if (clear)
								{
									tiles[x, startY].SetTypeAndOrientation(TileType.NONE);
								}
							}
						}
					}
					break;
			}
			return numLighted;
		}
		// same logic as darken
		private void FastDarken(int startX, int startY, DirectionType dir, int phase)
		{
			// Unmarks only the cells lit at the given phase, so marks from other phases stay.
			int x;

			switch (dir)
			{
				case DirectionType.NORTH:
					for (x = startY - 1; x >= 0; x--)
					{
						if (tiles[startX, x].litPhase == phase)
						{
							tiles[startX, x].litPhase = -1;
						}
					}
					break;
				case DirectionType.SOUTH:
					for (x = startY + 1; x < NUM_ROWS; x++)
					{
						if (tiles[startX, x].litPhase == phase)
						{
							tiles[startX, x].litPhase = -1;
						}
					}
					break;
				case DirectionType.WEST:
					for (x = startX - 1; x >= 0; x--)
					{
						if (tiles[x, startY].litPhase == phase)
						{
							tiles[x, startY].litPhase = -1;
						}
					}
					break;
				case DirectionType.EAST:
					for (x = startX + 1; x < NUM_COLUMNS; x++)
					{
						if (tiles[x, startY].litPhase == phase)
						{
							tiles[x, startY].litPhase = -1;
						}
					}
					break;
			}

		}
		#endregion
		/// <summary>
		/// Traces light from (startX, startY) in one direction, marking cells at phase 1 and
		/// counting orbs until it reaches a mirror, a shiner or the edge; prisms do not stop the
		/// trace. At a mirror it turns and continues by recursion, so from (3,5) going east with a
		/// north mirror at (7,5) the light turns south down column 7.
		/// </summary>
		private int Enlighten(int startX, int startY, DirectionType direction)
		{
			int numLighted = 0;
			int x = startX, y = startY;

			switch (direction)
			{
				case DirectionType.NORTH:
					if (startY != 0)
					{
						y = startY - 1;
						EnlightenTile(x, y, direction, 1);
						if (tiles[x, y].GetType() == TileType.MONSTER)
						{
							numLighted++;
						}
						while (tiles[x, y].GetType() != TileType.MIRROR && tiles[x, y].GetType() != TileType.SHINER && y > 0)
						{
							y--;
							EnlightenTile(x, y, direction, 1);
							if (tiles[x, y].GetType() == TileType.MONSTER)
							{
								numLighted++;
							}
						}
					}
					break;
				case DirectionType.SOUTH:
					if (startY != NUM_ROWS - 1)
					{
						y = startY+1;
						EnlightenTile(x, y, direction, 1);
						if (tiles[x, y].GetType() == TileType.MONSTER)
						{
							numLighted++;
						}
						while (tiles[x, y].GetType() != TileType.MIRROR && tiles[x, y].GetType() != TileType.SHINER && y < NUM_ROWS - 1)
						{
							y++;
							EnlightenTile(x, y, direction, 1);
							if (tiles[x, y].GetType() == TileType.MONSTER)
							{
								numLighted++;
							}
						}
					}
					break;
				case DirectionType.EAST:
					if (startX != NUM_COLUMNS - 1)
					{
						x = startX+1;
						EnlightenTile(x, y, direction, 1);						
						if (tiles[x, y].GetType() == TileType.MONSTER)
						{
							numLighted++;
						}
						while (tiles[x, y].GetType() != TileType.MIRROR && tiles[x, y].GetType() != TileType.SHINER && x < NUM_COLUMNS - 1)
						{
							x++;
							EnlightenTile(x, y, direction, 1);
							if (tiles[x, y].GetType() == TileType.MONSTER)
							{
								numLighted++;
							}
						}
					}
					break;
				case DirectionType.WEST:
					if (startX != 0)
					{
						x = startX - 1;
						EnlightenTile(x, startY, direction, 1);
						if (tiles[x, y].GetType() == TileType.MONSTER)
						{
							numLighted++;
						}
						while (tiles[x, y].GetType() != TileType.MIRROR && tiles[x, y].GetType() != TileType.SHINER && x > 0)
						{
							x--;
							EnlightenTile(x, y, direction, 1);
							if (tiles[x, y].GetType() == TileType.MONSTER)
							{
								numLighted++;
							}
						}
					}
					break;
			}
			// If we've hit a mirror, keep going. Otherwise, we're done.
			if ((startX != x || startY != y))
			{
				if (tiles[x, y].GetType() == TileType.MIRROR)
				{
					numLighted += Enlighten(x, y, GetReflectedDir(direction, tiles[x, y].Orientation));
				}
			}
			return numLighted;
		}
		/// <summary>
		/// Follows the same path as Enlighten and clears the phase-1 marks it made, turning at
		/// mirrors in the same way.
		/// </summary>
		private void Darken(int startX, int startY, DirectionType direction)
		{
			int xPos = startX, yPos = startY;

			switch (direction)
			{
				case DirectionType.NORTH:
					if (startY != 0)
					{
						yPos = startY - 1;
						DarkenTile(startX, yPos, 1);
						while (tiles[startX, yPos].GetType() != TileType.MIRROR && tiles[startX, yPos].GetType() != TileType.SHINER && yPos > 0)
						{
							yPos--;
							DarkenTile(startX, yPos, 1);
						}
					}
					break;
				case DirectionType.SOUTH:
					if (startY != NUM_ROWS - 1)
					{
						yPos = startY + 1;
						DarkenTile(startX, yPos, 1);
						while (tiles[startX, yPos].GetType() != TileType.MIRROR && tiles[startX, yPos].GetType() != TileType.SHINER && yPos < NUM_ROWS - 1)
						{
							yPos++;
							DarkenTile(startX, yPos, 1);
						}
					}
					break;
				case DirectionType.EAST:
					if (startX != NUM_COLUMNS - 1)
					{
						xPos = startX + 1;
						DarkenTile(xPos, startY, 1);
						while (tiles[xPos, startY].GetType() != TileType.MIRROR && tiles[xPos, startY].GetType() != TileType.SHINER && xPos < NUM_COLUMNS - 1)
						{
							xPos++;
							DarkenTile(xPos, startY, 1);
						}
					}
					break;
				case DirectionType.WEST:
					if (startX != 0)
					{
						xPos = startX - 1;
						DarkenTile(xPos, startY, 1);
						while (tiles[xPos, startY].GetType() != TileType.MIRROR && tiles[xPos, startY].GetType() != TileType.SHINER && xPos > 0)
						{
							xPos--;
							DarkenTile(xPos, startY, 1);
						}
					}
					break;
			}
			// If we've hit a mirror the beam travels further.
			if ((startX != xPos || startY != yPos))
			{
				if (tiles[xPos, yPos].GetType() == TileType.MIRROR)
				{
					Darken(xPos, yPos, GetReflectedDir(direction, tiles[xPos, yPos].Orientation));
				}
			}
		}

		/// <summary>
		/// Sets the level, the starting orb count and the background. Two-player games use 39 orbs;
		/// a user who has won the game gets 3 per level up to 30 (from level 10 on); everyone else
		/// gets 20. Puzzle backgrounds change every 13 rooms, so room 27 uses background 3.
		/// </summary>
		void SetLevelAndOrbNumber(int level)
		{
			currentLevel = level;
			if (mLevelText != null)
			{
				mLevelText.DisplayText = "Level " + currentLevel;
			}
			// the orb number depends on whether this is a standard bonus game mode, puzzle, or trial game:
			if (StaticStuff.numPlayers > 1)
			{
				numOrbs = 39;    // not evenly divisible by two to increase challenge
			}
			else if (StaticStuff.mUser.HasWon())
			{
				numOrbs = (3 * currentLevel);
				if (numOrbs > 30)
				{
					numOrbs = 30;
				}
			}
			else
			{
				numOrbs = 20;
			}

			if (StaticStuff.currentGameMode == GameMode.PUZZLE)
			{
				if (currentLevel <= 13 || currentLevel > StaticStuff.NUM_SHOWN_PUZZLES)
				{
					SetBackgroundImage(1);
				}
				else if (currentLevel <= 26)
				{
					SetBackgroundImage(2);
				}
				else if (currentLevel <= 39)
				{
					SetBackgroundImage(3);
				}
				else if (currentLevel <= 52)
				{
					SetBackgroundImage(4);
				}
				else if (currentLevel <= 65)
				{
					SetBackgroundImage(5);
				}
				else if (currentLevel <= 78)
				{
					SetBackgroundImage(6);
				}
				else if (currentLevel <= 91)
				{
					SetBackgroundImage(7);
				}
				else if (currentLevel <= 97)
				{
					SetBackgroundImage(8);
				}
				else
				{
					SetBackgroundImage(9);
				}
			}
			else if (StaticStuff.currentGameMode == GameMode.GOLD_TIMED ||
				StaticStuff.currentGameMode == GameMode.GOLD_POINTS ||
				StaticStuff.currentGameMode == GameMode.GOLD_PIECES)
			{
				SetBackgroundImage(10);
			}
			else if (StaticStuff.numPlayers > 1)
			{
				SetBackgroundImage(7);
			}
			else if (StaticStuff.mUser.HasWon())
			{
				// A user who has won the game gets a background chosen by level, up to background
				// 9.
				SetBackgroundImage(Math.Min(currentLevel, 9));
			}
			else
			{
				switch (StaticStuff.currentGameMode)
				{
					case GameMode.LIMITED_PIECES:
						SetBackgroundImage(1);
						break;
					case GameMode.BIG_POINTS:
						SetBackgroundImage(2);
						break;
					case GameMode.TIMED:
						SetBackgroundImage(3);
						break;
				}
			}
		}

		/// <summary>
		/// Replaces both background sprites and the transitioner texture; the bright copy is nudged
		/// by a quarter pixel and stays hidden until the level-complete reveal.
		/// </summary>
		void SetBackgroundImage(int index)
		{
			if (mDarkBackground != null)
			{
				SpriteManager.RemoveSprite(mDarkBackground);
				SpriteManager.RemoveSprite(mLightBackground);
			}
			switch (index)
			{
				case 1:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level1dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level1bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-gold-top");
					break;
				case 2:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level2dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level2bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-gold-top");
					break;
				case 3:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level3dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level3bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-gold-top");
					break;
				case 4:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level4dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level4bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-pink-top");
					break;
				case 5:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level5dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level5bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-gold-top");
					break;
				case 6:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level6dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level6bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-pink-top");
					break;
				case 7:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level7dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level7bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-gold-top");
					break;
				case 8:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level8dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level8bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-pink-top");
					break;
				case 9:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/level9dim", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/level9bright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-pink-top");
					break;
				case 10:
					mDarkBackground = SpriteManager.AddSprite(@"Content/Images/bonuslevelbright", ContentManagerName);
					mLightBackground = SpriteManager.AddSprite(@"Content/Images/bonuslevelbright", ContentManagerName);
					mTransitionerImage = FlatRedBallServices.Load<Texture2D>(@"Content/Images/fireparticle-gold-top");
					break;
			}
			SpriteManager.AddToLayer(mDarkBackground, mBackgroundLayer);
			SpriteManager.AddToLayer(mLightBackground, mBackgroundLayer);
			mSprites.Add(mDarkBackground);
			mSprites.Add(mLightBackground);
			
			StaticStuff.SetupFromPopCapPosition(mDarkBackground, -80, -60);
			StaticStuff.SetupFromPopCapPosition(mLightBackground, -80, -60);
			mLightBackground.X += 0.25f;
			mLightBackground.Y += 0.25f;
			mLightBackground.Visible = false;
		}

		/// <summary>
		/// Adds the points to the score and turns them into glass at a mode-dependent rate. Gold
		/// Points uses amount / 100; a user who has won uses amount / (level * 10); otherwise the
		/// divisor is (wins / 3 + 1) * 10, so with 4 wins a 30-point orb gives 1.5 glass. Each call
		/// also adds one orb to the current player.
		/// </summary>
		void AddToScore(int amount)
		{
			totalScore += amount;
			if (StaticStuff.currentGameMode == GameMode.GOLD_POINTS)
			{
				glassStockpile += (float)amount / 100;	// chains are too potent in this mode
			}
			else if (StaticStuff.mUser.HasWon())
			{
				glassStockpile += (float)amount / (float)(currentLevel * 10);
			}
			else
			{
				glassStockpile += (float)amount / (float)(((StaticStuff.mUser.GetNumWins(
					StaticStuff.currentGameMode) / 3) + 1) * 10);
			}

			if (StaticStuff.currentGameMode != GameMode.PUZZLE)
			{
				mScoreText.DisplayText = totalScore.ToString();
			}
			mGlassText.DisplayText = "" + ((int)glassStockpile);

			mPlayerScores[mWhoseTurn]++;
			mPlayerScoreTexts[mWhoseTurn].DisplayText = mPlayerScores[mWhoseTurn].ToString();
		}

		/// <summary>
		/// Resets the whole game. Glass starts at 50 in Points for a user who has won, otherwise at
		/// 10. Timed starts at 12000 for a user who has won, otherwise at 2000 minus 100 per win
		/// (1500 after 5 wins); every other mode uses GOLD_TIME_LIMIT. mPuzzleX is recomputed and
		/// the frames moved to match it.
		/// </summary>
		void ResetGameVariables()							// set up for first pass through a game
		{
			mWhoseTurn = 0;                        // user goes first
			mPlayerScores[0] = mPlayerScores[1] = 0;

			gameOver = false;
			totalScore = 0;
			if (StaticStuff.currentGameMode == GameMode.BIG_POINTS && StaticStuff.mUser.HasWon())
			{
				glassStockpile = 50;
			}
			else
			{
				glassStockpile = 10;
			}
			if (mGlassText != null)
			{
				mGlassText.DisplayText = "" + ((int)glassStockpile);
			}
			if (mScoreText != null && StaticStuff.currentGameMode != GameMode.PUZZLE)
			{
				mScoreText.DisplayText = totalScore.ToString();
			}
			if (StaticStuff.currentGameMode == GameMode.TIMED)
			{
				if (StaticStuff.mUser.HasWon())
				{
					timeStartedWith = timeLeft = TIME_LIMIT;
				}
				else
				{
					timeStartedWith = timeLeft = 2000 - (StaticStuff.mUser.GetNumWins(GameMode.TIMED) * 100);
				}
			}
			else
			{
				timeStartedWith = timeLeft = GOLD_TIME_LIMIT;
			}
			numDyingMonsters = 0;
			numMonsters = 0;

			currentChainLength = 0;
			lastComboSize = 0;

			// For example, 3 frames give 755 - 141 / 2 = 685.
			mPuzzleX = 755 - (PUZZLESPACING * numVisibleNextTiles / 2);

			// set up next tiles in accord with visibility
			int i = 0;
			if (mNextFrames != null)
			{
				for (; i < numVisibleNextTiles; i++)
				{
					mNextFrames[i].Visible = true;
					StaticStuff.SetupFromPopCapPosition(mNextFrames[i], mPuzzleX + i * PUZZLESPACING - 8, 332);
				}
				for (; i < MAX_NEXT_TILES; i++)
				{
					mNextFrames[i].Visible = false;
				}
			}
			// place the next tiles and make them visible if appropriate
			if (StaticStuff.currentGameMode != GameMode.TIMED
				&& StaticStuff.currentGameMode != GameMode.GOLD_TIMED)
			{
				nextTiles[0].SetTypeAndOrientation(TileType.MIRROR, DirectionType.NORTH);
				nextTiles[1].SetTypeAndOrientation(TileType.MIRROR, DirectionType.EAST);
				nextTiles[2].SetTypeAndOrientation(TileType.PRISM);
				nextTiles[3].SetTypeAndOrientation(TileType.NONE);
			}
			for (i = 0; i < MAX_NEXT_TILES; i++)
			{
				// Each piece's visibility is passed as whether its frame is among the visible
				// ones.
				nextTiles[i].SetLocation(mPuzzleX + i * PUZZLESPACING + 1, 351, i < numVisibleNextTiles);
			}
		}

		void ResetLevelVariables()
		{				// visual stuff, deposit bonus, time added/used, orbs killed, glass used
			numMonstersKilled = 0;
			levelFinishedTimer = 0;
			mLevelComplete.Visible = false;
			mFirstBonusText.Visible = false;
			mSecondBonusText.Visible = false;
			mRatingText.Visible = false;

			// per-level stats
			levelChainCount = 0;
			levelOrbsinChainsCount = 0;
			levelChainBonus = 0;
			levelBonus = 0;
			levelGlassUsed = 0;
			levelMirrorsUsed = 0;
			levelPrismsUsed = 0;
			levelTimeAdded = 0;
			levelTimeUsed = 0;
			// Clearing the flag makes the first human turn of the new level check again for a
			// possible AI move.
			mHaveCheckedPlayerMoves = false;
		}

		/// <summary>
		/// Text for the first result line in each mode; time counters are divided by 100 and shown
		/// with one decimal, so 1234 becomes "12.3 seconds".
		/// </summary>
		string GetFirstBonusText()
		{
			StringBuilder strBuilder = new StringBuilder();
			switch (StaticStuff.currentGameMode)
			{
				case GameMode.PUZZLE:
					return "Hints Used: -" + (mNumHintsGiven * 100);
				case GameMode.TIMED:
				case GameMode.GOLD_TIMED:
					strBuilder.AppendFormat("Time Used: {0:N1} seconds", levelTimeUsed / 100);
					return strBuilder.ToString();
				case GameMode.LIMITED_PIECES:
				case GameMode.GOLD_PIECES:
					return "Mirrors Used: " + levelMirrorsUsed;
				case GameMode.BIG_POINTS:
				case GameMode.GOLD_POINTS:
					if (StaticStuff.numPlayers > 1)
					{
						return "Aurora: " + mPlayerScores[0];
					}
					else if (levelChainCount == 1)
					{
						return levelOrbsinChainsCount + " orbs in " + levelChainCount + " chain";
					}
					else
					{
						return levelOrbsinChainsCount + " orbs in " + levelChainCount + " chains";
					}
				default:
					return "Error!";
			}
		}

		string GetSecondBonusText()
		{
			StringBuilder strBuilder = new StringBuilder();
			switch (StaticStuff.currentGameMode)
			{
				case GameMode.PUZZLE:
					return "Expert Bonus: +"
						+ ((StaticStuff.mUser.ShouldShowGuideBeam()) ? 0 : 500);
				case GameMode.LIMITED_PIECES:
				case GameMode.GOLD_PIECES:
					return "Prisms Used: " + levelPrismsUsed;
				case GameMode.BIG_POINTS:
				case GameMode.GOLD_POINTS:
					if (StaticStuff.numPlayers > 1)
					{
						return "Candide: " + mPlayerScores[1];
					}
					else
					{
						return "Glass Used: " + levelGlassUsed;
					}
				case GameMode.TIMED:
				case GameMode.GOLD_TIMED:
					strBuilder.AppendFormat("Time Added: {0:N1} seconds", levelTimeAdded / 100);
					return strBuilder.ToString();
				default:
					return "Error!";
			}
		}

		/// <summary>
		/// Compares a mode score with a target: at or above the target is Superb, 75% Excellent,
		/// 50% Good, otherwise OK. In Pieces with 20 orbs the target is 80, and using 6 mirrors and
		/// 1 prism scores 100 - 12 - 5 = 83, which is Superb. Two-player games show win or loss
		/// instead.
		/// </summary>
		string GetRatingText()
		{
			int bestTotal;
			int actualTotal;
			switch (StaticStuff.currentGameMode)
			{
				case GameMode.PUZZLE:
					return "Total Score: " + displayedBonus;
				case GameMode.TIMED:
				case GameMode.GOLD_TIMED:
					bestTotal = 1500;
					actualTotal = 2000 + (int)levelTimeAdded - (int)levelTimeUsed;
					break;
				case GameMode.LIMITED_PIECES:
				case GameMode.GOLD_PIECES:
					bestTotal = 100 - numOrbs;
					actualTotal = 100 - levelMirrorsUsed * MIRROR_COST - levelPrismsUsed * PRISM_COST;
					break;
				case GameMode.BIG_POINTS:
				case GameMode.GOLD_POINTS:
					bestTotal = 100 - numOrbs + 6;
					actualTotal = 100 - levelGlassUsed;
					break;
				default:
					return "Error!";
			}

			if (StaticStuff.numPlayers > 1)
			{
				if (mPlayerScores[0] > mPlayerScores[1])
				{
					return "You win!";
				}
				else
				{
					return "You lose";
				}
			}

			if (actualTotal >= bestTotal)
			{
				return "Rating: Superb!!";
			}
			else if (actualTotal >= (bestTotal * 0.75))
			{
				return "Rating: Excellent!";
			}
			else if (actualTotal >= (bestTotal * 0.5))
			{
				return "Rating: Good";
			}
			else
			{
				return "Rating: OK";
			}
		}

		/// <summary>
		/// Prepares the AI's lit marks: every cell is unmarked, then the shiner's straight line is
		/// marked at phase 0 with clear set, which also removes any orbs on that line.
		/// </summary>
		private void SetupAIInfo()
		{
			for (int i = 0; i < NUM_ROWS; i++)
			{
				for (int j = 0; j < NUM_COLUMNS; j++)
				{
					tiles[j, i].litPhase = -1;
				}
			}
			for (int i = 0; i < NUM_ROWS; i++)
			{
				for (int j = 0; j < NUM_COLUMNS; j++)
				{
					if (tiles[j, i].GetType() == TileType.SHINER)
					{
						FastEnlighten(j, i, tiles[j, i].Orientation, 0, 0, true);
					}
				}
			}
		}

		/// <summary>
		/// Unmarks cells lit at this depth or deeper; the phase-0 marks from SetupAIInfo survive
		/// ClearAIInfo(1).
		/// </summary>
		private void ClearAIInfo(int depth)
		{
			for (int i = 0; i < NUM_ROWS; i++)
			{
				for (int j = 0; j < NUM_COLUMNS; j++)
				{
					if (tiles[j, i].litPhase >= depth)
					{
						tiles[j, i].litPhase = -1;
					}
				}
			}
		}
		/// <summary>
		/// Marks a cell that is unlit or lit at a later phase, so the earliest phase wins; it
		/// returns 1 only when a newly marked cell holds an orb.
		/// </summary>
		public int EnlightenTile(int startX, int startY, DirectionType dir, int phase)
		{
			if (tiles[startX, startY].litPhase < 0 || tiles[startX, startY].litPhase > phase)
			{
				tiles[startX, startY].litDir = dir;
				tiles[startX, startY].litPhase = phase;
				tiles[startX, startY].branchID = 0;
				if (tiles[startX, startY].GetType() == TileType.MONSTER)
				{
					return 1;
				}
			}
			return 0;
		}
		public void DarkenTile(int startX, int startY, int phase)
		{
			if (tiles[startX, startY].litPhase == phase)
			{
				tiles[startX, startY].litPhase = -1;
			}
		}

		/// <summary>
		/// The two mirror orientations act as the two diagonals. A north or south mirror turns
		/// north to west, south to east, east to south and west to north; an east or west mirror
		/// turns north to east, south to west, east to north and west to south. Any other light
		/// direction gives NODIR.
		/// </summary>
		private DirectionType GetReflectedDir(DirectionType lightDir, DirectionType mirrorDir)
		{
			switch (lightDir)
			{
				case DirectionType.NORTH:
					if (mirrorDir == DirectionType.NORTH || mirrorDir == DirectionType.SOUTH)
					{
						return DirectionType.WEST;
					}
					else
					{
						return DirectionType.EAST;
					}
				case DirectionType.SOUTH:
					if (mirrorDir == DirectionType.NORTH || mirrorDir == DirectionType.SOUTH)
					{
						return DirectionType.EAST;
					}
					else
					{
						return DirectionType.WEST;
					}
				case DirectionType.EAST:
					if (mirrorDir == DirectionType.NORTH || mirrorDir == DirectionType.SOUTH)
					{
						return DirectionType.SOUTH;
					}
					else
					{
						return DirectionType.NORTH;
					}
				case DirectionType.WEST:
					if (mirrorDir == DirectionType.NORTH || mirrorDir == DirectionType.SOUTH)
					{
						return DirectionType.NORTH;
					}
					else
					{
						return DirectionType.SOUTH;
					}
				default:
					return DirectionType.NODIR;
			}
		}


		/// <summary>
		/// Starts or restarts a game. Puzzles reset the room but keep the player's pieces; other
		/// modes clear the board, place the shiner first and then the orbs (gold modes fill every
		/// other cell with straw), and set up the queue or stock. Timed and two-player games open
		/// the window at once, then the guide beam and any first-time tutorial are shown.
		/// </summary>
		void StartGame()
		{
			mRestartButton.Visible = false;
			RepositionNextFrames();
			ResetGameVariables();
			ResetLevelVariables();
			if (mBeams != null)
			{
				DestroyAllBeams();
			}
			SelectedPuzzleFrame = 0;
			if (StaticStuff.currentGameMode == GameMode.PUZZLE)
			{
				ResetPuzzle(currentLevel);
				// As in SetupPuzzle, the early tutorial levels leave the selection on frame 0.
				if (currentLevel > 2)
				{
					SetCurrentTileToNextAvailableType();
				}
			}
			else
			{
				mNumHintsGiven = 0;
				for (int i = 0; i < NUM_COLUMNS; i++)
				{
					for (int j = 0; j < NUM_ROWS; j++)
					{
						tiles[i, j].SetTypeAndOrientation(TileType.NONE);
					}
				}
				SetLevelAndOrbNumber(1);
				RandomlyPlaceTile(TileType.SHINER);
				if (StaticStuff.currentGameMode == GameMode.GOLD_PIECES
					|| StaticStuff.currentGameMode == GameMode.GOLD_POINTS
					|| StaticStuff.currentGameMode == GameMode.GOLD_TIMED)
				{
					for (int i = 0; i < NUM_COLUMNS; i++)
					{
						for (int j = 0; j < NUM_ROWS; j++)
						{
							// fill the room with straw, but leave the shiner to allow openning the window
							if (tiles[i, j].GetType() != TileType.SHINER)
							{
								PlaceTile(TileType.BONUS_MONSTER, i, j, DirectionType.NODIR);
							}
						}
					}
				}
				else
				{
					for (int i = 0; i < numOrbs; i++)
					{
						RandomlyPlaceTile(TileType.MONSTER);
					}
				}
				if (StaticStuff.currentGameMode == GameMode.TIMED
					|| StaticStuff.currentGameMode == GameMode.GOLD_TIMED)
				{
					currentTile.Randomize();
					for (int i = 0; i < MAX_NEXT_TILES; i++)
					{
						nextTiles[i].Randomize();
					}
				}
				else if (StaticStuff.currentGameMode == GameMode.LIMITED_PIECES)
				{
					if (StaticStuff.mUser.HasWon())
					{
						SetNumPrisms(20);
						SetNumNorthMirrors(40);
						SetNumEastMirrors(40);
					}
					else
					{
						// Stock shrinks with wins: 0 wins give 4 prisms and 8 of each mirror, 3
						// wins give 3, 7 and 7, and 10 wins give 2, 4 and 4.
						SetNumPrisms(4 - ((StaticStuff.mUser.GetNumWins(GameMode.LIMITED_PIECES) + 4) / 5));
						SetNumNorthMirrors(8 - ((StaticStuff.mUser.GetNumWins(GameMode.LIMITED_PIECES) + 1) * 2 / 5));
						SetNumEastMirrors(8 - (StaticStuff.mUser.GetNumWins(GameMode.LIMITED_PIECES) * 2 / 5));
					}
					// Chosen again now that the stock is set, so the held piece is not left empty.
					SelectedPuzzleFrame = 0;
				}
				else if (StaticStuff.currentGameMode == GameMode.GOLD_PIECES)
				{
					SetNumPrisms(2);
					SetNumNorthMirrors(5);
					SetNumEastMirrors(5);
					SelectedPuzzleFrame = 0;
				}

				// start up a new tune after music may have been changed forLevelEndingMusic
				StaticStuff.PlayMusic("Content/Music/gameplay", ContentManagerName, true);
			}
			// Forces a full garbage collection and waits for pending finalizers while the board is
			// being rebuilt.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();

			if (StaticStuff.currentGameMode == GameMode.TIMED
				|| StaticStuff.currentGameMode == GameMode.GOLD_TIMED
				|| StaticStuff.numPlayers > 1)
			{
				// The AI marks need to exist before the window opens on its own in these modes.
				SetupAIInfo();
				OpenWindow();
			}
			// Has no effect when a guide beam already exists.
			TurnOnGuideBeam(1);

			if (StaticStuff.currentGameMode == GameMode.PUZZLE)
			{
				OpenTutorialIfNeeded();
			}
			else if (StaticStuff.currentGameMode == GameMode.LIMITED_PIECES
				&& StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.PIECES_TUTORIAL))
			{
				mDialog = new SpeechDialog(this, "Content/Images/GoodFairy1", -1,
					"In this mode, you start with a limited set of pieces, which you use to light up a random room.  You don't need to destroy all the orbs at once in the bonus modes.",
					false);
				currentTutorialPhase = TutorialPhase.PIECES_TUTORIAL;
			}
			else if (StaticStuff.currentGameMode == GameMode.BIG_POINTS)
			{
				// fairy 7 has some special tutorial stuff
				if (StaticStuff.numPlayers == 1 &&
					StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.POINTS_TUTORIAL))
				{
					mDialog = new SpeechDialog(this, "Content/Images/GoodFairy2", -1,
						"In this bonus mode, you spend Glass points for each mirror and prism you place: 2 points for either type of mirror, and 5 points for a prism.",
						false);
					currentTutorialPhase = TutorialPhase.POINTS_TUTORIAL;
				}
				else if (StaticStuff.numPlayers > 1 &&
					StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.VERSUS_TUTORIAL))
				{
					mDialog = new SpeechDialog(this, "Content/Images/GoodFairy7", -1,
						"Ok, here's what we're going to do. We're going to clean out this room together, taking turns placing mirrors. You must destroy at least one orb with each mirror you place.",
						false);
					currentTutorialPhase = TutorialPhase.VERSUS_TUTORIAL;
				}
			}
			else
			{
				if (StaticStuff.currentGameMode == GameMode.TIMED
					&& StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.TIMED_TUTORIAL))
				{
					mDialog = new SpeechDialog(this, "Content/Images/GoodFairy3", -1,
						"In Timed mode, the window is always open, and you have a limited time to destroy all the orbs.  Instead of choosing pieces, you'll get a random sequence of pieces,",
						false);
					currentTutorialPhase = TutorialPhase.TIMED_TUTORIAL;
				}
				else if (StaticStuff.currentGameMode == GameMode.GOLD_PIECES
					&& StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.GOLD_PIECES_TUTORIAL))
				{
					mDialog = new SpeechDialog(this, "Content/Images/GoodFairy4", -1,
						"So much beautiful straw!  What, you don't think it's beautiful?  Have you forgotten?  The light of Elysia can turn straw into gold!  Start by opening the window to clear out",
						false);
					currentTutorialPhase = TutorialPhase.GOLD_PIECES_TUTORIAL;
				}
				else if (StaticStuff.currentGameMode == GameMode.GOLD_POINTS
					&& StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.GOLD_POINTS_TUTORIAL))
				{
					mDialog = new SpeechDialog(this, "Content/Images/GoodFairy5", -1,
						"Ah, I love the smell of straw in the morning!  As before, collect as much gold as you can.  But this time, you'll buy pieces using Glass points, as in Points mode.",
						false);
					currentTutorialPhase = TutorialPhase.GOLD_POINTS_TUTORIAL;
				}
				else if (StaticStuff.currentGameMode == GameMode.GOLD_TIMED
					&& StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.GOLD_TIMED_TUTORIAL))
				{
					mDialog = new SpeechDialog(this, "Content/Images/GoodFairy6", -1,
						"Welcome back to the stables!  Let's turn the straw into gold as quickly as possible.  The timer won't stop for anything, so try to get multiple chains going at the same time!",
						false);
					StaticStuff.mUser.CompleteTutorial(TutorialPhase.GOLD_TIMED_TUTORIAL);
				}
			}
		}

		/// <summary>
		/// Moves the visible frames to the current mPuzzleX and hides the rest; it does not make
		/// any frame visible.
		/// </summary>
		void RepositionNextFrames()
		{
			int i = 0;
			for (; i < numVisibleNextTiles; i++)
			{
				StaticStuff.SetupFromPopCapPosition(mNextFrames[i], mPuzzleX + i * PUZZLESPACING - 8, 332);
			}
			for (; i < MAX_NEXT_TILES; i++)
			{
				mNextFrames[i].Visible = false;
			}
		}

		/// <summary>
		/// Shows the first part of a room's tutorial and sets the phase that Unpause continues
		/// from. Room 101 always shows its intro; rooms 1 to 6 show theirs once, because the flag
		/// is cleared as soon as the dialog starts.
		/// </summary>
		void OpenTutorialIfNeeded()
		{
			if (currentLevel == 101)
			{
				currentTutorialPhase = TutorialPhase.WINDOWINTRO;
				mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400,
					"Now, let's see what happens when I open the curtains.",
					false);
			}
			else if (currentLevel == 1 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.CHOOSEMIRRORINTRO))
			{
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.CHOOSEMIRRORINTRO);
				currentTutorialPhase = TutorialPhase.CHOOSEMIRRORINTRO2;
				mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400,
					"In this room, I'll need to use a mirror to reflect the light into the orb.",
					false);
			}
			else if (currentLevel == 2 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.CHOOSEPRISMINTRO))
			{
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.CHOOSEPRISMINTRO);
				currentTutorialPhase = TutorialPhase.CHOOSEPRISMINTRO2;
				mDialog = new SpeechDialog(this, "Content/Images/Aurora", 400,
					"Three orbs.  This calls for a prism, which splits light into 3 directions.",
					false);
			}
			else if (currentLevel == 3 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.NEWLEVEL))
			{
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.NEWLEVEL);
				currentTutorialPhase = TutorialPhase.NEWLEVEL2;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"In each room, the frames on the right show you how many mirrors and prisms are"
					+ " available.  Set them up so that the light will hit all the orbs in the room.",
					false);
			}
			else if (currentLevel == 4 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.FLOORS))
			{
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.FLOORS);
				currentTutorialPhase = TutorialPhase.FLOORS2;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"Your castle contains 8 floors.  You can complete the rooms on a floor in any order.  To move to a different room, press Start, then Back, to return to the menu, ",
					false);
			}
			else if (currentLevel == 5 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.HINTS))
			{
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.HINTS);
				currentTutorialPhase = TutorialPhase.HINTS2;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"If you need help, the fairies can use their magic to foresee where the mirrors and prisms should go.  Press Y, and they will show you the correct placement of one piece,",
					false);
			}
			else if (currentLevel == 6 && StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.GUIDEBEAM))
			{
				StaticStuff.mUser.CompleteTutorial(TutorialPhase.GUIDEBEAM);
				currentTutorialPhase = TutorialPhase.GUIDEBEAM2;
				mDialog = new SpeechDialog(this, "Content/Images/Robert", 0,
					"You've probably noticed that you can see where the light will go before you open the window.  You can get 'Expert' bonus points by turning off the guide beam.",
					false);
			}
		}

		/// <summary>
		/// Thirteen rooms per floor, with room 101 on floor 1: room 14 is on floor 2 and room 27 on
		/// floor 3.
		/// </summary>
		int GetFloorOfPuzzle(int puzzle)
		{
			if (puzzle == 101 || puzzle <= 13)
			{
				return 1;
			}
			else if (puzzle <= 26)
			{
				return 2;
			}
			else if (puzzle <= 39)
			{
				return 3;
			}
			else if (currentLevel <= 52)
			{
				return 4;
			}
			else if (currentLevel <= 65)
			{
				return 5;
			}
			else if (currentLevel <= 78)
			{
				return 6;
			}
			else if (currentLevel <= 91)
			{
				return 7;
			}
			else
			{
				return 8;
			}
		}

		/// <summary>
		/// Sends the 50 level particles out from a random point up to 29 pixels right and 9 below
		/// (x, y), with horizontal speed from -250 to 249 and vertical speed from -100 to 99.
		/// </summary>
		void BeginExplosion(int x, int y)
		{
			for (int i = FIRST_LEVEL_PARTICLE; i < LAST_LEVEL_PARTICLE; i++)
			{
				particles[i].Activate(x + (FlatRedBallServices.Random.Next() % 30),
					y + (FlatRedBallServices.Random.Next() % 10),
					(FlatRedBallServices.Random.Next() % 500 - 250), FlatRedBallServices.Random.Next() % 200 - 100);
			}
			ExplosionSound.Play();
		}

		/// <summary>
		/// A negative count spends points; the hint button's number is updated from the stored
		/// total.
		/// </summary>
		void AddMagicPoints(int howMany)
		{
			StaticStuff.mUser.AddMagicPoints(howMany);
			mHintText.DisplayText = "" + StaticStuff.mUser.GetNumMagicPoints();
		}

		/// <summary>
		/// The three setters store a count and redraw the digits for frames 0, 1 and 2.
		/// </summary>
		void SetNumNorthMirrors(int howMany)
		{
			numNorthMirrorsAvailable = howMany;
			UpdateNextTileNumbers(0, howMany);
		}
		void SetNumEastMirrors(int howMany)
		{
			numEastMirrorsAvailable = howMany;
			UpdateNextTileNumbers(1, howMany);
		}
		void SetNumPrisms(int howMany)
		{
			numPrismsAvailable = howMany;
			UpdateNextTileNumbers(2, howMany);
		}
		/// <summary>
		/// Digit frame d - 1 shows digit d, and frame 9 shows 0. A count of 12 shows frame 0 at
		/// mPuzzleX + 12 and frame 1 at mPuzzleX + 25, plus 47 per frame index; a count of 7 hides
		/// the tens digit and shows frame 6 at mPuzzleX + 19. Nothing happens before the digit
		/// sprites exist.
		/// </summary>
		void UpdateNextTileNumbers(int whichTile, int numPieces)
		{
			if (mTileNumbers != null)
			{
				if (numPieces >= 10)
				{
					mTileNumbers[whichTile * 2].X = mPuzzleX + 12 + whichTile * PUZZLESPACING;
					mTileNumbers[whichTile * 2].CurrentFrameIndex = (numPieces / 10) - 1;
					mTileNumbers[whichTile * 2 + 1].X = mPuzzleX + 25 + whichTile * PUZZLESPACING;
					if (numPieces % 10 == 0)
					{
						mTileNumbers[whichTile * 2 + 1].CurrentFrameIndex = 9;
					}
					else
					{
						mTileNumbers[whichTile * 2 + 1].CurrentFrameIndex = (numPieces % 10) - 1;
					}
					mTileNumbers[whichTile * 2].Visible = true;
					mTileNumbers[whichTile * 2 + 1].Visible = true;
				}
				else
				{
					mTileNumbers[whichTile * 2].Visible = false;
					mTileNumbers[whichTile * 2 + 1].Visible = true;
					mTileNumbers[whichTile * 2 + 1].X = mPuzzleX + 19 + whichTile * PUZZLESPACING;
					if (numPieces == 0)
					{
						mTileNumbers[whichTile * 2 + 1].CurrentFrameIndex = 9;
					}
					else
					{
						mTileNumbers[whichTile * 2 + 1].CurrentFrameIndex = numPieces - 1;
					}
				}
			}
		}

		/// <summary>
		/// Only loads into this screen's content manager; the results are not kept.
		/// </summary>
		void PreloadAssets()
		{
			FlatRedBallServices.Load<SoundEffect>(@"content/sounds/level transition", ContentManagerName);
			FlatRedBallServices.Load<SoundEffect>(@"content/sounds/score counting", ContentManagerName);
			FlatRedBallServices.Load<Texture2D>(@"content/images/orb_crack", ContentManagerName);
			FlatRedBallServices.Load<Texture2D>(@"content/images/mirroropening", ContentManagerName);
			FlatRedBallServices.Load<SoundEffect>(@"content/sounds/mirror activate", ContentManagerName);
		}

		/// <summary>
		/// Puzzle rooms from FIRST_HINT_LEVEL on allow hints, except room 101.
		/// </summary>
		bool CanUseHints()
		{
			// Only use hints starting at level 5.
			if (StaticStuff.currentGameMode == GameMode.PUZZLE &&
				currentLevel >= FIRST_HINT_LEVEL &&
				currentLevel != 101)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
