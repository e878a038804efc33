/*
 * Animates gem and box counters counting up to the player's totals as rewards are collected.
 * Callers queue reward amounts with gemsRewarded and boxesRewarded, then call startAnim. startAnim
 * shows the needed receptors and sets each counter to the profile total minus everything queued.
 * Each GEMS_COLLECTED or GATCHA_BOX_COLLECTED event adds the next queued amount in order, so once
 * every queued reward has arrived the counters match the profile. The queues are cleared on
 * disable, and the received indexes are reset on enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReceptorRewardController : MonoBehaviour {

	public GameObject receptor_box;
	public GameObject receptor_gems;
	public UILabel boxCounter;
	public UILabel gemsCounter;

	int gems;
	int boxes;
	int ngemsreceived;
	int nboxesreceived;

	/// <summary>
	/// Queued amounts, read in order through ngemsreceived and nboxesreceived.
	/// </summary>
	List<int> listGems = new List<int>();
	List<int> listBoxes = new List<int>();			

	void OnEnable()
	{
		// listen to events (gems or box received)
		Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
		Messenger.AddListener(MessengerEventsEnum.GEMS_COLLECTED, receivedGems);

		receptor_box.SetActive(false);
		receptor_gems.SetActive(false);

		nboxesreceived = 0;
		ngemsreceived = 0;
	}

	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_COLLECTED, receivedBox);
		Messenger.RemoveListener(MessengerEventsEnum.GEMS_COLLECTED, receivedGems);

		listGems.Clear();
		listBoxes.Clear();
	}

	public void gemsRewarded(int n)
	{
		listGems.Add(n);
	}

	public void boxesRewarded(int n)
	{
		listBoxes.Add(n);
	}

	public void startAnim()
	{
		// Each receptor is shown only when something of its kind is queued.
		if(listBoxes.Count == 0)
			receptor_box.SetActive(false);
		else
			receptor_box.SetActive(true);
		
		if(listGems.Count == 0)
			receptor_gems.SetActive(false);
		else
			receptor_gems.SetActive(true);
		
		// setup counters
		setupCounters();
		
		// start all
		PlayTweens.ResetAndPlay(gameObject, 100);
		PlayTweens.ResetAndPlay(gameObject, 103);
	}

	public void finishAnim()
	{
		// start end
		PlayTweens.ResetAndPlay(gameObject, 102);
		PlayTweens.ResetAndPlay(gameObject, 105);

	}

	/// <summary>
	/// For example, with 150 profile gems and a queue of 20 and 30, the counter starts at 100,
	/// shows 120 after the first event and 150 after the second.
	/// </summary>
	void receivedGems()
	{
		// add gems
		gems += listGems[ngemsreceived];
		ngemsreceived++;
		gemsCounter.text = gems.ToString();
		
		PlayTweens.ResetAndPlay(gameObject, 104);
	}
	
	void receivedBox()
	{
		// add boxes
		boxes += listBoxes[nboxesreceived];
		nboxesreceived++;
		boxCounter.text = boxes.ToString();
		// The box counter is hidden whenever the count is zero.
		if(boxes == 0)
			boxCounter.gameObject.SetActive(false);
		else
			boxCounter.gameObject.SetActive(true);
		
		PlayTweens.ResetAndPlay(gameObject, 101);
	}
	
	void setupCounters()
	{
		int subGems = 0;
		for(int i = 0; i < listGems.Count; i++)
			subGems += listGems[i];
		
		gems = PlayerProfile.Instance.data.gems - subGems;
		
		// Clamped to zero when the queued amounts exceed the profile total.
		if (gems < 0)
			gems = 0;
		
		gemsCounter.text = gems.ToString();
		
		
		int subBoxes = 0;
		for(int i = 0; i < listBoxes.Count; i++)
			subBoxes += listBoxes[i];
		
		boxes = PlayerProfile.Instance.data.gachas.Count - subBoxes;
		
		if(boxes <= 0)
		   boxes = 0;	

		boxCounter.text = boxes.ToString();
		if(boxes == 0)
			boxCounter.gameObject.SetActive(false);
		else
			boxCounter.gameObject.SetActive(true);
	}
	
	public void closeThis()
	{
		gameObject.SetActive(false);
	}
}
