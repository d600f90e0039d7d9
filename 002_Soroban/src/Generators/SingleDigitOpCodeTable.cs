/*
 * Keeps scored single-digit operations sorted by type, result digit and fine, with an index from
 * each (type, result) pair to its contiguous run of entries. Lookups take a run and scan it. The
 * scaling constructor copies the entries, multiplies their fines and reuses the source index,
 * which stays valid because the copy keeps every entry in its position.
 */
using System;
using System.Diagnostics;

namespace Soroban.Generators
{
    internal class SingleDigitOpCodeTable
    {
        /// <summary>
        /// Start is an offset into the sorted table. A pair that never got a run keeps Length 0, so
        /// a lookup for it scans nothing.
        /// </summary>
        public struct Range
        {
            public ushort Start;
            public ushort Length;
        }

        private OpCodeQuality[] table;
        /// <summary>
        /// The first index is the type's byte value (three flag bits, so 0-7), and the second is
        /// the result digit 0-9.
        /// </summary>
        private Range[,] index;

        public SingleDigitOpCodeTable(OpCodeQuality[] table)
        {
            this.table = table;
            CreateIndex();
        }

        public SingleDigitOpCodeTable(SingleDigitOpCodeTable src, float scaleFactor)
        {
            table = (OpCodeQuality[])src.table.Clone();
            index = src.index;
            for (int i = 0; i < table.Length; i++)
            {
                // The cast truncates toward zero: a fine of 7 scaled by 0.5 becomes 3.
                table[i].Fine = (int)(scaleFactor * table[i].Fine);
            }
        }

        public Range GetRange(OpCode.OpType Type, byte To)
        {
            return index[(byte)Type, To];
        }

        public OpCodeQuality this[int index]
        {
            get { return table[index]; }
        }

        /// <summary>
        /// Returns InfiniteFine when no entry in the run equals the operation.
        /// </summary>
        public int FindFine(OpCode code)
        {
            var range = GetRange(code.Type, code.To);
            for (int i = 0; i < range.Length; i++)
            {
                var opcode = this[range.Start + i];
                if (opcode.OpCode == code)
                    return opcode.Fine;
            }
            return OpCodeQuality.InfiniteFine;
        }

        private void CreateIndex()
        {
            // Sorts the array handed to the constructor in place, since the field refers to that
            // same array.
            Array.Sort(table, Comparison);
            index = new Range[8, 10];
            int start = 0;
            // Collects runs of equal type and result. The final run is saved after the loop; an
            // empty table leaves start 0, which is not less than 0.
            for (int seek = 1; seek < table.Length; seek++)
            {
                if (table[seek].OpCode.Type != table[start].OpCode.Type ||
                    table[seek].OpCode.To != table[start].OpCode.To)
                {
                    index[(byte)table[start].OpCode.Type, table[start].OpCode.To] =
                        new Range() { Start = (ushort)start, Length = (ushort)(seek - start) };
                    start = seek;
                }
            }
            if (start < table.Length)
            {
                index[(byte)table[start].OpCode.Type, table[start].OpCode.To] =
                    new Range() { Start = (ushort)start, Length = (ushort)(table.Length - start) };
            }
        }

        private static int Comparison(OpCodeQuality x, OpCodeQuality y)
        {
            int diff = (byte)x.OpCode.Type - (byte)y.OpCode.Type;
            if (diff != 0)
                return diff;

            diff = x.OpCode.To - y.OpCode.To;
            if (diff != 0)
                return diff;

            // Entries within one (type, result) run end up in ascending order of fine.
            return x.Fine - y.Fine;
        }

        [Conditional("DEBUG")]
        public void Check()
        {
        }
    }
}
