// Stand-in for DarkTonic MasterAudio (namespace DarkTonic.MasterAudio): no sound is played here; the calls are
// accepted, playlists are kept as plain lists, PlaySound reports that nothing played.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public class Playlist
        {
            public string playlistName;
            public List<MusicSetting> MusicSettings = new List<MusicSetting>();
        }

        static readonly List<Playlist> playlists = new List<Playlist>();
        static string currentPlaylist;

        public static List<Playlist> MusicPlaylists { get { return playlists; } }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f,
                                                string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            return new PlaySoundResult { SoundPlayed = false };
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return false;
        }

        public static bool PlaySound3DAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return false;
        }

        public static void FadePlaylistToVolume(float targetVolume, float fadeTime) { }

        public static void FadeBusToVolume(string busName, float newVolume, float fadeTime, Action completionCallback = null)
        {
            // The callback runs at once, before this method returns, whereas MasterAudio calls it
            // when the bus fade has finished.
            if (completionCallback != null) completionCallback();
        }

        public static void MutePlaylist() { }
        public static void UnmutePlaylist() { }
        public static void UnmuteAllPlaylists() { }
        public static void MuteBus(string busName) { }
        public static void UnmuteBus(string busName) { }

        public static void ChangePlaylistByName(string playlistName, bool playFirstClip = true)
        {
            // Only the name is recorded and playFirstClip is ignored, whereas MasterAudio switches
            // the music the playlist controller plays.
            currentPlaylist = playlistName;
        }

        public static void DeletePlaylist(string playlistName)
        {
            playlists.RemoveAll(p => p.playlistName == playlistName);
            if (currentPlaylist == playlistName) currentPlaylist = null;
        }
    }

    public class PlaylistController : MonoBehaviour { }

    public class SoundGroupVariation : MonoBehaviour
    {
        public void FadeOutNow(float fadeTime) { }
    }

    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        public List<MasterAudio.Playlist> musicPlaylists = new List<MasterAudio.Playlist>();
    }

    public class PlaySoundResult
    {
        public bool SoundPlayed;
        public SoundGroupVariation ActingVariation;
    }

    public class MusicSetting
    {
        public string songName;
    }
}
