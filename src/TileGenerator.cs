/*
 * Builds a staggered grid of tile objects from map data for either a stage or a guild war map.
 * SetTileMode must run first: it picks the data source and stores the map codes, tile count and
 * grid size. SetTiles then uses these to clone baseTile, place each clone, and set its image and
 * draw depth. In every method, cells are indexed row by row as row * totalCol + col.
 * RemoveAllTiles destroys the clones and resets the count.
 */
using UnityEngine;
using TELRIVIO;
using System.Collections.Generic;

public class TileGenerator : MonoBehaviour
{
    [SerializeField]
	private Transform	parent;
	[SerializeField]
	private Vector2		CellSize;
	[SerializeField]
	private GameObject	baseTile;

	private GameObject[]	tileGOs;
	private Transform[]		tileTrans;
	public UISprite[]		tileSprites;

	private bool Instantiated = false;

	private int _totalRow;
	private int _totalCol;

	public int totalRow
	{
		get
		{
			return _totalRow;
		}
		private set
		{
			_totalRow = value;
		}
	}

	public int totalCol
	{
		get
		{
			return _totalCol;
		}
		private set
		{
			_totalCol = value;
		}
	}

	int TileCount;

	List<int> mapData;

	bool isGuildWarTile;

	string StageAreaName;

	public void OnDestory()
    {
		if (Instantiated)
		{
			Instantiated = false;
			tileGOs = null;
			tileTrans = null;
			tileSprites = null;
		}
    }

	public void SetTileMode(bool isGuildMap, string stageAreaName)
	{
		StageAreaName = stageAreaName;
		if (isGuildMap)
		{
			isGuildWarTile = true;
			mapData = GuildMapInfo.GetInstance.GetMapData();
			TileCount = GuildMapInfo.GetInstance.GetMapDataCount();
			totalRow = GuildMapInfo.GetInstance.GetMapSizeY();
			totalCol = GuildMapInfo.GetInstance.GetMapSizeX();
		}
		else
		{
			isGuildWarTile = false;
			mapData = StageTileInfo.GetInstance.GetMapData(StageAreaName);
			TileCount = StageTileInfo.GetInstance.GetMapDataCount();
			totalRow = StageTileInfo.GetInstance.GetMapSizeY();
			totalCol = StageTileInfo.GetInstance.GetMapSizeX();
		}
	}

	public GameObject[] SetTiles()
	{
		// The arrays are sized by TileCount, which must be at least totalRow * totalCol for the
		// placement loop below.
		tileGOs = new GameObject[TileCount];
		tileTrans = new Transform[TileCount];
		tileSprites = new UISprite[TileCount];

		for (int i = 0; i < TileCount; i++)
		{
			GameObject clone = Instantiate(baseTile, Vector3.zero, Quaternion.identity) as GameObject;
			// baseTile is deactivated at the end of this method, so later calls clone an inactive
			// template; activating each clone undoes that.
			clone.SetActive(true);

			tileGOs[i] = clone;
			tileTrans[i] = clone.transform;
			tileTrans[i].SetParent(parent, true);
			tileTrans[i].localScale = Vector3.one;
			tileSprites[i] = clone.GetComponent<UISprite>();

		}

		for (int i = 0; i < totalCol; i++)
		{
			
			for (int j = 0; j < totalRow; j++)
			{
				int index = j * totalCol + i ;
				tileGOs[index].name = index.ToString();

				// Odd columns sit half a cell lower. For example, with totalCol 4, row 2 and
				// column 1 give index 9 at (CellSize.x, -2.5 * CellSize.y).
				if (i % 2 == 0)
				{
					tileTrans[index].localPosition = new Vector3(i * CellSize.x, -(j * CellSize.y), 0);
				}
				else
				{
					tileTrans[index].localPosition = new Vector3(i * CellSize.x, -((j * CellSize.y) + (CellSize.y / 2)), 0);
				}

				// Lower rows draw above higher ones, and within a row left tiles draw above right
				// ones. With totalCol 4, row 0 gets depths 4 down to 1 and row 1 gets 8 down to 5.
				int depth = ((j + 1) * (totalCol)) - i;
				// Map value 0 gives code -1 and leaves the cell hidden; any other value v uses
				// tile code v - 1.
				string tileCode = (mapData[index] - 1).ToString();
				if (tileCode != "-1")
				{
					tileGOs[index].GetComponent<BaseTile>().SetImage(StageAreaName, tileCode, isGuildWarTile, depth + 2);
				}
				else
				{
					tileGOs[index].SetActive(false);
				}

				BaseTile tile = tileGOs[index].GetComponent<BaseTile>();
				// Grid lines are turned on only for guild maps, on every cell, hidden ones
				// included.
				if (isGuildWarTile)
				{
					tile.ActiveLine(true);
					tile.SetBaseTileLineDepth(depth + 1);
				}
			}
		}
		baseTile.SetActive(false);

		return tileGOs;
	}

	/// <summary>
	/// Turns a zero-based index into spreadsheet-style letters. Tracing 27: value becomes 28, then
	/// 27 yields B and 1, then 0 yields A, giving AB. A negative value returns an empty string.
	/// </summary>
	public static string IntToLetter(int value)
	{
		value++;
		string result = string.Empty;
		while (--value >= 0)
		{
			result = (char)('A' + value % 26) + result;
			value /= 26;
		}
		return result;
	}

	/// <summary>
	/// Always uses stage mode, never the guild map.
	/// </summary>
	public void StartTileGenerator(string StageName)
	{
		SetTileMode(false, StageName);
		SetTiles();
	}

	public void ViewLabel(bool isView)
	{
		for (int i = 0; i < totalCol; i++)
		{
			for (int j = 0; j < totalRow; j++)
			{
				int index = j * totalCol + i;
				
				// Assumes every tile has a UILabel child; hidden tiles are included, because
				// the search is told to include inactive objects.
				tileGOs[index].GetComponentInChildren<UILabel>(true).gameObject.SetActive(isView);
			}
		}
	}

	public string GetTileAtlas(int index)
	{
		// Uses the same code rule as SetTiles: empty cells return null, and image names always
		// come from the stage tile data.
		string tileCode = (mapData[index] - 1 ).ToString();
		if (tileCode != "-1")
		{
			return StageTileInfo.GetInstance.GetImageName(StageAreaName, tileCode);
		}
		else
			return null;
	}

	public GameObject GetTile(int index)
	{
		return tileGOs[index];
	}

	public bool RemoveAllTiles()
	{
		
		// Each clone is destroyed at once rather than at the end of the frame. baseTile is left
		// inactive afterwards.
		for (int i = 0; i < TileCount; i++)
		{      
			DestroyImmediate(tileGOs[i]);
		}
		tileGOs = null;
		tileTrans = null;
		tileSprites = null;
		TileCount = 0;

		return true;
	}

}
