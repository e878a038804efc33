/*
 * Spline point contract: a read-only Index, position and in/out tangents in plain and Local
 * variants, and a Smooth flag.
 */
using UnityEngine;

public interface ISplinePoint
{
    int Index { get; }
    Vector3 Position { get; set; }
    Vector3 InTangent { get; set; }
    Vector3 OutTangent { get; set; }
    Vector3 PositionLocal { get; set; }
    Vector3 InTangentLocal { get; set; }
    Vector3 OutTangentLocal { get; set; }
    bool Smooth { get; set; }
}
