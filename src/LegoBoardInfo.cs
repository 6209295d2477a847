/*
 * Loads the LegoBoardInfo JSON and maps all of it onto one LegoBoardInfoInst. That object converts
 * between centred board coordinates and row/column grid indices, and looks up the
 * MatchingCoordinates table in either direction.
 */
using UnityEngine;


using System.Collections.Generic;
using LitJson;

// ReSharper disable once CheckNamespace

public class LegoBoardInfo : BaseJsonIO<LegoBoardInfo>
{
    private static readonly string FILE_NAME = "LegoBoardInfo";

    public LegoBoardInfo()
    {
        Load(FILE_NAME);
        // The loaded data is written back to JSON text so that JsonMapper can fill the typed
        // properties by name.
        inst = JsonMapper.ToObject<LegoBoardInfoInst>(data.ToJson());
    }

    public LegoBoardInfoInst inst
    {
        get;
        private set;
    }

    public class Cell
    {
        public bool Invalid
        {
            get;
            set;
        }

        public string SpriteName
        {
            get;
            set;
        }

        public int VipLimit
        {
            get;
            set;
        }

        public int EvolutionLimit
        {
            get;
            set;
        }

        public int PromoteLimit
        {
            get;
            set;
        }
    }
}

public class LegoBoardInfoInst
{
    public Dictionary<string, LegoBoardInfo.Cell> Tiles
    {
        get;
        set;
    }

    public List<List<string>> Coordinates
    {
        get;
        set;
    }

    public int BoardWidth
    {
        get;
        set;
    }
    public int BoardHeight
    {
        get;
        set;
    }
    public List<List<int>> MatchingCoordinates
    {
        get;
        set;
    }

    public int GetMatchingIndex(IntVector2 coord)
    {
        // Converts to grid indices first; MatchingCoordinates is indexed row first, as [y][x].
        coord = CoordToIndex(coord);
        if (coord.x < 0 || coord.y < 0 || coord.x >= BoardWidth || coord.y >= BoardHeight)
        {
            Debug.LogErrorFormat("Index out of bound => Map size is ({0},{1}) but coordinate is {2}", BoardWidth, BoardHeight, coord.ToString());
            return -1;
        }
        return MatchingCoordinates[coord.y][coord.x];
    }

    /// <summary>
    /// Scans rows top to bottom and returns the first cell holding index. When no cell does, it
    /// logs and returns zero, which is also the coordinate of the centre cell.
    /// </summary>
    public IntVector2 GetMatchingCoord(int index)
    {
        for (var i = 0; i < BoardHeight; i++)
        {
            for (var j = 0; j < BoardWidth; j++)
            {
                if (MatchingCoordinates[i][j] == index)
                {
                    return IndexToCoord(j, i);
                }
            }
        }
        Debug.LogError("No Matching coordinate");
        return IntVector2.zero;
    }

    /// <summary>
    /// Shifts the origin to the grid centre and flips y so that rows grow downward; on a 7 by 9
    /// board, (0,0) maps to (3,4) and (1,-2) maps to (4,6).
    /// </summary>
    public IntVector2 CoordToIndex(IntVector2 coord)
    {
        return new IntVector2(
                    coord.x + Mathf.FloorToInt(BoardWidth / 2),
                    Mathf.FloorToInt(BoardHeight / 2) - coord.y);
    }

    /// <summary>
    /// Inverse of CoordToIndex: index (4,6) on the same 7 by 9 board gives back (1,-2).
    /// </summary>
    public IntVector2 IndexToCoord(int x, int y)
    {
        return new IntVector2(
                    x - Mathf.FloorToInt(BoardWidth / 2),
                    Mathf.FloorToInt(BoardHeight / 2) - y);
    }
}
