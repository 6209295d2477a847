/*
 * Loads the effect-sound asset bundle and adds its "EffectSounds" scene, replacing any
 * EffectSounds object already present. It then applies the saved mute and volume settings, keeps
 * the new object across scene loads and destroys the loader itself. The bundle is held in a static
 * field, so a later loader can unload the previous one.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using UnityEngine;

public class EffectSoundsLoader : MonoBehaviour
{
	private static AssetBundle ab;

	public EffectSoundsLoader()
	{
	}

	private void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		base.StartCoroutine(this.Load());
	}

	private IEnumerator Load()
	{
		GameObject existing = GameObject.Find("EffectSounds");
		if (existing)
		{
			// Unload(true) also destroys the objects loaded from the previous bundle before the
			// old scene object is removed.
			EffectSoundsLoader.ab.Unload(true);
			existing.SetActive(false);
			UnityEngine.Object.Destroy(existing);
		}
		string fullPath = PathUtil.Validate(AssetBundleManager.GetAssetBundleLoadPath("Sounds/effectsounds"));
		WWW www = new WWW(fullPath);
		yield return www;
		// Destroy takes effect at the end of a frame, so this waits until the old object is really
		// gone. Otherwise Find at the end could return it.
		while (GameObject.Find("EffectSounds"))
		{
			yield return null;
		}
		EffectSoundsLoader.ab = www.assetBundle;
		yield return Singleton<SceneChangeWatcher>.GetInstance.LoadLevelAdditiveAsync("EffectSounds");
		// The mute flag is stored as an int; any nonzero value mutes the "Effect" bus.
		if (PlayerPrefs.HasKey("SOUND_MUTE") && Convert.ToBoolean(PlayerPrefs.GetInt("SOUND_MUTE")))
		{
			MasterAudio.MuteBus("Effect");
		}
		if (PlayerPrefs.HasKey("SOUND_VOLUME"))
		{
			float volume = PlayerPrefs.GetFloat("SOUND_VOLUME");
			// The saved volume is applied only if an OptionController already exists.
			if (MonoSingleton<OptionController>.HasInstance)
			{
				MonoSingleton<OptionController>.GetInstance.Sound_VolumeControll = volume;
			}
		}
		UnityEngine.Object.DontDestroyOnLoad(GameObject.Find("EffectSounds"));
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
