using System.Collections.Generic;
using System.Linq;

namespace Soroban.Generators
{
    /// <summary>
    /// Main class for the generation of a stepped soroban exercise.
    /// 
    /// This class is the interface, but most of the work is done by one of its sibling instances.
    /// </summary>
    abstract class ExerciseCreator
    {
        protected readonly IExerciseParameters parameters;
        protected readonly int width;
        protected readonly int length;
        protected readonly int maxExtensionDigitValue;
        protected List<StepOperation> steps;

        protected abstract void Step();

        protected int StartStep
        {
            get { return steps.Count; }
        }

        /// <summary>
        /// Symmetry mode uses the row-by-row graph builder; any other mode searches the full
        /// operation matrix.
        /// </summary>
        public static ExerciseCreator Create(IExerciseParameters parameters)
        {
            if (parameters.IsSymmetryMode())
                return new SymmetryExerciseCreator(parameters);
            return new MatrixExerciseCreator(parameters);
        }

        protected ExerciseCreator(IExerciseParameters parameters)
        {
            this.parameters = parameters;
            this.width = parameters.GetWidth();
            this.length = parameters.GetLength();
            this.maxExtensionDigitValue = parameters.GetMaximumExtensionDigit();
            this.steps = new List<StepOperation>();
        }


        /// <summary>
        /// Retrieve the list of all steps. The host should only use this after
        /// all steps in the whole exercise have been created.
        /// </summary>
        public IList<StepOperation> Steps
        {
            get { return steps; }
        }

        

        public bool HasMoreWork()
        {
            return StartStep < length;
        }

        public int StepsAlreadyGenerated()
        {
            return StartStep;
        }

        public StepOperation GetStepOperation(int step)
        {
            return steps[step];
        }

        public StepOperation[] GetAllStepOperations()
        {
            return Steps.ToArray();
        }
        
        public void GenerateSteps(int maxStepsToGenerateNow=int.MaxValue)
        {
            // A limit of zero or less generates nothing; each Step may add one or more steps.
            while (maxStepsToGenerateNow-->0 && HasMoreWork())
            {
                Step();
            }
        }

        protected void AddStepOperation(StepOperation operation)
        {
            // The step index is read before adding, so the registered index equals the new step's
            // position.
            int step = steps.Count;
            parameters.RegisterStep(step, operation);
            steps.Add(operation);
        }
    }
}
