/*
 * Tracks an adaptive level, kept within 1..100, for the opened topic, and keeps per-operation
 * ratings in an OperationTable. SetNewTopic resets the streak state. Each answer then goes through
 * UpdateStatistics, which lets UpdateThresholds move the level before it rates the answer's
 * operations against that level. Good answers lift ratings up to the level, and bad ones lower
 * each distinct affected operation by one.
 */
using System;
using System.Collections.Generic;
using Soroban.Generators;

namespace Soroban.Statistics
{
    public class DedStatistics
    {
        private const int MIN_LEVEL = 1;
        private const int MAX_LEVEL = 100;

        private const int MIN_THRESHOLD = 1;
        private const int MAX_GOOD_THRESHOLD = 5;
        private const int MAX_BAD_THRESHOLD = 2;

        private OperationTable table;

        private string openedTopicName;
        private int level;

        /// <summary>
        /// The number of answers in a row needed to move the level. It grows by one at each switch
        /// between good and bad answers, up to 5, and is 0 only before the first SetNewTopic.
        /// </summary>
        private int threshold;
        private bool wasUp;
        private int sameTypeLength;

        public DedStatistics()
        {
            this.table = new OperationTable();
        }

        public OperationTable OpTable
        {
            get { return table; }
        }

        public int Level
        {
            get { return level; }
        }

        public string OpenedTopicName
        {
            get { return openedTopicName; }
        }

        public bool WasLastAnswerGood
        {
            get { return wasUp; }
        }

        public int SameTypeLength
        {
            get { return sameTypeLength; }
        }

        public int Threshold
        {
            get { return threshold; }
        }

        public void SetNewTopic(string newTopic, int startLevel)
        {
            // Only the first topic sets the level freely, and later ones can only lower it. From
            // level 10, a startLevel of 15 keeps 10, while a startLevel of 4 gives 4.
            if (String.IsNullOrEmpty(openedTopicName) || (startLevel < level))
            {
                this.level = startLevel;
            }
            openedTopicName = newTopic;
            threshold = MIN_THRESHOLD;
            wasUp = false;
            sameTypeLength = 0;
        }

        public void UpdateStatistics(bool answerGood, StepOperation[] steps, DateTime currentTime,
                                     float ratingReductionPerDay)
        {
            UpdateThresholds(answerGood);
            if (answerGood)
            {
                UpdateOperationsGood(steps, currentTime, ratingReductionPerDay);
            }
            else
            {
                UpdateOperationsBad(steps);
            }
        }

        private void UpdateThresholds(bool answerGood)
        {
            if (threshold == 0)
            {
                MoveLevel(answerGood);
                threshold = MIN_THRESHOLD;
            }
            else
            {
                // Right after SetNewTopic, wasUp is false and threshold is 1. A first bad answer
                // therefore has cap min(1,2)=1 and drops the level at once. A first good answer
                // lands in the else branch with threshold 2, and a second good answer raises the
                // level.
                if (answerGood == wasUp)
                {
                    int cappedThreshold = Math.Min(threshold, answerGood ? MAX_GOOD_THRESHOLD : MAX_BAD_THRESHOLD);
                    if (++sameTypeLength >= cappedThreshold)
                        MoveLevel(answerGood);
                }
                else
                {
                    // A switch starts a new streak that counts this answer. Bad streaks stay
                    // capped at 2 however high the threshold grows.
                    this.sameTypeLength = MIN_THRESHOLD;
                    this.wasUp = answerGood;
                    this.threshold = Math.Min(threshold + 1, Math.Max(MIN_THRESHOLD + 1, MAX_GOOD_THRESHOLD));
                }
            }
        }

        private void MoveLevel(bool up)
        {
            level = up ? Math.Min(level + 1, MAX_LEVEL) : Math.Max(level - 1, MIN_LEVEL);
            wasUp = up;
            sameTypeLength = 0;
        }

        private void UpdateOperationsGood(StepOperation[] steps, DateTime currentTime, float ratingReductionPerDay)
        {
            for (int i = 0; i < steps.Length; i++)
            {
                foreach (OpCode op in steps[i])
                {
                    if (op.Through != 0)
                    {
                        var oe = table[op];
                        // This only raises ratings: an entry whose decayed rating exceeds the
                        // level is kept, and otherwise it takes the level and a fresh timestamp.
                        if (oe.CalcEffectiveRating(currentTime, ratingReductionPerDay) <= level)
                            table[op] = new OperationEntry
                                {
                                    Rating = level,
                                    LastRatingUpdate = currentTime
                                };
                    }
                }
            }
        }

        private void UpdateOperationsBad(StepOperation[] steps)
        {
            HashSet<OpCode> affectedOps = new HashSet<OpCode>();
            for (int i = 0; i < steps.Length; i++)
            {
                foreach (OpCode op in steps[i])
                {
                    if (op.Through != 0)
                    {
                        // Entries are keyed by the no-rounding form, and the set keeps each one
                        // once, so an operation repeated across steps loses one point per bad
                        // answer.
                        OpCode opNoRound = OpCode.CreateOneDigit(op.Subtract, op.From, false, op.Through);
                        affectedOps.Add(opNoRound);
                    }
                }
            }

            foreach (OpCode op in affectedOps)
            {
                var oe = table[op];
                // This uses the stored rating, not the decayed one, and keeps the timestamp. It
                // skips ratings below 1 and never takes a rating under 1.
                if (oe.Rating >= MIN_LEVEL)
                {
                    oe.Rating = Math.Max(oe.Rating - 1, MIN_LEVEL);
                    table[op] = oe;
                }
            }
        }
    }
}
