/*
 * Builds the guild-war map from server area data and keeps its tiles and border lines in step with
 * it. DataSetting reads cell and guild-id pairs and sorts each cell into one of three lists: the
 * player's guild, the first other guild, and every later guild. It then calls Init, which clones
 * the stage prefab onto each generated tile. Init tags each clone with StageID "1", "2" or "3" by
 * list, hooks camera drag and scroll, and draws borders through UpdateTileLine. When PlayRecords
 * reports a clear-record change, PlayRecordChange re-initialises every tile and redraws the
 * borders.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

public class GuildWarTileController : MonoBehaviour {

	public Camera camera;

	public TileGenerator tileGenerator;
	public GameObject stageGO;
	public UISprite MinimapMarking;

	PlayRecords.OnRecordChange callback;


	GameObject[] tileGOs;
	BaseTileObject[] tileObjs;
	Dictionary<int, int> StageAndIndex = new Dictionary<int, int>();
	SortedDictionary<int, int> PrevStageAndIndex = new SortedDictionary<int, int>();
	/// <summary>
	/// Maps a guild id string to one of the area lists below by reference, so a cell added through
	/// the dictionary lands in the field list itself.
	/// </summary>
	Dictionary<string, List<int>> GuildListInfo = new Dictionary<string, List<int>>();
	/// <summary>
	/// Cell indices held by the player's guild, then by the first and second other guilds found in
	/// the data; Init and the line checks read them through Contains.
	/// </summary>
	List<int> MyAreaList = new List<int>();
	List<int> Guild1AreaList = new List<int>();
	List<int> Guild2AreaList = new List<int>();

	List<int> activeList = new List<int>();

	/// <summary>
	/// Compared with "1" when an own-area border marks its neighbour tile as available.
	/// </summary>
	string CurrentIndex = "1";

	private PlayRecords playRecords
	{
		get { return MonoSingletonWithCreate<PlayRecords>.GetInstance; }
	}
	
	private StageBaseInfo stageInfo
	{
		get { return Singleton<StageBaseInfo>.GetInstance; }
	}

	private StageLinkInfo stageLinkInfo
	{
		get { return Singleton<StageLinkInfo>.GetInstance; }
	}

	private GuildNetworkManager net
	{
		get{ return MonoSingletonWithCreate<GuildNetworkManager>.GetInstance; } 
	}

	public void Init()
	{
		// カメラ移動・ズーム
		UICamera.onDrag += MoveCamera;
		UICamera.onScroll += ZoomCamera;

		tileGenerator.SetTileMode(true, string.Empty);
		tileGOs = tileGenerator.SetTiles();
		// The array is sized from the map data count but filled by row * totalCol + col, so that
		// count must be at least totalRow * totalCol.
		tileObjs = new BaseTileObject[Singleton<GuildMapInfo>.GetInstance.GetMapDataCount()];
		
		for(int col = 0 ; col < tileGenerator.totalCol ; ++col)
		{
			for(int row = 0 ; row < tileGenerator.totalRow ; ++row)
			{
				// Row-major numbering: with totalCol 10, row 2 and column 3 give index 23; tileGOs
				// and tileSprites use the same numbering.
				int index = row * tileGenerator.totalCol + col;
				
				GameObject stageObj = Instantiate(stageGO, Vector3.zero, Quaternion.identity) as GameObject;
				Transform tr = stageObj.transform;
				tr.SetParent(tileGOs[index].transform);
				tr.localPosition = Vector3.zero;
				tr.localScale = Vector3.one;
				stageObj.SetActive(true);
				stageObj.name = index.ToString();

				tileObjs[index] = stageObj.GetComponent<BaseTileObject>();
				// A cell in more than one list keeps the StageID of the last matching check ("3"
				// over "2" over "1"), while clear and available stay set if it was own area.
				if(MyAreaList.Contains(index))
				{
					tileObjs[index].StageID = "1";
					tileObjs[index].clear = true;
					tileObjs[index].available = true;
				}
				if(Guild1AreaList.Contains(index))
				{
					tileObjs[index].StageID = "2";
				}
				if(Guild2AreaList.Contains(index))
				{
					tileObjs[index].StageID = "3";
				}
				tileObjs[index].Init(tileGenerator.tileSprites[index]);
			}
		}

		for(int i = 0; i < MyAreaList.Count; i++)
		{
			tileObjs[MyAreaList[i]].clear = true;
		}
		
		// Starts the camera on a fixed tile, which requires at least 926 generated tiles.
		camera.transform.localPosition = tileGOs[925].transform.localPosition;

		callback = PlayRecordChange;
		playRecords.onClearRecordChange += callback;

		// Borders are drawn only once every tile exists, because the line check reads and
		// re-initialises neighbouring tiles.
		UpdateTileLine();

		// Each clone was activated when it was created, so hiding the template afterwards leaves
		// only the clones shown.
		stageGO.SetActive(false);
	}

	/** カメラを移動する */
	public void MoveCamera(GameObject go, Vector2 delta) {
		// Subtracting the drag delta moves the camera against the drag, so the map follows the
		// pointer; z is forced to 0.
		float x = camera.transform.localPosition.x - delta.x;
		float y = camera.transform.localPosition.y - delta.y;
		camera.transform.localPosition = new Vector3(x, y, 0);
	}
	
	/** カメラをズームする */
	public void ZoomCamera(GameObject go, float delta) {
		
		// The size is clamped to 0.5–1 before the step is added. For example, at 1 with delta 5 it
		// becomes 1.05, and the next scroll pulls it back to 1 first.
		if ( camera.orthographicSize > 1f ) {
			camera.orthographicSize = 1f;
		}
		if ( camera.orthographicSize < 0.5f ) {
			camera.orthographicSize = 0.5f;
		}
		
		camera.orthographicSize += 0.01f * delta;
	}

	void SetStageTileDir(int index)
	{
		int PrevIndex = -1;
		int nextIndex = index;
		
		// Only own-area cells get direction flags; for any other index the tile is left untouched.
		if(!MyAreaList.Contains(nextIndex))
		{
			return;
		}

		int StageID = 0;
		
		activeList.Clear();
		
		// Repeated entries do no harm, since only presence in activeList is tested below.
		for(int i = 0; i < MyAreaList.Count; i++)
		{
			// Codes 0 and 3 are the same column in the previous and next row; the other four codes
			// depend on column parity.
			if(!MyAreaList.Contains(nextIndex - tileGenerator.totalCol))
			{
				activeList.Add(0);
			}
			if(!MyAreaList.Contains(nextIndex + tileGenerator.totalCol))
			{
				activeList.Add(3);
			}

			int cellNum = nextIndex % tileGenerator.totalCol;
			// Odd columns take side cells from the same and next row, even columns from the same
			// and previous row. With totalCol 10, cell 23 checks 24, 34, 32 and 22 for codes 1, 2,
			// 4 and 5; cell 24 checks 15, 25, 23 and 13.
			if(cellNum % 2 == 1)
			{
				if(!MyAreaList.Contains(nextIndex + 1))
				{
					activeList.Add(1);
				}
				if(!MyAreaList.Contains(nextIndex + 1 + tileGenerator.totalCol))
				{
					activeList.Add(2);
				}
				if(!MyAreaList.Contains(nextIndex - 1 + tileGenerator.totalCol))
				{
					activeList.Add(4);
				}
				if(!MyAreaList.Contains(nextIndex - 1))
				{
					activeList.Add(5);
				}
			}
			else
			{
				if(!MyAreaList.Contains(nextIndex + 1 - tileGenerator.totalCol))
				{
					activeList.Add(1);
				}
				if(!MyAreaList.Contains(nextIndex + 1))
				{
					activeList.Add(2);
				}
				if(!MyAreaList.Contains(nextIndex - 1))
				{
					activeList.Add(4);
				}
				if(!MyAreaList.Contains(nextIndex - 1 - tileGenerator.totalCol))
				{
					activeList.Add(5);
				}
			}
		}
		for (int i=0; i < 6; ++i)
		{                          
			// Each of the six directions gets 1 when its neighbour lies outside the own area,
			// otherwise 0.
			tileObjs[index].SetDirection(i, System.Convert.ToInt32(activeList.Contains(i)));
		}
		
	}

	public void StartBattle(GameObject go)
	{
		// The stage info popup for this fixed stage id opens only when PlayRecords allows entry.
		if(MonoSingletonWithCreate<PlayRecords>.GetInstance.CheckEnterableStage("10101"))
		{
			GameObject CommonPopupGUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
			CommonPopupGUI.GetComponent<StageInfoUI>().SetStageInfo(int.Parse("10101"), null);
			CommonPopupGUI.GetComponent<UIView>().OpenUI();
		}
	}

	/// <summary>
	/// Re-runs Init on each tile so its look follows the new clear records, skips slots that never
	/// got a tile, then redraws all borders.
	/// </summary>
	void PlayRecordChange()
	{
		for(int col = 0 ; col < tileGenerator.totalCol ; ++col)
		{
			for(int row = 0 ; row < tileGenerator.totalRow ; ++row)
			{
				int index = row * tileGenerator.totalCol + col;
				
				if(tileObjs[index] == null)
					continue;
				
				tileObjs[index].Init(tileGenerator.tileSprites[index]);
				
			}
		}

		UpdateTileLine();
	}
	public void UpdateTileLine()
	{

		for(int col = 0 ; col < tileGenerator.totalCol ; ++col)
		{
			for(int row = 0 ; row < tileGenerator.totalRow ; ++row)
			{
				int index = row * tileGenerator.totalCol + col;
				// Neighbour indices are not bounds-checked here; at the map edge they can be negative
				// or past the end, and IsActiveTileLine only reads tileObjs for in-range cells
				// bordering MyAreaList.
				List<int> activeLineList = new List<int>();
				// Uses the same codes and neighbour offsets as SetStageTileDir: 0 is the previous
				// row, 3 the next row, and 1, 2, 4, 5 the parity-dependent side cells.
				int CheckIndex = index - tileGenerator.totalCol;
				if(IsActiveTileLine(index, CheckIndex))
				{
					activeLineList.Add(0);	
				}
				CheckIndex = index + tileGenerator.totalCol;
				if(IsActiveTileLine(index, CheckIndex))
				{
					activeLineList.Add(3);
				}
				if(col % 2 == 1)
				{
					CheckIndex = index + 1;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(1);
					}
					CheckIndex = index + 1 + tileGenerator.totalCol;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(2);
					}
					CheckIndex = index - 1 + tileGenerator.totalCol;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(4);
					}
					CheckIndex = index - 1;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(5);
					}
				}
				else
				{
					CheckIndex = index + 1 - tileGenerator.totalCol;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(1);
					}
					CheckIndex = index + 1;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(2);
					}
					CheckIndex = index - 1;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(4);
					}
					CheckIndex = index - 1 - tileGenerator.totalCol;
					if(IsActiveTileLine(index, CheckIndex))
					{
						activeLineList.Add(5);
					}
				}

				// Slots without a tile object still get their list built, but nothing is applied
				// to them.
				if(tileObjs[index] != null)
				{
					tileObjs[index].SetActiveLine(activeLineList);
				}
			}
		}
	}

	/// <summary>
	/// Returns true when Currentindex belongs to an area and CheckIndex is outside that same area,
	/// so that edge gets a border. A cell in none of the lists gives false. The checks for the two
	/// other guilds run last and overwrite the own-area result.
	/// </summary>
	bool IsActiveTileLine(int Currentindex, int CheckIndex)
	{
		bool result = false;

		bool include1 = MyAreaList.Contains(Currentindex);
		bool include2 = Guild1AreaList.Contains(Currentindex);
		bool include3 = Guild2AreaList.Contains(Currentindex);

		if(include1)
		{
			if(MyAreaList.Contains(CheckIndex))
			{
				result = false;
			}
			else
			{
				// An own-area border also changes the neighbour tile. An ocean neighbour returns
				// true at once. Any other in-range neighbour is marked available when CurrentIndex
				// is "1" and re-initialised, so UpdateTileLine alters tiles outside the own area.
				if(CheckIndex >= 0 && CheckIndex < tileObjs.Length && tileObjs[CheckIndex] != null)
				{
					if(tileGenerator.tileSprites[CheckIndex].spriteName.Contains("Ocean"))
					{
						return true;
					}
					tileObjs[CheckIndex].available = CurrentIndex.Equals("1");
					tileObjs[CheckIndex].Init(tileGenerator.tileSprites[CheckIndex]);
				}
				result = true;
			}
		}

		if(include2)
		{
			if(Guild1AreaList.Contains(CheckIndex))
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}

		if(include3)
		{
			if(Guild2AreaList.Contains(CheckIndex))
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Expects data's "data" field to be an array of entries with numeric "cell" and "gid"; each
	/// value is read as a float and truncated to int.
	/// </summary>
	public void DataSetting(JSONObject data)
	{
		JSONObject areaData = data.GetField("data");

		for (int i = 0 ; i < areaData.Count ; ++i)
		{
			int cell = (int)areaData[i].GetField("cell").f;
			int gid = (int)areaData[i].GetField("gid").f;
			// A guild id seen for the first time gets a list: the player's guild gets MyAreaList,
			// the first other guild Guild1AreaList, and every later guild Guild2AreaList. For
			// example, ids 7 (own), 12, 30 and 45 map to own, 1, 2 and 2.
			if(!GuildListInfo.ContainsKey(gid.ToString()))
			{
				if(MonoSingletonWithCreate<PlayerContext>.GetInstance.GuildID == gid)
					GuildListInfo.Add(gid.ToString(), MyAreaList);
				else if(!GuildListInfo.ContainsValue(Guild1AreaList))
					GuildListInfo.Add(gid.ToString(), Guild1AreaList);
				else
					GuildListInfo.Add(gid.ToString(), Guild2AreaList);
			}
			List<int> list;
			// The lookup always succeeds here, because a missing key was added just above.
			GuildListInfo.TryGetValue(gid.ToString(), out list);
			list.Add(cell);
		}

		// Init must run after the lists are filled, since it reads them; the lists and
		// GuildListInfo are never cleared, so repeated calls add to them.
		Init();
	}
}
