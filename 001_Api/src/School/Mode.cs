namespace School
{
    /// <summary>
    /// How the school room is entered: free practice or homework.
    /// </summary>
    public enum Mode
    {
        Default,
        Homework
    }
}
