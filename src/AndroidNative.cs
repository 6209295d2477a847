/*
 * Bridges calls to the current Android activity through Unity's Java interop. The constructor
 * fetches the activity once from the UnityPlayer class, and each override forwards to a Java
 * method or static field on that object. Most overrides return a neutral value or do nothing when
 * no activity was obtained. Language lookup goes through java.util.Locale instead and falls back
 * to an empty string on any exception.
 */
using System;
using UnityEngine;

public class AndroidNative : PlatformNative
{
	private AndroidJavaObject m_activity;

	public AndroidNative()
	{
		using (AndroidJavaClass actClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer"))
		{

			// The activity reference outlives this using block; only the class handle is disposed
			// here.
			m_activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}
	
	~AndroidNative()
	{
		m_activity.Dispose();
		m_activity = null;
	}

    public override void ShowExitDialog(string title, string exitDesc, string exitText, string replayText)
    {
        if (m_activity == null)
            return;
		m_activity.Call("showExitDialog", new object[] { title, exitDesc, exitText, replayText });
    }

    public override void ShowForceExitDialog(string message, string positiveText)
    {
        if (m_activity == null)
            return;
        m_activity.Call("showForceExitDialog", new object[] { message, positiveText });
    }

    public override bool IsAudioPlaying()
    {
        if (m_activity == null)
            return false;
        return m_activity.GetStatic<bool>("IsPlaying");
    }

    public override long GetCurrentMemory()
    {
        if (m_activity == null)
            return 0;
        // The Java call refreshes the static field that is read next, so these two steps must stay
        // in this order.
        m_activity.Call("getCurrentMemory");
        return m_activity.GetStatic<long>("m_currentMemory");
    }

    public override void RestartAppNotice(string msg)
    {
        m_activity.Call("RestartDialog", new object[] {msg});
    }

    public override string GetLanguage()
    {
        try
        {
            AndroidJavaClass cls_Locale = new AndroidJavaClass("java.util.Locale");
            AndroidJavaObject objLocale = cls_Locale.CallStatic<AndroidJavaObject>("getDefault");
            return objLocale.Call<string>("getLanguage");
        }
        catch(Exception)
        {
            return string.Empty;
        }
    }
}
