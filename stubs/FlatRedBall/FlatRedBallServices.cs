// Stand-in for the FlatRedBall engine (not available here): starts the engine, runs its managers
// once a frame and loads content. The repo has no art or sound, so every texture is a blank
// placeholder, every sound a short silence and the shader a plain effect; songs are read from
// the silent .ogg placeholders in Content/Music. Draw only clears the screen.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using FlatRedBall.Graphics;
using FlatRedBall.Input;

namespace FlatRedBall
{
    public static class FlatRedBallServices
    {
        const int SilenceSampleRate = 22050;
        const float SilenceSeconds = 0.5f;

        static readonly Dictionary<string, object> mContent = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static Game Game { get; private set; }
        public static GraphicsOptions GraphicsOptions { get; private set; }
        public static Random Random { get; } = new Random();

        public static GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        /// <summary>
        /// The engine's screen is 800 by 600.
        /// </summary>
        public static void InitializeFlatRedBall(Game game, GraphicsDeviceManager graphics)
        {
            Game = game;
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            graphics.ApplyChanges();
            GraphicsOptions = new GraphicsOptions(graphics);
        }

        public static void Update(GameTime gameTime)
        {
            TimeManager.Update(gameTime);
            InputManager.Update();
            SpriteManager.Update(TimeManager.SecondDifference);
            TextManager.Update(TimeManager.SecondDifference);
        }

        public static void Draw()
        {
            GraphicsDevice.Clear(Color.Black);
        }

        public static T Load<T>(string assetName)
        {
            return Load<T>(assetName, "Global");
        }

        /// <summary>
        /// Each asset is made once and shared, whatever the content manager; names are matched
        /// without regard to case.
        /// </summary>
        public static T Load<T>(string assetName, string contentManagerName)
        {
            string key = typeof(T).Name + ":" + assetName;
            object asset;
            if (!mContent.TryGetValue(key, out asset))
            {
                asset = CreatePlaceholder(typeof(T), assetName);
                mContent[key] = asset;
            }
            return (T)asset;
        }

        static object CreatePlaceholder(Type type, string assetName)
        {
            if (type == typeof(Texture2D))
            {
                return new Texture2D(GraphicsDevice, 1, 1);
            }
            if (type == typeof(SoundEffect))
            {
                // 16-bit mono samples
                return new SoundEffect(new byte[(int)(SilenceSampleRate * SilenceSeconds) * 2], SilenceSampleRate, AudioChannels.Mono);
            }
            if (type == typeof(Song))
            {
                return Song.FromUri(assetName, new Uri(assetName + ".ogg", UriKind.Relative));
            }
            if (type == typeof(Effect))
            {
                return new BasicEffect(GraphicsDevice);
            }
            throw new NotSupportedException("No placeholder for content of type " + type.Name);
        }
    }

    public class GraphicsOptions
    {
        readonly GraphicsDeviceManager mGraphics;

        internal GraphicsOptions(GraphicsDeviceManager graphics)
        {
            mGraphics = graphics;
        }

        public int ResolutionWidth
        {
            get { return mGraphics.PreferredBackBufferWidth; }
        }

        public int ResolutionHeight
        {
            get { return mGraphics.PreferredBackBufferHeight; }
        }
    }

    public static class TimeManager
    {
        /// <summary>
        /// Seconds of game time since the start.
        /// </summary>
        public static double CurrentTime { get; private set; }

        /// <summary>
        /// Seconds between the last frame and this one.
        /// </summary>
        public static float SecondDifference { get; private set; }

        /// <summary>
        /// SecondDifference of the frame before.
        /// </summary>
        public static float LastSecondDifference { get; private set; }

        internal static void Update(GameTime gameTime)
        {
            LastSecondDifference = SecondDifference;
            SecondDifference = (float)gameTime.ElapsedGameTime.TotalSeconds;
            CurrentTime += SecondDifference;
        }
    }
}
