/*
 * Picks the length and step time of an exercise for a pupil from fixed complexity tables.
 * GetDedParams reads the pupil's DedStatistics for the exercise features and uses its level to
 * index a per-level Params array. GetTable chooses that array: either a base-number table, or one
 * from AllTables selected by width, topic class and modifier. A level of 0 would index -1, so the
 * statistics must hold a level of at least 1 before this is called.
 */
using System;

namespace Soroban.Statistics
{
    static class ExerciseComplexity
    {
        /// <summary>
        /// Each value is the index of the innermost array in an AllTables row, so the order of the
        /// three tables listed there must match it.
        /// </summary>
        private enum ExerciseModifier
        {
            Normal = 0,
            Rounding = 1,
            Symmetry = 2
        }

        /// <summary>
        /// One table row: the exercise length and the step time for a given level.
        /// </summary>
        public struct Params
        {
            public Int32 Length;
            public Single StepTime;
        }

        /// <summary>
        /// Indexed as [width - 1][topic class][modifier]. Each width group holds four topic-class
        /// rows of three modifier tables, and each leaf table is indexed by level - 1. A width
        /// outside 1..4 or a topic class above 3 throws an index error.
        /// </summary>
        private static Params[][][][] AllTables =
            {
                #region Simplest

                new[] { new[]{ExerciseComplexityTables.Table_SIMP_1, 
                               ExerciseComplexityTables.Table_SIMP_1_rounding,
                               ExerciseComplexityTables.Table_SIMP_1_symmetry},
                        new[]{ExerciseComplexityTables.Table_BRO_1, 
                              ExerciseComplexityTables.Table_BRO_1_rounding,
                              ExerciseComplexityTables.Table_BRO_1_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_1, 
                              ExerciseComplexityTables.Table_FR_1_rounding,
                              ExerciseComplexityTables.Table_FR_1_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_BRO_1, 
                              ExerciseComplexityTables.Table_FR_BRO_1_rounding,
                              ExerciseComplexityTables.Table_FR_BRO_1_symmetry},
                },
                
                #endregion

                #region Simple

                new[] { new[]{ExerciseComplexityTables.Table_SIMP_2, 
                               ExerciseComplexityTables.Table_SIMP_2_rounding,
                               ExerciseComplexityTables.Table_SIMP_2_symmetry},
                        new[]{ExerciseComplexityTables.Table_BRO_2, 
                              ExerciseComplexityTables.Table_BRO_2_rounding,
                              ExerciseComplexityTables.Table_BRO_2_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_2, 
                              ExerciseComplexityTables.Table_FR_2_rounding,
                              ExerciseComplexityTables.Table_FR_2_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_BRO_2, 
                              ExerciseComplexityTables.Table_FR_BRO_2_rounding,
                              ExerciseComplexityTables.Table_FR_BRO_2_symmetry},
                },

                #endregion

                #region Medium

                new[] { new[]{ExerciseComplexityTables.Table_SIMP_3, 
                               ExerciseComplexityTables.Table_SIMP_3_rounding,
                               ExerciseComplexityTables.Table_SIMP_3_symmetry},
                        new[]{ExerciseComplexityTables.Table_BRO_3, 
                              ExerciseComplexityTables.Table_BRO_3_rounding,
                              ExerciseComplexityTables.Table_BRO_3_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_3, 
                              ExerciseComplexityTables.Table_FR_3_rounding,
                              ExerciseComplexityTables.Table_FR_3_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_BRO_3, 
                              ExerciseComplexityTables.Table_FR_BRO_3_rounding,
                              ExerciseComplexityTables.Table_FR_BRO_3_symmetry},
                },

                #endregion

                #region Hard

                new[] { new[]{ExerciseComplexityTables.Table_SIMP_4, 
                               ExerciseComplexityTables.Table_SIMP_4_rounding,
                               ExerciseComplexityTables.Table_SIMP_4_symmetry},
                        new[]{ExerciseComplexityTables.Table_BRO_4, 
                              ExerciseComplexityTables.Table_BRO_4_rounding,
                              ExerciseComplexityTables.Table_BRO_4_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_4, 
                              ExerciseComplexityTables.Table_FR_4_rounding,
                              ExerciseComplexityTables.Table_FR_4_symmetry},
                        new[]{ExerciseComplexityTables.Table_FR_BRO_4, 
                              ExerciseComplexityTables.Table_FR_BRO_4_rounding,
                              ExerciseComplexityTables.Table_FR_BRO_4_symmetry},
                },

                #endregion
            };


        public static Params GetDedParams(ExerciseFeatures feat, PupilStatistics stat)
        {
            var classStatistics = stat[feat];
            // Level 1 selects element 0. Because DedStatistics clamps levels to 1..100, a leaf
            // table needs as many entries as the highest level reached.
            return GetTable(feat, classStatistics.Ded.OpenedTopicName)[classStatistics.Ded.Level - 1];
        }

        private static Params[] GetTable(ExerciseFeatures feat, string topicName)
        {
            // A non-zero base number overrides topic, width and modifiers. Any value below 100,
            // such as 50, picks the fifty table, and 100 or above picks the hundred table.
            if (feat.BaseNumber != 0)
            {
                return feat.BaseNumber < 100 ? ExerciseComplexityTables.Table_fifty 
                                             : ExerciseComplexityTables.Table_hundred;
            }

            var topicClass = Topic.GetTopicClass(topicName);
            // Symmetry wins over rounding when both are set, and neither gives the normal table.
            var modifier = feat.Symmetry ? ExerciseModifier.Symmetry :
                           (feat.Rounding ? ExerciseModifier.Rounding : ExerciseModifier.Normal);

            // For width 2, topic class 1 and rounding, this reads AllTables[1][1][1], which is
            // Table_BRO_2_rounding.
            return AllTables[feat.Width - 1][(int)topicClass][(int)modifier];
        }
    }
}
