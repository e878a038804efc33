/*
 * Fills the versus screen with HUD avatars: slot 0 holds each side's leader and the following
 * slots hold its units in order. If game info is not ready at Awake, filling waits for
 * GAME_START_COUNTDOWN. The listener is removed in OnDestroy only when it was added.
 */
using System.Linq;
using UnityEngine;
using Lanes;

public class VersusScreen : MonoBehaviour {


	public UI2DSprite[] teamHeroes;
	public UI2DSprite[] enemyHeroes;
	bool bListener;

	void Awake() {

		if (GameManager.Instance != null && GameManager.Instance.gameInfo != null) {
			FillHeroesTextures();
		} else {
			Messenger.AddListener(MessengerEventsEnum.GAME_START_COUNTDOWN, FillHeroesTextures);
			bListener = true;
		}
	}

	void OnDestroy() {
		if( bListener ) {
			Messenger.RemoveListener( MessengerEventsEnum.GAME_START_COUNTDOWN, FillHeroesTextures );
		}
	}

	private void FillHeroesTextures() {

		// Takes the first players config whose connection team matches the local team.
		var playerArmy = GameManager.Instance.gameInfo.playersConfig.Where(p => p.connection.team == GameManager.Instance.GetPlayerTeam()).FirstOrDefault();
		if (playerArmy == null) {
			Debug.Log("Error in VersusScreen.FillHeroesTextures: playerArmy is null");
			return;
		}
		teamHeroes[0].sprite2D = playerArmy.leader.GetAvatarS(Lanes.Avatar.Hud);
		int i = 0;
		foreach (var unit in playerArmy.units) {
			// Units start at slot 1, so teamHeroes needs at least one more slot than the army has
			// units.
			teamHeroes[i + 1].sprite2D = unit.GetAvatarS(Lanes.Avatar.Hud);
			i++;
		}

		var enemyArmy = GameManager.Instance.gameInfo.playersConfig.Where(p => p.connection.team == GameManager.Instance.GetEnemyTeam()).FirstOrDefault();
		if (enemyArmy == null) {
			Debug.Log("Error in VersusScreen.FillHeroesTextures: enemyArmy is null");
			// This return also applies to the player side, so when the player's army is missing,
			// neither side is filled.
			return;
		}

		enemyHeroes[0].sprite2D = enemyArmy.leader.GetAvatarS(Lanes.Avatar.Hud);
		i = 0;
		foreach (var unit in enemyArmy.units) {
			enemyHeroes[i + 1].sprite2D = unit.GetAvatarS(Lanes.Avatar.Hud);
			i++;
		}
	}
}
