/*
 * Rarity tiers, and a rank range from 0 to Model.Rank.MAX_RANK.
 */
namespace Assets.Scripts.Menus.PanelControllers
{
    public enum FriendsRankingRarity
    {
        ELITE,
        HIGH,
        MEDIUM,
        LOW
    }

    public enum FriendsRankingRanges
    {
        MIN = 0,
        MAX = Model.Rank.MAX_RANK
    }
}
