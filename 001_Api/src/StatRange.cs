/// <summary>
/// Statistics period; the value is its length in days and the lower-case name is sent as "interval".
/// </summary>
public enum StatRange
{
    WEEK = 7
}
