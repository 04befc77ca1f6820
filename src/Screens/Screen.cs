using System;
using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Math;

namespace PrismaticXNA.Screens
{
    /// <summary>
    /// Base of every screen. ScreenManager runs the current screen once a frame; a screen can also
    /// run popups, screens shown over it that end by setting IsActivityFinished.
    /// </summary>
    public class Screen
    {
        protected SpriteList mSprites = new SpriteList();
        protected PositionedObjectList<Text> mTexts = new PositionedObjectList<Text>();
        protected List<Screen> mPopups = new List<Screen>();

        private string mContentManagerName;
        private bool mActivityStarted;

        /// <param name="name">The screen's name; nothing here reads it.</param>
        public Screen(string contentManagerName, string name)
        {
            mContentManagerName = contentManagerName;
        }

        public string ContentManagerName
        {
            get { return mContentManagerName; }
        }

        public bool IsActivityFinished { get; set; }

        /// <summary>
        /// Full type name of the screen that follows this one.
        /// </summary>
        public string NextScreen { get; set; }

        /// <summary>
        /// Runs the popups, and destroys those that have finished.
        /// </summary>
        public virtual void Activity(bool firstTimeCalled)
        {
            foreach (Screen popup in mPopups.ToArray())
            {
                popup.RunActivity();
                if (popup.IsActivityFinished)
                {
                    popup.Destroy();
                    mPopups.Remove(popup);
                }
            }
        }

        public virtual void Destroy()
        {
            SpriteManager.RemoveSpriteList(mSprites);
            TextManager.RemoveText(mTexts);
            foreach (Screen popup in mPopups)
            {
                popup.Destroy();
            }
            mPopups.Clear();
        }

        /// <summary>
        /// Opens the screen named by its full type name as a popup over this one. The popups
        /// here put their sprites on a layer of their own, so useNewLayer asks for nothing more.
        /// </summary>
        public Screen LoadPopup(string popupToLoad, bool useNewLayer)
        {
            Screen popup = ScreenManager.CreateScreen(popupToLoad);
            mPopups.Add(popup);
            return popup;
        }

        /// <summary>
        /// Calls Activity, with firstTimeCalled true the first time only.
        /// </summary>
        internal void RunActivity()
        {
            Activity(!mActivityStarted);
            mActivityStarted = true;
        }
    }
}
