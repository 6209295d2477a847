/*
 * Recycles a bounded set of grid children so that a scroll view over a large data set creates and
 * activates only the rows near the viewport. Start binds the data callbacks from the assigned
 * provider, measures cells and the viewport to decide how many lines stay live, creates the first
 * cacheSize items and records positions after the first layout. While dragging or during momentum,
 * CheckForUpdate turns the scroll offset into a first visible line, appends items from the
 * provider when needed, toggles items outside a window around that line and drives the optional
 * scroll bar. DataUpdated and the removal methods refresh counts and layout through Reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomScrollView : MonoBehaviour
{
    /// <summary>
    /// Both delegate shapes match the provider's abstract methods, so Start can bind them directly.
    /// </summary>
    public delegate GameObject GetContentsInfo(int i);
    public delegate int GetCountInfo();

    [HideInInspector]
    public GetContentsInfo GetNextContents;
    [HideInInspector]
    public GetCountInfo GetDataCount;

    public UIScrollView uiScrollView;
    public UIGrid uiGrid;
    /// <summary>
    /// Applied to each item's local scale after it is parented under the grid.
    /// </summary>
    public Vector3 itemScale = Vector3.one;
    /// <summary>
    /// Lines kept live beyond those that fit the viewport; Start raises values below 2 to 2, and
    /// half of it is the number of lines CheckForUpdate appends per load.
    /// </summary>
    public int extraSize;
    public bool autoDragArea = true;
    public UIScrollBar uiScrollBar;
    public BaseCustomScrollItem baseCustomScrollItem;
    /// <summary>
    /// When true, every data item is created up front (cacheSize equals the data count) instead of
    /// a viewport-sized window.
    /// </summary>
    public bool fullCashedItem;

    /// <summary>
    /// Created items in the order they were added; CheckForUpdate derives each item's line from its
    /// position in this list.
    /// </summary>
    private List<GameObject> listOfGameObj;

    /// <summary>
    /// Scroll view position before any layout; CheckForUpdate measures the scroll distance from it.
    /// </summary>
    private Vector3 initScrollViewPosition;
    /// <summary>
    /// Captured together with the initial position so DataUpdated can restore both.
    /// </summary>
    private Vector3 initPanelOffset;
    /// <summary>
    /// Scroll view position right after the grid layout and reset; scroll-bar values and SetOnTop
    /// measure from it.
    /// </summary>
    private Vector3 secondInitPosition;
    private UIPanel uiPanel;

    private Vector2 itemSize;
    /// <summary>
    /// Items created up front, and the count CheckForUpdate keeps ahead of the first visible item.
    /// </summary>
    private int cacheSize;
    private int dataTotalCount;
    /// <summary>
    /// Items per row when scrolling vertically or per column when horizontally, from the grid's
    /// maxPerLine with 0 treated as 1.
    /// </summary>
    private int itemPerLine;
    /// <summary>
    /// Whole lines that fit the panel plus extraSize.
    /// </summary>
    private int activeTotalLine;
    /// <summary>
    /// Scrollable distance in pixels, used as the divisor for the scroll-bar value.
    /// </summary>
    private int scrollViewValueTotal;
    private bool isStarted;

    private void Start()
    {
        // DataUpdated can call Start before Unity does, so a second run must do nothing.
        if (isStarted)
        {
            return;
        }
        isStarted = true;
        GetNextContents = baseCustomScrollItem.GetNextContents;
        GetDataCount = baseCustomScrollItem.GetDataCount;

        // Momentum is hooked only when the view has a drag effect; active dragging is polled in
        // Update.
        if (uiScrollView.dragEffect != UIScrollView.DragEffect.None)
        {
            uiScrollView.onMomentumMove += CheckForUpdate;
        }

        uiPanel = uiScrollView.transform.GetComponent<UIPanel>();
        // Read before InitializeItem and ResetPosition move the scroll view.
        initScrollViewPosition = uiScrollView.transform.localPosition;
        initPanelOffset = uiPanel.clipOffset;

        dataTotalCount = GetDataCount();

        itemPerLine = uiGrid.maxPerLine;
        itemSize = new Vector2(uiGrid.cellWidth, uiGrid.cellHeight);

        // A collider the size of the panel's view, placed as a sibling at the scroll view's
        // position and on its layer, lets drags anywhere in the visible area reach the scroll
        // view, even over gaps between items.
        if (autoDragArea)
        {
            //Make Drag Area
            GameObject g = new GameObject("Drag Area");
            UIDragScrollView dragScrollView = g.AddComponent<UIDragScrollView>();
            dragScrollView.scrollView = uiScrollView;

            BoxCollider boxCollider = g.AddComponent<BoxCollider>();
            boxCollider.center = Vector3.zero;
            boxCollider.size = new Vector3(uiScrollView.panel.GetViewSize().x, uiScrollView.panel.GetViewSize().y, 1);
            g.transform.parent = uiScrollView.transform.parent;
            g.transform.localPosition = uiScrollView.transform.localPosition;
            g.transform.localScale = new Vector3(1, 1, 1);
            g.layer = uiScrollView.gameObject.layer;
        }

        // Also keeps the later divisions by itemPerLine from dividing by zero.
        if (itemPerLine == 0)
        {
            itemPerLine = 1;
        }

        // At least 2 makes extraSize / 2 at least 1, so each load in CheckForUpdate appends at
        // least one line.
        if (extraSize < 2)
        {
            extraSize = 2;
        }

        // Example: a 400-pixel-tall panel with 100-pixel cells and extraSize 2 gives 4 + 2 = 6
        // live lines; with 3 items per line cacheSize becomes 18.
        if (uiScrollView.canMoveHorizontally)
        {
            activeTotalLine = Mathf.FloorToInt(uiPanel.width / uiGrid.cellWidth) + extraSize;
        }
        else
        {
            activeTotalLine = Mathf.FloorToInt(uiPanel.height / uiGrid.cellHeight) + extraSize;
        }

        if (fullCashedItem)
        {
            cacheSize = dataTotalCount;
        }
        else
        {
            cacheSize = (activeTotalLine) * (itemPerLine);
        }

        // Items must exist before Reposition and ResetPosition, and secondInitPosition is read
        // only after both have moved the view.
        InitializeItem();
        uiGrid.Reposition();
        uiScrollView.ResetPosition();
        secondInitPosition = uiScrollView.transform.localPosition;
       
        if (uiScrollView.canMoveHorizontally)
        {
            scrollViewValueTotal = (int)(itemSize.x * Mathf.CeilToInt((float)dataTotalCount / itemPerLine) + Mathf.Abs(secondInitPosition.x * 2) - uiPanel.width - Mathf.Abs(initScrollViewPosition.x * 2));
        }
        else
        {
            // Example: 10 items, 3 per line, 100-pixel cells and equal initial and reset y give (4
            // - 1) * 100 = 300.
            scrollViewValueTotal = (int)(itemSize.y * (Mathf.CeilToInt((float)dataTotalCount / (float)itemPerLine) - 1) - secondInitPosition.y * 2 + initScrollViewPosition.y * 2);
        }

        if (uiScrollBar != null)
        {
            InitScrollBarSize();
        }
    }

    private void Update()
    {
        // Momentum after release is covered by the onMomentumMove hook, so only the dragging phase
        // is polled here.
        if (uiScrollView.isDragging)
        {
            CheckForUpdate();
        }
    }

    private void OnDestroy()
    {
        // Only drops the references; the item GameObjects are not destroyed here.
        listOfGameObj.Clear();
        listOfGameObj = null;
    }

    private void InitializeItem()
    {
        // A fresh list replaces earlier references; data indices 0 to cacheSize - 1 are requested.
        listOfGameObj = new List<GameObject>();

        for (int i = 0; i < cacheSize; i++)
        {
            AddItem(i);
        }
    }

    /// <summary>
    /// Parents the provider's object under the grid so Reposition lays it out; a null from the
    /// provider leaves the list count unchanged.
    /// </summary>
    private GameObject AddItem(int itemPos)
    {
        GameObject g = GetNextContents(itemPos);
        if (g == null)
        {
            return null;
        }
        g.transform.parent = uiGrid.transform;
        g.transform.localScale = itemScale;
        listOfGameObj.Add(g);

        return g;
    }

    /// <summary>
    /// An object not in the list returns false with no side effects; otherwise it is destroyed at
    /// once and totals and layout are refreshed by Reset without recreating items.
    /// </summary>
    public bool RemoveItem(GameObject itemObject)
    {
        int indexOf = listOfGameObj.IndexOf(itemObject);

        if (indexOf == -1)
        {
            return false;
        }

        listOfGameObj.RemoveAt(indexOf);
        DestroyImmediate(itemObject);
        Reset(false);
        return true;
    }

    /// <summary>
    /// Every given object is destroyed, even one not found in the list, and layout is refreshed
    /// once at the end.
    /// </summary>
    public bool RemoveItems(GameObject[] itemObjects)
    {
        if (itemObjects == null || itemObjects.Length == 0)
        {
            return false;
        }
        for (int i = 0; i < itemObjects.Length; i++)
        {
            int indexOf = listOfGameObj.IndexOf(itemObjects[i]);
            if (indexOf >= 0 && indexOf < listOfGameObj.Count)
            {
                listOfGameObj.RemoveAt(indexOf);
            }
            DestroyImmediate(itemObjects[i]);
        }

        Reset(false);
        return true;
    }

    private void CheckForUpdate()
    {
        int firstPos = 0;
        if (uiScrollView.canMoveHorizontally)
        {
            firstPos = (int)(-(uiScrollView.transform.localPosition.x - initScrollViewPosition.x)) / (int)uiGrid.cellWidth;
        }
        else
        {
            firstPos = (int)(uiScrollView.transform.localPosition.y - initScrollViewPosition.y) / (int)uiGrid.cellHeight;
        }

        // Overscroll before the start gives a negative line, clamped to 0.
        if (firstPos < 0)
        {
            firstPos = 0;
        }

        //Need to Load
        if (listOfGameObj.Count < firstPos * itemPerLine + cacheSize)
        {
            int end = listOfGameObj.Count + extraSize / 2 * itemPerLine;
            for (int i = listOfGameObj.Count; i < end; i++)
            {
                AddItem(i);
            }
            uiGrid.Reposition();
        }

        for (int i = 0; i < listOfGameObj.Count; i++)
        {
            int nowpos = Mathf.CeilToInt(i / itemPerLine);

            if (nowpos < firstPos - 2 || nowpos > firstPos + activeTotalLine + extraSize / 2)
            {
                listOfGameObj[i].SetActive(false);
            }
            else
            {
                listOfGameObj[i].SetActive(true);
            }
        }

        // When both axes can move, the vertical value is written last and wins.
        if (uiScrollBar != null)
        {
            if (uiScrollView.canMoveHorizontally)
            {
                uiScrollBar.value = -(uiScrollView.transform.localPosition.x - secondInitPosition.x) / scrollViewValueTotal;
            }

            if (uiScrollView.canMoveVertically)
            {
                uiScrollBar.value = (uiScrollView.transform.localPosition.y - secondInitPosition.y) / scrollViewValueTotal;
            }
        }
    }
    
    private void InitScrollBarSize()
    {
        // Visible lines over total lines: activeTotalLine 6, extraSize 2 and 30 items at 3 per
        // line give 4 / 10 = 0.4.
        uiScrollBar.barSize = (float)(activeTotalLine - extraSize) / ((float)dataTotalCount / (float)itemPerLine);
        uiScrollBar.value = 0;
    }

    /// <summary>
    /// Rebuilds after the provider's data changed: restores the initial scroll position and clip
    /// offset, replaces the grid with a new one copying its layout settings, destroys the old grid
    /// with every item under it, then recreates items through Reset.
    /// </summary>
    public void DataUpdated()
    {
        if (GetDataCount == null)
        {
            Start();
        }

        uiScrollView.transform.localPosition = initScrollViewPosition;

        if (uiPanel == null)
        {
            uiPanel = uiScrollView.transform.GetComponent<UIPanel>();
            initScrollViewPosition = uiScrollView.transform.localPosition;
            initPanelOffset = uiPanel.clipOffset;
        }

        uiPanel.clipOffset = initPanelOffset;
        uiScrollView.InvalidateBounds();
        
        GameObject grid = new GameObject(uiGrid.transform.name);
        grid.transform.localPosition = uiGrid.transform.localPosition;
        grid.transform.parent = uiGrid.transform.parent;
        grid.transform.localScale = uiGrid.transform.localScale;

        UIGrid cloneGrid = grid.AddComponent<UIGrid>();
        cloneGrid.arrangement = uiGrid.arrangement;
        cloneGrid.cellWidth = uiGrid.cellWidth;
        cloneGrid.cellHeight = uiGrid.cellHeight;
        cloneGrid.maxPerLine = uiGrid.maxPerLine;
        cloneGrid.sorting = uiGrid.sorting;
        cloneGrid.pivot = uiGrid.pivot;
        cloneGrid.animateSmoothly = uiGrid.animateSmoothly;
        cloneGrid.hideInactive = uiGrid.hideInactive;
        cloneGrid.keepWithinPanel = uiGrid.keepWithinPanel;
        // Reapplied because assigning transform.parent keeps the world position and so changed the
        // local position set earlier.
        cloneGrid.transform.localPosition = uiGrid.transform.localPosition;

        Destroy(uiGrid.transform.gameObject);

        uiGrid = cloneGrid;

        Reset(true);
    }

    /// <summary>
    /// Without fullCashedItem, cacheSize keeps the value Start computed.
    /// </summary>
    private void Reset(bool initItem)
    {
        dataTotalCount = GetDataCount();
        if (fullCashedItem)
        {
            cacheSize = dataTotalCount;
        }

        if (initItem)
        {
            InitializeItem();
        }
        uiGrid.Reposition();
        uiScrollView.ResetPosition();
        secondInitPosition = uiScrollView.transform.localPosition;
        
        if (uiScrollView.canMoveHorizontally)
        {
            scrollViewValueTotal = (int)(itemSize.x * Mathf.CeilToInt((float)dataTotalCount / itemPerLine) + Mathf.Abs(secondInitPosition.x * 2) - uiPanel.width - Mathf.Abs(initScrollViewPosition.x * 2));
        }
        else
        {
            scrollViewValueTotal = (int)(itemSize.y * (Mathf.CeilToInt((float)dataTotalCount / (float)itemPerLine) - 1) - secondInitPosition.y * 2 + initScrollViewPosition.y * 2);
        }

        if (uiScrollBar != null)
        {
            InitScrollBarSize();
        }
    }

    public void SetOnTop(int index, int offset = 0)
    {
        bool isMoveOffSet = false;
        int limit = Mathf.FloorToInt(GetDataCount() / itemPerLine) - (activeTotalLine - extraSize) - 1;
        if (Mathf.FloorToInt(index / itemPerLine) > limit)
        {
            index = Mathf.Max(0, limit) * itemPerLine;
            Debug.Log(index);
            isMoveOffSet = limit >= 0;
        }

        // Creates any missing items up to index so its position exists after Reposition.
        if (index >= listOfGameObj.Count)
        {
            for (int i = listOfGameObj.Count; i <= index; i++)
            {
                AddItem(i);
            }
        }

        uiGrid.Reposition();
        CheckForUpdate();

        // Index can still be out of range when the provider returned null for some indices.
        if (index >= listOfGameObj.Count)
        {
            return;
        }

        Vector3 myPos = uiScrollView.transform.localPosition;
        Vector3 tartgetPos = listOfGameObj[index].transform.localPosition;
        Vector3 moveAmount = Vector3.zero;
        if (uiScrollView.canMoveVertically)
        {
            // Moves by the difference between the current position and the one that puts the
            // target's local position at the laid-out origin.
            moveAmount = new Vector3(0, -myPos.y + secondInitPosition.y - tartgetPos.y, 0);
        }
        else
        {
            moveAmount = new Vector3(-myPos.x + secondInitPosition.x - tartgetPos.x, 0, 0);
        }

        uiScrollView.MoveRelative(moveAmount);

        if (isMoveOffSet)
        {
            if (uiScrollView.canMoveVertically)
            {
                // Example: a 350-pixel panel with 100-pixel cells moves a further 100 - 50 = 50
                // pixels plus offset.
                uiScrollView.MoveRelative(new Vector3(0, itemSize.y - uiPanel.height % itemSize.y + offset, 0));
            }
            else
            {
                uiScrollView.MoveRelative(new Vector3(-(itemSize.x - uiPanel.width % itemSize.x + offset), 0, 0));
            }
        }

        // Each CheckForUpdate appends at most extraSize / 2 lines, so several passes let loading
        // and activation catch up with the new position.
        for (int i = 0; i < 4; i++)
        {
            CheckForUpdate();
        }
    }
}
