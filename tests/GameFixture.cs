using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using FlatRedBall.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using PrismaticXNA;
using PrismaticXNA.Screens;
using Xunit;

namespace PrismaticXNA.Tests
{
    /// <summary>
    /// Game1 with its frames run one at a time, each 1/60 s of game time, without waiting for the
    /// clock.
    /// </summary>
    public class SteppedGame : Game1
    {
        static readonly TimeSpan Frame = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        // MonoGame's sounds playing now. The silent placeholders play for half a second of real
        // time, far longer than a frame here takes, so a frame waits while OpenAL's 256 sources
        // are nearly all in use.
        static readonly IList PlayingSounds = (IList)typeof(SoundEffect).Assembly
            .GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool")
            .GetField("_playingInstances", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        TimeSpan mTotal;

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                FrameworkDispatcher.Update();
                for (int wait = 0; wait < 500 && PlayingSounds.Count > 200; wait++)
                {
                    Thread.Sleep(10);
                    FrameworkDispatcher.Update();
                }
                mTotal += Frame;
                Update(new GameTime(mTotal, Frame));
            }
        }
    }

    /// <summary>
    /// One game for all tests: MonoGame's audio does not start twice in a process. The game is
    /// made and started as Program does, in the folder its content was copied to.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly SteppedGame Game;

        public GameFixture()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            StorageDevice.RootPath = GameTest.NewFolder();
            Game = new SteppedGame();
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
            Directory.Delete(Path.Combine(Path.GetTempPath(), "PrismaticTests"), true);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    [Collection("Game")]
    public abstract class GameTest
    {
        protected readonly SteppedGame Game;
        protected readonly Xbox360GamePad Pad = InputManager.Xbox360GamePads[0];

        protected GameTest(GameFixture fixture)
        {
            Game = fixture.Game;
            Pad.SimulatedButtons.Clear();
            Guide.SimulateTrialMode = true;
            Guide.MessageBoxAnswer = null;
            StorageDevice.RootPath = NewFolder();
            Guide.ShowSignIn(1, false);
            StaticStuff.controllerIndex = PlayerIndex.One;
            StaticStuff.mUser = new UserInfo360();
            StaticStuff.mUser.Initialize();
            StaticStuff.theScores = new HighScores();
            StaticStuff.numPlayers = 1;
        }

        /// <summary>
        /// A new folder for the storage replacement; the fixture removes them all at the end.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PrismaticTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        protected static string ProfilePath
        {
            get { return Path.Combine(StorageDevice.RootPath, "Prismatic", Environment.UserName); }
        }

        protected static SaveGameData SavedProfile()
        {
            using (FileStream file = File.OpenRead(ProfilePath))
            {
                return (SaveGameData)new XmlSerializer(typeof(SaveGameData)).Deserialize(file);
            }
        }

        /// <summary>
        /// Ends the current screen and starts the one given, as the game starts its first.
        /// </summary>
        protected T StartScreen<T>() where T : Screen
        {
            ScreenManager.CurrentScreen?.Destroy();
            ScreenManager.Start(typeof(T).FullName);
            Game.Step();
            return (T)ScreenManager.CurrentScreen;
        }

        protected void Press(Xbox360GamePad.Button button)
        {
            Pad.SimulatedButtons.Add(button);
            Game.Step();
            Pad.SimulatedButtons.Remove(button);
            Game.Step();
        }

        /// <summary>
        /// Presses A every half second until the condition holds.
        /// </summary>
        protected void PressAUntil(Func<bool> condition, int maxPresses = 100)
        {
            for (int i = 0; i < maxPresses && !condition(); i++)
            {
                Game.Step(30);
                Press(Xbox360GamePad.Button.A);
            }
            Assert.True(condition());
        }

        protected void StepUntil(Func<bool> condition, int maxFrames = 3600)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Game.Step();
            }
            Assert.True(condition(), "the condition was not met within " + maxFrames + " frames");
        }

        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        protected static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(owner, value);
        }

        protected static void CompleteAllTutorials()
        {
            for (TutorialPhase phase = TutorialPhase.INTRO; phase < TutorialPhase.NUM_TUTORIAL_PHASES; phase++)
            {
                StaticStuff.mUser.CompleteTutorial(phase);
            }
        }

        /// <summary>
        /// Chooses the frame with the shoulder button (north mirror, east mirror, prism; -1 keeps
        /// the piece held), moves the cursor to (x, y) and presses A. It stops once the game has
        /// ended or a dialog is open, where the pad no longer moves the cursor and A would answer
        /// them.
        /// </summary>
        protected void Place(Board board, int frame, int x, int y)
        {
            Func<bool> playing = () => !Field<bool>(board, "gameOver") && !Field<bool>(board, "paused");
            while (playing() && frame >= 0 && Field<int>(board, "mSelectedPuzzleFrame") != frame) Press(Xbox360GamePad.Button.RightShoulder);
            while (playing() && Field<int>(board, "mMouseTileX") != x) Press(Xbox360GamePad.Button.DPadRight);
            while (playing() && Field<int>(board, "mMouseTileY") != y) Press(Xbox360GamePad.Button.DPadDown);
            if (playing()) Press(Xbox360GamePad.Button.A);
        }

        /// <summary>
        /// Places every mirror and prism of the room's stored solution.
        /// </summary>
        protected void PlaceSolution(Board board, int room)
        {
            for (int y = 0; y < Board.NUM_ROWS; y++)
            {
                for (int x = 0; x < Board.NUM_COLUMNS; x++)
                {
                    TileType type = TileType.NONE;
                    DirectionType direction = DirectionType.NODIR;
                    StaticStuff.mPuzzles.GetPieceAt(room, x, y, ref type, ref direction);
                    if (type == TileType.MIRROR || type == TileType.PRISM)
                    {
                        Place(board, type == TileType.PRISM ? 2 : direction == DirectionType.NORTH ? 0 : 1, x, y);
                    }
                }
            }
        }
    }
}
