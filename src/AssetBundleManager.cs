/*
 * Static facade that forwards every path query to one AssetBundlePathBase strategy. PathInterface
 * creates that strategy as an AssetBundlePathHybrid on first use, so callers get local or download
 * paths without knowing which applies. The bundle file extension is also kept here and shared by
 * all the path classes.
 */
using UnityEngine;

public class AssetBundleManager
{
    private static AssetBundlePathBase bundlePathInterface;

    /// <summary>
    /// Appended after a dot to each bundle path the path classes build, e.g. bundle "BG/forest"
    /// ends as ".../BG/forest.telrivio".
    /// </summary>
    public static readonly string AssetBundle_Extension = "telrivio";

    public static string GetAssetBundleLoadPath(string path)
    {
        return PathInterface.GetAssetBundleLoadPath(path);
    }

    /// <summary>
    /// A null or empty ext makes the path classes fall back to the JSON extension.
    /// </summary>
    public static string GetDataLoadPath(string fileName, string ext = null)
    {   return PathInterface.GetDataLoadPath(fileName, ext);    }

    public static string GetIconLoadPath(string filePath)
    {
        return PathInterface.GetIconLoadPath(filePath);
    }

    public static string GetRevisionPath(string filePath)
    {
        return PathInterface.GetRevisionPath(filePath);
    }

    public static bool IsAssetBundleTypeLocal(string type)
    {
        return PathInterface.IsAssetTypeLocalLoadable(type);
    }

    public static string GetLocalModePlatformFolder()
    {
        return PathInterface.GetLocalModePlatformFolder();
    }

    #region help methods
    public static AssetBundlePathBase PathInterface
    {
        get {
            // Created on first access and reused by every later call.
            if (bundlePathInterface == null) {
                bundlePathInterface = new AssetBundlePathHybrid();
            }    
            return bundlePathInterface;
        }
    }
    #endregion
}
