/*
 * Coroutines that load a bundle from the BG folder through a temporary
 * AssetBundleLoaderFromResources component, wait until it reports done, and hand the bundle's
 * first asset to a callback. CreateUI passes a fresh instance of that asset, while LoadUI passes
 * the loaded original. The temporary object is destroyed after the loader is disposed.
 */
using UnityEngine;
using System.Collections;

public class BackgroundAssetLoader	{

	public static IEnumerator CreateUI(string assetName, System.Action<GameObject> EndCallback = null)
	{
		GameObject bucket = new GameObject("BackgroundAssetLoader");
		// Kept across scene loads so a scene change during loading does not remove the loader
		// while the coroutine waits.
		GameObject.DontDestroyOnLoad(bucket);

		using(var loader = bucket.AddComponent<AssetBundleLoaderFromResources>() as AssetBundleLoader)
		{
			loader.Load(string.Format("{0}/{1}","BG", assetName));

			while (!loader.done)
				yield return null;

			// Only the first asset counts; if it is not a GameObject the cast gives null.
			GameObject orgObject = loader.assetBundle.LoadAllAssets()[0] as GameObject;

			// The callback receives this copy, not the asset stored in the bundle.
			GameObject loadedObject = Object.Instantiate(orgObject) as GameObject;

			if(EndCallback != null)
				EndCallback(loadedObject);
		}

		GameObject.Destroy(bucket);
	}

	public static IEnumerator LoadUI(string assetName, System.Action<GameObject> EndCallback)
	{
		GameObject bucket = new GameObject("BackgroundAssetLoader");
		GameObject.DontDestroyOnLoad(bucket);

		using(var loader = bucket.AddComponent<AssetBundleLoaderFromResources>() as AssetBundleLoader)
		{
			loader.Load(string.Format("{0}/{1}","BG", assetName));

			while (!loader.done)
				yield return null;

			// The callback receives the asset itself, or null when the first asset is not a
			// GameObject.
			GameObject orgObject = loader.assetBundle.LoadAllAssets()[0] as GameObject;

			if(EndCallback != null)
				EndCallback(orgObject);
		}

		GameObject.Destroy(bucket);
	}

    public static void SetBGAssetCameraViewSize(GameObject bgObject)
    {
    }
}
