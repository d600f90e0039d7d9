using System;
using System.Linq;
using System.Diagnostics;

namespace Soroban.Generators
{
    /// <summary>
    /// Creates an exercise of symmetry-like box operations.
    /// By this, it means that all operations in the same row
    /// has the same Through value.
    /// </summary>
    class SymmetryExerciseCreator:ExerciseCreator
    {
        /// <summary>
        /// Steps looked at together before any is committed.
        /// </summary>
        private const int MAX_WINDOW_LENGTH = 3;
        /// <summary>
        /// Each node keeps its two cheapest edges, so a mirror fine on the best one can fall back
        /// to the second best.
        /// </summary>
        private const int BEST_EDGES_PER_NODE = 2;

        /// <summary>
        /// A database to single box fines 
        /// for each indexed one-digit operation:
        /// [the width index, the number of preceeding steps, OpCode]
        /// </summary>
        private FinesCache singleDigitFines;
        
        /// <summary>
        /// A database of symmetrical op-code fines 
        /// for each width index and preceeding steps.
        /// The table is sorted by the To field and then by increasing fines.
        /// </summary>
        private SymmetryOpCodeTable[] symmetryFines;

        /// <summary>
        /// Maintain a total mirror fine for each preceeding step.
        /// That way, mirror fines for zero pairs do not contribute to the pair.
        /// </summary>
        private int[] mirrorFines;

        /// <summary>
        /// The length of fines cache window.
        /// </summary>
        private int windowLength;
        
        /// <summary>
        /// Size of the step edge graph for the next step.
        /// </summary>
        private int outputLength;

        /// <summary>
        /// The operation in the left context,
        /// i.e. the first column of the first row in the window.
        /// </summary>
        private OpCode leftContext;

        /// <summary>
        /// [step, to, index of two best]
        /// </summary>
        private OpCodeQuality[,,] edges;
        
        public SymmetryExerciseCreator(IExerciseParameters parameters):
            base (parameters)
        {
            singleDigitFines = new FinesCache(parameters, MAX_WINDOW_LENGTH);
            symmetryFines = new SymmetryOpCodeTable[MAX_WINDOW_LENGTH];
            mirrorFines = new int[MAX_WINDOW_LENGTH];
            edges = new OpCodeQuality[MAX_WINDOW_LENGTH, 19, BEST_EDGES_PER_NODE];
        }
        
        protected override void Step()
        {
            int restLength = length - StartStep;
            // The first step uses a window of one, so the first row is chosen with no look-ahead.
            windowLength = StartStep==0 ? 1 : Math.Min(restLength, MAX_WINDOW_LENGTH);
            // Only the first step is committed while more steps remain past the window; the last
            // window outputs all its steps.
            outputLength = (windowLength < restLength) ? 1 : windowLength;
            CreateFines();
            CreateWindow();
            OutputResults();
        }
        
        private void CreateFines()
        {
            // Look-ahead steps that are not yet committed get half weight for repetition.
            float repeatFactor = (length - StartStep) > windowLength ? 0.5f : 1f;
            singleDigitFines.PrepareWindow(StartStep, windowLength, repeatFactor);
            for (int i = 0; i < windowLength; i++)
            {
                symmetryFines[i] = new SymmetryOpCodeTable(singleDigitFines, i);
                mirrorFines[i] = 0;
                for (int j = 0; j < singleDigitFines.Width; j++)
                {
                    Debug.Assert(singleDigitFines.GetMirrorFine(j, i) <= OpCodeQuality.InfiniteFine);
                    mirrorFines[i] += singleDigitFines.GetMirrorFine(j, i);
                }
            }
        }

        private void CreateWindow()
        {
            for (int i = 0; i < windowLength; i++)
            {
                CreateStepOffset(i);
            }
        }

        private void CreateStepOffset(int stepOffset)
        {
            SymmetryOpCodeTable table = symmetryFines[stepOffset];
            for (int to = 0; to <= OpCode.MAX_SYMMETRY_VALUE; to++)
            {
                //  Clear the edges for the stepOffset node to
                ClearNode(stepOffset, to);
                
                //  Use the step table to build the edges lead to to
                SymmetryOpCodeTable.Range range = table.GetRange((byte)to);
                for (int i = 0; i < range.Length; i++)
                {
                    OpCodeQuality sop = symmetryFines[stepOffset][range.Start+i];
                    Debug.Assert(sop.OpCode.To == (byte)to);
                    Debug.Assert(sop.HasFiniteFine);
                    // The edge fine adds up the best path to this From plus this step's own fine.
                    sop.Fine = CalcLeftContextFine(stepOffset, sop.OpCode) + sop.Fine;
                    PushEdge(stepOffset, to, sop);
                }
            }
        }

        private int CalcLeftContextFine(int step, OpCode op)
        {
            if (step==0)
            {
                // The first step must start where the last committed row ended.
                if (leftContext.To!=op.From)
                    return OpCodeQuality.InfiniteFine;
                if (op.IsMirror(leftContext))
                {
                    Debug.Assert(op.IsMirror(leftContext));
                    return mirrorFines[step];
                }
                return 0;
            }

            int f = OpCodeQuality.InfiniteFine;

            OpCodeQuality prevSubphase0 = edges[step-1, op.From, 0];
            if (!prevSubphase0.HasFiniteFine)
                return f;
            Debug.Assert(prevSubphase0.OpCode.To == op.From);
            f = prevSubphase0.Fine;
            // Without a mirror, the best previous edge has no extra cost.
            if (!op.IsMirror(prevSubphase0.OpCode))
                return f;

            // A mirror of the best previous edge costs the mirror fine, so the second-best edge is
            // taken if it is cheaper.
            f = mirrorFines[step] + f;

            OpCodeQuality prevSubphase1 = edges[step-1, op.From, 1];
            Debug.Assert(!prevSubphase1.HasFiniteFine || prevSubphase1.OpCode.To == op.From);
            if (prevSubphase1.Fine<f)
                f = prevSubphase1.Fine;

            return f;
        }

        private void ClearNode(int step, int to)
        {
            for (int bestEdge=0; bestEdge < BEST_EDGES_PER_NODE; bestEdge++)
            {
                edges[step, to, bestEdge].Fine=OpCodeQuality.InfiniteFine;
            }
        }

        private void PushEdge(int step, int to, OpCodeQuality op)
        {
            for (int slot = 0; slot < BEST_EDGES_PER_NODE; slot++)
            {
                // A fine at OpCodeQuality.InfiniteFine or above is never stored, so cleared slots keep
                // meaning "no edge".
                if (!op.HasFiniteFine)
                    return;
                Debug.Assert(to==op.OpCode.To);
                OpCodeQuality tmpOp;
                // Insertion keeps the slots in increasing fine order; a displaced entry moves down
                // to be tested against the next slot.
                if (op.Fine < edges[step, to, slot].Fine)
                {
                    tmpOp = edges[step, to, slot];
                    edges[step, to, slot]=op;
                    op = tmpOp;
                }
            }
        }

        private void OutputResults()
        {
            OpCodeQuality best = new OpCodeQuality() { Fine = OpCodeQuality.InfiniteFine};
            int prevStep = windowLength - 1;
            for (int to = 0; to <= OpCode.MAX_SYMMETRY_VALUE; to++)
            {
                OpCodeQuality cand = edges[prevStep, to, 0];
                if (cand.Fine < best.Fine)
                    best = cand;
            }

            // Nothing found, so, woula like to avoid the left context selection
            // and try again with a bigger window.
            if(!best.HasFiniteFine)
            {
                // No path through the window keeps every fine finite, so this row cannot be built
                // from the current left context.
                throw new CantCreateExerciseException();
            }

            OutputPrefix(prevStep, best.OpCode);
        }

        private void OutputPrefix(int step, OpCode op)
        {
            if (step > 0)
            {
                OpCodeQuality prevSubphase0 = edges[step-1, op.From, 0];
                if (op.IsMirror(prevSubphase0.OpCode))
                {
                    Debug.Assert(op.IsMirror(prevSubphase0.OpCode));
                    prevSubphase0.Fine += mirrorFines[step];
                    OpCodeQuality prevSubphase1 = edges[step-1, op.From, 1];
                    if (prevSubphase1.Fine < prevSubphase0.Fine)
                    {
                        prevSubphase0 = prevSubphase1;
                    }
                }
                OutputPrefix(step-1, prevSubphase0.OpCode);
            }
            // Prefix steps are output first by the recursion, and only those within outputLength
            // are committed.
            if (step<outputLength)
            {
                OutputStep(op);
            }
        }

        private void OutputStep(OpCode op)
        {
            // Uses the same From-to-column mapping as SymmetryOpCodeTable.TryAddOpCode; the two
            // must stay in step.
            bool from10 = op.From >= 10;
            byte f = from10 ? (byte)(op.From-10) : op.From;
            byte to = from10 ? (byte)(f+1) : f;

            bool withCarry = false;
            OpCode[] operations = new OpCode[singleDigitFines.Width];
            for (int s = 0; s < operations.Length; s++)
            {
                OpCode newOp = OpCode.CreateOneDigit(op.Subtract, f, withCarry, op.Through);
                operations[s] = newOp;
                f = to;
                withCarry = newOp.CarryOut;
            }
            StepOperation step = new StepOperation(
                steps.Count == 0 ? new StepOperation(singleDigitFines.Width) : steps[steps.Count-1],
                operations);
            AddStepOperation(step);
            // The committed row becomes the left context that the next row's first step must start
            // from.
            leftContext=op;
        }
    }
}
