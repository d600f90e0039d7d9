/*
 * Chooses a multiplication exercise. Every multiplicand of the configured width is paired with the
 * multiplier of each topic up to the active one, and the pair with the lowest fine wins, where the
 * fine is rating-based plus a random part. OpenTopic sets the active topic, CreateNewExercise
 * picks the pair, and RegisterAnswer checks the product and updates the MultStatistics ratings.
 */
using System;
using System.IO;

namespace Soroban.Statistics
{
	public class MultManager : GameManager
	{
		/// <summary>
		/// Declaration order sets the progression: every topic up to the active index is eligible,
		/// and each name's digits after the letter give its multiplier.
		/// </summary>
		private enum TopicIndex : int { M2, M10, M11, M12, M5, M6, M7, M9, M8, M3, M4 }

		public struct Exercise
		{
			public uint Multiplicand;
			public uint Multiplier;

			public uint Result()
			{
				return Multiplicand * Multiplier;
			}
		}

		private static readonly uint[] topicMultipliers;
		private int width;
		private TopicIndex activeTopic;
		private int ratingStepFine;
		private int randomFineRange;
		private DateTime currentTime;
		private Exercise exercise;
		private bool exerciseCreated;

		public MultManager(PupilStatistics statistics) : base(statistics) { }


		public override string[] AllTopicNames
        {
			get { return Enum.GetNames(typeof(TopicIndex)); }
        }


        public override void OpenTopic(string topicName, int startLevel)
        {
			activeTopic = ParseTopicName(topicName);
        }


		public string ActiveTopic
        {
			get { return GetTopicName(activeTopic); }
        }


		public MultStatistics ActiveStatistics
        {
			get { return statistics[ActiveExerciseFeatures].Mult;}
        }


		public override void PrintTuningParams(StreamWriter log)
        {
        }


		public override double FullExerciseSeconds
		{
			get { return 10.0; }
		}

		
		public override void CreateNewExercise(DateTime currentTime)
		{
			this.currentTime = currentTime;
			width = ActiveExerciseFeatures.Width;
			generateExercise();
			exerciseCreated = true;
		}


		public Exercise GetExercise
		{
			get { return exercise; }
		}


		public override uint GetLastExerciseResult()
		{
			return exercise.Result();
		}


		public override bool RegisterAnswer(uint answer, DateTime exerciseUTC)
		{
			bool good = answer == exercise.Result();
			ActiveStatistics.UpdateStatistics(good, exercise.Multiplicand, exercise.Multiplier, exerciseUTC);
			exerciseCreated = false;
			return good;
		}


		// ------ Static members


		private static TopicIndex ParseTopicName(string name)
        {
			// Enum.Parse throws for a name that is not a member.
			return (TopicIndex)Enum.Parse(typeof(TopicIndex), name);
		}

		private static string GetTopicName(TopicIndex ti)
		{
			return Enum.GetName(typeof(TopicIndex), ti);
		}


		/// <summary>
		/// Fills multipliers by position, e.g. M10 at index 1 gives 10, so array indices match
		/// TopicIndex values.
		/// </summary>
		static MultManager()
		{
			string[] names = Enum.GetNames(typeof(TopicIndex));
			topicMultipliers = new uint[names.Length];
			for (int i = 0; i < topicMultipliers.Length; ++i)
			{
				topicMultipliers[i] = uint.Parse(names[i].Substring(1));
			}
		}


		// ------ Algorithm.

		private void generateExercise()
        {
			prepareParams();
			// Width 2 gives multiplicands 10 through 99.
			uint min = (uint)Math.Pow(10, width - 1);
			uint max = (uint)Math.Pow(10, width) - 1;
			int minFineOverall = Int32.MaxValue;
			for (int topic = 0; topic <= (int)activeTopic; ++topic)
            {
				Exercise ex;
				ex.Multiplier = topicMultipliers[topic];
				for (ex.Multiplicand = min; ex.Multiplicand <= max; ++ex.Multiplicand)
                {
					int fine = calcFine(ex);
					// Strict less-than keeps the first pair on ties; with a positive step fine,
					// lower-rated pairs are preferred.
					if (fine < minFineOverall)
                    {
						minFineOverall = fine;
						exercise = ex;
                    }
                }
            }
        }


		private void prepareParams()
        {
			ratingStepFine = tuningParams.MultRatingStepFine;
			// The random range grows with the width.
			randomFineRange = width * tuningParams.MultRandomFineRange;
        }


		private int calcFine(Exercise ex)
        {
			int fine = ratingStepFine * ActiveStatistics.Rating(ex.Multiplicand, ex.Multiplier);
			if (randomFineRange > 0)
            {
				fine += rnd.Next(randomFineRange);
            }
			return fine;
        }
    }
}
