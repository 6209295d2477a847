/*
 * Schedules and cancels local notifications through UTNotifications for three cases: stamina full,
 * skill points full and finished missions. The constructor hooks the manager's receive callback
 * and adds itself to PlayerContext's stamina and skill point change callbacks, so each change of
 * those values reschedules or cancels the matching notification. A player option flag gates each
 * kind of notification, and when the flag is off the notification is cancelled. Missions are kept
 * with their delay and the UTC time they were stored, so they can be rescheduled later with only
 * the time still left.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;
using System;

public class PushPluginController : Singleton<PushPluginController> {

    #region tags

    // key => 45658976
    private const int stamina_push_id = 45658976;
    // key => 25498667
    private const int skill_point_push_id = 25498667;
    // key + id
    private const int mission_complate_id = 456375234;

    #endregion

    #region variables

    bool m_notificationsEnabled;

    // A list of notifications we've received back while the app is running.
    List<UTNotifications.ReceivedNotification> m_receivedNotifications = new List<UTNotifications.ReceivedNotification>();

    private List<MissionPush> missions = new List<MissionPush>();

    #endregion

    #region properties

    private PlayerContext pc { get { return MonoSingletonWithCreate<PlayerContext>.GetInstance; } }
    private GeneralInfo generalInfo { get { return Singleton<GeneralInfo>.GetInstance; } }
    private OptionController optionCtl { get { return MonoSingleton<OptionController>.GetInstance; } }

    #endregion

    public PushPluginController()
    {
        // Cache the notification manager instance.
        UTNotifications.Manager manager = UTNotifications.Manager.Instance;

        // Register for callbacks when notifications are received back while the app is running.
        manager.OnNotificationsReceived += OnNotificationsReceived;

        // Initialize up the plugin, displaying any notifications we may have tapped to get here.
        bool backgroundNotificationsEnabled = manager.Initialize(true, 0, false);

        // Track the initial state of notifications.
        m_notificationsEnabled = manager.NotificationsEnabled();

        // += adds to whatever callbacks are already assigned rather than replacing them.
        pc.onStaminaChange += RegisterStaminaPush;
        pc.onSkillPointChange += RegisterSkillPointPush;
    }

    #region Notification callbacks

    /// <summary>
    /// Raised when a list of notifications is received by the operating system.
    /// </summary>
    /// <param name="receivedNotifications"></param>
    protected void OnNotificationsReceived(IList<UTNotifications.ReceivedNotification> receivedNotifications)
    {
        // Keep track of the notifications that have been received.
        m_receivedNotifications.AddRange(receivedNotifications);
    }

    #endregion

    #region Notifications

    public void RegisterStaminaPush()
    {
        if(optionCtl.m_stamina_push)
        {
            // remainStamina is the number of points still missing for the current level's cap. At
            // zero or below, or with the option off, the notification is cancelled instead.
            int remainStamina = Singleton<StaminaInfo>.GetInstance.GetMaxStamina(pc.Level) - pc.Stamina;
            if (remainStamina > 0)
            {
                // Time to full is the time left in the current period plus one full period for
                // each further missing point. Example: with a cap of 50, stamina 47, a 300 s
                // period and 100 s already into the period, 200 + 300 × 2 = 800 s, rounded up to
                // whole seconds for the schedule.
                double remainTime =
                    generalInfo.GetMainStaminaDuration() - ((MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime - pc.staminaBaseTime).TotalSeconds % generalInfo.GetMainStaminaDuration());

                remainTime += generalInfo.GetMainStaminaDuration() * (remainStamina - 1);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("user", "stamina");
                UTNotifications.Manager.Instance.ScheduleNotification(Mathf.CeilToInt((float)remainTime),
                    "길로틴",
                    Locale.GetInstance.GetValue("LocalPush_Full_MainStamina"),
                    stamina_push_id,
                    param,
                    "guillotine");
                return;
            }
        }

        UTNotifications.Manager.Instance.CancelNotification(stamina_push_id);
    }

    public void RegisterSkillPointPush()
    {
        if(optionCtl.m_skillpoint_push)
        {
            // Uses the same cap rule as PlayerContext.SkillPoint: the VIP maximum replaces the
            // default once VIPLevel reaches the required level.
            int max = generalInfo.GetDefaultSkillPointLimit();
            if (pc.VIPLevel >= VIPSystemInfo.GetInstance.GetSkillPointRequireLV())
                max = Singleton<VIPSystemInfo>.GetInstance.GetSkillPointMax();

            int remainSkillPoint = max - pc.SkillPoint;
            if (remainSkillPoint > 0)
            {
                // Same timing as stamina: the remainder of the current skill point period plus one
                // period for each further missing point.
                double remainTime =
                    generalInfo.GetSkillPointDuration() - ((MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime - pc.skillPointBaseTime).TotalSeconds % generalInfo.GetSkillPointDuration());

                remainTime += generalInfo.GetSkillPointDuration() * (remainSkillPoint - 1);

                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("user", "skill_point");

                UTNotifications.Manager.Instance.ScheduleNotification(Mathf.CeilToInt((float)remainTime),
                    "길로틴",
                    Locale.GetInstance.GetValue("LocalPush_Full_SkillPoint"),
                    skill_point_push_id,
                    param,
                    "guillotine");
                return;
            }
        }

        UTNotifications.Manager.Instance.CancelNotification(skill_point_push_id);
    }

    public void StoreMissionPush(double time, int mindex)
    {
        // time is the delay in seconds from now; storedAt lets later calls subtract the time
        // already passed. All stored missions are then rescheduled.
        missions.Add(new MissionPush() { id = mindex, time = time, storedAt = DateTime.UtcNow });
        RegisterMissioanPush();
    }

    public void RegisterMissioanPush()
    {
        if(optionCtl.m_mission_push)
        {
            // The remaining delay is the stored delay minus the seconds since storing; for
            // example, 600 s stored 250 s ago leaves 350 s. Each mission's notification id is the
            // base mission id plus its index, so missions get separate notifications.
            for (int i = 0; i < missions.Count; ++i)
            {
                // A mission whose time has passed has had its notification already.
                double left = missions[i].time - (DateTime.UtcNow - missions[i].storedAt).TotalSeconds;
                if (left <= 0)
                    continue;
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("user", "mission_complate");

                UTNotifications.Manager.Instance.ScheduleNotification(Mathf.CeilToInt((float)left),
                    "길로틴",
                    Locale.GetInstance.GetValue("MissionComplite"),
                    mission_complate_id + missions[i].id,
                    param,
                    "guillotine");
            }
        }
        else
        {
            // With the option off, every stored mission's notification is cancelled. The list is
            // kept, so turning the option on again can reschedule them.
            for (int i = 0; i < missions.Count; ++i)
            {
                UTNotifications.Manager.Instance.CancelNotification(mission_complate_id + missions[i].id);
            }
        }        
    }

    public void RemoveMissionPush(int mindex)
    {
        // Cancels every stored mission notification first, then drops all entries with this index
        // and reschedules the rest, so only the removed mission stays cancelled when the option is
        // on.
        for (int i = 0; i < missions.Count; ++i)
        {
            UTNotifications.Manager.Instance.CancelNotification(mission_complate_id + missions[i].id);
        }

        missions.RemoveAll((m) => {
            return m.id == mindex;
        });

        RegisterMissioanPush();
    }

    private bool TimeAvailable(DateTime now, TimeSpan min, TimeSpan max)
    {
        TimeSpan ts = new TimeSpan(now.Hour, now.Minute, now.Second);

        if (min <= max)
        {
            return (ts >= min && ts <= max);
        }
        else
        {
            return (ts <= max || ts >= min);
        }        
    }

    #endregion

    public class MissionPush
    {
        public int id;
        /// <summary>
        /// Delay in seconds, counted from storedAt in UTC.
        /// </summary>
        public double time;
        public DateTime storedAt;
    }
}
