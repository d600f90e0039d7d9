/*
 * Keeps a rating for each combination of multiplicand digit and multiplier 2..12. A number's
 * rating sums over its decimal digits, so 34 × 5 adds the entries for 3 and 4 with 5. Each answer
 * moves those same entries up or down by one.
 */
using System;


namespace Soroban.Statistics
{
	public class MultStatistics
	{
		private const int MinMultiplier = 2;
		private const int MaxMultiplier = 12;
		
		private struct Entry
        {
			public int Rating;
        }
		private Entry[,] ratings;

		public MultStatistics()
        {
			ratings = new Entry[10, MaxMultiplier - MinMultiplier + 1];
		}

		public int Rating(uint multiplicand, uint multiplier)
        {
			int rating = 0;
			for (; multiplicand > 0; multiplicand /= 10)
			{
				uint digit = multiplicand % 10;
				rating += ratings[digit, MultiplierIndex((int)multiplier)].Rating;
			}
			return rating;
		}

		public void UpdateStatistics(bool answerGood, uint multiplicand, uint multiplier, DateTime currentTime)
        {
			for (; multiplicand > 0; multiplicand /= 10)
            {
				uint digit = multiplicand % 10;
				ratings[digit, MultiplierIndex((int)multiplier)].Rating += answerGood ? 1 : -1;
            }

        }

		private int MultiplierIndex(int multiplier)
        {
			return multiplier - MinMultiplier;
        }
    }
}
