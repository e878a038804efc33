/*
 * On enable, fills the hero description icon grid for CurrentHero.id. It sets the element and
 * category icons with localized labels, and shows the magic, anti-magic and piercing badges only
 * when the unit's stats have them. It also sets the ability or minion icon with its short label.
 */
using UnityEngine;
using Lanes;
using System;
using Messages ;
using Common;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class FillGridIconsDescHero : MonoBehaviour {

	public UIGrid gridIcons;
	public GameObject element;
	public GameObject category;
	public GameObject magic;
	public GameObject antimagic;
	public GameObject piercing;
	public GameObject powerup;
	public GameObject powerup_base;
	public GameObject auto;

	void OnEnable() {
					
		populateIcons();
	}

	public void populateIcons(){

		// Reset both before and after Reposition, so the scroll view returns to its start once
		// hidden badges leave the layout.
		gameObject.GetComponent<UIScrollView>().ResetPosition(false);

		// Both keys come from the element enum name, lower-cased for the sprite and kept as is for
		// the localization key.
		element.GetComponent<UISprite>().spriteName = "material_"+Content.UnitsData[CurrentHero.id].element.ToString().ToLower();
		element.GetComponentInChildren<UILabel>().text = LocUtils.Localize("TID_LEVEL_CHAR"+Content.UnitsData[CurrentHero.id].element.ToString());

		category.GetComponent<UISprite>().spriteName = UnitCategory.spriteName(CurrentHero.id);
		category.GetComponentInChildren<UILabel>().text = LocUtils.Localize(UnitCategory.tid(CurrentHero.id));

		UnitDescription unitDesc = CoreContent.Units[CurrentHero.id];
		
		magic.SetActive(unitDesc.stats.magic_dps > 0);
		magic.GetComponentInChildren<UILabel>(true).text = LocUtils.Localize("TID_TOOLTIP_MAGIC_DAMAGE");
		
		antimagic.SetActive(unitDesc.stats.magic_resistance > 0);
		antimagic.GetComponentInChildren<UILabel>(true).text = LocUtils.Localize("TID_TOOLTIP_MAGICRES");
		
		piercing.SetActive(unitDesc.stats.hitParams.shield_piercing);
		piercing.GetComponentInChildren<UILabel>(true).text = LocUtils.Localize("TID_TOOLTIP_PIERCING");


		bool isTotem = (Lanes.Content.UnitsData [CurrentHero.id].category == Common.Category.Invoker);
		
		string icon_folder = "Powerups/" + Lanes.Content.UnitsData [CurrentHero.id].prefab;
		string icon_name = (!isTotem)? "_powerup_icon" : "_minion";
		
		powerup.GetComponentInChildren<UITexture>().mainTexture = Resources.Load (icon_folder + icon_name) as Texture;		
		// Totem heroes hide the ability frame.
		powerup_base.SetActive (!isTotem);
		// The key is built from the upper-cased hero id, so id "abc" gives
		// "TID_ABC_POWERUP_SHORT".
		powerup.GetComponentInChildren<UILabel>().text = LocUtils.Localize( "TID_" + CurrentHero.id.ToUpper() + "_POWERUP_SHORT");

	
		gridIcons.Reposition();
		gameObject.GetComponent<UIScrollView>().ResetPosition(false);
	}
}
