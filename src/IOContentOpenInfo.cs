/*
 * Serves entries of the "ContentOpenInfo" JSON table by id, caching each deserialized
 * ContentOpenData in a static pool on first use. Unknown ids are tolerated: LoadData stores
 * nothing for them, and the getters fall back to an empty string.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class IOContentOpenInfo : BaseJsonIO<IOContentOpenInfo> 
{
    static Dictionary<string, ContentOpenData> instPool;

    //==============================================================================
    //--
    //-- Constructor & Destructor
    //--
    //==============================================================================
	public IOContentOpenInfo()
	{
        Load("ContentOpenInfo");

        // Every construction resets the static pool.
        instPool = new Dictionary<string, ContentOpenData>();
    }

    //===============================================================================
    //===============================================================================
    public void LoadData(string id)
    {
        if (instPool.ContainsKey(id) == false)
        {
            var contentData = data.GetField(id);
            // A missing id is not cached, so every later call for it repeats the lookup.
            if (contentData != null)
                instPool.Add(id, JsonMapper.ToObject<ContentOpenData>(contentData.ToJson()));
        }
    }

    //===============================================================================
    //===============================================================================
    public bool HasOpenContent(string id)
    {
        // Checks the table directly without filling the pool.
        return (data.GetField(id) != null);
    }

    //===============================================================================
    //===============================================================================
    public string GetLinkContent(string id)
    {
        LoadData(id);

        // This local hides the inherited `data` field for the rest of the method.
        ContentOpenData data;
        if (instPool.TryGetValue(id, out data))
            return data.LinkContent;

        return string.Empty;
    }

    //===============================================================================
    //===============================================================================
    public string GetDescription(string id)
    {
        LoadData(id);

        ContentOpenData data;
        if (instPool.TryGetValue(id, out data))
            return data.Desc;

        return string.Empty;
    }

    public class ContentOpenData
    {
        public string Name;
        public string Desc;
        public string LinkContent;
        /// <summary>
        /// LitJson fills this from an array of string arrays; no method in this class reads it.
        /// </summary>
        public List<List<string>> OpenContent;
    }
}
