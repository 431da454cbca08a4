/*
 * Stand-in for Microsoft.Xna.Framework.GamerServices, the Xbox 360 system services: sign-in, the
 * guide, the marketplace and the on-screen keyboard. There is no Xbox LIVE here, so nobody signs
 * in, the marketplace sells nothing and the game always runs as the trial. The on-screen keyboard
 * reads one line from standard input.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // No licence can be bought here, so this stays the trial.
        private static bool isTrialMode = true;
        private static volatile bool isVisible;

        public static bool IsTrialMode { get { return isTrialMode; } }

        public static bool IsVisible { get { return isVisible; } }

        /// <summary>There is no LIVE service: nobody is signed in.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>There is no marketplace: nothing is bought.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Asks for one line on standard input as it is when the keyboard opens; an empty line keeps
        /// the default text and the end of input cancels (null).
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            isVisible = true;
            Console.WriteLine(title + " - " + description + " [" + defaultText + "]:");
            TextReader input = Console.In;
            Task<string> task = new Task<string>(s =>
            {
                string line = input.ReadLine();
                return line == null ? null : (line.Length == 0 ? defaultText : line);
            }, state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            task.Start();
            return task;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            string text = ((Task<string>)result).Result;
            isVisible = false;
            return text;
        }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; private set; }
        public bool AllowPurchaseContent { get; private set; }
    }

    /// <summary>
    /// A gamer signed in on this console. The stand-in has no sign-in service, so it never makes one
    /// and never raises SignedIn or SignedOut.
    /// </summary>
    public class SignedInGamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        private SignedInGamer()
        {
            Privileges = new GamerPrivileges();
        }

        public string Gamertag { get; private set; }
        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>The component that pumps the gamer services; here there is nothing to pump.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}
