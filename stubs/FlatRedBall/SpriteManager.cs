// Stand-in for the FlatRedBall engine (not available here): holds the sprites, layers and
// drawable batches, and updates them once a frame. Nothing is drawn.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall.Graphics;
using FlatRedBall.Graphics.Animation;

namespace FlatRedBall
{
    public static class SpriteManager
    {
        static readonly List<Sprite> mSprites = new List<Sprite>();
        static readonly List<IDrawableBatch> mDrawableBatches = new List<IDrawableBatch>();

        public static Camera Camera { get; } = new Camera();

        /// <summary>
        /// Drawn above every layer that AddLayer makes.
        /// </summary>
        public static Layer TopLayer { get; } = new Layer();

        public static Sprite AddSprite(string textureFilename)
        {
            return AddSprite(textureFilename, "Global");
        }

        public static Sprite AddSprite(string textureFilename, string contentManagerName)
        {
            return AddSprite(FlatRedBallServices.Load<Texture2D>(textureFilename, contentManagerName));
        }

        public static Sprite AddSprite(string textureFilename, string contentManagerName, Layer layerToAddTo)
        {
            return AddSprite(FlatRedBallServices.Load<Texture2D>(textureFilename, contentManagerName), layerToAddTo);
        }

        public static Sprite AddSprite(Texture2D texture)
        {
            Sprite sprite = new Sprite();
            sprite.Texture = texture;
            mSprites.Add(sprite);
            return sprite;
        }

        public static Sprite AddSprite(Texture2D texture, Layer layerToAddTo)
        {
            Sprite sprite = AddSprite(texture);
            AddToLayer(sprite, layerToAddTo);
            return sprite;
        }

        public static Sprite AddSprite(AnimationChain animationChain)
        {
            Sprite sprite = AddSprite((Texture2D)null);
            sprite.SetAnimationChain(animationChain);
            return sprite;
        }

        public static Sprite AddParticleSprite(Texture2D texture)
        {
            return AddSprite(texture);
        }

        public static void AddToLayer(Sprite sprite, Layer layer)
        {
            if (sprite.mLayer != null)
            {
                sprite.mLayer.mSprites.Remove(sprite);
            }
            sprite.mLayer = layer;
            layer.mSprites.Add(sprite);
        }

        public static void AddDrawableBatch(IDrawableBatch drawableBatch)
        {
            mDrawableBatches.Add(drawableBatch);
        }

        public static void AddToLayer(IDrawableBatch drawableBatch, Layer layer)
        {
            layer.mDrawableBatches.Add(drawableBatch);
        }

        /// <summary>
        /// Removing a sprite that is already gone does nothing.
        /// </summary>
        public static void RemoveSprite(Sprite sprite)
        {
            if (sprite == null || !mSprites.Remove(sprite))
            {
                return;
            }
            if (sprite.mLayer != null)
            {
                sprite.mLayer.mSprites.Remove(sprite);
                sprite.mLayer = null;
            }
        }

        public static void RemoveSpriteList(IList<Sprite> sprites)
        {
            foreach (Sprite sprite in sprites)
            {
                RemoveSprite(sprite);
            }
        }

        /// <summary>
        /// The new layer is kept in no list here, unlike FlatRedBall, where AddLayer adds it to the
        /// SpriteManager's layers and RemoveLayer takes it out again; in this stub RemoveLayer only
        /// empties the layer.
        /// </summary>
        public static Layer AddLayer()
        {
            return new Layer();
        }

        /// <summary>
        /// Removes the layer's sprites, texts and drawable batches along with it.
        /// </summary>
        public static void RemoveLayer(Layer layer)
        {
            RemoveSpriteList(layer.mSprites.ToArray());
            TextManager.RemoveText(layer.mTexts.ToArray());
            foreach (IDrawableBatch drawableBatch in layer.mDrawableBatches)
            {
                mDrawableBatches.Remove(drawableBatch);
                drawableBatch.Destroy();
            }
            layer.mDrawableBatches.Clear();
        }

        internal static void Update(float seconds)
        {
            foreach (Sprite sprite in mSprites)
            {
                sprite.Update(seconds);
            }
            foreach (IDrawableBatch drawableBatch in mDrawableBatches)
            {
                if (drawableBatch.UpdateEveryFrame)
                {
                    drawableBatch.Update();
                }
            }
        }
    }

    public class Camera : PositionedObject
    {
        public float OrthogonalWidth { get; set; }
        public float OrthogonalHeight { get; set; }

        /// <summary>
        /// One world unit per pixel; moving the corner to the origin centres the view on half the
        /// width and height.
        /// </summary>
        public void UsePixelCoordinates(bool moveCornerToOrigin, int desiredWidth, int desiredHeight)
        {
            OrthogonalWidth = desiredWidth;
            OrthogonalHeight = desiredHeight;
            if (moveCornerToOrigin)
            {
                X = desiredWidth / 2.0f;
                Y = desiredHeight / 2.0f;
            }
        }
    }
}
