/*
 * Switches the clan screen between a no-clan panel and a clan panel, based on the player's public
 * profile and whether ClanManager has loaded the clan. It re-checks on info-update, join, create
 * and leave events. It also routes create, edit, member-profile and invite-list broadcasts to
 * DynamicPanelsController or the invite panel. Listeners are added in OnEnable and removed with
 * the same handlers in OnDisable, so the panel reacts only while active, and clan notifications
 * stay hidden for that span.
 */
using UnityEngine;
using ServiceMessages;



public class PanelClanManager : MonoBehaviour 
{
	public GameObject panelNoClan;
	public GameObject panelClan;
    public GameObject panelInviteFriendsToClan;
    public ChatNotification clanNotifications;

	void OnEnable()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_CREATE_NAME, createClan);
		Messenger.AddListener(MessengerEventsEnum.CLAN_EDIT_INFO, editClan);
        Messenger.AddListener(MessengerEventsEnum.CLAN_INFO_UPDATED, init);
        Messenger.AddListener(MessengerEventsEnum.CLAN_YOU_LEFT, init);
		Messenger.AddListener(MessengerEventsEnum.CLAN_JOINED, init);
        Messenger.AddListener(MessengerEventsEnum.CLAN_CREATED, init);
        Messenger<PublicProfile>.AddListener(MessengerEventsEnum.CLAN_MEMBER_SHOW_PROFILE, showClanMemberProfile);
        Messenger.AddListener(MessengerEventsEnum.SHOW_LIST_TO_INVITE_CLAN, showFriendsInviteClan);

        // All three panels start hidden; init then shows at most one of the first two.
        panelNoClan.SetActive(false);
        panelClan.SetActive(false);
        panelInviteFriendsToClan.SetActive(false);

        init();
        // Notifications are hidden while this panel is active and shown again in OnDisable.
        if (clanNotifications) {
            clanNotifications.Hidden = true;
        }
	}

	void OnDisable()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_CREATE_NAME, createClan);
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_EDIT_INFO, editClan);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_INFO_UPDATED, init);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_YOU_LEFT, init);
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_JOINED, init);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_CREATED, init);
        Messenger<PublicProfile>.RemoveListener(MessengerEventsEnum.CLAN_MEMBER_SHOW_PROFILE, showClanMemberProfile);
        Messenger.RemoveListener(MessengerEventsEnum.SHOW_LIST_TO_INVITE_CLAN, showFriendsInviteClan);
        if (clanNotifications) {
            clanNotifications.Hidden = false;
        }
	}

	void init()
	{
		Debug.Log("PanelClanManager init: has clan? "+Model.Clans.hasClan(PlayerProfile.Instance.data.pub)+"  and is clan loaded ? "+ClanManager.Instance.clan_loaded);
		// There are three cases: a clan that has loaded shows the clan panel, and no clan shows
		// the no-clan panel. A clan that has not loaded yet leaves both panels as they were until
		// a later event calls init again.
		if(Model.Clans.hasClan(PlayerProfile.Instance.data.pub) && ClanManager.Instance.clan_loaded)
		{
			panelNoClan.SetActive(false);
			panelClan.SetActive(true);
		}
		else if(!Model.Clans.hasClan(PlayerProfile.Instance.data.pub))
		{
			panelClan.SetActive(false);
			panelNoClan.SetActive(true);
		}
	}

	void createClan(string clan_name)
	{
        DynamicPanelsController.Instance.showClanCreate(clan_name);
	}

	void editClan()
	{
        DynamicPanelsController.Instance.showClanEdit(ClanManager.Instance.clan);
	}

	void showClanMemberProfile(PublicProfile profile)
	{
        DynamicPanelsController.Instance.showPlayerProfile(profile);
	}

    void showFriendsInviteClan()
    {
        // Opens the invite panel only with at least one friend, then rebuilds its list.
        if (FriendsManager.Instance.Friends.Count > 0)
        {
            panelInviteFriendsToClan.SetActive(true);
            panelInviteFriendsToClan.GetComponent<PanelInviteFriendsToClan>().init();
        }
    }

	public void searchClan()
	{
        DynamicPanelsController.Instance.showClanSearch();
	}
}
