/*
 * Fills a gem pack button from the SKU with the given id: its icon, the gem count from its bundle,
 * the store's localized price and currency, and a bonus sticker when the SKU grants extra gems. A
 * click starts the purchase only when the IAP_GOOGLE_ON global is 1.
 */
using UnityEngine;
using Lanes;

public class ShopGemsButton : MonoBehaviour {

	public UISprite icon_gems;
	public UILabel label_amount;
	public UILabel label_cost;
	public GameObject sticker;
	public GameObject sparks;

    private IAPManager iapManager;
	private string id;

    void Awake() {
        iapManager = FindObjectOfType<IAPManager>();
    }

	public void Initialize(string id) {
		this.id = id;
		
		SKU sku = Content.SKUs[id];
		sticker.gameObject.SetActive(false);
		// gems icon
		string _icon = sku.icon;
		icon_gems.spriteName = _icon;

		// gems qty
		string _items = sku.items;
		var gems = Content.Bundles[_items].gems;
		label_amount.text = gems.ToString();

		// Product cost
        var metadata = iapManager.productCollection.WithID(id).metadata;
		label_cost.text = metadata.localizedPriceString + " " + metadata.isoCurrencyCode;


		sparks.gameObject.SetActive(sku.sparks);
		if (sku.extra_gems!= 0) {
			
			// The bonus is a percentage of the base gems; for example, 20 extra on 100 gives 20.
			float value = (float)(100*sku.extra_gems)/(float)sku.gems;
			UnityExtension.GetChildByName(sticker,"text").GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize("TID_SHOP_GEMS_STICKER_OFFER", value.ToString());
			sticker.gameObject.SetActive(true);
		}
		
	}
	
	void OnClick() {
		if (Content.Globals.GetInt("IAP_GOOGLE_ON") == 1)
			iapManager.OnPurchaseClicked(id);
	}

}
