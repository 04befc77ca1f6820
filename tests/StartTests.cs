/*
 * Runs start-up from the Norbelia splash, stepping 30 frames and pressing A up to 40 times until
 * the profile loads. It then expects a gamer signed in on the chosen controller, followed by the
 * FRB splash and the main menu, each within 300 frames.
 */
using FlatRedBall.Input;
using Microsoft.Xna.Framework.GamerServices;
using PrismaticXNA.Screens;
using Xunit;

namespace PrismaticXNA.Tests
{
    public class StartTests : GameTest
    {
        public StartTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void TheSplashLeadsThroughSignInAndLoadingToTheMainMenu()
        {
            StartScreen<NorbeliaSplashScreen>();

            for (int i = 0; i < 40 && !StaticStuff.mUser.Loaded; i++)
            {
                Game.Step(30);
                Press(Xbox360GamePad.Button.A);
            }
            Assert.NotNull(Gamer.SignedInGamers[StaticStuff.controllerIndex]);
            Assert.True(StaticStuff.mUser.Loaded);

            StepUntil(() => ScreenManager.CurrentScreen is FrbSplashScreen, 300);
            StepUntil(() => ScreenManager.CurrentScreen is MainMenuScreen, 300);
        }
    }
}
