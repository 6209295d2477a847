/*
 * Singleton that loads named prefabs from "UI/<lowercase name>" asset bundles and pools them by
 * lowercase name. LoadObjs replaces the name list and starts LoadingUI, which loads each entry and
 * then sets loadFinished; GetAsset reads the pool only after that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CinematicAssetLoader : MonoSingletonWithCreate<CinematicAssetLoader>
{
    private List<string> bgList = new List<string>();
    private SortedDictionary<string, GameObject> bgPool = new SortedDictionary<string, GameObject>();

    public bool loadFinished = false;

    private void Awake()
    {
        InitializeSingleton(null);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        bgPool.Clear();
        bgPool = null;
    }

    /// <summary>
    /// Replaces the previous name list, but bgPool is not cleared, so a name that is already
    /// pooled is loaded again and its entry replaced.
    /// </summary>
    public void LoadObjs(List<string> objNames)
    {
        bgList.Clear();
        bgList.AddRange(objNames);

        StartCoroutine("LoadingUI");
    }

    public void ReleaseObjs()
    {
        bgList.Clear();
        bgPool.Clear();
    }

    public GameObject GetAsset(string name)
    {
        if (loadFinished)
        {
            // Lookup is lower-cased, so callers may use any case; a name never loaded throws
            // KeyNotFoundException from the indexer.
            return bgPool[name.ToLower()];
        }
        else
        {
            Debug.LogError("Load Not Finished");
            return null;
        }
    }

    private GameObject LoadBG(string path)
    {
        GameObject ret = null;

        // A loader component is added for each asset and disposed by the using block. A failed
        // bundle load leaves null, which is still stored in the pool; the asset inside the bundle
        // is requested by its name as given.
        using (AssetBundleLoader loadAssetBundle = gameObject.AddComponent<AssetBundleLoaderFromResources>())
        {
            loadAssetBundle.Load(string.Format("UI/{0}", path.ToLower()));
            if (!loadAssetBundle.loadfail)
            {
                ret = loadAssetBundle.assetBundle.LoadAsset(path) as GameObject;
            }
        }

        return ret;
    }

    /// <summary>
    /// No yield comes before the end, so the whole list loads inside the StartCoroutine call and
    /// loadFinished is already true when LoadObjs returns.
    /// </summary>
    IEnumerator LoadingUI()
    {
        loadFinished = false;

        foreach (string uiName in bgList)
        {
            bgPool[uiName.ToLower()] = LoadBG(uiName);
        }

        loadFinished = true;

        yield break;
    }
}
