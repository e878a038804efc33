/*
 * Command kinds: None is 0 and the rest count up implicitly, so inserting an entry renumbers every
 * later one.
 */
namespace Common
{
	public enum GameButton
	{
		None = 0,
		SpawnUnit,
		SpawnUnitFromPowerUp,
		KillUnit,
		Powerup,
		RetreatBegin,
		RetreatEnd,
		SetMinionLane,
		SpawnMinions,
		ServerCreateMinion,
		ServerDeployPowerup,
		ServerAnticipateBonus,
		ServerSpawnBonus,
		Chat,
	}
}
