/*
 * Base for small settings files: subclasses turn their state to and from a string, and this class
 * reads it synchronously and writes it on a background thread. BeginSave counts requests with
 * Interlocked so that a single writer thread serves them all, and IsSaving reports that count.
 * BeginLoad runs sign-in and storage selection off the calling thread. It then hands the loaded
 * progress and options, or two nulls, to a callback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using System.Runtime.Serialization.Json;
using Microsoft.Xna.Framework.GamerServices;

namespace solitaire
{
    abstract class StorageHandler
    {
        string filename;
        StorageDevice storageDevice;
        /// <summary>
        /// Outstanding save requests; above zero while a writer thread is running or about to
        /// start.
        /// </summary>
        int savesNeeded;

        protected abstract string convertToString();
        protected abstract void initFromString(string s);

        protected StorageHandler(string filename, StorageDevice storageDevice)
        {
            this.filename = filename;
            this.storageDevice = storageDevice;
        }

        public void Load()
        {
            // An empty filename marks an instance with no storage, which never touches disk. A
            // missing file leaves the subclass defaults in place.
            if (filename == "")
                return;
            try {
                using (StorageContainer container = storageDevice.OpenContainer("Pegzo")) {
                    string filepath = Path.Combine(container.Path, filename);

                    if (File.Exists(filepath)) {
                        using (StreamReader reader = File.OpenText(filepath)) {
                            initFromString(reader.ReadToEnd());
                        }
                    }
                }
            } catch (GamerPrivilegeException) {}
        }

        public void BeginSave()
        {
            if (filename == "")
                return;
            // Only the request that raises the count from 0 to 1 starts a thread, which writes and
            // decrements until the count is 0. For example, two requests during the first write
            // raise it to 3 and give two more writes. Each write uses the state at that moment,
            // and a failed write still counts as served.
            int currentSaveRequest = Interlocked.Increment(ref savesNeeded);
            if (currentSaveRequest == 1)
                new Thread(
                    delegate() {
                        do {
                            try {
                                using (StorageContainer container = storageDevice.OpenContainer("Pegzo")) {
                                    string filepath = Path.Combine(container.Path, filename);
                                    using (StreamWriter writer = File.CreateText(filepath)) {
                                        writer.Write(convertToString());
                                    }
                                }
                            } catch (GamerPrivilegeException) {
                            } catch (InvalidOperationException) {
                            }
                        } while (Interlocked.Decrement(ref savesNeeded) > 0);
                    }
                    ).Start();
        }

        public bool IsConnected
        {
            get {
                // A handler with no device counts as connected.
                return (storageDevice == null || storageDevice.IsConnected);
            }
        }

        public bool IsSaving
        {
            get {
                return savesNeeded > 0;
            }
        }

        public static void BeginLoad(PlayerIndex player, LayoutLibrary layouts, Action<PlayerProgress,PlayerOptions> completionFunc)
        {
            new Thread(
                delegate() {
                    // On a worker thread, polls every 16 ms while the system guide is visible and
                    // shows sign-in if the player isn't signed in. It then asks for a storage
                    // device. The callback runs on that worker thread and gets nulls if sign-in or
                    // device choice didn't happen.
                    int ms = 16;
                    while (Guide.IsVisible) Thread.Sleep(ms);

                    if (!playerIsSignedIn(player)) {
                        Guide.ShowSignIn(1, false);
                        Thread.Sleep(ms);
                        while (Guide.IsVisible) Thread.Sleep(ms);
                    }

                    if (!playerIsSignedIn(player)) {
                        completionFunc(null, null);
                        return;
                    }

                    IAsyncResult async = Guide.BeginShowStorageDeviceSelector(player, null, null);
                    while (!async.IsCompleted) Thread.Sleep(ms);
                    StorageDevice storageDevice = Guide.EndShowStorageDeviceSelector(async);

                    if (storageDevice == null) {
                        completionFunc(null, null);
                        return;
                    }

                    PlayerProgress progress = new PlayerProgress(player, layouts, storageDevice);
                    // The options constructor loads its file here, on the worker thread, before
                    // the callback sees it.
                    PlayerOptions options = new PlayerOptions(storageDevice);
                    while (Guide.IsVisible) Thread.Sleep(ms);

                    completionFunc(progress, options);
                }
                ).Start();
        }

        static bool playerIsSignedIn(PlayerIndex playerIndex)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (gamer.PlayerIndex == playerIndex)
                    return true;
            return false;
        }
    }
}
