/*
 * A Unity tool for assigning stage IDs to map tiles area by area and saving the result as JSON.
 * Awake lists the areas, and SetStage switches to one: it stores the previous area's tile
 * assignments in resultData, lists the new area's stages, regenerates the tiles and restores any
 * saved labels. Picking a stage through SetStageID also lists the matching reward stages.
 * ClickTile records a Type/StageID entry for a tile into areaData. ExportJson writes every area's
 * entries to a file. SetStage must run before ClickTile, because areaData stays null until then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TELRIVIO;

public class CellDataManager : MonoBehaviour
{
    public UIGrid StageListGrid;
    public UIGrid grid;
    public UIGrid rewardGrid;
    public GameObject StageID;
    public GameObject rewardStageObj;
    public GameObject AreaListItem;

    private TileGenerator tileGenerator;
    private string SelectRewardStageID = string.Empty;
    private string SelectStageID = string.Empty;
    private string SelectAreaID = string.Empty;
    /// <summary>
    /// Maps a tile index, as a string, to its Type/StageID entry for the area in SelectAreaID.
    /// </summary>
    Dictionary<string, LitJson.JsonData> areaData;
    private Color BossZoneColor = Color.red;
    private bool isStageData = true;
    private LitJson.JsonData TileData = new LitJson.JsonData();
    private Queue<string> RewardStageIdQueue = new Queue<string>();
    /// <summary>
    /// Keyed by area ID; each value is that area's tile map, in the same form as areaData.
    /// </summary>
    Dictionary<string, Dictionary<string, LitJson.JsonData>> resultData = new Dictionary<string, Dictionary<string, LitJson.JsonData>>();



    void Awake()
    {
        tileGenerator = GameObject.Find("Tiles").GetComponent<TileGenerator>();
        List<string> area = Singleton<StageListInfo>.GetInstance.GetMainStageAreaList();

        for (int i = 0; i < area.Count; i++)
        {
            GameObject go = (GameObject)Instantiate(AreaListItem, Vector3.zero, Quaternion.identity);

            UILabel label = go.GetComponentInChildren<UILabel>();
            if (label != null)
            {
                label.text = area[i];
                label.color = Color.white;
            }
            go.name = area[i];
            StageListGrid.AddChild(go.transform);
            go.transform.localScale = Vector3.one;
        }

    }

    public void SetStage(GameObject go)
    {
        // An area is stored only the first time it is left. A revisited area needs no second add,
        // because the loop below points areaData at the stored dictionary, so later clicks change
        // that entry in place.
        if (areaData != null && areaData.Count != 0)
        {
            if (!resultData.ContainsKey(SelectAreaID))
            {
                resultData.Add(SelectAreaID, areaData);
            }
        }
        // A fresh map is used for an area with no stored data; the restore loop replaces it when
        // stored data exists.
        areaData = new Dictionary<string, LitJson.JsonData>();
        SelectAreaID = go.name;

        List<Transform> childList = grid.GetChildList();
        for (int i = 0; i < childList.Count; i++)
        {
            grid.RemoveChild(childList[i]);
            DestroyImmediate(childList[i].gameObject);
        }

        int[] stageId = Singleton<StageListInfo>.GetInstance.GetMainStageIDList(go.name);
        for (int i = 0; i < stageId.Length; i++)
        {
            GameObject stageGO = (GameObject)Instantiate(StageID, Vector3.zero, Quaternion.identity);
            UILabel label = stageGO.GetComponentInChildren<UILabel>();
            if (label != null)
            {
                label.text = stageId[i].ToString();
                label.color = Color.white;
            }
            stageGO.name = stageId[i].ToString();
            grid.AddChild(stageGO.transform);
            stageGO.transform.localScale = Vector3.one;
        }
        tileGenerator.RemoveAllTiles();
        tileGenerator.SetTileMode(false, go.name);
        GameObject[] setTile = tileGenerator.SetTiles();
        // Tile index i matches the key i.ToString(), so tile 3 gets its label from the entry under
        // "3". An area with no tiles keeps the fresh, empty map.
        for (int i = 0; i < setTile.Length; i++)
        {
            if (resultData.ContainsKey(SelectAreaID))
            {
                resultData.TryGetValue(SelectAreaID, out areaData);
                if (areaData.ContainsKey(i.ToString()))
                {
                    LitJson.JsonData temp;
                    areaData.TryGetValue(i.ToString(), out temp);

                    if (temp == null)
                        continue;
                    setTile[i].GetComponentInChildren<UILabel>().text = temp["StageID"].ToString();
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the reward list from the stage table. It shows keys whose first character is '8'
    /// and whose first required stage equals SelectStageID.
    /// </summary>
    public void SelectRewardData()
    {
        List<Transform> childList = rewardGrid.GetChildList();
        for (int i = 0; i < childList.Count; i++)
        {
            rewardGrid.RemoveChild(childList[i]);
            DestroyImmediate(childList[i].gameObject);
        }
        // The grid is cleared before this check, so with no stage selected the reward list is left
        // empty.
        if (SelectStageID.Length == 0)
        {
            Debug.Log("Please Select Stage ID ");
            return;
        }
        isStageData = true;
        LitJson.JsonData stageData = Singleton<StageBaseInfo>.GetInstance.GetJsonData();
        System.Collections.Generic.ICollection<string> keyColl = stageData.Keys;
        foreach (string k in keyColl)
        {
            if (k[0] == '8')
            {
                StageBaseInfo.StageAndRank[] list = Singleton<StageBaseInfo>.GetInstance.GetRequiredStageList(k);

                var stageId = list[0].stageId.ToString();
                if (SelectStageID.Equals(stageId))
                {
                    GameObject go = (GameObject)Instantiate(rewardStageObj, Vector3.zero, Quaternion.identity);

                    UILabel label = go.GetComponentInChildren<UILabel>();
                    if (label != null)
                    {
                        label.text = k;
                        label.color = Color.white;
                    }
                    go.name = k;
                    // A new stage's reward list clears the reward selection, so a reward ID from
                    // an earlier stage cannot be placed.
                    SelectRewardStageID = string.Empty;
                    RewardStageIdQueue.Enqueue(k);
                    rewardGrid.AddChild(go.transform);
                    go.transform.localScale = Vector3.one;
                }
            }
        }
    }

    /// <summary>
    /// Selecting a stage also refreshes the reward list for that stage.
    /// </summary>
    public void SetStageID(GameObject go)
    {
        Debug.Log(go.name);
        SelectStageID = go.name;
        SelectRewardData();
    }

    public void SetRewardStageID(GameObject go)
    {
        Debug.Log(go.name);
        SelectRewardStageID = go.name;
    }

    /// <summary>
    /// The tile's object name is parsed as its index, so a non-numeric name makes Convert.ToInt32
    /// throw. Tiles whose atlas is "grid" take the selected reward stage ID, and all other tiles
    /// take the selected stage ID. The method returns without changes when the needed selection is
    /// empty.
    /// </summary>
    public void ClickTile(GameObject go, GameObject checkObj)
    {
        UILabel uiLabel = null;

        int tileNum = System.Convert.ToInt32(go.name);
        LitJson.JsonData pushData = new LitJson.JsonData();
        string atlasTileName = tileGenerator.GetTileAtlas(tileNum);

        if (!atlasTileName.Equals("grid"))
        {
            if (SelectStageID.Length == 0)
            {
                Debug.Log("please selcet Stage ID ");
                return;
            }
            pushData["Type"] = "Stage";
            pushData["StageID"] = SelectStageID;
        }
        else
        {
            if (SelectRewardStageID.Length == 0)
            {
                Debug.Log("please selcet reward Stage ID ");
                return;
            }
            pushData["Type"] = "grid";
            pushData["StageID"] = SelectRewardStageID;
        }

        // The tile label is updated before the map, so the label and the stored entry always show
        // the same ID.
        uiLabel = tileGenerator.GetTile(tileNum).GetComponentInChildren<UILabel>();
        uiLabel.text = pushData["StageID"].ToString();
        // Removing and then adding the key means the last click on a tile overwrites any earlier
        // entry.
        if (areaData.ContainsKey(tileNum.ToString()))
        {
            areaData.Remove(tileNum.ToString());
            areaData.Add(tileNum.ToString(), pushData);
        }
        else
        {
            areaData.Add(tileNum.ToString(), pushData);
        }

    }


    /// <summary>
    /// Only the tiles are removed. areaData and resultData keep their entries, so ExportJson still
    /// writes them.
    /// </summary>
    public void Clear()
    {
        tileGenerator.RemoveAllTiles();
    }

    /// <summary>
    /// Output shape is {areaID: {tileIndex: {Type, StageID}}}. The current area is added first if
    /// it was never stored by SetStage.
    /// </summary>
    public void ExportJson()
    {
        LitJson.JsonData sendData = new LitJson.JsonData();

        if (areaData != null && areaData.Count != 0 && !resultData.ContainsKey(SelectAreaID))
        {
            resultData.Add(SelectAreaID, areaData);
        }

        foreach (string areaID in resultData.Keys)
        {

            Dictionary<string, LitJson.JsonData> stageId;
            resultData.TryGetValue(areaID, out stageId);
            LitJson.JsonData differentArea = new LitJson.JsonData();
            foreach (string stage in stageId.Keys)
            {
                LitJson.JsonData tempData;
                stageId.TryGetValue(stage, out tempData);
                LitJson.JsonData differentZone = new LitJson.JsonData();
                // Only Type and StageID are copied into the output, both as strings.
                differentZone["Type"] = tempData["Type"].ToString();
                differentZone["StageID"] = tempData["StageID"].ToString();
                differentArea[stage] = differentZone;
            }
            sendData[areaID] = differentArea;
        }

        string filename = null;
        filename = Application.dataPath + "/StageData2.json";
        string jsonstring = sendData.ToJson();
        Debug.Log(jsonstring);
        // The file StageData2.json under Application.dataPath is overwritten on each export.
        System.IO.File.WriteAllText(filename, jsonstring);

    }
}
