// What the device and service stand-ins recorded, as the player and the developer would see it:
// the Android calls made since the last look (a share sheet opened by them shows on the screen)
// and the clipboard go on the screen; the events the analytics services (Flurry, Unity
// Analytics) received go to the debug output as they come, as a device's log shows them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Records
{
    private static int androidCallsShown;
    private static int flurryEventsLogged;
    private static int unityEventsLogged;

    public static void ShowDevice()
    {
        List<KeyValuePair<string, object[]>> calls = AndroidJavaObject.calls;
        for (; androidCallsShown < calls.Count; androidCallsShown++)
        {
            KeyValuePair<string, object[]> call = calls[androidCallsShown];
            Console.Out.WriteLine("android: " + call.Key + "(" + string.Join(", ", call.Value.Select(Argument)) + ")");
        }
        if (UniClipboard.GetText() != "")
            Console.Out.WriteLine("clipboard: " + UniClipboard.GetText());
    }

    public static void LogAnalytics()
    {
        var flurry = KHD.FlurryAnalytics.logged;
        for (; flurryEventsLogged < flurry.Count; flurryEventsLogged++)
        {
            var e = flurry[flurryEventsLogged];
            Console.Error.WriteLine("[Flurry] " + e.call + " " + e.eventName + Parameters(e.parameters));
        }
        var unity = UnityEngine.Analytics.Analytics.events;
        for (; unityEventsLogged < unity.Count; unityEventsLogged++)
        {
            Console.Error.WriteLine("[Unity Analytics] " + unity[unityEventsLogged].Key + Parameters(unity[unityEventsLogged].Value));
        }
    }

    private static string Argument(object argument)
    {
        return argument == null ? "null" : argument is AndroidJavaObject ? "(object)" : argument.ToString();
    }

    private static string Parameters<T>(Dictionary<string, T> parameters)
    {
        return parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}
