// Stand-in for the Unity engine (Resources and the art and sound asset classes): an object is built
// from <ResourcesFolder>/<path>.json, its serialized fields (see Serializer.Build), as the class
// its "$type" names, else the class named like the file when that fits the type asked for; art and
// sound load as blank placeholders named after their path. Not Unity's source.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>The folder of prefab files; Resources next to the program unless the host sets it.</summary>
        public static string ResourcesFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            var key = type.FullName + ":" + path;
            if (loaded.TryGetValue(key, out var cached) && cached != null) return cached;
            var assetName = path.Substring(path.LastIndexOf('/') + 1);
            Object built = null;
            if (IsArt(type))
            {
                built = (Object)Activator.CreateInstance(type, true);
                built.name = path;
            }
            else
            {
                var file = Path.Combine(ResourcesFolder, path + ".json");
                if (!File.Exists(file)) return null;
                var json = JObject.Parse(File.ReadAllText(file));
                var named = Serializer.FindType(json.TryGetValue("$type", out var typeName) ? (string)typeName : assetName);
                var actual = named != null && type.IsAssignableFrom(named) ? named : type;
                built = Serializer.Build(actual, json, assetName);
            }
            loaded[key] = built;
            return built;
        }

        /// <summary>Unity's built-in assets: blank placeholders named after their path.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { loaded = Load(path, type) };

        /// <summary>Every asset of the type at the path: a sprite sheet's one placeholder sprite.</summary>
        public static Object[] LoadAll(string path, Type type)
        {
            var found = Load(path, type);
            return found == null ? new Object[0] : new[] { found };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        internal static void ClearCache() => loaded.Clear();

        private static bool IsArt(Type type) =>
            typeof(AudioClip).IsAssignableFrom(type) || typeof(Sprite).IsAssignableFrom(type) || typeof(Texture).IsAssignableFrom(type)
            || typeof(Material).IsAssignableFrom(type) || typeof(RuntimeAnimatorController).IsAssignableFrom(type)
            || typeof(AnimationClip).IsAssignableFrom(type);
    }
}
