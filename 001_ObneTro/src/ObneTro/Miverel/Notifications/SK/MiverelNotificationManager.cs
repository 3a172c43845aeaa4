using System.Linq;
using MiverelApplication.Utility;
using Notifications.SK;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Utility;

namespace ObneTro.Miverel.Notifications.SK
{
    /// <summary>
    /// Schedules the reminder notification. The device's notification centre is a stand-in here:
    /// scheduling and cancelling are logged.
    /// </summary>
    public static class MiverelNotificationManager
    {
        private const int DEFAULT_NOTIFICATION_ID = 1;

        /// <summary>
        /// The notification the app was opened from, as the device hands it over; null when the
        /// app was opened otherwise.
        /// </summary>
        public static MiverelNotification OpenedNotification;

        /// <summary>
        /// Replaces the pending notifications by one reminder after the configured delay, moved
        /// into the allowed hours; with reminders off none is left.
        /// </summary>
        public static void CreateDefaultNotification(bool reminders)
        {
            var general = ApplicationUtility.Instance.General;
            foreach (MiverelNotification pending in general.PendingNotifications.ToList())
            {
                Logging.Log("MiverelNotificationManager: Cancel notification " + pending.id + " on the device.");
            }
            general.RemoveAllNotifications();
            if (!reminders)
            {
                Logging.Log("MiverelNotificationManager: Reminders are off, no notification scheduled.");
                return;
            }
            int delay = Util.GetValidNotificationTime(new NotificationConfig().local.delayFirstNotification);
            var notification = new MiverelNotification { id = DEFAULT_NOTIFICATION_ID, time = Util.GetUnixTime() + delay };
            general.AddNotification(notification);
            Logging.Log("MiverelNotificationManager: Schedule notification " + notification.id + " on the device for " + Util.FromUnixTime(notification.time).ToLocalTime() + ".");
        }

        /// <summary>
        /// True when the app was opened from a notification naming a theme; that theme becomes the
        /// start theme. The notification counts once.
        /// </summary>
        public static bool EvaluateNotificationData()
        {
            MiverelNotification notification = OpenedNotification;
            OpenedNotification = null;
            if (string.IsNullOrEmpty(notification?.themeCode))
            {
                return false;
            }
            Logging.Log("MiverelNotificationManager: Opened from notification " + notification.id + " with theme " + notification.themeCode + ".");
            ApplicationUtility.Instance.Settings.StartTheme = notification.themeCode;
            return true;
        }
    }
}
