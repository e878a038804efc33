/*
 * Shows what upgrading CurrentHero.id to the next level costs and gains. It shows the upgrade
 * time, the cost grid, the damage and HP gains, range and speed categories, and whether the
 * upgrade button is enabled. The stats are worked out by applying level modifiers to two copies of
 * the unit's base description, one at the current level and one at the next level. The popup
 * closes itself when UNIT_UPGRADED is broadcast.
 */
using UnityEngine;
using Lanes;
using InGame.Utils;

public class PanelUpgradeUnit : MonoBehaviour
{

    public GridBundles grid_requeriments;

    public UIGrid grid_stats_upgrade;
    public UILabel upgradeTime;
	/// <summary>
	/// Static, so it is shared by every instance. It holds the seconds of the last upgrade shown,
	/// or 0 when there was no upgrade entry.
	/// </summary>
	public static int upgradeTimeCost = 0;

    public UILabel unit_dps_mod_next;
    public UILabel unit_hp_mod_next;

    //Icons for stat tooltips
    public UILabel unit_speed_mod_next;
    public UILabel unit_range_mod_next;
    public UILabel unit_shield_mod_next;

    public UILabel unit_next_level;
    public UISprite icon_damage;
    public UIButton button;

    /// <summary>
    /// Reads the data again on each enable, so the popup always reflects the current hero and
    /// profile.
    /// </summary>
    void OnEnable()
    {
		string token_name = Lanes.Content.UnitsData[CurrentHero.id].token_name;
		string material_name = Lanes.Content.UnitsData[CurrentHero.id].element.ToString();
        displayUpgradeInfo(CurrentHero.id, token_name, material_name);
        Messenger.AddListener(MessengerEventsEnum.UNIT_UPGRADED, disablePopup);
    }

	void OnDisable(){
		Messenger.RemoveListener(MessengerEventsEnum.UNIT_UPGRADED, disablePopup);
	}
	
	void disablePopup(){
		gameObject.SetActive(false);
	}
	
	void displayUpgradeInfo(string hero_name, string token_name, string material_name){
		ServiceMessages.Upgrade up = Model.Unit.FindUpgrade(hero_name, PlayerProfile.Instance.data, Lanes.Content.Parser);
		// The level is raised further down, so this works on the Copy() result rather than on the
		// record held in the profile data.
		ServiceMessages.Unit unit = Model.Unit.FindUnit(hero_name, PlayerProfile.Instance.data).Copy();
		// With no upgrade entry, the time shows as zero seconds and the cost grid is not
		// reinitialized.
		upgradeTimeCost = up != null ? up.time : 0;
		upgradeTime.text = SetUpgradeTime(upgradeTimeCost);
        unit_next_level.text = InGame.Utils.LocUtils.Localize("TID_UPGRADE_TO_LEVEL")+ " " + (unit.level+1).ToString();

		if(up != null){
			grid_requeriments.Initialize(up.cost, hero_name);
		}


        //Static Unit stats
        Messages.UnitDescription unit_stat = Lanes.CoreContent.Units[hero_name].Copy();
		Messages.UnitDescription unit_next_stat = Lanes.CoreContent.Units[hero_name].Copy();

        //Apply upgrade modifiers to current stats
        Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, unit_stat);

        //Apply upgrade modifiers to next stats (upgrade modifier for next level - upgrade modifier for actual level)
		unit.level = unit.level + 1;
		// Applied after the level was raised by one. For example, a level 3 unit gives level-3
		// stats in unit_stat and level-4 stats in unit_next_stat.
		Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, unit_next_stat);

		// A unit with any magic damage shows magic dps and its icon; otherwise physical dps is
		// shown. Both get the per-second suffix.
		if (unit_stat.stats.magic_dps > 0) {
			unit_dps_mod_next.text = HeroStatsTexts.upgradeStatsText(unit_stat.stats.magic_dps, unit_next_stat.stats.magic_dps, true);
			unit_dps_mod_next.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize ("TID_TOOLTIP_MAGICDPS");
			// Without an assigned icon sprite, the sprite is taken from the child named "icon"
			// under the dps label.
			if (icon_damage == null) {
				unit_dps_mod_next.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_magic_damage"; 
			}		
			else {
				icon_damage.spriteName = "icon_magic_damage";
			}
		} else {
			unit_dps_mod_next.text = HeroStatsTexts.upgradeStatsText(unit_stat.stats.dps, unit_next_stat.stats.dps, true);
			unit_dps_mod_next.GetComponent<Tooltip>().tidText = InGame.Utils.LocUtils.Localize ("TID_TOOLTIP_DPS");
			if (icon_damage == null) {
				unit_dps_mod_next.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_damage"; 
			}
			else {
				icon_damage.spriteName = "icon_damage";
			}
		}
		
		unit_hp_mod_next.text = HeroStatsTexts.upgradeStatsText(unit_stat.stats.hp, unit_next_stat.stats.hp, false);

        // Range and speed show only the category word for the next level, not a gain.
        float range_value = unit_next_stat.stats.range;
        unit_range_mod_next.text = HeroStatsTexts.rangeStatsText(range_value);

        float speed_value = unit_next_stat.stats.speed;
        unit_speed_mod_next.text = HeroStatsTexts.speedStatsText(speed_value);

        //!! ->  -> Hardcoded exceptions <- <- !!//
        //Invokers don't have speed stats
        bool invokerException = Lanes.Content.UnitsData[hero_name].category == Common.Category.Invoker ? true : false;
        unit_speed_mod_next.gameObject.SetActive(!invokerException);
        //!! -> -> Hardcoded exceptions <- <- !!//
        //As for now, no unit has shield stats
        unit_shield_mod_next.gameObject.SetActive(false);

		// Asks the grid to lay out again, since child labels may have been shown or hidden above.
		grid_stats_upgrade.repositionNow = true;
		// The button state comes from CanUpgrade, which is checked separately from the cost shown.
		button.isEnabled = Model.Unit.CanUpgrade(hero_name, PlayerProfile.Instance.data, Content.Parser);
	}

    /// <summary>
    /// Turns a duration in seconds into countdown text through DateTimeTools.previewCountDown.
    /// </summary>
    private string SetUpgradeTime(int value)
    {
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(value);
        return DateTimeTools.previewCountDown(timeSpan);
    }
}
