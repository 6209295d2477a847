/*
 * Singleton that holds a cached loading description and background texture for other code to read.
 * LoadBGTexture fills the texture by loading the asset bundle "UI/Image{index}" and taking the
 * UITexture from its first asset.
 */
using UnityEngine;
using System.Collections;
using TELRIVIO;

public class LoadingManager : MonoSingletonWithCreate<LoadingManager> {

    string _cachedDesc;
    int _cachedImageIndex;

    GameObject _imagePrefab;
    Texture _cachedBGTexture;


    public string LoadingCachedDesc {
        get {
            return _cachedDesc;
        }
    }

    public Texture LoadingCachedBGTexture {
        get {
            return _cachedBGTexture;
        }
    }

    public void Build() {
    }

	/// <summary>
	/// Tries _cachedImageIndex first; if that yields no texture and the index was not 0, it retries
	/// once with 0, so there are at most two attempts. Each loader component is disposed by the
	/// using block when its attempt ends.
	/// </summary>
	IEnumerator LoadBGTexture() {
		int imageIndex = _cachedImageIndex;
		while(true){
			using(AssetBundleLoader loader = base.gameObject.AddComponent<AssetBundleLoaderFromResources>()){
				loader.Load(string.Format("UI/Image{0}", imageIndex));
				while(!loader.done)
					yield return null;
				
				if(loader.assetBundle != null && loader.assetBundle.LoadAllAssets()[0] != null)
					_imagePrefab = loader.assetBundle.LoadAllAssets()[0] as GameObject;
				
				if(_imagePrefab != null) { 
					UITexture texture = _imagePrefab.GetComponent<UITexture>();
					_cachedBGTexture = texture.mainTexture;
				}
			}
			
			if(_cachedBGTexture != null)
				break;
		
			//if no image exists by index
			if(_cachedBGTexture == null && imageIndex == 0){
				break;
			}
			
			imageIndex = 0;
		}
	}

    /// <summary>
    /// Registers this component as the singleton instance when it wakes.
    /// </summary>
    void Awake() {
        InitializeSingleton();
    }
}
