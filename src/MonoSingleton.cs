/*
 * Base for a MonoBehaviour with one shared instance per T, registered by InitializeSingleton from
 * Awake and never created on demand. The first registered instance survives scene loads, and later
 * duplicates destroy their own objects. After any instance runs OnDestroy, GetInstance returns
 * null.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour를 싱글톤으로 쉽게 사용하기 위해 만들어진 클래스
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	#region members	
	static T _instance;
	
	static bool applicationIsQuitting = false;
	public static T GetInstance
	{
		get 
		{
			if (applicationIsQuitting == true)
				return null;
			
			return _instance;
		}
	}
	#endregion
	#region properties

	public static bool HasInstance
	{
		get { return _instance != null; }
	}
	#endregion
	#region implements
	protected void InitializeSingleton(System.Action initAction = null)
	{
		if ( _instance == null )
			_instance = GetComponent<T>();
		
		if ( GetInstance == GetComponent<T>() )
		{
			DontDestroyOnLoad(gameObject);
			
			if (initAction != null)
				initAction();
		}
		else
		{
			// DestroyImmediate runs the duplicate's OnDestroy at once, which sets the flag.
			// Resetting it keeps the registered instance reachable.
			DestroyImmediate( gameObject );
			applicationIsQuitting = false;
		}
	}
	protected virtual void OnDestroy()
	{
		// Set on any destroy, including the registered instance's own at shutdown.
		applicationIsQuitting = true;
	}
	#endregion
}
