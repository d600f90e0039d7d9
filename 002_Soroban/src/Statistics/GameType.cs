/*
 * Three game kinds, Ded, Flash and Mult, numbered 0, 1 and 2.
 */
namespace Soroban.Statistics
{
    public enum GameType
    {
        Ded,
        Flash,
        Mult
    }
}
