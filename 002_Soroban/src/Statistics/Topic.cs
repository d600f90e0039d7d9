using System;
using System.Collections.Generic;
using System.Linq;
using Soroban.Generators;

namespace Soroban.Statistics
{
    /// <summary>
    /// Operations topic.
    /// In each topic, the operations are limited by the upper bound of To and From.
    /// </summary>
    public class Topic
    {
        /// <summary>
        /// Order matters: GetTopicClass compares topics with &lt;=, so Simple topics must come
        /// first, then Brother, then Friend, then FriendAndBrother.
        /// </summary>
        public enum TopicClass { Simple, Brother, Friend, FriendAndBrother };
        /// <summary>
        /// Declaration order is the teaching order; comparisons like "i &lt;= topic" treat every
        /// topic before this one as already learned, and "topic - 1" means the previous lesson.
        /// </summary>
        public enum TopicIndex { 
            S1,S2,S3,S4,S5,S6,S7,S8,S9,
            B4,B3,B2,B1,
            F9,F8,F7,F6,F5,F4,F3,F2,F1,
            FB6,FB7,FB8,FB9
        }; 

        /// <summary>
        /// Must list the same names in the same order as TopicIndex so a name here parses back to
        /// the matching index.
        /// </summary>
        public static readonly string[] AllTopicNames = new string[] {
                "S1","S2","S3","S4","S5","S6","S7","S8","S9",
                "B4","B3","B2","B1",
                "F9","F8","F7","F6","F5","F4","F3","F2","F1",
                "FB6","FB7","FB8","FB9" };

        /// <summary>
        /// This table tells to what topic each of the one-digit summations belongs:
        /// 
        ///     +	0	1	2	3	4	5	6	7	8	9
        /// 1 	S1	S2	S3	S4	B1	S5	S5	S5	S5	F1
        /// 2 	S2	S3	S4	B2	B2	S5	S5	S5	F2	F2
        /// 3 	S3	S4	B3	B3	B3	S5	S5	F3	F3	F3
        /// 4 	S4	B4	B4	B4	B4	S5	F4	F4	F4	F4
        /// 5 	S5	S5	S5	S5	S5	F5	F5	F5	F5	F5
        /// 6 	S6	S6	S6	S6	F6	FB6	FB6	FB6	FB6	F6
        /// 7 	S7	S7	S7	F7	F7	FB7	FB7	FB7	F7	F7
        /// 8 	S8	S8	F8	F8	F8	FB8	FB8	F8	F8	F8
        /// 9 	S9	F9	F9	F9	F9	FB9	F9	F9	F9	F9
        /// </summary>
        private static TopicIndex[,] knownTable = new TopicIndex[,]
        {
            /* !=╱   0                1                2                3                4                5                6                7                8                9        */
            /* 1 */ { TopicIndex.S1 , TopicIndex.S2 , TopicIndex.S3 , TopicIndex.S4 , TopicIndex.B1 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.F1 },
            /* 2 */ { TopicIndex.S2 , TopicIndex.S3 , TopicIndex.S4 , TopicIndex.B2 , TopicIndex.B2 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.F2 , TopicIndex.F2 },
            /* 3 */ { TopicIndex.S3 , TopicIndex.S4 , TopicIndex.B3 , TopicIndex.B3 , TopicIndex.B3 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.F3 , TopicIndex.F3 , TopicIndex.F3 },
            /* 4 */ { TopicIndex.S4 , TopicIndex.B4 , TopicIndex.B4 , TopicIndex.B4 , TopicIndex.B4 , TopicIndex.S5 , TopicIndex.F4 , TopicIndex.F4 , TopicIndex.F4 , TopicIndex.F4 },
            /* 5 */ { TopicIndex.S5 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.S5 , TopicIndex.F5 , TopicIndex.F5 , TopicIndex.F5 , TopicIndex.F5 , TopicIndex.F5 },
            /* 6 */ { TopicIndex.S6 , TopicIndex.S6 , TopicIndex.S6 , TopicIndex.S6 , TopicIndex.F6 , TopicIndex.FB6, TopicIndex.FB6, TopicIndex.FB6, TopicIndex.FB6, TopicIndex.F6 },
            /* 7 */ { TopicIndex.S7 , TopicIndex.S7 , TopicIndex.S7 , TopicIndex.F7 , TopicIndex.F7 , TopicIndex.FB7, TopicIndex.FB7, TopicIndex.FB7, TopicIndex.F7 , TopicIndex.F7 },
            /* 8 */ { TopicIndex.S8 , TopicIndex.S8 , TopicIndex.F8 , TopicIndex.F8 , TopicIndex.F8 , TopicIndex.FB8, TopicIndex.FB8, TopicIndex.F8 , TopicIndex.F8 , TopicIndex.F8 },
            /* 9 */ { TopicIndex.S9 , TopicIndex.F9 , TopicIndex.F9 , TopicIndex.F9 , TopicIndex.F9 , TopicIndex.FB9, TopicIndex.F9 , TopicIndex.F9 , TopicIndex.F9 , TopicIndex.F9  }
        };

        /// <summary>
        /// Rows are indexed by Through minus one (1..9), columns by From (0..9); a zero Through has
        /// no row and is handled separately.
        /// </summary>
        private readonly TopicIndex topic;
        private readonly HashSet<OpCode> validSet;
        private readonly HashSet<OpCode> newOpCodes;

        /// <summary>
        /// Creates an instance of Topic
        /// </summary>
        /// <param name="name">Name of a topic. Should be one of those listed below:
        /// S1-S9, B1-B4, F1-F9, FB6-FB9.
        /// </param>
        public Topic(string name)
        {
            // Enum.Parse throws on an unknown or null name, so a bad topic name fails here.
            topic = ParseTopicName(name);
            validSet = GetValidOpCodes(topic);
            // S1 is the first topic, so every valid op is new and there is no previous topic to
            // subtract.
            if (topic == TopicIndex.S1)
            {
                newOpCodes = validSet;
                return;
            }
            newOpCodes = new HashSet<OpCode>(validSet);
            // New ops are those this topic allows that the previous topic did not, e.g. for S2 the
            // adds allowed by S2 but not by S1.
            newOpCodes.ExceptWith(GetValidOpCodes(topic - 1));
        }

        public static string GetTopicName(TopicIndex ti)
        {
            return Enum.GetName(typeof(TopicIndex), ti);
        }

        public string Name { get { return GetTopicName(topic); } }
        public IEnumerable<OpCode> ValidOpCodes { get { return validSet; } }
        public HashSet<OpCode> ValidOpCodesSet { get { return validSet; } }
        public HashSet<OpCode> NewOpCodes { get { return newOpCodes; } }

        public TopicClass GetTopicClass()
        {
            return GetTopicClass(topic);
        }

        public static TopicClass GetTopicClass(string name)
        {
            return GetTopicClass(ParseTopicName(name));
        }

        public static TopicIndex GetOperationTopic(OpCode op)
        {         
            // Ops are reduced to their basic one-digit add form before lookup, so a subtraction
            // maps to the topic of its matching add.
            OpCode opc = op.GetBasicOneDigitAddOpCode();
            // A zero Through counts as the first topic, since adding nothing needs no learned
            // rule.
            return (opc.Through != 0) ? knownTable[opc.Through - 1, opc.From] : TopicIndex.S1;
         }

        /// <summary>
        /// Maximum last digit value allowed for step number in Soroban exercises.
        /// May be 0..9
        /// </summary>
        public int MaxLastDigit { get { return GetTopicClass() != TopicClass.Simple ? 9 : (int)topic + 1; } }

        /// <summary>
        /// Penalise use of digit '9' in ambiguous context
        /// </summary>
        public bool IsLastNinePenalised { get { return GetTopicClass() <= TopicClass.Brother; } }

        /// <summary>
        /// True if this topic includes mirror operations that box 1<->2, 3<->4, etc.
        /// </summary>
        public bool AreMirrorOperationsAllowed { get { return topic <= Topic.TopicIndex.S5; } }
        
        public static TopicIndex ParseTopicName(string name)
        {
            return (TopicIndex)Enum.Parse(typeof(TopicIndex), name);
        }

        /// <summary>
        /// Each bound is the last member of its class in declaration order, so a new topic must be
        /// placed inside the right range.
        /// </summary>
        private static TopicClass GetTopicClass(TopicIndex topic)
        {
            if (topic <= Topic.TopicIndex.S9)
                return TopicClass.Simple;
            if (topic <= Topic.TopicIndex.B1)
                return TopicClass.Brother;
            if (topic <= Topic.TopicIndex.F1)
                return TopicClass.Friend;
            return TopicClass.FriendAndBrother;
        }

        /// <summary>
        /// Steps run in order: zero and subtract ops are derived from the adds, and carry-in ops
        /// from all of those, so reordering drops ops.
        /// </summary>
        private static HashSet<OpCode> GetValidOpCodes(TopicIndex topic)
        {
            HashSet<OpCode> set = new HashSet<OpCode>();
            AddOpCodesWithoutCarryIn(set, topic);
            AddZeroOpCodes(set);
            AddSubtractOpCodes(set);
            // Carry-in ops are only added when some op can carry out, since otherwise no column
            // can receive a carry.
            if (set.Any(op => op.CarryOut))
            {
                AddCarryInOpCodes(set);
            };
            return set;
        }

        private static void AddOpCodesWithoutCarryIn(HashSet<OpCode> set, TopicIndex topic)
        {
            // Through starts at 1 because the table has no row for zero.
            for (int through = 1; through < 10; through++)
            {
                for (int from = 0; from < 10; from++)
                {
                    TopicIndex cellTopic = knownTable[through - 1, from];
                    // Every op whose table topic is this topic or an earlier one is allowed.
                    if (cellTopic <= topic)
                        AddAddOpCode(set, from, through);
                }
            }
        }

        private static void AddCarryInOpCodes(HashSet<OpCode> set)
        {
            HashSet<OpCode> newSet = new HashSet<OpCode>();
            foreach (OpCode op in set)
            {
                if (op.CarryIn)
                    continue;


                // The carried variant is only valid when adding one to the result is itself an
                // allowed op.
                OpCode opWithoutCarry = OpCode.CreateOneDigit(op.Subtract, op.To, false, 1);

                if (set.Contains(opWithoutCarry))
                {
                    OpCode opWithCarry = OpCode.CreateOneDigit(op.Subtract, op.From, true, op.Through);
                    newSet.Add(opWithCarry);
                }
            }

            set.UnionWith(newSet);
        }

        private static void AddSubtractOpCodes(HashSet<OpCode> set)
        {
            HashSet<OpCode> newSet = new HashSet<OpCode>();
            foreach (OpCode op in set)
            {
                if (op.Subtract)
                    continue;

                // The subtraction undoes the add: it starts from the add's result and takes away
                // the same Through.
                OpCode subtractOp = OpCode.CreateOneDigit(true, op.To, op.CarryIn, op.Through);
                newSet.Add(subtractOp);
            }

            set.UnionWith(newSet);
        }

        private static void AddAddOpCode(HashSet<OpCode> set, int from, int through)
        {
            OpCode op = OpCode.CreateOneDigit(false, (byte)from, false, (byte)through);
            set.Add(op);
        }

        private static void AddZeroOpCodes(HashSet<OpCode> set)
        {
            HashSet<OpCode> newSet = new HashSet<OpCode>();
            foreach (OpCode op in set)
            {
                // Each op gets a zero-Through copy with the same start, so "add nothing" is
                // allowed from every reachable digit.
                OpCode newOp = OpCode.CreateOneDigit(op.Subtract, op.From, op.CarryIn, 0);
                newSet.Add(newOp);
            }

            set.UnionWith(newSet);
        }
    }
}
