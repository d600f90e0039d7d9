/// <summary>
/// Which kind of homework the session runs.
/// </summary>
public enum HomeworkType
{
    None,
    Manual,
    Auto
}
