/*
 * Singleton that, once initialized, loads every atlas asset bundle found in the UI bundle folder.
 * It then loads the font bundle through a resources-based loader and exposes the font it contains.
 * done becomes true when the font bundle finishes, in the same step that assigns the font.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class SharedComponents : MonoSingletonWithCreate<SharedComponents>
{
    [SerializeField]
    private GameObject uiComponents;
    private Font myFont;
    private bool _done;
    private static SharedComponents _this;

    public bool done
    {
        get { return _done; }
    }

    public Font GetDynamicFont()
    {
        return myFont;
    }

    private void Awake()
    {
        // Load starts only from the InitializeSingleton callback.
        InitializeSingleton(() => { StartCoroutine(Load()); });
    }

    private IEnumerator Load()
    {
        AssetBundleLoader loader = gameObject.AddComponent<AssetBundleLoaderFromResources>();
        // The ".telrivio" extension is removed from the UI bundle path so it can be used as the
        // directory to scan.
        string atlasPath = AssetBundleManager.GetAssetBundleLoadPath("UI").Replace(".telrivio", string.Empty);
        DirectoryInfo dir = new DirectoryInfo(atlasPath);
        Debug.Log(dir.FullName);
        FileInfo[] files = dir.GetFiles("*.telrivio");
        foreach (FileInfo file in files)
        {
            // Only files with the bundle extension whose full path contains "_atlas" are loaded;
            // their returned bundles are not kept in a field.
            if (file.FullName.Contains("_atlas"))
            {
                AssetBundle.CreateFromFile(file.FullName);
            }
        }

        loader.Load(string.Format("UI/{0}", "font"));
        // Waits frame by frame until the loader reports the font bundle is ready.
        while (!loader.done)
        {
            yield return null;
        }
        _done = true;
        myFont = loader.assetBundle.LoadAsset("RixBGo_Pro Bold") as Font;
    }
}
