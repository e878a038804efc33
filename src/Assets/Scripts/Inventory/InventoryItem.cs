/*
 * Inventory slot for materials, joker tokens or gems, showing an icon and a quantity. Clicking
 * broadcasts MATERIAL_CLICKED with the stored material id.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;

namespace Inventory
{	
	public class InventoryItem : MonoBehaviour {
		public UILabel label;
		public UISprite sprite;
		string mat_id;
		
		public void InitWithMaterial(ServiceMessages.Material material, int quantity, string mat_id) {
			label.text = quantity.ToString();
			sprite.spriteName = material.icon;
			this.mat_id = mat_id;
		}

		/// <summary>
		/// Zero variant: empty label and a caller-chosen atlas, with the icon looked up from
		/// Content.Materials.
		/// </summary>
		public void InitWithMaterialZero (string mat_id, UIAtlas atlas) {
			label.text = string.Empty;
			sprite.spriteName = Content.Materials[mat_id].icon;
			sprite.atlas = atlas;
			this.mat_id = mat_id;
		}

		/// <summary>
		/// Joker token and gem slots leave mat_id as it was, so their click broadcasts whatever id
		/// was set before.
		/// </summary>
		public void InitWithJokerTokens(ServiceMessages.Token token, int quantity) {
			label.text = quantity.ToString();
			sprite.spriteName = "icon_toker_joker";
		}
		
		public void InitWithGems(int gems) {
			label.text = gems.ToString();
			sprite.spriteName = "icon_currency";
		}

		/// <summary>
		/// Returns the icon sprite name, which is what the wishlist receives for plain items.
		/// </summary>
		public string ItemName(){
			return sprite.spriteName;
		}

		void OnClick() {
			Messenger<string>.Broadcast(MessengerEventsEnum.MATERIAL_CLICKED, mat_id);
		}
	}
}
