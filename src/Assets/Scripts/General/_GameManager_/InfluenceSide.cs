/*
 * Sides an influence may target, with implicit values 0 to 3 and All last.
 */
namespace Common
{
	public enum InfluenceSide
	{
		Friendly,
		OtherFriendly,
		Enemy,

		All,
	}
}
