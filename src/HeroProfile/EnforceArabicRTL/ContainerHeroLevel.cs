/*
 * Shows the current hero's level panel: level, stats, token progress and cost, plus the level-up
 * controls, the speed-up button or the max-level panel. initialize rebuilds all of it from
 * PlayerProfile and CurrentHero.id. It runs on enable and on each UNIT_UPGRADED, ABILITY_UPGRADED
 * or LOAD_HERO event while enabled. Starting an upgrade sends "UnitUpgrade" and applies it to the
 * local profile at once. Speeding up passes the remaining time on through PAY_GEMS_TO_UPGRADE.
 */
using UnityEngine;
using System;
using ServiceMessages;
using Common;
using Model;
using Lanes;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class ContainerHeroLevel : MonoBehaviour {

	public GameObject containerUpgrade;
	public GameObject buttonSpeedup;
	public UILabel remaining_time_upgrade;

	public GameObject content_bar;
	public UILabel cost_value;
	public UISprite token_icon;
	public UISprite bar_fill;
	public GameObject buttonLevelup;
	public GameObject notificationButtonLevelup;
	public UILabel current_level;
	public UIGrid grid_stats;
	public GameObject max_level_panel;
	public GameObject stats_prefab;
	public GameObject popupTrainingBusy;
	public UILabel upgradeTime;
	private bool isMaxLevel;
	private bool isUpgrading;
	private bool isReadyToUpgrade;

	void OnEnable() {

		initialize ();
		Messenger.AddListener (MessengerEventsEnum.UNIT_UPGRADED, initialize);
		Messenger<bool>.AddListener (MessengerEventsEnum.ABILITY_UPGRADED, abilityUpgraded);
		Messenger.AddListener (MessengerEventsEnum.LOAD_HERO, initialize);
	}
	
	void OnDisable() {
		Messenger.RemoveListener (MessengerEventsEnum.UNIT_UPGRADED, initialize);
		Messenger<bool>.RemoveListener (MessengerEventsEnum.ABILITY_UPGRADED, abilityUpgraded);
		Messenger.RemoveListener (MessengerEventsEnum.LOAD_HERO, initialize);
	}
	/// <summary>
	/// The flag carried by ABILITY_UPGRADED is not needed here; any ability upgrade rebuilds the
	/// whole panel.
	/// </summary>
	private void abilityUpgraded(bool b){
		initialize ();
	}
	public void initialize(){

		isMaxLevel = setUnitLevel();
		// True only when the single pending unit upgrade in the profile belongs to this hero;
		// another hero's upgrade leaves it false.
		isUpgrading = (PlayerProfile.Instance.data.unit_upgrade != null)?  PlayerProfile.Instance.data.unit_upgrade.unit == CurrentHero.id : false;
		isReadyToUpgrade = Model.Unit.isUpgradeUnitReady (CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
		
		showStats (isMaxLevel);	
		fillBar ();	
		notificationButtonLevelup.SetActive (isReadyToUpgrade);	
		
		upgradeRequeriments (CurrentHero.id);
		string token_name = Content.UnitsData [CurrentHero.id].token_name;
		
		token_icon.spriteName = token_name + "_token2d";
		buttonLevelup.GetComponent<UIButton>().isEnabled = isReadyToUpgrade;
		
		// Idle below max shows the upgrade container, an upgrade in progress shows the speed-up
		// button, and max level shows the max panel.
		containerUpgrade.SetActive (!isUpgrading && !isMaxLevel);
		buttonSpeedup.SetActive (isUpgrading);
		max_level_panel.SetActive (isMaxLevel);

	}

	private void showStats(bool isMaxLevel){
		ShowStats.unit (CurrentHero.id, grid_stats, stats_prefab, isMaxLevel, false, null, false);
	}
	
	private void fillBar(){
		bar_fill.fillAmount = FillBarRequeriments.fillBar (CurrentHero.id, FillBarRequeriments.Type.Unit, false);
	}
	private void upgradeRequeriments(string hero_name){

		Upgrade upgrade = Model.Unit.FindUpgrade (hero_name, PlayerProfile.Instance.data, Content.Parser);

		int num_tokens = 0;
		int needed_tokens = 0;
		
		// An upgrade with no token cost shows 0 / 0 in green, because the needed count then never
		// exceeds the owned one.
		if (upgrade.cost.tokens.Count != 0) {
			
			num_tokens = PlayerProfile.Instance.data.GetNumTokens(Content.Parser, hero_name);
			needed_tokens = upgrade.cost.tokens[0].quantity;
		}
		
		// NGUI color tags: red when short of tokens, green otherwise. For example, 3 owned of 10
		// needed renders a red 3 followed by a white " / 10".
		string color = (needed_tokens > num_tokens) ? "[D51D1DFF]": "[B5FF49FF]";
		cost_value.text = color + num_tokens.ToString() + "[FFFFFFFF] / " + needed_tokens.ToString();	
		upgradeTime.text = SetUpgradeTime (upgrade.time);		
		upgradeTime.gameObject.SetActive (isReadyToUpgrade);
	}
	
	private bool setUnitLevel()
	{
		ServiceMessages.Unit unit = Model.Unit.FindUnit (CurrentHero.id, PlayerProfile.Instance.data, false);
		int max_level = Content.Globals.GetInt("MAX_UNIT_LEVEL");
		int level = unit.level;
		current_level.text = level.ToString();	
		return (level == max_level) ;
	}

	public void OnButtonUpgradePressed(){
		
		// Only one unit upgrade can be pending across all heroes; a pending one opens the busy
		// popup instead of starting another.
		if(PlayerProfile.Instance.data.unit_upgrade == null)
		{
			startUpgradingHero(CurrentHero.id);
		}
		else
		{
			popupTrainingBusy.SetActive(true);
		}
	}
	
	private void startUpgradingHero(string unit)
	{
		Message m = Message.Create ("UnitUpgrade", new object[] { unit });
		ClientSession.instance.Send(m);
		// The local profile is changed without waiting for a server reply, so the UI below
		// switches to the upgrading state immediately.
		Model.Unit.Upgrade(unit, PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
		
		isUpgrading = true;
		containerUpgrade.SetActive (false);
		buttonSpeedup.SetActive (true);		
		Messenger.Broadcast (MessengerEventsEnum.UNIT_UPGRADING);

		// Looked up after the local Upgrade call. Its time schedules the level-up notification,
		// and its cost and level feed tracking.
		Upgrade upgrade = Model.Unit.FindUpgrade (unit, PlayerProfile.Instance.data, Content.Parser);
		NotificationClient.ScheduleNotification (NotificationClient.NotificationID.HeroLevelUp, TimeSpan.FromSeconds(upgrade.time));
		TrackingClient.trackCost (upgrade.cost, "hero_level_up", unit, upgrade.level.ToString());
		TrackingClient.trackLevelUp (upgrade.level.ToString(), "hero");

	}

	public void OnButtonSpeedUpPressed(){

		if (PlayerProfile.Instance.data.unit_upgrade == null) 
			return;

		TimeSpan remaining = remaining_time_upgrade.GetComponent<TimerHeroUpgrade> ().remainingTime;
		Messenger<string>.Broadcast (MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, remaining.TotalMilliseconds.ToString());
		
		Common.Parameters param = new Common.Parameters ();
		Messenger<Common.Parameters>.Broadcast (MessengerEventsEnum.HERO_LEVELUP, param);
	}
	private string SetUpgradeTime(int value)
	{
		TimeSpan _time = TimeSpan.FromSeconds(value);
		return DateTimeTools.previewCountDown(_time);
	}
}
