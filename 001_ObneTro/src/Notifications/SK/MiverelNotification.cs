using System;

namespace Notifications.SK
{
    /// <summary>
    /// A scheduled reminder: its id, when it is due (unix time) and the theme it opens, if any.
    /// </summary>
    [Serializable]
    public class MiverelNotification
    {
        public int id;
        public long time;
        public string themeCode;
    }
}
