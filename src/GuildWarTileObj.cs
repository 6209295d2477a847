/*
 * Draws one guild-war map tile from the flags it inherits: clear, available, StageID, ConflictArea
 * and WaitingArea. Init picks the tile tint and which overlays are visible, such as edges, the
 * area line, minimap marker, and conflict or waiting lines. It ends with SetDepth, which stacks
 * the overlays above the tile's depth. SetActiveLine then shows the border segments the controller
 * computed, coloured and layered by StageID.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class GuildWarTileObj : BaseTileObject {

	public UISprite greenEdge;
	public UISprite redEdge;
	public UI2DSprite AttackCellEffect;
	public UISprite ConflictAreaLine;
	public UISprite adventureLine;
	public UISprite WaitingAreaLine;
	public UISprite MinimapMarking;
	public TweenAlpha MinimapMarkingAni;
	
	public string type;	// 探索モード
	public bool boss = false;	// ボスステージ(シップ強制終了ボタン)

	int Dir;

	public override bool Init(UISprite tile)
	{
		// Falls back to the TweenAlpha on the marker's own object when none is assigned.
		if(MinimapMarkingAni == null)
		{
			MinimapMarkingAni = MinimapMarking.gameObject.GetComponent<TweenAlpha>();
		}
		// The controller calls Init again on record changes and from border checks, so the area
		// line and marker are switched off first and only turned back on when the state needs
		// them.
		adventureLine.gameObject.SetActive(false);
		MinimapMarking.gameObject.SetActive(false);
		if(clear)
		{
			greenEdge.gameObject.SetActive(false);
			redEdge.gameObject.SetActive(false);
			ConflictAreaLine.gameObject.SetActive(false);
		}
		else
		{
			greenEdge.gameObject.SetActive(false);
			redEdge.gameObject.SetActive(true);
		}

		// Three states: own cleared area in full colour with own-colour markings; available but
		// not cleared in full colour without the red edge; anything else dimmed to half
		// brightness, with enemy colours for StageID "2" or "3".
		if(available && clear)
		{
			tile.color = new Color(1f, 1f, 1f, 1f);
			adventureLine.gameObject.SetActive(true);
			adventureLine.color = occupyLineColor;
			MinimapMarking.gameObject.SetActive(true);
			MinimapMarking.color = occupyLineColor;
			MinimapMarkingAni.enabled = false;
		}
		else if(available && !clear)
		{
			tile.color = new Color(1f, 1f, 1f, 1f);
			redEdge.gameObject.SetActive(false);
		}
		else
		{
			// 行ったことがないエリアは暗くする
			tile.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			if(StageID.Equals("3"))
			{
				adventureLine.gameObject.SetActive(true);
				adventureLine.color = EnemyLine2Color;
				MinimapMarking.gameObject.SetActive(true);
				MinimapMarking.color = EnemyLine2Color;
				MinimapMarkingAni.enabled = false;
			}
			if(StageID.Equals("2"))
			{
				adventureLine.gameObject.SetActive(true);
				adventureLine.color = EnemyLineColor;
				MinimapMarking.gameObject.SetActive(true);
				MinimapMarking.color = EnemyLineColor;
				MinimapMarkingAni.enabled = false;
			}
		}
		// Ocean tiles end up dimmed with the red edge, whatever the state above chose.
		if(tile.spriteName.Contains("Ocean"))
		{
			redEdge.gameObject.SetActive(true);
			tile.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		// Conflict takes precedence over waiting, and either applies only to tiles not cleared;
		// the marker turns red or yellow and its alpha tween starts.
		if(ConflictArea && !clear)
		{
			WaitingAreaLine.gameObject.SetActive(false);
			ConflictAreaLine.gameObject.SetActive(true);
			MinimapMarking.gameObject.SetActive(true);
			MinimapMarking.color = Color.red;
			MinimapMarkingAni.Play();
		}
		else if(WaitingArea && !clear)
		{
			ConflictAreaLine.gameObject.SetActive(false);
			WaitingAreaLine.gameObject.SetActive(true);
			MinimapMarking.gameObject.SetActive(true);
			MinimapMarking.color = Color.yellow;
			MinimapMarkingAni.Play();
		}

		SetDepth(tile.depth);

		return true;
	}

	public override bool UpdateTile(JsonData objData)
	{
		return true;
	}

	public override bool SetActiveLine(List<int> ActiveLineList)
	{
		for(int i = 0; i < this.cellLines.Length; i++)
		{
			if(ActiveLineList.Contains(i))
			{
				this.cellLines[i].gameObject.SetActive(true);
				// Enemy borders are drawn far above own ones, and the second enemy above the
				// first. With WaitingAreaLine at depth 44: own 74, first enemy 1044, second enemy
				// 1045.
				if(StageID == "1")
				{
					cellLines[i].depth = WaitingAreaLine.depth + 30;
					cellLines[i].color = occupyLineColor;
				}
				if(StageID == "2")
				{
					cellLines[i].depth = WaitingAreaLine.depth + 1000;
					cellLines[i].color = EnemyLineColor;
				}
				if(StageID == "3")
				{
					cellLines[i].depth = WaitingAreaLine.depth + 1001;
					cellLines[i].color = EnemyLine2Color;
				}
			}
			else
			{
				this.cellLines[i].gameObject.SetActive(false);
			}
		}
		return true;
	}

	public override void SetDirection(int dir, int NextStageID)
	{
	}

	

	private
	void SetDepth(int baseDepth)
	{
		// エッジ表示の調整
		greenEdge.depth = baseDepth + 1;
		redEdge.depth = baseDepth + 2;
		adventureLine.depth = baseDepth + 30;
		AttackCellEffect.depth = baseDepth + 34;
		ConflictAreaLine.depth = AttackCellEffect.depth;
		WaitingAreaLine.depth = AttackCellEffect.depth;
		MinimapMarking.depth = baseDepth + 100;
		for(int i = 0; i < this.cellLines.Length; i++)
		{
			if(StageID == "1")
			{
				cellLines[i].depth = baseDepth + 30;
				cellLines[i].color = occupyLineColor;
			}
			if(StageID == "2")
			{
				cellLines[i].depth = baseDepth + 30;
				cellLines[i].color = EnemyLineColor;
			}
			if(StageID == "3")
			{
				cellLines[i].depth = baseDepth + 30;
				cellLines[i].color = EnemyLine2Color;
			}
		}
	}
}
