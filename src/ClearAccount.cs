/*
 * Deletes every stored PlayerPrefs key as soon as the object holding this component wakes.
 */
using UnityEngine;


public class ClearAccount : MonoBehaviour
{
	void Awake()
	{
		PlayerPrefs.DeleteAll();
	}
}
