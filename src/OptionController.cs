using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class OptionController : MonoSingleton<OptionController>
{
	#region Volume Option
	public float BGM_VolumeControll
	{ 
		get { return m_fBGM_Volume; }
		set
		{
			m_fBGM_Volume = value;
			MasterAudio.FadePlaylistToVolume(m_fBGM_Volume,0);
			PlayerPrefs.SetFloat(BGM_VOLUME, m_fBGM_Volume);
		}
	}
	public float Sound_VolumeControll
	{
		get { return m_fSound_Volume; }
		set 
		{			
			m_fSound_Volume = value;
			MasterAudio.FadeBusToVolume("Effect", m_fSound_Volume, 0.0f, null);
			PlayerPrefs.SetFloat(SOUND_VOLUME, m_fSound_Volume);
		}
	}

    public float Voice_VolumeControll
	{
		get { return m_fVoice_Volume; }
		set 
		{
			m_fVoice_Volume = value;
            PlayerPrefs.SetFloat(VOICE_VOLUME , m_fVoice_Volume);
		}
	}
	#endregion

	#region Sound Option
	private bool m_bPlayingMusic;
	public bool BGM_Mute
	{ 
		get{return this.m_ToggleValue[(int)ToggleMenu.BGM_MUTE];}
		set
		{
			if(value)
			{
				MasterAudio.MutePlaylist();
			}
			else
			{
				MasterAudio.UnmutePlaylist();
			}
			
			this.m_ToggleValue[(int)ToggleMenu.BGM_MUTE] = value;
			PlayerPrefs.SetInt(this.m_ToggleOptionName[(int)ToggleMenu.BGM_MUTE], System.Convert.ToInt32(value));
		}
	}
	
	public bool Sound_Mute
	{ 
		get{return this.m_ToggleValue[(int)ToggleMenu.SOUND_MUTE];}
		set
		{
			if(value)
			{
				MasterAudio.MuteBus("Effect");
			}
			else
			{
				MasterAudio.UnmuteBus("Effect");
			}
			this.m_ToggleValue[(int)ToggleMenu.SOUND_MUTE]=value;
			PlayerPrefs.SetInt(this.m_ToggleOptionName[(int)ToggleMenu.SOUND_MUTE], System.Convert.ToInt32(value));
		}
	}
	
	private bool m_bVoiceMute;
	public bool voice_Mute
	{
		get { return m_bVoiceMute; }
		set { m_bVoiceMute = value; }
	}
	#endregion

	#region Notification Option
	public bool Push_Notification	
	{ 
		get { return this.m_ToggleValue[(int)ToggleMenu.PUSH_NOTIFICATION]; }
		set { this.m_ToggleValue[(int)ToggleMenu.PUSH_NOTIFICATION] = value; }
	}
	
	public bool Vibe_Notification
	{ 
		get { return this.m_ToggleValue[(int)ToggleMenu.VIBE_NOTIFICATION]; }
		set { this.m_ToggleValue[(int)ToggleMenu.VIBE_NOTIFICATION] = value; }
	}
	#endregion
	
	#region Setting
	public bool high_Quality
	{
		get { return this.m_ToggleValue[(int)ToggleMenu.HIGH_QUALITY]; }
		set
		{
			this.m_ToggleValue[(int)ToggleMenu.HIGH_QUALITY] = value;
		}
	}
	
	private bool m_apply_high_quality;
	public bool ApplyHighQuality
	{
		get{return m_apply_high_quality;}
	}
	/// <summary>
	/// Sleep 시간 On/Off
	/// </summary>
	public bool Sleep_mode
	{
		get { return this.m_ToggleValue[(int)ToggleMenu.SLEEP_MODE]; }
		set
		{
			this.m_ToggleValue[(int)ToggleMenu.SLEEP_MODE] = value;
			if(value)
			{
				ApplySystemSleepMode();
			}
			else
			{
				ApplyNeverSleepMode();
			}
		}
	}
	#endregion
	public bool m_stamina_push
	{
		get { return PlayerPrefs.GetInt(M_STAMINA_PUSH, 1) == 1; }
		set 
		{
			PlayerPrefs.SetInt(M_STAMINA_PUSH, (value ? 1 : 0));
			PushPluginController.GetInstance.RegisterStaminaPush();
		}
	}

	public bool m_skillpoint_push
	{
		get { return PlayerPrefs.GetInt(M_SKILLPOINT_PUSH, 1) == 1; }
		set 
		{
			PlayerPrefs.SetInt(M_SKILLPOINT_PUSH, (value ? 1 : 0));
			PushPluginController.GetInstance.RegisterSkillPointPush();
		}
	}

	public bool m_mission_push
	{
		get { return PlayerPrefs.GetInt(M_MISSION_PUSH, 1) == 1; }
		set 
		{
			PlayerPrefs.SetInt(M_MISSION_PUSH, (value ? 1 : 0));
			PushPluginController.GetInstance.RegisterMissioanPush();
		}
	}
	public bool m_battle_high_quality
	{
		get { return PlayerPrefs.GetInt (M_BATTLE_HIGH_QUALITY, 1) == 1; }
		set
		{
			PlayerPrefs.SetInt (M_BATTLE_HIGH_QUALITY, (value ? 1 : 0));
			PlayerPrefs.SetInt (M_BATTLE_MID_QUALITY, (value ? 0 : 1));
			PlayerPrefs.SetInt (M_BATTLE_LOW_QUALITY, (value ? 0 : 1));
		}
	}
	public bool m_battle_mid_quality
	{
		get { return PlayerPrefs.GetInt(M_BATTLE_MID_QUALITY, 0) == 1; }
		set
		{
			PlayerPrefs.SetInt (M_BATTLE_HIGH_QUALITY, (value ? 0 : 1));
			PlayerPrefs.SetInt (M_BATTLE_MID_QUALITY, (value ? 1 : 0));
			PlayerPrefs.SetInt (M_BATTLE_LOW_QUALITY, (value ? 0 : 1));
		}
	}
	public bool m_battle_low_quality
	{
		get { return PlayerPrefs.GetInt(M_BATTLE_LOW_QUALITY, 0) == 1; }
		set
		{
			PlayerPrefs.SetInt (M_BATTLE_HIGH_QUALITY, (value ? 0 : 1));
			PlayerPrefs.SetInt (M_BATTLE_MID_QUALITY, (value ? 0 : 1));
			PlayerPrefs.SetInt (M_BATTLE_LOW_QUALITY, (value ? 1 : 0));
		}
	}

	#region Sleep mode
	/// <summary>
	/// ON, Off상관없이 저장된 설정으로 Sleep mode를 지정한다.
	/// </summary>
	/// <param name="nDelaySecond">n초 뒤에 호출</param>
	public void ApplyUserSleepMode(int nDelaySecond = 0)
	{
		if(nDelaySecond == 0)
		{
			var sleepflag = this.Sleep_mode;
			Sleep_mode = sleepflag;
		}
		else
		{
			StartCoroutine("ApplyLazyUserSleepMode", nDelaySecond);
		}
	}

	/// <summary>
	/// 화면이 잠자지 않는Sleep mode
	/// condition:배틀, 다른모드 접속에 사용됨
	/// </summary>
	/// <param name="nDelaySecond">N초 뒤에 호출</param>
	public void ApplyNeverSleepMode(int nDelaySecond = 0)
	{
		if(nDelaySecond == 0)
		{
			#if UNITY_IOS
			iPhoneUtils.SetNeverSleepMode();
			#else
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			#endif
		}
		else
		{
			StartCoroutine("ApplyLazyNeverSleepMode", nDelaySecond);
		}
	}

	/// <summary>
	/// 시스템상 Sleep mode 시간에 따라 화면이 잠들수있다.
	/// </summary>
	/// <param name="nDelaySecond">n초 뒤에 호출</param>
	public void ApplySystemSleepMode(int nDelaySecond = 0)
	{
		if(nDelaySecond == 0)
		{
			#if UNITY_IOS
			iPhoneUtils.SetEnableSleepMode();
			#else
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			#endif
		}
		else
		{
			StartCoroutine("ApplyLazySystemSleepMode", nDelaySecond);
		}
	}

	IEnumerator ApplyLazyUserSleepMode(int nDelaySecond)
	{
		yield return new WaitForSeconds(nDelaySecond);
		ApplyUserSleepMode();
	}

	IEnumerator ApplyLazyNeverSleepMode(int nDelaySecond)
	{
		yield return new WaitForSeconds(nDelaySecond);
		ApplyNeverSleepMode();
	}

	IEnumerator ApplyLazySystemSleepMode(int nDelaySecond)
	{
		yield return new WaitForSeconds(nDelaySecond);
		ApplySystemSleepMode();
	}
	#endregion

	public bool IsPlayMusic {
		get {
			return m_bPlayingMusic;
		}
	}
	
	public enum ToggleMenu : int
	{
		PUSH_NOTIFICATION	= 0,	
		VIBE_NOTIFICATION	= 1,
		BGM_MUTE			= 2,	
		SOUND_MUTE			= 3,	
		HIGH_QUALITY		= 4,
		VOICE_MUTE			= 5,
        SLEEP_MODE          = 6,
		TOGGLE_MENU_MAX		= 6,
	}
	
	public const string BGM_VOLUME					= "BGM_VOLUME";
	public const string SOUND_VOLUME					= "SOUND_VOLUME";
	public const string VOICE_VOLUME					= "VOICE_VOLUME";

	private const string M_STAMINA_PUSH = "stamina_push";
	private const string M_SKILLPOINT_PUSH = "skillpoint_push";
	private const string M_MISSION_PUSH = "mission_push";
	private const string M_BATTLE_HIGH_QUALITY = "battle_high_quality";
	private const string M_BATTLE_MID_QUALITY = "battle_mid_quality";
	private const string M_BATTLE_LOW_QUALITY = "battle_low_quality";
	
	string []	m_ToggleOptionName 	= new string[]{"PUSH_NOTIFICATION", "VIBE_NOTIFICATION","BGM_MUTE","SOUND_MUTE","HIGH_QUALITY","VOICE_MUTE", "SLEEP_MODE"};
	
	bool []	m_ToggleValue 	= new bool[] {true,	true, false, false, true,  false, false};    
	float m_fBGM_Volume = 0.5f;
	float m_fSound_Volume = 0.7f;
	float m_fVoice_Volume = 1.0f;

	long m_CurrentMemory;

	private void Awake()
	{	
		InitializeSingleton (()=>
		                     {
			Application.targetFrameRate = 30;

			PlatformNative platformNative = PlatformNative.GetPlatformNative();
			if(platformNative != null)
			{
				m_bPlayingMusic=platformNative.IsAudioPlaying();
				if(m_bPlayingMusic)
				{
					MasterAudio.MutePlaylist();
				}
				else
				{
					MasterAudio.UnmuteAllPlaylists();
				}
			}
			
			m_ToggleValue[(int)ToggleMenu.HIGH_QUALITY] = false;
		});

	}

	void Start ()
	{
		for (int i = 0; i < m_ToggleOptionName.Length; i++)
		{
			if(PlayerPrefs.HasKey(m_ToggleOptionName[i]))
			{
				this.m_ToggleValue[i] = System.Convert.ToBoolean(PlayerPrefs.GetInt(m_ToggleOptionName[i]));
			}
		}
		if (PlayerPrefs.HasKey(BGM_VOLUME))
		{
			m_fBGM_Volume = PlayerPrefs.GetFloat(BGM_VOLUME);
			MasterAudio.FadePlaylistToVolume(m_fBGM_Volume,0);
		}
		else
		{
			MasterAudio.FadePlaylistToVolume(m_fBGM_Volume,0);
		}

		if (PlayerPrefs.HasKey(SOUND_VOLUME))
		{
			m_fSound_Volume = PlayerPrefs.GetFloat(SOUND_VOLUME);
			MasterAudio.FadeBusToVolume("Effect", m_fSound_Volume, 0.0f, null);
		}

        if (PlayerPrefs.HasKey(VOICE_VOLUME))
		{
			m_fVoice_Volume = PlayerPrefs.GetFloat(VOICE_VOLUME);
		
		}
		

		if(PlayerPrefs.HasKey(m_ToggleOptionName[(int)ToggleMenu.BGM_MUTE]))
		{
			bool m_bBGM_Mute 		= System.Convert.ToBoolean(PlayerPrefs.GetInt(m_ToggleOptionName[(int)ToggleMenu.BGM_MUTE]));
			if(m_bBGM_Mute)
			{
				MasterAudio.MutePlaylist();
			}
		}
		
		if(this.m_ToggleValue[(int)ToggleMenu.SOUND_MUTE])
		{
			MasterAudio.MuteBus("Effect");
		}

		if(PlayerPrefs.HasKey(m_ToggleOptionName[(int)ToggleMenu.VOICE_MUTE]))
		{
			voice_Mute 	= System.Convert.ToBoolean(PlayerPrefs.GetInt(m_ToggleOptionName[(int)ToggleMenu.VOICE_MUTE]));

		}
		
		m_apply_high_quality = high_Quality;
	}
	void OnGUI()
	{
	}
}
