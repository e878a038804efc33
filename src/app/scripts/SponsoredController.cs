/*
 * Runs the sponsored-hero panel when the shown hero is sponsored and the feature is on. It counts
 * down the sponsorship, offers a video ad on mobile, and switches between the offer and the
 * available state. When the countdown ends it resets the sponsorship and asks the server for a new
 * one and a fresh profile. It then redoes the setup once that profile arrives.
 */
using UnityEngine;
using System.Collections;
using System;
using Lanes;
using ServiceMessages;
using InGame.Utils;

public class SponsoredController : MonoBehaviour {
	public GameObject buttonViewAd;
	public UILabel labelMessage;
	
	public UILabel labelTimer;
	public GameObject labelAvailable;
	public UILabel labelTimerAvailable;
	public GameObject labelLimitedTime;

	private PlayerProfile playerProfile;
	private CurrentServerTime serverTime;
	
	/// <summary>
	/// Singletons are cached once for the coroutine and handlers below.
	/// </summary>
	void Awake() {
		playerProfile = PlayerProfile.Instance;
		serverTime = CurrentServerTime.Instance;
	}
	
	void OnEnable() {
		Messenger.AddListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdWatched);
		Messenger.AddListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);
		setupSponsoredFeature();
	}
	
	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdWatched);
		Messenger.RemoveListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);
	}
	
	/// <summary>
	/// Reruns itself every half second while time remains; remaining is SPONSORED_DURATION minus
	/// seconds since the sponsorship started, e.g. 86400 with 3600 elapsed shows 82800.
	/// </summary>
	IEnumerator UpdateTimer() {
		yield return new WaitForSeconds(0.5f);
		int timer = Lanes.Content.Globals.GetInt("SPONSORED_DURATION");
		double elapsedTime = timer - (serverTime.now () - playerProfile.data.sponsored.started).TotalSeconds;
		
		labelTimer.text = DateTimeTools.countDownDHMS(elapsedTime);
		labelTimerAvailable.text = labelTimer.text;
		
		if (elapsedTime > 0) {
			StartCoroutine(UpdateTimer());
		} else {
			Model.Sponsored.SpnosoredHardReset(PlayerProfile.Instance.data);
			ClientSession.instance.Send("GetNewSponsored");		// nuova chiamata per aggiornare lo sponsor
			// The handler is attached before the profile request is sent, so it is already
			// listening when the reply comes.
			ClientSession.instance.OnMessage += ProfileLoaded;
			ClientSession.instance.Send ("ProfileRequest");
			Messenger.Broadcast(MessengerEventsEnum.LOAD_HERO);
		}
	}
	
	void ProfileLoaded(ServiceMessages.Message m) {
		if (m.Type == "ProfileLoaded") {
			// Detaching on the first ProfileLoaded makes the handler run once per expiry; setup
			// then starts a new countdown.
			ClientSession.instance.OnMessage -= ProfileLoaded;
            Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
			setupSponsoredFeature();
		}
	}
	
	void setupSponsoredFeature() {
		if (!Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, CurrentHero.id))
			return;
		// Also needs sponsorship data, the SPONSORED_FEATURE global equal to 1 and at least 4
		// battles; otherwise the panel is left as it is.
		if (playerProfile.data.sponsored != null && Lanes.Content.Globals.GetInt ("SPONSORED_FEATURE") == 1 && PlayerProfile.Instance.data.numBattles >= 4) {
			bool videoIsAvailable = checkVideoAvailability();

			labelMessage.text = InGame.Utils.LocUtils.Localize(!videoIsAvailable ? "TID_SPONSORED_NO_VIDEO" : "TID_SPONSORED_CONFIRM_VIDEO");
			
			StartCoroutine(UpdateTimer());
			
			bool isActive = Model.Sponsored.CanEquip(PlayerProfile.Instance.data, Lanes.Content.Parser, CurrentHero.id);
			setVisiblePanels(isActive);
		}
	}

	private bool checkVideoAvailability() {
		// A missing ads controller counts as no video; the button's enabled state is only changed
		// on iPhone or Android.
		bool videoIsAvailable = AdsController.instance != null && AdsController.instance.isAdvertAvailable();
		// se siamo su mobile e abbiamo erc o unity ad disabilitiamo il btn del video sponsored se non ci sono video
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
			if (AdsController.instance != null)
				buttonViewAd.GetComponent<UIButton>().isEnabled = videoIsAvailable;
		}

		return videoIsAvailable;
	}
	
	public void OnWatchVideoButtonClicked() {
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
			if (AdsController.instance != null) {
				labelMessage.text = InGame.Utils.LocUtils.Localize("TID_SPONSORED_WAITING_SERVER");
                // The panel then changes through VideoAdWatched or ServerAnswerTimeOut when those
                // messages arrive.
                AdsController.instance.PlayAd(this.playerProfile.data.pub.id, CurrentHero.id);
			}
		}
		
	}
	
	void ServerAnswerTimeOut () {
		labelMessage.text = InGame.Utils.LocUtils.Localize("TID_SPONSORED_TIMEOUT");
	}
	
	void VideoAdWatched () {
		setVisiblePanels(true);
	}
	
	/// <summary>
	/// true shows only the available label; false shows the message, ad button, timer and
	/// limited-time label and hides the available label.
	/// </summary>
	void setVisiblePanels (bool b) {
		labelMessage.gameObject.SetActive(!b);
		buttonViewAd.SetActive(!b);
		
		labelTimer.gameObject.SetActive(!b);
		labelLimitedTime.SetActive(!b);
		labelAvailable.SetActive(b);
	}
}
