using System;

namespace Soroban.Statistics
{
	/// <summary>
	/// Chosen options for the exercise, either by the pupil or the teacher.
	/// </summary>
	public class ExerciseFeatures
	{
		public GameType Type { get; set; }

		public int Width { get; set; }

		/// <summary>
		/// Sound support for 0-9x10-90
		/// </summary>
		public bool VerbalCounting { get; set; }

		public bool Symmetry { get; set; }

		public bool Rounding { get; set; }
		
		/// <summary>
		/// Valid values: 0,10,...,100 -- 0 for none
		/// </summary>
		public int BaseNumber { get; set; }

		public ExerciseFeatures(GameType type, int width)
		{
			Type = type;
			Width = width;
		}


		/// <summary>
		/// Statistics are keyed by this class, so only Width and VerbalCounting separate stored
		/// statistics; symmetry, rounding and base number share one table.
		/// </summary>
		public ExerciseClass Class
		{
			get
			{
                // A new instance is built on each read, so dictionary lookups depend on
                // ExerciseClass equality rather than reference.
                return new ExerciseClass()
                {
                    Width = Width,
                    VerbalCounting = VerbalCounting,
                };
			}
		}
    }

}
