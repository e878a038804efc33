// Stand-in for RageTools' vector shapes: the colours and opacity are kept; nothing is drawn.
using UnityEngine;

public class RageSpline : MonoBehaviour
{
    public Color outlineColor1 = Color.white;
    public Color outlineColor2 = Color.white;
    public Color fillColor1 = Color.white;
    public Color fillColor2 = Color.white;
    public Color embossColor1 = Color.white;
    public Color embossColor2 = Color.white;

    public void RefreshMesh(bool refreshFillTriangulation, bool refreshEmbossAngle, bool refreshPhysics) { }
}

public class RageGroup : MonoBehaviour
{
    public float OpacityMult = 1f;
}
