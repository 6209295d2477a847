/*
 * Loads a tile map table and serves map sizes, per-stage tile index lists and per-tile atlas
 * names. GetMapData refills the shared mapData cache and records which stage it holds.
 * GetMapIndexData reuses that cache, while GetImageName and GetMapDataCount depend on some stage
 * having been loaded into it first.
 */
using UnityEngine;
using System.Collections.Generic;

using LitJson;

namespace TELRIVIO
{
    public class StageTileInfo : BaseJsonIO<StageTileInfo>
    {
        private static readonly string FILE_NAME = "StageTileInfo";
        private static readonly string KEY_MAP_X = "Map_X";
        private static readonly string KEY_MAP_Y = "Map_Y";
        private static readonly string KEY_TILE_DATA = "TileData";
        private static readonly string KEY_TILE_PROPERTIES = "TileProperties";
        private static readonly string KEY_IMAGE_NAME = "Atlas";
        // for return data
        private List<int> mapData = new List<int>();
        private string mapDataStageName;

        public StageTileInfo()
        {
            Load(FILE_NAME);
        }

        public int GetMapSizeX()
        {
            return (int)data[KEY_MAP_X];
        }

        public int GetMapSizeY()
        {
            return (int)data[KEY_MAP_Y];
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so a later call for another stage replaces
        /// contents a caller already holds. Clearing first stops the previous stage's tiles from
        /// staying at the front.
        /// </summary>
        public List<int> GetMapData(string StageName)
        {
            JsonData stage = data[StageName];
            if (stage == null)
            {
                return null;
            }

            JsonData mapIndexData = stage[KEY_TILE_DATA];

            // must clear first
            mapData.Clear();
            mapDataStageName = StageName;
            for (int i = 0; i < mapIndexData.Count; i++)
            {
                mapData.Add((int)mapIndexData[i]);
            }
            return mapData;
        }

        public int GetMapIndexData(string StageName, int index)
        {
            // The cache is refilled when empty or when it holds another stage's tiles.
            if (mapData.Count == 0 || mapDataStageName != StageName)
            {
                GetMapData(StageName);
            }

            return mapData[index];
        }

        /// <summary>
        /// Checks only that the cache is non-empty, not which stage it holds; tileDataIndex is used
        /// as a text key into the stage's TileProperties.
        /// </summary>
        public string GetImageName(string StageName, string tileDataIndex)
        {
            if (mapData.Count == 0)
            {
                return null;
            }

            JsonData stage = data[StageName];
            if (stage == null)
            {
                return null;
            }

            JsonData tileData = stage[KEY_TILE_PROPERTIES][tileDataIndex];
            return tileData[KEY_IMAGE_NAME].ToString();
        }

        public int GetMapDataCount()
        {
            return mapData.Count;
        }

    }
}
