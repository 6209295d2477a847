// Stand-in for NGUI's UICamera: the static input hooks and touch state. Nothing is ray-cast here; the host
// (or a test) names the object that is touched through UICamera.Click / Press / Drag / Scroll. Like NGUI,
// each raises the static hook and then sends the NGUI message (OnPress, OnClick, OnDrag, OnScroll,
// OnSelect) by SendMessage to the object, where UIButton, UIToggle, UIDragScrollView and game scripts
// receive it. Messages reach only active objects.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 lastPos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public GameObject last;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
        public float pressTime;
        public float clickTime;
        public bool dragStarted;

        public float deltaTime { get { return RealTime.time - pressTime; } }
        public bool isOverUI { get { return current != null; } }
    }

    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public static List<UICamera> list = new List<UICamera>();

    public static VoidDelegate onClick;
    public static BoolDelegate onPress;
    public static BoolDelegate onSelect;
    public static VectorDelegate onDrag;
    public static FloatDelegate onScroll;

    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static int currentTouchID = -1;
    public static Vector2 lastTouchPosition = Vector2.zero;
    public static Vector3 lastWorldPosition = Vector3.zero;
    public static GameObject hoveredObject;
    public static GameObject fallThrough;

    public KeyCode submitKey0 = KeyCode.Return;
    public KeyCode submitKey1 = KeyCode.None;
    public KeyCode cancelKey0 = KeyCode.Escape;
    public KeyCode cancelKey1 = KeyCode.None;

    static GameObject mSelected;

    // Changing the selection sends OnSelect(false) to the old object and OnSelect(true) to the new one.
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            if (old != null)
            {
                if (onSelect != null) onSelect(old, false);
                Notify(old, "OnSelect", false);
            }
            if (value != null)
            {
                if (onSelect != null) onSelect(value, true);
                Notify(value, "OnSelect", true);
            }
        }
    }

    public static UICamera first { get { return list.Count > 0 ? list[0] : null; } }

    public static Camera currentCamera
    {
        get { UICamera cam = first; return cam != null ? cam.GetComponent<Camera>() : null; }
    }

    void Awake() { list.Add(this); }
    void OnDestroy() { list.Remove(this); }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    static void Touch(GameObject go, Vector2 screenPos)
    {
        currentTouchID = -1;
        currentTouch.lastPos = currentTouch.pos;
        currentTouch.pos = screenPos;
        currentTouch.last = currentTouch.current;
        currentTouch.current = go;
        lastTouchPosition = screenPos;
        if (go != null) lastWorldPosition = go.transform.position;
        hoveredObject = go;
    }

    // A press (true) or release (false) on the object; null means empty space (the fallThrough object).
    public static void Press(GameObject go, bool pressed) { Press(go, pressed, lastTouchPosition); }

    public static void Press(GameObject go, bool pressed, Vector2 screenPos)
    {
        if (go == null) go = fallThrough;
        Touch(go, screenPos);
        if (pressed)
        {
            currentTouch.pressed = go;
            currentTouch.dragged = null;
            currentTouch.dragStarted = false;
            currentTouch.delta = Vector2.zero;
            currentTouch.totalDelta = Vector2.zero;
            currentTouch.pressTime = RealTime.time;
            if (go == null) return;
            selectedObject = go;
            if (onPress != null) onPress(go, true);
            Notify(go, "OnPress", true);
        }
        else
        {
            GameObject target = currentTouch.pressed != null ? currentTouch.pressed : go;
            if (target == null) return;
            if (onPress != null) onPress(target, false);
            Notify(target, "OnPress", false);
        }
    }

    // A tap: press and release on the object, then the click (onClick hook, then the OnClick message).
    // Returns false when nothing was there to receive it (no object and no fallThrough, or inactive).
    public static bool Click(GameObject go) { return Click(go, lastTouchPosition); }

    public static bool Click(GameObject go, Vector2 screenPos)
    {
        if (go == null) go = fallThrough;
        if (go == null || !go.activeInHierarchy) return false;
        Press(go, true, screenPos);
        Press(go, false, screenPos);
        currentTouch.clickTime = RealTime.time;
        currentTouch.pressed = go;
        if (onClick != null) onClick(go);
        Notify(go, "OnClick", null);
        currentTouch.pressed = null;
        return true;
    }

    // One drag step by delta (screen pixels) on the object being dragged.
    public static void Drag(GameObject go, Vector2 delta)
    {
        if (go == null) go = currentTouch.pressed != null ? currentTouch.pressed : fallThrough;
        Touch(go, currentTouch.pos + delta);
        currentTouch.delta = delta;
        currentTouch.totalDelta += delta;
        currentTouch.dragged = go;
        currentTouch.dragStarted = true;
        if (go == null) return;
        if (onDrag != null) onDrag(go, delta);
        Notify(go, "OnDrag", delta);
    }

    public static void Scroll(GameObject go, float delta)
    {
        if (go == null) go = fallThrough;
        if (go == null) return;
        if (onScroll != null) onScroll(go, delta);
        Notify(go, "OnScroll", delta);
    }
}
