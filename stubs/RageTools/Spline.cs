// Stand-in for RageTools' Spline: the outline and corner kinds that the shape interfaces name.
public class Spline
{
    public enum OutlineType
    {
        None,
        Loop,
        Free
    }

    public enum CornerType
    {
        Default,
        Beak
    }
}
