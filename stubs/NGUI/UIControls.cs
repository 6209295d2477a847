// Stand-in for NGUI's interactive controls: UIWidgetContainer, UIButtonColor, UIButton, UIProgressBar,
// UISlider, UIScrollBar, UIToggle and UIInput. They react to the messages UICamera sends (OnClick,
// OnSelect) and run their EventDelegate lists with their static `current` set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }

/// <summary>
/// This stub keeps the colours and tweenTarget, but nothing reacts to hover or press. NGUI tweens
/// the target's colour on those events.
/// </summary>
public class UIButtonColor : UIWidgetContainer
{
    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 0.88f, 0.88f, 1f);
    public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
    public Color disabledColor = Color.grey;
    public float duration = 0.2f;

    void Awake() { if (tweenTarget == null) tweenTarget = gameObject; }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] string mNormalSprite;
    bool mDisabled;

    // The sprite on the tween target (or on this object) shows normalSprite.
    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            GameObject go = tweenTarget != null ? tweenTarget : gameObject;
            UISprite sp = go.GetComponent<UISprite>();
            if (sp != null) sp.spriteName = value;
        }
    }

    /// <summary>
    /// A private flag stands in for the collider here. In NGUI, isEnabled reads and sets the
    /// collider's enabled state.
    /// </summary>
    public bool isEnabled
    {
        get { return enabled && !mDisabled; }
        set { mDisabled = !value; }
    }

    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

// value runs from 0 to 1; a change runs onChange with `current` set.
public class UIProgressBar : UIWidgetContainer
{
    public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    public Transform thumb;
    public FillDirection fillDirection = FillDirection.LeftToRight;
    public int numberOfSteps = 0;

    [SerializeField] protected float mValue = 1f;
    float mAlpha = 1f;

    public float value
    {
        get
        {
            if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return mValue;
        }
        set { Set(value, true); }
    }

    protected void Set(float input, bool notify)
    {
        float val = Mathf.Clamp01(input);
        if (mValue == val) return;
        mValue = val;
        ForceUpdate();
        if (notify && current == null && EventDelegate.IsValid(onChange))
        {
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }

    public float alpha
    {
        get
        {
            if (foregroundWidget != null) return foregroundWidget.alpha;
            if (backgroundWidget != null) return backgroundWidget.alpha;
            return mAlpha;
        }
        set
        {
            mAlpha = value;
            if (foregroundWidget != null) foregroundWidget.alpha = value;
            if (backgroundWidget != null) backgroundWidget.alpha = value;
        }
    }

    // A filled foreground sprite shows the value as its fill amount.
    public virtual void ForceUpdate()
    {
        // This stub leaves non-filled foregrounds and the thumb as they are and never reads
        // fillDirection. NGUI resizes the foreground and moves the thumb to match the value.
        UIBasicSprite sp = foregroundWidget as UIBasicSprite;
        if (sp != null && sp.type == UIBasicSprite.Type.Filled) sp.fillAmount = value;
    }
}

/// <summary>
/// The body is empty, so the slider has no press, drag or key handling and its value changes only
/// when code sets it. NGUI's slider follows input on its background and thumb.
/// </summary>
public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider
{
    [SerializeField] float mSize = 1f;

    public float barSize
    {
        get { return mSize; }
        set { mSize = Mathf.Clamp01(value); }
    }
}

// Toggles of one group (non-zero) exclude each other; a click flips the value.
public class UIToggle : UIWidgetContainer
{
    public static BetterList<UIToggle> list = new BetterList<UIToggle>();
    public static UIToggle current;

    public int group = 0;
    public UIWidget activeSprite;
    public bool startsActive = false;
    public bool optionCanBeNone = false;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted = false;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone || !mIsActive) Set(value);
        }
    }

    public static UIToggle GetActiveToggle(int group)
    {
        for (int i = 0; i < list.size; ++i)
        {
            UIToggle toggle = list[i];
            if (toggle != null && toggle.group == group && toggle.mIsActive) return toggle;
        }
        return null;
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive, false);
    }

    void OnClick()
    {
        if (enabled) value = !value;
    }

    public void Set(bool state) { Set(state, true); }

    public void Set(bool state, bool notify)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mIsActive == state) return;
        if (group != 0 && state)
        {
            for (int i = 0; i < list.size; )
            {
                UIToggle cb = list[i];
                if (cb != this && cb != null && cb.group == group) cb.Set(false);
                if (list.size != 0 && i < list.size && list[i] != cb) continue;
                ++i;
            }
        }
        mIsActive = state;
        // The active sprite's alpha jumps straight to 1 or 0. NGUI fades it with a tween unless
        // instantTween is set.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (notify && current == null)
        {
            UIToggle tog = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = tog; }
        }
    }
}

// A text field: value mirrors into the label; selection follows UICamera.selectedObject.
public class UIInput : MonoBehaviour
{
    public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }

    public static UIInput current;
    public static UIInput selection;

    public UILabel label;
    public Validation validation = Validation.None;
    public int characterLimit = 0;
    public string savedAs;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected string mValue;
    string mDefaultText;
    bool mDoInit = true;

    public string defaultText
    {
        get { if (mDoInit) Init(); return mDefaultText; }
        set { if (mDoInit) Init(); mDefaultText = value; UpdateLabel(); }
    }

    public string value
    {
        get { if (mDoInit) Init(); return mValue ?? ""; }
        set
        {
            if (mDoInit) Init();
            string v = Validate(value ?? "");
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (v == (mValue ?? "")) { UpdateLabel(); return; }
            mValue = v;
            UpdateLabel();
            if (current == null)
            {
                current = this;
                try { EventDelegate.Execute(onChange); }
                finally { current = null; }
            }
        }
    }

    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (!value) { if (isSelected) UICamera.selectedObject = null; }
            else UICamera.selectedObject = gameObject;
        }
    }

    void Awake() { if (label == null) label = GetComponentInChildren<UILabel>(); }

    void Init()
    {
        mDoInit = false;
        if (label == null) label = GetComponentInChildren<UILabel>();
        if (label != null) mDefaultText = label.text;
    }

    void Start() { if (mDoInit) Init(); UpdateLabel(); }

    string Validate(string text)
    {
        if (validation == Validation.None) return text;
        System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
        foreach (char c in text)
        {
            bool ok;
            // Float here accepts any number of dots, and Name falls to the default and keeps every
            // character. NGUI allows one dot and limits names to letters, spaces and apostrophes.
            switch (validation)
            {
                case Validation.Integer: ok = char.IsDigit(c) || (c == '-' && sb.Length == 0); break;
                case Validation.Float: ok = char.IsDigit(c) || c == '.' || (c == '-' && sb.Length == 0); break;
                case Validation.Alphanumeric: ok = char.IsLetterOrDigit(c); break;
                case Validation.Username: ok = char.IsLetterOrDigit(c) || c == '_'; break;
                case Validation.Filename: ok = System.Array.IndexOf(System.IO.Path.GetInvalidFileNameChars(), c) < 0; break;
                default: ok = true; break;
            }
            if (ok) sb.Append(c);
        }
        return sb.ToString();
    }

    public void UpdateLabel()
    {
        if (label == null) return;
        string v = mValue ?? "";
        label.text = (v.Length == 0 && !isSelected) ? (mDefaultText ?? "") : v;
    }

    // Sent by UICamera when the selection changes.
    void OnSelect(bool isSelected)
    {
        if (isSelected) selection = this;
        else if (selection == this) selection = null;
        UpdateLabel();
    }

    // Runs onSubmit with `current` set, as the Enter key does.
    public void Submit()
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onSubmit); }
        finally { current = null; }
        if (!string.IsNullOrEmpty(savedAs)) PlayerPrefs.SetString(savedAs, value);
    }

    public void RemoveFocus() { isSelected = false; }
}
