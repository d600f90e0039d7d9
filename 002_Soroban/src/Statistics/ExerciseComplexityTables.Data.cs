namespace Soroban.Statistics
{
    partial class ExerciseComplexityTables
    {
		/// <summary>
		/// The data half: the original tuned values were not shipped, so every table gets 100 levels
		/// in even ramps. Length grows and StepTime (seconds) shrinks from level 1 to level 100. Wider numbers and harder techniques give more time per
		/// step and, without rounding or symmetry, fewer steps at the top; rounding exercises are
		/// built one digit wide and symmetry ones repeat one digit in every column, so their tables
		/// stay close to the one-digit ones.
		/// </summary>
		static ExerciseComplexityTables()
		{
			//                          Levels(length at 1, length at 100, step time at 1, step time at 100)
			Table_BRO_1               = Levels(3, 12, 2.5f, 1.0f);
			Table_BRO_1_rounding      = Levels(3, 12, 2.5f, 1.0f);
			Table_BRO_1_symmetry      = Levels(3, 12, 2.5f, 1.0f);
			Table_BRO_2               = Levels(3, 11, 3.0f, 1.2f);
			Table_BRO_2_rounding      = Levels(3, 12, 2.75f, 1.1f);
			Table_BRO_2_symmetry      = Levels(3, 12, 2.75f, 1.1f);
			Table_BRO_3               = Levels(3, 10, 3.5f, 1.4f);
			Table_BRO_3_rounding      = Levels(3, 12, 3.0f, 1.2f);
			Table_BRO_3_symmetry      = Levels(3, 12, 3.0f, 1.2f);
			Table_BRO_4               = Levels(3,  9, 4.0f, 1.6f);
			Table_BRO_4_rounding      = Levels(3, 12, 3.25f, 1.3f);
			Table_BRO_4_symmetry      = Levels(3, 12, 3.25f, 1.3f);

			Table_FR_1                = Levels(3, 12, 3.0f, 1.2f);
			Table_FR_1_rounding       = Levels(3, 12, 3.0f, 1.2f);
			Table_FR_1_symmetry       = Levels(3, 12, 3.0f, 1.2f);
			Table_FR_2                = Levels(3, 11, 3.5f, 1.4f);
			Table_FR_2_rounding       = Levels(3, 12, 3.25f, 1.3f);
			Table_FR_2_symmetry       = Levels(3, 12, 3.25f, 1.3f);
			Table_FR_3                = Levels(3, 10, 4.0f, 1.6f);
			Table_FR_3_rounding       = Levels(3, 12, 3.5f, 1.4f);
			Table_FR_3_symmetry       = Levels(3, 12, 3.5f, 1.4f);
			Table_FR_4                = Levels(3,  9, 4.5f, 1.8f);
			Table_FR_4_rounding       = Levels(3, 12, 3.75f, 1.5f);
			Table_FR_4_symmetry       = Levels(3, 12, 3.75f, 1.5f);

			Table_FR_BRO_1            = Levels(3, 12, 3.5f, 1.4f);
			Table_FR_BRO_1_rounding   = Levels(3, 12, 3.5f, 1.4f);
			Table_FR_BRO_1_symmetry   = Levels(3, 12, 3.5f, 1.4f);
			Table_FR_BRO_2            = Levels(3, 11, 4.0f, 1.6f);
			Table_FR_BRO_2_rounding   = Levels(3, 12, 3.75f, 1.5f);
			Table_FR_BRO_2_symmetry   = Levels(3, 12, 3.75f, 1.5f);
			Table_FR_BRO_3            = Levels(3, 10, 4.5f, 1.8f);
			Table_FR_BRO_3_rounding   = Levels(3, 12, 4.0f, 1.6f);
			Table_FR_BRO_3_symmetry   = Levels(3, 12, 4.0f, 1.6f);
			Table_FR_BRO_4            = Levels(3,  9, 5.0f, 2.0f);
			Table_FR_BRO_4_rounding   = Levels(3, 12, 4.25f, 1.7f);
			Table_FR_BRO_4_symmetry   = Levels(3, 12, 4.25f, 1.7f);

			Table_SIMP_1              = Levels(3, 12, 2.0f, 0.8f);
			Table_SIMP_1_rounding     = Levels(3, 12, 2.0f, 0.8f);
			Table_SIMP_1_symmetry     = Levels(3, 12, 2.0f, 0.8f);
			Table_SIMP_2              = Levels(3, 11, 2.5f, 1.0f);
			Table_SIMP_2_rounding     = Levels(3, 12, 2.25f, 0.9f);
			Table_SIMP_2_symmetry     = Levels(3, 12, 2.25f, 0.9f);
			Table_SIMP_3              = Levels(3, 10, 3.0f, 1.2f);
			Table_SIMP_3_rounding     = Levels(3, 12, 2.5f, 1.0f);
			Table_SIMP_3_symmetry     = Levels(3, 12, 2.5f, 1.0f);
			Table_SIMP_4              = Levels(3,  9, 3.5f, 1.4f);
			Table_SIMP_4_rounding     = Levels(3, 12, 2.75f, 1.1f);
			Table_SIMP_4_symmetry     = Levels(3, 12, 2.75f, 1.1f);

			Table_fifty               = Levels(3, 10, 2.5f, 1.0f);
			Table_hundred             = Levels(3, 10, 3.0f, 1.2f);
		}

		private static ExerciseComplexity.Params[] Levels(int firstLength, int lastLength,
			float firstStepTime, float lastStepTime)
		{
			var table = new ExerciseComplexity.Params[100];
			for (int i = 0; i < table.Length; i++)
			{
				// Row i is level i + 1; both values move in even steps from the first row to the last.
				table[i].Length = firstLength + (lastLength - firstLength) * i / (table.Length - 1);
				table[i].StepTime = firstStepTime + (lastStepTime - firstStepTime) * i / (table.Length - 1);
			}
			return table;
		}
	}
}
