/*
 * Fills and shows the panel that follows a finished upgrade. For a totem it shows the minion's
 * avatar, level and unit stats; otherwise it shows the hero's powerup icon, power level and
 * powerup stats. Both branches compare the level before the upgrade with the one just reached.
 */
using UnityEngine;

/** PopupUpgradeAbilityComplete.cs
 * This class is used to populate a Popup/panel to show information about the powerup or unit upgrade
 */
public class PopupUpgradeAbilityComplete : MonoBehaviour {
	public UITexture icon;
    public GameObject icon_base;
    public UILabel level_value;
    public UI2DSprite avatar;
    
	public UIGrid grid_stats;
	public GameObject stat_prefab;
	
    void OnDisable()
    {
        // When the popup closes, the XP panel is shown if new XP is waiting.
        if (XPController.Instance.isNewXP())
            XPController.Instance.showPanel();
    }


    /** inizializza il pannello */
	public void Initialize (bool isTotem){

        if (isTotem)
        {
            ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false);
            icon.mainTexture = UnityEngine.Resources.Load("Powerups/" + Lanes.Content.UnitsData[CurrentHero.id].prefab + "_minion") as Texture;

            // The minion is found through the totems table by the hero unit's name, then looked up
            // with the totem flag set.
            string minionName = Lanes.Content.Parser.totems[unit.name].minion;
            ServiceMessages.Unit totemMinion = Model.Unit.FindUnit(minionName, PlayerProfile.Instance.data, true);
            avatar.sprite2D = Lanes.UnitExtensions.GetAvatarS(totemMinion, Lanes.Avatar.Hud);
            level_value.text = totemMinion.level.ToString();

            bool isMax = false;
            ShowStats.unit(minionName, grid_stats, stat_prefab, isMax, isTotem, null, true);
        }
        else
        {
            ServiceMessages.Unit unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false);
            avatar.sprite2D = Lanes.UnitExtensions.GetAvatarS(unit, Lanes.Avatar.Hud);
            icon.mainTexture = UnityEngine.Resources.Load("Powerups/" + Lanes.Content.UnitsData[CurrentHero.id].prefab + "_powerup_icon") as Texture;
            icon_base.SetActive(true);
            level_value.text = unit.power_level.ToString();

            bool isMax = false;
            // ShowStats.ability reads levels[prev_level - 1] and levels[prev_level]; for power
            // level 3 that compares entries 1 and 2, so power_level must be at least 2.
            int prev_level = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false).power_level - 1;
            ShowStats.ability(Lanes.CoreContent.Units[CurrentHero.id].active, prev_level , grid_stats, stat_prefab, isMax, true);
        }

		// Activated last so the panel is filled before it appears.
		gameObject.SetActive(true);
	}
}
