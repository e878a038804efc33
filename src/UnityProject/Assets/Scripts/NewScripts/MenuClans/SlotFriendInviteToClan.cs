/*
 * Fills one friend row of the clan invite list and broadcasts a clan invite for that profile when
 * its button is used.
 */
using UnityEngine;
using ServiceMessages;

public class SlotFriendInviteToClan : MonoBehaviour {

	public UIButton buttonInvite;

	/// <summary>
	/// Indexed by the status enum: 0 online, 1 offline, 2 busy.
	/// </summary>
	public GameObject[] status_icon;

	private enum status {
		Online,
		Offline,
		Busy,
	}
	

	private string profileID;
	
	public void init(PublicProfile profile){
		profileID = profile.id;

		// Starts disabled while ClanManager reports recent activity under the invite key for this
		// profile.
		buttonInvite.isEnabled = !ClanManager.Instance.recentActiviy("invite" + profileID);

		GetComponent<FillProfileFields> ().UpdateProfile (profile);

		// Online and offline are exact opposites, with the player's own profile always counted
		// online; busy is set on its own and can show beside either.
		status_icon [(int)status.Online].SetActive (FriendsManager.Instance.IsFriendOnline (profile.id) || PlayerProfile.Instance.data.pub.id == profile.id);
		status_icon [(int)status.Offline].SetActive (!FriendsManager.Instance.IsFriendOnline (profile.id) && PlayerProfile.Instance.data.pub.id != profile.id);
		status_icon [(int)status.Busy].SetActive (FriendsManager.Instance.IsFriendBusy (profile.id));
	}

	public void Invite(){
		buttonInvite.isEnabled = false;

		Debug.Log ("Inviting an user profileID " + profileID);
		Messenger<string>.Broadcast (MessengerEventsEnum.CLAN_INVITE, profileID);
	}
}
