// Stand-in for NGUI's UITextList: paragraphs of text split into lines, of which the window that fits in
// textLabel's height (chosen by the scroll value, 1 = the last lines) is written into textLabel.text.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public UIProgressBar scrollBar;
    public int paragraphHistory = 100;

    protected class Paragraph
    {
        public string text;
        public string[] lines;
    }

    protected float mScroll = 0f;
    protected int mTotalLines = 0;
    protected int mLastWidth = 0;
    protected int mLastHeight = 0;
    protected BetterList<Paragraph> mParagraphs = new BetterList<Paragraph>();

    public bool isValid { get { return textLabel != null; } }

    public float scrollValue
    {
        get { return mScroll; }
        set
        {
            value = Mathf.Clamp01(value);
            if (isValid && mScroll != value)
            {
                if (scrollBar != null) scrollBar.value = value;
                else { mScroll = value; UpdateVisibleText(); }
            }
            mScroll = value;
        }
    }

    protected int lineHeight { get { return textLabel != null ? Mathf.Max(1, textLabel.fontSize + textLabel.effectiveSpacingY) : 20; } }

    protected int scrollHeight
    {
        get
        {
            if (!isValid) return 0;
            int maxLines = Mathf.FloorToInt((float)textLabel.height / lineHeight);
            return Mathf.Max(0, mTotalLines - maxLines);
        }
    }

    public void Clear()
    {
        mParagraphs.Clear();
        UpdateVisibleText();
    }

    void Start()
    {
        if (textLabel == null) textLabel = GetComponentInChildren<UILabel>();
        if (scrollBar != null) EventDelegate.Add(scrollBar.onChange, OnScrollBar);
        if (textLabel != null) textLabel.overflowMethod = UILabel.Overflow.ClampContent;
    }

    void Update()
    {
        if (isValid && (textLabel.width != mLastWidth || textLabel.height != mLastHeight))
        {
            mLastWidth = textLabel.width;
            mLastHeight = textLabel.height;
            Rebuild();
        }
    }

    void OnScrollBar()
    {
        mScroll = UIProgressBar.current.value;
        UpdateVisibleText();
    }

    public void Add(string text)
    {
        Paragraph ce;
        if (mParagraphs.size < paragraphHistory) ce = new Paragraph();
        else { ce = mParagraphs[0]; mParagraphs.RemoveAt(0); }
        ce.text = text;
        mParagraphs.Add(ce);
        Rebuild();
    }

    protected void Rebuild()
    {
        if (!isValid) return;
        mTotalLines = 0;
        for (int i = 0; i < mParagraphs.size; ++i)
        {
            Paragraph p = mParagraphs[i];
            // Paragraphs split only at newlines here. NGUI's list also wraps each paragraph to the
            // label's width, so a long line there takes several rows and line counts come out
            // higher than here.
            p.lines = (p.text ?? "").Split('\n');
            mTotalLines += p.lines.Length;
        }
        UIScrollBar sb = scrollBar as UIScrollBar;
        if (sb != null)
        {
            int maxLines = Mathf.FloorToInt((float)textLabel.height / lineHeight);
            sb.barSize = mTotalLines == 0 ? 1f : 1f - (float)Mathf.Max(0, mTotalLines - maxLines) / mTotalLines;
        }
        UpdateVisibleText();
    }

    protected void UpdateVisibleText()
    {
        if (!isValid) return;
        if (mParagraphs.size == 0) { textLabel.text = ""; return; }
        int maxLines = Mathf.Max(1, Mathf.FloorToInt((float)textLabel.height / lineHeight));
        int offset = Mathf.RoundToInt(mScroll * scrollHeight);
        StringBuilder final = new StringBuilder();
        for (int i = 0, imax = mParagraphs.size; maxLines > 0 && i < imax; ++i)
        {
            Paragraph p = mParagraphs[i];
            if (p.lines == null) p.lines = (p.text ?? "").Split('\n');
            for (int b = 0; maxLines > 0 && b < p.lines.Length; ++b)
            {
                if (offset > 0) { --offset; continue; }
                if (final.Length > 0) final.Append("\n");
                final.Append(p.lines[b]);
                --maxLines;
            }
        }
        textLabel.text = final.ToString();
    }
}
