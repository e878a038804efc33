/*
 * Computes how long the player's current unit upgrade has left, measured against a server
 * timestamp rather than the local clock. StartTimer runs UnityUtils.RefreshTimes with this object,
 * UpdateTime and the two refresh intervals. OnMsgServerTime takes the timestamp from a QuestsNow
 * message, unsubscribes itself and marks the timestamp as present.
 */
using UnityEngine;
using System;
using Common;
using InGame.Utils;
using ServiceMessages;
using Lanes;
using Model;

public class UpgradeTimer : MonoBehaviour, UnityUtils.RefreshableTimer
{
    #region Fields
    public TimeSpan remaining_time;
    public float refreshTimeFromServer = 60.0f;
    public float refreshTimeInClient = 0.05f;
    #endregion

    #region Properties
    public DateTime ServerTimestamp { get; set; }
    public bool HaveServerTimestamp { get; private set; }
    public bool RefreshingTime
    {
        get
        {
            return true;
        }
    }
    #endregion

    #region Messages
    public void OnMsgServerTime(Message m)
    {
        if (m.Type == "QuestsNow")
        {
            ServerTimestamp = StringDate.DateTime(m.GetString(0));
            ClientSession.instance.OnMessage -= OnMsgServerTime;
            HaveServerTimestamp = true;
        }
    }
    #endregion

    #region Methods
    void StartTimer()
    {
        StartCoroutine(UnityUtils.RefreshTimes(this, UpdateTime, refreshTimeFromServer, refreshTimeInClient));
    }

    /// <summary>
    /// Returns false when there is no upgrade or no matching upgrade data; remaining_time is left
    /// unchanged in those cases.
    /// </summary>
    bool UpdateTime()
    {
        if (PlayerProfile.Instance.data.unit_upgrade == null)
            return false;
        string name = PlayerProfile.Instance.data.unit_upgrade.unit;
        Upgrade upgrade = Model.Unit.FindUpgrade(name, PlayerProfile.Instance.data, Lanes.Content.Parser);
        if (upgrade == null)
        {
            Debug.Log("ERROR: Esto no deberia suceder");
            return false;
        }
        // Example: an upgrade.time of 3600 seconds started at 10:00 ends at 11:00, so a server
        // timestamp of 10:15 gives 45 minutes remaining. The result goes negative once the end
        // time has passed.
        TimeSpan duration = new TimeSpan(0, 0, upgrade.time);
        DateTime endedAt = PlayerProfile.Instance.data.unit_upgrade.started + duration;
        remaining_time = endedAt - ServerTimestamp;
        return true;
    }
    #endregion
}
