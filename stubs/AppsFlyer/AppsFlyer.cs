// Stand-in for the AppsFlyer attribution SDK: events are written to the log and sent nowhere.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static void setCustomerUserID(string id)
    {
        Debug.Log("AppsFlyer: user " + id);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("AppsFlyer: " + eventName + " " + string.Join(", ", eventValues));
    }
}
