// Stand-in for Unity's Resources: the game's art is not here, so each path loads a placeholder of the asked type, the same one each time: blank, or holding what the host registers for its folder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Action<GameObject>> prefabBuilders = new Dictionary<string, Action<GameObject>>();

        /// <summary>
        /// Gives the placeholders of the prefabs under a folder the components that the game looks up on them
        /// (the host's part, as the prefabs are assets); a prefab already loaded keeps what it had.
        /// </summary>
        public static void RegisterPrefabs(string folder, Action<GameObject> build)
        {
            prefabBuilders[folder.TrimEnd('/') + "/"] = build;
        }

        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(Object)) type = typeof(GameObject);
            string key = type.FullName + ":" + path;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset != null) return asset;
            string assetName = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject))
            {
                GameObject prefab = new GameObject(assetName);
                prefab.isPrefab = true;
                foreach (KeyValuePair<string, Action<GameObject>> builder in prefabBuilders)
                {
                    if (path.StartsWith(builder.Key)) builder.Value(prefab);
                }
                asset = prefab;
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = new GameObject(assetName);
                prefab.isPrefab = true;
                asset = prefab.AddComponent(type);
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = assetName;
            }
            loaded[key] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return new[] { Load<T>(path) }; }

        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest { asset = Load(path), isDone = true, progress = 1f };
        }

        public static void UnloadUnusedAssets() { }
    }
}
