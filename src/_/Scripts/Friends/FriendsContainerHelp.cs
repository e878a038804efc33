/*
 * Shows a help box in the friends list whose title and body depend on an action string sent
 * through the FRIENDS_LIST_HELP_PANEL message. The listener lives from Awake to OnDestroy, so
 * messages are handled even while the component is disabled. Disabling the component hides the
 * box.
 */
using UnityEngine;
using I2.Loc;
using InGame.Utils;

public class FriendsContainerHelp : MonoBehaviour
{
	public GameObject container;
	public UILabel title;
	public UILabel desc;

	void Awake () {
		Messenger<string>.AddListener (MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, processInfo);
	}

	void OnDestroy () {
		Messenger<string>.RemoveListener (MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, processInfo);
	}

	void OnDisable () {
		container.SetActive (false);
	}

	private void processInfo (string action) {
		// Any other action string is ignored and leaves the box as it was.
		switch (action) {
		case "show_nofriends":
			showNoFriends ();
			break;
		case "disable_panel":
			container.SetActive (false);
			break;
		case "instructions":
			instructionsToSearch ();
			break;
		case "no_players_found":
			noPlayersFound ();
			break;
		}
	}

	private void showNoFriends() {
		// The player's own usercode is passed as an argument to the localized title text.
		title.text = LocUtils.Localize("TID_NO_FRIENDS_ON_THE_LIST_TITLE", PlayerProfile.Instance.data.pub.usercode);
		desc.text = LocUtils.Localize("TID_NO_FRIENDS_ON_THE_LIST_DESCRIPTION");
		container.SetActive (true);
	}
	
	private void instructionsToSearch() {
		title.text = LocUtils.Localize("TID_ID_NUMBER", PlayerProfile.Instance.data.pub.usercode);
		desc.text = LocUtils.Localize("TID_SEARCH_FRIENDS_WELCOME");
		container.SetActive (true);
	}

	private void noPlayersFound () {
		title.text = LocUtils.Localize("TID_SEARCH_NO_RESULTS_TITLE");
		desc.text = LocUtils.Localize("TID_SEARCH_NO_RESULTS_BODY");
		container.SetActive (true);
	}

}
