/*
 * Action kinds from generic powerup to trap placement, numbered 0 to 5.
 */
namespace Common
{
	public enum ActionType
	{
		GenericPowerup = 0,
		Projectile = 1,
		ModifyStats = 2,
		Teleport = 3,
		Spawn = 4,
		PlaceTrap = 5,
	}
}
