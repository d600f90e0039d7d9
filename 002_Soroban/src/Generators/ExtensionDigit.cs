namespace Soroban.Generators
{
    /// <summary>
    /// A helper struct for MatrixExerciseCreator.
    /// </summary>
    internal struct ExtensionDigit
    {
        public uint Value;

        /// <summary>
        /// Moves the extension box on by the carry the last row sends into it: up by one for an
        /// add, down by one for a subtraction.
        /// </summary>
        public void ContinueForward(OpCode.OpType lastRowType)
        {
                // If the last row ends without carry, there is no need
                // to consider a third box, whether we are adding or subtracting.
                if ((lastRowType & OpCode.OpType.CarryOut) == 0)
                    return;

                if ((lastRowType & OpCode.OpType.Subtract) != 0)
                    // We are subtracting, so we need to decrease the last row by one
                    // to continue smoothly to the next edge.
                    this.Value--;
                else
                    // We are adding, so we need to increase the last row by one
                    // to continue smoothly to the next edge.
                    this.Value++;
        }
    }
}
