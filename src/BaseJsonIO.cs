/*
 * Loads game data JSON files from disk and parses them into a LitJson tree held in `data`. The
 * non-generic BaseJsonIO finds the file, decrypts it when needed and returns its text. The generic
 * Singleton base wraps that text in Load and gives subclasses the parsed tree to read fields from.
 * Patch can later replace the whole tree with JSON supplied as a string.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;

public class BaseJsonIO<T> : Singleton<T>
{
    /// <summary>
    /// Parsed tree of the loaded file. It stays null until Load parses a file or Patch runs, and
    /// ContainKey and Keys dereference it directly.
    /// </summary>
    protected JsonData data;

    /// <summary>
    /// Returns false when LoadFile yields empty text, such as for a missing file. A parse error is
    /// logged together with the file name.
    /// </summary>
    protected virtual bool Load(string fileName)
    {
        string json = BaseJsonIO.LoadFile(fileName);
        if (string.IsNullOrEmpty(json))
            return false;
        try
        {
            data = JsonMapper.ToObject(json);
        }
        catch (System.Exception e)
        {
            Debug.LogErrorFormat("there was an error at {0}.json. message: {1}", fileName, e.Message);
        }


        return true;
    }
    public virtual JsonData GetJsonData()
    {
        return data;
    }

    /// <summary>
    /// Replaces the whole tree rather than merging into it. Empty or null input leaves the current
    /// data untouched.
    /// </summary>
    public virtual void Patch(string str)
    {
        if (string.IsNullOrEmpty(str))
            return;

        data = JsonMapper.ToObject(str);
    }

    public bool ContainKey(string id)
    {
        return data.HasField(id);
    }

    /// <summary>
    /// Copies the top-level keys into a new array, so callers can change the array without
    /// affecting data.
    /// </summary>
    public string[] Keys()
    {
        string[] keys = new string[data.Keys.Count];
        data.Keys.CopyTo(keys, 0);
        return keys;
    }

	/// <summary>
	/// Converts each array element to its string form. A null argument returns null and an empty
	/// array returns an empty array.
	/// </summary>
	public string[] arrConvert(JsonData _data)
	{
		if (_data == null ) {
			return null;
		}
		
		int arrSize = _data.Count;
		string[] convertedData = new string[arrSize];
		for (int i =0; i<arrSize; i++)
		{
			convertedData[i] = _data[i].ToString();
		}
		return convertedData;
	}
    
}

public class BaseJsonIO
{
    public static readonly string FILE_PATH = "Data";
    public static readonly string JSON_EXTENSION = "json";
    /// <summary>
    /// Unlike Load, this does not catch parse errors, so they reach the caller.
    /// </summary>
    public static JsonData LoadFileToJson(string fileName)
    {
        string json = LoadFile(fileName);
        return JsonMapper.ToObject(json);
    }

    /// <summary>
    /// Resolves the path through AssetBundleManager. When the file is absent it logs the path and
    /// returns an empty string. Otherwise it decodes the bytes as UTF-8.
    /// </summary>
    public static string LoadFile(string fileName)
    {
        string path = AssetBundleManager.GetDataLoadPath(fileName, null);

        if (!System.IO.File.Exists(path))
        {
            Debug.Log("Wrong File Path : " + path);
            return string.Empty;
        }

        byte[] data = System.IO.File.ReadAllBytes(path);
        // Bytes are decrypted unless the Data bundle type is local, so local files are read as
        // plain text.
        if (!AssetBundleManager.IsAssetBundleTypeLocal(FILE_PATH))
        {
            data = Cryptography.Decrypt(data);
        }

        return System.Text.Encoding.UTF8.GetString(data);
    }
}
