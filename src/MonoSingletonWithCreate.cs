/*
 * Like MonoSingleton, with lazy creation: GetInstance builds a GameObject named after T with a T
 * component when none is registered. The registered instance survives scene loads, and duplicates
 * are destroyed. Once any instance has run OnDestroy, GetInstance returns null and creates
 * nothing.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour를 싱글톤으로 쉽게 사용하기 위해 만들어진 클래스
/// </summary>
public class MonoSingletonWithCreate<T> : MonoBehaviour where T : MonoBehaviour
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
			
			// Creation happens only while the flag is false, so nothing new is built during
			// teardown after the first OnDestroy.
			if (HasInstance == false)
			{
				GameObject newInstance = new GameObject(typeof(T).ToString());
				_instance = newInstance.AddComponent<T>();
			}
			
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
			DestroyImmediate( gameObject );
			// The duplicate's OnDestroy has just set the flag; resetting it keeps the registered
			// instance reachable.
			applicationIsQuitting = false;
		}
	}
	protected virtual void OnDestroy()
	{
		applicationIsQuitting = true;
	}
	#endregion
}
