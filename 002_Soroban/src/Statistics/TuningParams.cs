using System.Linq;

namespace Soroban.Statistics
{
    /// <summary>
    /// A set of constant tuning parameters.
    /// </summary>
    public class TuningParams
    {
        
        /// <summary>
        /// Limit the complexity of a step operation.
        /// 0: only one-digit operations. e.g. "+2+-3+1"
        /// 1: trying also to join two consecutive operation boxs. e.g. "+23-10-5"
        /// </summary>
        public int MaxExtendedDigit { get; set; }
        /// <summary>
        /// Old rating is reduced by this factor, before averaging with the attempt rating.
        /// </summary>
        public float RatingReductionPerDay { get; set; }
        /// <summary>
        /// Fine for each use of an operation in an exercise, from a well known set of operations.
        /// </summary>
        public int FinePerInterestingGroup { get; set; }
        /// <summary>
        /// The maximum fine from all well known operations together.
        /// </summary>
        public int MaxInterestingGroupFine { get; set; }
        /// <summary>
        /// Fine for each not well known operations.
        /// </summary>
        public int NotInterestingFine { get; set;}
        /// <summary>
        /// Fine for each use of a Zero operation.
        /// </summary>
        public int ZeroFine { get; set; }

        /// <summary>
        /// Fine for each use of a Big operation. i.e. an operation with Through value that does not appear in Scheme.xml.
        /// </summary>
        public int BigFine { get; set; }

        /// <summary>
        /// "Negative" bonus for each use of a One-digit add operation that does not have far-away Through>=8
        /// </summary>
        public int BaseNumberNoCarryFine { get; set; }

        /// <summary>
        /// Fine for each use of the nine number for the first summand in a new line.
        /// </summary>
        public int LastNineFine { get; set; }

        /// <summary>
        /// Bonus for each use of the symmetrical type of exercises.
        /// </summary>
        public int SymmetryFine { get; set; }
        
        public int MirrorFine { get; set; }

        /// <summary>
        /// Maximum random fine, to avoid repetitions.
        /// </summary>
        public int RandomFineRange { get; set; }

        /// <summary>
        /// Influence the tendency of using more exotic operations in newer exercises, 
        /// instead of the basic operations.
        /// </summary>
        public int MultRatingStepFine { get; set; }

        /// <summary>
        /// A very small fine used to diverse the exercises when the fines are too small to be meaningful.
        /// </summary>
        public int MultRandomFineRange { get; set; }


        /// <summary>
        /// Constructor of TuningParams.
        /// It sets the default parameter values.
        /// </summary>
        public TuningParams()
        {
            // At 1, steps may try joining two neighbouring boxes; 0 keeps every step to one-digit
            // operations.
            MaxExtendedDigit = 1;
            RatingReductionPerDay = 1f;
            FinePerInterestingGroup = 100;
            MaxInterestingGroupFine = 500;
            NotInterestingFine = 1000;
            // Zero and Big fines are set far above the others, so such ops are picked only when
            // nothing else fits.
            ZeroFine = 20000;
            BigFine = 20000;
            // Fines add up per op, so relative sizes decide the choice: 1000 for one unwanted op
            // outweighs up to five interesting-group fines of 100 each, capped at 500.
            BaseNumberNoCarryFine = 1000;
            LastNineFine = 1000;
            // Charged once for each row where every column uses the same Through.
            SymmetryFine = 2000;
            MirrorFine = 2000;
            // The random part stays below one interesting-group fine, so it only breaks near-ties.
            RandomFineRange = 100;
            MultRatingStepFine = 50;
            MultRandomFineRange = 100;
        }
    }
}
