/*
 * Each time the collect panel is enabled, its grid is rebuilt with one GiftReceived row per gift
 * in GiftList, each named by the sender's profile id. With no list, the grid stays empty.
 */
using UnityEngine;

public class PanelGiftsReceived : MonoBehaviour {

	public UIGrid grid;
	public GameObject prefab ;

	public ServiceMessages.GiftReceivedList GiftList { get; set; }
		
	void Start () {
	
	}

	void OnEnable() {
		NGUITools.DestroyChildren(grid.transform);
		if (GiftList != null)
		foreach(ServiceMessages.GiftReceived giftReceived in GiftList.gifts)
		{
			GameObject slot = NGUITools.AddChild(grid.gameObject, prefab);
			slot.name = giftReceived.profile.id;
			GiftReceived script = slot.GetComponent<GiftReceived>();
			script.LoadReceivedGift(giftReceived);
		}
	}
}
