using Soroban.Generators;


namespace Soroban.Statistics
{
	class Storage
	{
		public Storage()
		{
		}


		/// <summary>
		/// Returns default tuning params.
		/// </summary>
		public TuningParams ReadTuningParams()
		{
			// No stored values are read; defaults are always returned.
			return new TuningParams();
        }
	}
}
