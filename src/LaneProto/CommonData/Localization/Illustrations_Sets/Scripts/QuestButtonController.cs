/*
 * Drives one quest button's visuals. The Selected property swaps between the idle and selected
 * containers. Every frame, the notification markers are recomputed from the player profile, the
 * quest content and the current server time. The profile is fetched in OnEnable, so Update depends
 * on OnEnable having run first.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;
using Model;

public class QuestButtonController : MonoBehaviour
{
	[Tooltip ("Mission number")]
	public int id;

    [Tooltip ("idle color of the button")]
    public GameObject idle;

    [Tooltip ("Activated before the quest is locked")]
    public GameObject container_selected;

    [Tooltip("Activated when the quest can be claimed")]
    public GameObject claimable_notification;

    [Tooltip("Activated when there's a new quest available")]
    public GameObject new_notification;

    [Tooltip("Activated when you can skip the mission")]
    public GameObject skippable_notification;

    [Tooltip("Activated when mission is completed")]
    public GameObject completed_notification;

	PlayerProfileData playerProfileData;

	private bool selected;
	internal bool Selected
	{
		get { return selected; }
		set {
			// Setting the property refreshes the containers at once; writing the field directly
			// does not.
			selected = value;
			UpdateButtonState();
		}
	}

	private void OnEnable () {
        playerProfileData = PlayerProfile.Instance.data;
    }

	private void UpdateButtonState () {
        idle.SetActive (!selected);
        container_selected.SetActive(selected);
	}

	private void Update()
    {
        // Each check is given the quest id along with the profile and content, and all except the
        // claim check also take the server time.
        bool a_claimable = Model.Quests.CanClaim(playerProfileData, Content.Parser, id);
        bool a_new = Model.Quests.CanGetNext(playerProfileData, Content.Parser, id, CurrentServerTime.Instance.now());
        bool a_skip = Model.Quests.CanPass(playerProfileData, Content.Parser, id, CurrentServerTime.Instance.now());
        bool a_complete = Model.Quests.Completed(playerProfileData, Content.Parser, id, CurrentServerTime.Instance.now());

        claimable_notification.SetActive ( a_claimable);
        new_notification.SetActive (  a_new);
        // The claimable marker takes precedence, so the skip marker never shows alongside it.
        skippable_notification.SetActive ( a_skip && !a_claimable);
        completed_notification.SetActive ( a_complete);
    }
	
	internal void Setup(PlayerProfileData profileData, System.DateTime now, bool newReady)
    {
    }
    
	internal void SetNewLabel (bool b) 
	{
	}
}
