/*
 * Fills one battle-log row from the first player in a team. Each UI reference is skipped when
 * unset, an empty team leaves the labels as they were, and details is toggled either way.
 */
using ServiceMessages;
using UnityEngine;

public class BattleLogContainerPlayer : MonoBehaviour {

	public UILabel playerName;
	public UILabel rank;
	public UISprite flag;
	public GameObject details;

	public void Initialize(BattleLogTeam team, bool detailed)
	{
		BattleLogPlayer player = team.players.Count > 0 ? team.players[0] : null;
		if (player != null)
		{
			if (playerName) playerName.text = player.name;
			if (rank) rank.text = player.rank.ToString();
			if (flag) flag.spriteName = player.flag;
		}
		if (details) details.SetActive(detailed);
	}
}
