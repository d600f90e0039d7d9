/*
 * Declares shared, mutable state: public static arrays of ExerciseComplexity.Params. There are
 * four families (BRO, FR, FR_BRO, SIMP), each with levels 1 to 4, and each level has a plain, a
 * _rounding and a _symmetry variant, giving 48 fields, plus Table_fifty and Table_hundred. No
 * field has an initializer, so each holds null until something assigns it, and readers must not
 * index a table before then. Because the fields are public and writable, any caller can replace a
 * whole table, which changes it for every later reader.
 */
namespace Soroban.Statistics
{
    partial class ExerciseComplexityTables
    {
		/// <summary>
		/// BRO group: each level 1 to 4 is declared as a triple of the bare name, _rounding and
		/// _symmetry, and the same layout repeats in every group below.
		/// </summary>
		public static ExerciseComplexity.Params[] Table_BRO_1;
		public static ExerciseComplexity.Params[] Table_BRO_1_rounding;
		public static ExerciseComplexity.Params[] Table_BRO_1_symmetry;
		public static ExerciseComplexity.Params[] Table_BRO_2;
		public static ExerciseComplexity.Params[] Table_BRO_2_rounding;
		public static ExerciseComplexity.Params[] Table_BRO_2_symmetry;
		public static ExerciseComplexity.Params[] Table_BRO_3;
		public static ExerciseComplexity.Params[] Table_BRO_3_rounding;
		public static ExerciseComplexity.Params[] Table_BRO_3_symmetry;
		public static ExerciseComplexity.Params[] Table_BRO_4;
		public static ExerciseComplexity.Params[] Table_BRO_4_rounding;
		public static ExerciseComplexity.Params[] Table_BRO_4_symmetry;

		/// <summary>
		/// FR group, with the same level-and-variant layout as BRO.
		/// </summary>
		public static ExerciseComplexity.Params[] Table_FR_1;
		public static ExerciseComplexity.Params[] Table_FR_1_rounding;
		public static ExerciseComplexity.Params[] Table_FR_1_symmetry;
		public static ExerciseComplexity.Params[] Table_FR_2;
		public static ExerciseComplexity.Params[] Table_FR_2_rounding;
		public static ExerciseComplexity.Params[] Table_FR_2_symmetry;
		public static ExerciseComplexity.Params[] Table_FR_3;
		public static ExerciseComplexity.Params[] Table_FR_3_rounding;
		public static ExerciseComplexity.Params[] Table_FR_3_symmetry;
		public static ExerciseComplexity.Params[] Table_FR_4;
		public static ExerciseComplexity.Params[] Table_FR_4_rounding;
		public static ExerciseComplexity.Params[] Table_FR_4_symmetry;

		/// <summary>
		/// FR_BRO group: these are fields of their own, so assigning an FR or BRO field leaves them
		/// unchanged.
		/// </summary>
		public static ExerciseComplexity.Params[] Table_FR_BRO_1;
		public static ExerciseComplexity.Params[] Table_FR_BRO_1_rounding;
		public static ExerciseComplexity.Params[] Table_FR_BRO_1_symmetry;
		public static ExerciseComplexity.Params[] Table_FR_BRO_2;
		public static ExerciseComplexity.Params[] Table_FR_BRO_2_rounding;
		public static ExerciseComplexity.Params[] Table_FR_BRO_2_symmetry;
		public static ExerciseComplexity.Params[] Table_FR_BRO_3;
		public static ExerciseComplexity.Params[] Table_FR_BRO_3_rounding;
		public static ExerciseComplexity.Params[] Table_FR_BRO_3_symmetry;
		public static ExerciseComplexity.Params[] Table_FR_BRO_4;
		public static ExerciseComplexity.Params[] Table_FR_BRO_4_rounding;
		public static ExerciseComplexity.Params[] Table_FR_BRO_4_symmetry;

		/// <summary>
		/// SIMP group, the last of the four level-based families.
		/// </summary>
		public static ExerciseComplexity.Params[] Table_SIMP_1;
		public static ExerciseComplexity.Params[] Table_SIMP_1_rounding;
		public static ExerciseComplexity.Params[] Table_SIMP_1_symmetry;
		public static ExerciseComplexity.Params[] Table_SIMP_2;
		public static ExerciseComplexity.Params[] Table_SIMP_2_rounding;
		public static ExerciseComplexity.Params[] Table_SIMP_2_symmetry;
		public static ExerciseComplexity.Params[] Table_SIMP_3;
		public static ExerciseComplexity.Params[] Table_SIMP_3_rounding;
		public static ExerciseComplexity.Params[] Table_SIMP_3_symmetry;
		public static ExerciseComplexity.Params[] Table_SIMP_4;
		public static ExerciseComplexity.Params[] Table_SIMP_4_rounding;
		public static ExerciseComplexity.Params[] Table_SIMP_4_symmetry;

		/// <summary>
		/// These two fall outside the level-and-variant layout and have no numbered, _rounding or
		/// _symmetry counterparts.
		/// </summary>
		public static ExerciseComplexity.Params[] Table_fifty;
		public static ExerciseComplexity.Params[] Table_hundred;
	}
}
