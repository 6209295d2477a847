/*
 * Builds every path under the base class's DownloadModeLoadPath and never consults local options.
 * Bundles, JSON data, revision files and PNG icons each get one fixed layout.
 */
using UnityEngine;

public class AssetBundlePathDownload : AssetBundlePathBase
{
    public AssetBundlePathDownload()
    {
    }

    public override string GetAssetBundleLoadPath(string path)
    {
        return string.Format("{0}/{1}.{2}",
            DownloadModeLoadPath,
            path,
            AssetBundleManager.AssetBundle_Extension);
    }

    /// <summary>
    /// A null or empty ext falls back to the JSON extension; e.g. fileName "items" with ext "csv"
    /// gives "{download}/{FILE_PATH}/items.csv".
    /// </summary>
    public override string GetDataLoadPath(string fileName, string ext = null)
    {
        string type = BaseJsonIO.JSON_EXTENSION;

        if (!string.IsNullOrEmpty(ext))
        {
            type = ext;
        }

        return string.Format("{0}/{1}/{2}.{3}",
            DownloadModeLoadPath,
            BaseJsonIO.FILE_PATH,
            fileName,
            type);
    }

    /// <summary>
    /// Each folder has its own revision.json, e.g. filePath "UI" gives
    /// "{download}/UI/revision.json".
    /// </summary>
    public override string GetRevisionPath(string filePath)
    {
        return string.Format("{0}/{1}/revision.json", DownloadModeLoadPath, filePath);
    }

    public override string GetIconLoadPath(string filePath)
    {
        return string.Format("{0}/UI/Icons/{1}.png", DownloadModeLoadPath, filePath);
    }
}
