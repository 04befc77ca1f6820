using FlatRedBall;

namespace PrismaticXNA.Screens
{
    /// <summary>
    /// The engine's logo between NorbeliaSplashScreen and the menu: it fades in, fades out, and
    /// then the screen named by the static NextScreen follows.
    /// </summary>
    class FrbSplashScreen : Screen
    {
        /// <summary>
        /// Set by the screen before this one.
        /// </summary>
        public static new string NextScreen;

        // A full fade in or out takes one second.
        const float FadeRate = 1.0f;

        Sprite mLogo;

        public FrbSplashScreen()
            : base("", "FrbSplashScreen")
        {
            mLogo = SpriteManager.AddSprite("Content/Images/frblogo", ContentManagerName);
            StaticStuff.SetupFromPopCapPosition(mLogo, 400 - mLogo.Texture.Width / 2, 300 - mLogo.Texture.Height / 2);
            mLogo.Alpha = 0;
            mLogo.AlphaRate = FadeRate;
            mSprites.Add(mLogo);
        }

        public override void Activity(bool firstTimeCalled)
        {
            base.Activity(firstTimeCalled);

            if (mLogo.AlphaRate > 0 && mLogo.Alpha >= 1.0f)
            {
                mLogo.AlphaRate = -FadeRate;
            }
            else if (mLogo.AlphaRate < 0 && mLogo.Alpha <= 0.0f)
            {
                IsActivityFinished = true;
                base.NextScreen = NextScreen;
            }
        }
    }
}
