// Stand-in for the Simple Android Notifications plugin's NotificationManager and NotificationIcon
// (its NotificationParams is in src/Assets). No device: nothing is shown.
// SendCustom takes the parameters as object: this assembly cannot see the game's
// NotificationParams (the game's assembly references this one, not the other way round).
namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Heart }

    public static class NotificationManager
    {
        public static void SendCustom(object notificationParams) {}

        public static void CancelAll() {}
    }
}
