/*
 * Groups an exercise's column width with a VerbalCounting flag as a value.
 */
namespace Soroban.Statistics
{
    public struct ExerciseClass
    {
        public int Width;
        public bool VerbalCounting;
    }
}
