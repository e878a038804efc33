/*
 * Awake starts with empty lists; ProfileLoaded then runs once, subscribes to the lobby and asks
 * for the list. A list answer replaces the three lists and the busy set, marks FriendsLoaded and
 * broadcasts FRIENDS_REFRESH, while refresh and new-request notices just ask again. An
 * online-status message updates one friend and the busy set, then raises OnlineChanged. The
 * challenged set changes only through SetFriendChallenged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;
using Lanes;

/// <summary>
/// Holds the player's friends, friend requests and blocked players as the lobby sends them, and who of them is busy
/// or was challenged while away.
/// </summary>
public class FriendsManager : MonoBehaviour {

	public enum ProfileType {
		Friend,
		Request,
		Blocked,
	}

	public static FriendsManager Instance { get; private set; }

	public bool FriendsLoaded { get; private set; }

	public List<PublicProfile> Friends { get; private set; }

	public List<PublicProfile> Requests { get; private set; }

	public List<PublicProfile> Blocked { get; private set; }

	public event Action OnlineChanged;

	/// <summary>
	/// Ids come from list answers and status messages, and may belong to players outside Friends.
	/// </summary>
	private HashSet<string> busy = new HashSet<string>();
	private HashSet<string> challenged = new HashSet<string>();
	private bool isInitialized;

	public int FriendsOnline {
		get { return Friends.FindAll(p => p.is_online).Count; }
	}

	void Awake() {
		Instance = this;
		Friends = new List<PublicProfile>();
		Requests = new List<PublicProfile>();
		Blocked = new List<PublicProfile>();
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
	}

	void Start() {
		if (PlayerProfile.Instance != null && PlayerProfile.Instance.data != null)
			ProfileLoaded();
	}

	void OnDestroy() {
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		if (isInitialized && ClientSession.instance != null)
			ClientSession.instance.OnMessage -= OnMessage;
	}

	void ProfileLoaded() {
		// With no session yet the call is skipped, and a later PROFILE_LOADED can retry.
		if (isInitialized || ClientSession.instance == null)
			return;
		isInitialized = true;
		ClientSession.instance.OnMessage += OnMessage;
		ListRefresh();
	}

	public void ListRefresh() {
		ClientSession.instance.Send("FriendsList");
	}

	public void NotifyRefresh() {
		Messenger.Broadcast(MessengerEventsEnum.FRIENDS_REFRESH);
	}

	public void SetBusy() {
		ClientSession.instance.Send("FriendsSetBusy", true);
	}

	public void SetAvailable() {
		ClientSession.instance.Send("FriendsSetBusy", false);
	}

	public bool IsFriend(string id) {
		return Friends.Exists(p => p.id == id);
	}

	public bool IsBlocked(string id) {
		return Blocked.Exists(p => p.id == id);
	}

	public bool IsFriendOnline(string id) {
		PublicProfile profile = Friends.Find(p => p.id == id);
		return profile != null && profile.is_online;
	}

	public bool IsFriendBusy(string id) {
		return busy.Contains(id);
	}

	public bool IsFriendChallenged(string id) {
		return challenged.Contains(id);
	}

	public void SetFriendChallenged(string id, bool value) {
		if (value)
			challenged.Add(id);
		else
			challenged.Remove(id);
	}

	private void OnMessage(Message m) {
		switch (m.Type) {
		case "FriendsListAnswer":
			uint offset = 0;
			// The answer holds three profile lists back to back, then a busy count and that many
			// ids, all read through one advancing offset. The lists are replaced rather than
			// refilled, so a list a caller kept stops updating.
			Friends = ParseList(m, ref offset);
			Requests = ParseList(m, ref offset);
			Blocked = ParseList(m, ref offset);
			// Cleared first so that ids no longer sent drop out.
			busy.Clear();
			int numBusy = m.GetInt(offset++);
			for (int i = 0; i < numBusy; i++)
				busy.Add(m.GetString(offset++));
			FriendsLoaded = true;
			NotifyRefresh();
			break;
		case "FriendsRefresh":
		case "FriendsRequestReceived":
			ListRefresh();
			break;
		case "FriendsOnlineStatus":
			string id = m.GetString(0);
			PublicProfile profile = Friends.Find(p => p.id == id);
			if (profile != null)
				profile.is_online = m.Count() > 1 ? m.GetBoolean(1) : true;
			// Slot 2 is the busy flag; when it is absent or false the id leaves the busy set,
			// whether or not it is a friend.
			if (m.Count() > 2 && m.GetBoolean(2))
				busy.Add(id);
			else
				busy.Remove(id);
			if (OnlineChanged != null)
				OnlineChanged();
			break;
		}
	}

	private static List<PublicProfile> ParseList(Message m, ref uint offset) {
		PublicProfileList list = new PublicProfileList();
		list.ParseFromMessage(m, ref offset);
		return list.profiles;
	}
}
