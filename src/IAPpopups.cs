/*
 * Shows one in-app purchase modal, driven by messenger events. A show event carries the state, gem
 * count and error text, and a hide event closes the modal. Listeners are registered in Awake and
 * removed in OnDestroy.
 */
using UnityEngine;

public class IAPpopups : MonoBehaviour {

	public enum states {
		WAITING,
		SUCCED,
		FAIL
	}

	public GameObject popup;
	public GameObject waiting;
	public GameObject succed;
	public GameObject fail;
	public UILabel label_error;

	public UILabel value_gems;

	public GameObject clanReward;
	public ClanBanner clanBanner;

	void Awake() {
		Messenger<IAPpopups.states,int, string>.AddListener(MessengerEventsEnum.SHOW_IAP_POPUP, ShowPopUp);
		Messenger.AddListener(MessengerEventsEnum.HIDE_IAP_POPUP, HidePopUp); 
	}
	void OnDestroy() {
		Messenger<IAPpopups.states,int, string>.RemoveListener(MessengerEventsEnum.SHOW_IAP_POPUP, ShowPopUp);
		Messenger.RemoveListener(MessengerEventsEnum.HIDE_IAP_POPUP, HidePopUp); 
	}

		
	/// <summary>
	/// Exactly one of the three state panels is active after each call. The clan reward is reset
	/// every time and only reappears on success when the player has a clan.
	/// </summary>
	public void ShowPopUp(IAPpopups.states state, int gems, string error) {
		popup.SetActive(true);
		clanReward.SetActive(false);
		waiting.SetActive(state == states.WAITING);
		succed.SetActive(state == states.SUCCED);
		fail.SetActive(state == states.FAIL);
		if(state == states.FAIL) {
			label_error.text = error;
		}
		if(state == states.SUCCED) {
			value_gems.text = gems.ToString();
			if(ClanManager.Instance.clan != null) {
				clanReward.SetActive(true);
				clanBanner.init(ClanManager.Instance.clan.info.banner);

			}

		}
	}

	public void HidePopUp() {
		popup.SetActive(false);
	}
}
