/*
 * Shows the player's friend requests, friends and blocked players as one paged list spread over
 * three grids, with the gift request and gift collect flows beside it. Profile lists live in
 * FriendsManager. RefreshPage walks them in the fixed order Request, Friend, Blocked and creates
 * FriendSlot rows only for the current page. Server answers reach OnMessage, which either edits
 * FriendsManager's lists and calls NotifyRefresh, or updates single slots and gift state. Enabling
 * the panel subscribes once to session and online events and requests gift data; UpdateLabels
 * recomputes the page count after each refresh.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using InGame.Utils;

/// <summary>
/// Manages friends display list.
/// </summary>
public class PanelFriendsManager : MonoBehaviour {
	
	public GameObject grid_request;
	public GameObject grid_friends;
	public GameObject grid_blocked;
	public GameObject request_label;
	public GameObject friends_label;
	public GameObject blocked_label;
	public GameObject rowPrefab;
	public UIScrollView scrollView;
	public UITable table;

	//Confirmation Panel
	public GameObject panelFriends;
	public GameObject panelConfirmation;
	public GameObject slotLoadMore;

	public GameObject labelRequestAccepted;
	public GameObject labelFriendRemoved;
	public GameObject labelFriendBlocked;
	public GameObject labelFriendUnblocked;
	public GameObject labelGiftSent;

	public UIButton buttonGiftRequest;
	public UISprite iconGiftRequest;
	public UILabel labelGiftRequest;
	public UILabel labelGiftTimer;
	public GameObject panelGiftsRequest;
	public GameObject panelGiftsCollect;

	/// <summary>
	/// Player's own gift status from the last GiftsStatusAnswer. It is null until one arrives, and
	/// GiftsRefresh treats null as no active request.
	/// </summary>
	private ServiceMessages.GiftStatus giftStatus;
	/// <summary>
	/// Gifts from the last GiftsListAnswer, held until CheckGiftsReceived shows them and then
	/// cleared.
	/// </summary>
	private ServiceMessages.GiftReceivedList receivedGifts;
	/// <summary>
	/// Per-friend gift statuses: set to null by FriendsRefresh and filled by one or more
	/// GiftsFriendsStatusAnswer messages.
	/// </summary>
	public List<ServiceMessages.GiftStatus> giftStatusFriends;

	/// <summary>
	/// Row counts for the current page only; UpdateLabels shows a section header only when its
	/// count is non-zero.
	/// </summary>
	private int n_friends = 0;
	private int n_blocked = 0;
	private int n_requests = 0;
	/// <summary>
	/// numResults counts every profile in all three lists, not just this page, and drives numPages.
	/// </summary>
	private int numResults = 0;
	private int numPages = 0;
	private int curPage = 0;
	/// <summary>
	/// First and last grid that received a row on this page, used by OnPanelUpdated for layout and
	/// for placing the load-more slot.
	/// </summary>
	private UIGrid firstGridPage;
	private UIGrid lastGridPage;
	
	private bool isInitialized;
	private bool giftRequestEnabled;
	private bool giftRequestTimerEnabled;
	private DateTime giftRequestEndTime;

	public static PanelFriendsManager Instance { get; private set; }
	private enum ConfirmationType {
		None,
		RequestAccepted,
		FriendRemoved,
		FriendBlocked,
		FriendUnblocked,
		GiftSent,
	}

	/// <summary>
	/// Slots of the current page keyed by profile id; lookups for profiles on other pages find
	/// nothing.
	/// </summary>
	private Dictionary<string,FriendSlot> rows = new Dictionary<string, FriendSlot>();
	
	public int resultsPerPage = 5;
	private object locker = new object();

	void Start()
	{
		Instance = this;
	}

	void Update()
	{
		GiftsUpdate();
	}
	
	void OnEnable()
	{
		panelFriends.SetActive(false);
		panelGiftsRequest.SetActive(false);
		panelGiftsCollect.SetActive(false);
		
		// Gift status cached from an earlier answer is shown at once through GiftsRefresh, and
		// FriendsRefresh then requests fresh data. Gifts that arrived while the panel was inactive
		// are shown by CheckGiftsReceived.
		ShowConfirmationPopup(ConfirmationType.None);
		Initialize();
		GiftsRefresh();

		FriendsRefresh();
		CheckGiftsReceived();

		// These listeners are paired with OnDisable, so they are live only while the panel is
		// enabled, unlike the session and online handlers.
		Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
		Messenger<string>.AddListener(MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
		Messenger<string>.RemoveListener(MessengerEventsEnum.FRIEND_PROFILE_REFRESH, FriendProfileRefresh);
	}

	/// <summary>
	/// The flag keeps repeated OnEnable calls from subscribing the same handlers twice, and
	/// OnDestroy unsubscribes only when it is set.
	/// </summary>
	void Initialize() {
		if (!isInitialized) {
			FriendsManager.Instance.OnlineChanged += OnlineChanged;
			Lanes.ClientSession.instance.OnMessage += OnMessage;
			isInitialized = true;
		}
	}

	void OnDestroy()
	{
		if (isInitialized) {
			FriendsManager.Instance.OnlineChanged -= OnlineChanged;
			Lanes.ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	void FriendsRefresh() {
		request_label.SetActive(false);
		friends_label.SetActive(false);
		blocked_label.SetActive(false);

		if(FriendsManager.Instance.FriendsLoaded) {						
			RefreshPage();
		}

		// update gifts status
		giftStatusFriends = null;
		Lanes.ClientSession.instance.Send("GiftsStatus");
		Lanes.ClientSession.instance.Send("GiftsFriendsStatus");
		Lanes.ClientSession.instance.Send("GiftsList");
	}

	void FriendProfileRefresh(string publicId){
		FriendSlot slot = findFriendSlot(publicId);
		if (slot) {
			slot.OnProfileRefresh();
		}
	}

	/// <summary>
	/// Refreshs the page.
	/// </summary>
	void RefreshPage() {

		lock(locker) {
						
			rows.Clear();
			NGUITools.DestroyChildren(grid_request.transform);
			NGUITools.DestroyChildren(grid_friends.transform);
			NGUITools.DestroyChildren(grid_blocked.transform);

			// Profiles are numbered across the three lists in order. With resultsPerPage 5 and
			// curPage 1, start is 5; given 3 requests and 10 friends, the requests are skipped,
			// friends at positions 5 to 9 get rows, and the blocked list is skipped.
			int start = curPage*this.resultsPerPage;

			int offset = 0;
			numResults = 0;
			n_friends = 0;
			n_requests = 0;
			n_blocked = 0;
			firstGridPage = null;
			lastGridPage = null;
			OnUpdateList(FriendsManager.ProfileType.Request, start, ref offset);
			OnUpdateList(FriendsManager.ProfileType.Friend, start, ref offset);
			OnUpdateList(FriendsManager.ProfileType.Blocked, start, ref offset);
			RefreshGiftStatusFriends();

			// panel update during next frame, 
			// we don’t really need to wait for the end, but we want to ensure to have lost the lock
			StartCoroutine(OnPanelUpdated());
			// UpdateLabels runs now, before the coroutine resumes, so OnPanelUpdated sees the
			// numPages computed from this refresh's numResults.
			UpdateLabels();
		}
	}

	/// <summary>
	/// Applies cached friend gift statuses to slots on the current page; statuses for friends not
	/// shown are ignored.
	/// </summary>
	void RefreshGiftStatusFriends()
	{
		if(giftStatusFriends == null)
			return;
		foreach(ServiceMessages.GiftStatus giftStatus in giftStatusFriends)
		{
			FriendSlot slot = findFriendSlot(giftStatus.user_id);
			if(slot)
				slot.SetGiftStatus(giftStatus);
		}
	}

	void OnlineChanged() {
		// Ignored while the panel is inactive, since OnEnable rebuilds the page anyway.
		if (!gameObject.activeInHierarchy)
			return;
		RefreshPage();
		grid_friends.GetComponent<UIGrid>().Reposition();
	}

	void GiftsRefresh() {
		// A request is active when the status names a requested token. Its countdown ends
		// GIFT_REQUEST_TIME seconds after last_gift_request, so a value of 60 ends the wait one
		// minute later.
		giftRequestEnabled = giftStatus != null && !string.IsNullOrEmpty(giftStatus.gift_request);
		giftRequestTimerEnabled = giftRequestEnabled;
		if (giftRequestEnabled) {
			TimeSpan delay = TimeSpan.FromSeconds(Lanes.Content.Parser.Globals.GetInt("GIFT_REQUEST_TIME"));
			giftRequestEndTime = giftStatus.last_gift_request + delay;
		}

		labelGiftTimer.gameObject.SetActive(giftRequestEnabled);
		iconGiftRequest.gameObject.SetActive(giftRequestEnabled);
		// With an active request, the button shows only when CanRequestGift allows a new request;
		// otherwise the token icon and countdown show. The label reads received over total, for
		// example 2/5.
		if (giftRequestEnabled) {
			bool canRequestGift = Model.Gifts.CanRequestGift(Lanes.Content.Parser, giftStatus, CurrentServerTime.Instance.now());
			buttonGiftRequest.gameObject.SetActive(canRequestGift);
			iconGiftRequest.gameObject.SetActive(!canRequestGift);
			labelGiftTimer.gameObject.SetActive(!canRequestGift);
			iconGiftRequest.spriteName = giftStatus.gift_request + "_token2d";
			labelGiftRequest.text = string.Format("{0}/{1}", giftStatus.gift_request_received, giftStatus.gift_request_total);
		} else {
			buttonGiftRequest.gameObject.SetActive(true);
			iconGiftRequest.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Called every frame. While the countdown runs it rewrites the timer label; once the end time
	/// passes it shows the button, hides the timer and stops checking.
	/// </summary>
	void GiftsUpdate() {
		if (giftRequestTimerEnabled) {
			TimeSpan diff = giftRequestEndTime - CurrentServerTime.Instance.now();
			if (diff.TotalSeconds > 0) {
				labelGiftTimer.text = DateTimeTools.countDownDHMS(diff);
			} else {
				buttonGiftRequest.gameObject.SetActive(true);
				labelGiftTimer.gameObject.SetActive(false);
				giftRequestTimerEnabled = false;
			}
		}
	}

	public void OnGiftRequestClick() {
		if (Model.Gifts.CanRequestGift(Lanes.Content.Parser, giftStatus, CurrentServerTime.Instance.now())) {
			panelGiftsRequest.SetActive(true);
		}
	}

	public void OnGiftRequested(string tokenId) {
		// The local model is updated before sending, and GiftsRefresh then recomputes the button,
		// icon and timer from giftStatus.
		Model.Gifts.SetRequestGift(Lanes.Content.Parser, PlayerProfile.Instance.data, giftStatus, tokenId, CurrentServerTime.Instance.now());
		Lanes.ClientSession.instance.Send("GiftsRequest", tokenId);
		panelGiftsRequest.SetActive(false);
		GiftsRefresh();
	}

	/// <summary>
	/// receivedGifts is cleared even when empty, so each received list is shown and claimed at most
	/// once.
	/// </summary>
	public void CheckGiftsReceived() {
		if (receivedGifts != null) {
			if (receivedGifts.gifts.Count > 0) {
				panelGiftsCollect.GetComponent<PanelGiftsReceived>().GiftList = receivedGifts;
				panelGiftsCollect.SetActive(true);
				Lanes.ClientSession.instance.Send("GiftsClaim");
				Lanes.ClientSession.instance.Send("ProfileRequest");
			}
			receivedGifts = null;
		}
	}

	/// <summary>
	/// Shows the confirmation popup.
	/// </summary>
	/// <param name="type">Type.</param>
	void ShowConfirmationPopup(ConfirmationType type)
	{
		// Exactly one label matching the type is made active and the rest are hidden. The popup
		// hides itself after three seconds through HideConfirmationPopup.
		if(type == ConfirmationType.None) {
			panelConfirmation.SetActive(false);
		} else {
			panelConfirmation.SetActive(true);
			labelRequestAccepted.SetActive(type == ConfirmationType.RequestAccepted);
			labelFriendRemoved.SetActive(type == ConfirmationType.FriendRemoved);
			labelFriendBlocked.SetActive(type == ConfirmationType.FriendBlocked);
			labelFriendUnblocked.SetActive(type == ConfirmationType.FriendUnblocked);
			labelGiftSent.SetActive(type == ConfirmationType.GiftSent);
			Invoke("HideConfirmationPopup", 3.0f);	
		}
	}

	void HideConfirmationPopup() {
		ShowConfirmationPopup(ConfirmationType.None);
	}

	public void ShowProcessing(string friendId, bool value = true) {
		FriendSlot slot = findFriendSlot(friendId);
		if (slot) {
			slot.ShowProcessing(value);
		}
	}

	public bool IsFriend(string friendId) {
		FriendSlot slot = findFriendSlot(friendId);
		// True only for a profile shown on the current page in Friend mode, since rows holds only
		// that page.
		return slot && (slot.CurrentMode == FriendSlot.PanelMode.Friend);
	}

	private FriendSlot findFriendSlot(string friendId) {
		if (!string.IsNullOrEmpty(friendId) && rows.ContainsKey(friendId)) {
			return rows[friendId].GetComponent<FriendSlot>();
		}
		return null;
	}

	/// <summary>
	/// Adds rows for the part of one list that falls inside [start, start + resultsPerPage). It
	/// advances offset by the list's full length so the next list continues the numbering.
	/// </summary>
	private void OnUpdateList(FriendsManager.ProfileType type, int start, ref int offset) {
		List<ServiceMessages.PublicProfile> result = null;
		UIGrid grid = null;
		if(type == FriendsManager.ProfileType.Friend) {
			grid = grid_friends.GetComponent<UIGrid>();
			result = FriendsManager.Instance.Friends;
		} else if(type == FriendsManager.ProfileType.Request) {
			grid = grid_request.GetComponent<UIGrid>();
			result = FriendsManager.Instance.Requests;
		} else if(type == FriendsManager.ProfileType.Blocked) {
			grid = grid_blocked.GetComponent<UIGrid>();
			result = FriendsManager.Instance.Blocked;
		} else {
			Debug.LogWarning("PanelFriendsManager.OnUpdateList : unhandled type : "+type);
			return;
		}
		numResults += result.Count;

		// Skip because not in page.
		if((offset + result.Count < start) || (offset > start + this.resultsPerPage)){
			offset += result.Count;

			return;
		}

		// Loop until end of list or end of page.
		foreach(ServiceMessages.PublicProfile profile in result)
		{
			// Skip because not in page.
			if((offset < start) || (offset >= start + this.resultsPerPage)) {
				offset++;
				continue;
			}

			// A profile id already in rows gets no second row, but it is still counted and still
			// advances offset.
			if (findFriendSlot(profile.id) == null) {
				GameObject row = NGUITools.AddChild(grid.gameObject, rowPrefab); 
				
				row.name = profile.id;
				row.GetComponent<UIDragScrollView>().scrollView = this.scrollView;
				
				if (firstGridPage == null) {
					firstGridPage = grid;
				}
				lastGridPage = grid;
				
				FriendSlot friendSlot = row.GetComponent<FriendSlot>();
				friendSlot.InitWithProfile(profile);
				if (FriendsManager.Instance.IsFriendBusy(profile.id)) {
					friendSlot.SetBusy(true);
				}
				if(type == FriendsManager.ProfileType.Friend) {
					friendSlot.EnableMode(FriendSlot.PanelMode.Friend);
				}
				if(type == FriendsManager.ProfileType.Blocked) {
					friendSlot.EnableMode(FriendSlot.PanelMode.Blocked);
				}
				if(type == FriendsManager.ProfileType.Request) {
					friendSlot.EnableMode(FriendSlot.PanelMode.FriendRequest);
				}
				rows.Add(profile.id, friendSlot);
			}

			switch(type) {
			case FriendsManager.ProfileType.Friend: n_friends++; break;
			case FriendsManager.ProfileType.Request: n_requests++; break;
			case FriendsManager.ProfileType.Blocked: n_blocked++; break;
			}
			offset++;
		}

		grid.Reposition();
	}

	private IEnumerator OnPanelUpdated() {
		yield return new WaitForEndOfFrame();
		// The panel is shown only if this page created any rows, and the first grid used is
		// flagged for layout.
		panelFriends.SetActive(rows.Count > 0);

		// Need update positions
		if (firstGridPage != null) {
			firstGridPage.repositionNow = true;
		}
		
		// Check if we have a load more slot
		if((numPages > 1) && (lastGridPage != null)){
			NGUITools.AddChild(lastGridPage.gameObject, slotLoadMore);
			lastGridPage.Reposition();
		}

		string action = rows.Count == 0 ? "show_nofriends" :  "disable_panel";
		Messenger<string>.Broadcast(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, action);
	}

	/// <summary>
	/// Returns true if go button is enabled
	/// </summary>
	public bool PrevPageEnabled {
		get {
			return (curPage > 0);
		}
	}

	/// <summary>
	/// Returns true if go button is enabled
	/// </summary>
	public bool NextPageEnabled {
		get {
			// With numPages 3, NextPage is allowed only from pages 0 and 1.
			return (curPage < numPages-1);
		}
	}
	
	/// <summary>
	/// Called when previous page is clicked
	/// </summary>
	public void PrevPage() {
		if(PrevPageEnabled){
			curPage--;
			RefreshPage();
		}
	}
	
	/// <summary>
	/// Called when next page is clicked
	/// </summary>
	public void NextPage() {
		if(NextPageEnabled){
			curPage++;
			RefreshPage();
		}
	}

	/// <summary>
	/// Raises the message event.
	/// </summary>
	/// <param name="m">M.</param>
	private void OnMessage(ServiceMessages.Message m)
	{
		// Action : Request Friendship
		if(m.Type == "FriendsRequestAnswer") {
			if (m.GetBoolean(0u)) {
			} else {
				Debug.LogWarning("PanelFriendsManager.OnMessage : type="+m.Type+", error=" + m.GetString(1u));
			}
			// The pending friend id is cleared whether the request succeeded or not.
			FriendsController.Instance.RequestFriendId = String.Empty;

		// Action : Accept Friendship
		} else if(m.Type == "FriendsAcceptRequestAnswer" || m.Type == "FriendsBlock") {
			// Accept and block answers apply to the id stored in RequestFriendId, which is cleared
			// here. If that friend has a slot on this page, the FriendsManager lists are edited
			// locally and NotifyRefresh is called; otherwise the whole list is fetched again with
			// ListRefresh.
			string friendid = FriendsController.Instance.RequestFriendId;
			FriendsController.Instance.RequestFriendId = String.Empty;
			if (!string.IsNullOrEmpty(friendid) && findFriendSlot(friendid) != null) {
				FriendSlot slot = findFriendSlot(friendid);
				slot.ShowProcessing(false);	
				if(m.Type == "FriendsAcceptRequestAnswer") {
					ShowConfirmationPopup(ConfirmationType.RequestAccepted);
					FriendsManager.Instance.Requests.Remove(slot.profile);
					FriendsManager.Instance.Friends.Add(slot.profile);
					FriendsManager.Instance.NotifyRefresh();
				} else if(m.Type == "FriendsBlock") {
					if (m.GetBoolean(0u)) {
						// The same block message toggles. A slot in Friend mode becomes blocked
						// and loses its challenged flag; any other slot is unblocked and moved
						// back to friends.
						if (slot.CurrentMode == FriendSlot.PanelMode.Friend) {
							ShowConfirmationPopup(ConfirmationType.FriendBlocked);
							FriendsManager.Instance.Blocked.Add(slot.profile);
							FriendsManager.Instance.Friends.Remove(slot.profile);
							FriendsManager.Instance.SetFriendChallenged(slot.profile.id, false);
						} else {
							ShowConfirmationPopup(ConfirmationType.FriendUnblocked);
							FriendsManager.Instance.Blocked.Remove(slot.profile);
							FriendsManager.Instance.Friends.Add(slot.profile);
						}
						FriendsManager.Instance.NotifyRefresh();
					} else {
						Debug.LogWarning("PanelFriendsManager.OnMessage : type="+m.Type+", error=" + m.GetString(1u));
					}
				}
			} else if (!string.IsNullOrEmpty(friendid)) {
				FriendsManager.Instance.ListRefresh();
			}

		// Action : Remove Friendship
		} else if(m.Type == "FriendsDeclineRequestAnswer" || m.Type == "FriendsUnfriendAnswer")
		{
			// Decline and unfriend follow the same pending-id rule as accept and block.
			string friendid = FriendsController.Instance.RequestFriendId;
			FriendsController.Instance.RequestFriendId = String.Empty;
			if (!string.IsNullOrEmpty(friendid) && findFriendSlot(friendid) != null) {
				FriendSlot slot = findFriendSlot(friendid);
				if(m.Type == "FriendsDeclineRequestAnswer") {
					FriendsManager.Instance.Requests.Remove(slot.profile);
					FriendsManager.Instance.NotifyRefresh();
				} else if(m.Type == "FriendsUnfriendAnswer") {
					ShowConfirmationPopup(ConfirmationType.FriendRemoved);
					FriendsManager.Instance.Friends.Remove(slot.profile);
					FriendsManager.Instance.NotifyRefresh();
				}
			} else if (!string.IsNullOrEmpty(friendid)) {
				FriendsManager.Instance.ListRefresh();
			}
		// Gifts status personal
		} else if(m.Type == "GiftsStatusAnswer") {
			giftStatus = new ServiceMessages.GiftStatus();
			giftStatus.ParseFromMessage(m);
			GiftsRefresh();
		// Gifts status friends
		} else if(m.Type == "GiftsFriendsStatusAnswer") {
			// Count taken before appending, so slots are updated only when this answer added
			// entries.
			int giftStatusFriendsCount = (giftStatusFriends == null) ? 0 : giftStatusFriends.Count;
			var newGifts = new ServiceMessages.GiftStatusList();
			newGifts.ParseFromMessage(m);
			if (giftStatusFriends == null) {
				giftStatusFriends = newGifts.giftStatus;
			} else {
				giftStatusFriends.AddRange(newGifts.giftStatus);
			}
			if (giftStatusFriends.Count > giftStatusFriendsCount) {
				RefreshGiftStatusFriends();
			}
		// Gifts received
		} else if(m.Type == "GiftsListAnswer") {
			receivedGifts = new ServiceMessages.GiftReceivedList();
			receivedGifts.ParseFromMessage(m);
			// When inactive, the list is kept and shown by CheckGiftsReceived from OnEnable.
			if (gameObject.activeInHierarchy) {
				CheckGiftsReceived();
			} else {
				// do nothing, will be checked in OnEnable
			}
		// Send gift request answer
		} else if(m.Type == "GiftsRequestAnswer") {
			if(m.GetBoolean(0u))
				FriendsController.Instance.TrackGiftRequested(giftStatus);
		// Send gift answer
		} else if(m.Type == "GiftsSendAnswer") {
			// Field 0 is success, field 1 the friend's user id and field 2 an int handed to the
			// slot. The popup appears on success even if that friend is not on this page.
			FriendSlot slot = findFriendSlot(m.GetString(1u));
			if (slot != null) {
				slot.OnGiftSendResponse(Lanes.Content.Parser, m.GetBoolean(0u), m.GetInt(2u));
			}
			if(m.GetBoolean(0u))
				ShowConfirmationPopup(ConfirmationType.GiftSent);
		// Send gift notification
		} else if(m.Type == "GiftsReceived") {
			if (gameObject.activeInHierarchy) {
				Lanes.ClientSession.instance.Send("GiftsStatus");
			}
		// See friend gift status request
		} else if(m.Type == "GiftsUserRequest") {
			if (gameObject.activeInHierarchy) {
				string userId = m.GetString(0u);
				Lanes.ClientSession.instance.Send("GiftsUserStatus", userId);
			}
		// See friend gift status
		} else if(m.Type == "GiftsUserStatusAnswer") {
			// Local status for one friend; it does not replace the panel's own giftStatus field.
			var giftStatus = new ServiceMessages.GiftStatus();
			giftStatus.ParseFromMessage(m);
			FriendSlot slot = findFriendSlot(giftStatus.user_id);
			if (slot) {
				slot.SetGiftStatus(giftStatus);
			}
		} else {
			// Unhandled types return here, skipping the log and the UpdateLabels call that follow
			// every handled message.
			return;
		}

		Debug.Log("PanelFriendsManager.OnMessage : m.Type="+m.Type);
		UpdateLabels();
	}

	private void UpdateLabels() {
		// The page count rounds up and never drops below one. For example, 13 results at 5 per
		// page give 12/5+1 = 3, and 0 results give -1/5+1 = 1 because integer division truncates
		// toward zero.
		numPages = (((numResults - 1) / resultsPerPage) + 1);
		blocked_label.SetActive(!(n_blocked == 0));
		friends_label.SetActive(!(n_friends == 0));
		request_label.SetActive(!(n_requests == 0));
		table.repositionNow = true;
	}
}
