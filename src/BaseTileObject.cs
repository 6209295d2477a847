/*
 * Abstract map-tile base holding clear, availability and area flags, cell outline sprites and
 * stage data, with subclasses supplying init, update, outline and direction behaviour.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public abstract class BaseTileObject : MonoBehaviour
{
    public bool clear;
    public bool available;
    public bool ConflictArea;
    public bool WaitingArea;
    public UISprite[] cellLines;

    /// <summary>
    /// Outline colours are 0–255 RGB channels divided by 255, e.g. 22, 255, 173 for occupied lines.
    /// </summary>
    [HideInInspector]
    public Color occupyLineColor = new Color(22.0f / 255.0f, 255.0f / 255.0f, 173.0f / 255.0f);
    [HideInInspector]
    public Color EnemyLineColor = new Color(255.0f / 255.0f, 22.0f / 255.0f, 27.0f / 255.0f);
    [HideInInspector]
    public Color EnemyLine2Color = new Color(33.0f / 255.0f, 153.0f / 255.0f, 255.0f / 255.0f);

    public string StageID;
    protected TELRIVIO.StageBaseInfo.StageAndRank[] RequestStage;
    public LitJson.JsonData data;

    public abstract bool Init(UISprite tile);
    public abstract bool UpdateTile(LitJson.JsonData objData);
    public abstract bool SetActiveLine(List<int> ActiveLineList);
    public abstract void SetDirection(int dir, int NextStageID);
}
