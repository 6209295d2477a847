/*
 * Like MonoSingleton, but GetInstance creates a GameObject named after T when none is registered.
 * The instance is not kept across scene loads, and OnDestroy clears only its own registration so
 * the next access builds a new one. The quitting flag is only ever set to false here, so
 * GetInstance does not return null.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour를 싱글톤으로 쉽게 사용하기 위해 만들어진 클래스
/// </summary>
public class MonoSingletonBreakable<T> : MonoBehaviour where T : MonoBehaviour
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
			
			// AddComponent runs T's Awake before this assignment, so an Awake that calls
			// InitializeSingleton registers the same component first.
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
		
		// _instance is set just above, so this call cannot create a second object.
		if ( GetInstance == GetComponent<T>() )
		{
			if (initAction != null)
				initAction();
		}
		else
		{
			DestroyImmediate( gameObject );
			applicationIsQuitting = false;
		}
	}
	protected virtual void OnDestroy()
	{
		// A destroyed duplicate leaves the registered instance in place.
		if (ReferenceEquals(_instance, this))
			_instance = null;
	}
	#endregion
}
