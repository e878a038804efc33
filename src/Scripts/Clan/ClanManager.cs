/*
 * Menu events each send one lobby request, but lobby replies are only heard after ProfileLoaded
 * has run once, either from PROFILE_LOADED or from Start when the profile was already there.
 * ProfileLoaded subscribes, asks for the player's clan and requests the inbox. Replies then keep
 * clan and the profile's clan entry in step: a clan update replaces the profile entry and then
 * reloads or clears the clan, a clan answer is stored when it is the player's, and a refused join
 * hides the loading screen.
 */
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;
using Lanes;

/// <summary>
/// Holds the player's clan as the lobby sends it and turns the clan menus' events into the lobby's clan requests.
/// </summary>
public class ClanManager : MonoBehaviour {

	public static ClanManager Instance { get; private set; }

	public Clan clan;

	/// <summary>
	/// True once the player's clan has arrived, and false again after it is cleared.
	/// </summary>
	public bool clan_loaded;

	/// <summary>
	/// Keys are only ever added here, so recentActiviy stays true for the rest of this component's
	/// life.
	/// </summary>
	private HashSet<string> activity = new HashSet<string>();
	/// <summary>
	/// Stops a second subscription when both Start and PROFILE_LOADED call ProfileLoaded.
	/// </summary>
	private bool isInitialized;

	void Awake() {
		Instance = this;
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_JOIN, Join);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_JOIN_REQUEST, JoinRequest);
		Messenger.AddListener(MessengerEventsEnum.CLAN_LEAVE, Leave);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_INVITE, Invite);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_PROMOTE, Promote);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_DEMOTE, Demote);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_KICK, Kick);
		Messenger<PublicProfile>.AddListener(MessengerEventsEnum.CLAN_ACCEPT_REQUEST, AcceptRequest);
		Messenger<Clan>.AddListener(MessengerEventsEnum.CLAN_ACCEPT_INVITATION, AcceptInvitation);
	}

	void Start() {
		if (PlayerProfile.Instance != null && PlayerProfile.Instance.data != null)
			ProfileLoaded();
	}

	void OnDestroy() {
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_JOIN, Join);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_JOIN_REQUEST, JoinRequest);
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_LEAVE, Leave);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_INVITE, Invite);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_PROMOTE, Promote);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_DEMOTE, Demote);
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_KICK, Kick);
		Messenger<PublicProfile>.RemoveListener(MessengerEventsEnum.CLAN_ACCEPT_REQUEST, AcceptRequest);
		Messenger<Clan>.RemoveListener(MessengerEventsEnum.CLAN_ACCEPT_INVITATION, AcceptInvitation);
		if (isInitialized && ClientSession.instance != null)
			ClientSession.instance.OnMessage -= OnMessage;
		// Only clears Instance while it still points here, so a newer manager isn't unset.
		if (Instance == this)
			Instance = null;
	}

	void ProfileLoaded() {
		// With no session yet, isInitialized stays false, so a later PROFILE_LOADED can retry.
		if (isInitialized || ClientSession.instance == null)
			return;
		isInitialized = true;
		ClientSession.instance.OnMessage += OnMessage;
		LoadPlayerClan();
		ClientSession.instance.Send(Model.Clans.INBOX);
	}

	/// <summary>
	/// True once a join request or an invitation for this key ("joinrequest"+clan id, "invite"+player id) was sent.
	/// </summary>
	public bool recentActiviy(string key) {
		return activity.Contains(key);
	}

	public bool playerHasInvitation(Clan clan) {
		// An invitation from this clan is an INBOX_INVITE message whose sender's clan id matches
		// clan.info.id.
		return InboxManager.Instance != null && InboxManager.Instance.Messages.Exists(m => m.msg == Model.Clans.INBOX_INVITE
			&& m.sender != null && m.sender.clan != null && m.sender.clan.id == clan.info.id);
	}

	public bool isPlayerRequestingJoining(PublicProfile profile) {
		return InboxManager.Instance != null && InboxManager.Instance.Messages.Exists(m => m.msg == Model.Clans.INBOX_REQUEST
			&& m.sender != null && m.sender.id == profile.id);
	}

	void LoadPlayerClan() {
		PlayerClan playerClan = PlayerProfile.Instance.data.pub.clan;
		if (playerClan != null)
			ClientSession.instance.Send(Model.Clans.LOAD_CLAN, playerClan.id);
	}

	void Join(string clanId) {
		ClientSession.instance.Send(Model.Clans.JOIN, clanId);
	}

	void JoinRequest(string clanId) {
		// Recorded before sending; for example, clan id "c7" gives the key "joinrequestc7".
		activity.Add("joinrequest" + clanId);
		ClientSession.instance.Send(Model.Clans.JOIN_REQUEST, clanId);
	}

	void Leave() {
		ClientSession.instance.Send(Model.Clans.LEAVE);
	}

	void Invite(string playerId) {
		activity.Add("invite" + playerId);
		ClientSession.instance.Send(Model.Clans.INVITE, playerId);
	}

	void Promote(string playerId) {
		ClientSession.instance.Send(Model.Clans.PROMOTE_PLAYER, playerId);
	}

	void Demote(string playerId) {
		ClientSession.instance.Send(Model.Clans.DEMOTE_PLAYER, playerId);
	}

	void Kick(string playerId) {
		ClientSession.instance.Send(Model.Clans.KICK, playerId);
	}

	void AcceptRequest(PublicProfile profile) {
		ClientSession.instance.Send(Model.Clans.JOIN_REQUEST_ACCEPTED, profile.id);
	}

	void AcceptInvitation(Clan invitingClan) {
		// Accepting an invitation sends the same JOIN request as Join, with the inviting clan's
		// id.
		ClientSession.instance.Send(Model.Clans.JOIN, invitingClan.info.id);
	}

	static void HideLoading() {
		if (DynamicPanelsController.Instance != null)
			DynamicPanelsController.Instance.hideLoading();
	}

	private void OnMessage(Message m) {
		switch (m.Type) {
		case Model.Clans.UPDATE_PLAYER_CLAN_INFO:
			PlayerClan playerClan = null;
			// Slot 0 says whether the player has a clan; the clan's fields start at slot 1.
			if (m.GetBoolean(0)) {
				uint offset = 1;
				playerClan = new PlayerClan();
				playerClan.ParseFromMessage(m, ref offset);
			}
			PlayerProfile.Instance.data.pub.clan = playerClan;
			if (playerClan == null) {
				// Leaving broadcasts CLAN_YOU_LEFT only when a clan was actually held.
				bool hadClan = clan != null;
				clan = null;
				clan_loaded = false;
				if (hadClan)
					Messenger.Broadcast(MessengerEventsEnum.CLAN_YOU_LEFT);
			} else {
				// The full clan is fetched again and arrives as LOAD_CLAN_ANSWER.
				LoadPlayerClan();
			}
			break;
		case Model.Clans.LOAD_CLAN_ANSWER:
			Clan loaded = new Clan();
			loaded.ParseFromMessage(m);
			if (Model.Clans.isMyClan(loaded.info.id, PlayerProfile.Instance.data.pub)) {
				// A reload of the same clan only broadcasts CLAN_DATA_LOADED; a new or different
				// id also counts as joining.
				bool joined = clan == null || clan.info.id != loaded.info.id;
				clan = loaded;
				clan_loaded = true;
				Messenger.Broadcast(MessengerEventsEnum.CLAN_DATA_LOADED);
				if (joined) {
					Messenger.Broadcast(MessengerEventsEnum.CLAN_JOINED);
					HideLoading();
				}
			}
			break;
		case Model.Clans.JOIN_ANSWER:
			// Slot 0 is the success flag and slot 1 the result code logged on refusal.
			if (!m.GetBoolean(0)) {
				Debug.LogWarning("ClanManager: join refused, " + (Model.Clans.MessageResult)m.GetInt(1));
				HideLoading();
			}
			break;
		}
	}
}
