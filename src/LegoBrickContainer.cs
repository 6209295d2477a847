/*
 * Shows one brick type in the list with its icon, owned count and '+' label, and reacts to clicks
 * and drags according to the LegoView tab. On the promote or fusion tabs, a click hands the brick
 * to that tab and lowers the local count. On the board tab, a click opens a popup, and a sideways
 * drag spawns a LegoBrick copy that takes over the current NGUI touch.
 */
using UnityEngine;

public class LegoBrickContainer : MonoBehaviour
{
	[UnityEngine.SerializeField]
	private Transform intermediateRoot;
	[UnityEngine.SerializeField]
	private LegoBrick brick;
	[UnityEngine.SerializeField]
	private UITexture icon;
	[UnityEngine.SerializeField]
	private UIGrid grid;
	[UnityEngine.SerializeField]
	private LegoBoard board;

	[UnityEngine.SerializeField]
	private UILabel countLabel;
	[UnityEngine.SerializeField]
	private UILabel enhanceLabel;

	public int owningCount;
	public LegoView legoView;

	public UIRoot uiRoot;
	public LegoBrickInst brickInst {get; private set;}
	public float dragThreshold;
	public Vector3 dragOffset;

	bool selected;
	UICamera.MouseOrTouch mTouch;
	bool mPressed;
	bool mDraging;
	float mStartDelay;
	float mDragStartTime;
	Transform mTransfrom;
	LegoBrick mBrick;
	int mIndex;

	public void SetInfo(LegoBrickInst inst)
	{
		if (MonoSingleton<UIFlow>.HasInstance)
			uiRoot = MonoSingleton<UIFlow>.GetInstance.transform.parent.gameObject.GetComponent<UIRoot>();
		else
			uiRoot = NGUITools.FindInParents<UIRoot>(board.transform.parent.parent.gameObject);
		
		brickInst = inst;
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, brickInst.Icon, icon);
		owningCount = Singleton<TELRIVIO.MaterialManager>.GetInstance.GetOwningMaterialCount(int.Parse(brickInst.Id));
		countLabel.text = owningCount.ToString();
		// A brick type with nothing owned is hidden here. AddCount, SubCount and Refresh change
		// only the label, not visibility.
		if(owningCount <= 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
		}

		// The character at index 6 drives the label: '0' shows nothing, and any other digit shows,
		// for example, '+2'.
		var grade = inst.Id.Substring(6, 1);

		if(grade == "0")
		{
			enhanceLabel.text = string.Empty;
		}
		else
		{
			enhanceLabel.text = "+" + grade;
		}
	}

	public void Refresh()
	{
		owningCount = Singleton<TELRIVIO.MaterialManager>.GetInstance.GetOwningMaterialCount(int.Parse(brickInst.Id));
		countLabel.text = owningCount.ToString();
	}

	public void AddCount(int count)
	{
		owningCount = owningCount + count;
		countLabel.text = owningCount.ToString();
	}

	public void SubCount(int count)
	{
		owningCount = owningCount - count;
		countLabel.text = owningCount.ToString();
	}

	void OnClick()
	{
		if(legoView.legoTab == LegoView.LegoTab.promote)
		{
			// Until the promote tab has a main item, the first click sets it and later clicks add
			// materials. The count drops only when the tab accepts the brick.
			if(legoView.promoteTab.mainSetted)
			{
				if(owningCount > 0 && legoView.promoteTab.SetMaterial(brickInst))
				{
					owningCount = owningCount - 1;
					countLabel.text = owningCount.ToString();
				}
			}
			else
			{
				if(owningCount > 0 && legoView.promoteTab.SetMainItem(brickInst))
				{
					owningCount = owningCount - 1;
					countLabel.text = owningCount.ToString();
				}
			}
			
		}

		if(legoView.legoTab == LegoView.LegoTab.fusion)
		{
			if(owningCount > 0 &&legoView.fusionTab.SetMaterial(brickInst))
			{
				owningCount = owningCount - 1;
				countLabel.text = owningCount.ToString();
			}
		}

		if(legoView.legoTab == LegoView.LegoTab.board)
		{
			if(owningCount > 0)
			{
				var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.lego_popup);

				popup.GetComponent<LegoPopup>().SetInfo(brickInst);
				popup.GetComponent<UIView>().OpenUI();
			}
		}
	}

	void OnPress(bool pressed)
	{
		// Dragging onto the board is only allowed on the board tab.
		if(legoView.legoTab != LegoView.LegoTab.board)
			return;

		if(pressed)
		{
			if(owningCount <= 0)
				return;
			mTouch = UICamera.currentTouch;
			mPressed = true;
			mDragStartTime = RealTime.time + mStartDelay;
		}
		else
		{
			mBrick = null;
			mPressed = false;
			mDraging = false;
			mTransfrom = null;
		}
	}

	void Update()
	{
		// mPressed stays set while these checks return early. The drag test therefore repeats each
		// frame until the touch has moved past dragThreshold with at least as much horizontal as
		// vertical travel.
		if(mPressed && RealTime.time > mDragStartTime)
		{
			var totalDelta = mTouch.totalDelta;

			if(totalDelta.magnitude <= dragThreshold)
				return;

			if(Mathf.Abs(totalDelta.x) < Mathf.Abs(totalDelta.y))
				return;

			GameObject cm = (GameObject)Instantiate(brick.gameObject, Vector3.zero, Quaternion.identity);
			mBrick = cm.GetComponent<LegoBrick>();
			mBrick.CreateBrick(brickInst, true);
			mBrick.fromList = true;
			mBrick.fromBoard = false;
			mBrick.mDraging = true;
			// CreateBrick fitted the shape to the icon, so the dragged copy is reset to full scale
			// and centred.
			mBrick.cellRoot.localScale = Vector3.one;
			mBrick.cellRoot.localPosition = Vector3.zero;
			// The box covers the brick's padded bounds so the new brick can receive NGUI press and
			// drag events.
			BoxCollider collider = mBrick.gameObject.AddComponent<BoxCollider>();
			collider.center = mBrick.rect.center;
			collider.size = mBrick.rect.size;

			mTransfrom = mBrick.transform;
			mTransfrom.SetParent(intermediateRoot);
			mTransfrom.localScale = Vector3.one;
			// Starts the copy where the template's cell root sits, then shifts it by dragOffset in
			// local units.
			mTransfrom.position = new Vector3(brick.cellRoot.transform.position.x, brick.cellRoot.transform.position.y, 0);
			mTransfrom.localPosition -= dragOffset;
			mPressed = false;
			mDraging = true;
			mBrick.detector.SetDragging(true);
			// Redirecting the touch's targets makes the rest of the drag and the release go to the
			// new brick's OnDrag and OnPress.
			mTouch.current = mBrick.gameObject;
			mTouch.pressed = mBrick.gameObject;
			mTouch.dragged = mBrick.gameObject;
			mTouch.last = mBrick.gameObject;

			NGUITools.MarkParentAsChanged(intermediateRoot.gameObject);
		}
	}
}
