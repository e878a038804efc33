/*
 * Shows a badge with the number of ranking rewards that are unlocked but unclaimed, recounted on
 * enable and on each GATCHA_BOX_UPDATE_COUNTER.
 */
using UnityEngine;
using System.Collections;

public class RankNotification : MonoBehaviour {

	public GameObject notification;
	
	void OnEnable(){

		Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNow);
		
		updateNow();
	}

	void OnDisable(){
		Messenger.RemoveListener (MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNow);
	}

	void updateNow(){
		StartCoroutine(updateNotification());

	}

	/// <summary>
	/// Waits for profile data before counting, since the rewards list lives there.
	/// </summary>
	IEnumerator updateNotification(){

		while(PlayerProfile.Instance == null || PlayerProfile.Instance.data == null) yield return null;
		
		int rewards = 0;
		
		foreach(ServiceMessages.RankingRewards reward in PlayerProfile.Instance.data.ranking_rewards ){
			if ( !reward.claimed && reward.unlocked){
				rewards++;
			}
		}
		
		// The badge is hidden when the count is zero.
		notification.SetActive(rewards != 0);
		notification.GetComponent<UILabel>().text = rewards.ToString();
	}

}
