// Stand-in for the Unity engine (AssetBundle, AssetBundleManifest): a bundle file is the
// stand-in's own plain format, JSON naming each asset with its type and serialized fields:
// {"assets": [{"name": "...", "type": "ClassName", "fields": {...}}]}. Assets are built as
// Resources builds a prefab file. Unloading a bundle makes it equal null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<JObject> entries;
        private readonly Dictionary<JObject, Object> built = new Dictionary<JObject, Object>();

        private AssetBundle(byte[] bytes)
        {
            var json = JObject.Parse(Encoding.UTF8.GetString(bytes).TrimEnd('\0'));
            entries = ((JArray)json["assets"] ?? new JArray()).Cast<JObject>().ToList();
        }

        /// <summary>
        /// A missing path gives null with no log here, unlike Unity, which also returns null but
        /// logs an error.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;

        /// <summary>
        /// The load finishes before the request is built, so its isDone is true at once, unlike
        /// Unity, where the bundle loads in the background and the request completes later.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                return new AssetBundle(binary);
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is InvalidCastException)
            {
                Debug.LogError("Failed to read data for the AssetBundle.");
                return null;
            }
        }

        private Object Build(JObject entry)
        {
            if (!built.TryGetValue(entry, out var asset))
            {
                asset = Serializer.Build(Serializer.FindType((string)entry["type"]), (JObject)entry["fields"] ?? new JObject(), (string)entry["name"]);
                built[entry] = asset;
            }
            return asset;
        }

        private IEnumerable<Object> Matching(string name, Type type) =>
            entries.Where(e => name == null || string.Equals((string)e["name"], name, StringComparison.OrdinalIgnoreCase))
                .Where(e => type.IsAssignableFrom(Serializer.FindType((string)e["type"])))
                .Select(Build);

        public T LoadAsset<T>(string name) where T : Object => (T)Matching(name, typeof(T)).FirstOrDefault();

        public T[] LoadAllAssets<T>() where T : Object => Matching(null, typeof(T)).Cast<T>().ToArray();

        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest { allAssets = Matching(name, type).ToArray() };

        /// <summary>
        /// Returns only the assets that match the name and type and never their sub-assets, unlike
        /// Unity, which includes the sub-assets.
        /// </summary>
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));

        /// <summary>The bundle becomes null; with unloadAllLoadedObjects its built assets too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in built.Values) asset.isDestroyed = true;
            }
            isDestroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; internal set; } = new Object[0];

        public Object asset => allAssets.FirstOrDefault();
    }

    /// <summary>Each bundle's name and the bundles it depends on.</summary>
    public class AssetBundleManifest : Object
    {
        [Serializable]
        public class Bundle
        {
            public string name;
            public string[] dependencies = new string[0];
        }

        [SerializeField] private List<Bundle> bundles = new List<Bundle>();

        public string[] GetAllDependencies(string assetBundleName) =>
            bundles.FirstOrDefault(b => b.name == assetBundleName)?.dependencies ?? new string[0];
    }
}
