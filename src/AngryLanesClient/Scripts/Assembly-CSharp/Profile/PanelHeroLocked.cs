/*
 * Fills the panel shown for a hero the player has not unlocked. It takes the name, token icon,
 * unlock requirement text and rarity from the unit data of CurrentHero.id. OnEnable hides the icon
 * scroll view and navigation button, and createPanel shows the icons again once they are filled.
 */
using UnityEngine;
using Lanes;

public class PanelHeroLocked : MonoBehaviour {
	public GameObject body_req_parent;

	public UILabel unit_name;
	public GameObject scrollViewIcons;
	public UILabel rarity;
	public UISprite token_icon;
	public GameObject navigationInfoButton;

	private string token_name;


	void OnEnable(){
		navigationInfoButton.SetActive(false);
		scrollViewIcons.SetActive(false);
	}

	/// <summary>
	/// Only the navigation button is restored here; the scroll view is shown again by
	/// populatePopup.
	/// </summary>
	void OnDisable(){
		navigationInfoButton.SetActive(true);
	}

	/// <summary>
	/// token_name must be set before populatePopup runs, because it is used as the key into
	/// Content.Tokens.
	/// </summary>
	public void createPanel(){

		unit_name.text = InGame.Utils.LocUtils.Localize(Content.UnitsData[CurrentHero.id].name);
		token_name = Lanes.Content.UnitsData[CurrentHero.id].token_name;
		token_icon.spriteName = token_name +"_token2d";
		populatePopup();
		// Runs after populatePopup has activated the scroll view, so the grid is filled on an
		// active object.
		scrollViewIcons.GetComponent<FillGridIconsDescHero>().populateIcons();
		string rarityColor = HeroStatsTexts.setColorRarity(Content.UnitsData[CurrentHero.id].rarity);
		rarity.text = rarityColor + HeroStatsTexts.setRarity(Content.UnitsData[CurrentHero.id].rarity, Content.UnitsData[CurrentHero.id].category);
		// Replaces the plain name set at the start with the version that has the rarity color tag
		// in front.
		unit_name.text = rarityColor + InGame.Utils.LocUtils.Localize(Content.UnitsData[CurrentHero.id].name);
	}

	void populatePopup(){
		body_req_parent.SetActive(true);
		scrollViewIcons.SetActive(true);

		// The localized token name is passed as the argument of the unlock text.
		body_req_parent.GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize("TID_UNLOK_PARENT_TEXT",InGame.Utils.LocUtils.Localize(Lanes.Content.Tokens[token_name].name));
	}
}
