/*
 * Shows a hero's new level and the damage and HP gained by the level just reached, worked out by
 * applying the previous and current level modifiers to copies of the unit's base description. When
 * the popup closes, it opens the XP panel if new XP is waiting.
 */
using UnityEngine;
using Lanes;

public class PopupLevelUpComplete : MonoBehaviour
{
    public UILabel newLevel;
    public UI2DSprite unit_avatar;
    public UILabel unit_new_dps;
    public UILabel unit_new_hp;
    public UIGrid grid_stats;

    public UISprite icon_damage;

    void OnEnable()
    {
        displayNewStats(CurrentHero.id);
    }

    /// <summary>
    /// Chains the XP panel after this popup, so the two popups do not show at once.
    /// </summary>
    void OnDisable()
    {
        if (XPController.Instance.isNewXP())
            XPController.Instance.showPanel();
    }

    void displayNewStats(string hero_name)
    {
        // The level is changed below, so this works on the Copy() result rather than on the
        // profile record.
        ServiceMessages.Unit unit = Model.Unit.FindUnit(hero_name, PlayerProfile.Instance.data, false).Copy();
        newLevel.text = unit.level.ToString();
		unit_avatar.sprite2D = unit.GetAvatarS(Lanes.Avatar.Hud);

        Messages.UnitDescription unit_stat_new = Lanes.CoreContent.Units[hero_name].Copy();
        Messages.UnitDescription unit_stat_next = Lanes.CoreContent.Units[hero_name].Copy();

        // The unit already has its new level, so unit_stat_new gets the previous level's stats.
        // For example, a level 5 unit puts level-4 stats in unit_stat_new and level-5 stats in
        // unit_stat_next, and the labels show the level-4 value plus the gain.
        unit.level = unit.level - 1;
        Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, unit_stat_new);

        unit.level = unit.level + 1;
        Lanes.CoreContent.ContentParser.ApplyLevelModifiers(unit, unit_stat_next);

		// Magic damage takes priority over physical dps whenever it is above zero, as in the
		// upgrade panel.
		if (unit_stat_new.stats.magic_dps > 0) {
			unit_new_dps.text = HeroStatsTexts.upgradeStatsText(unit_stat_new.stats.magic_dps, unit_stat_next.stats.magic_dps, true);
			unit_new_dps.GetComponent<Tooltip>().text = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_MAGICDPS");
			if (icon_damage == null) {
				unit_new_dps.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_magic_damage"; 
			}
			else {
				icon_damage.spriteName = "icon_magic_damage";
			}
		} else {
            unit_new_dps.text = HeroStatsTexts.upgradeStatsText(unit_stat_new.stats.dps, unit_stat_next.stats.dps, true);
			unit_new_dps.GetComponent<Tooltip>().text = InGame.Utils.LocUtils.Localize("TID_TOOLTIP_DPS");
			if (icon_damage == null) {
				unit_new_dps.gameObject.GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_damage"; 
			}
			else {
				icon_damage.spriteName = "icon_damage";
			}
		}
		
        unit_new_hp.text = HeroStatsTexts.upgradeStatsText(unit_stat_new.stats.hp, unit_stat_next.stats.hp, false);

        // Lays out the stat grid again after its labels have changed.
        grid_stats.repositionNow = true;
    }
}
