/*
 * One row of a clan list showing the banner, name, flag, member count and points. A join button
 * appears for open clans and a request button for private ones, each only when the clan has room
 * and is not the player's. Clicking either shows a confirmation popup when the player already has
 * a clan; otherwise it broadcasts and tracks the action directly. Clicking the row itself loads
 * the clan's profile.
 */
using UnityEngine;
using ServiceMessages;

public class SlotClan : MonoBehaviour
{
	public ClanBanner clanBanner;
    public UILabel clanName;
    public CountryFlag clanFlag;
	public UILabel members;
    public UIButton join;
    public UIButton request;
    public UILabel trophies;
	
	ClanInfo clanInfo;

	public void init(ClanInfo clanInfo)
	{
		this.clanInfo = clanInfo; 
		clanBanner.init(clanInfo.banner);
        clanName.text = clanInfo.name;
        clanFlag.init(clanInfo.countryflag, false, CountryFlag.textPos.Down);
		// Formatted as current over max, for example "12/30".
		members.text = clanInfo.currentCapacity.ToString() + "/" + clanInfo.maxCapacity.ToString();
        trophies.text = clanInfo.points.ToString();

        // True when the clan has free space; at 30/30 both buttons stay hidden.
        bool isMember = clanInfo.currentCapacity < clanInfo.maxCapacity;
        bool isMyClan = Model.Clans.isMyClan(clanInfo.id, PlayerProfile.Instance.data.pub);
        join.gameObject.SetActive(clanInfo.access == Model.Clans.Access.OPEN && isMember == true && isMyClan == false);
        request.gameObject.SetActive(clanInfo.access == Model.Clans.Access.PRIVATE && isMember == true && isMyClan == false);
        // The request button is disabled while ClanManager reports recent join-request activity
        // for this clan id.
        request.isEnabled = !ClanManager.Instance.recentActiviy("joinrequest" + clanInfo.id);

	}

    #region BUTTONS MANAGEMENT

    public void clickJoin()
    {
		if (ClanManager.Instance.clan != null)
        {
            DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_JOIN, claninfo:clanInfo);
		}
        else
        {
			// Disables the button before broadcasting so repeated clicks do not send more joins.
			join.isEnabled = false;
			Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_JOIN, clanInfo.id);
            // Tracks capacity plus one, the member count after the join.
            TrackingClient.trackClans("clan_join", clanInfo.id, clanInfo.access, clanInfo.currentCapacity + 1, clanInfo.maxCapacity);
        }
    }

    public void clickRequest()
    {
        // The same recent-activity check guards the click, so a disabled button state is matched
        // here too.
        if (!ClanManager.Instance.recentActiviy("joinrequest" + clanInfo.id))
        {
            if (ClanManager.Instance.clan != null)
            {
                DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_JOIN_REQUEST, claninfo: clanInfo);
            }
            else
            {
                request.isEnabled = false;
                Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_JOIN_REQUEST, clanInfo.id);
                TrackingClient.trackClans("clan_join_request", clanInfo.id, clanInfo.access, clanInfo.currentCapacity + 1, clanInfo.maxCapacity);
            }
        }
    }
    #endregion

	void OnClick()
	{
		Messenger<string>.Broadcast(MessengerEventsEnum.LOAD_FRIENDS_CLAN, clanInfo.id);
		Debug.Log ("showing clan profile...");
	}

}
