/*
 * Coroutine that loads a UI bundle from under "UI/" and waits frame by frame until it is done. It
 * then passes the first asset, cast to GameObject, to the callback.
 */
using UnityEngine;
using System;
using System.Collections;


	public class UILoader : MonoBehaviour
	{
		private GameObject loadedObject;

		public IEnumerator Load(string path, Action<GameObject> endLoad)
		{
			// The added loader is disposed when the using block ends, after the callback returns.
			using(AssetBundleLoader loader = gameObject.AddComponent<AssetBundleLoaderFromResources>())
			{
				loader.Load(string.Format("UI/{0}", path));

				while (!loader.done)
					yield return null;
				
				// If the first asset is not a GameObject, the callback receives null.
				loadedObject = loader.assetBundle.LoadAllAssets()[0] as GameObject;
				
				endLoad(loadedObject);
			}
		}

		void OnDestroy()
		{
			loadedObject = null;
		}
	}
