/*
 * Binds the settings screen to OptionController. Start copies the stored values into the toggles,
 * sliders and quality indicators, and each handler writes one control's value back. The page view
 * is logged on Awake and again whenever the view opens or is shown again.
 */
using UnityEngine;

public class OptionUI : MonoBehaviour
{
    public UIToggle MusicToggle;
    public UIToggle SoundToggle;

    public UISlider BGMVolumeBar;
    public UISlider SoundVolumeBar;

    public UIToggle staminaToggle;
    public UIToggle skillToggle;
    public UIToggle missionToggle;

    public GameObject HighQualityOn;
    public GameObject MidQualityOn;
    public GameObject LowQualityOn;

    void Awake()
    {
        var view = GetComponent<UIView>();
        // Added with +=, so handlers already on the view keep running alongside this one.
        view.onOpenUI += SendGA;
        view.onReViewUI += SendGA;

        SendGA();
    }

    void SendGA()
    {
        GoogleAnalyticsLog.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.setting);
    }

    void Start()
    {
        // The toggles mean sound on while the controller stores mute, hence the negation here and
        // in the setters below.
        this.MusicToggle.value = !OptionController.GetInstance.BGM_Mute;
        this.SoundToggle.value = !OptionController.GetInstance.Sound_Mute;

        this.BGMVolumeBar.value = OptionController.GetInstance.BGM_VolumeControll;
        this.SoundVolumeBar.value = OptionController.GetInstance.Sound_VolumeControll;

        this.staminaToggle.value = OptionController.GetInstance.m_stamina_push;
        this.skillToggle.value = OptionController.GetInstance.m_skillpoint_push;
        this.missionToggle.value = OptionController.GetInstance.m_mission_push;

        SetBattleQualityBtn();
    }

    public void MusicSetting()
    {
        OptionController.GetInstance.BGM_Mute = !this.MusicToggle.value;
    }

    public void SoundSetting()
    {
        OptionController.GetInstance.Sound_Mute = !this.SoundToggle.value;
    }

    public void OpenFAQ()
    {
        PlatformNative.GetPlatformNative().OpenFAQ();
    }

    public void OpenCafe()
    {
        // The URL comes from locale text, so each language can open its own page.
        Application.OpenURL(TELRIVIO.Locale.GetInstance.GetValue("Common_Cafe_URL"));
    }

    public void OpenTerm()
    {
        Application.OpenURL(TELRIVIO.Locale.GetInstance.GetValue("Common_Term_URL"));
    }

    public void ChangeBGMVolume(float val)
    {
        OptionController.GetInstance.BGM_VolumeControll = val;
    }

    public void ChangeSoundVolume(float val)
    {
        OptionController.GetInstance.Sound_VolumeControll = val;
    }

    public void StaminaPushSetting()
    {
        OptionController.GetInstance.m_stamina_push = staminaToggle.value;
    }

    public void SkillPointPushSetting()
    {
        OptionController.GetInstance.m_skillpoint_push = skillToggle.value;
    }

    public void MissionPushSetting()
    {
        OptionController.GetInstance.m_mission_push = missionToggle.value;
    }

    public void SetBattleHighQuality()
    {
        // Only this flag is written here. The indicators then show whatever all three flags read
        // back from OptionController.
        OptionController.GetInstance.m_battle_high_quality = true;
        SetBattleQualityBtn();
    }

    public void SetBattleMidQuality()
    {
        OptionController.GetInstance.m_battle_mid_quality = true;
        SetBattleQualityBtn();
    }

    public void SetBattleLowQuality()
    {
        OptionController.GetInstance.m_battle_low_quality = true;
        SetBattleQualityBtn();
    }

    /// <summary>
    /// Each indicator follows its own flag, so the shown state depends on how OptionController
    /// keeps the three flags in step.
    /// </summary>
    void SetBattleQualityBtn()
    {
        HighQualityOn.SetActive(OptionController.GetInstance.m_battle_high_quality);
        MidQualityOn.SetActive(OptionController.GetInstance.m_battle_mid_quality);
        LowQualityOn.SetActive(OptionController.GetInstance.m_battle_low_quality);
    }
}
