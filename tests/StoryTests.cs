/*
 * Follows the story and tutorial flow: the intro story from the main menu into room 101, and the
 * StoryScreen refusing A presses too early in a phase or during a fade or sound. It also covers
 * the room 101 and room 1 tutorials, and the ending that turns the menu from DARK to LIGHT. The
 * checks rely on private fields read by name and on the profile file saved afterwards.
 */
using System.IO;
using System.Linq;
using System.Threading;
using FlatRedBall;
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall.Input;
using Microsoft.Xna.Framework.Media;
using PrismaticXNA.Screens;
using Xunit;

namespace PrismaticXNA.Tests
{
    public class StoryTests : GameTest
    {
        public StoryTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void TheIntroStoryEndsInRoom101WithTheIntroSavedAsDone()
        {
            StartScreen<MainMenuScreen>();
            // With the intro not yet done, A on Play opens the story rather than a board.
            Press(Xbox360GamePad.Button.A);
            Assert.IsType<StoryScreen>(ScreenManager.CurrentScreen);

            PressAUntil(() => ScreenManager.CurrentScreen is Board);

            Assert.Equal(101, Field<int>(ScreenManager.CurrentScreen, "currentLevel"));
            // Saving happens on later frames, so the file is polled until its INTRO flag is
            // cleared.
            StepUntil(() => File.Exists(ProfilePath) && !SavedProfile().shouldShowTutorial[(int)TutorialPhase.INTRO], 60);
        }

        [Fact]
        public void TheStoryTakesNoButtonEarlyInAPhaseNorWhileAFadeOrASoundRuns()
        {
            StaticStuff.currentTutorialPhase = TutorialPhase.INTRO;
            StoryScreen story = StartScreen<StoryScreen>();
            // A pressed as soon as the story starts is refused, and phase 0 stays.
            Press(Xbox360GamePad.Button.A);
            Assert.Equal(0, Field<int>(story, "mCurrentPhase"));
            PressAUntil(() => Field<int>(story, "mCurrentPhase") == 5);

            // Phase 5 fades to black, then phase 6 waits for its sound.
            Game.Step(30);
            // Thirty frames into phase 5's fade, A is still refused.
            Press(Xbox360GamePad.Button.A);
            Assert.Equal(5, Field<int>(story, "mCurrentPhase"));
            StepUntil(() => Field<int>(story, "mCurrentPhase") == 6, 300);
            // Twenty-five frames into phase 6 its sound still runs, so A is refused. Phase 7 must
            // then arrive within 60 frames with no further press.
            Game.Step(25);
            Press(Xbox360GamePad.Button.A);
            Assert.Equal(6, Field<int>(story, "mCurrentPhase"));
            StepUntil(() => Field<int>(story, "mCurrentPhase") == 7, 60);
        }

        [Fact]
        public void Room101WaitsForItsDialogsThenForTheWindow()
        {
            StaticStuff.currentGameMode = GameMode.PUZZLE;
            StaticStuff.puzzle = 101;
            Board board = StartScreen<Board>();

            // X does not start the beam while the opening dialogs hold the board paused.
            Press(Xbox360GamePad.Button.X);
            Assert.Equal(0, Field<int>(board, "beamTimer"));
            PressAUntil(() => !Field<bool>(board, "paused"));
            Assert.Equal(TutorialPhase.OPENWINDOW, Field<TutorialPhase>(board, "currentTutorialPhase"));

            Press(Xbox360GamePad.Button.X);
            StepUntil(() => Field<int>(board, "numMonsters") == 0, 600);
            // Clearing the monsters completes room 101 and moves the tutorial on to
            // CHOOSEMIRRORINTRO.
            StepUntil(() => StaticStuff.mUser.IsPuzzleComplete(101), 600);
            Assert.Equal(TutorialPhase.CHOOSEMIRRORINTRO, Field<TutorialPhase>(board, "currentTutorialPhase"));
        }

        [Fact]
        public void Room1TeachesChoosingAMirrorAndPlacingItOnTheFlashingSquare()
        {
            StaticStuff.currentGameMode = GameMode.PUZZLE;
            StaticStuff.puzzle = 1;
            Board board = StartScreen<Board>();
            PressAUntil(() => !Field<bool>(board, "paused"));
            Assert.Equal(TutorialPhase.CHOOSEMIRROR, Field<TutorialPhase>(board, "currentTutorialPhase"));

            // Before a mirror is chosen, A places nothing, and square (0, 0) stays empty.
            Press(Xbox360GamePad.Button.A);
            Assert.Equal(TileType.NONE, board.tiles[0, 0].GetType());
            // RightShoulder chooses the mirror; one more step lets the phase change to PLACEMIRROR
            // and the highlight appear.
            Press(Xbox360GamePad.Button.RightShoulder);
            Game.Step();
            Assert.Equal(TutorialPhase.PLACEMIRROR, Field<TutorialPhase>(board, "currentTutorialPhase"));
            Assert.NotNull(Field<Sprite>(board, "mTutorialHighlight"));
            PressAUntil(() => !Field<bool>(board, "paused"));

            // Only the flashing square takes the mirror: (3, 3) stays empty while (4, 3) gets it.
            // The highlight is gone once the tutorial reaches CHOOSEPRISMINTRO.
            Place(board, -1, 3, 3);
            Assert.Equal(TileType.NONE, board.tiles[3, 3].GetType());
            Place(board, -1, 4, 3);
            Assert.Equal(TileType.MIRROR, board.tiles[4, 3].GetType());
            StepUntil(() => Field<TutorialPhase>(board, "currentTutorialPhase") == TutorialPhase.CHOOSEPRISMINTRO, 60);
            Assert.Null(Field<Sprite>(board, "mTutorialHighlight"));
        }

        [Fact]
        public void TheEndingTurnsTheMenuToDaylightAndSavesTheEndingAsDone()
        {
            // With all 100 rooms complete and the intro done, the main menu opens in its DARK
            // state, ready for the ending.
            for (int room = 1; room <= 100; room++)
            {
                StaticStuff.mUser.MarkPuzzleComplete(room, 0);
            }
            StaticStuff.mUser.CompleteTutorial(TutorialPhase.INTRO);
            MainMenuScreen menu = StartScreen<MainMenuScreen>();
            Assert.Equal("DARK", Field<object>(menu, "mState").ToString());

            Game.Step(30);
            Press(Xbox360GamePad.Button.A);
            // The fader's quad, upright in clip space (y up), covers 50 to 600 down the play area.
            VertexPositionTexture[] quad = Field<VertexPositionTexture[]>(Field<FaderDrawableBatch>(menu, "mWinAnimation"), "mVertices");
            Camera camera = SpriteManager.Camera;
            float top = quad.Max(vertex => vertex.Position.Y);
            // Each expected value maps a play-area y, counted down from 600, into clip space as 2
            // * (600 - y - camera.Y) / OrthogonalHeight. With the camera at Y 300 and height 600,
            // the top edge (y 50) gives 2 * 250 / 600 ≈ 0.833, and the bottom edge (y 600) gives
            // -1.
            Assert.Equal(2 * (600 - 50 - camera.Y) / camera.OrthogonalHeight, top, 3);
            Assert.Equal(2 * (600 - 600 - camera.Y) / camera.OrthogonalHeight, quad.Min(vertex => vertex.Position.Y), 3);
            // Top vertices take texture Y 0 and bottom ones 1, so the texture runs the right way
            // up on the quad.
            Assert.All(quad, vertex => Assert.Equal(vertex.Position.Y == top ? 0 : 1, vertex.TextureCoordinate.Y));
            StepUntil(() => Field<object>(menu, "mState").ToString() == "LIGHT", 1200);

            // The silent ending song stops after a second of real time.
            for (int i = 0; i < 100 && Field<int>(menu, "mEndingPhase") == 1; i++)
            {
                Thread.Sleep(20);
                Game.Step();
            }
            // A through the ending story returns to the main menu. The menu must stay LIGHT, and
            // the saved profile must have its ENDING flag cleared.
            PressAUntil(() => ScreenManager.CurrentScreen is StoryScreen);
            PressAUntil(() => ScreenManager.CurrentScreen is MainMenuScreen);

            Assert.Equal("LIGHT", Field<object>(ScreenManager.CurrentScreen, "mState").ToString());
            StepUntil(() => File.Exists(ProfilePath) && !SavedProfile().shouldShowTutorial[(int)TutorialPhase.ENDING], 60);
        }
    }
}
