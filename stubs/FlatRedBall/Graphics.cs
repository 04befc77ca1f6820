// Stand-in for the FlatRedBall engine (not available here): layers, texts, bitmap fonts and the
// drawing enums. Nothing is drawn, so a text keeps its string and settings only.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall.Math;

namespace FlatRedBall.Graphics
{
    /// <summary>
    /// Keeps text state for the screens: TextManager holds every added text, and its once-a-frame
    /// Update moves each text by its velocity and drag and shifts its alpha by AlphaRate. A text
    /// sits on at most one layer, so adding it to another takes it off the first, and removing it
    /// from the manager also takes it off its layer.
    /// </summary>
    public enum ColorOperation { Add, Color, ColorOnlyAdd, ColorTextureAlpha, Modulate, Subtract }

    public enum BlendOperation { Regular, Add }

    public enum HorizontalAlignment { Left, Center, Right }

    public enum VerticalAlignment { Top, Center, Bottom }

    public interface IDrawableBatch
    {
        bool UpdateEveryFrame { get; }
        void Draw(Camera camera);
        void Update();
        void Destroy();
    }

    public class Layer
    {
        internal readonly List<Sprite> mSprites = new List<Sprite>();
        internal readonly List<Text> mTexts = new List<Text>();
        internal readonly List<IDrawableBatch> mDrawableBatches = new List<IDrawableBatch>();
    }

    public class BitmapFont
    {
        /// <summary>
        /// The font files are missing, so every font has this placeholder line height.
        /// </summary>
        const int PlaceholderLineHeight = 32;

        public Texture2D Texture { get; }
        public int LineHeightInPixels { get; } = PlaceholderLineHeight;

        public BitmapFont(string textureFile, string fontFile, string contentManagerName)
        {
            Texture = FlatRedBallServices.Load<Texture2D>(textureFile, contentManagerName);
        }
    }

    public class Text : PositionedObject
    {
        float mAlpha = 1;

        internal Layer mLayer;

        public string DisplayText { get; set; }
        public BitmapFont Font { get; set; }
        public float Scale { get; set; }
        public float Spacing { get; set; }
        public float NewLineDistance { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ColorOperation ColorOperation { get; set; }
        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Stays within 0 and 1.
        /// </summary>
        public float Alpha
        {
            get { return mAlpha; }
            set { mAlpha = System.Math.Clamp(value, 0, 1); }
        }

        public float AlphaRate { get; set; }

        /// <summary>
        /// Wrapping needs glyph widths, which the missing font files hold; the text stays one
        /// line.
        /// </summary>
        public void InsertNewLines(float maxWidth)
        {
        }

        internal void Update(float seconds)
        {
            UpdatePosition(seconds);
            Alpha += AlphaRate * seconds;
        }
    }

    public static class TextManager
    {
        static readonly List<Text> mTexts = new List<Text>();

        public static Text AddText(string displayText, BitmapFont font)
        {
            Text text = new Text();
            text.DisplayText = displayText;
            text.Font = font;
            mTexts.Add(text);
            return text;
        }

        public static void AddToLayer(Text text, Layer layer)
        {
            if (text.mLayer != null)
            {
                text.mLayer.mTexts.Remove(text);
            }
            text.mLayer = layer;
            layer.mTexts.Add(text);
        }

        /// <summary>
        /// Removing a text that is already gone does nothing.
        /// </summary>
        public static void RemoveText(Text text)
        {
            if (text == null || !mTexts.Remove(text))
            {
                return;
            }
            if (text.mLayer != null)
            {
                text.mLayer.mTexts.Remove(text);
                text.mLayer = null;
            }
        }

        public static void RemoveText(IList<Text> texts)
        {
            foreach (Text text in texts)
            {
                RemoveText(text);
            }
        }

        internal static void Update(float seconds)
        {
            foreach (Text text in mTexts)
            {
                text.Update(seconds);
            }
        }
    }
}
