/*
 * Requests a player's battle log from the server and fills a grid with one SlotBattleLog per
 * battle. The slots are sorted newest first and victories, defeats and draws are tallied. The
 * request is sent once more after 5 seconds if no answer has arrived. Clicking a slot raises
 * DISPLAYING_BATTLELOG_DETAILS, which this panel turns into a call to show the detail panel for
 * the same uid.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;

public class PanelBattleLog : MonoBehaviour {
	
	public GameObject scrollView;
	public GameObject grid;

	public GameObject slotbattle_prefab;

	public UILabel victories;
	public UILabel defeats;
	public UILabel draws;

	
	private int n_victories;
	private int n_defeats;
	private int n_draws;

	private string battleLogUID;

	private bool battlelogLoaded = false;
	
	void OnEnable ()
	{
		Lanes.ClientSession.instance.OnMessage += OnMessage;

		// Clears slots from any earlier showing; OnMessage adds fresh ones.
		NGUITools.DestroyChildren(grid.GetComponent<UIGrid>().transform);
		scrollView.SetActive(true);
		Messenger<BattleLog>.AddListener(MessengerEventsEnum.DISPLAYING_BATTLELOG_DETAILS, showBattleLogDetails);
	}

	void OnDisable ()
	{
		Messenger<BattleLog>.RemoveListener(MessengerEventsEnum.DISPLAYING_BATTLELOG_DETAILS, showBattleLogDetails);
		Lanes.ClientSession.instance.OnMessage -= OnMessage;
	}

	public void showBattleLog(string uid)
	{
		battleLogUID = uid;
		Lanes.ClientSession.instance.Send("BattleLogList", uid);
		StartCoroutine(makeSure());
	}

	private void OnMessage(ServiceMessages.Message m) 
	{
		Debug.Log ("Battlelog.OnMessage : m.Type=" + m.Type);
		if (m.Type == "BattleLogListAnswer") 
		{
			n_victories = 0;
			n_draws = 0;
			n_defeats = 0;

			BattleLogList list = new BattleLogList ();
			list.ParseFromMessage (m);
			Debug.Log ("n battles in the log: "+list.battles.Count);
			// Compares y to x, so the most recently finished battle comes first.
			list.battles.Sort (delegate(BattleLog x, BattleLog y){			
				return y.finished.CompareTo(x.finished);
			});
			foreach(BattleLog b in list.battles)
			{
				// SlotBattleLog reads teams 0 and 1, so battles with fewer than two teams are
				// skipped and not counted.
				if(b.teams.Count<2)
				{
					continue;
				}
				GameObject slot = NGUITools.AddChild (grid.gameObject, slotbattle_prefab);
				// Every slot is named with the uid whose log is shown, not with a per-battle
				// value.
				slot.name = battleLogUID;
				slot.GetComponent<SlotBattleLog> ().Initialize (b,battleLogUID);
				countResult(slot.GetComponent<SlotBattleLog>().battleResult());
			}
			grid.GetComponent<UIGrid> ().repositionNow = true;
			scrollView.GetComponent<UIScrollView> ().ResetPosition ();
			victories.text = n_victories.ToString ();
			draws.text = n_draws.ToString ();
			defeats.text = n_defeats.ToString ();
			battlelogLoaded = true;
			Messenger.Broadcast (MessengerEventsEnum.BATTLELOG_LOADED);
			
		}
	}

	private void showBattleLogDetails(BattleLog battle){
		DynamicPanelsController.Instance.showPlayerBattleLogDetail (battle, battleLogUID);
	}

	/// <summary>
	/// Uses only the sign: 0 is a draw, negative a defeat, positive a victory.
	/// </summary>
	private void countResult(int r)
	{
		if(r==0)
		{
			n_draws++;
		}
		if(r<0)
		{
			n_defeats++;
		}
		if(r>0)
		{
			n_victories++;
		}
	}

	/// <summary>
	/// Resends the request only if no answer has been processed and a uid was set.
	/// </summary>
	IEnumerator makeSure()
	{
		yield return new WaitForSeconds(5f);
		if(!battlelogLoaded && !String.IsNullOrEmpty(battleLogUID))
		{
			Lanes.ClientSession.instance.Send("BattleLogList", battleLogUID);
		}
	}
	
}
