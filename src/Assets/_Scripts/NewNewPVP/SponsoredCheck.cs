/*
 * Checks the sponsored team once content and profile are ready. With SPONSORED_FEATURE at 0 it
 * asks the server to restore. After four battles it resets the team when no sponsored units remain
 * or the period has expired, then requests a new team and a fresh profile. It broadcasts
 * CHANGE_SPONSORED_UNIT when that profile arrives.
 */
using UnityEngine;
using System.Collections;

public class SponsoredCheck : MonoBehaviour
{


	void OnEnable(){
		StartCoroutine(CheckSponsored());
	}

	IEnumerator CheckSponsored(){
		while(!Lanes.Content.Downloaded) yield return null;
		while(PlayerProfile.Instance.data == null) yield return null;

		if (Lanes.Content.Globals.GetInt ("SPONSORED_FEATURE") == 0) {
			Debug.Log("Check Sponsored deactivated!");
			Lanes.ClientSession.instance.Send("SponsoredRestore");
		}
		else if ( PlayerProfile.Instance.data.numBattles >= 4 ){
			int timer = Lanes.Content.Globals.GetInt("SPONSORED_DURATION"); 
			System.DateTime started = PlayerProfile.Instance.data.sponsored.started;
			// SPONSORED_DURATION is in seconds; for example, 3600 expires one hour after start,
			// compared against server time.
			System.TimeSpan duration = new System.TimeSpan(0,0,timer);
			if (PlayerProfile.Instance.data.sponsored.units.Count == 0 || started + duration < CurrentServerTime.Instance.now()){
				Debug.Log("Check Sponsored hard reset team");
				Model.Sponsored.SpnosoredHardReset(PlayerProfile.Instance.data);
				Lanes.ClientSession.instance.Send("GetNewSponsored");	

				Lanes.ClientSession.instance.OnMessage += ProfileLoaded;

				Lanes.ClientSession.instance.Send("ProfileRequest");
			}
			else {
				// While the team is still valid, the check repeats every second.
				yield return new WaitForSeconds(1f);
				StartCoroutine(CheckSponsored());
			}
		}
	} 

	void ProfileLoaded(ServiceMessages.Message m){
		if (m.Type == "ProfileLoaded"){
			// The handler removes itself at the first ProfileLoaded, so the broadcast happens once
			// per request.
			Lanes.ClientSession.instance.OnMessage -= ProfileLoaded;
			Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
		}
	}
}
