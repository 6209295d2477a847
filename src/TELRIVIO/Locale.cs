/*
 * Returns localized text by key for the language that SJLocalizer reports. Lookup tries the
 * Locale_<language> file first, then an embedded Text/<language>/locale resource, then the
 * Locale_ko default file, and finally logs and returns the literal "NULL". The default file is
 * loaded only in UpdateLocalFile, which GetValue runs when either table is missing. So the first
 * GetValue call after construction also reloads the language file.
 */
using System;
using UnityEngine;
using LitJson;
using System.Collections.Generic;
// ReSharper disable once CheckNamespace
namespace TELRIVIO
{
    public class Locale : BaseJsonIO<Locale>
    {
        private static readonly string FILE_NAME = "Locale_";

        private static readonly string DefaultFile = "Locale_ko";

        private SJLocalizer localizer;

        /// <summary>
        /// Embedded tables are cached per language code and loaded from resources on the first
        /// miss.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> Embedded = new Dictionary<string, Dictionary<string, string>>();

        protected JsonData defaultLocale;

        public Locale()
        {
            Load(FILE_NAME + Singleton<SJLocalizer>.GetInstance.GetLanguage());
        }

        public void UpdateLocalFile()
        {
            Load(FILE_NAME + Singleton<SJLocalizer>.GetInstance.GetLanguage());
            // The Locale_ko file is loaded alongside as the default table for keys that are
            // missing or blank in the language file.
            var defaultData = BaseJsonIO.LoadFile(DefaultFile);
            defaultLocale = JsonMapper.ToObject(defaultData);
        }


        public string GetValue(string KEY)
        {
            if (data == null || defaultLocale == null)
            {
                UpdateLocalFile();
            }

            // Reached when the key is absent from the language file, or when that file could not
            // be loaded.
            if (data == null || data.GetField(KEY) == null)
            {
                var lang = Singleton<SJLocalizer>.GetInstance.GetLanguage();
                if (!Embedded.ContainsKey(lang))
                {
                    var file = Resources.Load<TextAsset>(string.Format("Text/{0}/locale", lang));
                    if (file != null)
                    {
                        var langData = JsonMapper.ToObject<Dictionary<string, string>>(file.text);
                        Embedded.Add(lang, langData);
                    }
                    else
                    {
                        // If no resource exists for this language, the Korean table is cached
                        // under this language's key, so later misses reuse it.
                        file = Resources.Load<TextAsset>("Text/ko/locale");
                        var langData = JsonMapper.ToObject<Dictionary<string, string>>(file.text);
                        Embedded.Add(lang, langData);
                    }
                }

                Dictionary<string, string> table;
                string text;
                if (Embedded.TryGetValue(lang, out table))
                {
                    if (table.TryGetValue(KEY, out text))
                    {
                        return text;
                    }
                }

                if (defaultLocale != null && defaultLocale.GetField(KEY) != null)
                {
                    return defaultLocale.GetField(KEY).ToString();
                }

                Debug.LogWarning("No Value exist for this key");
                return "NULL";
            }

            // Values are trimmed; a value that is empty after trimming falls back to the default
            // file, whose text is returned untrimmed.
            var ret = data.GetField(KEY).ToString().Trim();

            if (string.IsNullOrEmpty(ret) && defaultLocale != null && defaultLocale.GetField(KEY) != null)
            {
                return defaultLocale.GetField(KEY).ToString();
            }

            return ret;
        }

        /// <summary>
        /// Maps each day to its Common_Unit_ key and resolves it through GetValue; a value outside
        /// the seven days leaves the key empty.
        /// </summary>
        public string GetDayofWeekString(DayOfWeek day)
        {
            string result = string.Empty;

            switch (day)
            {

                case DayOfWeek.Monday:
                    result = "Common_Unit_Monday";
                    break;
                case DayOfWeek.Tuesday:
                    result = "Common_Unit_Tuesday";
                    break;
                case DayOfWeek.Wednesday:
                    result = "Common_Unit_Wednesday";
                    break;
                case DayOfWeek.Thursday:
                    result = "Common_Unit_Thursday";
                    break;
                case DayOfWeek.Friday:
                    result = "Common_Unit_Friday";
                    break;
                case DayOfWeek.Saturday:
                    result = "Common_Unit_Saturday";
                    break;
                case DayOfWeek.Sunday:
                    result = "Common_Unit_Sunday";
                    break;

            }

            return GetValue(result);
        }
    }
}
