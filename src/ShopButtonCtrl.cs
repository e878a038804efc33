/*
 * Drives a single shop entry button. ShopController calls Initialize with a shop id, then Start
 * reads that item from Content.Shop and lays out the button by its type: guaranteed, timed free,
 * premium or limited offer. The controller pushes countdown text and readiness each frame, and a
 * click hands the id and this button to the shared detail panel. For guaranteed boxes, a profile
 * reload rebuilds the button from the player's current guaranteed box data.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using Lanes;

public class ShopButtonCtrl : MonoBehaviour {

	public string id;
	
	public UISprite box_icon;
	public UILabel title;
	public UILabel short_description;
	public UILabel cost;
	public UILabel timer;
	public UISprite buttonColorBase;

	private Color originalButtonColorbase;
	private ShopItemCtrl shopItemCtrl;
	private ShopItem shop_item;

	public ShopController _shopController;

	public UIAtlas atlasBW;
	private UIAtlas originalAtlas;
	public UISprite botonGradient;

	public DateTime _serverCurrentTime;

	public bool isFreeBoxReady;
	public UILabel notification;

	// Free Button color Change
	private bool config_changeFreeButtonColor;

	//TEMPORAL LIMITED OFFER
	public GameObject limitedOfferSticker;
	public UILabel limited_offer_timer;
	
	//GUARANTEED SKIN
	public GameObject guaranteed_skin;
	public UI2DSprite guaranteed_avatar;
	public UILabel Free;
	public GameObject sparks;

	void OnEnable(){	
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
	}

	void OnDisable(){		
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, profileLoaded);
	}

	/// <summary>
	/// Must run before Start, since Start looks up Content.Shop by this id.
	/// </summary>
	public void Initialize(string id, ShopItemCtrl shopItemCtrl, ShopController _shopContoller) {
		this.id = id;
		this.shopItemCtrl = shopItemCtrl;
		this._shopController = _shopContoller;
	}

	void Start() {		

		// initialitation

		config_changeFreeButtonColor = false;
		//TEMPORAL_LIMITED offer label
		notification.gameObject.SetActive(false);
		limitedOfferSticker.SetActive(false);
		limited_offer_timer.enabled=false;
		timer.gameObject.SetActive(false);
		cost.gameObject.SetActive(false);
		
		// save state init free box
		originalButtonColorbase = buttonColorBase.color;
		originalAtlas = box_icon.atlas;

		// create button
		shop_item = Content.Shop[id];
		sparks.gameObject.SetActive(shop_item.sparks);

		if(shop_item.type == ShopItem.Type.guaranteed){
			createButtonGuaranteedBox();
		}
		
		if(shop_item.type == ShopItem.Type.time) {			
			createButton(shop_item);
			timer.gameObject.SetActive(true);
			Free.gameObject.SetActive(false);
			// Timed boxes start in the not-ready state, and ShopController switches them to ready
			// once their countdown drops below zero.
			freeBoxReady(false);
			cost.enabled = false;
		}
		if(shop_item.type == ShopItem.Type.premium) {			
			createButton(shop_item);
			cost.gameObject.SetActive(true);
		}
		if(shop_item.type == ShopItem.Type.temporal_offer){
			createButton(shop_item);
			limitedOfferSticker.SetActive(true);
			cost.gameObject.SetActive(true);
			limited_offer_timer.enabled=true;
		}
	}

	private void createButton(ShopItem shop_item){

			cost.text = shop_item.cost.ToString();

			var box = Content.Boxes[shop_item.box_id.ToString()];
			var imageName = box.image;
			var title = box.box_name;
			var shortDescription = box.description;
			
			box_icon.spriteName = imageName;
			this.title.text = InGame.Utils.LocUtils.Localize(title);
			short_description.text = InGame.Utils.LocUtils.Localize(shortDescription);
	}

	// FREE WAITING 
	public void freeBoxReady(bool _b) {
		// Ready shows the Free label and the notification badge and hides the countdown; not ready
		// does the reverse.
		timer.gameObject.SetActive(!_b);
		Free.gameObject.SetActive(_b);
		isFreeBoxReady = _b;
		notification.gameObject.SetActive(isFreeBoxReady);
		changeFreeButtonColor(_b);
	}

	//SET active false to avoid colored image are aded to the shop window
	private void changeFreeButtonColor(bool _b){
		// Nothing changes while config_changeFreeButtonColor is false, which Start sets.
		// Otherwise, not-ready greys the base, swaps to the black-and-white atlas and hides the
		// gradient, and ready restores the saved color and atlas.
		if(!config_changeFreeButtonColor)
			return;
		
		if(_b==false){
			buttonColorBase.color = new Color(0.5f,0.5f,0.5f);
			box_icon.atlas = atlasBW;
			botonGradient.gameObject.SetActive(false);
			
		}
		else{
			buttonColorBase.color = originalButtonColorbase;
			box_icon.atlas = originalAtlas;
			botonGradient.gameObject.SetActive(true);
		}
	}


	public void updateCountDown(string countdown) {
		timer.text = countdown;
	}

	//-------TEMPORAL LiMITED OFFER FUNCTIONS---------

	public void updateLimitedOffer(string limit){
		
		limited_offer_timer.text=limit;
	}
	
	public void closeLimitedOfferPopup(){
		shopItemCtrl.gameObject.SetActive(false);
	}
	
	void OnClick() {
		// The detail panel is shared by all buttons, so it is re-initialized with this id before
		// being shown.
		shopItemCtrl.Initialize(id,this);
		shopItemCtrl.gameObject.SetActive(true);
	}
	
	//-------------GUARANTEED BUTTON SKIN --------------------
	
	private void createButtonGuaranteedBox(){
		
		shop_item = Content.Shop[id];
		// The item is re-read because this also runs after profile reloads; non-guaranteed items
		// are left untouched.
		if(shop_item.type != ShopItem.Type.guaranteed) return;
		
		
		int id_profile = PlayerProfile.Instance.data.guaranteed_box.id;
		int image = PlayerProfile.Instance.data.guaranteed_box.image;
		int tier = PlayerProfile.Instance.data.guaranteed_box.tier;
		
		string gtd_id = id_profile.ToString();
		
		// The profile's guaranteed box id selects the content entry, and its tier indexes that
		// entry's tiers for the price. A missing id only logs a warning and leaves the button as
		// it was.
		if(Content.GuaranteedBoxes.ContainsKey(gtd_id)){
			var guaranted_box = Content.GuaranteedBoxes[gtd_id];
			
			title.text = InGame.Utils.LocUtils.Localize(Content.GuaranteedBoxes[id_profile.ToString()].box_name);
			
			timer.gameObject.SetActive(true);
			
			cost.text = guaranted_box.tiers[tier].cost.ToString();
			cost.gameObject.SetActive(true);
			
			box_icon.gameObject.SetActive(false);
			guaranteed_skin.SetActive(true);
			
			guaranteed_avatar.sprite2D = getGuaranteedAvatar(id_profile,image);
		} else {
			UnityEngine.Debug.LogWarning("Guaranteed box "+gtd_id+" not found");
		}

	}
	
	public Sprite getGuaranteedAvatar(int id,int image){
		// Loads every sprite under the token's avatar resource path and returns the one named
		// token plus _avatar_card, or null if none matches.
		var token_name = Content.GuaranteedBoxes[id.ToString()].token;
		
		var avatars = Resources.LoadAll<Sprite>("Avatars/avatar/"+token_name+"_avatar");
		return avatars.FirstOrDefault(o => o.name == token_name+"_avatar_card");
	}
	
	void profileLoaded(){
		if(shop_item.type != ShopItem.Type.guaranteed) return;
		
		// A coroutine can only be started on an active and enabled object, hence the check.
		if(isActiveAndEnabled)
			StartCoroutine(delayNewGuaranteedBox(0f));	
	}
	
	
	IEnumerator delayNewGuaranteedBox(float d){
		yield return new WaitForSeconds(d);
		createButtonGuaranteedBox();
		// After the rebuild re-shows the skin, the timer, cost and limited-offer label are shown
		// again as for an unbought box.
		processGuaranteedBoxBought(false);
	}
	
	public void processGuaranteedBoxBought(bool _b){
		
		// Passing true hides the limited-offer label, the timer and the cost; false shows them.
		guaranteed_skin.GetChildByName("Label_LimitedOffer").gameObject.SetActive(!_b);
		timer.gameObject.SetActive(!_b);
		cost.gameObject.SetActive(!_b);
		
		
	}
}
