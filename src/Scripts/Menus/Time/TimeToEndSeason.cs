/*
 * Shows a countdown to the end of the season. Once the session connects, it subscribes to messages
 * and asks for the remaining seconds. Update then rebuilds the label each frame from that figure
 * and the device time when the reply arrived.
 */
using System;
using Lanes;
using ServiceMessages;
using UnityEngine;
using InGame.Utils;

public class TimeToEndSeason : MonoBehaviour {
  public UILabel label;
  bool isInitialized;
  int secondsToEndSeason;
  System.TimeSpan remainingTime;
  System.DateTime deviceCurrentTime = DateTime.MinValue;

  System.Collections.IEnumerator Start () {
    while (!ClientSession.IsConnected) {
      yield return null;
    }
    isInitialized = true;
    ClientSession.instance.OnMessage += OnMessage;
    ClientSession.instance.Send("SesonRemainingSeconds");
    secondsToEndSeason = 0;
    label.text = string.Empty;
  }

  void OnDestroy() {
    // Only a Start that got past the connection wait added the handler.
    if(isInitialized) {
      ClientSession.instance.OnMessage -= OnMessage;
    }
  }

  void Update () {
    // The label stays empty until a positive reply arrives.
    if(secondsToEndSeason > 0) {
      var elapsedTime = DateTime.Now - deviceCurrentTime;
      // This reduces to the received seconds minus the time elapsed since arrival: a reply of
      // 3600, read 600 seconds later, gives 50 minutes.
      remainingTime = (DateTime.Now.AddSeconds(secondsToEndSeason) - elapsedTime) - DateTime.Now;
      label.text = DateTimeTools.countDownDHMS(remainingTime);
    }
  }

  void OnMessage(Message m) {
    if (m.Type == "SesonRemainingSeconds") {
      secondsToEndSeason = m.GetInt(0);
      deviceCurrentTime = DateTime.Now;
    }
  }
}
