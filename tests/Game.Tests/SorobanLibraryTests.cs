/*
 * Tests the Soroban generator and statistics classes directly, without the game. Each test builds
 * a manager over fresh PupilStatistics, seeds it with Random(1) so the exercises repeat from run
 * to run, sets the exercise features and opens a topic at a level. It then creates exercises and
 * registers answers. The checks cover terms adding up to the result, level and operation ratings
 * following right and wrong answers, which multipliers a Mult topic uses, and how base number,
 * rounding and symmetry shape the terms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // Inside the namespace, so that these win over the game's global Topic and GameType.
    using Soroban.Generators;
    using Soroban.Statistics;

    // The exercise generator and pupil statistics of 002_Soroban (issue 11, job J23).
    public class SorobanLibraryTests
    {
        /// <summary>
        /// Sets statistics, seeded random, features and topic in that order and leaves the manager
        /// ready for CreateNewExercise; an invalid base number is accepted here and refused only by
        /// the first exercise.
        /// </summary>
        private static DedManager Ded(string topic, int width, int level = 50, bool symmetry = false,
                                      bool rounding = false, int baseNumber = 0)
        {
            var dm = new DedManager(new PupilStatistics());
            dm.SetRandom(new Random(1));
            dm.ActiveExerciseFeatures = new ExerciseFeatures(GameType.Ded, width)
                { Symmetry = symmetry, Rounding = rounding, BaseNumber = baseNumber };
            dm.OpenTopic(topic, level);
            return dm;
        }

        /// <summary>
        /// Reading Steps commits each step it yields, as the symmetry test shows, so the whole
        /// sequence is read once into an array.
        /// </summary>
        private static int[] Next(DedManager dm)
        {
            dm.CreateNewExercise(DateTime.UtcNow);
            return dm.Steps.ToArray();
        }

        private static void AssertSumsToResult(DedManager dm)
        {
            int[] terms = Next(dm);
            Assert.Equal(dm.Length, terms.Length);
            // Both sides are widened to long: the terms may be negative and many wide terms are
            // added, while the result is a uint.
            Assert.Equal((long)dm.GetLastExerciseResult(), terms.Sum(t => (long)t));
        }

        [Fact]
        public void J23_ExercisesSumToTheResult_ForEveryTopicClassWidthAndMode()
        {
            // 4 topics × 4 widths × 3 modes (plain, symmetry, rounding) give 48 managers, then ten
            // base numbers from 10 to 100 are tried at width 2.
            foreach (string topic in new[] { "S4", "B2", "F5", "FB7" })
                for (int width = 1; width <= 4; width++)
                    for (int mode = 0; mode < 3; mode++)
                        AssertSumsToResult(Ded(topic, width, symmetry: mode == 1, rounding: mode == 2));
            for (int baseNumber = 10; baseNumber <= 100; baseNumber += 10)
                AssertSumsToResult(Ded("F5", 2, baseNumber: baseNumber));
        }

        [Fact]
        public void J23_LevelRisesAfterGoodAnswers_AndFallsAfterBadOnes()
        {
            // From level 10, six right answers must raise the level, and four wrong ones (result +
            // 1) must bring it below that peak; RegisterAnswer returns whether the answer was
            // right.
            var dm = Ded("F5", 1, level: 10);
            Func<bool, int, int> answer = (good, times) =>
            {
                for (int i = 0; i < times; i++)
                {
                    Next(dm);
                    uint result = dm.GetLastExerciseResult();
                    Assert.Equal(good, dm.RegisterAnswer(good ? result : result + 1, DateTime.UtcNow));
                }
                return dm.ActiveStatistics.Level;
            };
            int top = answer(true, 6);
            Assert.True(top > 10);
            Assert.True(answer(false, 4) < top);
        }

        [Fact]
        public void J23_MultTasksUseTheMultipliersUpToTheOpenedTopic()
        {
            var mm = new MultManager(new PupilStatistics());
            mm.SetRandom(new Random(1));
            mm.ActiveExerciseFeatures = new ExerciseFeatures(GameType.Mult, 2);
            mm.OpenTopic("M5", 1);   // unlock order M2, M10, M11, M12, M5, ...
            var used = new HashSet<uint>();
            for (int i = 0; i < 20; i++)
            {
                mm.CreateNewExercise(DateTime.UtcNow);
                var ex = mm.GetExercise;
                Assert.InRange(ex.Multiplicand, 10u, 99u);
                used.Add(ex.Multiplier);
                Assert.True(mm.RegisterAnswer(ex.Multiplicand * ex.Multiplier, DateTime.UtcNow));
            }
            // Over 20 exercises every multiplier opened up to M5 appears and no other, so M5 adds
            // 5 to 2, 10, 11 and 12.
            Assert.Equal(new uint[] { 2, 5, 10, 11, 12 }, used.OrderBy(m => m));
        }

        /// <summary>
        /// A right answer sets every used operation's rating to the level, 20. A wrong one lowers
        /// each rating by one but not below 1, and a rating of 0 stays 0. Operations whose Through
        /// is 0 are left out.
        /// </summary>
        [Fact]
        public void Answers_RateUsedOperationsAtTheLevel_OrLowerThemByOne()
        {
            var dm = Ded("S1", 1, level: 20);   // +1 and -1 only, so both exercises use them
            Func<OpCode[]> opsOfNext = () =>
            {
                dm.CreateNewExercise(DateTime.UtcNow);
                return dm.StepsWithOpCodes.SelectMany(s => s).Where(op => op.Through != 0).ToArray();
            };
            Func<OpCode, int> rating = op => dm.ActiveStatistics.OpTable[op].Rating;

            OpCode[] ops = opsOfNext();
            dm.RegisterAnswer(dm.GetLastExerciseResult(), DateTime.UtcNow);
            Assert.All(ops, op => Assert.Equal(20, rating(op)));

            ops = opsOfNext();
            int[] before = ops.Select(rating).ToArray();
            dm.RegisterAnswer(dm.GetLastExerciseResult() + 1, DateTime.UtcNow);
            Assert.Contains(20, before);
            // For example, ratings [20, 20] become [19, 19]; a 1 stays 1 and a 0 stays 0.
            Assert.Equal(before.Select(r => r == 0 ? 0 : Math.Max(r - 1, 1)), ops.Select(rating));
        }

        [Theory]
        [InlineData(1, 50)]    // base numbers need width 2
        [InlineData(2, 55)]    // not a multiple of ten
        [InlineData(2, 110)]   // above 100
        public void BaseNumber_InvalidFeaturesAreRefused(int width, int baseNumber)
        {
            var dm = Ded("F5", width, baseNumber: baseNumber);
            Assert.Throws<ArgumentException>(() => dm.CreateNewExercise(DateTime.UtcNow));
        }

        [Fact]
        public void Rounding_ScalesOneDigitTermsToTheWidth()
        {
            // At width 3 with rounding each term is one digit followed by two zeros: a multiple of
            // 100 between -900 and 900.
            Assert.All(Next(Ded("F5", 3, rounding: true)), t =>
            {
                Assert.Equal(0, t % 100);
                Assert.InRange(Math.Abs(t), 0, 900);
            });
        }

        [Fact]
        public void Symmetry_TermsRepeatOneDigit_AndEachTermCommitsOneStep()
        {
            var dm = Ded("F5", 3, symmetry: true);
            dm.OpCodeStatistics = new Dictionary<OpCode, int>();   // counts the columns of committed steps
            dm.CreateNewExercise(DateTime.UtcNow);
            // Only two terms are enumerated, yet two steps of three columns each (6 in all) must
            // be counted, so steps are committed as Steps is read and not when the exercise is
            // made.
            dm.Steps.Take(2).ToArray();
            Assert.Equal(2 * 3, dm.OpCodeStatistics.Values.Sum());
            // Each term is one digit written three times, such as 333 or -555.
            Assert.All(dm.Steps, t => Assert.Matches(@"^(\d)\1\1$", Math.Abs(t).ToString()));
        }
    }
}
