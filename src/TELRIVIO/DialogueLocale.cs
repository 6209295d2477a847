/*
 * Supplies localized dialogue strings from a per-language file whose name is DialogueInfoLocale_
 * followed by the current SJLocalizer language. The file is first read lazily by GetValue or an
 * explicit UpdateLocalFile call. Each change notification re-runs that load.
 */
using LitJson;

namespace TELRIVIO
{
    /// <summary>
    /// Loads the file of the selected language; a language change reloads it.
    /// </summary>
    public class DialogueLocale : BaseJsonIO<DialogueLocale>
    {
        static readonly string FILE_NAME = "DialogueInfoLocale_";
        SJLocalizer localizer = null;
        /// <summary>
        /// Only subscribes to language changes. No file is read until UpdateLocalFile runs or
        /// GetValue is first called.
        /// </summary>
        public DialogueLocale()
        {
            Singleton<SJLocalizer>.GetInstance.OnChangeLanguage += OnChangeLanguage;
        }

        void OnDestroy()
        {
            Singleton<SJLocalizer>.GetInstance.OnChangeLanguage -= OnChangeLanguage;
        }

        public void UpdateLocalFile()
        {
            Load(FILE_NAME + Singleton<SJLocalizer>.GetInstance.GetLanguage());
        }

        public string GetValue(string KEY)
        {
            #region patch
            if (data == null)
            {
               UpdateLocalFile();
            }
            #endregion

            if (data != null)
            {
                UnityEngine.Debug.LogFormat("key {0} data {1}", KEY, data.GetField(KEY));
            }

            // A missing file or key returns the literal text "NULL" rather than null. Found values
            // are trimmed of surrounding whitespace.
            if(data == null || data.GetField(KEY) == null)
            {
                UnityEngine.Debug.LogWarning("No Value exist for this key");
                return "NULL";
            }
            
            string return_value = data.GetField(KEY).ToString().Trim();
            
            return return_value;
        }

        void OnChangeLanguage(SJLocalizer.Language language)
        {
            UpdateLocalFile();
        }
    }

}
