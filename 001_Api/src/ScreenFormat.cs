/// <summary>
/// Screen shape that picks a camera place; screens narrower than 1.4:1 count as Square.
/// </summary>
public enum ScreenFormat
{
    Wide,
    Square
}
