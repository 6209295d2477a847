/*
 * Lazily creates one platform bridge per run: the Android subclass on Android and this base class
 * elsewhere. The base returns neutral values, does nothing for dialogs, opens the FAQ through a
 * help manager, and reports a fixed language.
 */
using UnityEngine;

public class PlatformNative
{
    static PlatformNative m_instance = null;
    public static PlatformNative GetPlatformNative()
    {
        if (m_instance == null)
        {
            RuntimePlatform platform = Application.platform;
            switch (platform)
            {
                case RuntimePlatform.Android: m_instance = new AndroidNative(); break;
                default: m_instance = new PlatformNative(); break;
            }
        }
        return m_instance;
    }
	


	public virtual bool IsAudioPlaying()
	{
		return false;
	}
	
	public virtual long GetCurrentMemory()
	{
		return 0;
	}
	
	public virtual void RestartAppNotice(string msg){}
    public virtual void ShowExitDialog(string title, string exitDesc, string exitText, string replayText){ }
    public virtual void ShowForceExitDialog(string message, string positiveText) { }
    public virtual void OpenFAQ()
    {
        MonoSingleton<HelpshiftManager>.GetInstance.OpenFAQ();
    }

    public virtual string GetLanguage()
    {
        // "ko" is the language code returned on every platform without an override.
        return "ko";
    }
}
