// Stand-in for the Android vibration plugin (VibrationManager): no device, the patterns asked for
// are recorded.
using System.Collections.Generic;

public static class VibrationManager
{
    // Driver hook (not the plugin's): the patterns asked for, oldest first.
    public static readonly List<long[]> patterns = new List<long[]>();

    public static void Vibrate(long[] pattern, int repeat) { patterns.Add(pattern); }
}
