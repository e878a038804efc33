/*
 * Fills the clan header with name, banner, member count, flag, score and access icon, and shows
 * only the action buttons that fit the player's relation to the clan. While enabled it redraws
 * from ClanManager's current clan on every CLAN_DATA_LOADED or CLAN_INFO_UPDATED broadcast. Join,
 * join request and accept invitation act directly when the player has no clan and otherwise open a
 * ConfirmationPopup, whose accept broadcasts the same event.
 */
using InGame.Utils;
using ServiceMessages;
using UnityEngine;

public class SlotHeaderClanInfo : MonoBehaviour {

	public UILabel clan_name;
	public UILabel members;
	public ClanBanner clan_banner;
	public CountryFlag clan_flag;
	public UILabel clan_score;
	private Model.Clans.Access currentTypeOfClan;
	/// <summary>
	/// One object per access value, indexed by the integer value of Model.Clans.Access.
	/// </summary>
	public GameObject[] typeOfClan;
	public UIButton edit;
	public UIButton leave;
	public UIButton join;
	public UIButton joinRequest;
	public UIButton acceptInvitation;

	[Lanes.Comment("These GameObjects can be NONE (null)")]
	public UIButton info;

	private Clan clan;

	#region actions
	void OnEnable(){
		Messenger.AddListener (MessengerEventsEnum.CLAN_DATA_LOADED, dataLoaded);
        Messenger.AddListener(MessengerEventsEnum.CLAN_INFO_UPDATED, dataLoaded);
	}
	void OnDisable(){
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_DATA_LOADED, dataLoaded);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_INFO_UPDATED, dataLoaded);
	}
	private void dataLoaded(){
        init(ClanManager.Instance.clan);
	}
	#endregion

	public void init(Clan clan){

        // A null clan leaves everything from the previous init in place.
        if (clan == null)
        {
            return;
        }

		this.clan = clan;

		clan_name.text = clan.info.name;
		clan_banner.init (clan.info.banner);
		// Shown as current over maximum, e.g. 12/50.
		members.text = clan.members.Count + "/" + clan.info.maxCapacity;
		clan_flag.init (clan.info.countryflag, true, CountryFlag.textPos.Side);

		currentTypeOfClan = clan.info.access;

		activateTypeOfClan (currentTypeOfClan);
		clan_score.text = Model.Clans.getClanScore (clan).ToString ();

		bool is_myClan = Model.Clans.isMyClan (clan.info.id, PlayerProfile.Instance.data.pub);
		bool is_admin = Model.Clans.isAdmin (PlayerProfile.Instance.data.pub.id, clan.admin);
		// Example: a PUBLIC clan with room that the player is neither in nor invited to shows
		// join; a clan that is neither hidden nor public, in the same case, shows join request
		// instead. An invitation hides both and shows accept when there is room.
		bool can_join = clan.info.access != Model.Clans.Access.HIDDEN && Model.Clans.hasCapacity(clan);
		bool is_public = clan.info.access == Model.Clans.Access.PUBLIC;
		bool is_invited = ClanManager.Instance.playerHasInvitation(clan);
		bool showJoin = can_join && !is_myClan && is_public && !is_invited;
		bool showJoinRequest = can_join && !is_myClan && !is_public  && !is_invited;

		edit.gameObject.SetActive (is_admin);
		leave.gameObject.SetActive (is_myClan);
		leave.isEnabled = is_myClan;
		acceptInvitation.gameObject.SetActive (is_invited && Model.Clans.hasCapacity(clan));
		acceptInvitation.isEnabled = is_invited && Model.Clans.hasCapacity(clan);
		join.gameObject.SetActive (showJoin);
		join.isEnabled = showJoin;
		joinRequest.gameObject.SetActive (showJoinRequest);
		// The join request button stays visible but disabled while ClanManager reports recent
		// activity under the joinrequest key for this clan.
		joinRequest.isEnabled = showJoinRequest && !ClanManager.Instance.recentActiviy("joinrequest" + clan.info.id);
	}

	void activateTypeOfClan(Model.Clans.Access type){
		for (int i = 0; i < typeOfClan.Length; i++) {
			// Exactly one object is active when the access value is within the array's range;
			// otherwise all are hidden.
			typeOfClan [i].SetActive ((int)type == i);
		}
	}

	public void Edit(){
		Messenger.Broadcast (MessengerEventsEnum.CLAN_EDIT_INFO);
	}
	public void Leave(){
        DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_LEAVE, null, clan);
    }

	public void Join(){
		// Being in a clan already routes through the confirmation popup with clanInfo, and
		// ConfirmationPopup.ClickAccept then broadcasts its id on CLAN_JOIN.
		if (ClanManager.Instance.clan != null) {
			DynamicPanelsController.Instance.showConfirmationPopup (MessengerEventsEnum.CLAN_JOIN, null, null, this.clan.info);
			return;
		}
		join.isEnabled = false;
		Messenger<string>.Broadcast (MessengerEventsEnum.CLAN_JOIN, this.clan.info.id);
	}

	public void JoinRequest(){
		// Repeats the recent-activity check from init so a request is not sent again while that
		// activity is recorded.
		if (!ClanManager.Instance.recentActiviy("joinrequest" + clan.info.id)) {
			if (ClanManager.Instance.clan != null) {
				DynamicPanelsController.Instance.showConfirmationPopup (MessengerEventsEnum.CLAN_JOIN_REQUEST, null, null, this.clan.info);
				return;
			}
			joinRequest.isEnabled = false;
			Messenger<string>.Broadcast (MessengerEventsEnum.CLAN_JOIN_REQUEST, this.clan.info.id);
		}
	}

	public void AcceptInvitation(){
		if (ClanManager.Instance.clan != null) {
			DynamicPanelsController.Instance.showConfirmationPopup (MessengerEventsEnum.CLAN_ACCEPT_INVITATION, null, this.clan);
			return;
		}

		acceptInvitation.isEnabled = false;
		acceptInvitation.gameObject.SetActive (false);
		Messenger<Clan>.Broadcast (MessengerEventsEnum.CLAN_ACCEPT_INVITATION, this.clan);
	}

	public void showExpandedInfo(){
		// DynamicPanelsController, while enabled, listens for this event and opens its clan info
		// panel.
		Messenger<Clan>.Broadcast (MessengerEventsEnum.CLAN_SHOW_INFO, clan);
	}
}
