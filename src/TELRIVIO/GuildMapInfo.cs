/*
 * Reads a guild war map from GuildWarMapInfo: its width and height, a flat tile array, and
 * per-tile properties keyed by string index. The tile array is copied into mapData on first use
 * and reused after that. Each tile accessor fills this cache before reading from it.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

namespace TELRIVIO
{
public class GuildMapInfo : BaseJsonIO<GuildMapInfo> 
{
    public GuildMapInfo()
    {
        Load(FILE_NAME);
    }
 
    static readonly string FILE_NAME = "GuildWarMapInfo";
    static readonly string KEY_MAP_X = "Map_X";
    static readonly string KEY_MAP_Y = "Map_Y";
    static readonly string KEY_TILE_DATA = "TileData";
    static readonly string KEY_TILE_PROPERTIES = "TileProperties";
    static readonly string KEY_IMAGE_NAME = "Atlas";

        public int GetMapSizeX()
        {
            return (int)data[KEY_MAP_X];
        }

        public int GetMapSizeY()
        {
            return (int)data[KEY_MAP_Y];
        }
        
        /// <summary>
        /// Cache of TileData, where an empty list means not yet loaded. As a result, an empty tile
        /// array in the file is read again on every call.
        /// </summary>
        List<int> mapData = new List<int>();
        public List<int> GetMapData()
        {
            if (mapData.Count != 0)
                return mapData;

            var jMapData = data[KEY_TILE_DATA];
            for(int i =0; i<jMapData.Count; i++)
            {             
                mapData.Add((int)jMapData[i]);
            }            

            return mapData;
        }

        public int GetMapIndexData(int index)
        {
            if(mapData.Count == 0)
            {
                GetMapData();
            }

            // The index must lie within the tile count; an out-of-range index throws from the list
            // indexer.
            return mapData[index];
        }
       
        public string GetImageName(string tileDataIndex)
        {
            if (mapData.Count == 0)
                GetMapData();

            // Properties are looked up by string key, so callers pass the tile index as text. A
            // missing entry returns null.
            JsonData jData = data[KEY_TILE_PROPERTIES][tileDataIndex];

            if (jData == null)
                return null;

            return jData[KEY_IMAGE_NAME].ToString();            
        }

        public int GetMapDataCount()
        {
            if (mapData.Count == 0)
                GetMapData();

            return mapData.Count;
        }

}



}
