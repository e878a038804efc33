/*
 * Fills the battle HUD rank display at the end of the frame after enabling, using the enemy's or
 * the player's rank parsed from DataProvider strings.
 */
using UnityEngine;
using System.Collections;

public class RankVisualHUDBattle : MonoBehaviour {

	public RankVisual rank;
	public bool isPlayer;
	void OnEnable ()
    {
        StartCoroutine(putRank());
	}

    IEnumerator putRank()
    {
        yield return new WaitForEndOfFrame();
        rank.init(int.Parse(!isPlayer ? DataProvider.Instance.EnemyRank : DataProvider.Instance.PlayerRank), false, 1200, false);
    }
}
