/*
 * Rarity tiers ordered Common, Rare, Epic, with None as zero.
 */
namespace Common
{
	public enum Rarity
	{
		None = 0,
		Common = 1,
		Rare = 2,
		Epic = 3,
	}
}
