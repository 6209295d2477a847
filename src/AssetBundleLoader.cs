/*
 * Loads an asset bundle from a local file inside a coroutine, using a static list of full paths so
 * that loads of the same file run one at a time across every loader component. Callers call Load,
 * poll done and then check loadfail. Dispose unloads the bundle, destroys the component and frees
 * its path so that a waiting loader can go ahead.
 */
using UnityEngine;
using System.IO;
using System.Collections ;
using System.Collections.Generic;
public class AssetBundleLoader : MonoBehaviour, System.IDisposable {
	/// <summary>
	/// Shared by every loader. A path stays in this list from the start of its load until that
	/// loader is disposed, not just until loading finishes.
	/// </summary>
	public static List<string> loading = null;
	public AssetBundle	assetBundle;
	public bool			done;
	public bool			loadfail;
	public string		path;
	public string		fullPath;
	bool 				disposed = false;
	
	/// <summary>
	/// The base version does nothing; the subclass starts the actual loading coroutine.
	/// </summary>
	public virtual void Load(string _path){
	}
	
	public virtual void Dispose() {
		if(assetBundle != null){
			// Passing false unloads the bundle's file data but leaves assets already loaded from
			// it alive.
			assetBundle.Unload(false);
			assetBundle = null;
		}
		
		disposed = true;
		
		// Destroy is deferred, so OnDestroy runs later and finds disposed already true, which
		// stops Dispose from running twice.
		Destroy(this);
		if(loading != null && loading.Contains(fullPath))
		{
			loading.Remove(fullPath);
		}
	}
	
	void OnDestroy(){
		if(!disposed)	Dispose();
	}
}

public class AssetBundleLoaderFromResources : AssetBundleLoader {
	public override void Load(string _path) {
		if(loading == null)
		{
			loading = new List<string>();
		}
		
		path = _path;
		done = false;
		
		StartCoroutine(_Load());
	}
	
	IEnumerator _Load() {
		fullPath = AssetBundleManager.GetAssetBundleLoadPath(path);
		
		// While another loader holds the same path, this one waits one frame at a time and checks
		// again.
		while(loading.Contains(fullPath))
		{
			yield return null;
		}
		
		loading.Add(fullPath);
		
		if (File.Exists(fullPath))
		{
			assetBundle = AssetBundle.CreateFromFile(fullPath);
		} 
		else
		{
			Debug.LogError("File Not Found : " + path);
			assetBundle = null;
			loadfail = true;
		}
		
		// Set after success and after failure alike, so callers must check loadfail once done is
		// true.
		done = true;
	}
}
