using System;
using System.Linq;

namespace Soroban.Statistics
{
	public struct OperationEntry
    {
		public int Rating;
		/// <summary>
		/// This field is used to detect stale entries to deal with.
		/// </summary>
		public DateTime LastRatingUpdate;

		public int CalcEffectiveRating(DateTime currentTime, float reductionPerDay)
		{
			// An entry that was never updated gets no decay.
			if (LastRatingUpdate == default)
            {
				return Rating;
            }
			int days = (currentTime.Date - LastRatingUpdate.Date).Days;
			if (days < 0)    // Invalid system clock
            {
				days = 0;    // use store rating
			}
			// Whole days of staleness cost a rounded reduction, e.g. 3 days at 1.5 per day lowers
			// rating 10 to 5, never below 0.
			int reduction = (int)Math.Round(days * reductionPerDay);
			return Math.Max(0, Rating - reduction);
		}
	}
}
