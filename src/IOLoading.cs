/*
 * Picks loading-screen text and images from the "Loading" JSON table. Each top-level entry may
 * carry a Level range, an Image list and a Description list. GetMatchedIds selects the entries
 * whose range covers a given level, plus entries with no range. The random getters pool the images
 * or descriptions of all matched entries and pick one uniformly with UnityEngine.Random.Range. The
 * static Level, Image and Desc methods forward to the singleton instance.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class IOLoading : BaseJsonIO<IOLoading>
{
    public static readonly string FILE_NAME = "Loading";

    public static readonly string KEY_LEVEL = "Level";
    public static readonly string KEY_IMAGE = "Image";
    public static readonly string KEY_DESC = "Description";

    //==============================================================================
	//==============================================================================
    public IOLoading()
    {
		Load(FILE_NAME);
    }

	//==============================================================================
	//==============================================================================
    public string GetDefaultDesc()
    {
        // "Default" is an ordinary entry id, so GetMatchedIds also considers it like any other
        // entry.
        string[] descArr = GetDesc( "Default" );

        if (descArr == null)
            return "Empty";

        // Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
        // Length - 1.
        return descArr[UnityEngine.Random.Range(0, descArr.Length)];
    }

    public string GetRandomDesc(int level)
    {
        // Null means no entry matched, so there is nothing to pick from.
        string[] ids = GetMatchedIds( level );
        if (ids == null)
            return null;
        List<string> lstMatchedDesc = new List< string >();

        // The descriptions of every matched entry are merged into one list, so an entry with more
        // lines has a proportionally larger chance of being picked.
        foreach (string id in ids)
        { 
            string[] descArr = GetDesc( id );
            foreach(string desc in descArr)
            {
                lstMatchedDesc.Add(desc);
            }
        }

        if (lstMatchedDesc.Count <= 0)
            return null;

        return lstMatchedDesc[UnityEngine.Random.Range(0, lstMatchedDesc.Count)];
    }

	//==============================================================================
	//==============================================================================
    public string GetRandomImage(int level)
    { 
		// Same selection as GetRandomDesc, but over the Image lists.
		string[] ids = GetMatchedIds( level );
		if (ids == null)
			return null;
		List<string> lsMatchedrDesc = new List< string >();
		foreach (string id in ids)
		{ 
			string[] Arr = GetImage( id );
			foreach(string file in Arr)
			{
				lsMatchedrDesc.Add(file);
			}
		}

		if (lsMatchedrDesc.Count <= 0)
			return null;

		return lsMatchedrDesc[UnityEngine.Random.Range(0, lsMatchedrDesc.Count)];
    }

	//==============================================================================
	//==============================================================================
	public int GetRandomIndex(int level)
	{ 
		// Builds the same merged image list as GetRandomImage but returns only a random position
		// in it, or -1 when nothing matches. The index is drawn independently of any
		// GetRandomImage call.
		string[] ids = GetMatchedIds( level );
		if (ids == null)
			return -1;
		List <string> lsMatchedrDesc = new List< string >();
		foreach ( string id in ids)
		{ 
			string[] Arr = GetImage( id );
			foreach(string file in Arr)
			{
				lsMatchedrDesc.Add(file);
			}
		}

		if (lsMatchedrDesc.Count <= 0)
			return -1;

		return UnityEngine.Random.Range(0, lsMatchedrDesc.Count);
	}

	//==============================================================================
	//==============================================================================
	public string[] GetMatchedIds(int level)
	{
		List< string > lstMatched = new List<string>();
		// Both bounds are inclusive. For example, at level 5 an entry with Level [3, 7] matches,
		// [6, 9] does not, and an entry without Level always matches.
		foreach(string key in data.Keys)
		{
			int[] levelArr = GetLevel( key );
			if (levelArr == null)
			{
				lstMatched.Add( key );
			}
			else 
			{
				// A Level array with fewer than two numbers excludes the entry rather than
				// matching it.
				if (levelArr.Length < 2) continue;
				if (levelArr[0] > level || levelArr[1] < level) continue; 

				lstMatched.Add(key);
			}
		}

		// An empty match set is reported as null, not as an empty array.
		if (lstMatched.Count <= 0)
			return null;

		return lstMatched.ToArray();
	}

	//==============================================================================
	//==============================================================================
    public static int[] Level(string id)
    {
        return IOLoading.GetInstance.GetLevel( id );
    }

    public int[] GetLevel(string id)
    {
        if (string.IsNullOrEmpty(id) == true)
            return null;

        // Each step returns null when a part is missing: an empty id, an absent entry or an absent
        // Level key.
        var jsonData = this.data[id];
        if (jsonData == null)
            return null;

        var attusAttribute = jsonData[KEY_LEVEL];
        if (attusAttribute == null)
            return null;

        var count = attusAttribute.Count;
        var tmpVector = new int[count];
        for (int i = 0; i < count; ++i)
            tmpVector[i] = (int)attusAttribute[i];

        return tmpVector;
    }

	//==============================================================================
	//==============================================================================
    public static string[] Image(string id)
    {
        return IOLoading.GetInstance.GetImage( id );
    }

    public string[] GetImage( string id )
    { 
        if (string.IsNullOrEmpty(id) == true)
            return null;

        // arrConvert turns the JSON array into a string[].
        string[] images = this.arrConvert( data[id][KEY_IMAGE] );

        return images;
    }

	public static string[] Desc(string id)
	{
		return IOLoading.GetInstance.GetDesc( id );
	}

	public string[] GetDesc( string id )
	{
		if (string.IsNullOrEmpty(id) == true)
			return null;

		string[] descs = this.arrConvert( data[id][KEY_DESC] );

		return descs;
	}
}
