// Stand-in for the Unity engine's Resources: text assets are the files under EngineHost.ResourcesPath
// ("<path>.txt", .json, .bytes, .xml, .csv or the exact name); a GameObject is the prefab EngineHost.FindPrefab gives for
// the path; other asset types are blank placeholders named after the path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Resolves paths against files under EngineHost.ResourcesPath and prefabs from
    /// EngineHost.FindPrefab, not a packed asset database.
    /// </summary>
    public sealed class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        static string FindFile(string path, string[] extensions)
        {
            string root = EngineHost.ResourcesPath;
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(path)) return null;
            string basePath = Path.Combine(root, path);
            foreach (string ext in extensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            return File.Exists(basePath) ? basePath : null;
        }

        static string ShortName(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        static TextAsset LoadText(string path)
        {
            string file = FindFile(path, textExtensions);
            return file == null ? null : new TextAsset(ShortName(path), File.ReadAllBytes(file));
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            if (type == typeof(Object))
            {
                TextAsset text = LoadText(path);
                if (text != null) return text;
                return EngineHost.FindPrefab(path);
            }
            if (type == typeof(TextAsset))
                return LoadText(path);
            if (type == typeof(GameObject))
                return EngineHost.FindPrefab(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = EngineHost.FindPrefab(path);
                return prefab != null ? prefab.GetComponent(type) : null;
            }
            // Unlike Unity, which returns null when nothing exists at the path, this gives a blank
            // asset for most asked types even with no file behind it.
            return Placeholder(path, type);
        }

        // The same blank asset each time one path and type are asked for, as Unity gives the same object.
        static Object Placeholder(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            lock (placeholders)
            {
                Object found;
                if (placeholders.TryGetValue(key, out found) && found != null) return found;
                Object made = AssetBundle.MakeAsset(type, ShortName(path), null);
                if (made != null) placeholders[key] = made;
                return made;
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Already done and frees nothing, unlike Unity, where the operation spans frames and
            // unloads unreferenced assets.
            AsyncOperation op = new AsyncOperation();
            op.m_isDone = true;
            return op;
        }

        public static void UnloadAsset(Object assetToUnload) { }
    }
}
