/*
 * Each time the panel is enabled it refills the hero stats grid and sponsored level, then the
 * active powerup's stats, icon, title and description for CurrentHero.id.
 */
using UnityEngine;

public class SponsoredHeroProfile : MonoBehaviour {
	public UILabel current_level;
    public UIGrid grid_stats;
    public GameObject stats_prefab;
    public UITexture powerup_icon;
    public UILabel title_powerup;
    public UILabel desc_powerup;
	public UIGrid grid_powerup;

	void OnEnable(){
		initialize();
	}
	
	public void initialize(){
		HeroData();
		HeroPowerup();
	}

	private void HeroData(){
		// isMaxLevel true compares a level with itself, so no row gets an upgrade amount.
		ShowStats.unit(CurrentHero.id, grid_stats, stats_prefab, true, false, null, false);
		current_level.text = Model.Sponsored.GetLevel(PlayerProfile.Instance.data, CurrentHero.id).ToString();
	}

	private void HeroPowerup(){
		// Same here: with isMaxLevel true the next value equals the current one, so every bonus is
		// 0.
		ShowStats.ability(Lanes.CoreContent.Units[CurrentHero.id].active, Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data, false).power_level , grid_powerup, stats_prefab, true, false) ;
		powerup_icon.mainTexture = Resources.Load("Powerups/" + Lanes.Content.UnitsData[CurrentHero.id].prefab + "_powerup_icon") as Texture;
		desc_powerup.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[CurrentHero.id].powerup_desc );
		title_powerup.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[CurrentHero.id].powerup_title) ;
	}

}
