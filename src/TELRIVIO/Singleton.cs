namespace TELRIVIO
{
	/// <summary>
	/// The name the TELRIVIO classes use. It has no statics of its own, so GetInstance reaches
	/// the same instance as the global Singleton&lt;T&gt;.
	/// </summary>
	public class Singleton<T> : global::Singleton<T>
	{
	}
}
