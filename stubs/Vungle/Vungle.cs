// Stand-in for the Vungle ads SDK: no ad is ever available, so a play request shows nothing and reports nothing.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs : EventArgs
{
    public bool IsCompletedView;
    public double TimeWatched;
    public double TotalDuration;
}

public static class Vungle
{
    public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

    public static void init(string androidAppId, string iosAppId, string winAppId)
    {
    }

    public static bool isAdvertAvailable()
    {
        return false;
    }

    public static void playAdWithOptions(Dictionary<string, object> options)
    {
    }

    public static void onPause()
    {
    }

    public static void onResume()
    {
    }
}
