// Stand-in for Microsoft.Xna.Framework.GamerServices, the Xbox LIVE sign-in, Guide and
// marketplace services (not rebuilt). Sign-in signs in one local profile named after the OS
// user; the game is always an unpaid trial unless a test's own call sets SimulateTrialMode; the
// marketplace always refuses; message boxes are written to the console and answered with their
// default button (or the one a test sets); the storage device selector answers at once.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message) { }
    }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;

        internal SignedInGamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            SignedIn?.Invoke(null, new SignedInEventArgs(gamer));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; }

        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] mGamers = new SignedInGamer[4];

        /// <summary>
        /// Null where nobody is signed in.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return mGamers[(int)index]; }
            internal set { mGamers[(int)index] = value; }
        }
    }

    public static class GamerServicesDispatcher
    {
        public static IntPtr WindowHandle { get; set; }

        public static void Initialize(IServiceProvider serviceProvider)
        {
        }

        public static void Update()
        {
        }
    }

    public static class Guide
    {
        /// <summary>
        /// Only a test's own call may change this.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        /// <summary>
        /// The button every message box answers with; null gives each box's default button.
        /// Only a test's own call may change this.
        /// </summary>
        public static int? MessageBoxAnswer { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// The stand-in shows nothing, so the Guide is never in the way.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs in the local profile on the first controller.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
            {
                SignedInGamer gamer = new SignedInGamer(Environment.UserName);
                Gamer.SignedInGamers[PlayerIndex.One] = gamer;
                SignedInGamer.RaiseSignedIn(gamer);
            }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException("The marketplace is not available.");
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return Complete(MessageBoxAnswer ?? focusButton, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).Value;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Value;
        }

        static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(value, state);
            callback?.Invoke(result);
            return result;
        }

        class GuideResult : IAsyncResult
        {
            public readonly object Value;

            public GuideResult(object value, object state)
            {
                Value = value;
                AsyncState = state;
            }

            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
