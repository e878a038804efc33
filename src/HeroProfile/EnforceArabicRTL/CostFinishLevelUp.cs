/*
 * Shows the gem cost to finish the running unit upgrade, computed against the server's time. On
 * enable and on each UNIT_UPGRADING it asks the server for "QuestsNow" and keeps the label hidden
 * until a reply arrives.
 */
using UnityEngine;
using System;
using ServiceMessages;
using Common;
using Model;
using Lanes;

public class CostFinishLevelUp : MonoBehaviour {
	private UILabel cost_value;
	
	void OnEnable(){
		Messenger.AddListener (MessengerEventsEnum.UNIT_UPGRADING, UpdateValue);
		cost_value = GetComponent<UILabel> ();
		cost_value.enabled = false;
		UpdateValue ();
	}
	void OnDisable(){
		Messenger.RemoveListener (MessengerEventsEnum.UNIT_UPGRADING, UpdateValue);
	}
	
	private void UpdateValue()
	{
		ClientSession.instance.OnMessage += OnMessage;
		ClientSession.instance.Send("QuestsNow");
		
	}
	
	private void OnMessage(Message m)
	{
		if(m.Type == "QuestsNow")
		{
			DateTime now = StringDate.DateTime(m.GetString(0));
			// Unsubscribing on the first matching reply means each request's handler runs for one
			// reply only.
			ClientSession.instance.OnMessage -= OnMessage;
			
			int cost = Model.Unit.CostToFinishUpgrade (PlayerProfile.Instance.data, Content.Parser, now);
			
			cost_value.text = cost.ToString ();
			cost_value.enabled = true;
		}
	}
}
