/*
 * Displays one lobby slot: the hero's avatar sprite, its localized name when the tier is 0, and an
 * element colour marker.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;

public class WarLobbySlotController : MonoBehaviour
{
	public UI2DSprite heroIcon;
	public UILabel level_value;
	public bool isInvoker;
	public GameObject[] colors;

	void ResetValues(){
		if (level_value != null) {
			level_value.text = string.Empty;
		}
		
		heroIcon.sprite2D = null;
	}

	void SetElementColor(string hero_name){
		// Needs at least three marker objects, ordered water, nature, fire; with fewer, the
		// markers stay untouched.
		if (colors.Length < 3)
			return;
		foreach(GameObject o in colors ) {
			o.SetActive(false);
		}

		var element = Inventory.CardController.GetElement (hero_name);

		// Any other element leaves every marker off.
		switch (element) {
		case "water":
			colors[0].SetActive(true);
			break;
		case "nature":
			colors[1].SetActive(true);
			break;
		case "fire":
			colors[2].SetActive(true);
			break;
		default:
			break;
		}
	}

	public void SetHeroIconWarLobby(string heroName, int tier, int level)
	{

        Unit hero = Model.Unit.FindUnit(heroName, PlayerProfile.Instance.data);

        heroIcon.sprite2D = hero.GetAvatarS(isInvoker ? Lanes.Avatar.Default : Lanes.Avatar.Default);

		if (level_value != null){
			// The name is shown only for tier 0; for other tiers the label keeps its previous
			// text.
			if (tier == 0)
				level_value.text = InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[heroName].name);
		}

		SetElementColor(heroName);
	}

	void OnClick ()
	{
	}
}
