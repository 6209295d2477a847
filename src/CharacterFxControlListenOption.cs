/*
 * Flags choosing which controller events an effect subscribes to; All sets every flag, None leaves
 * each false.
 */
using UnityEngine;

public class CharacterFxControlListenOption {
	public bool ListenScale;
	public bool ListenSpeed;
	public bool ListenColor;
	public static CharacterFxControlListenOption All = new CharacterFxControlListenOption() {
		ListenScale = true,
		ListenSpeed = true,
		ListenColor = true
	};
	public static CharacterFxControlListenOption None = new CharacterFxControlListenOption() {
	};
}
