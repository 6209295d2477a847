/*
 * Loads one asset from a resources-backed asset bundle on a GameObject of its own, and lets only
 * one load run at a time across all loaders. A static flag serves as the lock, and the instance
 * that set it clears it when the coroutine ends or the object is destroyed. Callers poll done,
 * read loadedAsset, then call Dispose. The variant subclass splits a path into folder and file and
 * loads a Material.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using System;

public class CharacrterAssetLoader : MonoBehaviour , System.IDisposable
{
	public string assetName;
	public UnityEngine.Object loadedAsset;
	public bool done = false;
    private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    public static CharacrterAssetLoader NewInstance(string _name)
	{
		var obj = new GameObject();
		var loader = obj.AddComponent<CharacrterAssetLoader>();
		loader.assetName = _name;
		loader.StartCoroutine(loader.Load(typeof(GameObject)));
		return loader;
	}

	public void Dispose()
	{
		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		ReleaseLock();
	}

	private void ReleaseLock()
	{
		// Only the owner clears the static flag, so destroying a loader that is still waiting
		// leaves another loader's lock in place.
		if (_ownsLock)
		{
			_ownsLock = false;
			_locked = false;
		}
	}

    protected virtual string BasePath { get { return "Characters/Animation/"; } }

    private static bool _locked = false;
    private bool _ownsLock = false;
	protected IEnumerator Load(Type type)
	{
		try
		{
        using (var abl = gameObject.AddComponent<AssetBundleLoaderFromResources>())
		{
            // The check and the set below happen without a yield between them, so two coroutines
            // cannot both get past this loop.
            while (_locked)
			{
                yield return waitForEndOfFrame;
			}

			_locked = true;
			_ownsLock = true;
			abl.Load(BasePath + assetName);
			while (!abl.done)
			{
                yield return waitForEndOfFrame;
			}

			loadedAsset = abl.assetBundle.LoadAsset(assetName, type);
			done = true;
		}
		}
		finally
		{
			ReleaseLock();
		}
	}

}

public class CharacterVariantLoader : CharacrterAssetLoader
{
	private string baseAssetName;

	public new static CharacterVariantLoader NewInstance(string _name)
	{
		var obj = new GameObject();
		var loader = obj.AddComponent<CharacterVariantLoader>();
        // Example: "hero01/skinA" gives folder "hero01" and asset "skinA", loaded from
        // "Characters/Textures/hero01/".
        loader.baseAssetName = Path.GetDirectoryName(_name);
        loader.assetName = Path.GetFileName(_name);
		loader.StartCoroutine(loader.Load(typeof(Material)));
		return loader;
	}

    protected override string BasePath
    {
        get
        {
            return "Characters/Textures/" + baseAssetName + '/';
        }
    }
}
