using System.Collections;
using ServiceMessages;
using InGame.Utils;
using Lanes;
using UnityEngine;


public class ButtonMissionsController : MonoBehaviour {
    public UILabel notification;
    public float reloadTime = 1f;

    void OnEnable()
    {
        notification.gameObject.SetActive (false);      
        StartCoroutine (nextUpdate ());
    }

    void UpdateQuestButtonState()
    {
        // Falls back to 3 quest slots while Globals is not loaded yet.
        int numQuests = Content.Globals != null ? Content.Globals.GetInt("NUM_QUESTS") : 3;

        bool needsToGenerateNewQuest = false; //quest missing in the server
        bool needsToClaim = false; //quest gotten but not claimed

        // Every slot is checked. A claimable quest decides the text, and either flag shows the
        // badge.
        for (int i = 0; i < numQuests; i++)
        {
            if (Model.Quests.CanClaim (PlayerProfile.Instance.data, Content.Parser, i))
            {
                needsToClaim = true;
            }
            if (Model.Quests.CanGetNext (PlayerProfile.Instance.data, Content.Parser, i, CurrentServerTime.Instance.now ()))
            {
                needsToGenerateNewQuest = true;
            }
        }

        //Choose the text regarding the needs
        notification.text = needsToClaim ? LocUtils.Localize("TID_MISSION_CLAIM") : LocUtils.Localize("TID_NEW_MISSION_SHORT");
        //Display the notification if needed to claim or if a new need to be generated
        notification.gameObject.SetActive(needsToClaim || needsToGenerateNewQuest);
    }

	/// <summary>
	/// Waits frame by frame for profile data, then refreshes every reloadTime seconds. Disabling
	/// the object stops this, and OnEnable starts it again.
	/// </summary>
	IEnumerator nextUpdate()
	{
		while (true) {
			while(PlayerProfile.Instance == null || PlayerProfile.Instance.data == null) {
				yield return null;
			}

			UpdateQuestButtonState();
			yield return new WaitForSeconds(reloadTime);
		}
	}
}
