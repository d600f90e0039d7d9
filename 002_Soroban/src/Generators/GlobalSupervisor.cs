/*
 * Scores each candidate child state by how symmetrical its steps are. The child's results are
 * written into the shared collector, and every step in which all rows share one Through value adds
 * that step's entry from symmetryFines.
 */
namespace Soroban.Generators
{
    class GlobalSupervisor: SupervisorGenerator
    {
        private readonly int[] symmetryFines;
        private ResultsCollector collector;

        public GlobalSupervisor(State firstChildState, int maxChildStates, 
            int[] symmetryFines, ResultsCollector collector):
            base(firstChildState, maxChildStates)
        {
            this.symmetryFines = symmetryFines;
            this.collector = collector;
        }

        /// <summary>
        /// The fine is the sum of symmetryFines[i] over the symmetrical steps. For example, with
        /// fines {2000, 2000, 2000} and only steps 0 and 2 symmetrical, the fine is 4000.
        /// </summary>
        protected override int CalcContextFine(State child)
        {
            child.GetResults(collector);
            int fine = 0;
            for (int i = 0; i < collector.Length; i++)
            {
                bool isSymmetrical= IsSymmetricalStep(i);
                if (isSymmetrical)
                    fine += symmetryFines[i];
            }
            return fine;
        }

        /// <summary>
        /// A single row never counts as symmetrical. With more rows, every row at this step must
        /// have the same Through value as row 0.
        /// </summary>
        private bool IsSymmetricalStep(int step)
        {
            if (collector.Width==1)
                return false;

            byte t1 = collector[0,step].Through;
            for (int i = 1; i < collector.Width; i++)
            {
                byte t2 = collector[i,step].Through;
                if (t2!=t1)
                    return false;
            }
            return true;
        }
    }
}
