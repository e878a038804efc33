/*
 * Handles the invite-friends slot. With at least one friend and permission to invite, a click
 * broadcasts a request to open the invite list. With no friends, it plays and shows a tooltip
 * instead.
 */
using UnityEngine;
using ServiceMessages;

public class SlotClanMemberInviteToClan : MonoBehaviour
{
    public GameObject tooltip_invite_friends;


    void OnEnable()
    {
        // The tooltip starts hidden each time the slot is enabled.
        tooltip_invite_friends.SetActive(false);
    }
    public void OnClick()
    {
        // With friends but no invite permission, neither branch runs and the click does nothing.
        if (Model.Clans.CanSendInvites(PlayerProfile.Instance.data, ClanManager.Instance.clan.info.access) && FriendsManager.Instance.Friends.Count > 0)
        {
            Messenger.Broadcast(MessengerEventsEnum.SHOW_LIST_TO_INVITE_CLAN);
        }
        else if (FriendsManager.Instance.Friends.Count == 0)
        {
            PlayTweens.ResetAndPlay(tooltip_invite_friends, 90);
            tooltip_invite_friends.SetActive(true);
        }
    }
}
