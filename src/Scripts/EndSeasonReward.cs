/*
 * Builds the season-end reward popup from the reward bundle of last season's rank, filling up to
 * three item slots in this order: gems, materials, box types. Each filled slot's amount is queued
 * into EndSeasonReceptors. After three seconds the slots switch to their collectable animation one
 * second apart, then the popup closes and the new-season popup opens a second later. With no
 * bundle, the no-reward label shows and the new-season popup opens after four seconds.
 */
using ServiceMessages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using UnityEngine;

public class EndSeasonReward : MonoBehaviour
{
	public GameObject item_1;
	public GameObject item_2;
	public GameObject item_3;
	public UIAtlas gemAtlas;
	public UIAtlas Atlas;
	public UIGrid grid_rewards;
	public GameObject popupEndSeason;
	public GameObject popupNewSeason;
	private Bundle reward;
	public GameObject container_reward;
	public GameObject label_no_reward;
	private string rank;

	void OnEnable ()
	{
		// The rank number, as a string, is the key into Content.RankStars.
		this.rank = PlayerProfile.Instance.data.last_season_rank.ToString();
		initialize ();
		StartCoroutine (ShowPopup());
	}

	private void initialize ()
	{
		popupEndSeason.SetActive(false);

	    RankStar currentRank = Content.RankStars[rank];
	    Bundle rewardBundle = currentRank.season_reward;
		container_reward.SetActive(rewardBundle != null);
		label_no_reward.SetActive(rewardBundle == null);
		label_no_reward.GetComponent<UILabel>().text = InGame.Utils.LocUtils.Localize("TID_SEASON_END_NO_REWARD");
		if(rewardBundle != null){
			SetReward(rewardBundle);
		}else{
			StartCoroutine(nextSeason(4f));
		}

		// Tracking runs in both branches, with a null bundle when nothing was won.
		TrackingClient.trackReward(rewardBundle, "season_end", rank);	
	}

	private IEnumerator ShowPopup(){
		yield return new WaitForEndOfFrame ();
		PlayTweens.ResetAndPlay (this.gameObject, 26);
	}

	public void SetReward(Bundle reward){
		this.reward = reward;
		FillGrid ();
		StartCoroutine (startAnimHUD ());
	}

	private void FillGrid(){

		if (reward == null) {
			Debug.Log ("Error: Bundle is null");
			return;
		}

		// Slots are taken from the front of this list; once it is empty, remaining materials and
		// box types are not shown.
		List<GameObject> items = new List<GameObject> (3);
		item_1.SetActive (false);
		item_2.SetActive (false);
		item_3.SetActive (false);
		items.Add (item_1);
		items.Add (item_2);
		items.Add (item_3);

		List<GameObject> animated_items = new List<GameObject> ();

		// gems
		if (reward.gems != 0) {
			// When non-zero, gems always take the first slot.
			items[0].GetChildByName ("amount").GetComponent<UILabel> ().text = "x" + reward.gems.ToString ();
			items[0].GetChildByName ("icon").GetComponent<UISprite> ().atlas = gemAtlas;
			items[0].GetChildByName ("icon").GetComponent<UISprite> ().spriteName = "icon_currency";
			items[0].SetActive (true);

			//animacion unboxing
			items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().init (GetWorldPosition.Objects.Gems);
			items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().box_sprite.spriteName = "icon_currency";
			items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().box_sprite.atlas = gemAtlas;
			animated_items.Add (items [0]);
			items.RemoveAt (0);

			// Only gems and boxes are queued for the HUD counters; materials queue nothing.
			this.gameObject.GetComponent<EndSeasonReceptors> ().gemsRewarded (reward.gems);

		}

		// materials
		if (reward.materials.Count != 0) {
			if (items.Count != 0) {
				// Each material takes one slot; for example, with gems present and three
				// materials, only two materials fit.
				for (int i = 0; i < reward.materials.Count; i++) {
					items [0].GetChildByName ("amount").GetComponent<UILabel> ().text = "x" + reward.materials [i].quantity.ToString ();
					items [0].GetChildByName ("icon").GetComponent<UISprite> ().atlas = Atlas;
					items [0].GetChildByName ("icon").GetComponent<UISprite> ().spriteName = Content.Materials [reward.materials [i].id].icon;
					items [0].SetActive (true);
					//animacion unboxing
					items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().init (GetWorldPosition.Objects.Team);
					items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().box_sprite.spriteName = Content.Materials [reward.materials [i].id].icon;
					items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().box_sprite.atlas = Atlas;
					animated_items.Add (items [0]);
					items.RemoveAt (0);
					if (items.Count == 0)
						break;
				}
			}
		}

		// gachas
		if (reward.gachas.Count != 0) {
			if (items.Count != 0) {
				// Boxes are grouped by type, one slot per distinct type showing its count; for
				// example, three boxes of type A and one of type B give slots x3 and x1.
				var boxTypes = reward.gachas.Select (x => x.type).Distinct ();
				foreach (var oneType in boxTypes) {
					var numBoxes = reward.gachas.Where (x => x.type == oneType).Count ();
					items [0].GetChildByName ("amount").GetComponent<UILabel> ().text = "x" + numBoxes.ToString ();
					items [0].GetChildByName ("icon").GetComponent<UISprite> ().atlas = Atlas;
					items [0].GetChildByName ("icon").GetComponent<UISprite> ().spriteName = Content.Boxes [oneType].image;
					items [0].SetActive (true);
					//animacion unboxing
					items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().init (GetWorldPosition.Objects.Altar);
					items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().box_sprite.spriteName = Content.Boxes [oneType].image;
					items [0].GetChildByName ("Collectable_box").GetComponent<GachaBoxCollecting> ().box_sprite.atlas = Atlas;
					animated_items.Add (items [0]);
					items.RemoveAt (0);

					this.gameObject.GetComponent<EndSeasonReceptors> ().boxesRewarded (numBoxes);

					if (items.Count == 0)
						break;
				}
			}
		}

		// Lays the grid out again after slots were shown or hidden.
		grid_rewards.Reposition ();
		// Runs only when a bundle exists; the null check above returns before any slot is touched.
		StartCoroutine (animRewards (animated_items));
	}

	private IEnumerator animRewards(List<GameObject> rewards){
		
		yield return new WaitForSeconds (3f);
		for (int i = 0; i < rewards.Count; i++) {
			// The index is the delay, so item 0 starts at once, item 1 after one second, and so
			// on.
			StartCoroutine (initAnim(i, rewards[i]));
		}
		// With three items, the last one starts 2 s after the 3 s wait, and the close tweens play
		// 5 s after that wait.
		StartCoroutine (closeThisPopup(rewards.Count + 2f));
	}

	private IEnumerator initAnim(float delay, GameObject collectable){
		yield return new WaitForSeconds (delay);
		// The collectable box replaces the static amount and icon.
		collectable.GetChildByName("Collectable_box").SetActive(true);
		collectable.GetChildByName("amount").gameObject.SetActive(false);
		collectable.GetChildByName("icon").gameObject.SetActive(false);
	}

	private IEnumerator closeThisPopup(float delay){
		yield return new WaitForSeconds (delay);
		PlayTweens.ResetAndPlay(this.gameObject, 102);
		PlayTweens.ResetAndPlay(this.gameObject, 105);
		StartCoroutine(nextSeason(1f));
	}

	private IEnumerator nextSeason(float delay){
		yield return new WaitForSeconds (delay);
		popupNewSeason.SetActive (true);
	}

	private IEnumerator startAnimHUD(){
		yield return new WaitForEndOfFrame ();
		// Deferred to the end of the frame, so FillGrid has queued every amount before the
		// counters are computed.
		this.gameObject.GetComponent<EndSeasonReceptors> ().startAnim ();
	}
}
