/*
 * Puts one sprite from ByteTexturePool onto a SpriteRenderer wrapped in LoaderTarget. Load, or
 * OnEnable when no sprite is shown and AutoLoad is set, runs LoadSprite. LoadSprite hides the
 * renderer, fetches the sprite by ImageName and ImageIdx, shows the renderer again and raises
 * ByteTextureLoaded. TextureMetaData and SpriteSheetData keep sheet values as text and parse them
 * each time they are asked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sprite metadata with vectors stored as text such as "(0.5, 0.5)"; parsing uses the invariant
/// culture.
/// </summary>
public class TextureMetaData
{
    public float PixelsPerUnits;

    public string pivot;

    public string border;

    public List<SpriteSheetData> SheetDatas;

    public Vector2 Pivot()
    {
        // Splitting on commas and parentheses with empty entries removed turns "(0.5, 0.5)" into
        // "0.5" and " 0.5"; float.Parse accepts the leading space, while fewer than two parts
        // throw IndexOutOfRangeException.
        var splits = pivot.Split(new char[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

        return new Vector2(float.Parse(splits[0], CultureInfo.InvariantCulture), float.Parse(splits[1], CultureInfo.InvariantCulture));
    }

    public Vector4 Border()
    {
        // Four components map in written order, so "(1, 2, 3, 4)" gives x=1, y=2, z=3, w=4.
        var splits = border.Split(new char[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
        return new Vector4(float.Parse(splits[0], CultureInfo.InvariantCulture), float.Parse(splits[1], CultureInfo.InvariantCulture), float.Parse(splits[2], CultureInfo.InvariantCulture), float.Parse(splits[3], CultureInfo.InvariantCulture));
    }
}

public class SpriteSheetData
{
    public string name;

    public string rect;

    public int alignment;

    public string pivot;

    public string border;

    public Rect Rect()
    {
        var splits = rect.Split(new char[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
        // The four values become x, y, width and height in that order.
        return new Rect(float.Parse(splits[0], CultureInfo.InvariantCulture), float.Parse(splits[1], CultureInfo.InvariantCulture), float.Parse(splits[2], CultureInfo.InvariantCulture), float.Parse(splits[3], CultureInfo.InvariantCulture));
    }

    public Vector2 Pivot()
    {
        var splits = pivot.Split(new char[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

        return new Vector2(float.Parse(splits[0], CultureInfo.InvariantCulture), float.Parse(splits[1], CultureInfo.InvariantCulture));
    }

    public Vector4 Border()
    {
        var splits = border.Split(new char[] { ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
        return new Vector4(float.Parse(splits[0], CultureInfo.InvariantCulture), float.Parse(splits[1], CultureInfo.InvariantCulture), float.Parse(splits[2], CultureInfo.InvariantCulture), float.Parse(splits[3], CultureInfo.InvariantCulture));
    }
}

public class ByteTextureLoader : MonoBehaviour
{
    public delegate void ByteTextureLoaderEvent();

    [ShowOnlyAttribute]
    public string ImageName;

    [ShowOnlyAttribute]
    public int ImageIdx = -1;

    public LoaderTarget Target;

    public bool AutoLoad = true;

    public event ByteTextureLoaderEvent ByteTextureLoaded;

    IEnumerator LoadSprite()
    {
        // Only an empty name stops the load here; a null name goes on to the pool.
        if (ImageName == string.Empty)
            yield break;

        if (ByteTexturePool.GetInstance == null)
            yield break;

        CreateTarget();
        // The renderer stays disabled while the sprite is swapped; there is no yield return, so
        // Begin, assignment and End happen within the single StartCoroutine call.
        Target.Begin();

        Target.Sprite = ByteTexturePool.GetInstance.GetByteTexture(ImageName, ImageIdx);

        Target.End();

        if (ByteTextureLoaded != null)
        {
            ByteTextureLoaded();
        }
    }

    private void CreateTarget()
    {
        if (Target == null)
        {
            Target = new LoaderTarget(GetComponent<SpriteRenderer>());
        }
    }

    /// <summary>
    /// Creating the target in Awake lets OnEnable read Target.Sprite; without a SpriteRenderer that
    /// getter pauses the editor and returns null.
    /// </summary>
    void Awake()
    {
        CreateTarget();
    }

    void OnEnable()
    {
        if (Target.Sprite == null && AutoLoad)
            Load();
    }

    public void Load()
    {
        StartCoroutine(LoadSprite());
    }

    /// <summary>
    /// Wraps an optional SpriteRenderer. Every setter and Begin/End do nothing when it is null, and
    /// the getters call Debug.Break before returning a fallback: null for Sprite, white for Color.
    /// </summary>
    public class LoaderTarget
    {
        private LoaderTarget()
        {
        }

        public LoaderTarget(SpriteRenderer spr)
        {
            Spr = spr;
        }

        private SpriteRenderer Spr = null;

        public Sprite Sprite
        {
            get
            {
                if (Spr != null)
                    return Spr.sprite;
                Debug.Break();
                return null;
            }
            set
            {
                if (Spr != null)
                    Spr.sprite = value;
            }
        }

        public Color Color
        {
            get
            {
                if (Spr != null)
                    return Spr.color;
                Debug.Break();
                return Color.white;
            }
            set
            {
                if (Spr != null)
                    Spr.color = value;
            }
        }

        public void Begin()
        {
            if (Spr != null)
                Spr.enabled = false;
        }

        public void End()
        {
            if (Spr != null)
                Spr.enabled = true;
        }
    }

}
