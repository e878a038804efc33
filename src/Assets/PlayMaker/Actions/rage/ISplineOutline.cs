/*
 * Read-write outline style settings, plus GetWidth, which returns a width for a given index.
 */
using UnityEngine;

public interface ISplineOutline
{
    Spline.OutlineType Type { get; set; }
    Color StartColor { get; set; }
    Color EndColor { get; set; }
    float Width { get; set; }
    float GetWidth(int index);
    float AntialiasingWidth { get; set; }
    Spline.CornerType CornerType { get; set; }
}
