/// <summary>
/// Side of a jigsaw piece. The two tab kinds are 1 and 2, so that sides that fit add up to 3.
/// </summary>
public enum SideType
{
    NONE = 0,
    CONVEX = 1,
    CONCAVE = 2
}
