/// <summary>
/// Bit flags for Unity lifecycle callbacks, so they combine; Awake|Start is 5.
/// </summary>
[System.Flags]
public enum UnityEnableEvent
{
    Awake = 0x1,
    OnEnable = 0x2,
    Start = 0x4
}
