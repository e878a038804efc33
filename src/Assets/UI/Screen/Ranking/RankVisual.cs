/*
 * Shows a rank as a Roman numeral (empty for rank 0), the league sprite from Model.Rank, and
 * optionally a score label.
 */
using UnityEngine;

public class RankVisual : MonoBehaviour
{
    public UISprite rank_sprite;
    public UILabel rank_value;
	public UILabel elo_value;

	public void init(int rank, bool showScore = false, int scoreValue = 1200, bool ShowScoreOnlyElite = false)
    {
        string prefix = "rank_league_icon_";
        rank_value.text = rank != 0 ? Model.Rank.ConvertRankToRomanNumbers(rank) : string.Empty;
		elo_value.text = scoreValue.ToString();
        // The score shows only when showScore is set, and ShowScoreOnlyElite hides it again for
        // any positive rank.
        elo_value.gameObject.SetActive(showScore);
		if (rank > 0) {
			if (ShowScoreOnlyElite)
				elo_value.gameObject.SetActive (false);
		}

        rank_sprite.spriteName =
            prefix + Model.Rank.GetNumLeague(rank).ToString();
        rank_sprite.gameObject.SetActive(true);
    }
}
