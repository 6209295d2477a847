/*
 * Chooses between the local and download layouts separately for each asset type, reading the
 * choices once in the constructor from an option file beside the game's data folder. Each path
 * method asks IsAssetTypeLocalLoadable about a type, then formats the matching layout. The type is
 * either the first segment of the path or a fixed name such as Data or UI. Types missing from the
 * file use the download layout. So does every type on Android and iOS, where the file is never
 * read.
 */
using System.Collections.Generic;
using System.IO;
using TELRIVIO;
using UnityEngine;

public class AssetBundlePathHybrid : AssetBundlePathBase {
    /// <summary>
    /// Maps a type name to true when that type loads from the local layout; filled only by
    /// LoadAssetBundleOptions.
    /// </summary>
    private Dictionary<string, bool> AssetBundleOptions = new Dictionary<string, bool>();

    public AssetBundlePathHybrid () {
        LoadAssetBundleOptions ();
    }

    /// <summary>
    /// The type is the path's first segment, so "Characters/hero" loads locally only if the option
    /// file marks Characters with y.
    /// </summary>
    public override string GetAssetBundleLoadPath (string path) {
        if (!IsAssetTypeLocalLoadable(path)) {
			//path from revision json contain type so we do not need to concat type to urlstring.
            return string.Format ("{0}/{1}.{2}",
                DownloadModeLoadPath,
                path,
                AssetBundleManager.AssetBundle_Extension);
        } else {
			// Local layout, e.g. "Characters/hero" gives
			// "{local}/AssetBundles/{platform}/Characters/hero.telrivio".
			return string.Format ("{0}/{1}/{2}/{3}.{4}", 
            LocalModeLoadPath, 
			"AssetBundles",
			GetLocalModePlatformFolder(),
			path,			
			AssetBundleManager.AssetBundle_Extension);
        }
    }

    public override string GetDataLoadPath (string fileName, string ext = null) {
        string type = BaseJsonIO.JSON_EXTENSION;

        if (!string.IsNullOrEmpty (ext)) {
            type = ext;
        }

        // Data files are judged by the Data entry alone, whatever fileName is.
        if (!IsAssetTypeLocalLoadable("Data")) {
            return string.Format ("{0}/{1}/{2}.{3}", 
                DownloadModeLoadPath,
                BaseJsonIO.FILE_PATH,
                fileName,
                type);
        } else {
            return string.Format ("{0}/{1}/{2}.{3}",
                LocalModeLoadPath,
                BaseJsonIO.FILE_PATH,
                fileName,
                type);
        }
    }

    public override string GetIconLoadPath (string filePath) {
        // Icons follow the UI entry; local icons come from the UIWorkshop project's prefab icon
        // folder.
        if (!IsAssetTypeLocalLoadable("UI")) {
            return string.Format ("{0}/UI/Icons/{1}.png", 
                DownloadModeLoadPath, 
                filePath);
        } else {
            return string.Format ("{0}/UIWorkshop/Assets/Prefabs/UI/Icons/{1}.png", 
                LocalModeLoadPath, 
                filePath);
        }
    }

    public override string GetRevisionPath(string filePath)
    {
        // The first segment of filePath names the type, as for bundles.
        if (!IsAssetTypeLocalLoadable(filePath))
        {
            return string.Format("{0}/{1}/revision.json", DownloadModeLoadPath, filePath);
        }
        else
        {
            return string.Format("{0}/{1}/revision.json", LocalModeLoadPath, filePath);
        }
    }

	public void LoadAssetBundleOptions()
	{
		// On mobile this returns before Clear, so the dictionary stays empty and everything uses
		// the download layout.
		switch (UnityEngine.Application.platform)
		{
		case RuntimePlatform.Android:
		case RuntimePlatform.IPhonePlayer:
			return;
		}

		AssetBundleOptions.Clear ();
		// Cuts the last segment off dataPath, so the option file is looked for in the folder that
		// contains the data folder.
		string baseDirectory = UnityEngine.Application.dataPath.Substring (0, UnityEngine.Application.dataPath.LastIndexOf ('/'));
		string path = string.Format("{0}/{1}", baseDirectory, "TELRIVIOOption.txt");

		if (File.Exists (path) == false)
			return;


		using (var fs = File.Open(path, FileMode.Open, FileAccess.Read))
		using (TextReader tr = new StreamReader(fs)) {
			while (true) {
				string line = tr.ReadLine ();
				// Reading stops at the first empty line or at end of file, so entries after a
				// blank line are never read.
				if (string.IsNullOrEmpty (line))
					break;
				// A line containing # anywhere is skipped whole, not just from the # onward.
				if (line.Contains ("#"))
					continue;
				// Entries take the form "type,flag", e.g. "UI,y"; a line with no comma or with
				// more than one comma is skipped.
				string[] split = line.Split (new char[]{ ',' });
				if (split.Length != 2)
					continue;

				// Only "y" in any case means local; a repeated type takes the value of its
				// last line.
				AssetBundleOptions [split [0]] = split [1].ToLower ().Equals ("y") ? true : false;
			}
		}

	}

	public override bool IsAssetTypeLocalLoadable(string path)
	{
		// Only the text before the first slash counts. Keys match case-sensitively, and an unknown
		// type means the download layout.
		string type = path.Contains("/") ? path.Split ('/') [0] : path;

		if (AssetBundleOptions.ContainsKey (type)) {
			return AssetBundleOptions [type];
		}

		return false;
	}
}
