/*
 * Inventory slot for a unit's tokens: the quantity label plus a sprite named from the token name
 * with "_token2d". Clicking broadcasts TOKEN_CLICKED with the token name, which is also what the
 * wishlist drag reads.
 */
using UnityEngine;
using ServiceMessages;

namespace Inventory {
	public class InventoryToken : MonoBehaviour {
		public UILabel label;
		public UISprite sprite;
		[HideInInspector]
		public string tokenName;
		
		public void InitWithUnit(string tokenName, int quantity) {
			label.text = quantity.ToString();
			sprite.spriteName = tokenName+"_token2d";
			this.tokenName = tokenName;
		}

		/// <summary>
		/// Zero variant: empty label and a caller-chosen atlas, for tokens the player has none of.
		/// </summary>
		public void InitWithUnitZero (string tokenName, UIAtlas atlas) {
			label.text = string.Empty;
			sprite.spriteName = tokenName+"_token2d";
			sprite.atlas = atlas;
			this.tokenName = tokenName;
		}

		public string TokenName(){
			return tokenName;
		}

		void OnClick() {
			Messenger<string>.Broadcast(MessengerEventsEnum.TOKEN_CLICKED, tokenName);
		}
	}
}
