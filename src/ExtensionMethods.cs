using UnityEngine;

/// <summary>
/// Extension methods on Unity objects.
/// </summary>
public static class ExtensionMethods
{
	/// <summary>
	/// Depth-first search of all descendants (inactive ones too) for the first one named name;
	/// null when there is none.
	/// </summary>
	public static Transform FindChildRecursively(this Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
				return child;

			Transform found = child.FindChildRecursively(name);
			if (found != null)
				return found;
		}

		return null;
	}

	/// <summary>
	/// The hierarchy path from the root, e.g. "UIRoot/Panel/Button".
	/// </summary>
	public static string GetFullName(this GameObject go)
	{
		string name = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
		{
			name = t.name + "/" + name;
		}

		return name;
	}
}
