/*
 * Keeps a label showing the gem cost to finish the running unit upgrade, recomputed from the
 * server clock in a self-restarting coroutine. On PAY_GEMS_TO_UPGRADE it either opens the no-gems
 * panel, or tracks the skip and sends "UnitFinishUpgrade".
 */
using UnityEngine;
using System.Collections;
using System;
using ServiceMessages;
using Common;
using Model;
using Lanes;
using GameObject = UnityEngine.GameObject;


public class CostSpeedUp : MonoBehaviour {

	private UILabel cost_value;
	private int cost;
	private float delay;
	public GameObject gemsIcon;
		
	void OnDisable(){
		Messenger<string>.RemoveListener (MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, payGemsToUpgrade);
	}
	void OnEnable(){
		Messenger<string>.AddListener (MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, payGemsToUpgrade);

		cost_value = GetComponent<UILabel> ();
		cost_value.enabled = true;
		cost = 0;
		delay = 1;
		
		StartCoroutine (updateCost ());
	}

	private IEnumerator updateCost(){		
		
		cost = Model.Unit.CostToFinishUpgrade (PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
		
		// Refreshes every second, or every 0.1 s once cost drops below 5. The delay then stays
		// short until the next OnEnable resets it to 1.
		if (cost < 5) {
			delay = 0.1f;		
		}
		
		cost_value.text = (cost == 0)? string.Empty : cost.ToString();
		if(gemsIcon!=null) gemsIcon.SetActive( cost != 0 );
		
		yield return new WaitForSeconds (delay);
		
		StartCoroutine (updateCost ());
	}
	private void payGemsToUpgrade(string parameters){
		
		PlayerProfile p = PlayerProfile.Instance;
		// Compares against the cost from the last refresh, which can trail the clock by up to one
		// delay.
		if (p.data.gems < cost) {
			DynamicPanelsController.Instance.showPanelNoGems();
		}
		else {			
			
			string miliseconds = parameters;
			TimeSpan time = TimeSpan.FromMilliseconds(Convert.ToDouble(miliseconds));

			TrackingClient.trackSkipTimer(time, "hero_upgrade", p.data.unit_upgrade.unit, cost);
			
			int lvl = Model.Unit.FindUnit(p.data.unit_upgrade.unit, p.data, false).level;
			TrackingClient.trackSpendCurrency("gems", cost, "speedup_upgrade", p.data.unit_upgrade.unit, (lvl+1).ToString());
			
			ClientSession.instance.Send("UnitFinishUpgrade");
		}
	}
}
