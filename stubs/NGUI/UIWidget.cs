// Stand-in for NGUI's drawn elements: UIRect, UIWidget, UIBasicSprite, UISprite, UITexture, UI2DSprite,
// UILabel, the atlas (UIAtlas, UISpriteData), UIPanel, UIRoot and UIAnchor. Nothing is drawn: widgets hold
// what the code sets (colour, size, depth, pivot, text, sprite, texture) and report their corners.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;
    protected Texture mTexture;
    protected Shader mShader;
    protected Material mMaterial;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; MarkAsChanged(); }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; color = c; }
    }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public virtual int minWidth { get { return 2; } }
    public virtual int minHeight { get { return 2; } }

    public int width
    {
        get { return mWidth; }
        set { mWidth = Mathf.Max(value, minWidth); MarkAsChanged(); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = Mathf.Max(value, minHeight); MarkAsChanged(); }
    }

    /// <summary>
    /// The pivot is only stored, so the corners move around a fixed transform. NGUI's setter also
    /// shifts the transform so the widget stays where it was on screen.
    /// </summary>
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    public virtual Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    public virtual Shader shader { get { return mShader; } set { mShader = value; } }
    public virtual Material material { get { return mMaterial; } set { mMaterial = value; } }

    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; } }

    // Corners in local space: bottom-left, top-left, top-right, bottom-right.
    public Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; ++i) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public int changeCount { get; private set; }

    // Nothing is drawn; this only counts the changes.
    public virtual void MarkAsChanged() { changeCount++; }
}

public abstract class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected bool mInvert = false;

    public virtual Type type { get { return mType; } set { mType = value; } }
    public FillDirection fillDirection { get { return mFillDirection; } set { mFillDirection = value; } }
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); MarkAsChanged(); } }
    public bool invert { get { return mInvert; } set { mInvert = value; } }
}

public class UISpriteData
{
    public string name = "Sprite";
    public int x, y, width, height;
    public int borderLeft, borderRight, borderTop, borderBottom;
    public int paddingLeft, paddingRight, paddingTop, paddingBottom;
}

// An atlas here is only its list of sprite entries; a blank placeholder atlas has none.
public class UIAtlas : MonoBehaviour
{
    static UIAtlas mBlank;

    // The blank atlas a sprite reports when none was set (missing art), like the engine's placeholders.
    public static UIAtlas blank
    {
        get
        {
            if (mBlank == null)
            {
                GameObject go = new GameObject("Blank Atlas");
                Object.DontDestroyOnLoad(go);
                mBlank = go.AddComponent<UIAtlas>();
            }
            return mBlank;
        }
    }

    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] Material material;

    public List<UISpriteData> spriteList
    {
        get { return mSprites; }
        set { mSprites = value ?? new List<UISpriteData>(); }
    }

    public Material spriteMaterial { get { return material; } set { material = value; } }

    public Texture texture { get { return material != null ? material.mainTexture : null; } }

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData sd in mSprites)
            if (sd != null && sd.name == name) return sd;
        return null;
    }

    public BetterList<string> GetListOfSprites()
    {
        BetterList<string> list = new BetterList<string>();
        foreach (UISpriteData sd in mSprites) if (sd != null) list.Add(sd.name);
        return list;
    }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;

    public UIAtlas atlas
    {
        // An unset atlas reads as the shared blank atlas in this stub, where NGUI's getter returns
        // null. GetAtlasSprite reads the field, not this property, so it still gives null when no
        // atlas was set.
        get { if (mAtlas == null) mAtlas = UIAtlas.blank; return mAtlas; }
        set { mAtlas = value; MarkAsChanged(); }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; MarkAsChanged(); }
    }

    public bool isValid { get { return GetAtlasSprite() != null; } }

    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    // Sizes the widget to its sprite entry, when the atlas has one.
    public void MakePixelPerfect()
    {
        // Only the entry's width and height are used here. NGUI's version also adds the sprite's
        // padding.
        UISpriteData sd = GetAtlasSprite();
        if (sd == null) return;
        width = sd.width;
        height = sd.height;
    }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; MarkAsChanged(); }
    }

    public Rect uvRect { get { return mRect; } set { mRect = value; MarkAsChanged(); } }

    public void MakePixelPerfect()
    {
        if (mTexture == null) return;
        width = Mathf.RoundToInt(mTexture.width * mRect.width);
        height = Mathf.RoundToInt(mTexture.height * mRect.height);
    }
}

public class UI2DSprite : UIBasicSprite
{
    [SerializeField] Sprite mSprite;

    public Sprite sprite2D { get { return mSprite; } set { mSprite = value; MarkAsChanged(); } }
}

// A label keeps its text; sizes come from a plain measure (half the font size per Latin character, the
// full size per wide character, fontSize + spacingY per line) with the markup stripped.
public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Effect { None, Shadow, Outline, Outline8 }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] int mSpacingX = 0;
    [SerializeField] int mSpacingY = 0;
    [SerializeField] int mMaxLineCount = 0;
    [SerializeField] bool mEncoding = true;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            ApplyOverflow();
            MarkAsChanged();
        }
    }

    public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(1, value); ApplyOverflow(); } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; ApplyOverflow(); } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
    public int spacingX { get { return mSpacingX; } set { mSpacingX = value; } }
    public int spacingY { get { return mSpacingY; } set { mSpacingY = value; } }
    public int effectiveSpacingY { get { return mSpacingY; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = Mathf.Max(0, value); ApplyOverflow(); } }
    public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; } }

    public int lineHeight { get { return mFontSize + mSpacingY; } }

    public string processedText { get { return mEncoding ? NGUIText.StripSymbols(mText) : mText; } }

    public Vector2 printedSize { get { return Measure(mOverflow != Overflow.ResizeFreely); } }

    void ApplyOverflow()
    {
        if (mOverflow == Overflow.ResizeFreely) AssumeNaturalSize();
        else if (mOverflow == Overflow.ResizeHeight) height = Mathf.CeilToInt(Measure(true).y);
    }

    public void AssumeNaturalSize()
    {
        Vector2 size = Measure(false);
        width = Mathf.CeilToInt(size.x);
        height = Mathf.CeilToInt(size.y);
    }

    float CharWidth(char c)
    {
        return (c >= 0x1100 ? mFontSize : mFontSize * 0.5f) + mSpacingX;
    }

    Vector2 Measure(bool wrap)
    {
        string s = processedText;
        if (string.IsNullOrEmpty(s)) return Vector2.zero;
        float maxW = 0f;
        int lines = 0;
        foreach (string line in s.Split('\n'))
        {
            float w = 0f;
            lines++;
            foreach (char c in line)
            {
                float cw = CharWidth(c);
                if (wrap && w > 0f && w + cw > mWidth) { maxW = Mathf.Max(maxW, w); w = 0f; lines++; }
                w += cw;
            }
            maxW = Mathf.Max(maxW, w);
        }
        if (mMaxLineCount > 0 && lines > mMaxLineCount) lines = mMaxLineCount;
        return new Vector2(maxW, lines * mFontSize + (lines - 1) * mSpacingY);
    }

    // The [url=...] link on the text line at that position, or null.
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        // Only the row under the point counts here. The first link on that raw line is returned
        // wherever the point lies along it, while NGUI picks the character under the point. For
        // example, with height 100, Center pivot and lineHeight 16, top is 50, and a local y of 20
        // gives floor(30 / 16) = 1, the second line.
        if (string.IsNullOrEmpty(mText)) return null;
        Vector3 local = transform.InverseTransformPoint(worldPos);
        float top = (1f - pivotOffset.y) * mHeight;
        int index = Mathf.FloorToInt((top - local.y) / Mathf.Max(1, lineHeight));
        string[] lines = mText.Split('\n');
        if (index < 0 || index >= lines.Length) return null;
        string line = lines[index];
        int start = line.IndexOf("[url=");
        if (start < 0) return null;
        int end = line.IndexOf(']', start);
        return end < 0 ? null : line.Substring(start + 5, end - start - 5);
    }
}

public class UIPanel : UIRect
{
    public enum Clipping { None, TextureMask, AlphaClip, SoftClip, ConstrainButDontClip }
    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    [SerializeField] Clipping mClipping = Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
    [SerializeField] int mStartingRenderQueue = 3000;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Clipping clipping { get { return mClipping; } set { mClipping = value; } }
    public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }
    public int startingRenderQueue { get { return mStartingRenderQueue; } set { mStartingRenderQueue = value; } }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set
        {
            if (mClipOffset.x == value.x && mClipOffset.y == value.y) return;
            mClipOffset = value;
            if (onClipMove != null) onClipMove(this);
        }
    }

    // Centre (x, y) and size (z, w) of the clipped area, before the clip offset.
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

    public Vector4 finalClipRegion
    {
        // The clipping mode is only stored. The region always comes from baseClipRegion plus the
        // clip offset, even with clipping None, where NGUI's unclipped panel covers the screen.
        get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
    }

    public float width { get { return mClipRange.z; } }
    public float height { get { return mClipRange.w; } }

    public Vector2 GetViewSize() { return new Vector2(mClipRange.z, mClipRange.w); }

    // Corners of the clipped area in world space: bottom-left, top-left, top-right, bottom-right.
    public Vector3[] worldCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f;
            float x1 = x0 + r.z, y1 = y0 + r.w;
            return new Vector3[] {
                transform.TransformPoint(new Vector3(x0, y0, 0f)), transform.TransformPoint(new Vector3(x0, y1, 0f)),
                transform.TransformPoint(new Vector3(x1, y1, 0f)), transform.TransformPoint(new Vector3(x1, y0, 0f)) };
        }
    }
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

    public float GetPixelSizeAdjustment(int height)
    {
        height = Mathf.Max(2, height);
        // ConstrainedOnMobiles acts as Constrained on every platform here, while NGUI constrains
        // only on mobile devices. For example, manualHeight 720 on a 1080-pixel screen gives 720 /
        // 1080 ≈ 0.667.
        if (scalingStyle != Scaling.Flexible) return (float)manualHeight / height;
        if (height < minimumHeight) return (float)minimumHeight / height;
        if (height > maximumHeight) return (float)maximumHeight / height;
        return 1f;
    }
}

public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

    /// <summary>
    /// These settings are only held here, and nothing moves the object. NGUI's UIAnchor places it
    /// against the screen or a container as it updates.
    /// </summary>
    public Side side = Side.Center;
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;
}
