/*
 * Shows another clan's profile: a header slot and member slots built by init, with the loading
 * indicator shown from enable until init runs. While enabled, it hides the content and shows
 * loading when a join is broadcast. It rebuilds from ClanManager's clan once the join completes
 * and deactivates itself when the player leaves a clan.
 */
using UnityEngine;
using ServiceMessages;

public class PanelFriendClan : MonoBehaviour
{

	public GameObject clanHeader;
    public GameObject slotClanHeader;
    public GameObject slotClanMemeber;
    public UIGrid gridMembers;

    void OnEnable()
    {
        // Clears old members and hides the header so earlier data is not visible while waiting for
        // init.
        NGUITools.DestroyChildren(gridMembers.transform);
        clanHeader.SetActive(false);
        DynamicPanelsController.Instance.showLoading();
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_JOIN, joiningClan);
		Messenger.AddListener(MessengerEventsEnum.CLAN_JOINED, refresh);
        Messenger.AddListener(MessengerEventsEnum.CLAN_YOU_LEFT, closeThis);
    }

	void OnDisable()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_JOIN, joiningClan);
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_JOINED, refresh);
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_YOU_LEFT, closeThis);
    }

	void closeThis()
	{
		this.gameObject.SetActive(false);
	}

    public void init(ServiceMessages.Clan clan)
    {
        NGUITools.DestroyChildren(gridMembers.transform);
        // The header is rebuilt from a fresh slot each call, so repeated init calls do not stack
        // headers.
        NGUITools.DestroyChildren(clanHeader.transform);
        DynamicPanelsController.Instance.hideLoading();
        clanHeader.SetActive(true);

        GameObject headerInfoClan = NGUITools.AddChild(clanHeader.gameObject, slotClanHeader);
        headerInfoClan.GetComponent<SlotHeaderClanInfo>().init(clan);
        
        foreach (PublicProfile p in clan.members)
        {
            GameObject obj = NGUITools.AddChild(gridMembers.gameObject, slotClanMemeber);
            obj.GetComponent<SlotClanMember>().init(p, Model.Clans.getUserCredentials(clan, p));
        }
        gridMembers.repositionNow = true;
		// Broadcast after the content is built.
		Messenger.Broadcast(MessengerEventsEnum.CLAN_SET_DEPTH);
	}


    //Temps of Loading
	void joiningClan(string clanid)
	{
		clanHeader.gameObject.SetActive(false);
		gridMembers.gameObject.SetActive(false);
		DynamicPanelsController.Instance.showLoading();
	}

    // Load data again
	void refresh()
	{
		// After joining, this shows ClanManager's clan rather than the clan passed to an earlier
		// init; with no clan loaded, nothing changes and loading stays visible.
		if (ClanManager.Instance.clan != null)
        {
            init(ClanManager.Instance.clan);
            clanHeader.gameObject.SetActive(true);
            gridMembers.gameObject.SetActive(true);
			DynamicPanelsController.Instance.hideLoading();
		}
	}

}
