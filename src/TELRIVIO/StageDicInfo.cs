/*
 * Deserialises the whole file once into a map from area name to a list of SDItem entries. Each
 * query takes one area's list and either projects one property from every entry or reads a single
 * entry by index.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
    public class StageDicInfo : BaseJsonIO<StageDicInfo>
    {
        private Dictionary<string, List<SDItem>> DicData;
        public StageDicInfo()
        {
            // JsonMapper builds each SDItem through its parameterless constructor and public
            // setters, matching JSON keys to property names.
            DicData = JsonMapper.ToObject<Dictionary<string, List<SDItem>>>(BaseJsonIO.LoadFile(FILE_NAME));
        }

        private static readonly string FILE_NAME = "StageDigInfo";

        public List<string> GetImageTypes(string AreaName)
        {
            var ImageSytes = new List<string>();
            List<SDItem> mtl;
            // For an area not in the map, TryGetValue leaves mtl null and the Count below throws,
            // so callers must pass an area present in the file.
            DicData.TryGetValue(AreaName, out mtl);

            for (int i = 0; i < mtl.Count; i++)
            {
                ImageSytes.Add(mtl[i].ImageType);
            }

            return ImageSytes;
        }

        public List<string> GetImageValues(string AreaName)
        {
            var ImageSyutes = new List<string>();
            List<SDItem> mtl;
            DicData.TryGetValue(AreaName, out mtl);

            for (int i = 0; i < mtl.Count; i++)
            {
                ImageSyutes.Add(mtl[i].ImageValue);
            }

            return ImageSyutes;
        }

        /// <summary>
        /// The lists from GetImageTypes, GetImageValues and GetPosition line up by index, since
        /// each walks the same stored list in order. Each Position list is the stored instance, not
        /// a copy.
        /// </summary>
        public List<List<int>> GetPosition(string AreaName)
        {
            var posList = new List<List<int>>();
            List<SDItem> mtl;
            DicData.TryGetValue(AreaName, out mtl);

            for (int i = 0; i < mtl.Count; i++)
            {
                posList.Add(mtl[i].Position);
            }

            return posList;
        }

        public int DicDataCount(string AreaName)
        {
            List<SDItem> mtl;
            DicData.TryGetValue(AreaName, out mtl);
            // Gives the valid index range 0..count-1 for GetGoldCount and GetCaratCount.
            return mtl.Count;
        }

        public int GetGoldCount(string AreaName, int index)
        {
            List<SDItem> mtl;
            DicData.TryGetValue(AreaName, out mtl);
            // index must lie within 0..DicDataCount(AreaName)-1, or the list indexer throws.
            return mtl[index].Gold;
        }

        public int GetCaratCount(string AreaName, int index)
        {
            List<SDItem> mtl;
            DicData.TryGetValue(AreaName, out mtl);
            return mtl[index].Carat;
        }
    }

    public class SDItem
    {
        public SDItem() { }
        public string ImageType { get; set; }
        public string ImageValue { get; set; }
        public List<int> Position { get; set; }
        public int Gold { get; set; }
        public int Carat { get; set; }
        public int Character { get; set; }
        public List<List<int>> MaterialList { get; set; }
    }
}
