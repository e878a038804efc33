/*
 * Shows an exit confirmation on the back button and quits on accept. The listener lasts from Awake
 * to OnDestroy, so it still runs while this object is inactive and can reactivate it along with
 * its first child.
 */
using UnityEngine;

public class PopUpExit : MonoBehaviour {
	
	private GameObject content;
	
	// Use this for initialization
	void Awake () {
		content = transform.GetChild(0).gameObject;
		Messenger.AddListener(MessengerEventsEnum.BACK_BUTTON_CLICKED, BackButtonClicked);
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.BACK_BUTTON_CLICKED, BackButtonClicked);
	}
	
	private void BackButtonClicked()
	{
		Debug.Log("PopupExit.BackButtonClicked");
		Popup popUp = GetComponent<Popup>();
		popUp.accept.GetComponent<BoxCollider>().enabled = true;
		popUp.cancel.GetComponent<BoxCollider>().enabled = true;
		gameObject.SetActive(true);
		content.SetActive(true);
	}
	
	public void OnButtonAcceptPressed()
	{
		gameObject.SetActive(true);
		content.SetActive(false);
		Application.Quit();
	}
	
}
