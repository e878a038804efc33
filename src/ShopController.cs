/*
 * Builds and maintains the shop grid. Each time the panel is enabled, it destroys the old buttons
 * and creates one per active Content.Shop item, skipping limited offers outside their window. Each
 * frame, once server time is known, it pushes countdowns to timed free boxes, limited offers and
 * guaranteed boxes. Expired offers are queued in itemsToPurge and removed at the end of the same
 * Update. The waitNewProfileData flag pauses guaranteed-box countdowns from the moment a change is
 * broadcast until the next profile load.
 */
using UnityEngine;
using System;
using Lanes;
using System.Collections.Generic;
using InGame.Utils;


public class ShopController : MonoBehaviour {

	public UIGrid grid_items;
	public GameObject shop_button_prefab;
	public GameObject panelAltar;

	public ShopItemCtrl shopItemCtrl;

	public UIScrollView ScrollTabs;
	public Transform gridGems;

	private List<GameObject> visibleItems;
	private UICenterOnChild centerOnChild;

	private bool _purgeGrid;
	private List<GameObject> itemsToPurge;

	private bool waitNewProfileData;
	//GUARANTEED BUTTON
	void Awake(){
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, changeButtonGuaranteedGacha);
	}
	void OnDestroy(){
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, changeButtonGuaranteedGacha);
	}

	void OnEnable() {

		// The detail panel is shared by all buttons, so it is closed before the grid is rebuilt.
		shopItemCtrl.gameObject.SetActive(false);
			
		// destroy old objects
		NGUITools.DestroyChildren(grid_items.transform);

		//  initialize new lists
		itemsToPurge = new List<GameObject>();
		visibleItems = new List<GameObject>();

		// create shop controller
		foreach(var item in Content.Shop){
			if(item.Value.isActive) {

				// check item is still available
				if(item.Value.type == ShopItem.Type.temporal_offer)
					if(!isStillAvailable(item.Value.start_date, item.Value.end_date, item.Value.timer)) 
							continue;

				// show button
				var new_button = NGUITools.AddChild(grid_items.gameObject, shop_button_prefab);
				// Initialize runs right after instantiation and before the button's Start, which
				// needs the id to read the item.
				new_button.GetComponent<ShopButtonCtrl>().Initialize(item.Value.id, shopItemCtrl,this);
				visibleItems.Add(new_button);
			}
		}
		grid_items.repositionNow = true;
	}


	/// <summary>
	/// An offer fails if its end date has passed, if its start is still in the future, or if start
	/// plus duration seconds has passed. A MinValue end date or a zero duration means that limit is
	/// not set. For example, start 10:00, duration 7200 and now 12:30 gives 12:00 &lt; 12:30, so
	/// the result is false.
	/// </summary>
	private bool isStillAvailable(DateTime starting, DateTime ending, int duration) {
		// any offer shoud be declares with all the fields!
		var currentTime = CurrentServerTime.Instance.now();

		// timer a day of Ends!!
		if(duration != 0 && ending != DateTime.MinValue) {
			Common.Logger.LogError("There is a shop Item Limited Offer with 2 incompatibles time values in the CONTENT -> duration: " +duration.ToString()+" and End_Date:"+ending.ToString());
		}
		if(ending != DateTime.MinValue && ending < currentTime) {
			return false;
		}
		// starts
		if(starting > currentTime) {
					return false;
		}
		
		// expired
		if(duration != 0) {
			var _duration = new TimeSpan(0,0,duration);
			if(starting + _duration < currentTime)
				return false;
		}
		

		return true;
	}

	void Update() {
		// A MinValue server clock means the time is not known yet, so no countdown is computed.
		if(CurrentServerTime.Instance.now() != DateTime.MinValue && visibleItems.Count != 0) {

			foreach(var item in visibleItems) {
				if(getBoxType(item) == ShopItem.Type.time)
					updateFreeBox(item);
				
				if(getBoxType(item) == ShopItem.Type.temporal_offer)
					updateTemporalOffer(item);
				if(getBoxType(item) == ShopItem.Type.guaranteed)
					updateGuaranteedBox(item);	
							
			}
		}

		// Purging happens after the loop, so visibleItems is not modified while it is being
		// enumerated.
		purgeOutdateItems();
	}

	void updateTemporalOffer(GameObject item){

		var _shopID = item.GetComponent<ShopButtonCtrl>().id;
		var start_date = Content.Shop[_shopID].start_date;
		var end_date = Content.Shop[_shopID].end_date;
		var duration = Content.Shop[_shopID].timer;
		var currentTime = CurrentServerTime.Instance.now();
		
		//Real data: end date
		if(end_date > currentTime){
			item.GetComponent<ShopButtonCtrl>().updateLimitedOffer(DateTimeTools.countDownDHMS(end_date-currentTime));
		}
		else{

			// TIMER day countdown
			var _duration = new TimeSpan(0,0,duration);
			item.GetComponent<ShopButtonCtrl>().updateLimitedOffer(DateTimeTools.countDownDHMS(start_date+_duration-currentTime));
		}

		// check expiration-time
		if(!isStillAvailable(start_date,end_date,duration)) {
			// purge item on next update
			itemsToPurge.Add(item);
			_purgeGrid = true;
		}
	}
	private void purgeOutdateItems() {

		if(!_purgeGrid)
			return;

		foreach(var item in itemsToPurge) {
			item.SetActive(false);			
			item.GetComponent<ShopButtonCtrl>().closeLimitedOfferPopup();
			visibleItems.Remove(item);
		}

		grid_items.repositionNow = true;
		
		_purgeGrid = false;
	
		
		// restart list value
		itemsToPurge.Clear();
	}
	
	void updateFreeBox(GameObject item){
		var remainingTime = getBoxTimeSpan(item, CurrentServerTime.Instance.now(), PlayerProfile.Instance.data.last_free_gacha);
		// A negative remaining time means the free box is available, so the button switches to its
		// ready state.
		if(remainingTime >= 0) {
			item.GetComponent<ShopButtonCtrl>().updateCountDown(DateTimeTools.countDownDHMS(remainingTime));
		} 
		else {
			item.GetComponent<ShopButtonCtrl>().freeBoxReady(true);
		}
	}
	
	void updateGuaranteedBox(GameObject item){
		
		//frame 0 after bought box, the start date and timer are not updated. 
		if(!waitNewProfileData){
			var remainingTime = getBoxTimeSpan(item, CurrentServerTime.Instance.now(), PlayerProfile.Instance.data.guaranteed_box.started);
			
			if(remainingTime >= 0) {
				item.GetComponent<ShopButtonCtrl>().updateCountDown(DateTimeTools.countDownDHMS(remainingTime));
			} 
			else {	
				waitNewProfileData = true;
				Messenger.Broadcast(MessengerEventsEnum.CHANGE_GUARANTEED_BOX);
			}
		}
	}

	void changeButtonGuaranteedGacha(){		
		waitNewProfileData = false;
	}
	
	private int getBoxTimer(GameObject item) {
		var shopID = item.GetComponent<ShopButtonCtrl>().id;
		return Content.Shop[shopID].timer;
	}
	
	private ShopItem.Type getBoxType(GameObject item) {
		var shopID = item.GetComponent<ShopButtonCtrl>().id;
		return Content.Shop[shopID].type;
	}

	private double getBoxTimeSpan(GameObject item, DateTime currentServerTime, DateTime startingTime) {
		var boxTimer = getBoxTimer(item);
		// Returns the seconds left: the box timer minus the seconds elapsed since the start. For
		// example, a timer of 3600 with a start 600 seconds ago gives 3000, and past the timer the
		// value turns negative.
		return boxTimer - (currentServerTime - startingTime).TotalSeconds; 
	}
	
	// BUY SPECIFIC
	public void resetPlayerProfileLastFreeGacha() {
		// Restarts the free-box countdown from the current server time.
		PlayerProfile.Instance.data.last_free_gacha = CurrentServerTime.Instance.now();
	}
	
	public void OnButtonGoToAltar(){
		PanelHeaderManager.instance.SetCurrentPanel(panelAltar,this.gameObject);
	}
	
	public void OnButtonGoToShop(){
		shopItemCtrl.gameObject.SetActive(false);
		
		CenterOnGrid(gridGems);
	}

	void CenterOnGrid(Transform child) {

		// The centering component is looked up once and then cached.
		if (centerOnChild == null) {
			centerOnChild = ScrollTabs.GetComponentInChildren<UICenterOnChild>();
		}

		if(centerOnChild != null)
				centerOnChild.CenterOn(gridGems);
	}
}
