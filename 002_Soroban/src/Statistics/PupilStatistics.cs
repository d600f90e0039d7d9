/*
 * Keeps one PupilClassStatistics per ExerciseClass key, creating it on first lookup. The features
 * indexer looks up by the class built from the features' width and verbal counting.
 */
using System.Collections.Generic;


namespace Soroban.Statistics
{
	public class PupilStatistics
	{
		public PupilStatistics()
		{
			tables = new Dictionary<ExerciseClass, PupilClassStatistics>();
        }

		public PupilClassStatistics this[ExerciseClass cl]
		{
			get
			{
				if (!tables.TryGetValue(cl, out PupilClassStatistics table))
				{
					tables.Add(cl, table = new PupilClassStatistics(cl));
				}
				return table;
			}
		}

		public PupilClassStatistics this[ExerciseFeatures feat]
		{
			get
			{
				return this[feat.Class];
			}
		}

		private Dictionary<ExerciseClass, PupilClassStatistics> tables;
	}
}
