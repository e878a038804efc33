/*
 * Shows in its UILabel each string broadcast on the configured message; Awake subscribes only when
 * a message other than NONE is set, and OnDestroy removes the listener only if Awake added it.
 */
using UnityEngine;

public class Hud_LabelByMessage : MonoBehaviour {
	public MessengerEventsEnum message;

	private UILabel label;
    private bool isInitialized;
	
	void Awake() {
        if (message != MessengerEventsEnum.NONE)
        {
            isInitialized = true;
            Messenger<string>.AddListener(message, SetTextEventCallback);
        }
        else
        {
            Debug.LogError("Hud_LabelByMessage : missing type on object name: " + name);
        }

        label = gameObject.GetComponent<UILabel>();
    }

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger<string>.RemoveListener(message, SetTextEventCallback);
        }
    }

    private void SetTextEventCallback(string text)
    {
        label.text = text;
    }
}
