/*
 * Generates the exercise one window at a time. Each call to Step builds a graph of State nodes for
 * every subtract mask and every per-row carry-out mask over a window of up to three steps. A
 * GlobalSupervisor picks a state from that graph, and its results are turned into StepOperations.
 * The fines cache lives across calls, and the path generator and collector are rebuilt only when
 * the window length changes. leftContext holds the last emitted step; it feeds both the path
 * generator and the carry limit on the last row. Unless the window reaches the end, only the
 * window's first step is kept, so the window slides forward one step at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace Soroban.Generators
{
    /// <summary>
    /// Generates the steps of a soroban exercise by searching
    /// a graph of all operation matrices in a window of steps.
    /// </summary>
    internal class MatrixExerciseCreator: ExerciseCreator
    {
        private const int MAX_WINDOW_LENGTH = 3;
        /// <summary>
        /// Passed to GlobalSupervisor as its maxChildStates.
        /// </summary>
        private const int MAX_TOP_VARIANTS = 5000;



        /// <summary>
        /// This starts at 0, which no window length equals, so the first Prepare always creates a
        /// path generator and collector.
        /// </summary>
        private int windowLength;
        private FinesCache fines;
        private PathGenerator pathGenerator;
        private ResultsCollector collector;
        private StepOperation leftContext;

        public MatrixExerciseCreator(IExerciseParameters parameters) :
                base (parameters)
        {
            this.leftContext = new StepOperation(width);
        }
        
        /// <summary>
        /// Prepare must run first because it sets pathGenerator and collector for the current
        /// window. A null state means no acceptable graph was found, and that is reported as an
        /// exception.
        /// </summary>
        protected override void Step()
        {
            Prepare();
            State s = CreateMatrix();
            if (s == null)
                throw new CantCreateExerciseException();
            CollectResults(s);
        }

        private void Prepare()
        {
            // For length 5: at StartStep 0 the window is 1; at 1 it is min(4,3)=3; at 3 it is
            // min(2,3)=2; at 4 it is 1.
            int wl = StartStep == 0 ? 1 : Math.Min(this.length - StartStep, MAX_WINDOW_LENGTH);
            if (this.windowLength != wl)
            {
                this.windowLength = wl;
                // Clearing these makes PreparePathGenerator build new ones sized for the new
                // window.
                this.pathGenerator = null;
                this.collector = null;
            }
            PrepareFines();
            PreparePathGenerator();
        }

        private void PrepareFines()
        {
            // The cache is sized once for min(length, 3), the largest window that can ever be
            // used.
            if (this.fines == null)
                this.fines = new FinesCache(this.parameters, Math.Min(length,MAX_WINDOW_LENGTH));
            // The factor is 0.5 while more steps remain than the window covers, and 1 once the
            // window reaches the last step.
            float repeatFactor = (length - StartStep) > windowLength ? 0.5f : 1f;

            this.fines.PrepareWindow(StartStep, this.windowLength, repeatFactor);
        }

        private void PreparePathGenerator()
        {
            if (pathGenerator == null)
            {
                    pathGenerator = new PathGenerator(windowLength, fines);
                    collector = new ResultsCollector(width, windowLength);
                    collector.PathGenerator = pathGenerator;
            }
            
            // The left context is refreshed on every step, even when the generator is reused.
            pathGenerator.LeftContext = leftContext;
        }

        /// <returns>a drawable state for the next width*MAX_WINDOW_LENGTH steps</returns>
        private State CreateMatrix()
        {
            State allOps = CreateAllOperationsGraph();
            return CreateGlobalContextSupervisor(allOps);
        }

        private State CreateAllOperationsGraph()
        {
            // Bit c of subtractsMask marks window step c as a subtraction, so a window of 3 gives
            // 8 masks. Masks that yield no graph are dropped. If all are dropped, the exception is
            // thrown.
            uint subtractsMaskLimit = (uint)1<<windowLength;
            List<State> childs = new List<State>();
            for(uint subtractsMask=0; subtractsMask<subtractsMaskLimit; subtractsMask++)
            {
                State child = CreateFixedOperationsGraph(subtractsMask);
                if (child!=null)
                    childs.Add(child);
            }
            State ret = CreateParallel(childs);
            if (ret==null)
                throw new CantCreateExerciseException();
            return ret;
        }

        private State CreateGlobalContextSupervisor(State top)
        {
            // Holds one symmetry fine per window offset, indexed the same way as the steps in the
            // collector.
            int[] symmetryFines = new int[windowLength];
            for (int i=0; i<windowLength; i++)
            {
                symmetryFines[i]=fines.GetSymmetryFine(i);
            }

            GlobalSupervisor gs = new GlobalSupervisor(top, MAX_TOP_VARIANTS, symmetryFines, collector);
            return gs.GenerateNext(this);
        }
        
        /// <summary>
        /// Builds the rows one at a time. rowNodes is indexed by carry-out mask, with one bit per
        /// window step. For each row after the first, a node joins every reachable node of the
        /// previous row with this row's path. The previous row's carry-out mask becomes this row's
        /// carry-in mask.
        /// </summary>
        private State CreateFixedOperationsGraph(uint subtractsMask)
        {
            uint carryOutMaskLimit = (uint)1<<windowLength;
            State[] prevRowNodes = null;
            for(int row=0; row<width; row++)
            {
                State[] rowNodes = new State[carryOutMaskLimit];
                for (uint carryOutMask=0; carryOutMask<carryOutMaskLimit; carryOutMask++)
                {
                    if (IsAllowedCarryOutMask(row, subtractsMask, carryOutMask))
                    {
                        rowNodes[carryOutMask] = CreateParallelPathGenerator(
                            subtractsMask,
                            row,
                            prevRowNodes,
                            carryOutMask);
                    }
                }
                prevRowNodes = rowNodes;
            }
            return CreateFixedOperationsGenerator(subtractsMask, prevRowNodes);
        }

        private State CreateFixedOperationsGenerator(uint subtractsMask,
                State[] finalRowNodes)
        {
            // Create choices for all path of rows for some subtracts masks and
            // unspecified box 0 in all rows & columns (except the last one for overflow).
            List<State> childs = new List<State>();
            for (int carryOut = 0; carryOut < finalRowNodes.Length; carryOut++)
            {
                if (finalRowNodes[carryOut]!=null)
                    childs.Add(finalRowNodes[carryOut]);
            }
            return CreateParallel(childs);
        }
        
        private State CreateParallelPathGenerator(uint subtractsMask,
                int row, State[] prevRowNodes, uint carryOut)
        {
            // Row 0 has no row before it, so its carry-in mask is 0.
            if (prevRowNodes==null)
            {
                return CreatePathFirstState(subtractsMask, row, 0, carryOut);
            }
            List<State> childs = new List<State>();
            for (uint prevCarryOut=0; prevCarryOut < prevRowNodes.Length; prevCarryOut++)
            {
                State prev = prevRowNodes[(int)prevCarryOut];
                if (prev!=null)
                {
                    State next = CreatePathFirstState(
                        subtractsMask, row, prevCarryOut, carryOut);
                    if (next!=null)
                    {
                        // A pair runs the path of the earlier rows and then this row's path.
                        Serial pair = new Serial(new State[] {prev, next});
                        childs.Add(pair);
                    }
                }
            }
            return CreateParallel(childs);
        }

        /// <summary>
        /// Returns null when there are no alternatives, and returns a lone child directly instead
        /// of wrapping it in a Parallel.
        /// </summary>
        private State CreateParallel(List<State> childs)
        {
            switch(childs.Count)
            {
                case 0: return null;
                case 1: return childs[0];
                default: return new Parallel(childs.ToArray());
            }
        }

        private State CreatePathFirstState(uint subtractsMask,
                int row, uint carryIn, uint carryOut)
        {
            // Each mask must fit in windowLength bits.
            Debug.Assert(subtractsMask<1<<windowLength);
            Debug.Assert(carryIn<1<<windowLength);
            Debug.Assert(carryOut<1<<windowLength);
            pathGenerator.Reset(row, subtractsMask, carryIn, carryOut);
            return pathGenerator.GetFirstState();
        }

        internal  PathGenerator PathGenerator
        {
            get { return pathGenerator; }
        }

        /// <summary>
        /// Only the last row is limited, and only when some step carries out. Counting from
        /// leftContext.ExtensionResult, each carrying step adds one if it adds and takes one away
        /// if it subtracts. The running count must stay within 0..maxExtensionDigitValue. For
        /// example, starting from 0 with a maximum of 1, subtracts 0b010 and carryOut 0b011 go 1
        /// then 0, which passes. Subtracts 0b001 with carryOut 0b001 goes to -1 and is rejected.
        /// </summary>
        private bool IsAllowedCarryOutMask(int row,
            uint subtractsMask, uint carryOutMask)
        {
            if (row<width-1 || carryOutMask==0)
                return true;
            
            int carryOuts = (int)leftContext.ExtensionResult;
            for (int col=0; col<windowLength; col++)
            {
                uint currColMask = (uint)1<<col;
                if ((carryOutMask & currColMask)!=0)
                {
                    if ((subtractsMask & currColMask)==0)
                        carryOuts++;
                    else
                        carryOuts--;

                    if (carryOuts<0 || carryOuts>maxExtensionDigitValue)
                        return false;
                }
            }
            return true;
        }

        private void CollectResults(State state)
        {
            // With length 5: after 1 step, 4 remain, which is more than the window of 3, so 1 step
            // is emitted. After 2 steps, 3 remain, which fits, so all 3 are emitted.
            int countLeftSteps =  length - steps.Count; // steps still to generate
            int countOutputSteps = countLeftSteps<= windowLength ? windowLength : 1;
            state.GetResults(collector);
            for (int stp=0; stp<countOutputSteps; stp++)
            {
                // Each emitted operation becomes the left context for the next one, so the steps
                // chain in order.
                StepOperation op = collector.ContinueStepOperation(leftContext, stp);
                AddStepOperation(op);
                leftContext = op;
            }
        }
    }
}
