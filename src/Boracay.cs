/*
 * Serves build and asset identification strings and a few runtime settings through a singleton.
 * Client version and store type come from text resources, and revisions come from files at paths
 * resolved by AssetBundleManager, optionally passed through Cryptography.Decrypt first. Each of
 * these strings has its CR and LF characters stripped and is cached in one dictionary for the life
 * of the instance. The asset version lives in PlayerPrefs instead, while Level and HostAddress are
 * plain properties set from outside.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

public class Boracay : Singleton<Boracay> {
    public int Level { get; set; }

    public bool IsLive {
        // True only when Level is exactly 2; any other value, including the default 0, reads as
        // not live.
        get{ return this.Level == 2; }
    }

    /// <summary>
    /// Shared cache for all three getters, keyed by "Client", "StoreType" or a revision path, so
    /// each value is read from its source once and later calls return the stored string even if the
    /// source changes.
    /// </summary>
    private Dictionary<string, string> Revisions = new Dictionary<string, string>();

    public string GetClientVersion() {
        if(Revisions.ContainsKey("Client")) {
            return Revisions["Client"];
        }

        TextAsset asset = Resources.Load("cv") as TextAsset;

        // Removes every run of CR/LF anywhere in the text, not only at the end; "1.2.3\r\n"
        // becomes "1.2.3".
        Regex re = new Regex(@"(\n|\r)+");
        string clientVersion = re.Replace(asset.text, string.Empty);

        Revisions.Add("Client", clientVersion);

        return clientVersion;
    }

    public string GetRevision(string path, bool encrypted) {
        if(Revisions.ContainsKey(path)) {
            return Revisions[path];
        }

        string read_path = AssetBundleManager.GetRevisionPath(path);

        // A missing file yields an empty string without caching it, so a later call checks the
        // disk again.
        if(!File.Exists(read_path)) {
            return String.Empty;
        }

        byte[] bytes = File.ReadAllBytes(read_path);
        // Decryption runs on the raw bytes before UTF-8 decoding, so the CR/LF strip below works
        // on text.
        if(encrypted) {
            bytes = Cryptography.Decrypt(bytes);
        }
        string revision = Encoding.UTF8.GetString(bytes);

        Regex re = new Regex(@"(\n|\r)+");
        revision = re.Replace(revision, string.Empty);

        Revisions.Add(path, revision);

        return revision;
    }

    public string GetStoreType() {
        if(Revisions.ContainsKey("StoreType")) {
            return Revisions["StoreType"];
        }

        TextAsset asset = Resources.Load("st") as TextAsset;

        Regex re = new Regex(@"(\n|\r)+");
        string storeType = re.Replace(asset.text, string.Empty);

        Revisions.Add("StoreType", storeType);

        return storeType;
    }

    /// <summary>
    /// Saved to PlayerPrefs immediately on set, so the value survives restarts; reads return -1
    /// when nothing was ever stored.
    /// </summary>
    public int AssetVersion {
        set {
            PlayerPrefs.SetInt("assetVersion", value);
            PlayerPrefs.Save();
        }

        get {
            return PlayerPrefs.GetInt("assetVersion", -1);
        }
    }

    public string HostAddress { get; set; }
}
