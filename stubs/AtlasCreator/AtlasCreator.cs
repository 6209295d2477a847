// Stand-in for the runtime texture atlas packer (the Unity-wiki style AtlasCreator, global namespace): textures are
// copied into 1024x1024 sheets row by row (a shelf packer), keyed by texture name with their UV rectangle; a
// texture larger than a sheet gets a sheet of its own size.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AtlasCreator
{
    public const int AtlasSize = 1024;

    public class AtlasNode
    {
        internal readonly HashSet<string> names = new HashSet<string>();

        public bool Contains(string name) { return names.Contains(name); }
    }

    public class AtlasDescriptor
    {
        public Rect uvRect;
        public int width;
        public int height;
    }

    public class Atlas
    {
        public AtlasNode root = new AtlasNode();
        public Texture2D texture;
        public Dictionary<string, AtlasDescriptor> uvRects = new Dictionary<string, AtlasDescriptor>();
        internal int shelfX, shelfY, shelfHeight;

        internal Atlas(string name, int width, int height)
        {
            texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            texture.name = name;
        }

        internal bool Insert(Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            int W = texture.width, H = texture.height;
            if (shelfX + w > W) { shelfY += shelfHeight; shelfX = 0; shelfHeight = 0; }
            if (w > W || shelfY + h > H) return false;
            texture.SetPixels(shelfX, shelfY, w, h, tex.GetPixels());
            uvRects[tex.name] = new AtlasDescriptor
            {
                uvRect = new Rect((float)shelfX / W, (float)shelfY / H, (float)w / W, (float)h / H),
                width = w,
                height = h
            };
            root.names.Add(tex.name);
            shelfX += w;
            shelfHeight = Math.Max(shelfHeight, h);
            return true;
        }
    }

    public static Atlas[] CreateAtlas(string name, Texture2D[] textures, Atlas startWith = null)
    {
        var used = new List<Atlas>();
        Atlas current = startWith;
        foreach (Texture2D tex in textures)
        {
            if (tex == null) continue;
            if (current == null || !current.Insert(tex))
            {
                current = new Atlas(name, Math.Max(AtlasSize, tex.width), Math.Max(AtlasSize, tex.height));
                current.Insert(tex);
            }
            if (!used.Contains(current)) used.Add(current);
        }
        foreach (Atlas a in used) a.texture.Apply();
        return used.ToArray();
    }

    // a debug aid that writes the sheet to a file in the original; nothing is written here
    public static void SaveAtlas(Atlas atlas, string name) { }
}
