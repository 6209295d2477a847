/*
 * On Awake, registers this object as the single persistent FPSDisplay through MonoSingleton.
 */
using UnityEngine;

public class FPSDisplay : MonoSingleton<FPSDisplay>
{
	void Awake()
	{
		InitializeSingleton ();
	}
}
