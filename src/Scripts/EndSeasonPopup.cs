/*
 * Shows last season's rank when enabled, then opens the reward popup either seven seconds later or
 * when an animation calls OnAnimFinished.
 */
using Model;
using Lanes;
using UnityEngine;
using System.Collections;

public class EndSeasonPopup : MonoBehaviour
{
    public UISprite rank_avatar;
    public UISprite rank_elite;
    public UILabel rank_value;

    public GameObject popupEndSeasonReward;

    private void OnEnable()
    {
        initialize();
    }

    private void initialize()
    {
		int rank = PlayerProfile.Instance.data.last_season_rank;
		// Rank 0 shows the elite sprite with no numeral; any other rank shows its Roman numeral
		// and league icon.
		rank_value.text = rank == 0 ? string.Empty : Rank.ConvertRankToRomanNumbers(rank);
		rank_avatar.spriteName = "rank_league_icon_" + Rank.GetNumLeague(rank);
		rank_avatar.gameObject.SetActive(rank != 0);
		rank_elite.gameObject.SetActive(rank == 0);

		StartCoroutine (closePopup ());
    }

    public void OnAnimFinished()
    {
        popupEndSeasonReward.SetActive(true);
    }

    private IEnumerator closePopup()
    {
        yield return new WaitForSeconds(7);
        OnAnimFinished();
    }
}
