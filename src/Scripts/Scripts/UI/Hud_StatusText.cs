/*
 * Mirrors each GAME_STATUS_UPDATED string into the UILabel on this object, listening from Awake
 * until OnDestroy.
 */
using UnityEngine;

public class Hud_StatusText : MonoBehaviour {
	private UILabel label;

    void Awake()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_STATUS_UPDATED, StatusUpdatedEventCallback);
    }

	void Start() {
        
	}

    private void StatusUpdatedEventCallback(string newText)
    {
        // The label is looked up lazily on the first message, so a broadcast that arrives before
        // Start still finds it.
        if (label == null)
        {
            label = GetComponent<UILabel>();
        }
        label.text = newText;
    }

    private void OnDestroy()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_STATUS_UPDATED, StatusUpdatedEventCallback);
    }
}
