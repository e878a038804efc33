/*
 * Shows the gems reward popup with the amount broadcast on SHOW_GEMS_REWARD.
 */
using UnityEngine;
using InGame;

public class PopupGemsReward : MonoBehaviour {

	public GameObject content;
	public UILabel gems_value_label;
	public GameObject popup;
	private bool isInitialized;

	// Use this for initialization
	void Start () {
		Messenger<int>.AddListener (MessengerEventsEnum.SHOW_GEMS_REWARD, ShowPopup);
		// OnDestroy can run without Start when the object was never active, so this flag keeps it
		// from removing a listener that was never added.
		isInitialized = true;
	}

	void OnDestroy() {
		if (isInitialized) {
			Messenger<int>.RemoveListener (MessengerEventsEnum.SHOW_GEMS_REWARD, ShowPopup);	
		}
	}

	void ShowPopup(int gems_value) {
		content.SetActive (true);
		popup.SetActive (true);
		gems_value_label.text = gems_value.ToString ();


	}
}
