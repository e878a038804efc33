/*
 * Shows one clan member row: name, level, avatar, flag, rank, localized role, online icons and
 * score, highlighted when the row is the local player. While enabled, it listens for promote and
 * demote broadcasts. When one names this row's player, it re-reads the role from ClanManager's
 * clan at the end of the frame. Clicking any row except the player's own broadcasts a request to
 * show that profile.
 */
using Model;
using ServiceMessages;
using System.Collections;
using System.Linq;
using UnityEngine;

public class SlotClanMember : UnityEngine.MonoBehaviour
{
    public UILabel playerName;
    public UILabel xp;
    public UISprite flag;
    public GameObject playerAvatar;
    public RankVisual rank;
    public UILabel clan_role;
    public GameObject highlight;
	public UILabel trophies_value;
    public GameObject[] status_icon;
    PublicProfile profile;

    bool isMe;

    /// <summary>
    /// Values serve as indices into status_icon, so the inspector array must follow this order.
    /// </summary>
    enum status
    {
        Online,Offline,Busy
    }

    void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_PROMOTE, changeCredentials);
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_DEMOTE, changeCredentials);
    }

    void OnEnable()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_PROMOTE, changeCredentials);
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_DEMOTE, changeCredentials);
    }

    public void init(PublicProfile profile, Clans.Credentials credentials = Clans.Credentials.MEMBER)
    {
        isMe = PlayerProfile.Instance.data.pub.id == profile.id;
        highlight.SetActive(isMe);
        this.profile = profile;
        playerName.text = profile.username;

        xp.text = Model.Profile.GetLevel(profile, Lanes.Content.Parser).ToString();
        AvatarManager.Instance.Show(playerAvatar, profile.avatar, AvatarManager.Type.sprite);


        // Rewrites the value in the profile object itself to the key used for the CountryFlags
        // lookup.
        if (profile.flag == "noflag")
            profile.flag = "NO_FLAG";

        flag.spriteName = Lanes.Content.CountryFlags[profile.flag].id.ToLower();
        rank.init(profile.rank,false, 1200, false);

        clan_role.text = InGame.Utils.LocUtils.Localize (Clans.Role (credentials));

        // The local player's row shows the online icon whatever is_online says; the offline icon
        // follows is_online alone.
        status_icon[(int)status.Online].SetActive(profile.is_online || isMe);
        status_icon[(int)status.Offline].SetActive(!profile.is_online);

        // The icons' shared parent is shown only when this profile is a clanmate in the player's
        // loaded clan, and false when no clan is loaded.
        bool ingame = ClanManager.Instance.clan != null ? Clans.isClanMate(ClanManager.Instance.clan, profile) : false;
        status_icon[(int)status.Online].transform.parent.gameObject.SetActive(ingame);

		trophies_value.text = Profile.getPlayerScore(profile).ToString();
    }

    void OnClick()
    {
        if (!isMe)
            Messenger<PublicProfile>.Broadcast(MessengerEventsEnum.CLAN_MEMBER_SHOW_PROFILE, profile);
    }

    void changeCredentials(string player)
    {
        // Broadcasts carry a player id, and only the row for that id updates.
        if (player == profile.id)
        {
            StartCoroutine(changeCredentials());

        }
    }

    IEnumerator changeCredentials()
    {
        // Reads the new credentials from ClanManager's clan at the end of the frame rather than
        // inside the broadcast handler.
        yield return new WaitForEndOfFrame();

        var new_credentials = Clans.getUserCredentials(ClanManager.Instance.clan, profile);
        clan_role.text = InGame.Utils.LocUtils.Localize( Clans.Role (new_credentials));
    }
}
