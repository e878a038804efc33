/*
 * Shows one shop offer and buys it. Initialize fills the icon, title, description and cost for a
 * shop id from the content tables, and keeps the id and the owning button. OnButtonBuy checks the
 * gem balance, sends the purchase and applies it to the local profile, then updates the button,
 * header and counters before hiding the panel. Cost gives the price both of them use.
 */
using UnityEngine;
using System.Linq;
using Lanes;
using InGame.Utils;

public class ShopItemCtrl : MonoBehaviour {

	public UISprite box_icon;
	public UILabel title;
	public UILabel description;
	public UILabel cost;

	private string id;
	private ShopButtonCtrl button;

	public void Initialize(string id, ShopButtonCtrl button) {
		this.id = id;
		this.button = button;

		var item = Content.Shop[id];
		// Timed items are free and show no cost.
		if (cost) cost.text = item.type == ShopItem.Type.time ? string.Empty : Cost(item).ToString();
		if (item.type == ShopItem.Type.guaranteed) {
			var guaranteed = PlayerProfile.Instance.data.guaranteed_box;
			// Guaranteed offers come from the player's current guaranteed box and image index.
			// They have no description, hence the early return.
			var offer = Content.GuaranteedBoxes[guaranteed.id.ToString()];
			if (box_icon) box_icon.spriteName = offer.images[guaranteed.image];
			if (title) title.text = LocUtils.Localize(offer.box_name);
			return;
		}
		var box = Content.Boxes[item.box_id];
		if (box_icon) box_icon.spriteName = box.image;
		if (title) title.text = LocUtils.Localize(box.box_name);
		if (description) description.text = LocUtils.Localize(box.description);
	}

	public static int Cost(ShopItem item) {
		if (item.type == ShopItem.Type.time)
			return 0;
		if (item.type != ShopItem.Type.guaranteed)
			return item.cost;
		var profile = PlayerProfile.Instance.data;
		// This is the price of the tier the player has reached in the matching offer, or 0 when no
		// offer has that id.
		return Content.GuaranteedBoxes.Values.Where(b => b.id == profile.guaranteed_box.id).Select(b => b.tiers[profile.guaranteed_box.tier].cost).FirstOrDefault();
	}

	public void OnButtonBuy() {
		var item = Content.Shop[id];
		var profile = PlayerProfile.Instance.data;
		int price = Cost(item);

		// A timed item whose timer hasn't run out does nothing; with price 0 it would otherwise
		// pass the gem check.
		if (item.type == ShopItem.Type.time && !button.isFreeBoxReady)
			return;
		// With too few gems the gem shop is opened instead.
		if (profile.gems < price) {
			button._shopController.OnButtonGoToShop();
			return;
		}

		// The server is told first, then the same purchase is applied to the local profile. price
		// was read before this, so tracking reports the amount checked above.
		ClientSession.instance.Send(Model.Gacha.PURCHASE, id);
		Model.Gacha.Purchase(id, profile, Content.Parser);
		if (price > 0)
			TrackingClient.trackSpendCurrency("gems", price, "box", id);

		if (item.type == ShopItem.Type.time) {
			button._shopController.resetPlayerProfileLastFreeGacha();
			button.freeBoxReady(false);
		}
		if (item.type == ShopItem.Type.guaranteed)
			button.processGuaranteedBoxBought(true);

		LabelsManager.instance.UpdateHeader();
		Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);
		gameObject.SetActive(false);
	}

	public void OnButtonClose() {
		gameObject.SetActive(false);
	}
}
