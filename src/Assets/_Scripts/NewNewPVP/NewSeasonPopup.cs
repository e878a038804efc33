/*
 * Shows the new-season popup with the player's rank badge, then closes both itself and the
 * end-season panel after six seconds.
 */
using UnityEngine;
using System.Collections;
using ServiceMessages;
using Profile = ServiceMessages.PlayerProfileData;

public class NewSeasonPopup : MonoBehaviour {

	public GameObject popupEndSeasonReward;
	public GameObject container_title;
	public GameObject panelEndSeason;

	public UISprite rank_avatar;
	public UISprite rank_elite;

	public UILabel rank_value;


	private void OnEnable(){

		popupEndSeasonReward.SetActive (false);
		container_title.SetActive(false);
		PlayTweens.ResetAndPlay(gameObject,27);
		FillPanelNewSeason();

		StartCoroutine(closeThisPanel());
	}

	void FillPanelNewSeason(){
		
		Profile profile = PlayerProfile.Instance.data;
		
		int rank = profile.pub.rank;
		
		if (rank_avatar) {
			rank_avatar.spriteName = "rank_league_icon_" + Model.Rank.GetNumLeague(rank).ToString();
		}
		
		// Rank 0 is shown as elite: the numeral is left empty and the elite sprite replaces the
		// league icon.
		rank_value.text = rank == 0 ? string.Empty : Model.Rank.ConvertRankToRomanNumbers(rank);
		rank_avatar.gameObject.SetActive(rank != 0);
		rank_elite.gameObject.SetActive(rank == 0);
	}

	IEnumerator closeThisPanel(){
		yield return new WaitForSeconds(6f);
		gameObject.SetActive(false);
		panelEndSeason.SetActive(false);
	}


}
