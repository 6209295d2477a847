/// <summary>
/// Base of the plain (non-MonoBehaviour) singletons and the data tables. The instance is created
/// on the first read of GetInstance; HasInstance only tells whether that has happened.
/// TELRIVIO.Singleton&lt;T&gt; derives from this class, so both names share one instance per T.
/// </summary>
public class Singleton<T>
{
	static T _instance;

	public static T GetInstance
	{
		get
		{
			// The constructors are public and parameterless (tables load their file there), so
			// no constraint is needed on T.
			if (_instance == null)
				_instance = (T)System.Activator.CreateInstance(typeof(T), true);

			return _instance;
		}
	}

	public static bool HasInstance
	{
		get { return _instance != null; }
	}
}
