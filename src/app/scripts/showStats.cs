/*
 * Fills an NGUI grid with stat rows for a unit or a powerup. Each row is an instantiated prefab
 * with an icon, text, a tooltip and an upgrade amount handed to its StatController. Unit stats
 * come from applying level modifiers to two copies of the unit description, one at the current
 * level and one at the next. Powerup stats come from evaluating each visual stat's formula at the
 * two level values. The private AddStat overloads turn each pair into a difference and a readiness
 * flag, then build the row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;



/** ShowStats.cs
 * This class is used to show Unit and powerup stats and bonus as UI labels
 * If the unit/powerup can be upgraded shows an arrow in the stat.
 */
public static class ShowStats {
	/// <summary>
	/// Rows appear in this order: damage first, then hp.
	/// </summary>
	private static List<string> common_stats = new List<string>() { "damage", "hp" };


	/// <summary>
	/// Picks which readiness check a row uses and is stored on the row's StatController.
	/// </summary>
	public enum type {
		unit,
		powerup,
		cloned_unit
	}

	public static void unit (string unitName, UIGrid grid_stats, GameObject stat_prefab, bool isMaxLevel, bool isTotemUnit = false, Messages.UnitDescription dummy = null, bool popupUpgradeCompleted = false){

		bool is_sponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, unitName);
		ServiceMessages.Unit unit = !is_sponsored ? 
			Model.Unit.FindUnit (unitName, PlayerProfile.Instance.data, isTotemUnit).Copy () : 
			Model.Sponsored.GetUnit (PlayerProfile.Instance.data, unitName).Copy ();
		NGUITools.DestroyChildren(grid_stats.transform);
		
		Messages.UnitDescription original = dummy != null ? dummy.Copy () : Lanes.CoreContent.Units[unitName].Copy ();
		Messages.UnitDescription mod = dummy != null ? dummy.Copy () : Lanes.CoreContent.Units[unitName].Copy ();
		
		// With a dummy description, power_level is used as the level and rows are typed
		// cloned_unit.
		unit.level = dummy != null ? unit.power_level : unit.level;
		type type = dummy != null ? type.cloned_unit : type.unit;
        // Trace for level 4, not max: with popupUpgradeCompleted, original is built at 3 and mod
        // at 4; without it, they are 4 and 5. With isMaxLevel, both use the same level and the
        // change is 0.
        if (popupUpgradeCompleted)
            unit.level--;
        Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, original);
		unit.level = !isMaxLevel ? unit.level + 1 : unit.level;
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, mod);
		
		foreach(var s in common_stats) {
			if (s == "damage") {
                // The choice between magic and plain damage is made on the next-level values.
                if (mod.stats.magic_dps > 0) 
                    AddStat("magicdps", original.stats.magic_dps, mod.stats.magic_dps, grid_stats, stat_prefab, type, popupUpgradeCompleted, "magicdps"); // caso particolare, devo mappare da magicdps a magic_damage per trovare l'icona corretta
                else
				    AddStat(s, original.stats.dps, mod.stats.dps, grid_stats, stat_prefab, type, popupUpgradeCompleted, "dps"); // caso particolare, devo mappare da damage a dps per la traduzione e tooltip
			}
			if (s == "hp") { 					
				AddStat(s, original.stats.hp, mod.stats.hp, grid_stats, stat_prefab, type,popupUpgradeCompleted);
			}
		}
		
		grid_stats.repositionNow = true;
	}

	public static void ability (Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab, bool isMaxLevel, bool popupUpgradeCompleted = false){
		
		// Clearing happens before the null check in powerup, so a null ability leaves the grid
		// empty.
		NGUITools.DestroyChildren(grid_stats.transform);

		powerup(ability, ability_level, grid_stats, stat_prefab, isMaxLevel, popupUpgradeCompleted);

		grid_stats.repositionNow = true;
	}
	

	/** legge i parametri delle visualStat e li assegna alle label */
	public static void powerup(Messages.UnitPower ability, int ability_level, UIGrid grid_stats, GameObject stat_prefab, bool isMaxLevel, bool popupUpgradeCompleted = false) {
        if (ability == null)
        {
            return;
        }
		var ps = ability.visualStats;
        foreach (var o in ps.Where(o => o != null))
		{
			// value1 is the current level's entry and value2 the next one, or value1 at max level;
			// so ability_level must be at least 1 and, below max, less than the count of levels.
			float value1 = ability.levels [ability_level - 1];
			float value2 = !isMaxLevel ? ability.levels [ability_level] : value1;
			
			string resultFormula = o.text;
			
			int bonus = 0;
			if (!string.IsNullOrEmpty (o.text_parameters)) {
				try {
					var parser = new B83.ExpressionParser.ExpressionParser ();

					// text da visualizzare
					string result = o.text_parameters;
					
					// With {L}, the formula is evaluated once per level value; e.g. 10*{L} with
					// values 2 and 3 gives text 20 and bonus 10. Without it, text_parameters is
					// shown as given with bonus 0.
					if (result.Contains ("{L}")) {
						string formula = o.text_parameters.Replace ("{L}", "L");
						
						var expression = parser.EvaluateExpression (formula);
						
						expression.Parameters ["L"].Value = value1;
						double return1 = expression.Value;
						result = return1.ToString ();
						
						expression.Parameters ["L"].Value = value2;
						double return2 = expression.Value;
						
						bonus = Mathf.RoundToInt((float)(return2 - return1));
						
					} else {
						bonus = 0;
					}
					
					// risultato della parsificazione del testo da visualizzare
					resultFormula = InGame.Utils.LocUtils.Localize (o.text, result);
				} catch (Exception e) {
					Debug.LogError ("ShowStats : Error evaluating text=" + o.text + ", text_params=" + o.text_parameters + ", message=" + e.Message);
				}

			} else {
				resultFormula = InGame.Utils.LocUtils.Localize (o.text);
			}
			
			string icon = "icon_" + o.icon;

			bool showArrowsUpgrade = Model.Unit.isUpgradePowerReady (CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
            // The power readiness check fills the upgradeIsReady slot, and popupUpgradeCompleted
            // fills the showArrowsUpgrade slot.
            AddStat(icon, resultFormula, bonus, o.text_tooltip, grid_stats, stat_prefab, type.powerup, showArrowsUpgrade, popupUpgradeCompleted);
		}
	}
	
    //crea un nuova label sopra il nodo powerup_stas_value
	private static void AddStat(string s, int value, int valueMod, UIGrid grid_stats, GameObject stat_prefab, type type, bool popupUpgradeCompleted = false, string specialtooltip = null){
		
		string icon = (s == "magicdps") ? "icon_magic_damage" : "icon_" + s;
		
		// specialtooltip renames the text and tooltip key but not the icon: damage with dps gives
		// icon_damage and TID_TOOLTIP_DPS.
		string t = (!string.IsNullOrEmpty (specialtooltip)) ? specialtooltip : s;
		string v = HeroStatsTexts.statsText(t, value.ToString(), 0f);
		string tooltip = "TID_TOOLTIP_" + t.ToUpper();
		
		// E.g. hp 120 now and 135 next gives an upgrade of 15.
		int upgradevalue = valueMod - value;
		
		bool upgradeIsReady = false;
		switch (type) {
		case ShowStats.type.unit:
			upgradeIsReady = Model.Unit.isUpgradeUnitReady (CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
			break;
		case ShowStats.type.powerup:
			upgradeIsReady = Model.Unit.isUpgradePowerReady (CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
			break;
		case ShowStats.type.cloned_unit:
			upgradeIsReady = Model.Unit.isUpgradePowerReady (CurrentHero.id, PlayerProfile.Instance.data, Lanes.Content.Parser);
			break;
		}

        // After a completed upgrade the row is always treated as ready.
        if (popupUpgradeCompleted)
            upgradeIsReady = true;

        AddStat(icon, v, upgradevalue, tooltip, grid_stats, stat_prefab, type, upgradeIsReady, popupUpgradeCompleted);
	}

	private static void AddStat(string icon, string text, int upgrade, string tooltip, UIGrid grid_stats, GameObject stat_prefab, type type, bool upgradeIsReady /* ha sblocco/upgrade pronto */, bool showArrowsUpgrade) {
		GameObject stat = NGUITools.AddChild(grid_stats.gameObject, stat_prefab);
		
		stat.transform.FindChild("icon").GetComponent<UISprite>().spriteName = icon;
		stat.GetComponent<UILabel>().text = text;
		stat.GetComponent<Tooltip>().tidText = tooltip;

		Transform upgrade_view = stat.transform.FindChild("upgrade");
		upgrade_view.GetComponent<UILabel>().text = "  +" + upgrade.ToString();
		upgrade_view.gameObject.SetActive (false);
		// Placed just after the printed width of the main label, which is why that text is set
		// first.
		upgrade_view.localPosition = new Vector3 (stat.GetComponent<UILabel>().printedSize.x, upgrade_view.localPosition.y);

		stat.GetComponent<StatController> ().type = type;
		// The upgrade label stays hidden here; whether there is an upgrade, the readiness and the
		// arrow flag go to the StatController.
		stat.GetComponent<StatController> ().hasUpgrade = upgrade != 0;
		stat.GetComponent<StatController> ().upgradeIsReady = upgradeIsReady;
		stat.GetComponent<StatController> ().showArrowsUpgrade(showArrowsUpgrade);
	}
}
