/*
 * Base for the path rules used when locating asset bundles, data files, icons and revision files.
 * The constructor prepares two root folders that subclasses can build paths from: one derived from
 * the application's data folder for local mode, and the persistent data folder for download mode.
 */
using UnityEngine;

public abstract class AssetBundlePathBase
{
	public abstract string GetAssetBundleLoadPath(string path);
	public abstract string GetDataLoadPath(string fileName, string ext = null);
	public abstract string GetIconLoadPath(string filePath);
	public abstract string GetRevisionPath(string filePath);

	protected string DownloadModeLoadPath = string.Empty;
	protected string LocalModeLoadPath = string.Empty;
	
	public AssetBundlePathBase()
	{
		string path = Application.dataPath;
		// Removes the last two path segments; for example "/a/b/c/d" becomes "/a/b".
		for(int i=0; i < 2; ++i)
		{
			int index = path.LastIndexOf('/');
			path = path.Substring(0, index);
		}
		
		LocalModeLoadPath = path;
		
		DownloadModeLoadPath = Application.persistentDataPath;
		
	}
		
	/// <summary>
	/// By default no asset type counts as locally loadable; subclasses override this.
	/// </summary>
	public virtual bool IsAssetTypeLocalLoadable(string path)
	{
		return false;
	}
	
	public string GetLocalModePlatformFolder()
	{
		// Returns the same folder name whatever the running platform is.
		return "android";
	}
}
