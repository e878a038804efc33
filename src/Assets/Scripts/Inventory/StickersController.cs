/*
 * Fills the inventory's unit list, split into invokers, titans and heroes, each with its own grid
 * and an unlocked/total counter. Populate runs on every enable: it moves all existing cards into a
 * pool, then reuses or creates one card per available unit. On the next Update the grids and
 * scroll view are repositioned after 0.1 seconds, and the view springs to the first new unit. The
 * same spring scroll can be requested by the SPRING_POSITION event. Outside the tutorial, any
 * mouse press cancels a running spring.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;

namespace Inventory {
	[System.Serializable]
	public class CurrentMaxLabel {
		public UILabel current;
		public UILabel max;
		public int iCurrent;
		public int iMax;

		public void Init() {
			current.text = iCurrent.ToString();
			max.text = iMax.ToString();
		}

		public void Clear () {
			iCurrent = 0;
			iMax = 0;
		}
	}

	[System.Serializable]
	public class UnitCategoryData {
		public CurrentMaxLabel amount;
		public GameObject grid;
		/// <summary>
		/// Not read by the shown code.
		/// </summary>
		public Bounds initial_bounds;

		public void Init() {
			amount.Init();
			grid.GetComponent<UIGrid>().Reposition();
		}

		/// <summary>
		/// Unparenting removes child 0 each time, so the loop ends once the grid is empty; the
		/// cards go to the pool, not destroyed.
		/// </summary>
		public void Clear ( List<GameObject> cardsPool ) {
			while (grid.transform.childCount > 0) {
				GameObject card = grid.transform.GetChild(0).gameObject;
				card.transform.parent = null;
				cardsPool.Add( card );
			}
			amount.Clear();
		}
	}

	public class StickersController : MonoBehaviour {
		public GameObject cardPrefab;

		public UnitCategoryData invokers;
		public UnitCategoryData titans;

		public UnitCategoryData heroes;

		public UIScrollView scrollView;

		/// <summary>
		/// Cards detached by Clear, taken from the end by Populate before any new card is
		/// instantiated.
		/// </summary>
		List<GameObject> cardsPool = new List<GameObject>();

		/// <summary>
		/// False after Populate, which makes the next Update do the delayed layout and scroll once.
		/// </summary>
		bool bUpdateDone;

		public UITable table;
		/// <summary>
		/// Name of the first new unit found by Populate, or empty when none.
		/// </summary>
		string scrollToNew;

		private bool scrollViewReposition;

		void Start() {
			Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.SPRING_POSITION, OnSpringPosition);
		}

		void OnDestroy() {
			Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.SPRING_POSITION, OnSpringPosition);
		}

		

		void OnEnable() {
			// Re-enables the inventory badge recalculation in InventoryNotifications.
			Messenger<bool>.Broadcast( MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true );
			scrollToNew = string.Empty;
			Populate ();
		}

		void Awake() {
			// Clears the grids of any children present before the first Populate.
			NGUITools.DestroyChildren(invokers.grid.transform);
			NGUITools.DestroyChildren(titans.grid.transform);
			NGUITools.DestroyChildren(heroes.grid.transform);
			scrollViewReposition = true;
		}

		void Update() {
			if(!bUpdateDone) {
                if(scrollViewReposition)
                    StartCoroutine(refreshScroll());
                StartCoroutine(refreshGrid());
				// Scrolls without the tutorial lock, so the spring finish only removes the spring.
				if ( scrollToNew != string.Empty) {
					Common.Parameters parameters = new Common.Parameters();
					parameters.Add("hero", scrollToNew);
					parameters.Add("tutorial", "false");
					OnSpringPosition(parameters);
				}
                bUpdateDone = true;
			}
			// A click outside the tutorial destroys running springs, so the player can take over
			// scrolling at once.
			if (!Tutorial.Instance || !Tutorial.Instance.enabled) {
				if(Input.GetMouseButtonDown(0)) {
					OnSpringFinished();
				}
			}
		}

        /// <summary>
        /// Runs only the first time after Awake; later Populates reposition the grids but keep the
        /// scroll position.
        /// </summary>
        System.Collections.IEnumerator refreshScroll()
        {
            yield return new WaitForSeconds(0.1f);
            scrollView.ResetPosition(false);
            table.repositionNow = true;
            scrollViewReposition = false;
        }

        System.Collections.IEnumerator refreshGrid() {
            yield return new WaitForSeconds(0.1f);
			invokers.grid.GetComponent<UIGrid>().Reposition();
			titans.grid.GetComponent<UIGrid>().Reposition();
			heroes.grid.GetComponent<UIGrid>().Reposition();

        }

		void Populate () {
			invokers.Clear(cardsPool);
			titans.Clear(cardsPool);
			heroes.Clear(cardsPool);

			ServiceMessages.PlayerProfileData profile = PlayerProfile.Instance.data;

			// Units missing from CoreContent are logged and skipped, and units that are not
			// available are skipped without counting.
			foreach (Unit unit in profile.units) {
				if (!CoreContent.Units.ContainsKey(unit.name)) {
					Debug.LogWarning("Unit not found in CoreContent: " + unit.name);
					continue;
				}

				if (!unit.isAvailable())
					continue;

				if (unit.isNew && scrollToNew == string.Empty)
					scrollToNew = unit.name;

				UnitData data = Content.UnitsData[unit.name];

				UnitCategoryData category_data = null;

				// All three titan categories share the titans grid; any category not listed goes
				// to heroes.
				switch (data.category) {
					case Common.Category.Invoker:
						category_data = invokers;
						break;
					case Common.Category.TitanDps: 
					case Common.Category.TitanSupport: 
					case Common.Category.TitanTank:
						category_data = titans;
						break;
					default:
						category_data = heroes;
						break;
				}

				GameObject card = null;

				if (cardsPool.Count > 0) {
					card = cardsPool.Last();
					cardsPool.RemoveAt(cardsPool.Count-1);
					// Reused cards are reparented into the new category, since the pool mixes
					// cards from all grids.
					card.transform.parent = category_data.grid.transform;
				} else {
					card = NGUITools.AddChild(category_data.grid, cardPrefab);
				}
				// Card names follow "card_<unit>" so OnSpringPosition can find them with the same
				// CardName.
				card.name = CardName(unit.name);
				card.GetComponent<CardController>().InitWithUnit(unit, profile);
				// iMax counts every listed unit, iCurrent only unlocked ones (level above 0).
				category_data.amount.iMax ++;
				if (unit.level > 0)
					category_data.amount.iCurrent ++;
			}
	
			invokers.Init();
			titans.Init();
			heroes.Init();

			bUpdateDone = false;
		}

		string CardName (string unitName) {
			return "card_" + unitName;
		}

		/// <summary>
		/// Moves the scroll view so the named card comes into view. It reads "hero" for the unit
		/// name and optional "tutorial", which defaults to true when absent.
		/// </summary>
		void OnSpringPosition( Common.Parameters parameters ) {
			string name = CardName(parameters.ParseString("hero", string.Empty));
			Transform targetCard = transform.FindDeepChild(name);
			if (targetCard == null) {
				Debug.LogWarning(string.Format("Card {0} not found", name));
				return;
			}

			// Card position in scroll view space; the spring target is its negated y, shifted by a
			// further -380.
			Vector3 position = scrollView.transform.InverseTransformPoint (targetCard.transform.position);
			SpringPosition sp = scrollView.gameObject.AddComponent<SpringPosition>();
			sp.target.y = -position.y-380;
			// At end of frame any enabled SpringPanel on the scroll view is turned off so it does
			// not run alongside the new SpringPosition.
			StartCoroutine(DisableSpringPanel());
			bool tutorial = true;
			if (parameters.Contains("tutorial")){
				tutorial = parameters.ParseBool("tutorial", false);
			}
			if(tutorial){
				sp.onFinished += OnSpringFinishedTutorial;
			}
			else{
				sp.onFinished += OnSpringFinished;
			}
		}

		System.Collections.IEnumerator DisableSpringPanel () {
			yield return new WaitForEndOfFrame();

			SpringPanel springPanel = scrollView.GetComponent<SpringPanel>();

			if (springPanel != null && springPanel.enabled) {
				springPanel.enabled = false;
			}
		}

		/// <summary>
		/// In tutorial mode the scroll view is frozen once the card is reached.
		/// </summary>
		void OnSpringFinishedTutorial() {
			scrollView.GetComponent<UIScrollView>().enabled = false;
		}

		/// <summary>
		/// Destroys every SpringPosition under this object, ending any scroll animation in
		/// progress.
		/// </summary>
		void OnSpringFinished() {
			SpringPosition[] springs = this.GetComponentsInChildren<SpringPosition>();
			foreach (SpringPosition spring in springs) {
				Destroy(spring);
			}
		}
	}
}
