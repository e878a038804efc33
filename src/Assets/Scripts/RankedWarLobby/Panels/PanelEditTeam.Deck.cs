/*
 * Builds the deck half of the edit-team panel and records the deck cards' sibling indices once. A
 * profile unit gets a card in its tier's grid when it has content data and is not a hero of the
 * current army. Units with a level above 0 come first, and each group follows content order.
 */
using Lanes;
using System.Linq;
using UnityEngine;

public partial class PanelEditTeam
{
	#region Deck

	private void PopulateDeck()
	{
		var profile = PlayerProfile.Instance.data;
		var army = profile.armies [profile.currentArmy];

		var deck = profile.units
			.Where (u => !army.heroes.Contains (u.name) && Content.UnitsData.ContainsKey (u.name))
			.Select (u => new UnitAndDesc (u, Content.UnitsData [u.name]))
			.OrderBy (c => c.unit.level == 0)
			.ThenBy (c => c.desc.order);

		foreach (var card in deck) {
			var cardGO = addCard (DeckGrid (card.unit.name), card.unit.name);
			var manager = cardGO.GetComponent<HeroCardManager> ();
			manager.initialize (card.unit.name);
			manager.isInTeam = false;
		}
	}

	private void setDeckSiblingsIndex()
	{
		if (deckSiblingsIndexDone)
			return;
		foreach (GameObject cardGO in cardsPool) {
			var manager = cardGO.GetComponent<HeroCardManager> ();
			if (!manager.isInTeam)
				manager.DeckSiblingIndex = cardGO.transform.GetSiblingIndex ();
		}
		deckSiblingsIndexDone = true;
	}

	public UIGrid DeckGrid(string heroName)
	{
		switch (Model.Unit.GetTier (heroName, Content.Parser)) {
		case Model.Unit.Tier.Totem: return grid_invokers;
		case Model.Unit.Tier.Titan: return grid_titans;
		default: return grid_heroes;
		}
	}

	#endregion
}
