/*
 * Shows the upgrade controls on a hero card. After a frame it shows the speed-up button and
 * content only if the profile's unit_upgrade names the hero of the parent HeroCardManager. A
 * finished-timer message swaps in the ready button. Pressing ready opens that hero's panel and
 * sends UnitIsUpgradeReady. Pressing speed-up broadcasts a gem payment request with the remaining
 * milliseconds, then opens the upgrade popup on the next PROFILE_LOADED.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;
using System.Collections.Generic;
using InGame;
using InGame.Utils;
using DateTimeTools = InGame.Utils.DateTimeTools;

public class HeroCardUpgrading : MonoBehaviour {
	
	public GameObject content;
	public GameObject button_speed_up;
	public GameObject button_ready;
	public UILabel time_value;
	public GameObject parent;

	string hero_name;
	string tmp_hero_name;
	
	void OnEnable(){
		Messenger.AddListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
		Messenger.AddListener(MessengerEventsEnum.HERO_CARDS_SWAP, init);
		init();
	}
	
	void init(){
		button_speed_up.SetActive(false);
		content.SetActive(false);	
		button_ready.SetActive(false);
		StartCoroutine(isUpgrading());			
	}
	
	/// <summary>
	/// Waits until the end of the frame before reading heroName from the parent card.
	/// </summary>
	System.Collections.IEnumerator isUpgrading(){
		yield return new WaitForEndOfFrame();
		var unit_upgrade = PlayerProfile.Instance.data.unit_upgrade;
		
		hero_name = parent.GetComponent<HeroCardManager>().heroName;
		
		if(unit_upgrade != null && unit_upgrade.unit == hero_name){
			button_ready.SetActive(false);
			button_speed_up.SetActive(true);
			content.SetActive(true);
		}		
	}
	
	void OnDisable(){
		Messenger.RemoveListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
		Messenger.RemoveListener(MessengerEventsEnum.HERO_CARDS_SWAP, init);
	}
	
	void TimerHeroUpgradeFinished(){
		button_speed_up.SetActive(false);
		button_ready.SetActive(true);
	}
	
	public void OnButtonReadyPressed()
	{
		if(PlayerProfile.Instance.data.unit_upgrade == null){
			Debug.Log("ERROR: Esto no deberia ocurrir");
			return;
		}
		
		PanelHeaderManager.instance.HeroButtonClicked(PlayerProfile.Instance.data.unit_upgrade.unit, true, false);
		
		Lanes.ClientSession.instance.Send("UnitIsUpgradeReady");
	}
	
	public void OnButtonSpeedUpPressed()
	{
		// The name is kept in a field because the popup opens later, in ProfileLoaded.
		tmp_hero_name = PlayerProfile.Instance.data.unit_upgrade.unit;
		var remainingTime = time_value.GetComponent<TimerHeroUpgrade>().remainingTime;
		
		if (PanelHeaderManager.instance.moreOptions)
			PanelHeaderManager.instance.moreOptions.Hide();
		
		Messenger<string>.Broadcast(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, remainingTime.TotalMilliseconds.ToString());
		
		// A one-shot listener: ProfileLoaded removes it before opening the popup.
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
	}
	
	void ProfileLoaded(){		
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		loadHeroUpgradePopup(tmp_hero_name);
	}
	
	void loadHeroUpgradePopup(string unit){
		PanelHeaderManager.instance.HeroButtonClicked(unit, true, false);
		Messenger.Broadcast(MessengerEventsEnum.IS_UPGRADE_READY);
	}
}
