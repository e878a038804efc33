/*
 * Renders one battle-log entry from the viewpoint of the player with the given uid. That player's
 * team is always on the left and the other team on the right. The outcome is decided first by
 * destroyed invokers and surrenders, then by the star difference. The outcome picks the base
 * graphic, the localized result text, and a value of -1, 0 or +1 that PanelBattleLog tallies.
 * Clicking a non-detailed entry broadcasts the battle so a detail view can open.
 */
using UnityEngine;
using ServiceMessages;
using InGame.Utils;

public class SlotBattleLog : MonoBehaviour {

	public UILabel points_left;
	public UILabel points_right;

	public GameObject my_totem;
	public GameObject enemy_totem;
	public GameObject player_surrender;
	public GameObject enemy_surrender;

	public GameObject container_player_left;
	public GameObject container_player_right;

	public GameObject base_victory;
	public GameObject base_defeat;
	public GameObject base_draw; 

	public UILabel date;
	public UILabel label_result;
	
	public GameObject addFriend;

	BattleLog battle;

	bool detailed = false;

	/// <summary>
	/// Star difference, left minus right; it can be any integer, not only 0, -1 or +1.
	/// </summary>
	int battle_result=0;//0 ,-1, +1
	/// <summary>
	/// The outcome tallied by PanelBattleLog: +1 victory, -1 defeat, 0 draw.
	/// </summary>
	int battle_global_result = 0;

	string textResult;
	
	public void Initialize(BattleLog battle, string uid, bool detailed = false){		
		this.battle = battle;	
		this.detailed = detailed;
		
		int my_index = checkMyTeam (uid);		
		// Assumes exactly two teams; PanelBattleLog skips battles with fewer.
		int enemy_index = 1 - my_index;
		container_player_left.GetComponent<BattleLogContainerPlayer>().Initialize(battle.teams[my_index], detailed);
		container_player_right.GetComponent<BattleLogContainerPlayer>().Initialize(battle.teams[enemy_index], detailed);
		
		int points_left_val = battle.teams[my_index].stars;
		int points_right_val = battle.teams[enemy_index].stars;

		points_left.text = points_left_val.ToString();
		points_right.text = points_right_val.ToString();

		// Reset first, so the additions in calculateResult give exactly -1, 0 or +1.
		battle_global_result = 0;
		battle_result = points_left_val - points_right_val;

		
		calculateResult(battle.teams[my_index].invokerDestroyed, battle.teams[enemy_index].invokerDestroyed, battle_result, battle.teams[my_index].hasRetreated, battle.teams[enemy_index].hasRetreated);

		// my_totem is shown when the enemy team's invoker was destroyed, and enemy_totem when ours
		// was.
		my_totem.SetActive(battle.teams[enemy_index].invokerDestroyed);
		enemy_totem.SetActive(battle.teams[my_index].invokerDestroyed);

		player_surrender.SetActive(battle.teams[my_index].hasRetreated);
		enemy_surrender.SetActive(battle.teams[enemy_index].hasRetreated);
		
		// Shows the time elapsed since the battle finished, measured against server time.
		date.text = DateTimeTools.previewCountDown(CurrentServerTime.Instance.now() - battle.finished);

		label_result.text = InGame.Utils.LocUtils.Localize(textResult);
		
		if (addFriend) 
		{
			// Offers the first enemy player as a friend request, tagged with the "battleLog"
			// source.
			addFriend.GetComponent<AddFriend>().SetFriend(battle.teams[enemy_index].players[0].uid, "battleLog");
		}
	}

	void OnClick()
	{
		if (!detailed) 
		{
			Messenger<BattleLog>.Broadcast (MessengerEventsEnum.DISPLAYING_BATTLELOG_DETAILS, battle);
		}
	}

	void calculateResult(bool myTotemDestroyed, bool enemyTotemDestroyed, int pointsDiff, bool myTeamSurrendered, bool enemySurrendered)
	{
		// Crushing results take priority over stars: an enemy invoker loss or surrender is a
		// victory even if we have fewer stars. Example: no totems or surrenders, stars 3 to 1
		// gives pointsDiff 2 and a normal victory (+1).
		if (enemyTotemDestroyed || enemySurrendered) 
		{
			base_victory.SetActive(true);
			base_defeat.SetActive(false);
			base_draw.SetActive(false);
			battle_global_result = battle_global_result + 1;
			textResult = "TID_BATTLELOG_VICTORY_CRUSHING";
			return;			
		} else if (myTotemDestroyed || myTeamSurrendered) 
		{
			base_victory.SetActive(false);
			base_defeat.SetActive(true);
			base_draw.SetActive(false);
			battle_global_result = battle_global_result - 1;
			textResult = "TID_BATTLELOG_DEFEAT_CRUSHING";
			return;
		} 
		if (pointsDiff > 0) 
		{
			base_victory.SetActive(true);
			base_defeat.SetActive(false);
			base_draw.SetActive(false);
			battle_global_result = battle_global_result + 1;
			textResult = "TID_BATTLELOG_VICTORY_NORMAL";
		} else if (pointsDiff < 0) 
		{
			base_victory.SetActive(false);
			base_defeat.SetActive(true);
			base_draw.SetActive(false);
			battle_global_result = battle_global_result - 1;
			textResult = "TID_BATTLELOG_DEFEAT_NORMAL";
		} else {
			base_victory.SetActive(false);
			base_defeat.SetActive(false);
			base_draw.SetActive(true);
			battle_global_result = 0;
			textResult = "TID_BATTLELOG_DRAW_NEUTRAL";
		}
	}
	
	/// <summary>
	/// Returns the index of the first team containing a player with the uid; falls back to 0 when
	/// none matches.
	/// </summary>
	int checkMyTeam(string uid)
	{
		for (int i=0; i<battle.teams.Count; i++) 
		{
			foreach(BattleLogPlayer p in battle.teams[i].players)
			{
				if(p.uid==uid)
				{
					return i;
				}
			}
		}
		return 0;
	}
	
	public int battleResult()
	{
		return battle_global_result;
	}
	
}
