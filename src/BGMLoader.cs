/*
 * Plays background music through MasterAudio by playlist name. PlayBGM starts the Load coroutine.
 * When no loaded playlist holds a song with that name, Load fetches an asset bundle, adds its
 * scene and keeps only the matching DynamicSoundGroupCreator across scene loads. It then deletes
 * the other playlists, except that battle music keeps the win and lose playlists. Finally it
 * unloads the bundle file.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BGMLoader : MonoSingleton<BGMLoader>
{
	[SerializeField]
	private string musicName;

	public BGMLoader()
	{
	}

	private void Awake()
	{
		base.InitializeSingleton(null);
	}

	private IEnumerator Load(string _musicName)
	{
		if (MasterAudio.MusicPlaylists == null)
		{
			yield break;
		}
		foreach (MasterAudio.Playlist playlist in MasterAudio.MusicPlaylists)
		{
			foreach (MusicSetting setting in playlist.MusicSettings)
			{
				// On a song-name match, the playlist named _musicName is switched to and nothing
				// is downloaded.
				if (setting.songName.Equals(_musicName))
				{
					MasterAudio.ChangePlaylistByName(_musicName, true);
					yield break;
				}
			}
		}
		// The bundle path is built as "Sounds/<name>", so the bundle file must be named after the
		// music.
		string fullPath = PathUtil.Validate(AssetBundleManager.GetAssetBundleLoadPath(string.Format("Sounds/{0}", _musicName)));
		WWW www = new WWW(fullPath);
		yield return www;
		AssetBundle bundle = www.assetBundle;
		// A failed download yields a null bundle, and the coroutine stops without touching
		// playlists.
		if (bundle == null)
		{
			yield break;
		}
		// The scene named after the music is loaded additively and awaited before the playlist
		// switch, so its objects exist when the switch runs.
		yield return Singleton<SceneChangeWatcher>.GetInstance.LoadLevelAdditiveAsync(_musicName);
		MasterAudio.ChangePlaylistByName(_musicName, true);
		DynamicSoundGroupCreator[] creators = UnityEngine.Object.FindObjectsOfType<DynamicSoundGroupCreator>();
		if (creators == null)
		{
			bundle.Unload(false);
			yield break;
		}
		foreach (DynamicSoundGroupCreator creator in creators)
		{
			// Creators with no music playlists are ignored. Of the rest, only the one whose
			// GameObject is named _musicName survives scene changes.
			if (creator.musicPlaylists.Count == 0)
			{
				continue;
			}
			if (creator.name.Equals(_musicName))
			{
				UnityEngine.Object.DontDestroyOnLoad(creator.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(creator.gameObject);
			}
		}
		if (MasterAudio.MusicPlaylists == null)
		{
			bundle.Unload(false);
			yield break;
		}
		// Names are collected first and deleted afterwards, so MusicPlaylists is not changed while
		// it is being enumerated.
		LinkedList<string> toDelete = new LinkedList<string>();
		foreach (MasterAudio.Playlist playlist in MasterAudio.MusicPlaylists)
		{
			if (playlist.playlistName.Equals(_musicName))
			{
				continue;
			}
			bool isBattleResult = playlist.playlistName.StartsWith("Sound_Bg_BattleLose") || playlist.playlistName.StartsWith("Sound_Bg_BattleWin");
			// Win and lose playlists survive only while battle music plays. With _musicName
			// "Sound_Bg_Battle01", a list named "Sound_Bg_BattleWin01" is kept. With
			// "Sound_Bg_Town", it is deleted.
			if (!_musicName.StartsWith("Sound_Bg_Battle") || !isBattleResult)
			{
				toDelete.AddLast(playlist.playlistName);
			}
		}
		foreach (string name in toDelete)
		{
			MasterAudio.DeletePlaylist(name);
		}
		// Unload(false) frees the bundle file but keeps the objects already loaded from it.
		bundle.Unload(false);
	}

	public void PlayBGM(string soundName)
	{
		base.StartCoroutine(this.Load(soundName));
	}
}
