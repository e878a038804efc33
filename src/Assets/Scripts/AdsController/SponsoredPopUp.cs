/*
 * Drives a popup offering a video ad for a sponsored hero, plus a countdown for the current
 * sponsorship. Awake caches the profile and server-time singletons and hides the popup; OnEnable
 * subscribes to three Messenger events and calls setupSponsoredFeature, which refreshes the
 * message and button state and, when its conditions hold, starts the UpdateTimer coroutine. When
 * the countdown runs out, the coroutine resets the sponsorship and asks the server for a new one.
 * It then waits for a ProfileLoaded message to start over. ShowPopUp fills in the named hero's
 * avatar and level and shows the popup; the ad-watched event hides it.
 */
using UnityEngine;
using System.Collections;
using ServiceMessages;
using Model;
using Lanes;
using InGame.Utils;
using Avatar = Lanes.Avatar;

public class SponsoredPopUp : MonoBehaviour 
{
	public GameObject popUp;
	public UI2DSprite sprite_avatar;
	public UILabel levelValue;
	public UILabel timeValue;
	public GameObject buttonViewAd;
	public UILabel labelMessage;
	public UILabel labelTimer;
	private PlayerProfile playerProfile;
	private string heroName;
	private CurrentServerTime serverTime;

	void Awake()
	{
		playerProfile = PlayerProfile.Instance;
		serverTime = CurrentServerTime.Instance;
		// Stays hidden until a SHOW_SPONSORED_POPUP event arrives with a hero name.
		popUp.SetActive(false);
	}
	
	void OnEnable()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.SHOW_SPONSORED_POPUP, ShowPopUp);
		Messenger.AddListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdFinished);
		Messenger.AddListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);
		setupSponsoredFeature ();
	}
	
	void OnDisable()
	{
		// Mirrors the three subscriptions made in OnEnable.
		Messenger<string>.RemoveListener(MessengerEventsEnum.SHOW_SPONSORED_POPUP, ShowPopUp);
		Messenger.RemoveListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdFinished);
		Messenger.RemoveListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut);
	}

	private IEnumerator UpdateTimer()
	{
		yield return new WaitForSeconds(0.5f);
		var timer = Content.Globals.GetInt ("SPONSORED_DURATION");
		// Despite its name this is the remaining time: the configured duration minus the seconds
		// since the sponsorship started, e.g. a duration of 3600 started 600 s ago gives 3000.
		double elapsedTime = timer - (serverTime.now() - playerProfile.data.sponsored.started).TotalSeconds;

		labelTimer.text = DateTimeTools.countDownDHMS (elapsedTime);  
		if (elapsedTime > 0) {
			// Each pass waits 0.5 s first, so the label refreshes about twice a second until the
			// value is no longer positive.
			StartCoroutine (UpdateTimer ());
		} else {
			popUp.SetActive(false);
			// Sponsored timer has finished, client has to reset and ask for a new Unit
			Model.Sponsored.SpnosoredHardReset (PlayerProfile.Instance.data);
			ClientSession.instance.Send("GetNewSponsored");
			// The handler is attached before ProfileRequest is sent so the reply is caught;
			// ProfileLoaded detaches itself.
			ClientSession.instance.OnMessage += ProfileLoaded;
			ClientSession.instance.Send("ProfileRequest");
		}
	}

	private void ProfileLoaded(Message m)
	{
		if (m.Type == "ProfileLoaded") {
			// Other message types are ignored, and the handler stays attached until a
			// ProfileLoaded arrives.
			ClientSession.instance.OnMessage -= ProfileLoaded;
			Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
			setupSponsoredFeature ();
		}
	}

	private void setupSponsoredFeature()
	{
		SetPopUpStatus ();
		// running only if has sponsored and sponsored mode enabled and at least 4 battles played
		if (playerProfile.data.sponsored != null && Content.Globals.GetInt ("SPONSORED_FEATURE") == 1 && 
			PlayerProfile.Instance.data.numBattles >= 4) {
			StartCoroutine (UpdateTimer ());
		}
	}

	private void SetPopUpStatus()
	{
		var available = Model.Sponsored.isAvailable (playerProfile.data, Content.Parser);
		labelMessage.text = LocUtils.Localize (available ? "TID_SPONSORED_CONFIRM_VIDEO" : "TID_SPONSORED_NO_VIDEO");
		// One availability check drives both the message text and whether the view-ad button can
		// be pressed.
		buttonViewAd.GetComponent<UIButton> ().isEnabled = available;
	}

	private void ShowPopUp(string heroName)
	{
		this.heroName = heroName;
		var hero = playerProfile.data.units.Find (o => o.name == heroName);
		sprite_avatar.sprite2D = hero.GetAvatarS (Avatar.Button);

		var level = Model.Sponsored.GetLevel (playerProfile.data, heroName);
		levelValue.text = LocUtils.Localize ("TID_LEVEL_CHAR") + " " + level.ToString ();

		// Only on Android and iOS does ad availability toggle the button's visibility; on other
		// platforms it keeps its current active state.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			if (AdsController.instance != null) {
				buttonViewAd.SetActive (AdsController.instance.isAdvertAvailable ());
			}
		}
	
		popUp.SetActive(true);
	}

	public void OnWatchVideoButtonClicked()
	{
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			if (AdsController.instance != null) {
				labelMessage.text = LocUtils.Localize("TID_SPONSORED_WAITING_SERVER");
				// heroName is the one stored by the most recent ShowPopUp call.
				AdsController.instance.PlayAd(playerProfile.data.pub.id, heroName);
			}
		}
	}

	private void ServerAnswerTimeOut()
	{
		labelMessage.text = LocUtils.Localize("TID_SPONSORED_TIMEOUT");
	}

	private void VideoAdFinished()
	{
		popUp.SetActive(false);
	}
}
