// Stand-in for the Vungle ads SDK: an ad is always available; playing it shows nothing and reports at once a completed view.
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
        return true;
    }

    public static void playAdWithOptions(Dictionary<string, object> options)
    {
        if (onAdFinishedEvent != null)
            onAdFinishedEvent(new AdFinishedEventArgs { IsCompletedView = true });
    }

    public static void onPause()
    {
    }

    public static void onResume()
    {
    }
}
