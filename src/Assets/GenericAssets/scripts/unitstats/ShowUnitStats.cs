/*
 * Fills an NGUI grid with stat rows for a unit ability or a totem unit. Each row is an
 * instantiated prefab with an icon, a value with a change amount, and a localized tooltip. The
 * ability methods put a level value into the ability's parameter strings and look up each name in
 * search_params. The totem method applies level modifiers to two copies of the unit description,
 * so one level can be compared with the next. Each public method clears the grid first and sets
 * repositionNow last.
 */
using UnityEngine;
using Lanes;
using System.Collections.Generic;
using System;
using System.Globalization;

public static class ShowUnitStats {
	/// <summary>
	/// Stat names looked up in the ability parameters; their order here is the order rows appear in
	/// the grid.
	/// </summary>
	private static List<string> search_params = new List<string>(){"damage", "magic_damage", "hp_regen", "magic_dps", "stun_time", "mvt_speed", "attack_speed", "shield", "heal"};	

    /// <summary>
    /// Compares ability_level with the next level, so levels needs entries at ability_level - 1 and
    /// ability_level; {L} is replaced in two new lists, not in ability.parameters.
    /// </summary>
    public static void ability (Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab){
		List<string> save_parameters = ability.parameters;
		
		List<string> current_parameters = new List<string>(save_parameters);
		List<string> next_parameters = new List<string>(save_parameters);
		
		float value1 = ability.levels [ability_level - 1];
		float value2 = ability.levels [ability_level];
		
		Common.Parameter.Replace(current_parameters, value1, "{L}");
		Common.Parameter.Replace(next_parameters, value2, "{L}");
		
		NGUITools.DestroyChildren(grid_stats.transform);
		
		foreach (string p in search_params) {
			string current_value = Common.Parameter.FindParameter(current_parameters, p);
			string next_value = Common.Parameter.FindParameter(next_parameters, p);
			
			if (!string.IsNullOrEmpty(current_value)) {
				// If either value is missing or not numeric the parse throws, and the catch adds
				// the raw text with no change; for the two speed stats that text comes from the
				// time parameter.
				try {
					float diffValue = float.Parse(next_value, CultureInfo.InvariantCulture) - float.Parse(current_value, CultureInfo.InvariantCulture);	
					AddStat(p, Mathf.Abs(float.Parse(current_value, CultureInfo.InvariantCulture)).ToString(), Mathf.Abs(diffValue), grid_stats, stat_prefab);
				} catch {
					if (p == "attack_speed" || p == "mvt_speed") current_value = Common.Parameter.FindParameter(current_parameters, "time");	
					AddStat(p, current_value, 0, grid_stats, stat_prefab);
				}
			}
				
		}
		
		
		grid_stats.repositionNow = true;
	}
	
	/// <summary>
	/// Shows the current level only, with each change amount 0; unlike ability, the two speed stats
	/// always read the time parameter before parsing.
	/// </summary>
	public static void abilityMaxLevel (Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab){
		List<string> save_parameters = ability.parameters;
		
		List<string> current_parameters = new List<string>(save_parameters);
		
		float value1 = ability.levels [ability_level-1];
		
		Common.Parameter.Replace(current_parameters, value1, "{L}");
		
		NGUITools.DestroyChildren(grid_stats.transform);
		
		foreach (string p in search_params) {
			string current_value = Common.Parameter.FindParameter(current_parameters, p);
			
			if (!string.IsNullOrEmpty(current_value)) {
				if (p == "attack_speed" || p == "mvt_speed") current_value = Common.Parameter.FindParameter(current_parameters, "time");	
				try {
					AddStat(p, Mathf.Abs(float.Parse(current_value, CultureInfo.InvariantCulture)).ToString(), 0, grid_stats, stat_prefab);
				} catch {
					AddStat(p, current_value, 0, grid_stats, stat_prefab);
				}
			}	
				
		}
		
		grid_stats.repositionNow = true;
	}

	public static void abilityTotemUnits(ServiceMessages.Unit unit, UIGrid grid_stats, GameObject stat_prefab, int upgradevalue = 0) {
		NGUITools.DestroyChildren(grid_stats.transform);
		
		Messages.UnitDescription current = Lanes.CoreContent.Units[unit.name].Copy ();
		Messages.UnitDescription mod = Lanes.CoreContent.Units[unit.name].Copy ();

		// unit.level is changed on the caller's object and restored: for level 5 and upgradevalue
		// 1, current is built at 4 and mod at 5, then the level ends at 5 - (1 - 1) = 5.
		unit.level -= upgradevalue;
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, current);
		unit.level += 1;
		
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, mod);
		unit.level -= 1 - upgradevalue;

		// Magic damage replaces plain damage when its current value is positive; hp and shield
		// rows appear only when the next level changes them.
		if (current.stats.magic_dps> 0)
			AddStat("magicdps", current.stats.magic_dps.ToString(), (mod.stats.magic_dps - current.stats.magic_dps), grid_stats, stat_prefab);
		else
			AddStat("damage", current.stats.dps.ToString(), (mod.stats.dps - current.stats.dps), grid_stats, stat_prefab);
		if (current.stats.hp != mod.stats.hp)
			AddStat("hp", current.stats.hp.ToString(), (mod.stats.hp - current.stats.hp), grid_stats, stat_prefab);
		if (current.stats.shield != mod.stats.shield)
			AddStat("shield", current.stats.shield.ToString(), (mod.stats.shield - current.stats.shield), grid_stats, stat_prefab);
		
		grid_stats.repositionNow = true;
	}
	
	// shows updated values only after upgrade click
	public static void abilityTotemUnitsComplete (ServiceMessages.Unit unit, UIGrid grid_stats, GameObject stat_prefab){
		// Passing 1 shifts the comparison one level down, from the previous level to the current
		// one.
		abilityTotemUnits(unit, grid_stats, stat_prefab, 1);
	}
	
    //crea un nuova label sopra il nodo powerup_stas_value
	private static void AddStat(string s, string value, float modifier, UIGrid grid_stats, GameObject stat_prefab){
		GameObject stat = NGUITools.AddChild(grid_stats.gameObject, stat_prefab);
		
        // magicdps uses the magic damage icon; the tooltip key is the upper-cased name, so
        // mvt_speed gives TID_TOOLTIP_MVT_SPEED.
        string icon = (s == "magicdps") ? "icon_magic_damage" : "icon_" + s;

		stat.transform.FindChild ("icon").GetComponent<UISprite>().spriteName = icon;
		stat.GetComponent<UILabel>().text = HeroStatsTexts.statsText(s, value, modifier);
		stat.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_" + s.ToUpper());
		
	}
}
