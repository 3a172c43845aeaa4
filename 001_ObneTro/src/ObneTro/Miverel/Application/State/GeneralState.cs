/*
 * Serializable general app state: a data path, a default geolocation with optional coordinates,
 * and persisted groups, user tags and pending notifications.
 */
using System;
using System.Collections.Generic;
using Notifications.SK;
using UnityEngine.Serialization;

namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class GeneralState
    {
        /// <summary>
        /// Data saved under dorsPath still loads into dataPath.
        /// </summary>
        [FormerlySerializedAs("dorsPath")]
        public string dataPath;
        public Tuple<float?, float?> defaultGeolocation;
        public List<string> persistentGroups = new List<string>();
        public List<int> persistentUserTags = new List<int>();
        public List<MiverelNotification> pendingNotifications = new List<MiverelNotification>();
    }
}
