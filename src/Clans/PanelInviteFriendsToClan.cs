/*
 * Rebuilds a grid of invite slots, one for each friend who is not a clanmate in the player's
 * current clan. It then repositions the grid and shows the no-friends text when the grid ends up
 * with no children.
 */
using UnityEngine;
using ServiceMessages;

public class PanelInviteFriendsToClan : MonoBehaviour
{
    public UIGrid grid;
    public GameObject slotInvite;
    public GameObject text_noFriends;

    public void init()
    {
        NGUITools.DestroyChildren(grid.transform);
        foreach (PublicProfile p in FriendsManager.Instance.Friends)
        {

            // Friends already in the player's clan get no slot.
            if (Model.Clans.isClanMate(ClanManager.Instance.clan, p))
            {
                continue;
            }

            GameObject child = NGUITools.AddChild(grid.gameObject, slotInvite);
            child.GetComponent<SlotFriendInviteToClan>().init(p);
        }
        grid.repositionNow = true;
        if (text_noFriends != null)
        {
            // Checked after filtering, so the text also shows when every friend was skipped as a
            // clanmate.
            text_noFriends.SetActive(grid.GetChildList().Count == 0);
        }
    }


}
