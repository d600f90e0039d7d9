/*
 * Stores one entry per start digit 0-9, direction and operand 1-9. Operand 0 has no slot, so reads
 * return a default entry and writes are ignored. The OpCode indexer maps From, Subtract and
 * Through onto the same storage.
 */
using Soroban.Generators;

namespace Soroban.Statistics
{
	/// <summary>
	/// Contains operation entries based on different
	/// combinations of "From", "Subtract" and "Through" parameters.
	/// </summary>
	public class OperationTable
	{
		private OperationEntry[,] add;
		private OperationEntry[,] subtract;

		public OperationTable()
		{
			add = new OperationEntry[10, 9];
			subtract = new OperationEntry[10, 9];
		}


		public OperationEntry this[int from, bool subtractOperation, int through]
		{
			get
			{
				if (through == 0)
				{
					return new OperationEntry( );
				}
				return (subtractOperation ? subtract : add)[from, through - 1];
			}
			set
			{
				if (through > 0)
				{
					(subtractOperation ? subtract : add)[from, through - 1] = value;
				}
			}
		}


		public OperationEntry this[OpCode op]
        {
			get { return this[op.From, op.Subtract, op.Through]; }
			set { this[op.From, op.Subtract, op.Through] = value; }
        }
	}
}
