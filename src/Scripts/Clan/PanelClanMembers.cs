/*
 * Rebuilds the member grid from a clan: one SlotClanMember per member, named by player id and
 * given that member's credentials in the clan, plus an invite slot at the end.
 */
using UnityEngine;
using ServiceMessages;
using Model; 

public class PanelClanMembers : MonoBehaviour
{
	public UIGrid grid;
	public UIScrollView scroll;
	public GameObject slotClanMember;
    public GameObject slotInviteFriends;

	public void init(Clan clan){

		NGUITools.DestroyChildren(grid.transform);

		foreach (PublicProfile p in clan.members) {
			GameObject child = NGUITools.AddChild(grid.gameObject, slotClanMember);
			child.name = p.id;
			child.GetComponent<SlotClanMember>().init(p, Model.Clans.getUserCredentials(clan, p));
		}
        // The invite slot appears only when the clan has room and the player may invite. For
        // example, 29 of 30 members shows it and 30 of 30 does not. Permission is checked against
        // the access of ClanManager's clan rather than the passed clan.
        if (clan.members.Count < clan.info.maxCapacity && Model.Clans.CanSendInvites(PlayerProfile.Instance.data, ClanManager.Instance.clan.info.access))
        {
            NGUITools.AddChild(grid.gameObject, slotInviteFriends);
        }
		grid.repositionNow = true;
	}
}
