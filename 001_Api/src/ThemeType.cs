/// <summary>
/// Topic family of a theme button; the value n selects the text "topicLevel&lt;n&gt;".
/// </summary>
public enum ThemeType
{
    None = 0,
    Simple = 1,
    Bro = 2,
    Friend = 3,
    BroFriend = 4
}
