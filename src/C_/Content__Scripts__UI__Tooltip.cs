/*
 * Fills a tooltip for an enemy hero. Awake caches child widgets by fixed hierarchy paths, so those
 * children must exist. Initialize then sets the localized name, an "L" + level line, the powerup
 * icon and the category sprite, and Update pins the bar sprite depths every frame.
 */
using UnityEngine;
using System.Linq;

public class TooltipCtrl : MonoBehaviour 
{
	private UISprite healthBarSprite;
	private UISprite shieldBarSprite;
	private UISprite baseSprite;

	private UILabel nameLabel;
	private UILabel descrLabel;

	UITexture powerupTex;
	UISprite categorySprite;
	
	void Awake()
	{
		healthBarSprite = transform.Find("HealthBar").GetComponent<UISprite>();
		shieldBarSprite = transform.Find("ShieldBar").GetComponent<UISprite>();
		baseSprite = transform.Find("base").GetComponent<UISprite>();

		nameLabel = transform.Find("powerup1/Label_name").GetComponent<UILabel>();
        descrLabel = transform.Find("powerup1/Label_description").GetComponent<UILabel>();

		powerupTex = transform.Find ("powerup1/Icon Powerup").GetComponent<UITexture> ();
		categorySprite = transform.Find ("powerup1/icon category").GetComponent<UISprite> ();
	}
	
	public void Initialize(string heroName)
	{
		nameLabel.text = InGame.Utils.LocUtils.Localize(
			Lanes.Content.UnitsData[heroName].name);

		// Takes the first player config on the enemy team; the hero is then looked up by name
		// among that player's units.
		var enemyConfig =
			GameManager.Instance.gameInfo.playersConfig
				.Where(p => p.connection.team == GameManager.Instance.GetEnemyTeam())
				.FirstOrDefault();

		var myHero = enemyConfig.units.Find(o => o.name == heroName);

		descrLabel.text = "L" + myHero.level;

		// Builds the path as "Powerups/" + the unit's prefab name + "_powerup_icon". The as-cast
		// yields null if the asset is missing or not a Texture.
		powerupTex.mainTexture = Resources.Load ( "Powerups/" + Lanes.Content.UnitsData[myHero.name].prefab+"_powerup_icon") as Texture;

		categorySprite.spriteName = UnitCategory.spriteName (heroName);

	}

	void Update ()
	{
		NormalizeHealthDepths ();
	}

	/// <summary>
	/// Reapplied every frame, so any depth change made elsewhere is undone on the next Update,
	/// keeping both bars one step above the base.
	/// </summary>
	void NormalizeHealthDepths()
	{
		baseSprite.depth = 40;
		healthBarSprite.depth = 41;
		shieldBarSprite.depth = 41;
	}
}
