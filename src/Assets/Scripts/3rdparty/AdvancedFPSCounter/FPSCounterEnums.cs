/*
 * Byte-backed enums for the FPS counter: severity levels, operation modes and screen anchors for
 * labels.
 */
namespace CodeStage.AdvancedFPSCounter
{
    public enum FPSLevel : byte
    {
        Normal = 0,
        Warning = 1,
        Critical = 2,
    }

    public enum OperationMode : byte
    {
        Disabled = 0,
        Background = 1,
        Normal = 2,
    }
}

namespace CodeStage.AdvancedFPSCounter.Labels
{
    /// <summary>
    /// The centre anchors take 4 and 5, so the values do not follow screen order.
    /// </summary>
    public enum LabelAnchor : byte
    {
        UpperLeft = 0,
        UpperRight = 1,
        LowerLeft = 2,
        LowerRight = 3,
        UpperCenter = 4,
        LowerCenter = 5,
    }
}
