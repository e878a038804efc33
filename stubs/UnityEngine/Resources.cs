// Stand-in for Unity's Resources: the game's art is not here, so each path loads a blank placeholder of the asked type, the same one each time.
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

        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(Object)) type = typeof(GameObject);
            string key = type.FullName + ":" + path;
            Object asset;
            if (loaded.TryGetValue(key, out asset)) return asset;
            string assetName = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject))
            {
                GameObject prefab = new GameObject(assetName);
                prefab.isPrefab = true;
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
