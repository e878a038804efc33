// Stand-in for the device's local notifications: what is scheduled is kept and logged; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NotificationClient
{
    public enum NotificationID
    {
        Inactive7d,
        HeroLevelUp,
        NewMissionReady
    }

    public static bool forceSend;

    static readonly Dictionary<NotificationID, DateTime> scheduled = new Dictionary<NotificationID, DateTime>();

    public static void ScheduleNotification(NotificationID id, TimeSpan delay)
    {
        scheduled[id] = DateTime.Now + delay;
        Debug.Log("Notification " + id + " scheduled at " + scheduled[id]);
    }

    public static void CancelNotification(NotificationID id)
    {
        scheduled.Remove(id);
    }
}
