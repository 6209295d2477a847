/*
 * Turns LegoBaseInfo JSON entries into LegoBrickInst objects and caches them by id. GetBrickInst
 * builds an entry through DataToInst on first request and returns the cached object afterwards.
 * GetAllBrickInst forces every top-level key through that path and then returns the cache's
 * values. GetBrickStat reads the stats of one cached brick.
 */
using System.Linq;
using LitJson;
using UnityEngine;

using System.Collections.Generic;
using TELRIVIO;
// ReSharper disable once CheckNamespace

public class LegoBaseInfo : BaseJsonIO<LegoBaseInfo>
{
    private static readonly string FILE_NAME = "LegoBaseInfo";
    private Dictionary<string, LegoBrickInst> bricks;

    public LegoBaseInfo()
    {
        Load(FILE_NAME);
        bricks = new Dictionary<string, LegoBrickInst>();
    }

    public List<LegoBrickInst> GetAllBrickInst()
    {
        // Iterates over a snapshot of the keys; the loop exists only to fill the cache as a side
        // effect.
        var keysCopy = data.Keys.ToArray();
        foreach (var id in keysCopy)
        {
            var inst = GetBrickInst(id);
        }

        return bricks.Values.ToList();
    }

    public LegoBrickInst GetBrickInst(string id)
    {
        if (!bricks.ContainsKey(id))
        {
            bricks.Add(id, DataToInst(id));
        }
        return bricks[id];
    }

    public CommonStats GetBrickStat(string id)
    {
        return GetBrickInst(id).LegoStatus;
    }

    private LegoBrickInst DataToInst(string key)
    {
        var jsonData = data.GetField(key);
        var inst = new LegoBrickInst();
        inst.Id = key;

        // spritename
        inst.SpriteName = jsonData.GetField("SpriteName").ToString();

        // dirs
        inst.Dirs = new List<HexaDirection.HexaDirectionEnum>();
        var dirsArray = jsonData.GetField("LegoBricks");
        for (var i = 0; i < dirsArray.Count; i++)
        {
            // Each array element is an integer read as a HexaDirectionEnum value.
            inst.Dirs.Add((HexaDirection.HexaDirectionEnum)(int)dirsArray[i]);
        }

        // cells
        inst.Cells = new List<IntVector2>();
        // Cells start at the origin and each direction steps from the previous cell, so Cells has
        // one more entry than Dirs. With Dirs [d1, d2] the cells are the origin, GetCoord(origin,
        // d1), and GetCoord of that result with d2.
        var coord = IntVector2.zero;
        inst.Cells.Add(coord);
        for (var i = 0; i < inst.Dirs.Count; i++)
        {
            coord = HexaDirection.GetCoord(coord, inst.Dirs[i]);
            inst.Cells.Add(coord);
        }

        // stat
        inst.LegoStatus = new CommonStats(jsonData.GetField("LegoStatus"),0);

        // names
        inst.Name = jsonData.GetField("Name").ToString();
        inst.Description = jsonData.GetField("Description").ToString();
        inst.Icon = jsonData.GetField("Icon").ToString();

        return inst;
    }
}
    /// <summary>
    /// Plain holder for one brick's parsed data, filled by DataToInst; Cells are offsets relative
    /// to the first cell at zero.
    /// </summary>
    public class LegoBrickInst
    {
        public string Id
        {
            get;
            set;
        }

        public string SpriteName
        {
            get;
            set;
        }

        public List<IntVector2> Cells
        {
            get;
            set;
        }

        public List<HexaDirection.HexaDirectionEnum> Dirs
        {
            get;
            set;
        }

        public CommonStats LegoStatus
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
        public string Icon
        {
            get;
            set;
        }
    }
