/*
 * Base for the game managers. It holds the pupil statistics, a replaceable random source and
 * tuning parameters, and defines the cycle of opening a topic, creating an exercise, reading its
 * result and registering an answer. ActiveExerciseFeatures must be set before subclasses look up
 * statistics.
 */
using System;
using System.IO;

using Soroban.Generators;

namespace Soroban.Statistics
{
	public abstract class GameManager
	{

		protected readonly PupilStatistics statistics;
		protected Random rnd;
		protected TuningParams tuningParams;



        public GameManager(PupilStatistics statistics)
        {
			this.statistics = statistics;
			rnd = new Random();
			tuningParams = new TuningParams();
        }


		// May be mocked
		public void SetRandom(Random rnd)
		{
			this.rnd = rnd;
		}

		public abstract string[] AllTopicNames { get; }

		public ExerciseFeatures ActiveExerciseFeatures { get; set; }

		public TuningParams TuningParams => tuningParams;

        public abstract void OpenTopic(string topicName, int startLevel);
		public abstract void CreateNewExercise(DateTime currentTime);
		public abstract uint GetLastExerciseResult();
		/// <returns>true if the answer was correct, false otherwise</returns>
		public abstract bool RegisterAnswer(uint answer, DateTime exerciseUTC);
		public abstract double FullExerciseSeconds { get; }
		public abstract void PrintTuningParams(StreamWriter log);
    }
}
