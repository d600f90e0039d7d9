/// <summary>
/// Game kinds. The first five values index SorobanUtility.TOPIC_SIZE, Session.homeworkIds and the
/// "MiniGameName&lt;n&gt;" texts: PlusMinus 0, Plus 1, Minus 2, GuessNumber 3 (no topics),
/// Multiply 4. Ded, Flash, FlashMinus and Mult are the new server's names of the same games and are
/// exchanged as strings, so they keep values of their own. The map names alias the first five
/// (MapItem draws 0..4); they come last so that ToString gives the main names.
/// </summary>
public enum GameType
{
    PlusMinus = 0,
    Plus = 1,
    Minus = 2,
    GuessNumber = 3,
    Multiply = 4,
    Ded = 5,
    Flash = 6,
    FlashMinus = 7,
    Mult = 8,

    Stage_1 = PlusMinus,
    Stage_2 = Plus,
    Stage_3 = Minus,
    Map = GuessNumber
}
