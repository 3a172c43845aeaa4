/*
 * Serializable notification settings: a local part with three delays whose defaults are one, two
 * and three times 86400, and a remote part that has no fields yet.
 */
using System;
using UnityEngine;

namespace ObneTro.Miverel
{
    [System.Serializable]
    public class NotificationConfig
    {
        public LocalNotificationConfig local = new LocalNotificationConfig();
        public RemoteNotificationConfig remote = new RemoteNotificationConfig();
    }

    [System.Serializable]
    public class LocalNotificationConfig
    {
        public int delayFirstNotification = 86400;
        public int delaySecondNotification = 86400 * 2;
        public int delayThirdNotification = 86400 * 3;
    }

    [System.Serializable]
    public class RemoteNotificationConfig
    {

    }

}
