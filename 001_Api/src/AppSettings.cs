/// <summary>
/// App-wide switches.
/// </summary>
public static class AppSettings
{
    /// <summary>
    /// Answers are entered on the abacus instead of the number pad.
    /// </summary>
    public static bool IsAbacusInput;
}
