/*
 * Acts as the friends screen's hub: slots and profile panels call its static Instance to send
 * friend actions to the server through ClientSession, open profiles and record tracking events.
 * OnEnable resets the screen to the friends tab and caches the PanelFriendsManager of
 * panelFriends. IsFriend, the friend actions and SetGiftRequest all go through that cached
 * manager, so they need OnEnable to have run first. Each friend action also stores its target id
 * in RequestFriendId.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;
using Model;
using InGame;


public class FriendsController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several instances exist, the last one woken wins.
    /// </summary>
    public static FriendsController Instance { get; private set; }

    public GameObject panelFriends;
    public GameObject panelClan;
    public GameObject panelSearch;
    public UIToggle friendsBtn;
    public UIToggle searchBtn;
	public GameObject panelHelp;

    private PanelFriendsManager friendsManager;

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Every enable starts on the friends tab, with the clan and search panels hidden and the help
    /// panel visible.
    /// </summary>
    void OnEnable()
    {
        panelClan.SetActive(false);
        panelSearch.SetActive(false);
        panelFriends.SetActive(true);

        friendsBtn.Set(true);
        searchBtn.Set(false);

        panelHelp.SetActive(true);
        friendsManager = panelFriends.GetComponent<PanelFriendsManager>();
        // Added on each enable and removed in OnDisable, so clan member profiles open only while
        // this screen is enabled.
        Messenger<PublicProfile>.AddListener(MessengerEventsEnum.CLAN_MEMBER_SHOW_PROFILE, ShowProfileClanMember);
    }

    void OnDisable()
    {
        Messenger<PublicProfile>.RemoveListener(MessengerEventsEnum.CLAN_MEMBER_SHOW_PROFILE, ShowProfileClanMember);
    }

    /// <summary>
    /// Id of the last friend action sent; each action below overwrites it before sending.
    /// </summary>
    public string RequestFriendId { get; set; }

    public bool IsFriend(string friendId)
    {
        return friendsManager.IsFriend(friendId);
    }

    public void RequestFriend(string friendId)
    {
        RequestFriendId = friendId;
        // Only sends the request; callers such as FriendSlot show their own processing overlay.
        ClientSession.instance.Send("FriendsRequest", friendId);
    }

    public void AcceptRequest(string friendId)
    {
        RequestFriendId = friendId;
        // Accept, decline, unfriend and block also mark that friend's row as processing through
        // PanelFriendsManager.
        ClientSession.instance.Send("FriendsAcceptRequest", friendId);
        friendsManager.ShowProcessing(friendId, true);
    }

    public void DeclineRequest(string friendId)
    {
        RequestFriendId = friendId;
        ClientSession.instance.Send("FriendsDeclineRequest", friendId);
        friendsManager.ShowProcessing(friendId, true);
    }

    public void Unfriend(string friendId)
    {
        RequestFriendId = friendId;
        ClientSession.instance.Send("FriendsUnfriend", friendId);
        friendsManager.ShowProcessing(friendId, true);
    }

    public void SetBlocked(string friendId, bool blocked)
    {
        RequestFriendId = friendId;
        // The same FriendsBlock message both blocks and unblocks, chosen by the boolean.
        ClientSession.instance.Send("FriendsBlock", friendId, blocked);
        friendsManager.ShowProcessing(friendId, true);
    }

    public void ShowProfileClanMember(PublicProfile profile)
    {
        DynamicPanelsController.Instance.showPlayerProfile(profile);
    }
    
    public void ShowProfile(PublicProfile profile, bool isFriend = true)
    {
        DynamicPanelsController.Instance.showPlayerProfile(profile);
    }

    public void SetGiftRequest(string tokenId)
    {
        friendsManager.GetComponent<PanelFriendsManager>().OnGiftRequested(tokenId);
    }

    public void ShowProcessing(string friendId)
    {
        friendsManager.ShowProcessing(friendId, true);
    }

    public void ChallengeNotification(string friendId)
    {
        // Forwards to ChallengeClient with no tracking and no UI change.
        ChallengeClient.Instance.ChallengeNotification(friendId);
    }

	#region Tracking
	
	public void TrackSearchFriend (string query, string source) {
		// Tracking.Parameters takes names and values as alternating entries of one flat array,
		// here the query and its source.
		TrackingClient.trackCustomEvent ("search_friend", Tracking.Parameters (new string[] {"search_query", query, "source_id", source}));
	}

    /// <summary>
    /// Static, unlike the other tracking methods, so FriendSlot calls it on the class. Both levels
    /// are computed against the same content parser.
    /// </summary>
    public static void TrackRequestFriend(PublicProfile friendProfile, string source)
    {
        var profile = PlayerProfile.Instance;
        TrackingClient.trackCustomEvent("request_friend", Tracking.Parameters(new string[] {
            "friend_id", friendProfile.id,
            "user_level", profile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "friend_level", friendProfile.GetLevel(Lanes.Content.Parser).ToString(),
            "search_source", source
        }));
    }

    public void TrackAcceptFriend(PublicProfile friendProfile)
    {
        var profile = PlayerProfile.Instance;
        TrackingClient.trackCustomEvent("accept_friend", Tracking.Parameters(new string[] { 
            "friend_id", friendProfile.id, 
            "user_level", profile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "friend_level", friendProfile.GetLevel(Lanes.Content.Parser).ToString()
        }));
    }

    public void TrackRejectFriend(PublicProfile friendProfile)
    {
        var profile = PlayerProfile.Instance;
        TrackingClient.trackCustomEvent("reject_friend", Tracking.Parameters(new string[] { 
            "friend_id", friendProfile.id,
            "user_level", profile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "friend_level", friendProfile.GetLevel(Lanes.Content.Parser).ToString()
        }));
    }

    public void TrackUnfriend(PublicProfile profile)
    {
        var playerProfile = PlayerProfile.Instance;
        TrackingClient.trackCustomEvent("unfriend", Tracking.Parameters(new string[] { 
            "friend_id", profile.id,
            "user_level", playerProfile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "friend_level", profile.GetLevel(Lanes.Content.Parser).ToString()
        }));
    }

    public void TrackBlock(PublicProfile profile)
    {
        var playerProfile = PlayerProfile.Instance;
        TrackingClient.trackCustomEvent("block_player", Tracking.Parameters(new string[] { 
            "friend_id", profile.id,
            "user_level", playerProfile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "friend_level", profile.GetLevel(Lanes.Content.Parser).ToString()
        }));
    }

    public void TrackChallengeFriend(PublicProfile profile, bool isOnline)
    {
        var playerProfile = PlayerProfile.Instance;
        // is_online is sent as bool.TrueString or bool.FalseString. The profile panel passes false
        // for the notification path and true for a direct challenge.
        TrackingClient.trackCustomEvent("challenge_friend", Tracking.Parameters(new string[] { 
            "friend_id", profile.id,
            "user_level", playerProfile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "friend_level", profile.GetLevel(Lanes.Content.Parser).ToString(),
            "user_elo", playerProfile.data.pub.elo.ToString(),
            "friend_elo", profile.elo.ToString(),
            "is_online", isOnline ? bool.TrueString : bool.FalseString
        }));
    }

    public void TrackGiftRequested(GiftStatus status)
    {
        var profile = PlayerProfile.Instance;
        // quantity_asked reports the request's total, not what has already been received.
        TrackingClient.trackCustomEvent("gift_requested", Tracking.Parameters(new string[] 
        {
            "user_level", profile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "item_id", status.gift_request,
            "quantity_asked", status.gift_request_total.ToString()
        }));
    }

    public void TrackGiftSent(PublicProfile profile, GiftStatus status, int quantity)
    {
        var playerProfile = PlayerProfile.Instance;
        // quantity_received is read from status at call time. FriendSlot calls this after adding
        // the newly received tokens, so it is the updated total.
        TrackingClient.trackCustomEvent("gift_sent", Tracking.Parameters(new string[] {
            "friend_id", profile.id,
            "user_level", playerProfile.data.GetLevel(Lanes.Content.Parser).ToString(),
            "friend_level", profile.GetLevel(Lanes.Content.Parser).ToString(),
            "item_id", status.gift_request,
            "quantity_sent", quantity.ToString(),
            "quantity_received", status.gift_request_received.ToString()
        }));
    }

    #endregion
}
