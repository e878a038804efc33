/*
 * Drag behaviour for inventory cards and items that lets the player drop one on the wishlist. When
 * a drag starts, the dragged object loses the children named in destroyFromClone, grows to 1.2
 * scale and has its panels lifted by 1000 depth so it draws on top. Releasing it over an object
 * named "wishlist" sends the item's name to the WishController.
 */
using System.Linq;
using UnityEngine;

namespace Inventory
{
	public class DrawToWish : UIDragDropItem
	{
		public GameObject[] destroyFromClone;	
		/// <summary>
		/// Child panels are collected once in Awake and used for the depth changes during and after
		/// a drag.
		/// </summary>
		UIPanel[] panels;
		
		protected override void Awake()
		{
			panels = GetComponentsInChildren<UIPanel>();
			base.Awake();
		}
		
		protected override void OnDragDropStart()
		{
			base.OnDragDropStart();
			
			// Walks backwards so removing children does not shift the indices still to be visited.
			for(int i= transform.childCount-1; i>=0; i--)
			{
				if(destroyFromClone.ToList().Any(o => o.name == transform.GetChild(i).name)){
					Destroy(transform.GetChild(i).gameObject);
				}
			}
			
			transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
			
			panels.ToList().ForEach(o => o.depth += 1000);
		}
		
		public override void Update()
		{
			// When no drag is running, the first two panels go back to fixed depths 203 and 202,
			// undoing the +1000 lift.
			if(!mDragging && panels.Length>1)
			{
				panels[0].depth = 203;
				panels[1].depth = 202;
			}
			
			base.Update();
		}
		
		protected override void OnDragDropRelease(GameObject surface)
		{
			if(surface != null && surface.name == "wishlist"){
				MakeWish();
			}
			
			base.OnDragDropRelease(surface);
		}
		
		void MakeWish()
		{
			InventoryItem item = transform.gameObject.GetComponent<InventoryItem>();
			CardController unit = transform.gameObject.GetComponent<CardController>();
			InventoryToken token = transform.gameObject.GetComponent<InventoryToken>();
			
			// Later checks overwrite earlier ones, so a token name wins over a unit's token name,
			// which wins over an item name; null if none of the components is present.
			string itemName = null;
			
			if(item != null){
				itemName = item.ItemName();
			}
			
			if(unit != null){
				itemName = unit.GetTokenName();
			}
			
			if(token != null){
				itemName = token.TokenName();
			}
			
			FindObjectOfType<WishController>().SetWish(itemName);
		}
	}
}
