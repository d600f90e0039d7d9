/*
 * Builds, for one window offset, the symmetry op codes whose single-digit fines, summed over all
 * rows, stay below OpCodeQuality.InfiniteFine. The entries are sorted by To and then by fine, and
 * an index maps each To value to its run of entries. Callers read GetRange(to) and then this[Start
 * + i], so the cheapest op for a given To sits at Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Soroban.Generators
{
    /// <summary>
    /// Index to all op codes in the problem's scheme that could be used 
    /// as a single step in a symmetrical-type exercise.
    /// </summary>
    class SymmetryOpCodeTable
    {
        /// <summary>
        /// Start and Length point into the sorted table. A To value with no entries keeps the
        /// default range, whose Length is 0.
        /// </summary>
        public struct Range
        {
            public ushort Start;
            public ushort Length;
        }

        private List<OpCodeQuality> table;
        private Range[] index;

        public SymmetryOpCodeTable(FinesCache cache, int offset)
        {
            CreateTable(cache, offset);
            CreateIndex();
        }
        
        public Range GetRange(byte To)
        {
            return index[To];
        }
        
        public OpCodeQuality this[int index]
        {
            get{ return table[index];}


        }

        private void CreateTable(FinesCache cache, int offset)
        {
            table=new  List<OpCodeQuality>(20*19);

            // For each To, the second argument runs up to min(9, MAX_SYMMETRY_VALUE - to) for
            // subtraction and up to min(9, to) for addition.
            for (int to = 0; to <= OpCode.MAX_SYMMETRY_VALUE; to++)
            {
                int maxSubtract =  Math.Min(9, OpCode.MAX_SYMMETRY_VALUE - to);
                for (int subtractBorrow = 0; subtractBorrow <= maxSubtract; subtractBorrow++)
                {
                    TryAddOpCode(cache, offset, OpCode.CreateSymmetry(false, (byte)to, (byte)subtractBorrow));
                }
                int maxAdd=Math.Min(9, to);
                for (int addCarry = 0; addCarry <= maxAdd; addCarry++)
                {
                    TryAddOpCode(cache, offset, OpCode.CreateSymmetry(true, (byte)to, (byte)addCarry));
                }
            }
        }

        /// <summary>
        /// Expands the symmetry op code into one single-digit op per row. Row 0 starts at From,
        /// reduced by 10 when From is 10 or more, and has no carry. Each later row starts at `to`
        /// and takes the previous row's CarryOut. For example, From 13 gives rows starting at 3, 4,
        /// 4, while From 7 gives 7, 7, 7.
        /// </summary>
        private void TryAddOpCode(FinesCache cache, int offset, OpCode symmetryOpCode)
        {
            bool from10 = symmetryOpCode.From >= 10;
            int from = symmetryOpCode.From - (from10 ? 10 : 0);
            // The modulo wraps the digit, so From 19 gives a from of 9 and a to of 0.
            int to = (from + (from10 ? 1 : 0)) % 10;
            int fine = 0;
            bool withCarry = false;
            
            int f = from;
            for (int s = 0; s < cache.Width; s++)
            {
                OpCode op = OpCode.CreateOneDigit(
                    symmetryOpCode.Subtract, (byte)f, withCarry, symmetryOpCode.Through);
                fine += cache.GetOpCodeFines(s, offset).FindFine(op);
                withCarry = op.CarryOut;
                f = to;
            }

            // Entries whose total reaches the "impossible" fine of OpCodeQuality.InfiniteFine are left
            // out, so GetRange may return an empty range.
            if (fine < OpCodeQuality.InfiniteFine)
            {
                table.Add(new OpCodeQuality(){OpCode=symmetryOpCode, Fine=fine});
            }
        }

        private void CreateIndex()
        {
            // Sorting puts entries with the same To next to each other, which the run scan below
            // depends on.
            table.Sort(Comparison);
            index = new Range[19];

            int start = 0;
            // Each time To changes, the run that just ended is recorded.
            for(int i = 1; i < table.Count; i++)
            {
                if (table[i].OpCode.To!=table[start].OpCode.To)
                {
                    index[table[start].OpCode.To] = new Range 
                    { Start=(ushort)start, Length=(ushort)(i-start)};
                    start = i;
                }
            }
            // Records the final run. An empty table skips this, leaving every range empty.
            if (start<table.Count)
            {
                index[table[start].OpCode.To] = new Range 
                { Start=(ushort)start, Length=(ushort)(table.Count-start)};
            }
        }

        /// <summary>
        /// Orders entries by To first, and by increasing fine when To is equal.
        /// </summary>
        private static int Comparison(OpCodeQuality x, OpCodeQuality y)
        {
            int c = x.OpCode.To - y.OpCode.To;
            if (c!=0)
                return c;
            return x.Fine-y.Fine;
        }

        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void Check()
        {
            for(int j=0; j<table.Count; j++)
            {
                OpCodeQuality op = table[j];
            }

            int tableLenFromIndex = 0;
            for (int t = 0; t < index.Length; t++)
            {
                Range r = index[t];
                tableLenFromIndex += r.Length;
                for(int j=0; j<r.Length; j++)
                {
                    OpCodeQuality op = table[r.Start+j];
                }
            }
        }
    }
}
