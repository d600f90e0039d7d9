/*
 * Builds multi-step exercises for the opened topic and records the pupil's answers in the Ded
 * statistics of the active exercise class. CreateNewExercise has to run first. It resolves the
 * topic, derives the rounding scale, width and fines, turns the pupil's operation ratings into
 * sorted opcode fine tables, and then creates an ExerciseCreator that queries this object through
 * IExerciseParameters. Steps are generated lazily as StepsWithOpCodes is enumerated. Each step's
 * table is chosen by row and step, then copied with extra fines added. RegisterAnswer compares the
 * answer with the scaled final result, updates the statistics and drops the creator, so another
 * CreateNewExercise is needed before steps or results are read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Soroban.Generators;

namespace Soroban.Statistics
{
	public class DedManager : GameManager, IExerciseParameters
	{
		/// <summary>
		/// Maps an opcode to its fine; CreateOpCodeTable calls it once per opcode to fill the
		/// table's Fine values.
		/// </summary>
		private delegate int CalcFine(OpCode op);


		/// <summary>
		/// Optional usage counters; when left null, no counting happens. PrepareOpCodeStatistics
		/// resets them to zero for the topic's valid opcodes on every new exercise, and
		/// RegisterStep increments them per digit.
		/// </summary>
		public Dictionary<OpCode, int> OpCodeStatistics;


		private Topic topic;
		private int maxExtendedDigit;
		private int width;
		private ExerciseCreator creator;
		/// <summary>
		/// Multiplier applied to every step term and to the final result: 10^(Width-1) when
		/// rounding is on, otherwise 1.
		/// </summary>
		private int roundingScale;
		private DateTime currentTime;
		private ExerciseComplexity.Params complexityParams;

		private int mirrorFine;
		private int symmetryfine;
		private int lastNineFine;
		/// <summary>
		/// Exclusive upper bound of the random fine that CalcAdditionalFine adds per opcode; 0
		/// turns it off.
		/// </summary>
		private int randomFineRange;

		/// <summary>
		/// Containt basic operation fines for the current topic.
		/// </summary>
		private Dictionary<OpCode, int> basicFines;

		/// <summary>
		/// Tables sorted by CreateOpCodeTable and picked by GetValidOpCodesTable; the two base
		/// tables stay null when BaseNumber is 0.
		/// </summary>
		private OpCodeQuality[] basicOpCodeTable;
		private OpCodeQuality[] firstStepOpCodeTable;
		private OpCodeQuality[] lastStepOpCodeTable;
		private OpCodeQuality[] baseAuxOpCodeTable;
		private OpCodeQuality[] baseFirstAuxOpCodeTable;

		public DedManager(PupilStatistics statistics) : base(statistics) { }


		public DedStatistics ActiveStatistics
		{
			// Looked up through the class derived from ActiveExerciseFeatures, so the features
			// must be set first; PupilStatistics creates the entry on first access.
			get { return statistics[ActiveExerciseFeatures].Ded; }
		}


        public override string[] AllTopicNames
        {
            get { return Topic.AllTopicNames; }
        }


        public override void OpenTopic(string topicName, int startLevel)
        {
            ActiveStatistics.SetNewTopic(topicName, startLevel);
        }


		public override void CreateNewExercise(DateTime currentTime)
		{
			this.currentTime = currentTime;
			
			// The Topic is rebuilt only when the opened topic name changed, so consecutive
			// exercises reuse it.
			if (topic == null || ActiveStatistics.OpenedTopicName != topic.Name)
			{
				topic = new Topic(ActiveStatistics.OpenedTopicName);
			}

			roundingScale = CalcRoundingScale();
			// With rounding the generator works on one digit that is scaled afterwards: width 3
			// gives scale 100, and a term of 4 is shown as 400.
			width = roundingScale != 1 ? 1 : ActiveExerciseFeatures.Width;
			complexityParams = ExerciseComplexity.GetDedParams(ActiveExerciseFeatures, statistics);

			maxExtendedDigit = tuningParams.MaxExtendedDigit;

			// The mirror fine applies only when the topic forbids mirror operations, and the
			// last-nine fine only when the topic penalises it; otherwise each is 0.
			mirrorFine = topic.AreMirrorOperationsAllowed ? 0 : tuningParams.MirrorFine;
			symmetryfine = tuningParams.SymmetryFine;
			lastNineFine = topic.IsLastNinePenalised ? tuningParams.LastNineFine : 0;
			randomFineRange = tuningParams.RandomFineRange;

			// Order matters: the opcode tables read basicFines, and the creator is made last so
			// every table it may query already exists.
			CreateBasicFines();
			CreateOpCodeTables();
			PrepareOpCodeStatistics();
			CreateExerciseCreator();
		}


		/// <summary>
		/// Prints the effective values, so mirror and last-nine fines show 0 when the topic
		/// disables them; these values come from the last CreateNewExercise.
		/// </summary>
		public override void PrintTuningParams(StreamWriter log)
		{
			log.WriteLine(string.Format("MaxExtendedDigit: {0}", maxExtendedDigit));
			log.WriteLine(string.Format("RaitingReductionPerDay: {0}", tuningParams.RatingReductionPerDay));
			log.WriteLine(string.Format("MirrorFine: {0}", mirrorFine));
			log.WriteLine(string.Format("Symmetryfine: {0}", symmetryfine));
			log.WriteLine(string.Format("LastNineFine: {0}", lastNineFine));
			log.WriteLine(string.Format("ZeroFine: {0}", tuningParams.ZeroFine));
			log.WriteLine(string.Format("BigFine: {0}", tuningParams.BigFine));
			if (ActiveExerciseFeatures.BaseNumber > 0)
			{
				log.WriteLine(string.Format("BaseNumberNoCarryFine: {0}", tuningParams.BaseNumberNoCarryFine));
			}
			log.WriteLine(string.Format("FinePerInterestingGroup: {0}", tuningParams.FinePerInterestingGroup));
			log.WriteLine(string.Format("MaxInterestingGroupFine: {0}", tuningParams.MaxInterestingGroupFine));
			log.WriteLine(string.Format("NotInterestingFine: {0}", tuningParams.NotInterestingFine));
			log.WriteLine(string.Format("RandomFineRange: {0}", randomFineRange));
		}


		/// <summary>
		/// In seconds
		/// </summary>
		public override double FullExerciseSeconds
        {
			// Example: 10 steps at 1.5 seconds each give 15 seconds.
			get { return Length * StepTime; }
        }

		public int Length
		{
			get { return complexityParams.Length; }
		}

		public float StepTime
		{
			get { return complexityParams.StepTime; }
		}

		/// <summary>
		/// IEnumerable with a per-step term of an exercise.
		/// Use this to obtain exercise steps in an easy way.
		/// </summary>
		/// <remarks>
		/// For optimal performance foreach through each (not only first) value of this enumerable
		/// to generate only the exact number of steps.
		/// </remarks>
		public IEnumerable<int> Steps
		{
			get
			{
				foreach (StepOperation op in StepsWithOpCodes)
				{
					// Only the terms are scaled here; StepsWithOpCodes yields the unscaled
					// operations.
					yield return op.Term * roundingScale;
				}
			}
		}

		public IEnumerable<StepOperation> StepsWithOpCodes
		{
			get
			{
				for (int i = 0; i < complexityParams.Length; i++)
				{
					// A step is generated only when the index reaches past what the creator
					// already holds, so enumerating again reuses existing steps.
					if (i >= creator.StepsAlreadyGenerated())
					{
						creator.GenerateSteps(1);  // generate one step at a time
					}
					yield return creator.GetStepOperation(i);
                }
			}
		}


		public override uint GetLastExerciseResult()
		{
			// Example: a last-step result of 7 with scale 100 gives 700.
			return creator.GetStepOperation(complexityParams.Length - 1).Result * (uint)roundingScale;
		}


		public override bool RegisterAnswer(uint answer, DateTime exerciseUTC)
		{
			bool good = GetLastExerciseResult() == answer;
			ActiveStatistics.UpdateStatistics(good, creator.GetAllStepOperations(), exerciseUTC, tuningParams.RatingReductionPerDay);
			// Releasing the creator ends this exercise; the next one needs CreateNewExercise.
			creator = null;
			return good;
		}


		/// <summary>
		/// Width 3 with rounding multiplies by 10 twice, giving 100; width 1 or rounding off gives
		/// 1.
		/// </summary>
		private int CalcRoundingScale()
		{
			int scale = 1;
			if (ActiveExerciseFeatures.Rounding)
			{
				for (int i = ActiveExerciseFeatures.Width; i > 1; --i)
				{
					scale *= 10;
				}
			}
			return scale;
		}


		/// <summary>
		/// Initializes <code>basicFines</code> from the current statistics table.
		/// </summary>
		private void CreateBasicFines()
		{
			// The sorter orders the topic's operations from worst to best in groups, treating
			// ratings up to the statistics level as interesting.
			OperationsSorter sorter = new OperationsSorter(ActiveStatistics.OpTable, topic,
				currentTime, ActiveStatistics.Level, tuningParams.RatingReductionPerDay);
			basicFines = new Dictionary<OpCode, int>();
			foreach (OperationsSorter.Entry entry in sorter.GetResults())
			{
				int fine = 0;
				// Operations with operand 0 get ZeroFine, and uninteresting ones get
				// NotInterestingFine. Interesting ones get FinePerInterestingGroup times their
				// group index, capped at MaxInterestingGroupFine, so group 0 costs nothing; for
				// example, a per-group fine of 5 with a cap of 12 gives group 3 min(15, 12) = 12.
				if (entry.Operation.Through == 0)
                {
					fine = tuningParams.ZeroFine;
                }
				else if (entry.IsInteresting)
                {
					fine = Math.Min(tuningParams.FinePerInterestingGroup * entry.GroupIndex,
						tuningParams.MaxInterestingGroupFine);
				}
                else
                {
					fine = tuningParams.NotInterestingFine;
                }
				basicFines.Add(entry.Operation, fine);
			}
		}


		private void CreateOpCodeTables()
		{
			// Create opcode tables
			basicOpCodeTable = CreateOpCodeTable(topic.ValidOpCodes,
				op => basicFines[op]);
			// First steps ignore ratings and only penalise operand-0 opcodes.
			firstStepOpCodeTable = CreateOpCodeTable(topic.ValidOpCodes,
				op => op.Through == 0 ? tuningParams.ZeroFine : 0);
			// Last steps keep only opcodes whose To digit is at most MaxLastDigit; at 9 nothing
			// would be filtered, so the basic table is reused.
			lastStepOpCodeTable =  topic.MaxLastDigit < 9 ? CreateOpCodeTable(topic.ValidOpCodes.Where(
				op => op.To <= topic.MaxLastDigit), op => basicFines[op]) : basicOpCodeTable;

			// Last and first step for a number with a base set.
			int baseNumber = ActiveExerciseFeatures.BaseNumber;
			// BaseNumber must be 0 or a multiple of 10 up to 100, and a nonzero base requires
			// width 2; anything else raises an ArgumentException.
			if (baseNumber < 0 || baseNumber > 100 || baseNumber % 10 != 0
				|| (baseNumber > 0 && width != 2))
			{
				throw new ArgumentException("Invalid base number exercise features");
			}

			baseAuxOpCodeTable = CreateBaseAuxOpCodeTable();
			baseFirstAuxOpCodeTable = CreateBaseFirstAuxOpCodeTable();
		}

		private OpCodeQuality[] CreateBaseAuxOpCodeTable()
		{
			int baseNumber = ActiveExerciseFeatures.BaseNumber;
			if (baseNumber == 0)
			{
				return null;
			}

			// Tens digit of the base and the digit below it: 40 gives 4 and 3, while 100 gives 0,
			// with the lower neighbour wrapping to 9.
			int baseDigit = (baseNumber / 10) % 10;
			int baseDigitMinusOne = baseDigit > 0 ? baseDigit - 1 : 9;
			return CreateOpCodeTable(topic.ValidOpCodes, op =>
			{
				// Only operand-0 opcodes moving between the base digit and the one below it are
				// allowed: free with a carry in, otherwise BaseNumberNoCarryFine. Any other opcode
				// costs BigFine.
				bool aroundBase = op.Through == 0 && (op.From == baseDigit || op.From == baseDigitMinusOne)
					&& (op.To == baseDigit || op.To == baseDigitMinusOne);
				if (!aroundBase)
				{
					return tuningParams.BigFine;
				}
				return !op.CarryIn ? tuningParams.BaseNumberNoCarryFine : 0;
			});
		}

		private OpCodeQuality[] CreateBaseFirstAuxOpCodeTable()
		{
			int baseNumber = ActiveExerciseFeatures.BaseNumber;
			if (baseNumber == 0)
			{
				return null;
			}

			int baseDigit = (baseNumber / 10) % 10;
			int baseDigitMinusOne = baseDigit > 0 ? baseDigit - 1 : 9;
			return CreateOpCodeTable(topic.ValidOpCodes, op =>
			{
				// && binds tighter than ||. Free opcodes are either adding from 0 with the operand
				// one below the base digit, or any opcode whose operand is a nonzero base digit.
				// For base 40 that means adding 3 to 0, or any operand of 4; everything else costs
				// BigFine.
				return (op.From == 0 && !op.Subtract
					&& op.Through == baseDigitMinusOne
					|| baseDigit > 0 && op.Through == baseDigit)
					? 0 : tuningParams.BigFine;
			});
		}


		private OpCodeQuality[] CreateOpCodeTable(IEnumerable<OpCode> list,
			CalcFine fineCalculator)
		{
			List<OpCodeQuality> ops = new List<OpCodeQuality>();
			foreach (OpCode op in list)
			{
				ops.Add(new OpCodeQuality { OpCode = op, Fine = fineCalculator(op) });
			}
			// Ordering by From, Through, To and then Type gives every table the same fixed order,
			// independent of the input sequence and of the fines.
			ops.Sort((first, second) =>
			{
				OpCode firstOp = first.OpCode;
				OpCode secondOp = second.OpCode;
				int diff = firstOp.From - secondOp.From;
				if (diff == 0)
				{
					diff = firstOp.Through - secondOp.Through;
				}
				if (diff == 0)
				{
					diff = firstOp.To - secondOp.To;
				}
				if (diff == 0)
				{
					diff = (byte)firstOp.Type - (byte)secondOp.Type;
				}
				return diff;
			});
			return ops.ToArray();
		}


		private void PrepareOpCodeStatistics()
		{
			// Nothing happens unless a caller assigned the dictionary.
			if (OpCodeStatistics == null)
			{
				return;
			}
			OpCodeStatistics.Clear();
			foreach (OpCode op in topic.ValidOpCodes)
			{
				OpCodeStatistics[op] = 0;
			}
		}


		private void CreateExerciseCreator()
		{
			creator = ExerciseCreator.Create(this);
		}


		// IExerciseParameters
		int IExerciseParameters.GetLength()
		{
			return complexityParams.Length;
		}


		int IExerciseParameters.GetWidth()
		{
			return width;
		}


		bool IExerciseParameters.IsSymmetryMode()
		{
			return ActiveExerciseFeatures.Symmetry;
		}


		int IExerciseParameters.GetMaximumExtensionDigit()
		{
			return maxExtendedDigit;
		}


		OpCodeQuality[] IExerciseParameters.GetOpCodes(int row, int step)
		{
			// The stored table is shared across rows and steps, so a cloned array receives the
			// per-call extra fines.
			OpCodeQuality[] opCodes = (OpCodeQuality[])GetValidOpCodesTable(row, step).Clone();
			for (int i = 0; i < opCodes.Length; ++i)
			{
				opCodes[i].Fine += CalcAdditionalFine(row, step, opCodes[i].OpCode);
			}
			return opCodes;
		}


		private int CalcAdditionalFine(int row, int step, OpCode op)
		{
			int extraFine = 0;
			// On the last step, operand 9 adds lastNineFine; in addition, each opcode on each call
			// gets a random fine in [0, randomFineRange).
			if (step == complexityParams.Length - 1 && op.Through == 9)
			{
				extraFine += lastNineFine;
			}
			if (randomFineRange > 0)
			{
				extraFine += rnd.Next(randomFineRange);
			}
			return extraFine;
		}


		private OpCodeQuality[] GetValidOpCodesTable(int row, int step)
		{
			// On a base-number exercise, row 1 uses the base tables, with the first-aux table at
			// step 0. Otherwise step 0, the last step and middle steps each have their own table;
			// for a one-step exercise the step 0 check wins.
			if (row == 1)
			{
				OpCodeQuality[] auxTable = step == 0 ? baseFirstAuxOpCodeTable : baseAuxOpCodeTable;
				if (auxTable != null)
				{
					return auxTable;
				}
			}
			if (step == 0)
			{
				return firstStepOpCodeTable;
			}
			if (step == complexityParams.Length - 1)
			{
				return lastStepOpCodeTable;
			}
			return basicOpCodeTable;
		}


		int IExerciseParameters.GetMirrorFine(int row, int step)
		{
			return mirrorFine;
		}

		int IExerciseParameters.GetSymmetryFine(int step)
		{
			return symmetryfine;
		}


		/// <summary>
		/// Counts the opcode of each digit position 0..Width-1. Each opcode must be one of the keys
		/// preset by PrepareOpCodeStatistics, or the increment throws KeyNotFoundException.
		/// </summary>
		void IExerciseParameters.RegisterStep(int step, StepOperation operation)
		{
			if (OpCodeStatistics != null)
			{
				for (int i = 0; i < operation.Width; ++i)
				{
					++OpCodeStatistics[operation[i]];
				}
			}
		}
	}
}
