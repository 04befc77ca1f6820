using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using FlatRedBall;
using FlatRedBall.Input;
using Microsoft.Xna.Framework.GamerServices;
using PrismaticXNA.Screens;
using Xunit;

namespace PrismaticXNA.Tests
{
    public class BonusModeTests : GameTest
    {
        public BonusModeTests(GameFixture fixture) : base(fixture) { }

        static readonly int[] DX = { 0, 0, 1, -1 };
        static readonly int[] DY = { -1, 1, 0, 0 };

        /// <summary>
        /// A profile with 91 rooms solved, which lists all seven bonus modes, and every tutorial
        /// seen.
        /// </summary>
        void UnlockAllModes()
        {
            for (int room = 1; room <= 91; room++)
            {
                StaticStuff.mUser.MarkPuzzleComplete(room, 0);
            }
            CompleteAllTutorials();
        }

        /// <summary>
        /// Main menu, Bonus Modes, then the mode at the given row.
        /// </summary>
        Board StartFromMenu(int row)
        {
            UnlockAllModes();
            StartScreen<MainMenuScreen>();
            Press(Xbox360GamePad.Button.DPadDown);
            Press(Xbox360GamePad.Button.DPadDown);
            Press(Xbox360GamePad.Button.A);
            for (int i = 0; i < row; i++)
            {
                Press(Xbox360GamePad.Button.DPadDown);
            }
            Press(Xbox360GamePad.Button.A);
            Game.Step();
            return Assert.IsType<Board>(ScreenManager.CurrentScreen);
        }

        static DirectionType Reflect(DirectionType light, DirectionType mirror)
        {
            bool northSouth = mirror == DirectionType.NORTH || mirror == DirectionType.SOUTH;
            switch (light)
            {
                case DirectionType.NORTH: return northSouth ? DirectionType.WEST : DirectionType.EAST;
                case DirectionType.SOUTH: return northSouth ? DirectionType.EAST : DirectionType.WEST;
                case DirectionType.EAST: return northSouth ? DirectionType.SOUTH : DirectionType.NORTH;
                default: return northSouth ? DirectionType.NORTH : DirectionType.SOUTH;
            }
        }

        /// <summary>
        /// Whether light leaving (x, y) in the direction meets an orb before anything else.
        /// </summary>
        static bool RayHitsOrb(Board board, int x, int y, DirectionType direction)
        {
            while (true)
            {
                x += DX[(int)direction];
                y += DY[(int)direction];
                if (x < 0 || y < 0 || x >= Board.NUM_COLUMNS || y >= Board.NUM_ROWS) return false;
                Tile tile = board.tiles[x, y];
                if (tile.GetType() == TileType.MONSTER) return tile.dying == 0;
                if (tile.GetType() != TileType.NONE) return false;
            }
        }

        /// <summary>
        /// The frame to choose and the piece it holds: north mirror, east mirror, prism.
        /// </summary>
        static readonly TileType[] FrameTypes = { TileType.MIRROR, TileType.MIRROR, TileType.PRISM };
        static readonly DirectionType[] FrameOrientations = { DirectionType.NORTH, DirectionType.EAST, DirectionType.NODIR };

        /// <summary>
        /// Places one of the given frames' pieces (-1: the timed modes' current piece) where the
        /// light meets it and sends light onto an orb: in Versus by the game's own rule, elsewhere
        /// with the orb the first thing the light meets. Failing that, outside Versus, the piece
        /// goes on a free cell: one the light misses if there is one, else the one farthest from
        /// the window, where it cuts off the least light.
        /// </summary>
        void PlacePiece(Board board, int[] frames)
        {
            if (Field<bool>(board, "gameOver") || frames.Length == 0) return;
            bool versus = StaticStuff.numPlayers > 1;
            Tile window = board.tiles.Cast<Tile>().First(tile => tile.GetType() == TileType.SHINER);
            int freeX = -1, freeY = -1, freeRank = -1;
            for (int y = 0; y < Board.NUM_ROWS; y++)
            {
                for (int x = 0; x < Board.NUM_COLUMNS; x++)
                {
                    Tile tile = board.tiles[x, y];
                    if (tile.GetType() != TileType.NONE) continue;
                    int rank = (tile.litPhase < 0 ? 100000 : 0) + System.Math.Abs(tile.location.mX - window.location.mX) + System.Math.Abs(tile.location.mY - window.location.mY);
                    if (rank > freeRank)
                    {
                        freeX = x;
                        freeY = y;
                        freeRank = rank;
                    }
                    if (tile.litPhase < 0 || !versus && tile.litPhase != 0) continue;
                    foreach (int frame in frames)
                    {
                        TileType type = frame < 0 ? Field<Tile>(board, "currentTile").GetType() : FrameTypes[frame];
                        DirectionType orientation = frame < 0 ? Field<Tile>(board, "currentTile").Orientation : FrameOrientations[frame];
                        bool useful = versus ? LightsOrbs(board, x, y, Reflect(tile.litDir, orientation))
                            : type == TileType.PRISM
                            ? new[] { DirectionType.NORTH, DirectionType.SOUTH, DirectionType.EAST, DirectionType.WEST }
                                .Any(d => d != tile.litDir && RayHitsOrb(board, x, y, d))
                            : RayHitsOrb(board, x, y, Reflect(tile.litDir, orientation));
                        if (useful)
                        {
                            Place(board, frame, x, y);
                            return;
                        }
                    }
                }
            }
            if (!versus && freeX >= 0)
            {
                Place(board, frames[0], freeX, freeY);
            }
        }

        /// <summary>
        /// Versus's rule for a mirror, asked of the board as it asks itself.
        /// </summary>
        static bool LightsOrbs(Board board, int x, int y, DirectionType direction)
        {
            object[] arguments = { x, y, direction };
            int orbs = (int)typeof(Board).GetMethod("Enlighten", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(board, arguments);
            typeof(Board).GetMethod("Darken", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(board, arguments);
            return orbs > 0;
        }

        /// <summary>
        /// Until the window has finished opening and no orb is dying, answering the fairy's
        /// dialogs on the way.
        /// </summary>
        void WaitForQuiet(Board board)
        {
            StepUntil(() =>
            {
                if (Field<bool>(board, "paused") && !Field<bool>(board, "gameOver")) Press(Xbox360GamePad.Button.A);
                return Field<bool>(board, "gameOver") ||
                    Field<int>(board, "numDyingMonsters") == 0 && Field<int>(board, "mWhoseTurn") == 0 &&
                    (Field<int>(board, "beamTimer") == 0 || Field<object>(board, "mBeams") != null);
            }, 3600);
            Game.Step(2);
        }

        /// <summary>
        /// Plays with the frames the mode allows until the game ends, then waits for EndGame.
        /// </summary>
        void PlayToTheEnd(Board board, System.Func<int[]> frames)
        {
            for (int turn = 0; turn < 300 && !Field<bool>(board, "gameOver"); turn++)
            {
                WaitForQuiet(board);
                PlacePiece(board, frames());
            }
            StepUntil(() => Field<bool>(board, "gameOver"), 3600);
        }

        int[] AvailableFrames(Board board)
        {
            return new[] { "numNorthMirrorsAvailable", "numEastMirrorsAvailable", "numPrismsAvailable" }
                .Select((name, frame) => Field<int>(board, name) > 0 ? frame : -2).Where(f => f >= 0).ToArray();
        }

        int[] AffordableFrames(Board board)
        {
            float glass = Field<float>(board, "glassStockpile");
            return new[] { 0, 1, 2 }.Where(f => glass >= (f == 2 ? 5 : 2)).ToArray();
        }

        static bool Cleared(Board board)
        {
            return Field<int>(board, "numMonsters") == 0;
        }

        /// <summary>
        /// 100 Pieces, Points and Timed: a cleared room earns a magic point and a win, and a score
        /// good enough goes into the mode's table for the signed-in gamer.
        /// </summary>
        void AssertRewardAndScore(Board board, GameMode mode, string file)
        {
            bool cleared = Cleared(board);
            Assert.Equal(cleared ? 6 : 5, StaticStuff.mUser.GetNumMagicPoints());
            Assert.Equal(cleared ? 1 : 0, StaticStuff.mUser.GetNumWins(mode));

            int score = Field<int>(board, "totalScore");
            string path = Path.Combine(Microsoft.Xna.Framework.Storage.StorageDevice.RootPath, "Prismatic", file);
            if (score <= 50)
            {
                // A new table's lowest score is 50, and only a higher one enters it.
                Game.Step(60);
                Assert.False(File.Exists(path));
                return;
            }
            StepUntil(() => File.Exists(path), 120);
            HighScoreData saved;
            using (FileStream stream = File.OpenRead(path))
            {
                saved = (HighScoreData)new XmlSerializer(typeof(HighScoreData)).Deserialize(stream);
            }
            Assert.Contains(Enumerable.Range(0, 10), i => saved.scores[i] == score && saved.names[i] == System.Environment.UserName);
        }

        /// <summary>
        /// The gold modes pay a magic point for every 20 piles past 20 more than the threshold
        /// before, once at least the threshold (20 with no wins) is made; below it they pay
        /// nothing. A room whose window lights a corner can leave no cell for the pieces dealt.
        /// </summary>
        void AssertGoldReward(Board board, GameMode mode)
        {
            int piles = Field<int>(board, "numMonstersKilled");
            bool paid = piles >= 20;
            Assert.Equal(paid ? 5 + piles / 20 : 5, StaticStuff.mUser.GetNumMagicPoints());
            Assert.Equal(paid ? 1 : 0, StaticStuff.mUser.GetNumWins(mode));
        }

        [Fact]
        public void HundredPiecesEndsWhenEveryPieceIsSpent()
        {
            Board board = StartFromMenu(0);
            Assert.Equal(GameMode.LIMITED_PIECES, StaticStuff.currentGameMode);
            Press(Xbox360GamePad.Button.X);
            PlayToTheEnd(board, () => AvailableFrames(board));
            Assert.True(Cleared(board) || AvailableFrames(board).Length == 0);
            AssertRewardAndScore(board, GameMode.LIMITED_PIECES, "PiecesScores.xml");
        }

        [Fact]
        public void PointsEndsBelowTheCostOfAMirror()
        {
            Board board = StartFromMenu(1);
            Assert.Equal(GameMode.BIG_POINTS, StaticStuff.currentGameMode);
            Press(Xbox360GamePad.Button.X);
            PlayToTheEnd(board, () => AffordableFrames(board));
            Assert.True(Cleared(board) || Field<float>(board, "glassStockpile") < 2);
            AssertRewardAndScore(board, GameMode.BIG_POINTS, "PointsScores.xml");
        }

        [Fact]
        public void TimedEndsWhenTheClockRunsOut()
        {
            Board board = StartFromMenu(2);
            Assert.Equal(GameMode.TIMED, StaticStuff.currentGameMode);
            PlayToTheEnd(board, () => new[] { -1 });
            Assert.True(Cleared(board) || Field<float>(board, "timeLeft") <= 0);
            AssertRewardAndScore(board, GameMode.TIMED, "TimedScores.xml");
        }

        [Fact]
        public void GoldPiecesEndsWhenEveryPieceIsSpent()
        {
            Board board = StartFromMenu(3);
            Assert.Equal(GameMode.GOLD_PIECES, StaticStuff.currentGameMode);
            Press(Xbox360GamePad.Button.X);
            PlayToTheEnd(board, () => AvailableFrames(board));
            Assert.True(Cleared(board) || AvailableFrames(board).Length == 0);
            AssertGoldReward(board, GameMode.GOLD_PIECES);
        }

        [Fact]
        public void GoldPointsEndsBelowTheCostOfAMirror()
        {
            Board board = StartFromMenu(4);
            Assert.Equal(GameMode.GOLD_POINTS, StaticStuff.currentGameMode);
            Press(Xbox360GamePad.Button.X);
            PlayToTheEnd(board, () => AffordableFrames(board));
            Assert.True(Cleared(board) || Field<float>(board, "glassStockpile") < 2);
            AssertGoldReward(board, GameMode.GOLD_POINTS);
        }

        [Fact]
        public void GoldTimedEndsWhenTheClockRunsOut()
        {
            Board board = StartFromMenu(5);
            Assert.Equal(GameMode.GOLD_TIMED, StaticStuff.currentGameMode);
            PlayToTheEnd(board, () => new[] { -1 });
            Assert.True(Field<float>(board, "timeLeft") <= 0);
            AssertGoldReward(board, GameMode.GOLD_TIMED);
        }

        [Fact]
        public void VersusEndsWhenTheComputerFindsNoMove()
        {
            Board board = StartFromMenu(6);
            Assert.Equal(2, StaticStuff.numPlayers);
            PlayToTheEnd(board, () => new[] { 0, 1 });
            int[] orbs = Field<int[]>(board, "mPlayerScores");
            Assert.True(orbs[1] > 0, "the computer made a move");
            Assert.Equal(orbs[0] > orbs[1] ? 10 : 5, StaticStuff.mUser.GetNumMagicPoints());
        }

        /// <summary>
        /// A free cell the light does not reach.
        /// </summary>
        static (int x, int y) DarkCell(Board board, int skip = 0)
        {
            for (int y = 0; y < Board.NUM_ROWS; y++)
            {
                for (int x = 0; x < Board.NUM_COLUMNS; x++)
                {
                    if (board.tiles[x, y].GetType() == TileType.NONE && board.tiles[x, y].litPhase < 0 && skip-- == 0) return (x, y);
                }
            }
            throw new System.InvalidOperationException("no dark cell");
        }

        /// <summary>
        /// Clears the room but for a window at (x, y); the orb count stays as it was.
        /// </summary>
        static void EmptyRoom(Board board, int x, int y, DirectionType direction)
        {
            foreach (Tile tile in board.tiles)
            {
                tile.SetTypeAndOrientation(TileType.NONE);
            }
            board.tiles[x, y].SetTypeAndOrientation(TileType.SHINER, direction);
        }

        [Fact]
        public void PointsChargesGlassForEachPieceAndRefusesWhatItCannotPay()
        {
            Board board = StartFromMenu(1);
            (int x, int y)[] cells = Enumerable.Range(0, 5).Select(i => DarkCell(board, i)).ToArray();

            Place(board, 2, cells[0].x, cells[0].y);
            Assert.Equal(5, Field<float>(board, "glassStockpile"));
            Place(board, 0, cells[1].x, cells[1].y);
            Assert.Equal(3, Field<float>(board, "glassStockpile"));
            Place(board, 2, cells[2].x, cells[2].y);
            Assert.Equal(TileType.NONE, board.tiles[cells[2].x, cells[2].y].GetType());
            Place(board, 1, cells[3].x, cells[3].y);
            Assert.Equal(1, Field<float>(board, "glassStockpile"));
            Place(board, 1, cells[4].x, cells[4].y);

            Assert.Equal(TileType.PRISM, board.tiles[cells[0].x, cells[0].y].GetType());
            Assert.Equal(TileType.MIRROR, board.tiles[cells[1].x, cells[1].y].GetType());
            Assert.Equal(TileType.MIRROR, board.tiles[cells[3].x, cells[3].y].GetType());
            Assert.Equal(TileType.NONE, board.tiles[cells[4].x, cells[4].y].GetType());
            Assert.Equal(1, Field<float>(board, "glassStockpile"));
        }

        [Fact]
        public void TheTimedClockRunsOnlyWhileNothingDiesAndAComboAddsTime()
        {
            Board board = StartFromMenu(2);
            // A room of its own before the window opens: a prism in the light with an orb on
            // either side, so both die at once.
            EmptyRoom(board, 2, 5, DirectionType.EAST);
            board.tiles[5, 5].SetTypeAndOrientation(TileType.PRISM, DirectionType.NODIR);
            board.tiles[5, 4].SetTypeAndOrientation(TileType.MONSTER, DirectionType.NODIR);
            board.tiles[5, 6].SetTypeAndOrientation(TileType.MONSTER, DirectionType.NODIR);
            SetField(board, "numMonsters", 2);

            float time = Field<float>(board, "timeLeft");
            Game.Step(10);
            Assert.Equal(time - 10, Field<float>(board, "timeLeft"));

            StepUntil(() => Field<int>(board, "numDyingMonsters") == 2, 60);
            time = Field<float>(board, "timeLeft");
            Game.Step(10);
            Assert.Equal(time, Field<float>(board, "timeLeft"));

            StepUntil(() => Field<int>(board, "numMonsters") == 0, 300);
            Assert.Equal(time + 200, Field<float>(board, "timeLeft"));
        }

        [Fact]
        public void ABeamRefreshedByANewPieceKeepsItsBranchesAndLosesItsOldTurn()
        {
            Board board = StartFromMenu(0);
            // A room of its own: the window at (2, 9) shines north into a prism, and mirrors and a
            // second prism send the light round back into the first prism from the side, where
            // its north and west branches already run.
            EmptyRoom(board, 2, 9, DirectionType.NORTH);
            Place(board, 2, 2, 5);
            Place(board, 1, 2, 2);
            Place(board, 0, 6, 2);
            Place(board, 2, 6, 5);
            Press(Xbox360GamePad.Button.X);
            StepUntil(() => Field<Beam>(board, "mBeams") != null, 60);
            List<Sprite> beamSprites = Field<List<Sprite>>(Field<FlatRedBall.Graphics.Layer>(board, "mBeamLayer"), "mSprites");
            int sprites = beamSprites.Count;

            // A piece out of the light refreshes every beam; none is dropped and made again.
            Place(board, 0, 10, 10);
            Assert.Equal(sprites, beamSprites.Count);

            // The light from the prism north turns east at the mirror; a prism put between them
            // ends it there, with no corner left over.
            Beam north = Field<Beam>(board, "mBeams").children[0];
            Assert.True(Field<Sprite>(north, "mCornerSprite").Visible);
            Place(board, 2, 2, 3);
            Assert.Equal(3, north.end.mY);
            Assert.False(Field<Sprite>(north, "mCornerSprite").Visible);
        }

        [Fact]
        public void OutsideTheTrialUpInTheBonusListGoesToTheModeAbove()
        {
            Guide.SimulateTrialMode = false;
            UnlockAllModes();
            MainMenuScreen menu = StartScreen<MainMenuScreen>();
            Press(Xbox360GamePad.Button.DPadDown);
            Press(Xbox360GamePad.Button.A);
            Press(Xbox360GamePad.Button.DPadDown);
            Press(Xbox360GamePad.Button.DPadDown);

            Press(Xbox360GamePad.Button.DPadUp);
            Assert.Equal(1, Field<int>(menu, "mSelectedItem"));
        }

        [Fact]
        public void AVersusMirrorMustLightAnOrb()
        {
            Board board = StartFromMenu(6);
            WaitForQuiet(board);
            (int x, int y) dark = DarkCell(board);
            Place(board, 0, dark.x, dark.y);
            Assert.Equal(TileType.NONE, board.tiles[dark.x, dark.y].GetType());
            Assert.True(Field<bool>(board, "paused"), "the fairy says why");

            WaitForQuiet(board);
            PlacePiece(board, new[] { 0, 1 });
            Assert.Equal(1, board.tiles.Cast<Tile>().Count(tile => tile.GetType() == TileType.MIRROR));
        }

        [Fact]
        public void TheGoldThresholdRisesWithEachWin()
        {
            StaticStuff.mUser.IncrementWins(GameMode.GOLD_PIECES);
            foreach (int piles in new[] { 39, 40 })
            {
                int magicPoints = StaticStuff.mUser.GetNumMagicPoints();
                Board board = StartFromMenu(3);
                Press(Xbox360GamePad.Button.X);
                WaitForQuiet(board);
                SetField(board, "numMonstersKilled", piles);
                SetField(board, "numNorthMirrorsAvailable", 0);
                SetField(board, "numEastMirrorsAvailable", 0);
                SetField(board, "numPrismsAvailable", 0);
                StepUntil(() => Field<bool>(board, "gameOver"), 60);

                // With one win the threshold is 40, and 40 piles pay (40 - 20) / 20 = 1.
                Assert.Equal(magicPoints + (piles == 40 ? 1 : 0), StaticStuff.mUser.GetNumMagicPoints());
                Assert.Equal(piles == 40 ? 2 : 1, StaticStuff.mUser.GetNumWins(GameMode.GOLD_PIECES));
            }
        }

        [Fact]
        public void TheFirstFairyOffersHundredPiecesAfterRoomThirteen()
        {
            for (TutorialPhase phase = TutorialPhase.INTRO; phase < TutorialPhase.FAIRY1; phase++)
            {
                StaticStuff.mUser.CompleteTutorial(phase);
            }
            for (int room = 1; room <= 12; room++)
            {
                StaticStuff.mUser.MarkPuzzleComplete(room, 0);
            }
            StaticStuff.currentGameMode = GameMode.PUZZLE;
            StaticStuff.puzzle = 13;
            Board board = StartScreen<Board>();
            PlaceSolution(board, 13);
            Press(Xbox360GamePad.Button.X);
            StepUntil(() => Field<bool>(board, "paused"));

            Press(Xbox360GamePad.Button.A);
            Game.Step(30);
            Press(Xbox360GamePad.Button.A);

            Assert.Equal(GameMode.LIMITED_PIECES, StaticStuff.currentGameMode);
            Assert.Equal(new[] { 0, 1, 2 }, AvailableFrames(board));
            StepUntil(() => !SavedProfile().shouldShowTutorial[(int)TutorialPhase.FAIRY1], 60);
        }
    }
}
