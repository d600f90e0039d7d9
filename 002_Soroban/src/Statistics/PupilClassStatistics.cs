/*
 * Ded statistics always exist; multiplication statistics exist only for widths up to 3, otherwise
 * Mult stays null.
 */
namespace Soroban.Statistics
{
	public class PupilClassStatistics
	{
		public PupilClassStatistics(ExerciseClass cl)
		{
			Ded = new DedStatistics();
			if (cl.Width <= 3)
            {
				Mult = new MultStatistics();
            }
		}


		public DedStatistics Ded { get; private set; }
		
		public MultStatistics Mult { get; private set; }
	}
}
