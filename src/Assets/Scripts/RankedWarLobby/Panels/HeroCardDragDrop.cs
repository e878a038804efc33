/*
 * Lets a hero card move by drag between the deck and the team of the edit-team panel. A drag
 * starts only for draggable cards and broadcasts its direction with the card's tier. Dropping on a
 * draggable card of the same tier on the other side swaps the two cards: each moves under the
 * other's grid, takes that side's scale and takes the other's entry in the panel's card pool.
 */
using UnityEngine;

public class HeroCardDragDrop : UIDragDropItem
{
	public float scaleInDeck = 1f;
	public float scaleInTeam = 1f;

	HeroCardManager card;

	protected override void Awake()
	{
		base.Awake ();
		card = GetComponent<HeroCardManager> ();
	}

	protected override void OnDragDropStart()
	{
		if (!card.isDraggable ()) {
			// Clearing mDragging keeps the base class from carrying on with a drag of a card that
			// may not move.
			mDragging = false;
			return;
		}
		base.OnDragDropStart ();
		card.startDragging (true);
		Messenger<int>.Broadcast (card.isInTeam ? MessengerEventsEnum.DRAG_TEAM_TO_DECK : MessengerEventsEnum.DRAG_DECK_TO_TEAM, card.getTier ());
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		base.OnDragDropRelease (surface);
		card.startDragging (false);

		var other = surface == null ? null : surface.GetComponentInParent<HeroCardManager> ();
		// Swap takes the deck card first, so the arguments are ordered by which card is in the
		// team.
		if (other != null && other != card && other.isInTeam != card.isInTeam && other.getTier () == card.getTier () && other.isDraggable ())
			Swap (card.isInTeam ? other : card, card.isInTeam ? card : other);

		Messenger.Broadcast (MessengerEventsEnum.RESET_ALL_TWEENS);
	}

	static void Swap(HeroCardManager fromDeck, HeroCardManager inTeam)
	{
		var panel = PanelEditTeam.Instance;
		// The slot is read before the deck card joins the grid, so the deck card lands exactly
		// where the team card was.
		var teamSlot = inTeam.transform.GetSiblingIndex ();

		fromDeck.transform.parent = panel.grid_team.transform;
		fromDeck.transform.SetSiblingIndex (teamSlot);
		fromDeck.isInTeam = true;
		float scale = fromDeck.GetComponent<HeroCardDragDrop> ().scaleInTeam;
		fromDeck.transform.localScale = new Vector3 (scale, scale, 1f);

		inTeam.transform.parent = panel.DeckGrid (inTeam.heroName).transform;
		inTeam.isInTeam = false;
		inTeam.restoreSiblingIndex ();
		scale = inTeam.GetComponent<HeroCardDragDrop> ().scaleInDeck;
		inTeam.transform.localScale = new Vector3 (scale, scale, 1f);

		var pool = panel.cardsPool;
		int a = pool.IndexOf (fromDeck.gameObject), b = pool.IndexOf (inTeam.gameObject);
		pool [a] = inTeam.gameObject;
		pool [b] = fromDeck.gameObject;

		panel.grid_team.repositionNow = true;
		panel.DeckGrid (inTeam.heroName).repositionNow = true;
	}
}
