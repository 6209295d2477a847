/*
 * Builds every path under LocalModeLoadPath, using the same layouts the hybrid class gives types
 * marked local. Bundles go under AssetBundles plus the platform folder, data under FILE_PATH, and
 * icons in the UIWorkshop prefab folder.
 */
using UnityEngine;
using TELRIVIO;

public class AssetBundlePathLocal : AssetBundlePathBase
{
	public AssetBundlePathLocal()
	{
	}

	public override string GetAssetBundleLoadPath(string path)
	{
		return string.Format ("{0}/{1}/{2}/{3}.{4}", 
			LocalModeLoadPath,
			"AssetBundles",
			GetLocalModePlatformFolder(),
			path,			
			AssetBundleManager.AssetBundle_Extension);
	}

	/// <summary>
	/// A null or empty ext falls back to the JSON extension, e.g. "items" gives
	/// "{local}/{FILE_PATH}/items.json" when that extension is json.
	/// </summary>
	public override string GetDataLoadPath (string fileName, string ext = null)
	{
		string type = BaseJsonIO.JSON_EXTENSION;

		if (!string.IsNullOrEmpty (ext)) {
			type = ext;
		}

		return string.Format ("{0}/{1}/{2}.{3}",
			LocalModeLoadPath,
			BaseJsonIO.FILE_PATH,
			fileName,
			type);
	}

	public override string GetIconLoadPath (string filePath)
	{
		return string.Format ("{0}/UIWorkshop/Assets/Prefabs/UI/Icons/{1}.png", 
			LocalModeLoadPath, 
			filePath);
	}

    public override string GetRevisionPath(string filePath)
    {
        return string.Format("{0}/{1}/revision.json", LocalModeLoadPath, filePath);
    }

}
