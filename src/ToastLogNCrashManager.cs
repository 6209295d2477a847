/*
 * Initializes LogNCrash in Start, sets its reported version to the client version, and sends
 * SendLog messages as errors.
 */
using Toast.LogNCrash;
using UnityEngine;

public class ToastLogNCrashManager : MonoSingleton<ToastLogNCrashManager>
{
	public ToastLogNCrashManager()
	{
	}

	private void Start()
	{
		LogNCrash.Initialize();
		UnityEngine.Debug.Log("LogNCrash.Initialized");
		LogNCrashSettings.SetterVersion = Singleton<Boracay>.GetInstance.GetClientVersion();
	}

	public void SendLog(string msg)
	{
		LogNCrash.SendError(msg);
	}
}
