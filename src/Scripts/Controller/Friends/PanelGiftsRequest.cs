/*
 * Each time the request panel is enabled, the grid is rebuilt with one GiftTokenCard per token
 * Model.Gifts lets the player request. Each card gets the token's id and quantity, and the grid is
 * then laid out.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelGiftsRequest : MonoBehaviour {
	
	public UIGrid grid;
	public GameObject prefab ;

	void OnEnable() {
		NGUITools.DestroyChildren(grid.transform);

		PlayerProfile playerData = PlayerProfile.Instance;
		List<ServiceMessages.Token> tokenIds = Model.Gifts.TokensAllowedToRequest(Lanes.Content.Parser, playerData.data);
		
		foreach (ServiceMessages.Token token in tokenIds)
		{
			GameObject slot = NGUITools.AddChild(grid.gameObject, prefab);
			slot.name = token.id ;
			GiftTokenCard script = slot.GetComponent<GiftTokenCard>();
			script.initialize(token.id, token.quantity);
		}
		
		grid.GetComponent<UIGrid>().Reposition();
	}
}
