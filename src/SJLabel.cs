/*
 * Sets the text of a sibling UILabel from a localization key, looked up through the Locale
 * singleton and optionally formatted with PARAMETER. While enabled it is registered with
 * SJLocalizer, which calls OnLanguageChange so the label re-renders its stored key in the new
 * language.
 */
using UnityEngine;

using TELRIVIO;

[RequireComponent(typeof(UILabel))]
public class SJLabel : MonoBehaviour
{
    private SJLocalizer localizer
    {
        get { return Singleton<SJLocalizer>.GetInstance; }
    }

    private Locale locale
    {
        get { return Singleton<Locale>.GetInstance; } 
    }

    private SJLocalizer.Language lang;

    private UILabel uiLabel;

    /// <summary>
    /// Color and text fetch and cache the UILabel on first use, so they work even before Awake has
    /// run.
    /// </summary>
    public Color color
    {
        get
        {
            if (uiLabel == null)
                uiLabel = GetComponent<UILabel>();
            return uiLabel.color;
        }
        set
        {
            if (uiLabel == null)
                uiLabel = GetComponent<UILabel>();
            uiLabel.color = value;
        }
    }
    
    /// <summary>
    /// Key and format arguments remembered by SetTextByKey, so OnEnable and OnLanguageChange can
    /// render them again. They can also be set in the inspector.
    /// </summary>
    public string KEY;
    public string[] PARAMETER;

    void Awake()
    {
        lang = localizer.language;
    }

    /// <summary>
    /// Renders again on every enable, so a label that was disabled during a language change still
    /// shows current text. Registration lasts until OnDisable removes it.
    /// </summary>
    void OnEnable()
    {
        if (lang != localizer.language)
        {
            lang = localizer.language; 
        }

        if (!string.IsNullOrEmpty(KEY))
        {
            if(PARAMETER == null)
            {
                SetTextByKey(KEY);
            }
            else
            {
                SetTextByKey(KEY, PARAMETER);
            }
        }

        localizer.RegisterLabelObserver(this);
    }
        
    void OnDisable()
    {
        localizer.RemoveLabelObserver(this);
    }
        
    public void OnLanguageChange(SJLocalizer.Language _lang)
    {
        lang = _lang;
        if (PARAMETER == null)
        {
            SetTextByKey(KEY);
        }
        else
        {
            SetTextByKey(KEY, PARAMETER);
        }
    }

    public string text
    {
        get
        {
            if (uiLabel == null)
                uiLabel = GetComponent<UILabel>();
            return uiLabel.text;
        }
        private set
        {
            if (uiLabel == null)
                uiLabel = GetComponent<UILabel>();
            uiLabel.text = value;
        }
    }

    public string GetValue(string key)
    {
        return locale.GetValue(key);
    }

    /// <summary>
    /// Clears the key so OnEnable leaves this literal text in place instead of replacing it with a
    /// localized one.
    /// </summary>
    public void SetText(string str)
    {
        KEY = null;
        PARAMETER = null;
        text = str;
    }

    public void SetTextByKey(string key)
    {
        string str = GetValue(key);

        // If the lookup is empty, the label keeps its previous text and key.
        if (string.IsNullOrEmpty(str))
        {
            return;
        }

        KEY = key;
        text =  str;
    }

    public void SetTextByKey(string key, params string[] parameters)
    {
        string str = GetValue(key);

        if (string.IsNullOrEmpty(str))
        {
            return;
        }

        KEY = key;
        PARAMETER = parameters;
        // For example, a value "{0} / {1}" with parameters ["3", "5"] shows "3 / 5".
        text = string.Format(str, parameters);
    }
}
