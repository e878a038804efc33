/*
 * Drives the hero powerup panel. It reads the current hero's data and the player's profile, then
 * shows either the hero's active ability or, for Invoker-category heroes, their minions, with
 * level, stats, material cost and whether an upgrade is possible. initialize rebuilds the whole
 * panel; it runs on enable and again on each upgrade or hero-load message. Pressing upgrade sends
 * a server message, applies the same level-up to the local profile, tracks it, and then broadcasts
 * ABILITY_UPGRADED, which makes the panel rebuild itself.
 */
using UnityEngine;
using System;
using System.Linq;
using ServiceMessages;
using Common;
using Model;
using Lanes;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class ContainerHeroPowerup : MonoBehaviour {

	public GameObject containerUpgrade;
	public GameObject content_bar;
	public UILabel cost_value;
	public UISprite material_icon;
	public UISprite bar_fill;
	public GameObject buttonLevelup;
	public GameObject notificationButtonLevelup;
	public UITexture icon;
	public Tooltip icon_tooltip;
	public UILabel current_level;
	public UIGrid grid_stats;
	public GameObject max_level_panel;
	public GameObject stats_prefab;
	public UILabel NeedsHeroLevel;
	public UILabel title_label;
	private bool isMaxLevel;
	private bool isReadyToUpgrade;
	private bool isTotem;
	/// <summary>
	/// True when the hero's own level is above the powerup or minion level; upgrading is only
	/// allowed then.
	/// </summary>
	private bool RequireLevel;
	/// <summary>
	/// Holds the powerup level for ability heroes, or the minion level for Invoker heroes.
	/// </summary>
	private int level;
	
	void OnEnable() {

		initialize ();
		// Each listener added here is removed in OnDisable, so a disabled panel stops rebuilding.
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
	/// Adapts initialize to the Messenger&lt;bool&gt; signature; the flag is ignored.
	/// </summary>
	private void abilityUpgraded(bool b){
		initialize ();
	}
	public void initialize(){

		isTotem = (Lanes.Content.UnitsData [CurrentHero.id].category == Common.Category.Invoker);

		// setLevel must run first, because it sets level and RequireLevel, which the next line
		// reads.
		isMaxLevel = setLevel(isTotem);
		
		// Ready only when the model reports the cost is met, the level is not at its maximum, and
		// the hero level is above the powerup level.
		isReadyToUpgrade = Model.Unit.isUpgradePowerReady (CurrentHero.id, PlayerProfile.Instance.data, Content.Parser) && !isMaxLevel && RequireLevel;
		
		title_label.text = (!isTotem)? LocUtils.Localize("TID_ACTIVE_ABILITY") : LocUtils.Localize("TID_MINIONS");

		showStats ();		
		fillBar ();		
		notificationButtonLevelup.SetActive (isReadyToUpgrade);		
		upgradeRequeriments (CurrentHero.id);
		setIcon ();		
		buttonLevelup.GetComponent<UIButton>().isEnabled = isReadyToUpgrade;		
		// Asks for hero level level+1. For example, powerup level 3 needs hero level 4, which
		// matches RequireLevel being unit.level > level.
		NeedsHeroLevel.text = LocUtils.Localize ("TID_YOU_NEED_HERO_LEVEL", 
		                                         LocUtils.Localize (Content.UnitsData[CurrentHero.id].name), (level+1).ToString());
		NeedsHeroLevel.gameObject.SetActive (!RequireLevel);
		
		icon_tooltip.text = LocUtils.Localize (Content.UnitsData[CurrentHero.id].powerup_desc);
		max_level_panel.SetActive (isMaxLevel);
		containerUpgrade.SetActive (!isMaxLevel);

	}

	private void showStats() {
		
		if (isTotem) {
			
			string id = Lanes.Content.Parser.totems [CurrentHero.id].minion;
			ShowStats.unit (id, grid_stats, stats_prefab, isMaxLevel, true, null, false);				
		} 
		else {
			
			ShowStats.ability (
				CoreContent.Units[CurrentHero.id].active, 
				Model.Unit.FindUnit (CurrentHero.id, PlayerProfile.Instance.data, false).power_level, 
				grid_stats,
				stats_prefab, 
				isMaxLevel,
				false);
		}
	}
	
	private void fillBar(){
		bar_fill.fillAmount = FillBarRequeriments.fillBar (CurrentHero.id, FillBarRequeriments.Type.Powerup, isTotem);		
	}
	/// <summary>
	/// Returns true only when the level equals MAX_UNIT_LEVEL exactly.
	/// </summary>
	private bool setLevel(bool isTotem){
		
		int max_level = Content.Globals.GetInt ("MAX_UNIT_LEVEL");
		level = 0;
		ServiceMessages.Unit unit = Model.Unit.FindUnit (CurrentHero.id, PlayerProfile.Instance.data, false);		
		
		if (isTotem) {
			string name = Lanes.Content.Parser.totems [CurrentHero.id].minion;
			ServiceMessages.Unit minions = Model.Unit.FindUnit (name, PlayerProfile.Instance.data, true);
			level = minions.level;
		} else {
			level = unit.power_level;
		}
		current_level.text = level.ToString();		
		RequireLevel = (unit.level > level);
		
		return (level == max_level) ;
	}

	private void upgradeRequeriments(string hero_name){
		
		Upgrade upgrade = Model.Unit.FindUpgrade (hero_name, PlayerProfile.Instance.data, Content.Parser);
		
		ServiceMessages.Bundle cost = null;
		
		if (!isTotem) {
			cost = upgrade.powerup_cost;						
		}
		else {
			cost = upgrade.auto_cost;
		}
		
		int num_mats = 0;
		int needed_mats = 0;
		
		// With no materials in the cost, both counts stay 0 and the label shows a green "0 / 0".
		// Only the first material is ever shown.
		if (cost.materials.Count != 0) {
			
			string mat_id = cost.materials[0].id;
			num_mats = PlayerProfile.Instance.data.GetNumMaterials(Content.Parser, mat_id);
			needed_mats = cost.materials[0].quantity;
			material_icon.spriteName = Content.Materials[cost.materials[0].id].icon;
			
		}
		
		
		// Red when the player has fewer than needed, so 3 owned of 5 gives a red "3 / 5";
		// otherwise green. The white tag recolours the separator and the required count.
		string color = (needed_mats > num_mats) ? "[D51D1DFF]": "[B5FF49FF]";
		cost_value.text = color + num_mats.ToString() + "[FFFFFFFF] / " + needed_mats.ToString();	
		
	}
		 
	private void setIcon(){
		
		// The loaded path is "Powerups/" + the unit's prefab name + this suffix.
		string path = (isTotem)? "_minion" : "_powerup_icon";		
		icon.mainTexture = Resources.Load ("Powerups/" + Content.UnitsData [CurrentHero.id].prefab + path) as Texture;
	}

	public void OnButtonUpgradePressed(){

		if (isTotem) {

			Message m = Message.Create ("LevelUpMinions", new object[] { CurrentHero.id });
			ClientSession.instance.Send(m);
			// The local model is updated right after sending, without waiting for a reply, so the
			// tracking below reads the new level.
			Model.Unit.LevelUpMinions(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
			TrackUpgradeMinions();
		}
		else {

			Message m = Message.Create ("UnitLevelUpPowerup", new object[] { CurrentHero.id });
			ClientSession.instance.Send(m);
			Model.Unit.LevelUpPowerup(CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);			
			TrackUpgradePowerup();
		}

		// This broadcast reaches abilityUpgraded here, which redraws the panel with the new level.
		Messenger<bool>.Broadcast (MessengerEventsEnum.ABILITY_UPGRADED, isTotem);
	}
	private void TrackUpgradePowerup(){

		Upgrade upgrade = Model.Unit.FindUpgrade (CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);
		// This runs after the local level-up, so the power level reported is the upgraded one.
		ServiceMessages.Unit unit = PlayerProfile.Instance.data.units.Where(o => o.name == CurrentHero.id).FirstOrDefault();
		
		TrackingClient.trackCost (upgrade.powerup_cost, "powerup_level_up", CurrentHero.id, unit.power_level.ToString());
		TrackingClient.trackLevelUp (unit.power_level.ToString(), "powerup");
	}
	private void TrackUpgradeMinions(){

		Upgrade upgrade = Model.Unit.FindUpgrade (CurrentHero.id, PlayerProfile.Instance.data, Content.Parser);	
		ServiceMessages.Unit unit = Model.Unit.FindUnit (CurrentHero.id, PlayerProfile.Instance.data, false);		
		
		// The minion id comes from the totem table, keyed by the hero's unit name.
		string name = Lanes.Content.Parser.totems [unit.name].minion;
		ServiceMessages.Unit minions = Model.Unit.FindUnit (name, PlayerProfile.Instance.data, true);		
		
		TrackingClient.trackCost (upgrade.auto_cost, "minion_level_up", minions.name, minions.level.ToString());
		TrackingClient.trackLevelUp (minions.level.ToString(), "minion");
	}
}
