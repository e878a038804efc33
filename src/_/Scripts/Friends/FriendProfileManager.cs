/*
 * Drives the friend profile panel. InitWithProfile stores a PublicProfile, fills the profile
 * fields and picks which action buttons to show, then derives the online, busy and challenged
 * state from FriendsManager. That state is recomputed whenever FriendsManager raises OnlineChanged
 * or a challenge notification answer arrives on the ClientSession. The cached isBusy and isOffline
 * flags decide what a challenge click does. Profile text is refreshed through the
 * FRIEND_PROFILE_REFRESH message only while the component is enabled, and the three Show*Tooltip
 * methods share one Tooltip object that each hides again after two seconds.
 */
using System;
using ServiceMessages;
using UnityEngine;
using Lanes;

public class FriendProfileManager : MonoBehaviour{
	//Friend Button
	public GameObject ButtonCoop;
	public GameObject ButtonWatchLive;
	public GameObject ButtonUnfriend;
	public GameObject ButtonBlock;
    public GameObject ButtonChallenge;
    public GameObject LabelChallenge;
    public GameObject ButtonChallengeDisabled;
    public GameObject ButtonChallengeSent;
    //NotFriend Button
    public GameObject ButtonAddFriend;
	public UIGrid buttons_grid;
	//Connection Icons
    public GameObject ConnectionObject;
    public GameObject ImageOnline;
    public GameObject ImageOffline;
    public GameObject ImageBusy;
    public GameObject Tooltip;
    public GameObject LabelOffline;
    public GameObject LabelBusy;
    public GameObject LabelNotificationSent;
    private PublicProfile profile;
    private bool isBusy;
    private bool isOffline;
    private bool isChallenged;
    /// <summary>
    /// Set only in Start, so OnDestroy removes the two event handlers only if Start actually added
    /// them.
    /// </summary>
    private bool isInitialized;

    void Start() { 
		isInitialized = true;
        FriendsManager.Instance.OnlineChanged += OnStatusRefresh;
        Lanes.ClientSession.instance.OnMessage += OnMessage;
    }
	
	void OnDestroy () {
		if (isInitialized) {
			isInitialized = false;
			FriendsManager.Instance.OnlineChanged -= OnStatusRefresh;
			Lanes.ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	void OnEnable () {
		Messenger<string>.AddListener (MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
	}
	
	void OnDisable () {
		Messenger<string>.RemoveListener (MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
	}

    public void InitWithProfile(PublicProfile profile, bool isFriend)
    {
        this.profile = profile;
		OnProfileRefresh ();
		
        if (ConnectionObject) {
            ConnectionObject.SetActive(isFriend);
        }

		// A player with rank 0 gets the Add Friend button only when the
		// ADDFRIEND_LEADERBOARD_BUTTON global exists and equals 1. For example, rank 0 with the
		// global missing leaves can_add false and the button hidden, while any nonzero rank keeps
		// it true.
		bool can_add = true;
		if (profile.rank == 0) {
            var flag_exist = Lanes.Content.Parser.Globals.ContainsKey("ADDFRIEND_LEADERBOARD_BUTTON");
            can_add = flag_exist && Lanes.Content.Parser.Globals.GetInt("ADDFRIEND_LEADERBOARD_BUTTON") == 1;
		}

        ButtonBlock.SetActive(isFriend);
        ButtonUnfriend.SetActive(isFriend);
        ButtonAddFriend.SetActive(!isFriend && can_add);
        ButtonChallenge.SetActive(isFriend);
        LabelChallenge.SetActive(isFriend);

		// Makes the grid lay out again now that buttons were switched on or off, so hidden buttons
		// leave no gap.
		buttons_grid.repositionNow = true;

		//Set friend request
        ButtonAddFriend.GetComponent<AddFriend>().SetFriend(profile.id, "panelFriendProfile");

		Tooltip.SetActive(false);

		// Both components must sit on this same GameObject, because the GetComponent results are
		// used without a check.
		gameObject.GetComponent<ClanInfoPlayerProfile>().init(profile);
		gameObject.GetComponent<ListUnlockedHeroes>().init(profile.unlocked_heroes);
        OnStatusRefresh();
    }

	void FriendProfileRefresh(string publicId) {
		// The message carries any player's id, so only the one matching the shown profile triggers
		// a refresh.
		if (publicId == profile.id)
			OnProfileRefresh ();
	}

	void OnProfileRefresh() {
		FillProfileFields fill = GetComponent<FillProfileFields>();
		if (fill) {
			fill.UpdateProfile(profile);
		}
	}

    private void OnStatusRefresh() {
        isOffline = !profile.is_online;
        isBusy = FriendsManager.Instance.IsFriendBusy(profile.id);
        isChallenged = FriendsManager.Instance.IsFriendChallenged(profile.id);

        // Online and not busy shows the online icon, offline and not busy the offline one, and
        // online and busy the busy one. Offline and busy shows none of them.
        if(ImageOnline)
            ImageOnline.SetActive(!isOffline && !isBusy);
        if(ImageOffline)
            ImageOffline.SetActive(isOffline && !isBusy);
        if(ImageBusy)
            ImageBusy.SetActive(!isOffline && isBusy);

        // For an offline friend the button stays usable only while no notification challenge is
        // pending. For an online friend it is always enabled, and its label follows whether the
        // button itself is shown, which is the friend case.
        if (isOffline)
        {
            ButtonChallenge.GetComponent<UIButton>().isEnabled = !isChallenged;
            LabelChallenge.SetActive(!isChallenged);
        }
        else
        {
            ButtonChallenge.GetComponent<UIButton>().isEnabled = true;
            LabelChallenge.SetActive(ButtonChallenge.activeSelf);
        }

        // The disabled and sent overlays appear only when the friend is offline or busy, and the
        // pending-challenge flag chooses between them.
        ButtonChallengeDisabled.SetActive((isOffline || isBusy) && !isChallenged);
        ButtonChallengeSent.SetActive((isOffline || isBusy) && isChallenged);
    }

    private void OnMessage(Message m)
    {
        // If got notification answer then render it
        if (m.Type == "ChallengeRequestNotificationAnswer")
        {
            // The answer's first boolean tells whether the notification went out. On false the
            // button and label are re-enabled and the offline tooltip is shown.
            if (m.GetBoolean(0))
                ShowNotificationTooltip();
            else
            {
                ButtonChallenge.GetComponent<UIButton>().isEnabled = true;
                LabelChallenge.SetActive(true);
                ShowOfflineTooltip();
            }
            // Runs last, so its rewrite of the button's enabled state and label from
            // FriendsManager's flags takes precedence over the lines above.
            OnStatusRefresh();
        }
    }

    public void OnButtonChallengeClick()
    {
        if (!FriendsController.Instance.IsFriend(profile.id))
            return;

		// Uses the flags cached by the last OnStatusRefresh. Busy only shows a tooltip; offline
		// sends a notification and disables the button until the answer message arrives; online
		// starts a direct challenge and closes this panel.
		if (isBusy) ShowBusyTooltip();
		else if (isOffline) {
            ChallengeClient.Instance.ChallengeNotification(profile.id);
            ButtonChallenge.GetComponent<UIButton>().isEnabled = false;
            LabelChallenge.SetActive(false);
            FriendsController.Instance.TrackChallengeFriend(profile, false);
        } else {
            ChallengeClient.Instance.ChallengeFriend(profile.id);
            gameObject.SetActive(false);
            FriendsController.Instance.TrackChallengeFriend(profile, true);
        }
    }

    public void OnButtonUnfriendClick()
    {
        FriendsController.Instance.Unfriend(profile.id);
        FriendsController.Instance.TrackUnfriend(profile);
    }

    public void OnButtonBlockClick()
    {
        FriendsController.Instance.SetBlocked(profile.id, true);
        FriendsController.Instance.TrackBlock(profile);
    }

	public void OnButtonClickBattleLog()
	{
		DynamicPanelsController.Instance.showPlayerBattleLog(profile.id);
	}

    public void OnButtonWatchLiveClick()
    {
    }

    private void ShowOfflineTooltip()
    {
        Tooltip.SetActive(true);
        LabelBusy.SetActive(false);
        LabelOffline.SetActive(true);
        LabelNotificationSent.SetActive(false);
        // Invoke looks up HideTooltip by its name, so that string must keep matching the method
        // below.
        Invoke("HideTooltip", 2f);
    }

    private void ShowBusyTooltip()
    {
        Tooltip.SetActive(true);
        LabelBusy.SetActive(true);
        LabelOffline.SetActive(false);
        LabelNotificationSent.SetActive(false);
        Invoke("HideTooltip", 2f);
    }

    private void ShowNotificationTooltip()
    {
        Tooltip.SetActive(true);
        LabelBusy.SetActive(false);
        LabelOffline.SetActive(false);
        LabelNotificationSent.SetActive(true);
        Invoke("HideTooltip", 2f);
    }

    private void HideTooltip()
    {
        Tooltip.SetActive(false);
    }

}
