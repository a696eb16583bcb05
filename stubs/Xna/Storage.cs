// Stand-in for XNA Framework 3.1: storage. A device is the folder SavedGames under the user's local
// application data (XDG_DATA_HOME on Linux); it is connected while that folder exists. A container is
// the folder <title>/<player> inside it.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer : IDisposable
    {
        public string Path { get; private set; }

        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public void Dispose()
        {
        }
    }

    public class StorageDevice
    {
        readonly string root;
        readonly PlayerIndex player;

        internal StorageDevice(PlayerIndex player)
        {
            this.player = player;
            root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SavedGames");
            Directory.CreateDirectory(root);
        }

        public bool IsConnected
        {
            get { return Directory.Exists(root); }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (!IsConnected)
                throw new InvalidOperationException("The storage device is not connected.");
            return new StorageContainer(System.IO.Path.Combine(root, titleName, player.ToString()));
        }
    }
}
