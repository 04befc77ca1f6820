using System;
using FlatRedBall;

namespace PrismaticXNA.Screens
{
    /// <summary>
    /// Runs the current screen once a frame. When it finishes, it is destroyed and the screen
    /// named by its NextScreen takes its place.
    /// </summary>
    public static class ScreenManager
    {
        private static Screen mCurrentScreen;

        /// <summary>
        /// Sprites that stay up across every screen change; no screen removes them.
        /// </summary>
        public static SpriteList PersistentSprites { get; } = new SpriteList();

        public static Screen CurrentScreen
        {
            get { return mCurrentScreen; }
        }

        /// <summary>
        /// Makes the first screen from its full type name.
        /// </summary>
        public static void Start(string screenToStart)
        {
            mCurrentScreen = CreateScreen(screenToStart);
        }

        public static void Activity()
        {
            if (mCurrentScreen == null)
            {
                return;
            }
            mCurrentScreen.RunActivity();
            if (mCurrentScreen.IsActivityFinished)
            {
                string nextScreen = mCurrentScreen.NextScreen;
                mCurrentScreen.Destroy();
                mCurrentScreen = CreateScreen(nextScreen);
            }
        }

        internal static Screen CreateScreen(string typeName)
        {
            return (Screen)Activator.CreateInstance(typeof(ScreenManager).Assembly.GetType(typeName, true));
        }
    }
}
