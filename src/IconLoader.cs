/*
 * Loads icon textures from asset bundles under Icons/<folder>, caching each opened bundle by
 * folder name, and hands them to UITexture components. Small icons are packed into shared atlases
 * through AtlasCreator and shown by pointing the UITexture at the atlas texture with a UV
 * rectangle, while illustration, dialogue and market images are kept whole in a dictionary.
 * LoadIcon picks the path by type; material ids end in a kind digit that selects plain loading or
 * MixIcons, which overlays piece or scroll textures onto a base icon before packing it. The loaded
 * list of type-plus-name keys keeps an icon from being added to an atlas twice.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class IconLoader : MonoSingletonWithCreate<IconLoader>
{
    /// <summary>
    /// Value names are joined with icon names to form cache and atlas keys, and GetProperFolderName
    /// maps them to bundle folders.
    /// </summary>
    public enum ICON
    {
        NONE,
        CHARACTER,
        CHARACTER2,
        SKILL,
        BUFF,
        MATERIAL,
        GUILD,
        GUILD_WAR,
        BUFFTEXT,
        REAL_MATERIAL,
        EQUIPMENT,
        ILLUST,
        DIALGUE,
        MARKET,
        LEGO,
        LEGO_WEAPON,
    }

    /// <summary>
    /// Opened bundles keyed by folder name; several icon types share the material folder and so one
    /// bundle.
    /// </summary>
    Dictionary<string, AssetBundle> m_dicIconBundle;

    /// <summary>
    /// Replaced on every AddTexToAtlas call to pass a single texture to the atlas builder.
    /// </summary>
    protected List<Texture2D> building;
    /// <summary>
    /// New icons are added against the last atlas in this list.
    /// </summary>
    protected List<AtlasCreator.Atlas> atlases;
    /// <summary>
    /// Keys (type name + icon name) of textures already added to an atlas.
    /// </summary>
    protected List<string> loaded;
    /// <summary>
    /// Whole textures for large-image types, keyed by type name + id.
    /// </summary>
    protected Dictionary<string, Texture2D> illusts;

    private void Awake()
    {
        // All collections are created here; the loading methods use them without null checks.
        InitializeSingleton(() => {
            m_dicIconBundle = new Dictionary<string, AssetBundle>();
            atlases = new List<AtlasCreator.Atlas>();
            loaded = new List<string>();
            illusts = new Dictionary<string, Texture2D>();
        });
    }

    [ContextMenu("Debug Atals Num")]
    public void DebugAtlasNum()
    {
        Debug.LogFormat("Total {0} atlas (1024x1024)", atlases.Count.ToString());
    }

    [ContextMenu("Save Atals Num")]
    public void SaveAtlas()
    {
        // Each atlas is saved under a numbered name: d_atlas_0, d_atlas_1 and so on.
        string debugName = "d_atlas_";
        int count = 0;
        atlases.ForEach(atlas =>
        {
            AtlasCreator.SaveAtlas(atlas, debugName + count.ToString());
            count++;
        });
    }

    /// <summary>
    /// A key already loaded returns before any change. Otherwise the texture is renamed to its key,
    /// e.g. MATERIAL and Piece give MATERIALPiece, so the atlas records it under the id
    /// SetUITexture and GetTexture look up. The last atlas, or null when none exists, goes to
    /// CreateAtlas, and each returned atlas not yet listed is appended.
    /// </summary>
    private void AddTexToAtlas(Texture2D tex, ICON iconType)
    {
        building = new List<Texture2D>();
        building.Add(tex);
        string itemName = iconType.ToString() + tex.name;
        if (PreLoaded(iconType, tex.name))
        {
            return;
        }
        tex.name = itemName;
        loaded.Add(itemName);

        AtlasCreator.Atlas[] newAtlases = AtlasCreator.CreateAtlas("icons", building.ToArray(),
            atlases == null || atlases.Count == 0 ? null : atlases[atlases.Count - 1]);

        foreach (AtlasCreator.Atlas newAtlas in newAtlases)
        {
            if (!atlases.Contains(newAtlas))
            {
                atlases.Add(newAtlas);
            }
        }
    }
    
    /// <summary>
    /// Finds the atlas whose root holds the key and points tex at that atlas texture with the
    /// icon's UV rectangle. ILLUST, DIALGUE, a null tex or a key in no atlas leave tex unchanged.
    /// </summary>
    private void SetUITexture(string name, ICON iconType, UITexture tex)
    {
        if(tex == null)
        {
            return;
        }

        string id = iconType.ToString() + name;
        switch (iconType)
        {
            case ICON.ILLUST:
            case ICON.DIALGUE:
                break;
            default:
                AtlasCreator.Atlas atlas = atlases.Find(atlas2 => atlas2.root.Contains(id));
                if (atlas != null)
                {
                    AtlasCreator.AtlasDescriptor des = atlas.uvRects[id];
                    tex.mainTexture = atlas.texture;
                    tex.uvRect = des.uvRect;
                }
                break;
        }
    }

    /// <summary>
    /// Copies the icon's pixels out of its atlas into a standalone ARGB32 texture that can be
    /// edited without touching the atlas. The normalized UV origin becomes pixel coordinates:
    /// uvRect.x 0.25 in a 1024-wide atlas starts at column 256. Returns null when no atlas holds
    /// the key.
    /// </summary>
    private Texture2D GetTexture(string name, ICON iconType)
    {
        string id = iconType + name;
        AtlasCreator.Atlas atlas = atlases.Find(atlas2 => atlas2.root.Contains(id));
        if (atlas != null)
        {
            AtlasCreator.AtlasDescriptor des = atlas.uvRects[id];
            Texture2D newTexture = new Texture2D(des.width, des.height, TextureFormat.ARGB32, false);
            newTexture.SetPixels(atlas.texture.GetPixels(Mathf.FloorToInt(des.uvRect.x * atlas.texture.width),
                                                Mathf.FloorToInt(des.uvRect.y * atlas.texture.height), des.width, des.height));
            newTexture.Apply();
            return newTexture;
        }
        else
        {
            return null;
        }
    }

    private bool PreLoaded(ICON iconType, string id)
    {
        // Uses the same type-name-plus-id key that AddTexToAtlas stores.
        return loaded.Contains(iconType.ToString() + id);
    }

    public void CleanupAllTextures()
    {

    }

    /// <summary>
    /// Destroys each texture immediately, then empties the dictionary.
    /// </summary>
    public void CleanupTextures(SortedDictionary<string, Texture> textures)
    {
        foreach (var item in textures)
        {
            DestroyImmediate(item.Value);
        }
        textures.Clear();
    }
    
    public bool IsLoadedIcon(ICON iconType, string iconId)
    {
        return true;
    }

    /// <summary>
    /// For MATERIAL the last character is the kind and the id minus its last two characters is the
    /// base id, so 1234_2 gives kind 2 and base 1234. Kind 0 loads the base directly; any other
    /// kind goes to MixIcons keyed by the full id. Ids shorter than two characters make Substring
    /// or Remove throw.
    /// </summary>
    public void LoadIcon(ICON iconType, string id, UITexture uiTex = null)
    {
        switch (iconType)
        {
            case ICON.MATERIAL:
                string kind = id.Substring(id.Length - 1, 1);
                string true_id = id.Remove(id.Length - 2);

                if (kind == "0")
                    StartCoroutine(Load(iconType, true_id, uiTex));
             
                else
                    StartCoroutine(MixIcons(id, true_id, kind, uiTex));
                break;

            case ICON.ILLUST:
            case ICON.DIALGUE:
            case ICON.MARKET:
                StartCoroutine(LoadLargerIcon(iconType, id, uiTex));
                break;

            default:
                StartCoroutine(Load(iconType, id, uiTex));
                break;
        }
    }
    
    IEnumerator Load(ICON type , string id , UITexture uiTex = null)
    {
        // REAL_MATERIAL is folded into MATERIAL so both share atlas keys and the material bundle.
        if (type == ICON.REAL_MATERIAL)
            type = ICON.MATERIAL;

        Texture2D toReturn = null;
        string fileName = GetProperFolderName(type);

        AssetBundle IconAssetBundle = new AssetBundle();
       
        // Already packed: only the UV region needs assigning.
        if (PreLoaded(type, id))
        {
            if ( uiTex != null)
            {
                SetUITexture(id, type, uiTex);
            }
            yield break;
        }

        // First use of this folder: a loader component is added to this object, the file's
        // existence is checked, the bundle is loaded and cached by folder, then the texture is
        // read from it.
        if (!m_dicIconBundle.ContainsKey(fileName))
        {
            AssetBundleLoader assetbundleLoader = gameObject.AddComponent<AssetBundleLoaderFromResources>();
            string filePath = string.Format("{0}/{1}", "Icons", fileName);
            //Load Icon with FilePath

            string fullfilePath = AssetBundleManager.GetAssetBundleLoadPath(filePath);
            if (File.Exists(fullfilePath))
            {
                assetbundleLoader.Load(filePath);
                IconAssetBundle = assetbundleLoader.assetBundle;
                m_dicIconBundle.Add(fileName, IconAssetBundle);

                // A missing asset ends the coroutine with nothing added.
                toReturn = IconAssetBundle.LoadAsset(id) as Texture2D;
                if (toReturn == null)
                {
                    yield break;
                }
                // Set to the bare id here; AddTexToAtlas then prefixes the type name.
                toReturn.name = id;

                AddTexToAtlas(toReturn, type);

                if (uiTex != null)
                {
                    SetUITexture(id, type, uiTex);
                }                
               
                yield break;
            }
            else
            {
                Debug.Log("Icon Load Fail");
                if (uiTex != null)
                {
                    SetUITexture(id, type, null);
                }                
                yield break;
            }
        }
        else if (m_dicIconBundle.ContainsKey(fileName))
        {
            m_dicIconBundle.TryGetValue(fileName, out IconAssetBundle);

            // When the cached bundle lacks the id, the coroutine ends with uiTex unchanged.
            if (IconAssetBundle.Contains(id))
            {
                toReturn = IconAssetBundle.LoadAsset<Texture2D>(id);
                toReturn.name = id;

                AddTexToAtlas(toReturn, type);

                if (uiTex != null)
                {
                    SetUITexture(id, type, uiTex);
                }

                yield break;
            }
        }

    }

    /// <summary>
    /// Same bundle flow as Load, but the texture is stored whole in illusts under type + id and
    /// assigned to uiTex directly, with no atlas. A missing bundle file clears uiTex.
    /// </summary>
    IEnumerator LoadLargerIcon(ICON type , string id , UITexture uiTex = null)
    {
        Texture2D toReturn = null;
        string fileName = GetProperFolderName(type);

        AssetBundle IconAssetBundle = new AssetBundle();

        if (illusts.ContainsKey(type.ToString() + id))
        {
            if (uiTex != null)
            {
                uiTex.mainTexture = illusts[type.ToString() + id];
            }
            yield break;
        }
        if (!m_dicIconBundle.ContainsKey(fileName))
        {
            AssetBundleLoader assetbundleLoader = gameObject.AddComponent <AssetBundleLoaderFromResources>();
            string filePath = string.Format("{0}/{1}", "Icons", fileName);
            //Load Icon with FilePath         

            string fullfilePath = AssetBundleManager.GetAssetBundleLoadPath(filePath);
            if (File.Exists(fullfilePath))
            {
                assetbundleLoader.Load(filePath);
                IconAssetBundle = assetbundleLoader.assetBundle;
                m_dicIconBundle.Add(fileName, IconAssetBundle);

                toReturn = IconAssetBundle.LoadAsset(id) as Texture2D;
                illusts.Add(type.ToString() + id, toReturn);

                if (uiTex != null)
                {
                    uiTex.mainTexture = toReturn;
                }


                yield break;
            }
            else
            {
                Debug.Log("Icon Load Fail");
                if (uiTex != null)
                {
                    uiTex.mainTexture = null;
                }
                yield break;
            }
        }
        else if (m_dicIconBundle.ContainsKey(fileName))
        {
            m_dicIconBundle.TryGetValue(fileName, out IconAssetBundle);

            if (IconAssetBundle.Contains(id))
            {
                toReturn = IconAssetBundle.LoadAsset<Texture2D>(id);
                illusts.Add(type.ToString() + id, toReturn);

                if (uiTex != null)
                {
                    uiTex.mainTexture = toReturn;
                }
                yield break;
            }
        }
    }


    /// <summary>
    /// Builds a composite material icon keyed by real_id. A key already packed only gets its UV
    /// assigned; with the material bundle cached, the icon is composed when the bundle lacks
    /// real_id; otherwise the bundle is loaded first and the method restarts itself.
    /// </summary>
    public IEnumerator MixIcons(string real_id, string id, string materialKind, UITexture uiTex = null)
    {
        AssetBundle IconAssetBundle = new AssetBundle();
        string fileName = GetProperFolderName(ICON.MATERIAL);

        if (PreLoaded(ICON.MATERIAL, real_id))
        {
            if (uiTex != null)
            {
                SetUITexture(real_id, ICON.MATERIAL, uiTex);
            }
        }
        else if (m_dicIconBundle.TryGetValue(fileName, out IconAssetBundle))
        {
            if (!IconAssetBundle.Contains(real_id))
            {
                Texture2D pieceIcon = null;
                Texture2D scrollIcon = null;
                Texture2D baseIcon = null;

                // Kind 1 puts the Evolution overlay on a character icon; 2 and 3 put Piece or
                // Scroll on a material; 4 puts both. Each Load is awaited so the atlases hold the
                // textures before GetTexture copies them, and any other kind leaves baseIcon null.
                switch (materialKind)
                {
                    case "1":
                        yield return StartCoroutine(Load(ICON.CHARACTER, id));
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, "Evolution"));

                        baseIcon = GetTexture(id, ICON.CHARACTER);
                        pieceIcon = GetTexture("Evolution", ICON.MATERIAL);
                        break;
                    case "2":
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, id));
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, "Piece"));

                        baseIcon = GetTexture(id, ICON.MATERIAL);
                        pieceIcon = GetTexture("Piece", ICON.MATERIAL);
                        break;
                    case "3":
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, id));
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, "Scroll"));

                        baseIcon = GetTexture(id, ICON.MATERIAL);
                        pieceIcon = GetTexture("Scroll", ICON.MATERIAL);
                        break;
                    case "4":
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, id));
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, "Piece"));
                        yield return StartCoroutine(Load(ICON.REAL_MATERIAL, "Scroll"));
                        
                        baseIcon = GetTexture(id, ICON.MATERIAL);
                        pieceIcon = GetTexture("Piece", ICON.MATERIAL);
                        scrollIcon = GetTexture("Scroll", ICON.MATERIAL);
                        break;
                }

                if (baseIcon == null)
                {
                    Debug.LogError(string.Format("{0} has no Icon", real_id));
                    yield break;
                }
                
                // Over the base's width and height, any overlay pixel with nonzero alpha replaces
                // the base pixel; Scroll is stamped after Piece, so it wins where both draw.
                for (int w = 0; w < baseIcon.width; ++w)
                {
                    for (int h = 0; h < baseIcon.height; ++h)
                    {
                        if(pieceIcon != null)
                        {
                            Color curr = pieceIcon.GetPixel(w, h);
                            if (curr.a != 0.0f)
                                baseIcon.SetPixel(w, h, curr);
                        }

                        if (scrollIcon != null)
                        {
                            Color curr = scrollIcon.GetPixel(w, h);
                            if (curr.a != 0.0f)
                                baseIcon.SetPixel(w, h, curr);
                        }
                    }
                }
                // Apply uploads the edits; naming it real_id gives the atlas key MATERIAL + full
                // id, which PreLoaded matches on later calls.
                baseIcon.Apply();
                baseIcon.name = real_id;
                AddTexToAtlas(baseIcon , ICON.MATERIAL);

                if (uiTex != null)
                    SetUITexture(real_id, ICON.MATERIAL, uiTex);

                yield break;
            }
        }
        else
        {
            Texture2D toReturn = null;

            // The restarted MixIcons finds the bundle cached and takes the compose branch; it is
            // started, not awaited.
            AssetBundleLoader assetbundleLoader = gameObject.AddComponent<AssetBundleLoaderFromResources>();
            string filePath = string.Format("{0}/{1}", "Icons", fileName);
            //Load Icon with FilePath           

            string fullfilePath = AssetBundleManager.GetAssetBundleLoadPath(filePath);
            if (File.Exists(fullfilePath))
            {
                assetbundleLoader.Load(filePath);
                IconAssetBundle = assetbundleLoader.assetBundle;
                m_dicIconBundle.Add(fileName, IconAssetBundle);

                StartCoroutine(MixIcons(real_id, id, materialKind, uiTex));
            }
            else
            {
                Debug.Log("Icon Load Fail");
                yield break;
            }
        }
    }

    /// <summary>
    /// MATERIAL, REAL_MATERIAL and EQUIPMENT share the material folder; NONE returns null.
    /// </summary>
    public string GetProperFolderName(ICON IconType)
    {
        string folderName = null;
        switch (IconType)
        {
            case ICON.BUFF:
                folderName = "buff";
                break;
            case ICON.BUFFTEXT:
                folderName = "bufftext";
                break;
            case ICON.CHARACTER:
                folderName = "character";
                break;
            case ICON.CHARACTER2:
                folderName = "character2";
                break;
            case ICON.SKILL:
                folderName = "skill";
                break;
            case ICON.MATERIAL:
                folderName = "material";
                break;
            case ICON.GUILD:
                folderName = "guild";
                break;
            case ICON.EQUIPMENT:
                folderName = "material";
                break;
            case ICON.REAL_MATERIAL:
                folderName = "material";
                break;
            case ICON.GUILD_WAR:
                folderName = "guildWar";
                break;
            case ICON.ILLUST:
                folderName = "illust";
                break;
            case ICON.DIALGUE:
                folderName = "dialogue";
                break;
            case ICON.MARKET:
                folderName = "market";
                break;
            case ICON.LEGO:
                folderName = "lego";
                break;
            case ICON.LEGO_WEAPON:
                folderName = "CharacterWeapon";
                break;
        }
        return folderName;
    }

    public static ICON GetIconType(string iconTypeName)
    {
        // Needs an exact enum name; System.Enum.Parse throws for an unknown one.
        return  (ICON) System.Enum.Parse(typeof(ICON), iconTypeName);
    }
}
