/*
 * Drives the main menu, the options popup, the high-score screen and tables, profile storage and
 * the save-failure message box through the game's own screens. It presses pad buttons, steps
 * frames through the GameTest base, and reads private state by field name. Each test starts the
 * screen it needs and feeds input through Press or the pad's SimulatedButtons. It then checks
 * StaticStuff, MediaPlayer, the files under StorageDevice.RootPath, or text captured from Console.
 * Some tests point RootPath at a missing folder so that saves fail, and they put it back before
 * they end.
 */
using System;
using System.IO;
using System.Reflection;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using PrismaticXNA.Screens;
using Xunit;

namespace PrismaticXNA.Tests
{
    public class MenuTests : GameTest
    {
        public MenuTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// The main menu with Options chosen (Play, Buy Now, Bonus Modes, Options in the trial)
        /// and opened.
        /// </summary>
        MainMenuScreen OpenOptions()
        {
            MainMenuScreen menu = StartScreen<MainMenuScreen>();
            // Three downward presses carry the selection from Play, the first item, to Options,
            // the fourth.
            for (int i = 0; i < 3; i++)
            {
                Press(Xbox360GamePad.Button.DPadDown);
            }
            Press(Xbox360GamePad.Button.A);
            // A single entry in mPopups shows that A opened the options popup over the menu rather
            // than leaving it.
            Assert.Single(Field<System.Collections.Generic.List<Screen>>(menu, "mPopups"));
            return menu;
        }

        /// <summary>
        /// Holds DPadRight for the given number of frames, then releases it and steps one more
        /// frame, so the release registers and a later DPadRight counts as a fresh push.
        /// </summary>
        void HoldVolumeUp(int frames)
        {
            Pad.SimulatedButtons.Add(Xbox360GamePad.Button.DPadRight);
            Game.Step(frames);
            Pad.SimulatedButtons.Remove(Xbox360GamePad.Button.DPadRight);
            Game.Step();
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter while the action runs and returns what was written;
        /// message boxes are checked through this text. The finally puts the old writer back even
        /// when the action throws, so later output is not swallowed.
        /// </summary>
        string ConsoleDuring(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void OptionsDoneKeepsTheGuideBeamChoiceInTheSavedProfile()
        {
            float volume = StaticStuff.MusicVolume;
            MainMenuScreen menu = OpenOptions();

            // Ten frames of right raise the volume by exactly one step of 0.1, as the MediaPlayer
            // check below requires.
            HoldVolumeUp(10);
            Press(Xbox360GamePad.Button.DPadDown);
            // The menu's own selection still reads 3, Options, so the popup took the DPadDown and
            // the menu did not.
            Assert.Equal(3, Field<int>(menu, "mSelectedItem"));
            Press(Xbox360GamePad.Button.A);
            Press(Xbox360GamePad.Button.DPadDown);
            // Down, A, Down, A turns the guide beam off and closes the popup, as the checks below
            // require.
            Press(Xbox360GamePad.Button.A);

            Assert.Empty(Field<System.Collections.Generic.List<Screen>>(menu, "mPopups"));
            Assert.False(StaticStuff.mUser.ShouldShowGuideBeam());
            // Compared to three decimal places, because the sum of floats need not match the
            // player's stored volume bit for bit.
            Assert.Equal(volume + 0.1f, MediaPlayer.Volume, 3);
            // Saving happens on later frames, so the file is polled for up to 60 frames until it
            // exists and holds the guide beam off.
            StepUntil(() => File.Exists(ProfilePath) && !SavedProfile().showGuideBeam, 60);

            Press(Xbox360GamePad.Button.DPadDown);
            // With the popup gone, the menu takes input again and moves from Options, 3, to 4.
            Assert.Equal(4, Field<int>(menu, "mSelectedItem"));
        }

        [Fact]
        public void OptionsBackDiscardsTheChanges()
        {
            float volume = StaticStuff.MusicVolume;
            MainMenuScreen menu = OpenOptions();

            HoldVolumeUp(10);
            Press(Xbox360GamePad.Button.DPadDown);
            Press(Xbox360GamePad.Button.A);
            // B leaves the popup without Done, after both the volume rise and the guide beam
            // toggle.
            Press(Xbox360GamePad.Button.B);

            Assert.Empty(Field<System.Collections.Generic.List<Screen>>(menu, "mPopups"));
            Assert.True(StaticStuff.mUser.ShouldShowGuideBeam());
            // Both the stored setting and the live MediaPlayer volume must equal the starting
            // value exactly.
            Assert.Equal(volume, StaticStuff.MusicVolume);
            Assert.Equal(volume, MediaPlayer.Volume);
        }

        [Fact]
        public void BuyNowInTheTrialEndsInTheRefusalsMessageBox()
        {
            StartScreen<MainMenuScreen>();
            string shown = ConsoleDuring(() =>
            {
                // One press down from Play selects Buy Now; A in the trial must bring up the
                // refusal text and leave the main menu current.
                Press(Xbox360GamePad.Button.DPadDown);
                Press(Xbox360GamePad.Button.A);
            });
            Assert.Contains("Unable to Purchase", shown);
            Assert.IsType<MainMenuScreen>(ScreenManager.CurrentScreen);
        }

        [Fact]
        public void TheHighScoresScreenShowsSavedScoresInTheirTables()
        {
            string name = Environment.UserName;
            // Each save is followed by 60 frames so that it finishes before the next save and
            // before the screen reads the tables.
            StaticStuff.theScores.SaveScore(GameMode.TIMED, name, 420, 3);
            Game.Step(60);
            StaticStuff.theScores.SaveScore(GameMode.LIMITED_PIECES, name, 460, 4);
            Game.Step(60);

            HighScoresScreen screen = StartScreen<HighScoresScreen>();
            // The array is read only once; the checks after paging pass only because the screen
            // rewrites these same Text objects.
            Text[] texts = Field<Text[]>(screen, "mScoreText");
            // The entry is at index 2 because 420 ranks below the first table's default 500 and
            // 450.
            Assert.Equal(name + " - Lvl 3 - 420 pts", texts[2].DisplayText);

            Press(Xbox360GamePad.Button.DPadDown);
            Assert.Equal("100 Pieces", Field<Text>(screen, "mHeadingText").DisplayText);
            Assert.Equal(name + " - Lvl 4 - 460 pts", texts[1].DisplayText);
            Press(Xbox360GamePad.Button.DPadDown);
            Assert.Equal("Points", Field<Text>(screen, "mHeadingText").DisplayText);
            // The Points table got no new score, so its second row still shows the default 450
            // entry.
            Assert.Equal("No one - Lvl 4 - 450 pts", texts[1].DisplayText);
            Press(Xbox360GamePad.Button.DPadUp);
            Press(Xbox360GamePad.Button.DPadUp);
            // Two presses up page back from Points, through 100 Pieces, to the first table.
            Assert.Equal(name + " - Lvl 3 - 420 pts", texts[2].DisplayText);

            Press(Xbox360GamePad.Button.B);
            Assert.IsType<MainMenuScreen>(ScreenManager.CurrentScreen);
        }

        [Fact]
        public void AScoreSavedWhileStorageIsDisconnectedWaitsForItsStoredTable()
        {
            string name = Environment.UserName;
            string folder = StorageDevice.RootPath;
            string pieces = Path.Combine(folder, "Prismatic", "PiecesScores.xml");
            StaticStuff.theScores.SaveScore(GameMode.LIMITED_PIECES, name, 460, 4);
            // This first save runs while storage is present, so the file holds 460 before storage
            // goes away.
            StepUntil(() => File.Exists(pieces), 60);

            // Pointing RootPath at a missing folder makes the next save fail, so 330 has to wait.
            StorageDevice.RootPath = Path.Combine(folder, "missing");
            StaticStuff.theScores.SaveScore(GameMode.LIMITED_PIECES, name, 330, 2);
            // The tables can be paged while the score waits, before there are texts to show them.
            HighScoresScreen screen = StartScreen<HighScoresScreen>();
            Press(Xbox360GamePad.Button.DPadDown);
            Press(Xbox360GamePad.Button.DPadUp);
            Assert.Null(Field<Text[]>(screen, "mScoreText"));

            StorageDevice.RootPath = folder;
            // Once storage is back, the waiting score is written within 120 frames. The file must
            // still hold 460, so the table was merged, not replaced. The Timed file never appears,
            // because only the pieces table changed.
            StepUntil(() => File.ReadAllText(pieces).Contains("<int>330</int>"), 120);
            Assert.Contains("<int>460</int>", File.ReadAllText(pieces));
            Assert.False(File.Exists(Path.Combine(folder, "Prismatic", "TimedScores.xml")));
            // The screen builds its score texts once the stored table has arrived.
            Assert.NotNull(Field<Text[]>(screen, "mScoreText"));
        }

        [Fact]
        public void AScoreEntersTheTableAtItsRankAndATieWithTheLastIsDropped()
        {
            HighScores scores = StaticStuff.theScores;
            // The default timed table runs from 500 down to 50 in steps of 50. A score of 50 only
            // ties the last entry and is dropped, so row 9 keeps No one.
            scores.SaveScore(GameMode.TIMED, "tie", 50, 1);
            Assert.Equal("No one", scores.mData.names[9]);

            scores.SaveScore(GameMode.TIMED, "better", 260, 2);
            // 260 goes in at index 5, between 300 and 250. Every lower row shifts down one place,
            // and the 50 at the end falls off.
            Assert.Equal(new[] { 500, 450, 400, 350, 300, 260, 250, 200, 150, 100 }, scores.mData.scores);
            Assert.Equal("better", scores.mData.names[5]);
            Assert.Equal(2, scores.mData.levels[5]);
        }

        [Fact]
        public void AProfileSavedAndLoadedThroughStorageKeepsItsProgress()
        {
            StaticStuff.mUser.MarkPuzzleComplete(3, 1200);
            StaticStuff.mUser.AddMagicPoints(2);
            StaticStuff.mUser.CompleteTutorial(TutorialPhase.INTRO);
            // Saving happens on later frames, so the file is polled until its tutorial flag is
            // cleared.
            StepUntil(() => File.Exists(ProfilePath) && !SavedProfile().shouldShowTutorial[0], 60);

            // A fresh UserInfo360 replaces the in-memory profile, so everything checked below must
            // come from the file through Initialize and Load.
            StaticStuff.mUser = new UserInfo360();
            StaticStuff.mUser.Initialize();
            StaticStuff.mUser.Load();
            StepUntil(() => StaticStuff.mUser.Loaded, 60);

            Assert.True(StaticStuff.mUser.IsPuzzleComplete(3));
            Assert.Equal(1200, StaticStuff.mUser.GetTotalPuzzleScore());
            // 7 is the 5 points a new profile starts with, plus the 2 added above.
            Assert.Equal(7, StaticStuff.mUser.GetNumMagicPoints());
            Assert.False(StaticStuff.mUser.GetShouldShowTutorial(TutorialPhase.INTRO));
        }

        [Fact]
        public void TheStorageErrorBoxOpensOnTheFifthFailedSaveAndItsAnswerIsKept()
        {
            // Both fields are private on Game1, so they are reached by reflection on the running
            // Game.
            FieldInfo failures = typeof(Game1).GetField("mNumSaveFailures", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo shouldSave = typeof(Game1).GetField("mShouldSave", BindingFlags.Instance | BindingFlags.NonPublic);
            string folder = StorageDevice.RootPath;
            StorageDevice.RootPath = Path.Combine(folder, "missing");
            // The change gives the game something to save while every save must fail.
            StaticStuff.mUser.AddMagicPoints(1);

            // The first four failures pile up within 300 frames with no box text on the console.
            string shown = ConsoleDuring(() => StepUntil(() => (int)failures.GetValue(Game) == 4, 300));
            Assert.DoesNotContain("Storage Error", shown);
            // The fifth failure brings up the box, and the counter falling back to 0 marks that
            // step.
            shown = ConsoleDuring(() => StepUntil(() => (int)failures.GetValue(Game) == 0, 60));
            Assert.Contains("Storage Error", shown);

            // Retry chose storage again; Continue Without Saving stops saving for good.
            Guide.MessageBoxAnswer = 1;
            shown = ConsoleDuring(() => Game.Step(180));
            Assert.Contains("Storage Error", shown);
            StorageDevice.RootPath = folder;
            Game.Step(120);
            // No profile file appears even with storage back, so saving has stopped.
            Assert.False(File.Exists(ProfilePath));

            // The game goes on saving for the other tests.
            shouldSave.SetValue(Game, true);
        }
    }
}
