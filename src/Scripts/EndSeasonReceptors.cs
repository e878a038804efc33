/*
 * Animates HUD counters for gems and gacha boxes while reward items fly in. Amounts are queued by
 * gemsRewarded and boxesRewarded. startAnim sets each counter to the profile total minus
 * everything queued. Each collected event from Messenger then adds back the next queued amount, in
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndSeasonReceptors : MonoBehaviour
{
	public GameObject receptor_box;
	public GameObject receptor_gems;
	public UILabel boxCounter;
	public UILabel gemsCounter;
	private int gems;
	private int boxes;
	private List<int> listGems = new List<int>();
	private List<int> listBoxes = new List<int>();
	private int ngemsreceived;
	private int nboxesreceived;

	void OnEnable ()
	{
		Messenger.AddListener (MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
		Messenger.AddListener (MessengerEventsEnum.GEMS_COLLECTED, receivedGems);

		receptor_box.SetActive (false);
		receptor_gems.SetActive (false);

		nboxesreceived = 0;
		ngemsreceived = 0;
	}

	void OnDisable ()
	{
		Messenger.RemoveListener (MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
		Messenger.RemoveListener (MessengerEventsEnum.GEMS_COLLECTED, receivedGems);
	}

	public void gemsRewarded(int n){
		listGems.Add(n);
	}

	public void boxesRewarded(int n){
		listBoxes.Add(n);
	}

	public void startAnim(){

		receptor_box.SetActive (true);
		receptor_gems.SetActive (true);

		setupCounters ();
		PlayTweens.ResetAndPlay (this.gameObject, 100);
		PlayTweens.ResetAndPlay (this.gameObject, 103);
	}

	private void receivedGems(){

		// Collected events must not outnumber queued amounts, or indexing runs past the list; the
		// received counters reset on enable, but the queues do not.
		gems += listGems [ngemsreceived];
		ngemsreceived++;

		gemsCounter.text = gems.ToString ();
		PlayTweens.ResetAndPlay (this.gameObject, 104);
	}

	private void receivedBox(){

		boxes += listBoxes [nboxesreceived];
		nboxesreceived++;

		boxCounter.text = boxes.ToString ();
		boxCounter.gameObject.SetActive (boxes != 0);

		PlayTweens.ResetAndPlay (this.gameObject, 101);
	}

	private void setupCounters(){

		int i = 0;
		for (int j = 0; j < listGems.Count; j++) {
			i += listGems [j];
		}
		// Example: with 120 gems and 50 queued, the counter starts at 70 and climbs back to 120; a
		// negative result is clamped to 0.
		gems = PlayerProfile.Instance.data.gems - i;
		if (gems < 0)
			gems = 0;

		gemsCounter.text = gems.ToString ();

		int k = 0;
		for (int j = 0; j < listBoxes.Count; j++) {
			k += listBoxes [j];
		}
		// Boxes are counted as the number of gacha entries in the profile, minus the queued box
		// counts.
		boxes = PlayerProfile.Instance.data.gachas.Count - k;
		if (boxes <= 0)
			boxes = 0;
		
		boxCounter.text = boxes.ToString ();
		boxCounter.gameObject.SetActive (boxes != 0);
	}
}
