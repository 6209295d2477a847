using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

/// <summary>
/// The board tab of the Lego view: the hexagonal board of LegoBoardInfo, one LegoCell per entry
/// of its Coordinates, on which LegoBrick pieces are placed by board coordinate. A piece placed at
/// a coordinate puts its first cell there and each further cell one hex step on along its
/// directions (HexaDirection.GetCoord), so a placement is refused when any of its cells falls off
/// the board, on an invalid or locked cell, or on a cell another piece holds.
/// </summary>
public class LegoBoard : MonoBehaviour
{
	[SerializeField]
	private Transform cellRoot;
	[SerializeField]
	private GameObject baseCell;

	public int hexagon_sprite_w;
	public int hexagon_sprite_h;

	CommonHeroInfo heroInfo;

	// Keyed by the coordinate's text, since IntVector2 does not hash by value.
	Dictionary<string, LegoBoardInfo.Cell> cellInfos;
	Dictionary<string, LegoBrick> occupied = new Dictionary<string, LegoBrick>();
	Dictionary<LegoBrick, BrickData> placed = new Dictionary<LegoBrick, BrickData>();

	/// <summary>
	/// Pieces are only placed here: the hero in the replies carries its brick ids (equiped_legoes)
	/// without board positions, and no protocol in the tree saves a layout, so every piece on the
	/// board is an unconfirmed change.
	/// </summary>
	public bool modified
	{
		get { return placed.Count != 0; }
	}

	public void OpenLegoBaord(CommonHeroInfo _heroInfo)
	{
		heroInfo = _heroInfo;

		if (cellInfos == null)
			CreateBoard();

		// Locks depend on the hero's evolution and promote, and on the VIP level.
		foreach (LegoCell cell in cellRoot.GetComponentsInChildren<LegoCell>(true))
		{
			cell.Refresh(heroInfo);
		}
	}

	/// <summary>
	/// Leaving the tab drops the unconfirmed pieces. Their list counts were only local, and
	/// LegoView refreshes the brick list right after this.
	/// </summary>
	public void OnChangeView()
	{
		foreach (LegoBrick brick in placed.Keys)
		{
			if (brick != null)
				Destroy(brick.gameObject);
		}

		placed.Clear();
		occupied.Clear();
	}

	public bool SetOnBoard(IntVector2 coord, LegoBrick brick)
	{
		List<IntVector2> brickCells = GetBrickCells(coord, brick);

		for (int i = 0; i < brickCells.Count; i++)
		{
			if (!IsFree(brickCells[i], brick))
				return false;
		}

		for (int i = 0; i < brickCells.Count; i++)
		{
			occupied[brickCells[i].ToString()] = brick;
		}
		placed[brick] = new BrickData(brick.brickInst.Id, coord);

		return true;
	}

	/// <summary>
	/// Succeeds only for the coordinate the piece was placed at.
	/// </summary>
	public bool SetOffBoard(IntVector2 coord, LegoBrick brick)
	{
		BrickData data;
		if (!placed.TryGetValue(brick, out data) || data.startPos != coord)
			return false;

		List<IntVector2> brickCells = GetBrickCells(coord, brick);
		for (int i = 0; i < brickCells.Count; i++)
		{
			occupied.Remove(brickCells[i].ToString());
		}
		placed.Remove(brick);

		return true;
	}

	/// <summary>
	/// The board coordinates a piece covers when its first cell is at coord, following the piece's
	/// path of directions; the parity of each row reached decides the next step's offset.
	/// </summary>
	List<IntVector2> GetBrickCells(IntVector2 coord, LegoBrick brick)
	{
		List<IntVector2> result = new List<IntVector2>();
		IntVector2 current = coord;
		result.Add(current);

		for (int i = 0; i < brick.dirs.Count; i++)
		{
			current = HexaDirection.GetCoord(current, brick.dirs[i]);
			result.Add(current);
		}

		return result;
	}

	bool IsFree(IntVector2 coord, LegoBrick brick)
	{
		LegoBoardInfo.Cell cell;
		if (!cellInfos.TryGetValue(coord.ToString(), out cell))
			return false;

		if (cell.Invalid || !IsUnlocked(cell))
			return false;

		LegoBrick other;
		if (occupied.TryGetValue(coord.ToString(), out other) && other != brick)
			return false;

		return true;
	}

	/// <summary>
	/// The same limits LegoCell draws as blocked.
	/// </summary>
	bool IsUnlocked(LegoBoardInfo.Cell cell)
	{
		return cell.VipLimit <= MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel
			&& cell.EvolutionLimit <= heroInfo.evolution
			&& cell.PromoteLimit <= heroInfo.promote;
	}

	/// <summary>
	/// Coordinates rows are indexed by y, then x, like MatchingCoordinates. Each cell is placed the
	/// way LegoBrick lays out its own cells, odd rows half a cell to the left.
	/// </summary>
	void CreateBoard()
	{
		LegoBoardInfoInst info = Singleton<LegoBoardInfo>.GetInstance.inst;
		cellInfos = new Dictionary<string, LegoBoardInfo.Cell>();

		for (int y = 0; y < info.BoardHeight; y++)
		{
			for (int x = 0; x < info.BoardWidth; x++)
			{
				string cellId = info.Coordinates[y][x];
				LegoBoardInfo.Cell cellInfo = info.Tiles[cellId];
				IntVector2 coord = info.IndexToCoord(x, y);

				GameObject go = (GameObject)Instantiate(baseCell, Vector3.zero, Quaternion.identity);
				go.SetActive(true);
				go.transform.SetParent(cellRoot);
				go.transform.localScale = Vector3.one;
				if (coord.y % 2 == 0)
				{
					go.transform.localPosition = new Vector3(hexagon_sprite_w * coord.x, hexagon_sprite_h * coord.y);
				}
				else
				{
					go.transform.localPosition = new Vector3(hexagon_sprite_w * (coord.x - 0.5f), hexagon_sprite_h * coord.y);
				}

				go.GetComponent<LegoCell>().SetCell(cellInfo, coord, cellId);
				cellInfos.Add(coord.ToString(), cellInfo);
			}
		}
	}
}
