// The start: builds the game's scenes on the engine stand-in and runs the player loop.
public static class Program
{
    public static void Main(string[] args)
    {
    }
}
