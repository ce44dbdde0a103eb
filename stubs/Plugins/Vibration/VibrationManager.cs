// Stand-in for the Android vibration plugin (VibrationManager): no device, nothing vibrates.
public static class VibrationManager
{
    public static void Vibrate(long[] pattern, int repeat) {}
}
