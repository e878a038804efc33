/*
 * Keeps an estimate of the server clock. It asks the server for "QuestsNow" once the session
 * connects, and asks again every 5 seconds until a reply arrives. The reply's timestamp is stored
 * together with the device time of arrival. Each frame, the device time elapsed since then is
 * added to that timestamp. Until a reply has arrived, now() returns DateTime.MinValue.
 */
using System;
using UnityEngine;
using System.Collections;
using ServiceMessages;

/// <summary>
/// Attemp to get the most accurate current server time
/// </summary>
public class CurrentServerTime : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake, so the last instance to wake wins.
	/// </summary>
	public static CurrentServerTime Instance {get;private set;}

	DateTime serverTimeStamp = DateTime.MinValue;
	DateTime deviceCurrentTime = DateTime.MinValue;
	DateTime currentServerTime = DateTime.MinValue;

	void Awake(){
		Instance = this;
	}
	
	IEnumerator Start () {
		while (!Lanes.ClientSession.IsConnected)
			yield return null; 
		Lanes.ClientSession.instance.OnMessage += getServerCurrentTime;
		Lanes.ClientSession.instance.Send ("QuestsNow");//trigger quest now
		StartCoroutine(isServerTimeLoaded());
	}
	
	/// <summary>
	/// Re-sends the request and schedules itself again until serverTimeStamp is no longer MinValue.
	/// </summary>
	IEnumerator isServerTimeLoaded(){
		yield return new WaitForSeconds(5.0f);
		if(serverTimeStamp == DateTime.MinValue){
			Lanes.ClientSession.instance.Send ("QuestsNow");//trigger quest now
			StartCoroutine(isServerTimeLoaded());
		}
	}

	void Update() {
		// Example: server said 12:00:00 when the device read 09:00:00; at device 09:00:30 this
		// gives 12:00:30.
		currentServerTime = serverTimeStamp+(System.DateTime.Now - deviceCurrentTime);
	}

	void getServerCurrentTime( Message m) {
		if (m.Type == "QuestsNow") {
			serverTimeStamp = Common.StringDate.DateTime(m.GetString(0));
			// Unsubscribes after the first reply, so later QuestsNow messages do not move the
			// reference point.
			Lanes.ClientSession.instance.OnMessage -= getServerCurrentTime;
			deviceCurrentTime = System.DateTime.Now;
			Debug.Log("serverTimeStamp: " +serverTimeStamp.ToString()+"   deviceCurrentTime: " +deviceCurrentTime.ToString());
		}
	}

	public DateTime now() {
		// Before the first reply this forces MinValue, so callers can tell the time is not known
		// yet.
		if (serverTimeStamp == DateTime.MinValue) {
			currentServerTime = serverTimeStamp;
		}
		return currentServerTime;
	}
}
