/// <summary>
/// Named tween identifiers, each pinned to an explicit integer value.
/// </summary>
public enum TweenID
{
    MissionInPanel = 82,
    NewMissionText = 83
}
