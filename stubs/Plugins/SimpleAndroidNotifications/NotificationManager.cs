// Stand-in for the Simple Android Notifications plugin's NotificationManager and NotificationIcon
// (its NotificationParams is in src/Assets). No device: it keeps the notifications asked for.
// SendCustom takes the parameters as object: this assembly cannot see the game's
// NotificationParams (the game's assembly references this one, not the other way round).
using System.Collections.Generic;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Heart }

    public static class NotificationManager
    {
        // Driver hook (not the plugin's): the notifications sent since the last CancelAll, each
        // the game's NotificationParams.
        public static readonly List<object> scheduled = new List<object>();

        public static void SendCustom(object notificationParams) { scheduled.Add(notificationParams); }

        public static void CancelAll() { scheduled.Clear(); }
    }
}
