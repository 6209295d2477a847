// Stand-in for NGUI's UIScrollView and UIDragScrollView. The scroll view moves its transform and shifts its
// panel's clipOffset the other way, so the content slides under the clipped area. Content bounds come from
// the widgets under it; ResetPosition shows the start of the content, drags (UICamera messages through
// UIDragScrollView) move it, and it is kept within bounds on release. Scroll bars follow the position.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public enum DragEffect { None, Momentum, MomentumAndSpring }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public bool restrictWithinPanel = true;
    /// <summary>
    /// This stub never reads disableDragIfFits, so content that fits can still be dragged. In NGUI,
    /// Press ignores the touch when this is set and the content fits.
    /// </summary>
    public bool disableDragIfFits = false;
    public float scrollWheelFactor = 0.25f;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;

    UIPanel mPanel;
    bool mPressed;
    bool mDragStarted;
    bool mMoved;
    bool mCalculatedBounds;
    Bounds mBounds;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    public bool isDragging { get { return mPressed && mDragStarted; } }

    public virtual bool canMoveHorizontally
    {
        get
        {
            return movement == Movement.Horizontal || movement == Movement.Unrestricted ||
                   (movement == Movement.Custom && customMovement.x != 0f);
        }
    }

    public virtual bool canMoveVertically
    {
        get
        {
            return movement == Movement.Vertical || movement == Movement.Unrestricted ||
                   (movement == Movement.Custom && customMovement.y != 0f);
        }
    }

    // Bounds of the active widgets under this object, in its local space.
    public virtual Bounds bounds
    {
        get
        {
            if (!mCalculatedBounds)
            {
                mCalculatedBounds = true;
                bool any = false;
                Vector3 min = Vector3.zero, max = Vector3.zero;
                foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
                {
                    if (!w.enabled || !w.gameObject.activeInHierarchy) continue;
                    foreach (Vector3 wc in w.worldCorners)
                    {
                        Vector3 p = transform.InverseTransformPoint(wc);
                        if (!any) { min = p; max = p; any = true; }
                        else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
                    }
                }
                mBounds = new Bounds((min + max) * 0.5f, max - min);
            }
            return mBounds;
        }
    }

    public void InvalidateBounds() { mCalculatedBounds = false; }

    Vector4 ClipRegion()
    {
        UIPanel p = panel;
        return p != null ? p.finalClipRegion : Vector4.zero;
    }

    // Places the content so that (x, y) = (0, 0) shows its top-left end and (1, 1) its bottom-right end.
    public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        if (panel == null) return;
        InvalidateBounds();
        Bounds b = bounds;
        if (b.min.x == b.max.x || b.min.y == b.max.y) return;
        Vector4 clip = ClipRegion();
        float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
        float left = b.min.x + hx, right = b.max.x - hx;
        float bottom = b.min.y + hy, top = b.max.y - hy;
        if (right < left) right = left;
        if (bottom > top) bottom = top;
        float ox = Mathf.Lerp(left, right, x);
        float oy = Mathf.Lerp(top, bottom, y);
        Vector3 rel = Vector3.zero;
        if (canMoveHorizontally) rel.x = clip.x - ox;
        if (canMoveVertically) rel.y = clip.y - oy;
        MoveRelative(rel);
        if (updateScrollbars) UpdateScrollbars(false);
    }

    public void ResetPosition()
    {
        if (!NGUITools.GetActive(this)) return;
        mCalculatedBounds = false;
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        SetDragAmount(pv.x, 1f - pv.y, true);
    }

    public virtual void MoveRelative(Vector3 relative)
    {
        if (relative.x == 0f && relative.y == 0f) return;
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = panel;
        if (p != null)
        {
            Vector2 co = p.clipOffset;
            co.x -= relative.x;
            co.y -= relative.y;
            p.clipOffset = co;
        }
        mMoved = true;
        UpdateScrollbars(false);
    }

    public void MoveAbsolute(Vector3 absolute)
    {
        Vector3 a = transform.InverseTransformPoint(absolute);
        Vector3 b = transform.InverseTransformPoint(Vector3.zero);
        MoveRelative(a - b);
    }

    // Moves the content back inside the clipped area where it was dragged past an end.
    public bool RestrictWithinBounds(bool instant)
    {
        // The instant argument is ignored, so the content is always moved back at once. NGUI, when
        // instant is false and the drag effect is MomentumAndSpring, springs it back over several
        // frames.
        if (panel == null) return false;
        Bounds b = bounds;
        Vector4 clip = ClipRegion();
        float dx = canMoveHorizontally ? Constrain(b.min.x, b.max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f, true) : 0f;
        float dy = canMoveVertically ? Constrain(b.min.y, b.max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f, false) : 0f;
        if (dx == 0f && dy == 0f) return false;
        MoveRelative(new Vector3(dx, dy, 0f));
        return true;
    }

    // Offset to move content [cmin, cmax] by so that it covers view [vmin, vmax]; content smaller than the
    // view is aligned to its start (left, or top).
    static float Constrain(float cmin, float cmax, float vmin, float vmax, bool horizontal)
    {
        if (cmax - cmin <= vmax - vmin) return horizontal ? vmin - cmin : vmax - cmax;
        if (cmin > vmin) return vmin - cmin;
        if (cmax < vmax) return vmax - cmax;
        return 0f;
    }

    public void UpdateScrollbars() { UpdateScrollbars(true); }

    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (horizontalScrollBar == null && verticalScrollBar == null) return;
        if (recalculateBounds) mCalculatedBounds = false;
        Bounds b = bounds;
        Vector4 clip = ClipRegion();
        if (horizontalScrollBar != null)
            SetBar(horizontalScrollBar, (clip.x - clip.z * 0.5f) - b.min.x, b.size.x - clip.z, clip.z, b.size.x);
        if (verticalScrollBar != null)
            SetBar(verticalScrollBar, b.max.y - (clip.y + clip.w * 0.5f), b.size.y - clip.w, clip.w, b.size.y);
    }

    static void SetBar(UIProgressBar bar, float scrolled, float range, float view, float content)
    {
        UIScrollBar sb = bar as UIScrollBar;
        if (sb != null) sb.barSize = content > 0f ? Mathf.Clamp01(view / content) : 1f;
        bar.value = range > 0f ? Mathf.Clamp01(scrolled / range) : 0f;
    }

    // One wheel unit moves the content by 100 x scrollWheelFactor units along its axis.
    public void Scroll(float delta)
    {
        if (!enabled || !gameObject.activeInHierarchy || scrollWheelFactor == 0f) return;
        // The wheel moves the content at once in this stub. NGUI adds the amount up and applies it
        // with momentum in later frames.
        float d = delta * scrollWheelFactor * 100f;
        Vector3 rel = Vector3.zero;
        if (canMoveVertically) rel.y = -d;
        else if (canMoveHorizontally) rel.x = d;
        MoveRelative(rel);
        if (restrictWithinPanel) RestrictWithinBounds(true);
        if (onMomentumMove != null) onMomentumMove();
    }

    public void Press(bool pressed)
    {
        if (!enabled || !gameObject.activeInHierarchy) return;
        if (pressed)
        {
            mPressed = true;
            mDragStarted = false;
            mMoved = false;
            mCalculatedBounds = false;
            return;
        }
        bool wasDragging = mDragStarted;
        mPressed = false;
        mDragStarted = false;
        if (restrictWithinPanel && dragEffect != DragEffect.None) RestrictWithinBounds(true);
        if (wasDragging && onDragFinished != null) onDragFinished();
        // With no per-frame update here, a release leaves no momentum. onMomentumMove fires once,
        // right after the content is pulled back, and onStoppedMoving follows in the same call.
        if (mMoved && dragEffect != DragEffect.None && onMomentumMove != null) onMomentumMove();
        if (onStoppedMoving != null) onStoppedMoving();
    }

    public void Drag()
    {
        if (!enabled || !gameObject.activeInHierarchy || !mPressed) return;
        if (!mDragStarted)
        {
            mDragStarted = true;
            if (onDragStarted != null) onDragStarted();
        }
        // The content follows the raw touch delta in this stub. NGUI instead projects the touch
        // onto the panel's plane.
        Vector2 d = UICamera.currentTouch.delta;
        Vector3 rel = Vector3.zero;
        if (movement == Movement.Custom) { rel.x = d.x * customMovement.x; rel.y = d.y * customMovement.y; }
        else
        {
            if (canMoveHorizontally) rel.x = d.x;
            if (canMoveVertically) rel.y = d.y;
        }
        MoveRelative(rel);
        if (restrictWithinPanel && dragEffect == DragEffect.None) RestrictWithinBounds(true);
    }
}

// Forwards presses and drags on this object to a scroll view.
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void Start()
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }

    void OnPress(bool pressed)
    {
        if (scrollView != null && enabled) scrollView.Press(pressed);
    }

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null && enabled) scrollView.Drag();
    }

    void OnScroll(float delta)
    {
        if (scrollView != null && enabled) scrollView.Scroll(delta);
    }
}
