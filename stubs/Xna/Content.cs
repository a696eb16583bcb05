// Stand-in for XNA Framework 3.1: content. An asset is the JSON file <program folder>/<RootDirectory>/<name>.json,
// read with Newtonsoft.Json (a value typed object names its type with $type) and kept by name.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message)
        {
        }
    }

    public class ContentManager
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
            TypeNameHandling = TypeNameHandling.Auto,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public string RootDirectory { get; set; }

        internal ContentManager()
        {
            RootDirectory = "";
        }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset)) {
                string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName.Replace('\\', '/') + ".json");
                if (!File.Exists(path))
                    throw new ContentLoadException("Content not found: " + path);
                asset = JsonConvert.DeserializeObject<T>(File.ReadAllText(path), settings);
                loaded.Add(assetName, asset);
            }
            return (T)asset;
        }
    }
}
