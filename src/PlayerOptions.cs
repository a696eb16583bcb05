/*
 * Stores the two volume levels as a two-line text file through StorageHandler; the parameterless
 * form never loads or saves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Runtime.Serialization.Json;
using Microsoft.Xna.Framework.GamerServices;

namespace solitaire
{
    class PlayerOptions : StorageHandler
    {
        public int[] VolumesDb = new int[2];

        public PlayerOptions() : base("", null) {}

        public PlayerOptions(StorageDevice storageDevice) : base("options.txt", storageDevice) 
        {
            Load();
        }

        protected override void initFromString(string s)
        {
            // Split() with no separator splits on any whitespace, so "-6\n-3\n" yields -6 and -3;
            // int.Parse throws on text that isn't a number.
            string[] args = s.Split();
            VolumesDb[0] = int.Parse(args[0]);
            VolumesDb[1] = int.Parse(args[1]);
        }

        protected override string convertToString()
        {
            return string.Format("{0}\n{1}\n", VolumesDb[0], VolumesDb[1]);
        }
    }
}
