/*
 * Shared clan rules. It defines string names for clan requests and inbox message types, enums for
 * results, roles, visibility and update flags, and static helpers over Clan, PublicProfile and
 * PlayerProfileData. A role (Credentials) is derived from a clan's admin, co_admins and elders
 * fields by getUserCredentials or CredentialsOf. The CredentialsUtils extensions then turn that
 * role into permissions. promote and demote move an id between those lists one step at a time.
 * FindSpammed groups inbox messages by a spam key and picks out those that arrive too soon after
 * an earlier kept one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;

namespace Model {
public class Clans {
	public const string JOIN                   = "ClanJoin";
	public const string JOIN_ANSWER            = "ClanJoinAnswer";
	public const string JOIN_REQUEST           = "ClanJoinRequest";
	public const string JOIN_REQUEST_ACCEPTED  = "ClanJoinRequestAccepted";
	public const string JOIN_REQUEST_LIST      = "ClanJoinRequestList";
	public const string LEAVE                  = "ClanLeave";
	public const string KICK                   = "ClanKick";
	public const string KICKED				   = "ClanKicked";
	public const string LOAD_CLAN              = "ClanLoad";
	public const string LOAD_PLAYER_CLAN       = "ClanLoadPlayer";
	public const string LOAD_CLAN_ANSWER       = "ClanLoadAnswer";
	public const string SEARCH_CLAN            = "ClanSearch";
	public const string SUGGEST_CLAN           = "ClanSuggest";
	public const string UPDATE_INFO			   = "ClanUpdateInfo";
	public const string PROMOTE_PLAYER         = "ClanPromotePlayer";
	public const string DEMOTE_PLAYER          = "ClanDemotePlayer";
	public const string INVITE                 = "ClanInvite";
	public const string INBOX                  = "ClanInbox";
	public const string INBOX_READ             = "ClanInboxRead";
	public const string CHAT_READ              = "ClanChatRead";
	public const string INBOX_ANSWER           = "ClanInboxAnswer";
	public const string INBOX_MESSAGE_ANSWER   = "ClanInboxMessageAnswer";
	public const string CREATE_CLAN            = "ClanCreate";
	public const string TERMINATE			   = "ClanTerminate";
	public const string UPDATE_PLAYER_CLAN_INFO= "ClanUpdatePlayerInfo";
	public const string FRIEND_CLAN_CHANGED    = "ClanFriendClanChanged";
	public const string CHAT_LOG               = "ClanGetChatLog";
	public const string CHAT_SPEAK             = "ClanChatSpeak";
	public const string NEW_CHAT_MESSAGE       = "ClanChatNew";
	public const string NEW_INBOX_MESSAGE      = "ClanInboxNew";
	public const string DELETE_INBOX_MESSAGES  = "ClanInboxDelete";

	// Inbox message types
	public const string INBOX_REQUEST          = "Request";
	public const string INBOX_INVITE           = "Invite";
	public const string INBOX_GEMS             = "Gems";
	public const string INBOX_SPOILS           = "Spoils";
	public const string INBOX_CLAN_CREATED     = "ClanCreated";
	public const string INBOX_CLAN_BANNER_UPDATE   = "ClanBanner";
	public const string INBOX_CLAN_DESCRIPTION_UPDATE = "ClanDescription";
	public const string INBOX_CLAN_VISIBILITY_UPDATE = "ClanVisibility";
	public const string INBOX_MEMBER_CREDENTIALS = "MemberCredentials";
	public const string INBOX_MEMBER_JOINED    = "MemberJoined";
	public const string INBOX_MEMBER_LEFT      = "MemberLeft";
	public const string INBOX_MEMBER_KICKED      = "MemberKicked";
	public const string INBOX_PLAYER_KICKED    = "PlayerKicked";
	public const string INBOX_PLAYER_LEFT      = "PlayerLeft";
	public const string INBOX_CLAN_TERMINATED  = "ClanTerminated";
	public const string INBOX_CLAN_PLAYER_TERMINATED = "ClanPlayerTerminated";
	public const string INBOX_DEV_GEMS         = "DevGems";
	public const string INBOX_DEV_TEXT         = "DevText";
	
	public const int    BANNER_MAX_FRAMES      = 3;
	public const int    BANNER_MAX_ICONS       = 7;
	public const int	BANNER_MAX_BG          = 13;

	/// <summary>
	/// Code to send when no banner was defined.
	/// </summary>
	public const string NO_BANNER              = "0-0-0";
	
	/// <summary>
	/// Each member has an explicit number, so reordering the members doesn't change their values.
	/// </summary>
	public enum MessageResult {
		Success = 0,
		InternalError = 1,
		ClanFull = 2,
		ClanNotFound = 3,
		InvalidRequest = 4,
		AlreadyInAClan = 5,
		BadCredentials = 6,
	}
	
	/// <summary>
	/// The numbers don't follow the rank order used by promote (member, elder, co-admin, admin), so
	/// compare roles by name, never with &lt; or &gt;.
	/// </summary>
	public enum Credentials {
		NOT_MEMBER = 0,
		CO_ADMIN = 1,
		MEMBER = 2,
		ADMIN = 3,
		ELDER = 4,
	}
	
	/// <summary>
	/// OPEN has the same value 0 as PUBLIC, so ToString on that value may give either name, and a
	/// switch can't have a case for both.
	/// </summary>
	public enum Access {
		PUBLIC = 0,
		PRIVATE = 1,
		HIDDEN = 2,
		OPEN = PUBLIC
	}
   
	/// <summary>
	/// Bit flags meant to be combined. For example, Name | Description = 1 + 4 = 5, and each part
	/// can be tested with &amp;.
	/// </summary>
	[Flags]
	public enum UpdateInfo {
		Nothing     = 0,
		Name        = 1 << 0,
		Banner      = 1 << 1,
		Description = 1 << 2,
		Visibility  = 1 << 3,
		Flag        = 1 << 4,
	}

	// Types of clan chat messages
	public enum ChatMessageType {
		PlainText = 0
	}

	/// <summary>
	/// Only the member names leave this class, through ToString in InboxToDBMsg, so renaming a
	/// member changes the returned code.
	/// </summary>
	enum ServiceRoomMessageCodes {
		JOIN_REQUEST,
		INFO,
		CREDENTIALS,
		VISIBILITY,
		INVITE,
		GEMS,
		PLAYER_INFO,
		DEV_GEMS,
		DEV_TEXT,
		SPOILS
	}

	/// <summary>
	/// Names become grouping keys in SpammableMessageCode. NotSpammable is the one key shared by
	/// every type without its own key.
	/// </summary>
	internal enum SpammableMessage {
		NotSpammable,
		Visibility,
		Description,
		Banner,
		Credentials,
		UserAddedOrLeft,
		JoinRequest,
		Invitation
	}		

	// Converts an inbox message into a payload type
	public static string InboxToDBMsg( string inboxMsg ) {
		// Several inbox types map to INFO or PLAYER_INFO, so the mapping can't be reversed. For
		// example, INBOX_MEMBER_JOINED gives "INFO". Unknown types, and null, match no case and
		// are returned unchanged.
		switch( inboxMsg ) {
		case INBOX_REQUEST:					return ServiceRoomMessageCodes.JOIN_REQUEST.ToString();
		case INBOX_INVITE:					return ServiceRoomMessageCodes.INVITE.ToString();
		case INBOX_GEMS:					return ServiceRoomMessageCodes.GEMS.ToString();
		case INBOX_CLAN_CREATED:			return ServiceRoomMessageCodes.INFO.ToString();
        case INBOX_CLAN_BANNER_UPDATE:		return ServiceRoomMessageCodes.INFO.ToString();
		case INBOX_CLAN_DESCRIPTION_UPDATE:	return ServiceRoomMessageCodes.INFO.ToString();
		case INBOX_CLAN_TERMINATED:			return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
        case INBOX_CLAN_VISIBILITY_UPDATE:	return ServiceRoomMessageCodes.INFO.ToString();
        case INBOX_MEMBER_CREDENTIALS: 		return ServiceRoomMessageCodes.CREDENTIALS.ToString();
        case INBOX_MEMBER_JOINED: 			return ServiceRoomMessageCodes.INFO.ToString();
        case INBOX_MEMBER_LEFT: 			return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
        case INBOX_MEMBER_KICKED: 			return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
        case INBOX_PLAYER_KICKED: 			return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
        case INBOX_PLAYER_LEFT: 			return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
        case INBOX_CLAN_PLAYER_TERMINATED: 	return ServiceRoomMessageCodes.PLAYER_INFO.ToString();
        case INBOX_DEV_GEMS: 				return ServiceRoomMessageCodes.DEV_GEMS.ToString();
        case INBOX_DEV_TEXT: 				return ServiceRoomMessageCodes.DEV_TEXT.ToString();
		case INBOX_SPOILS:			return ServiceRoomMessageCodes.SPOILS.ToString();	
		}
		return inboxMsg;
	}

	/// <summary>
	/// The role comes from the clan entry on the player's public profile, not from a Clan's role
	/// lists. No clan means false. admin and admin.pub must be non-null.
	/// </summary>
	public static bool CanManage(PlayerProfileData admin) {
		if (admin.pub.clan != null && admin.pub.clan.credentials.CanManage()) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// For a PUBLIC clanType any player with a clan passes, plain members included. A player
	/// without a clan gets false whatever the type.
	/// </summary>
	public static bool CanSendInvites(PlayerProfileData admin, Access clanType) {
		if (admin.pub.clan != null && admin.pub.clan.credentials.CanSendInvites(clanType)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ordinal, case-sensitive comparison; two nulls count as equal.
	/// </summary>
	public static bool isAdmin(string admin, string clan_admin) {
		return admin == clan_admin;
	}
	
	public static bool hasClan(PublicProfile player) {
		if (player.clan == null) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Matches by id in clan.members. player is dereferenced only while members are scanned, so a
	/// null player passes when the list is empty.
	/// </summary>
	public static bool isClanMate(Clan clan, PublicProfile player) {
		if (clan == null) {
			return false;
		}
		PublicProfile p = clan.members.Find(u => u.id == player.id);
		return p != null;
	}
	
	/// <summary>
	/// Same test as isClanMate: true when player is in this clan's member list.
	/// </summary>
	public static bool isInAnotherClan(Clan clan, PublicProfile player) {
		return isClanMate(clan, player);
	}

	public static bool isMyClan(string clan_id, PublicProfile player) {
		if (player.clan == null) {
			return false;
		}
		return player.clan.id == clan_id;
	}
	
	/// <summary>
	/// Strict &lt;. With maxCapacity 50, 49 members give true and 50 give false.
	/// </summary>
	public static bool hasCapacity(Clan clan) {
		return clan.members.Count < clan.info.maxCapacity;
	}

	/// <summary>
	/// Updates the player clan information.
	/// 
	/// This is used when client admin has changed clan information.
	/// </summary>
	/// <param name="player">Player data</param>
	/// <param name="info">Info.</param>
	public static void updatePlayerClanInfo(PlayerProfileData player, ClanInfo info) {
		// Only name and banner are copied; other fields of info are ignored. player.pub.clan must
		// already be non-null.
		player.pub.clan.name = info.name;
		player.pub.clan.banner = info.banner;
	}

	public static void Validate(PlayerProfileData player) {
		if (player.pub.clan == null) {
		}
	}

	// Get a locale Term
	public static string Role( Credentials role ) {
		// MEMBER and NOT_MEMBER both fall through to the member term.
		switch( role ) {
		case Credentials.ADMIN:		return "TID_GEN_LEADER";
		case Credentials.CO_ADMIN:	return "TID_GEN_COLEADER";
		case Credentials.ELDER:		return "TID_GEN_ELDER";
		}
		return "TID_GEN_MEMBER";
	}

	// Get a locale Term
	public static string Visibility( Access access ) {
		// Returns a localization key. PUBLIC and its alias OPEN share the final return.
		switch( access ) {
		case Access.HIDDEN :	return "TID_GEN_HIDEN";
		case Access.PRIVATE :	return "TID_GEN_PRIVATE";
		}
		return "TID_GEN_PUBLIC";
	}
	
	// Returns the credential level of a player
	public static Credentials getUserCredentials(Clan clan, PublicProfile member) {
		if (clan.admin == member.id) {
			return Credentials.ADMIN;
		}
		if (clan.co_admins.Contains(member.id)) {
			return Credentials.CO_ADMIN;
		}
		if (clan.elders.Contains(member.id)) {
			return Credentials.ELDER;
		}
		return Credentials.MEMBER;
	}

	/// <summary>
	/// Calculates the score of a clan
	/// </summary>
	/// <returns>Score</returns>
	public static int getClanScore(Clan clan) {
		// Sum of Profile.getPlayerScore over members, so an empty clan scores 0. The total is an
		// int, so in an unchecked context a sum past int.MaxValue wraps negative.
		int score = 0;
		foreach (PublicProfile u in clan.members) {
			score += Profile.getPlayerScore(u);
		}
		return score;
	}
	
	/// <summary>
	/// One step per call: member becomes elder, and elder becomes co-admin. It returns false for
	/// the admin or a co-admin. Rebuilding through a HashSet keeps each id once but may reorder the
	/// list. members is not checked, so a non-member id is added to elders.
	/// </summary>
	public static bool promote(Clan clan, PublicProfile profile) {
		if (clan.admin == profile.id) {
			return false;
		}
		if (clan.co_admins.Contains(profile.id)) {
			return false;
		}
		if (clan.elders.Contains(profile.id)) {
			clan.elders.Remove(profile.id);
			HashSet<string> hashSet = new HashSet<string>(clan.co_admins);
			hashSet.Add(profile.id);
			clan.co_admins = hashSet.ToList();
			return true;
		}
		HashSet<string> hashSet2 = new HashSet<string>(clan.elders);
		hashSet2.Add(profile.id);
		clan.elders = hashSet2.ToList();
		return true;
	}
	
	/// <summary>
	/// Reverse of promote: a co-admin moves to elders, and an elder is removed from elders and
	/// becomes a plain member. It returns false for the admin or an id in no role list.
	/// </summary>
	public static bool demote(Clan clan, PublicProfile profile) {
		if (clan.admin == profile.id) {
			return false;
		}
		if (clan.co_admins.Contains(profile.id)) {
			clan.co_admins.Remove(profile.id);
			HashSet<string> hashSet = new HashSet<string>(clan.elders);
			hashSet.Add(profile.id);
			clan.elders = hashSet.ToList();
			return true;
		}
		if (clan.elders.Contains(profile.id)) {
			clan.elders.Remove(profile.id);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same priority as getUserCredentials, but returns NOT_MEMBER when userId is not in members,
	/// so outsiders can be told apart. The admin check runs first, so an admin missing from members
	/// still gets ADMIN.
	/// </summary>
	public static Credentials CredentialsOf(Clan clan, string userId) {
		return clan.admin == userId ? Credentials.ADMIN :
			   	clan.co_admins.Contains(userId) ? Credentials.CO_ADMIN :
				clan.elders.Contains(userId) ? Credentials.ELDER :
				clan.members.Any(u => u.id == userId) ? Credentials.MEMBER : Credentials.NOT_MEMBER;
	}

	/// <summary>
	/// ExtendedClanInfo has no member list, so any id outside the role lists, an outsider included,
	/// comes back as MEMBER.
	/// </summary>
	public static Credentials CredentialsOf(ExtendedClanInfo clan, string userId) {
		if (clan.admin == userId) {
			return Credentials.ADMIN;
		}
		if (clan.co_admins.Contains(userId)) {
			return Credentials.CO_ADMIN;
		}
		if (clan.elders.Contains(userId)) {
			return Credentials.ELDER;
		}
		return Credentials.MEMBER;
	}

	public static IEnumerable<ClanInboxMessage> FindSpammed(IEnumerable<ClanInboxMessage> msgs, double timeMargin) {
		// Returns the redundant messages, not the ones to keep. Sorting newest first before
		// GroupBy matters because GroupBy keeps source order inside each group. A missing sender
		// uses the key text "<null>". All types without their own key share the NotSpammable
		// group, so they are thinned against each other as well.
		return msgs.OrderByDescending(o => o.timestamp)
				   .GroupBy(m => SpammableMessageCode(m.msg, m.sender != null ? m.sender.id : "<null>"))
				   .SelectMany(g => FindSpammed(timeMargin, g));
	}

	static string SpammableMessageCode(string msgType, string userId) {
		// A join and a leave by the same user share one key, for example "UserAddedOrLeft:42", so
		// they count as repeats of each other. Visibility, description and banner updates are
		// keyed by type alone, whoever sent them.
		switch (msgType) {
		case INBOX_MEMBER_LEFT:
		case INBOX_MEMBER_JOINED:
			return SpammableMessage.UserAddedOrLeft + ":" + userId;
		case INBOX_CLAN_VISIBILITY_UPDATE:
			return SpammableMessage.Visibility.ToString();
		case INBOX_CLAN_DESCRIPTION_UPDATE:
			return SpammableMessage.Description.ToString();
		case INBOX_CLAN_BANNER_UPDATE:
			return SpammableMessage.Banner.ToString();
		case INBOX_MEMBER_CREDENTIALS:
			return SpammableMessage.Credentials + ":" + userId;
		case INBOX_REQUEST:
			return SpammableMessage.JoinRequest + ":" + userId;
		case INBOX_INVITE:
			return SpammableMessage.Invitation + ":" + userId;
		}
		return SpammableMessage.NotSpammable.ToString();
	}

	static IEnumerable<ClanInboxMessage> FindSpammed(double timeMargin,
	                                                 IGrouping<string, ClanInboxMessage> g) {
		// Walks a newest-first group with an anchor. A message less than timeMargin older than the
		// anchor is yielded; any other message becomes the new anchor. With margin 60 and
		// timestamps 1000, 980, 930, 900: 980 is yielded (gap 20), 930 becomes the anchor (gap
		// 70), and 900 is yielded (gap 30). The result is lazy, so this runs only when the result
		// is enumerated.
		ClanInboxMessage last = null;
		foreach (var msg in g) {
			if (last != null && last.timestamp - msg.timestamp < timeMargin) {
				yield return msg;
			} else {
				last = msg;
			}
		}
	}
}

/// <summary>
/// Maps a role to permissions. ADMIN and CO_ADMIN can manage and accept requests, only ADMIN can
/// edit the clan, and ELDER can also invite in clans that aren't public.
/// </summary>
public static class CredentialsUtils {
	public static bool CanManage(this Clans.Credentials credentials) {
		switch (credentials) {
		case Clans.Credentials.ADMIN:
		case Clans.Credentials.CO_ADMIN:
			return true;
		}
		return false;
	}

	public static bool CanEditClan(this Clans.Credentials credentials) {
		switch (credentials) {
		case Clans.Credentials.ADMIN:
			return true;
		}
		return false;
	}

	public static bool CanAcceptRequest(this Clans.Credentials credentials) {
		return CanManage(credentials);
	}

	public static bool CanSendInvites(this Clans.Credentials credentials,
	                                  Clans.Access clanType = Clans.Access.HIDDEN) {
		// The default clanType HIDDEN means a call without a type uses the stricter rule. For
		// PUBLIC every role passes, NOT_MEMBER included.
		if (clanType == Clans.Access.PUBLIC) {
			return true;
		}
		switch (credentials) {
		case Clans.Credentials.ADMIN:
		case Clans.Credentials.CO_ADMIN:
		case Clans.Credentials.ELDER:
			return true;
		}
		return false;
	}
}
}
