/// <summary>
/// Digit width of the numbers; the values equal the widths, because widths are cast to it and back.
/// </summary>
public enum Capacity
{
    One = 1,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5
}
