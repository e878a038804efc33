/// <summary>
/// Named targets, gems, team and altar, such as a collecting gacha box's target.
/// </summary>
public static class GetWorldPosition
{
    public enum Objects
    {
        Gems,
        Team,
        Altar
    }
}
