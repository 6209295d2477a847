// Stand-in for the Unity engine's AssetBundle and AssetBundleRequest. A bundle is a file or a folder on disk:
// - a folder holds its assets as files ("<name>.<ext>");
// - a file lists its assets, one "<name>.<ext>" a line ('#' starts a comment); an empty file holds one prefab named
//   after the file.
// The extension gives the asset type: none or .prefab = GameObject (EngineHost.FindPrefab(name)), .mat = Material,
// .png/.jpg = Texture2D, .ttf/.otf/.fontsettings = Font, .anim = AnimationClip, .shader = Shader, anything else = TextAsset
// (its bytes when the bundle is a folder). An asset asked for by name and type that the bundle lacks is a blank
// placeholder of that type, the way missing art is; Contains tells whether the bundle lists it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        string m_Folder;
        readonly List<string> m_Entries = new List<string>();
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        public AssetBundle() { }

        public static AssetBundle CreateFromFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileNameWithoutExtension(path.TrimEnd('/'));
            if (Directory.Exists(path))
            {
                bundle.m_Folder = path;
                foreach (string file in Directory.GetFiles(path))
                    bundle.m_Entries.Add(Path.GetFileName(file));
                bundle.m_Entries.Sort(StringComparer.Ordinal);
            }
            else if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string entry = line.Trim();
                    if (entry.Length > 0 && !entry.StartsWith("#")) bundle.m_Entries.Add(entry);
                }
                if (bundle.m_Entries.Count == 0) bundle.m_Entries.Add(bundle.name);
            }
            else
            {
                Debug.LogError("AssetBundle: no file " + path);
                return null;
            }
            return bundle;
        }

        static string EntryName(string entry)
        {
            string ext = Path.GetExtension(entry);
            return ext.Length > 0 && ext.Length <= 13 && ext.IndexOf(' ') < 0 ? entry.Substring(0, entry.Length - ext.Length) : entry;
        }

        static Type EntryType(string entry)
        {
            string ext = entry == EntryName(entry) ? "" : Path.GetExtension(entry).ToLowerInvariant();
            switch (ext)
            {
                case "":
                case ".prefab": return typeof(GameObject);
                case ".mat": return typeof(Material);
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".tga": return typeof(Texture2D);
                case ".ttf":
                case ".otf":
                case ".fontsettings": return typeof(Font);
                case ".anim": return typeof(AnimationClip);
                case ".shader": return typeof(Shader);
                default: return typeof(TextAsset);
            }
        }

        string FindEntry(string assetName)
        {
            if (assetName == null) return null;
            foreach (string e in m_Entries)
                if (string.Equals(EntryName(e), assetName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(e, assetName, StringComparison.OrdinalIgnoreCase))
                    return e;
            return null;
        }

        public bool Contains(string name) { return FindEntry(name) != null; }

        // A blank (or, with content, filled) asset of a given type; GameObjects come from EngineHost.FindPrefab.
        internal static Object MakeAsset(Type type, string assetName, byte[] content)
        {
            if (type == typeof(GameObject)) return EngineHost.FindPrefab(assetName);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = EngineHost.FindPrefab(assetName);
                return prefab != null ? prefab.GetComponent(type) : null;
            }
            Object made;
            if (type == typeof(TextAsset)) made = new TextAsset(assetName, content);
            else if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D tex = new Texture2D(2, 2);
                if (content != null) tex.LoadImage(content);
                made = tex;
            }
            else if (type == typeof(Material)) made = new Material(Shader.Find("Standard"));
            else if (type == typeof(Shader)) return Shader.Find(assetName);
            else if (type == typeof(Object)) return null;
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                made = (Object)Activator.CreateInstance(type);
            else return null;
            made.name = assetName;
            return made;
        }

        Object Load(string assetName, Type type)
        {
            string entry = FindEntry(assetName);
            string realName = entry != null ? EntryName(entry) : assetName;
            if (type == null || type == typeof(Object))
                type = entry != null ? EntryType(entry) : typeof(GameObject);
            string key = type.FullName + ":" + realName.ToLowerInvariant();
            Object found;
            if (m_Loaded.TryGetValue(key, out found) && found != null) return found;
            byte[] content = null;
            if (m_Folder != null && entry != null && type != typeof(GameObject))
            {
                string file = Path.Combine(m_Folder, entry);
                if (File.Exists(file)) content = File.ReadAllBytes(file);
            }
            Object made = MakeAsset(type, realName, content);
            if (made != null) m_Loaded[key] = made;
            return made;
        }

        public Object LoadAsset(string name) { return Load(name, null); }
        public Object LoadAsset(string name, Type type) { return Load(name, type); }
        public T LoadAsset<T>(string name) where T : Object { return Load(name, typeof(T)) as T; }

        public Object[] LoadAllAssets()
        {
            List<Object> all = new List<Object>();
            foreach (string e in m_Entries)
            {
                Object o = Load(EntryName(e), EntryType(e));
                if (o != null) all.Add(o);
            }
            return all.ToArray();
        }

        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(LoadAllAssets()); }

        // Assets already taken stay usable either way; prefabs belong to the host and are never destroyed here.
        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Loaded.Clear();
        }
    }

    // Completes at once: the assets are there when the request is made.
    public sealed class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] m_Assets;

        internal AssetBundleRequest(Object[] assets)
        {
            m_Assets = assets ?? new Object[0];
            m_isDone = true;
        }

        public Object[] allAssets { get { return (Object[])m_Assets.Clone(); } }
    }
}
