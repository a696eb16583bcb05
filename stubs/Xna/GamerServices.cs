// Stand-in for XNA Framework 3.1: gamer services, with no online service behind them. Signing in signs in
// a local profile; the game stays a trial unless a test's own call says otherwise; the marketplace sells
// nothing; the guide is never on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception
    {
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }

        internal SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        internal readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in (SignedInGamer[])gamers.Clone()) {
                if (gamer != null)
                    yield return gamer;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; private set; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        /// <summary> Signs the player's profile out, as a player would from the guide. </summary>
        internal static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = SignedInGamers[playerIndex];
            if (gamer != null) {
                SignedInGamers.gamers[(int)playerIndex] = null;
                if (SignedOut != null)
                    SignedOut(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public static class Guide
    {
        public static bool IsVisible { get { return false; } }

        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary> Signs the local profile in as the first player without one. </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            SignedInGamer[] gamers = Gamer.SignedInGamers.gamers;
            int free = Array.IndexOf(gamers, null);
            if (free >= 0)
                gamers[free] = new SignedInGamer((PlayerIndex)free);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Task.FromResult(new StorageDevice(player));
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
