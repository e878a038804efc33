/*
 * Lays out the team-editing screen, with the current army's hero cards in a team grid and the
 * other cards in deck grids; drag events can scroll the deck. Every grid draws from a single pool
 * of card objects keyed by object name: addCard either moves a pooled card to a grid or creates a
 * new one. The first enable initializes and populates the grids, then scales and repositions them
 * at the end of the frame; later enables only repopulate. On disable, the cards flagged as in the
 * team are sent to the server as an ArmyUpdate and applied locally.
 */
using ServiceMessages;
using Lanes;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public partial class PanelEditTeam : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to whichever instance woke most recently.
	/// </summary>
	public static PanelEditTeam Instance { get; private set; }

    public UIWidget Container_Height;

	public UIGrid grid_invokers;
	public UIGrid grid_titans;
	public UIGrid grid_heroes;
	public UIGrid grid_team;
	public GameObject HeroCardPrefab;
    public UITable table;
    public UIScrollView scroll;

    public GameObject teamSlots;
    private float scaleInDeck;
    private float scaleInTeam;

    private bool scaleAdaptationDone;
    private bool deckSiblingsIndexDone;

	private bool bInit;

	/// <summary>
	/// Holds each card created by addCard, named by card name; because lookup is by name, addCard
	/// creates at most one object per name.
	/// </summary>
	public List<GameObject> cardsPool = new List<GameObject>();

	internal struct UnitAndDesc
	{
		internal Unit unit;
		internal UnitData desc;

		internal UnitAndDesc(Unit unit, UnitData desc)
		{
			this.unit = unit;
			this.desc = desc;
		}
	}

	void Awake()
	{
		Instance = this;

		// Clears any cards placed in the grids in the editor, so only pooled cards added at
		// runtime remain.
		NGUITools.DestroyChildren(grid_invokers.transform);
		NGUITools.DestroyChildren(grid_titans.transform);
		NGUITools.DestroyChildren(grid_heroes.transform);
		NGUITools.DestroyChildren(grid_team.transform);

        scaleAdaptationDone = false;
		bInit = false;
	}

	void OnEnable()
	{
		Messenger<int>.AddListener (MessengerEventsEnum.DRAG_TEAM_TO_DECK, scrollToGrid);

		// Refreshed on each open; AdsController.instance and the profile data must already exist
		// at this point.
		AdsController.instance.isAdAvailable = Model.Sponsored.isAvailable (PlayerProfile.Instance.data, Content.Parser);

		// Only the first enable resets the scroll and schedules the scale-and-reposition pass;
		// later enables reuse the pooled cards.
		if (!bInit) {
			initialize ();
		} else {
			populate ();
		}
	}
		
	void OnDisable()
	{
		Messenger<int>.RemoveListener (MessengerEventsEnum.DRAG_TEAM_TO_DECK, scrollToGrid);
		// Saving on disable means that closing the panel commits whatever team the cards currently
		// show.
		updateArmy ();
	}

	#region Initialization

	private void initialize ()
	{
		scroll.ResetPosition ();
		populate ();
        StartCoroutine(repositionAll());
		bInit = true;
	}

	private void populate ()
	{
		PopulateTeam ();
		PopulateDeck ();
        setDeckSiblingsIndex ();
	}

	private void PopulateTeam()
	{
		// currentArmy is used directly as an index, so it must be within the armies range.
		var army = (PlayerProfile.Instance.data.armies [PlayerProfile.Instance.data.currentArmy]);

		foreach(string hero in army.heroes) 
		{
			var cardGO = addCard (grid_team, hero);
			cardGO.GetComponent<HeroCardManager> ().initialize (hero);
			// updateArmy later reads this flag to build the team list.
			cardGO.GetComponent<HeroCardManager> ().isInTeam = true;
		}
	}

    private IEnumerator repositionAll()
    {
		// Waiting until the end of the frame lets the newly added cards exist before the grids and
		// the table are laid out.
		yield return new WaitForEndOfFrame ();
        if (!scaleAdaptationDone)
        {
            adaptToCanvas();
        }

        grid_heroes.repositionNow = true;
		grid_invokers.repositionNow = true;
		grid_team.repositionNow = true;
		grid_titans.repositionNow = true;
        table.repositionNow = true;

        scroll.ResetPosition();
    }

    private GameObject addCard(UIGrid current_grid, string cardName)
	{
		GameObject cardGO = null;

		// A pooled card is matched by name, so an existing card moves between grids instead of
		// being duplicated.
		cardGO = cardsPool.Find(u => u.name == cardName);
		if (cardGO == null) {
			cardGO = NGUITools.AddChild (current_grid.gameObject, HeroCardPrefab);
			cardGO.name = cardName;
			cardsPool.Add (cardGO);
		} else {
			cardGO.transform.parent = current_grid.transform;
			cardGO.GetComponent<HeroCardManager> ().restoreSiblingIndex ();
		}

		return cardGO;
	}

	private void updateArmy()
	{
		// The team order follows the pool's order, not the grid layout.
		var heroes = cardsPool.Where(u => u.GetComponent<HeroCardManager>().isInTeam == true).Select(u => u.name).ToList();

        var msg = new ArmyUpdate();
		msg.index = PlayerProfile.Instance.data.currentArmy;
        msg.heroes = Model.Army.lastArmyValidation (heroes, PlayerProfile.Instance.data, Content.Parser);//no need to check heroes nb just check Army validity
		var m = Message.Create ("ArmyUpdate");
		msg.Serialize (m);
		ClientSession.instance.Send (m);
		// The same message is applied to the local profile right after sending.
		Model.Army.OnArmyUpdate (m, PlayerProfile.Instance.data, Content.Parser);
	}
	#endregion

	#region Scrolling
	private void scrollToGrid(int tier)
	{
		// Does nothing when a card of this tier can already be dragged within the screen.
		if (!ShouldScroll(tier))
			return;
		
		var gridName = string.Empty;
		switch (tier)
		{
		// Tiers 0, 1 and 2 map to the totem, hero and titan lines; any other tier leaves the name
		// empty.
		case 0: gridName = "Line Totems"; break;
		case 1: gridName = "Line Heroes"; break;
		case 2: gridName = "Line Titans"; break;
		}

		var gridTransform = transform.FindDeepChild(gridName);
		// The grid's position in the scroll view's local space; its negated x becomes the spring's
		// target x, while y keeps the current position.
		var v = scroll.transform.InverseTransformPoint(gridTransform.transform.position);

		// Removes any SpringPosition left from an earlier scroll before a new one is added.
		OnSpringFinished();
		var spring = scroll.gameObject.GetComponent<SpringPanel>();
		if(spring == null || !spring.enabled) // hack to avoid conflicts
		{
			var sp = scroll.gameObject.AddComponent<SpringPosition>();
			sp.target.x = -v.x;
			sp.target.y = scroll.gameObject.transform.localPosition.y;
			sp.onFinished += OnSpringFinished;
		}
	}
	
	void OnSpringFinished()
	{
		// Destroys every SpringPosition on the scroll object; it also serves as the onFinished
		// callback.
		var springs = scroll.gameObject.GetComponents<SpringPosition>();
		for (var i = 0; i < springs.Count(); i++)
			Destroy(springs[i]);
	}

	private bool ShouldScroll(int tier)
	{
		// checks if the cards in `tier` are draggable in the visible area of the screen, so as
		// to not scroll the deck if no drag is possible. that's a little hard to explain and hard
		// to look at, but this works fine.
        int screenWidth = UICamera.currentCamera.pixelWidth;

		foreach (GameObject cardGO in cardsPool) {

			var card = cardGO.GetComponent<HeroCardManager> ();
			// ignore card if in team or wrong tier
			if (card.isInTeam || card.getTier() != tier)
				continue;
			// ignore card if not draggable
			if (!card.isDraggable ()) 
				continue;

			// check the different positions
			Vector3 x = cardGO.gameObject.transform.position;
			Vector3 v = UICamera.currentCamera.WorldToScreenPoint (x);

			// the card can be dragged, so don't scroll
			if (v.x >= 0 && v.x <= screenWidth) {
				return false;
			}
		}

		// nothing is dragable on screen, so scrolling would help
		return true;
	}
	#endregion
	
	#region Scaling
	private void adaptToCanvas()
	{
        // Scales against a 720-pixel reference height: a 1080-high container gives 1.5 for deck
        // cards and 1080 * 0.7 / 720 = 1.05 for team slots.
        int fullheight = Container_Height.height;
        int androidHeight = 720;
       
        scaleInDeck = (float)fullheight / androidHeight;
        table.transform.localScale = new Vector3(scaleInDeck, scaleInDeck, 1);
        scaleInTeam = (float)(fullheight * 0.7) / androidHeight; // 0.7 is 'ratio of pixel' amoung team card and deck card
        teamSlots.transform.localScale = new Vector3(scaleInTeam, scaleInTeam, 1);
        setNewScales();
        scaleAdaptationDone = true;
    }

    private void setNewScales()
    {
        foreach (GameObject card in cardsPool)
        {
            // Only cards already in the pool receive these scales.
            card.GetComponent<HeroCardDragDrop>().scaleInDeck = scaleInDeck;
            card.GetComponent<HeroCardDragDrop>().scaleInTeam = scaleInTeam;
        }
    }
	#endregion
}
