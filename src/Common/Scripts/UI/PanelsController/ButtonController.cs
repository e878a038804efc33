/*
 * Enables a panel-opening or panel-closing button only after PROFILE_LOADED fires, or right away
 * if core content is already downloaded. Normal and add-stamina buttons show targetPanel; close
 * buttons hide it.
 */
using UnityEngine;

public class ButtonController : MonoBehaviour {


    public enum ButtonType { NORMAL_BUTTON, CLOSE_BUTTON, ADD_STAMINA_BUTTON }

    public GameObject	targetPanel;
	public ButtonType	buttonType;

	private UIButton	button;
	
	private void Awake() {

		button = GetComponent <UIButton>();
		button.isEnabled = false;
		
		// Subscribes before the downloaded check, so the button is enabled either immediately or
		// when the event arrives later.
		Messenger.AddListener (MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);

		if (Lanes.CoreContent.Downloaded)
		{
			ProfileLoaded();
		}
						
	}		
	
	public void OnClick () {

		if (buttonType == ButtonType.NORMAL_BUTTON) {

			targetPanel.SetActive(true);

		} else if (buttonType == ButtonType.CLOSE_BUTTON) {

			targetPanel.SetActive(false);

		} else if (buttonType == ButtonType.ADD_STAMINA_BUTTON) {
			targetPanel.SetActive(true);
        }
	}

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);        
    }

    void ProfileLoaded() { 
        button.isEnabled = true;
    }

}
