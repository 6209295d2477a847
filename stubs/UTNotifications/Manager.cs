// Stand-in for UTNotifications' Manager: local notifications are kept in a table by id (schedule adds, cancel
// removes); nothing is shown and none is ever received.
using System.Collections.Generic;

namespace UTNotifications
{
    public class ReceivedNotification { }

    public class Manager
    {
        public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

        static Manager instance;
        readonly Dictionary<int, string> scheduled = new Dictionary<int, string>();
        bool initialized;

        public static Manager Instance
        {
            get
            {
                if (instance == null) instance = new Manager();
                return instance;
            }
        }

        public event OnNotificationsReceivedHandler OnNotificationsReceived;

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            initialized = true;
            return true;
        }

        public bool NotificationsEnabled()
        {
            return initialized;
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id,
                                         IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            // Only records the text by id; the other arguments are ignored, and unlike
            // UTNotifications nothing is ever shown or received.
            scheduled[id] = text;
        }

        public void CancelNotification(int id)
        {
            scheduled.Remove(id);
        }
    }
}
