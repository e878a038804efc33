/*
 * Waits for one messenger event named in a tutorial step's parameters, then sends the tutorial to
 * the step named by its goto parameter and unsubscribes. StartListening copies the parameters and
 * subscribes. Event values below 10000 go to the parameterless messenger and the rest to the
 * Parameters messenger, and StopListening picks the same channel to unsubscribe.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;

public class TutorialListener  {
	MessengerEventsEnum eventType;
	string gotoId;
	List<string> parameters;
	
	public MessengerEventsEnum EventType {
		get { return eventType; }
	}
	
	public void StartListening(List<string> parameters) {
		this.parameters = new List<string>(parameters);
		string eventName = Parameter.ParseString(parameters, "event", string.Empty);
		eventType = (MessengerEventsEnum) System.Enum.Parse(typeof(MessengerEventsEnum), eventName);
		gotoId = Parameter.ParseString(parameters, "goto", string.Empty);
		
		if ((int)eventType < 10000) {
			Messenger.AddListener(eventType, OnSimpleEvent);
		} else {
			Messenger<Parameters>.AddListener (eventType, OnParameterizedEvent);
		}
	}
	
	public void StopListening() {
		try {
		if ((int)eventType < 10000) {
			Messenger.RemoveListener(eventType, OnSimpleEvent);
		} else {
			Messenger<Parameters>.RemoveListener (eventType, OnParameterizedEvent);
		}
		} catch (System.Exception e) {
			Debug.LogWarning ("Stop Listening didn't end up well: " + e);
		}
	}
	
	void OnParameterizedEvent(Parameters eventParams) {
		// Every parameter other than event and goto is a condition that must equal the event's
		// same-named value. For example, level=3 fires only when the event carries level=3; any
		// mismatch returns and keeps listening.
		if (this.parameters.Count > 1) { // has conditions
			List<string> names = Parameter.GetNames(parameters);
			foreach (string name in names) {
				if (name == "event" || name == "goto") continue;
				
				string value = Parameter.ParseString(parameters, name, string.Empty);
				if (eventParams.ParseString(name, string.Empty) != value) return;
			}
		}		
		
		Tutorial.Instance.GoTo(gotoId, true);
		StopListening();
	}
	
	void OnSimpleEvent() {
		Tutorial.Instance.GoTo(gotoId, true);
		StopListening();
	}
	
}
