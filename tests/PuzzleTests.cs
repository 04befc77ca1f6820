/*
 * Plays puzzle rooms on the Board screen and reads private board fields to check the outcome. A
 * room is started by setting StaticStuff's mode and room number, pieces are placed, and X fires
 * the beam. The tests cover saving a solved room and moving on, every saved room against its own
 * solution, hints and magic points, the orb shine sprite, picking pieces up, and the trial's limit
 * on play. Most tests call CompleteAllTutorials first so that tutorial dialogs do not hold the
 * board paused.
 */
using System.IO;
using System.Linq;
using FlatRedBall.Input;
using Microsoft.Xna.Framework.GamerServices;
using PrismaticXNA.Screens;
using Xunit;

namespace PrismaticXNA.Tests
{
    public class PuzzleTests : GameTest
    {
        public PuzzleTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// The mode and room go into StaticStuff before the Board starts, since StartScreen gives
        /// it nothing else.
        /// </summary>
        Board StartRoom(int room)
        {
            StaticStuff.currentGameMode = GameMode.PUZZLE;
            StaticStuff.puzzle = room;
            return StartScreen<Board>();
        }

        [Fact]
        public void ARoomSolvedFromThePuzzleMenuIsSavedAsSolvedWithItsScore()
        {
            CompleteAllTutorials();
            StartScreen<PuzzleMenuScreen>();
            // A on the puzzle menu starts the first room; the extra step lets the screen change
            // take effect before the type check.
            Press(Xbox360GamePad.Button.A);
            Game.Step();
            Board board = Assert.IsType<Board>(ScreenManager.CurrentScreen);

            // A piece of kind 1 on square (4, 3) solves room 1, and X then fires the beam.
            Place(board, 1, 4, 3);
            Press(Xbox360GamePad.Button.X);
            StepUntil(() => StaticStuff.mUser.IsPuzzleComplete(1));
            StepUntil(() => File.Exists(ProfilePath) && SavedProfile().puzzlesCompleted[0], 60);
            Assert.Equal(1000, SavedProfile().totalPuzzleScore);

            // After the win, the next-level button shows within 60 frames, and A on it moves the
            // board to room 2.
            StepUntil(() => Field<FlatRedBall.Sprite>(board, "mNextLevelButton").Visible, 60);
            Press(Xbox360GamePad.Button.A);
            Assert.Equal(2, Field<int>(board, "currentLevel"));
        }

        [Fact]
        public void EveryRoomIsClearedByItsOwnSolution()
        {
            // Trial mode is turned off because the trial stops play past the first floor, as the
            // last test shows.
            Guide.SimulateTrialMode = false;
            CompleteAllTutorials();
            for (int room = 1; room <= StaticStuff.NUM_SAVED_PUZZLES; room++)
            {
                Board board = StartRoom(room);
                Assert.True(Field<int>(board, "numMonsters") > 0);
                // A clears each room's opening dialogs until the board is no longer paused.
                PressAUntil(() => !Field<bool>(board, "paused"));
                PlaceSolution(board, room);
                Press(Xbox360GamePad.Button.X);
                // Each room gets up to 1200 frames for the beam to clear every monster.
                StepUntil(() => Field<int>(board, "numMonsters") == 0, 1200);
            }
        }

        [Fact]
        public void AHintSpendsAMagicPointAndIsNotGivenTwice()
        {
            Guide.SimulateTrialMode = false;
            CompleteAllTutorials();
            Board board = StartRoom(40);
            int pieces = Field<int>(board, "numTotalPieces");
            Assert.InRange(pieces, 2, 4);

            // The loop presses one more time than there are pieces. Each hint costs a point and
            // the last press must give nothing, so 3 pieces take 4 presses and leave 5 - 3 = 2
            // points.
            for (int i = 0; i <= pieces; i++)
            {
                Press(Xbox360GamePad.Button.Y);
            }

            Assert.Equal(5 - pieces, StaticStuff.mUser.GetNumMagicPoints());
            Tile[] hints = Field<Tile[]>(board, "mGivenHints");
            for (int i = 0; i < pieces; i++)
            {
                TileType type = TileType.NONE;
                DirectionType direction = DirectionType.NODIR;
                // A hint's location is in board pixels; removing the offset and dividing by
                // TILE_SIZE gives the grid square to look up in room 40's solution.
                int x = (hints[i].location.mX - Board.XOFFSET) / Board.TILE_SIZE;
                int y = (hints[i].location.mY - Board.YOFFSET) / Board.TILE_SIZE;
                StaticStuff.mPuzzles.GetPieceAt(40, x, y, ref type, ref direction);
                Assert.True(type == TileType.MIRROR || type == TileType.PRISM);
                // Each hint must sit on a different square from every earlier one.
                for (int j = 0; j < i; j++)
                {
                    Assert.NotEqual(hints[j].location, hints[i].location);
                }
            }
        }

        [Fact]
        public void AnOrbsIdleShineShowsOnTheOrb()
        {
            CompleteAllTutorials();
            Board board = StartRoom(40);
            Tile orb = null;
            // Steps until some tile has a shine sprite; orb is assigned inside the condition, so
            // it holds that tile afterwards.
            StepUntil(() => (orb = board.tiles.Cast<Tile>().FirstOrDefault(tile => Field<FlatRedBall.Sprite>(tile, "mShineAnimation") != null)) != null);

            FlatRedBall.Sprite shine = Field<FlatRedBall.Sprite>(orb, "mShineAnimation");
            Assert.InRange(shine.X, orb.location.mX, orb.location.mX + Board.TILE_SIZE);
            // Y is flipped against a 600-tall view because board y grows downward. A tile at board
            // y 100 needs its shine between 500 - TILE_SIZE and 500.
            Assert.InRange(shine.Y, 600 - orb.location.mY - Board.TILE_SIZE, 600 - orb.location.mY);
        }

        [Fact]
        public void PickingUpAPieceReturnsItToStock()
        {
            CompleteAllTutorials();
            Board board = StartRoom(1);
            Place(board, 1, 4, 3);
            // Room 1 has only one east mirror, so placing it leaves none in stock.
            Assert.Equal(0, Field<int>(board, "numEastMirrorsAvailable"));

            // B on the placed piece takes it back, restoring the count and emptying the square.
            Press(Xbox360GamePad.Button.B);

            Assert.Equal(1, Field<int>(board, "numEastMirrorsAvailable"));
            Assert.Equal(TileType.NONE, board.tiles[4, 3].GetType());
        }

        [Fact]
        public void PastTheFirstFloorTheTrialStopsPlay()
        {
            CompleteAllTutorials();
            Board board = StartRoom(14);
            // Room 14 is past the first floor, so in the trial X leaves the board paused and the
            // beam timer at 0.
            Press(Xbox360GamePad.Button.X);
            Assert.True(Field<bool>(board, "paused"));
            Assert.Equal(0, Field<int>(board, "beamTimer"));

            Guide.SimulateTrialMode = false;
            // With the trial off, B and then X leave the board unpaused with the beam timer
            // running.
            Press(Xbox360GamePad.Button.B);
            Press(Xbox360GamePad.Button.X);
            Assert.False(Field<bool>(board, "paused"));
            Assert.NotEqual(0, Field<int>(board, "beamTimer"));
        }
    }
}
