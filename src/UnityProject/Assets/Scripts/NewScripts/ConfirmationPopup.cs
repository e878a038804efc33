/*
 * Asks the player to confirm a clan action and relays the answer over Messenger on the same event
 * the popup was opened with. A caller sets profile, clan, clanInfo and sendValue, then calls show,
 * which picks the localized title and text. Accept broadcasts a payload chosen by the event type;
 * cancel broadcasts false only when sendValue is set.
 */
using System.Dynamic;
using InGame.Utils;
using ServiceMessages;
using UnityEngine;

public class ConfirmationPopup : MonoBehaviour {

	public UILabel text;
	public UILabel title;
	MessengerEventsEnum confirmationEvent{get; set;}
	public PublicProfile profile{get; set;}
	public Clan clan{get; set;}
	public ClanInfo clanInfo{get; set;}
	public bool sendValue{get; set;}

	/// <summary>
	/// Reads profile for CLAN_KICK and clan for CLAN_LEAVE, so those must be set before this call;
	/// any other event type leaves the labels as they were.
	/// </summary>
	public void show(MessengerEventsEnum type){
		confirmationEvent = type;

		switch (type) {
			case MessengerEventsEnum.CLAN_JOIN:
				title.text = LocUtils.Localize ("TID_WAIT_A_MOMENT");
				text.text = LocUtils.Localize ("TID_CLAN_CONFIRM_JOIN_CONFLICT");
				break;
			case MessengerEventsEnum.CLAN_JOIN_REQUEST:
				title.text = LocUtils.Localize ("TID_WAIT_A_MOMENT");
				text.text = LocUtils.Localize ("TID_CLAN_CONFIRM_REQUEST_CONFLICT");
				break;
			case MessengerEventsEnum.CLAN_ACCEPT_INVITATION:
			case MessengerEventsEnum.INBOX_CONFIRM_INVITE:
				title.text = LocUtils.Localize ("TID_WAIT_A_MOMENT");
				text.text = LocUtils.Localize ("TID_CLAN_CONFIRM_JOIN_CONFLICT");
				break;
			case MessengerEventsEnum.CLAN_KICK:
				title.text = LocUtils.Localize ("TID_WAIT_A_MOMENT");
				text.text = LocUtils.Localize ("TID_CLAN_CONFIRM_KICK", profile.username);
				break;
			case MessengerEventsEnum.CLAN_LEAVE:
				title.text = LocUtils.Localize ("TID_WAIT_A_MOMENT");
				// For an admin, a member count of exactly 1 means the admin is alone, so the
				// delete text is shown; any other count shows the leader text.
				if (Model.Clans.isAdmin (PlayerProfile.Instance.data.pub.id, clan.admin)) {
					text.text = clan.members.Count != 1 ? LocUtils.Localize ("TID_CLAN_LEAVE_LEADER_DESC") : LocUtils.Localize ("TID_CLAN_LEAVE_DELETE_DESC");
				} else {
					text.text = LocUtils.Localize ("TID_CLAN_LEAVE_MEMBER_DESC");
				}
				break;
			default:
				break;
		}

	}

	public void ClickCancel(){
		gameObject.SetActive (false);
		// Only listeners registered with a bool payload on this event hear the refusal.
		if (sendValue) {
			Messenger<bool>.Broadcast (confirmationEvent, false);
		}
	}

	public void ClickAccept(){

		// The payload type has to match what listeners of each event registered: clan id for join
		// and join request, profile id for kick, the Clan for accepting an invitation, sendValue
		// for inbox invites, and no payload for the rest, CLAN_LEAVE included.
		switch (confirmationEvent) {
			case MessengerEventsEnum.CLAN_JOIN:
			case MessengerEventsEnum.CLAN_JOIN_REQUEST:
				Messenger<string>.Broadcast(confirmationEvent, clanInfo.id);
				break;
			case MessengerEventsEnum.CLAN_KICK:
				Messenger<string>.Broadcast(confirmationEvent, profile.id);
				break;
			case MessengerEventsEnum.CLAN_ACCEPT_INVITATION:
				Messenger<Clan>.Broadcast(confirmationEvent, clan);
				break;
            case MessengerEventsEnum.INBOX_CONFIRM_INVITE:
				Messenger<bool>.Broadcast(confirmationEvent, sendValue);
				break;

			default:
				Messenger.Broadcast(confirmationEvent);
				break;
		}

		gameObject.SetActive (false);
	}
}
