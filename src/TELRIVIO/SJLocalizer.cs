/*
 * Holds the app's current language and tells labels when it changes. The start language comes from
 * the language string the platform reports. Language falls back to English when that string is
 * empty or does not match an enum name. SJLabel instances register while enabled; ChangeLanguage
 * reloads the Locale file and then notifies the labels, followed by OnChangeLanguage subscribers.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TELRIVIO;

namespace TELRIVIO
{
    public class SJLocalizer : Singleton<SJLocalizer>
    {
        private static readonly string KEY_LANG = "locale";

        public string CULTURE_NAME { get; private set; }
        public Language language { get; private set; }
        public enum Language
        {
            ko,en,de,id,th,zh
        }

        private System.Collections.Generic.List<SJLabel> observerList;

        /// <summary>
        /// Enum.Parse needs an exact, case-sensitive name. For example, "ko" gives ko, while
        /// "ko-KR" or "fr" throws and falls back to en.
        /// </summary>
        public SJLocalizer()
        {
            string sysLanguage = PlatformNative.GetPlatformNative().GetLanguage();

            if(string.IsNullOrEmpty(sysLanguage))
            {
                language = Language.en;
            }
            else
            {
                try
                {
                    this.language = (Language)Enum.Parse(typeof(Language), sysLanguage);
                }
                catch
                {
                    Debug.LogWarningFormat("cannot find system locale use english {0}", PlatformNative.GetPlatformNative().GetLanguage());
                    this.language = Language.en;
                }
            }

            observerList = new System.Collections.Generic.List<SJLabel>();
        }

        /// <summary>
        /// There is no duplicate check. SJLabel keeps one entry per label by pairing this call in
        /// OnEnable with removal in OnDisable.
        /// </summary>
        public void RegisterLabelObserver(SJLabel observer)
        {
            observerList.Add(observer);
        }

        public void RemoveLabelObserver(SJLabel observer)
        {
            observerList.Remove(observer);
        }

        public delegate void LauguageChangedDelegate(Language language);
        public event LauguageChangedDelegate OnChangeLanguage;

        /// <summary>
        /// Labels are notified first, in registration order, then event subscribers.
        /// </summary>
        public void NotifyLanguageChange()
        {
            for(int i = 0; i<observerList.Count;++i)
            {
                observerList[i].OnLanguageChange(this.language);
            }

            if(OnChangeLanguage != null)
            {
                OnChangeLanguage(this.language);
            }
        }
        
        /// <summary>
        /// 언어 변경. 처리후 로컬 리소스 리로드 수행
        /// </summary>
        public void ChangeLanguage(Language lang)
        {
            language = lang;
            
            // Must run before notifying, because SJLabel.OnLanguageChange reads its new text
            // through Locale.
            Singleton<Locale>.GetInstance.UpdateLocalFile();
            
            NotifyLanguageChange();
        }

        public string GetLanguage()
        {
            return language.ToString();
        }

        public void RemovePlayerPrefLang()
        {

        }
    }
}
