/*
 * Builds a draggable hexagonal brick from a LegoBrickInst and moves it between a drag layer and a
 * LegoBoard. CreateBrick lays out one cell object per brick cell, centres them and attaches a
 * LegoCollisionDetector to the first cell. The press, drag and Update handlers then lift the brick
 * off the board and make it follow the pointer. On release the brick is either placed through
 * SetAtBoard or destroyed, and placing and lifting keep the LegoBrickList counts in step through
 * SubItem and AddItem.
 */
using System.Collections.Generic;
using UnityEngine;

public class LegoBrick : MonoBehaviour
{
	[UnityEngine.SerializeField]
	private LegoBoard board;

	[UnityEngine.SerializeField]
	private UIGrid grid;
	[UnityEngine.SerializeField]
	private Transform intermediateRoot;
	[UnityEngine.SerializeField]
	private GameObject baseCell;

	public LegoBrickList brickList;

	public Transform cellRoot;

	public UIRoot uiRoot;

	public Vector3 defaultScale;

	public int hexagon_sprite_w;
	public int hexagon_sprite_h;

	public Vector2 IconSize;

	public LegoBrickInst brickInst;
	public Rect rect;
	public List<GameObject> cells;
	public LegoCollisionDetector detector;

	public bool onBoard;
	public bool fromList;
	public bool fromBoard;

	GameObject clone;

	[HideInInspector]
	public List<HexaDirection.HexaDirectionEnum> dirs;


	bool mPressed;
	public bool mDraging;
	float mStartDelay;
	float mDragStartTime;
	int mIndex;


	public void CreateBrick(LegoBrickInst inst, bool makeFit)
	{
		if(MonoSingleton<UIFlow>.HasInstance)
			uiRoot = MonoSingleton<UIFlow>.GetInstance.transform.parent.gameObject.GetComponent<UIRoot>();
		else
			uiRoot = NGUITools.FindInParents<UIRoot>(board.transform.parent.parent.parent.parent.gameObject);

		brickInst = inst;
		rect = new Rect(0,0,0,0);
		cells = new List<GameObject>();
		dirs = inst.Dirs;

		int count = inst.Cells.Count;
		for(int i = 0; i < count; i++)
		{
			clone = (GameObject)Instantiate(baseCell, Vector3.zero, Quaternion.identity);
			clone.SetActive(true);
			clone.transform.SetParent(cellRoot);
			clone.transform.localScale = Vector3.one;
			Vector3 pos = Vector3.zero;
			// Even rows sit on a plain grid, while odd rows shift left by half a sprite width.
			// With w=100 and h=80, cell (2,0) lands at (200,0) and cell (2,1) at (150,80). Because
			// rect starts as a zero-size rect at the origin, the collected bounds always include
			// (0,0).
			if(inst.Cells[i].y % 2 == 0)
			{
				pos = new Vector3(hexagon_sprite_w * inst.Cells[i].x, hexagon_sprite_h * inst.Cells[i].y);
			}
			else
			{
				pos = new Vector3(hexagon_sprite_w * (inst.Cells[i].x - 0.5f), hexagon_sprite_h * inst.Cells[i].y);
			}


			if(pos.x < rect.xMin)
				rect.xMin = pos.x;

			if(pos.x > rect.xMax)
				rect.xMax = pos.x;

			if(pos.y < rect.yMin)
				rect.yMin = pos.y;

			if(pos.y > rect.yMax)
				rect.yMax = pos.y;

			clone.transform.localPosition = pos;

			// Marks each of the six hex sides: 0 when the neighbouring coordinate in that
			// direction also belongs to this brick, and 1 when that side is an outer edge.
			int[] edgeInfo = new int[6];
			for(int j = 0; j < 6; j++)
			{
				if(inst.Cells.Contains(HexaDirection.GetCoord(inst.Cells[i], (HexaDirection.HexaDirectionEnum)j)))
				{
					edgeInfo[j] = 0;
				}
				else
				{
					edgeInfo[j] = 1;
				}
			}

			clone.GetComponent<LegoBrickCell>().SetBrick(inst, new IntVector2(inst.Cells[i].x, inst.Cells[i].y), edgeInfo);
			cells.Add(clone);
		}

		// Pads the bounds by half a sprite on each side, using integer division, so rect covers
		// whole cells rather than only their centres.
		rect.xMin -= hexagon_sprite_w/2;
		rect.xMax += hexagon_sprite_w/2;
		rect.yMin -= hexagon_sprite_h/2;
		rect.yMax += hexagon_sprite_h/2;

		for(int i = 0; i < cells.Count; i++)
		{
			cells[i].transform.localPosition = new Vector3(cells[i].transform.localPosition.x - rect.center.x,
			                                               cells[i].transform.localPosition.y - rect.center.y, 0);
		}
			
		rect.center = Vector2.zero;

		detector = cells[0].AddComponent<LegoCollisionDetector>();

		rect.center = Vector2.zero;


		if(makeFit)
		{
			// Takes the smaller of the two axis ratios so the whole shape fits IconSize. For
			// example, IconSize 100x100 and rect 200x150 give 0.5 and 0.67, so the scale is 0.5.
			float rate = ((float)IconSize.x / rect.width <= (float)IconSize.y / rect.height) ? (float)IconSize.x / rect.width : (float)IconSize.y / rect.height;
			cellRoot.localScale = Vector3.one * rate;
		}
	}

	void OnPress(bool pressed)
	{
		if(pressed)
		{
			mPressed = true;
			mDragStartTime = RealTime.time + mStartDelay;
			fromBoard = true;
			fromList = false;
		}
		else
		{
			// On release the brick is dropped on the board when the detector reports a board cell;
			// otherwise the dragged brick is destroyed.
			if(mDraging && detector.isOnBoard)
			{
				SetAtBoard();
			}
			else if(mDraging)
			{
				BackToList();
			}
			mPressed = false;
			mDraging = false;
		}
	}

	void OnDrag(Vector2 delta)
	{
		if(mDraging)
		{
			this.transform.localPosition += (Vector3)(delta * uiRoot.pixelSizeAdjustment);
		}
	}

	void Update()
	{
		if(mPressed && RealTime.time > mDragStartTime)
		{
			// Lifting a placed brick frees its board cells and returns one to the list count
			// before the drag begins.
			if(onBoard)
			{
				if(board.SetOffBoard(detector.lastEnteredCoord, this))
				{
					onBoard = false;
					brickList.AddItem(brickInst.Id, 1);
				}
				else
				{
					Debug.Log("oops something wrong with you logic");
				}
			}
			transform.SetParent(intermediateRoot);
			transform.localScale = Vector3.one;
			mPressed = false;
			mDraging = true;
			detector.SetDragging(true);
			NGUITools.MarkParentAsChanged(intermediateRoot.gameObject);
		}
	}


	void BackToList()
	{
		this.gameObject.SetActive(false);

		Destroy(this.gameObject);

	}

	void SetAtBoard()
	{
		if(board.SetOnBoard(detector.lastEnteredCoord, this))
		{
			onBoard = true;
			transform.SetParent(detector.lastEntered.transform.parent);
			transform.localScale = Vector3.one;
			// Offsets by the first cell's local position so that cell, which carries the detector,
			// lands exactly on the entered board cell.
			transform.localPosition = detector.lastEntered.transform.localPosition - cells[0].transform.localPosition;
			NGUITools.MarkParentAsChanged(this.gameObject);
			brickList.SubItem(brickInst.Id, 1);
		}
		else
		{
			BackToList();
		}

	}

	void TestSetBoard()
	{
	}
}
