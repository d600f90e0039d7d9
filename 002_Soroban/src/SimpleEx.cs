/*
 * Models one-digit steps as operations that combine a start digit and an operand under add or
 * subtract and carry flags to give a result digit. It enumerates alternative operand paths for one
 * row of steps, always handing out the cheapest pending one next. FinesCache keeps per-step fine
 * tables for a sliding window and scales later steps by powers of a factor. PathGenerator builds a
 * layered graph of cheapest costs per result digit, packs each path into a uint, and derives
 * next-ranked alternatives from a given path. PathGeneratorState chains packed paths in a linked
 * list and asks the generator for offsprings once per state, while ResultsCollector receives the
 * decoded operations.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

namespace Soroban
{
    namespace Generators
    {
        /// <summary>
        /// From combined with Through under Type gives To. CarryIn adds one to the operand, and
        /// CarryOut records that the raw result left 0-9 and was brought back by 10.
        /// </summary>
        public struct OpCode
        {
            /// <summary>
            /// There are three independent bits, so a type's byte value is 0-7, which is what the
            /// 8-wide table index and the 3-bit packed type field hold.
            /// </summary>
            [Flags]
            public enum OpType : byte
            {
                None = 0,
                Subtract = 1,
                CarryIn = 1 << 1,
                CarryOut = 1 << 2,
            }

            public readonly OpCode.OpType Type;
            public readonly byte From;
            public readonly byte Through;
            public readonly byte To;

            /// <summary>
            /// Derives the carry-out from the digits. Subtracting with carry-in from 3 through 5
            /// uses operand 6, giving 3-6=-3, so CarryOut is set and To is 7. Adding 7+5=12 sets
            /// CarryOut and gives To 2.
            /// </summary>
            public static OpCode CreateOneDigit(bool subtract, byte from, bool carryIn, byte through)
            {
                OpCode.OpType flags = OpCode.OpType.None;
                int x = through;
                if (carryIn)
                {
                    flags |= OpCode.OpType.CarryIn;
                    x++;
                }

                int to = from;

                if (subtract)
                {
                    flags |= OpCode.OpType.Subtract;
                    to -= x;
                    if (to < 0)
                    {
                        flags |= OpCode.OpType.CarryOut;
                        to += 10;
                    }
                }
                else
                {
                    to += x;
                    if (to > 9)
                    {
                        flags |= OpCode.OpType.CarryOut;
                        to -= 10;
                    }
                }

                return new OpCode(flags, from, through, (byte)to);
            }
            
            /// <summary>
            /// Unlike CreateOneDigit, this sets no carry flags and does not bring the result back
            /// into 0-9, so adding 9 and 9 gives To 18.
            /// </summary>
            public static OpCode CreateSymmetry(bool subtract, byte from, byte through)
            {
                OpCode.OpType flags = OpCode.OpType.None;
                int x = through;

                int to = from;

                if (subtract)
                {
                    flags |= OpCode.OpType.Subtract;
                    to -= x;
                }
                else
                {
                    to += x;
                }

                return new OpCode(flags, from, through, (byte)to);
            }

            private OpCode(OpCode.OpType type, byte from, byte through, byte to)
            {
                Type = type;
                From = from;
                Through = through;
                To = to;
            }

            public bool Subtract
            {
                get { return (Type & OpCode.OpType.Subtract) != 0; }
            }

            public bool CarryIn
            {
                get { return (Type & OpCode.OpType.CarryIn) != 0; }
            }

            public bool CarryOut
            {
                get { return (Type & OpCode.OpType.CarryOut) != 0; }
            }

            /// <summary>
            /// Computes To for a prescribed flag set instead of deriving the carries, folding
            /// CarryOut into the operand as -10. From 3 with Subtract|CarryIn|CarryOut and through
            /// 5, the operand is 6-10=-4 and To is 3-(-4)=7. It returns null when the flags don't
            /// fit the digits: adding 2+3 with CarryOut gives -5.
            /// </summary>
            public static OpCode? ContinueDigitForward(byte from, OpCode.OpType flags, byte through)
            {
                int x = through;
                if ((flags & OpCode.OpType.CarryIn) != 0)
                {
                    x ++;
                }
                if ((flags & OpCode.OpType.CarryOut) != 0)
                {
                    x -= 10;
                }

                int to = ((flags & OpCode.OpType.Subtract) != 0) ? from - x : from + x;
                return (to >= 0 && to <= 9) ? new OpCode(flags, from, through, (byte)to) : (OpCode?)null;
            }

            /// <summary>
            /// Inverse of ContinueDigitForward: it solves for From given To, folding the operand
            /// the same way, and returns null when From falls outside 0-9.
            /// </summary>
            public static OpCode? ContinueDigitReverse(byte to, OpCode.OpType flags, byte through)
            {
                int x = through;
                if ((flags & OpCode.OpType.CarryIn) != 0)
                {
                    x++;
                }
                if ((flags & OpCode.OpType.CarryOut) != 0)
                {
                    x -= 10;
                }

                int from = ((flags & OpCode.OpType.Subtract) != 0) ? to + x : to - x;
                return (from >= 0 && from <= 9) ? new OpCode(flags, (byte)from, through, to) : (OpCode?)null;
            }

            public const byte MAX_SYMMETRY_VALUE = 18;
            
            /// <summary>
            /// Any object that is not an OpCode, including null, compares unequal; otherwise all
            /// four fields must match.
            /// </summary>
            public override bool Equals(object obj)
            {
                OpCode other;
                if (obj is OpCode)
                    other = (OpCode)obj;
                else
                    return false;
                return this == other;
            }

            public static bool operator ==(OpCode first, OpCode second)
            {
                return first.Type == second.Type && first.From == second.From
                    && first.Through == second.Through && first.To == second.To;
            }

            public static bool operator !=(OpCode first, OpCode second)
            {
                return !(first == second);
            }

            public override int GetHashCode()
            {
                // Each field fits in one byte and gets its own byte of the hash, so distinct codes
                // hash differently.
                return (To << 24) | (Through << 16) | (From << 8) | (int)Type;
            }

            /// <summary>
            /// True when exactly one of the two types has the Subtract bit; the carry bits are
            /// ignored.
            /// </summary>
            public static bool IsMirror(OpCode.OpType first, OpCode.OpType second)
            {
                return (((byte)first ^ (byte)second) & (byte)OpCode.OpType.Subtract) != 0;
            }

            /// <summary>
            /// A mirror is the same nonzero operand with the opposite sign, such as +3 followed by
            /// -3; a zero operand never counts.
            /// </summary>
            public bool IsMirror(OpCode other)
            {
                return Through == other.Through && Through != 0 && IsMirror(Type, other.Type);
            }

            /// <summary>
            /// For an addition, rebuilds the plain addition from the same start without carry-in.
            /// For a subtraction, starts at To (To+1 with carry-in, where 10 wraps to 0) and adds
            /// Through, which lands back on From. For example, 3-5 with carry-in gives To 7, and
            /// 8+5 gives 3 with carry-out.
            /// </summary>
            public OpCode GetBasicOneDigitAddOpCode()
            {
                int x = Subtract && CarryIn ? To + 1 : Subtract ? To : From;
                if (x > 9)
                    x -= 10;
                return CreateOneDigit(false, (byte)x, false, Through);
            }

            [Conditional("DEBUG")]
            public void CheckOneDigit()
            {
            }

            [Conditional("DEBUG")]
            public void CheckSymmetry()
            {
            }
        }

        /// <summary>
        /// In the path graph, Fine holds the cumulative fine of the cheapest path ending in this
        /// operation, not the operation's own fine.
        /// </summary>
        public struct OpCodeQuality
        {
            public OpCode OpCode;
            public int Fine;

            /// <summary>
            /// Marks an unreachable node or absent edge; any fine at or above it fails
            /// HasFiniteFine.
            /// </summary>
            public const int InfiniteFine = 1 << 20;
            public bool HasFiniteFine
            {
                get { return Fine < InfiniteFine; }
            }
        }

        /// <summary>
        /// Стоимости шагов, подряд идущих в пределах окна, на которое отображается пример.
        /// </summary>
        internal class FinesCache
        {

            /// <summary>
            /// Holds the fines for one step across all rows: an opcode table and a mirror fine for
            /// each row, plus one symmetry fine for the step.
            /// </summary>
            private struct Slice
            {
                public SingleDigitOpCodeTable[] OpCodeFines;
                public int[] MirrorFines;
                public int SymmetryFine;

                /// <summary>
                /// With a factor of exactly 1 the struct is copied whole, so it shares its arrays
                /// and tables with the original. Any other factor builds new tables in which each
                /// fine is multiplied and truncated.
                /// </summary>
                public Slice(Slice original, float factor)
                {
                    if (factor == 1f)
                        this = original;
                    else
                    {
                        OpCodeFines = new SingleDigitOpCodeTable[original.OpCodeFines.Length];
                        MirrorFines = new int[original.MirrorFines.Length];

                        for (int i = 0; i < original.OpCodeFines.Length; i++)
                        {
                            OpCodeFines[i] = new SingleDigitOpCodeTable(original.OpCodeFines[i], factor);
                        }
                        for (int i = 0; i < original.MirrorFines.Length; i++)
                        {
                            MirrorFines[i] = (int)(factor * original.MirrorFines[i]);
                        }
                        SymmetryFine = (int)(factor * original.SymmetryFine);
                    }
                }
            }

            private IExerciseParameters parameters;
            private int maxLength, width;
            /// <summary>
            /// Counts the leading entries of original that hold slices, beginning with step
            /// startStep.
            /// </summary>
            private int filledLength;
            /// <summary>
            /// startStep is the absolute step stored at original[0]; windowLength is how many
            /// slices the scaled array is used for.
            /// </summary>
            private int startStep, windowLength;
            private Slice[] original;
            private Slice[] scaled;

            /// <summary>
            /// Width is read from the parameters once. The slice arrays are sized by maxLength, so
            /// a window cannot hold more slices than that.
            /// </summary>
            public FinesCache(IExerciseParameters parameters, int maxLength)
            {
                this.parameters = parameters;
                this.maxLength = maxLength;
                this.width = parameters.GetWidth();
                this.original = new Slice[maxLength];
                this.scaled = new Slice[maxLength];
            }

            public int Width { get { return width; } }
            public int MaxLength { get { return maxLength; } }

            public int StartStep { get { return startStep; } }
            public int WindowLength { get { return windowLength; } }

            /// <summary>
            /// The window only moves forward: slices before start are shifted out, then the missing
            /// steps are fetched. Take a window at step 2 with 3 slices filled and a new start of 4
            /// with length 3. Two pops leave step 4 at index 0 with 1 filled, and two pushes then
            /// fetch steps 5 and 6.
            /// </summary>
            public void PrepareWindow(int start, int length, float stepScale)
            {
                this.windowLength = length;

                while (this.startStep < start)
                    Pop();
                while (this.filledLength < this.windowLength)
                    Push();
                RebuildScaled(stepScale);
            }

            /// <summary>
            /// stepOffset counts from StartStep; it is not an absolute step number.
            /// </summary>
            public SingleDigitOpCodeTable GetOpCodeFines(int row, int stepOffset)
            {
                return scaled[stepOffset].OpCodeFines[row];
            }

            public int GetMirrorFine(int row, int stepOffset)
            {
                return scaled[stepOffset].MirrorFines[row];
            }

            public int GetSymmetryFine(int stepOffset)
            {
                return scaled[stepOffset].SymmetryFine;
            }

            /// <summary>
            /// Each pop shifts every kept slice down one place. When nothing is filled, only
            /// startStep advances.
            /// </summary>
            private void Pop()
            {
                if (filledLength > 0)
                {
                    for (int i = 1; i < filledLength; i++)
                    {
                        original[i - 1] = original[i];
                    }
                    filledLength--;
                }
                startStep++;
            }

            /// <summary>
            /// Fetches the step just past the filled slices, building one opcode table per row;
            /// each table sorts the array that GetOpCodes returned.
            /// </summary>
            private void Push()
            {
                var slice = new Slice()
                {
                    OpCodeFines = new SingleDigitOpCodeTable[width],
                    MirrorFines = new int[width]
                };
                int step = startStep + filledLength;
                for (int i = 0; i < width; i++)
                {
                    slice.OpCodeFines[i] = new SingleDigitOpCodeTable(parameters.GetOpCodes(i, step));
                    slice.MirrorFines[i] = parameters.GetMirrorFine(i, step);
                }
                slice.SymmetryFine = parameters.GetSymmetryFine(step);
                original[filledLength++] = slice;
            }

            /// <summary>
            /// Offset i gets factor stepScale to the power i. With 0.5 and a window of 3 the
            /// factors are 1, 0.5 and 0.25, so a fine of 10 at offset 2 becomes 2. Offset 0 keeps
            /// factor 1 and so shares the original's tables, which are still in sorted order.
            /// </summary>
            private void RebuildScaled(float stepScale)
            {
                // Without scaling, the slices are copied as struct values that still share their
                // tables with original.
                if (stepScale == 1 || windowLength <= 1)
                {
                    original.CopyTo(scaled, 0);
                    return;
                }

                Array.Clear(scaled, 0, windowLength);

                float factor = 1f;
                for (int i = 0; i < windowLength; i++)
                {
                    scaled[i] = new Slice(original[i], factor);
                    factor *= stepScale;
                }
            }
        }

        internal class CantCreateExerciseException : Exception
        {
            public CantCreateExerciseException()
            { }

            public CantCreateExerciseException(string message)
                : base(message)
            { }

            public CantCreateExerciseException(string message, Exception innerException)
                : base(message, innerException)
            { }
        }

        /// <summary>
        /// Holds one complete packed path and its total fine, and its next link chains it to the
        /// other pending states.
        /// </summary>
        public class PathGeneratorState : State
        {
            private PathGeneratorState next;
            private uint packedDigits;
            /// <summary>
            /// Bit 31 lies above the row field at bits 28-30, so marking a state as expanded leaves
            /// its row and step fields readable.
            /// </summary>
            const uint OffspringsGeneratedFlag = 1u << 31;

            /// <summary>
            /// Offsprings are generated once and pushed onto the front of the chain after this
            /// state; later calls just return the stored link. The chain is then searched for its
            /// lowest fine, and on ties the later node wins through the &gt;= test. That node moves
            /// to sit right after this state, so each first call yields the cheapest pending state
            /// of the whole remaining chain.
            /// </summary>
            public override State GetNext(object context)
            {
                if ((packedDigits & OffspringsGeneratedFlag) != 0)
                    return next;
                ((MatrixExerciseCreator)context).PathGenerator.GenerateOffsprings(packedDigits,fine, ref next);
                packedDigits |= OffspringsGeneratedFlag;
                if (next == null)
                    return null;
                
                // Move the node with the lowest fine to the head of the list.
                PathGeneratorState best = next;
                for (PathGeneratorState cur = best.next; cur != null; cur = cur.next)
                {
                    if (best.Fine >= cur.Fine)
                        best = cur;
                }
                // prev can be this state itself; in that case the first assignment updates the
                // next field, and the three assignments leave the order as it was.
                PathGeneratorState prev = this;
                while (!ReferenceEquals(prev.next, best))
                    prev = prev.next;
                prev.next = best.next;
                best.next = next;
                next = best;

                return next;
            }

            public override void GetResults(object collector)
            {
                ResultsCollector results = (ResultsCollector)collector;
                // The packed value still carries bit 31 here, but decoding reads only the step and
                // row fields.
                results.PathGenerator.GetResults(results, packedDigits);
            }

            public uint PackedState { get { return packedDigits; } }

            public PathGeneratorState(PathGeneratorState next, uint packedPath, int fine)
            {
                this.next = next;
                this.packedDigits = packedPath;
                this.fine = fine;
            }
        }

        /// <summary>
        /// Works on one row: it builds cheapest costs per step and result digit for the row's fixed
        /// sequence of types, then packs, decodes and varies paths. Every Reset overwrites the
        /// graph arrays, so a packed path must be expanded on the graph rebuilt from it, as
        /// GenerateOffsprings does.
        /// </summary>
        internal class PathGenerator
        {
            private const int DigitsCount = 10;
            private const int ResultsCount = 10;
            private const int BitsPerType = 3;
            private const int BitsPerDigit = 4;
            /// <summary>
            /// Step s takes 7 bits starting at bit 7*s, with the operand in the low 4 and the type
            /// in the next 3; four steps fill bits 0-27, below the row field.
            /// </summary>
            private const int BitsPerDigitType = BitsPerDigit + BitsPerType;
            private const uint DigitMask = 0x0f;
            private const int DigitShift = 0;
            private const uint TypeMask = 0x07;
            private const int TypeShift = 4;
            private const uint RowMask = 0x07;
            private const int RowShift = 28;
            /// <summary>
            /// This is the same bit that PathGeneratorState uses as its expanded flag.
            /// </summary>
            private const uint LastGeneratedMask = (uint)1 << 31;

            private readonly int length;
            private readonly FinesCache fines;
            private StepOperation leftContext;
            private int row;
            private OpCode.OpType[] types;
            private int[] mirrorFines;
            private bool hasPath;
            private OpCodeQuality[][,] edges; // { step }[ row, through ] = next edge
            private OpCodeQuality[,] nodes; // [ step, result ] = lowest fine

            public PathGenerator(int windowLength, FinesCache fines)
            {
                this.length = windowLength;
                this.fines = fines;
                // Step 0 gets no edge layer because the left context fixes its start digit; every
                // reader of edges returns early for step 0.
                edges = new OpCodeQuality[length][,];
                for (int i = 1; i < edges.Length; i++)
                {
                    edges[i] = new OpCodeQuality[DigitsCount, ResultsCount];
                }
                nodes = new OpCodeQuality[length, DigitsCount];
                types = new OpCode.OpType[length];
                mirrorFines = new int[length];
            }

            public StepOperation LeftContext { get { return leftContext; } set { leftContext = value; } }

            /// <summary>
            /// Bit i of each mask sets the matching flag for step i. For example, subtractsMask
            /// 0b10 with carryOutMask 0b10 makes step 1 Subtract|CarryOut and step 0 a plain
            /// addition.
            /// </summary>
            public void Reset(int row, uint subtractsMask, uint carryInMask, uint carryOutMask)
            {
                this.row = row;
                PrepareTypes(subtractsMask, carryInMask, carryOutMask);
                PrepareMirrorFines();
                PrepareGraph();
            }

            /// <summary>
            /// Takes the row and the step types from a packed path and ignores its operands, which
            /// rebuilds the same graph the path was found on.
            /// </summary>
            public void Reset(uint packedState)
            {
                this.row = GetRow(packedState);
                for (int step = 0; step < this.length; step++)
                {
                    types[step] = GetType(packedState, step);
                }
                PrepareMirrorFines();
                PrepareGraph();
            }

            /// <summary>
            /// Returns null when some step has no reachable result; otherwise it packs the cheapest
            /// path ending in any result at the last step.
            /// </summary>
            public PathGeneratorState GetFirstState()
            {
                if (!hasPath)
                    return null;
                return CreateNewFullState(FindBestLastNode());
            }

            /// <summary>
            /// Replays the state's path edge by edge from the row's left operation. At each step
            /// after the first, it adds the next-ranked edge into the same result as a new state.
            /// It stops once TryStepEdge reports that another edge ranks before the current one;
            /// only a complete walk also tries the next-ranked final result.
            /// </summary>
            public void GenerateOffsprings(uint packedState, int stateFine, ref PathGeneratorState nextList)
            {
                Reset(packedState);

                OpCode lastEdge = leftContext[row];
                for (int step = 0; step < this.length; step++)
                {
                    byte through = GetDigit(packedState, step);
                    // Value throws if the packed flags do not fit the digits.
                    lastEdge = OpCode.ContinueDigitForward(lastEdge.To, types[step], through).Value;
                    if (!TryStepEdge(step, lastEdge, packedState, stateFine, ref nextList))
                        return;
                }
                TryStepLastNode(lastEdge.To, ref nextList);
            }

            /// <summary>
            /// Decodes a packed path by chaining ContinueDigitForward from the row's left operation
            /// and stores each step's operation in the collector.
            /// </summary>
            public void GetResults(ResultsCollector collector, uint packedPath)
            {
                int row = GetRow(packedPath);
                OpCode lastOp = leftContext[row];
                for (int step = 0; step < this.length; step++)
                {
                    byte through = GetDigit(packedPath, step);
                    OpCode.OpType opType = GetType(packedPath, step);
                    lastOp = OpCode.ContinueDigitForward(lastOp.To, opType, through).Value;
                    collector[row, step] = lastOp;
                }
            }

            /// <summary>
            /// Writes the signed operand, then the carry-in as the same sign with 1 and the
            /// carry-out as the opposite sign with 10. A subtraction of 5 with both carries prints
            /// [-5-1+10].
            /// </summary>
            public string GetStateDescription(PathGeneratorState state)
            {
                uint packed = state.PackedState;
                StringBuilder sb = new StringBuilder();
                sb.Append("Row=");
                sb.Append(GetRow(packed));
                sb.Append(", ");
                for (int step = 0; step < this.length; step++)
                {
                    sb.Append('[');
                    OpCode.OpType opType = GetType(packed, step);
                    byte through = GetDigit(packed, step);
                    char sign = (opType & OpCode.OpType.Subtract) != 0 ? '-' : '+';
                    sb.Append(sign); sb.Append(through);
                    if ((opType & OpCode.OpType.CarryIn) != 0)
                    { sb.Append(sign); sb.Append(1); }
                    if ((opType & OpCode.OpType.CarryOut) != 0)
                    { sb.Append((sign == '+') ? '-' : '+'); sb.Append(10); }
                    sb.Append(']');
                }
                return sb.ToString();
            }

            private static int GetRow(uint packed)
            {
                return (int)((packed >> RowShift) & RowMask);
            }

            private static OpCode.OpType GetType(uint packed, int step)
            {
                // At step 2, for example, the type is read from bits 18-20, and GetDigit reads the
                // operand from bits 14-17.
                return (OpCode.OpType)((packed >> ((step * BitsPerDigitType) + BitsPerDigit)) & TypeMask);
            }

            private static byte GetDigit(uint packed, int step)
            {
                return (byte)((packed >> (step * BitsPerDigitType)) & DigitMask);
            }

            private void PrepareTypes(uint subtractsMask, uint carryInMask, uint carryOutMask)
            {
                for (int i = 0; i < this.length; i++)
                {
                    uint value = (uint)1 << i;
                    OpCode.OpType flags = OpCode.OpType.None;
                    if ((subtractsMask & value) != 0)
                        flags |= OpCode.OpType.Subtract;
                    if ((carryInMask & value) != 0)
                        flags |= OpCode.OpType.CarryIn;
                    if ((carryOutMask & value) != 0)
                        flags |= OpCode.OpType.CarryOut;
                    types[i] = flags;
                }
            }

            /// <summary>
            /// A step is charged its row's mirror fine only when its sign differs from the previous
            /// step's; the first step compares with the left operation. The charge applies later,
            /// and only where the operands are equal too. A zero operand in the left operation
            /// clears the first step's charge.
            /// </summary>
            private void PrepareMirrorFines()
            {
                bool prevSubtract = leftContext[row].Subtract;
                for (int step = 0; step < this.length; step++)
                {
                    bool curSubtract = (types[step] & OpCode.OpType.Subtract) != 0;
                    mirrorFines[step] = prevSubtract != curSubtract ? fines.GetMirrorFine(row, step) : 0;
                    prevSubtract = curSubtract;
                }
                if (leftContext[row].Through == 0)
                    mirrorFines[0] = 0;
            }

            private void PrepareGraph()
            {
                // hasPath turns false as soon as a step has no reachable result, which also ends
                // the loop, and GetFirstState then returns null.
                hasPath = mirrorFines[0] > 0 ? PrepareFirstSliceWithMirrorFine() : PrepareFirstSliceSimple();
                for (int step = 1; hasPath && step < this.length; step++)
                {
                    hasPath = false;
                    if (mirrorFines[step] > 0)
                    {
                        for (int result = 0; result < DigitsCount; result++)
                            hasPath |= PrepareNodeWithMirrorFine(step, result);
                    }
                    else
                    {
                        for (int result = 0; result < DigitsCount; result++)
                            hasPath |= PrepareNodeSimple(step, result);
                    }
                }
            }

            private bool PrepareFirstSliceSimple()
            {
                // All vertices of the first slice are connected to the left operation's end
                byte left = leftContext[row].To;
                // is at least one of them reachable?
                bool hasPath = false;
                for (int result = 0; result < DigitsCount; result++)
                {
                    nodes[0, result].Fine = OpCodeQuality.InfiniteFine;
                    OpCode.OpType opType = types[0];
                    SingleDigitOpCodeTable opcodes = fines.GetOpCodeFines(row, 0);
                    SingleDigitOpCodeTable.Range opcodesForResultAndType = opcodes.GetRange(opType, (byte)result);
                    // Step 0 always uses the unscaled sorted table, so the first entry starting at
                    // the left digit is the cheapest one for this result; a result with no such
                    // entry stays unreachable.
                    for (int i = 0; i < opcodesForResultAndType.Length; i++)
                    {
                        OpCodeQuality work = opcodes[i + opcodesForResultAndType.Start];
                        if (work.OpCode.From == left)
                        {
                            nodes[0, result] = work;
                            hasPath = true;
                            break;
                        }
                    }
                }

                return hasPath;
            }

            /// <summary>
            /// Works like PrepareFirstSliceSimple, except that an operation repeating the left
            /// operation's operand pays the mirror fine. mirrorFines[0] being positive already
            /// means the signs differ.
            /// </summary>
            private bool PrepareFirstSliceWithMirrorFine()
            {
                OpCode left = leftContext[row];
                int mirrorFine = mirrorFines[0];

                // is at least one of them reachable?
                bool hasPath = false;
                for (int result = 0; result < DigitsCount; result++)
                {
                    nodes[0, result].Fine = OpCodeQuality.InfiniteFine;
                    OpCode.OpType opType = types[0];
                    SingleDigitOpCodeTable opcodes = fines.GetOpCodeFines(row, 0);
                    SingleDigitOpCodeTable.Range opcodesForResultAndType = opcodes.GetRange(opType, (byte)result);
                    for (int i = 0; i < opcodesForResultAndType.Length; i++)
                    {
                        OpCodeQuality work = opcodes[i + opcodesForResultAndType.Start];
                        if (work.OpCode.From == left.To)
                        {
                            if (work.OpCode.Through == left.Through)
                                work.Fine += mirrorFine;
                            nodes[0, result] = work;
                            hasPath = true;
                            break;
                        }
                    }
                }

                return hasPath;
            }
            /// <summary>
            /// Clears this result's cells in the step's edge layer. Then each operation ending in
            /// the result whose start digit was reachable at the previous step gets a cumulative
            /// fine; that fine goes into the layer, and the cheapest becomes the node. On ties the
            /// earlier entry stays, since only a strictly lower fine replaces it.
            /// </summary>
            private bool PrepareNodeSimple(int step, int result)
            {
                OpCodeQuality[,] nextEdges = edges[step];
                for (byte through = 0; through < DigitsCount; through++)
                    nextEdges[result, through].Fine = OpCodeQuality.InfiniteFine;

                OpCodeQuality bestInput = new OpCodeQuality() { Fine = OpCodeQuality.InfiniteFine };
                SingleDigitOpCodeTable opcodes = fines.GetOpCodeFines(row, step);
                SingleDigitOpCodeTable.Range opcodesForResultAndType = opcodes.GetRange(types[step], (byte)result);
                for (int idx = 0; idx < opcodesForResultAndType.Length; idx++)
                {
                    OpCodeQuality work = opcodes[idx + opcodesForResultAndType.Start];
                    OpCodeQuality prevResult = nodes[step - 1, work.OpCode.From];
                    if (prevResult.HasFiniteFine)
                    {
                        work.Fine += prevResult.Fine;
                        if (work.Fine < bestInput.Fine)
                            bestInput = work;
                        // The run is filtered by result, so To equals result and only the cells
                        // cleared above are written.
                        nextEdges[work.OpCode.To, work.OpCode.Through] = work;
                    }
                }
                nodes[step, result] = bestInput;

                return bestInput.HasFiniteFine;
            }

            /// <summary>
            /// An operation that repeats the operand of the best path into its start digit makes
            /// that path cost the mirror fine extra. The penalised path is therefore compared with
            /// the best edge into the same digit that uses another operand. For example, a node
            /// fine of 10 with operand 3 and a mirror fine of 5 gives 15; an edge with operand 1 at
            /// fine 12 is then used instead.
            /// </summary>
            private bool PrepareNodeWithMirrorFine(int step, int result)
            {
                OpCodeQuality[,] nextEdges = edges[step];
                for (byte through = 0; through < DigitsCount; through++)
                    nextEdges[result, through].Fine = OpCodeQuality.InfiniteFine;

                OpCodeQuality bestInput = new OpCodeQuality() { Fine = OpCodeQuality.InfiniteFine };
                SingleDigitOpCodeTable opcodes = fines.GetOpCodeFines(row, step);
                SingleDigitOpCodeTable.Range opcodesForResultAndType = opcodes.GetRange(types[step], (byte)result);
                for (int idx = 0; idx < opcodesForResultAndType.Length; idx++)
                {
                    OpCodeQuality work = opcodes[idx + opcodesForResultAndType.Start];
                    OpCodeQuality prevResult = nodes[step - 1, work.OpCode.From];
                    if (prevResult.HasFiniteFine)
                    {
                        if (work.OpCode.Through == prevResult.OpCode.Through && work.OpCode.Through != 0)
                        {
                            // prevResult is a copy, so the node array keeps its fine without the
                            // penalty.
                            prevResult.Fine += mirrorFines[step];
                            OpCodeQuality betterPrevResult = FindBestEdgeExcluding(
                                step - 1, work.OpCode.From, work.OpCode.Through);
                            if (betterPrevResult.Fine < prevResult.Fine)
                                prevResult = betterPrevResult;
                        }

                        work.Fine += prevResult.Fine;
                        if (work.Fine < bestInput.Fine)
                            bestInput = work;
                        nextEdges[work.OpCode.To, work.OpCode.Through] = work;
                    }
                }
                nodes[step, result] = bestInput;

                return bestInput.HasFiniteFine;
            }

            /// <summary>
            /// Step 0 has no edge layer, so the result there stays unreachable and nothing replaces
            /// its node.
            /// </summary>
            private OpCodeQuality FindBestEdgeExcluding(int step, byte to, byte excludeThrough)
            {
                OpCodeQuality bestEdge = new OpCodeQuality() { Fine = OpCodeQuality.InfiniteFine };
                if (step != 0)
                {
                    OpCodeQuality[,] layer = edges[step];
                    for (byte through = 0; through < DigitsCount; through++)
                        if (through != excludeThrough)
                        {
                            OpCodeQuality edge = layer[to, through];
                            if (edge.Fine < bestEdge.Fine)
                                bestEdge = edge;
                        }
                }
                return bestEdge;
            }

            /// <summary>
            /// The strict comparison keeps the lowest result digit among equal fines; if every node
            /// is unreachable, an InfiniteFine entry comes back.
            /// </summary>
            private OpCodeQuality FindBestLastNode()
            {
                int lastStep = this.length - 1;
                OpCodeQuality bestLastNode = new OpCodeQuality() { Fine = OpCodeQuality.InfiniteFine };

                for (int result = 0; result < DigitsCount; result++)
                {
                    OpCodeQuality opcode = nodes[lastStep, result];
                    if (opcode.Fine < bestLastNode.Fine)
                        bestLastNode = opcode;
                }

                return bestLastNode;
            }

            /// <summary>
            /// Builds the path backwards from the given edge, shifting each older step in below the
            /// newer ones, so step 0 ends up in the lowest bits. Each predecessor is the best edge
            /// into the current edge's start digit, adjusted for the mirror fine against the
            /// current edge's operand.
            /// </summary>
            private uint GetBestPackedPathTo(int step, OpCode edge)
            {
                uint path = 0;
                for (; ; )
                {
                    path = (path << BitsPerDigitType) | ((uint)edge.Type << TypeShift) | ((uint)edge.Through << DigitShift);
                    if (--step < 0)
                        break;
                    edge = FindBestNodeEdge(step, edge.From, edge.Through).OpCode;
                }
                return path;
            }

            /// <summary>
            /// Returns the node's best edge unless that edge repeats a nonzero nextThrough before a
            /// step that carries a mirror fine. In that case the penalised fine is matched against
            /// other operands. Suppose the node fine is 10 with operand 3, the next operand is 3
            /// and the mirror fine is 5: the penalised fine is 15, and an edge with operand 1 at
            /// fine 14 is taken.
            /// </summary>
            private OpCodeQuality FindBestNodeEdge(int step, int result, byte nextThrough)
            {
                OpCodeQuality bestAccessing = nodes[step, result];
                if (bestAccessing.OpCode.Through != nextThrough || nextThrough == 0)
                    return bestAccessing;

                int nextMirrorFine = mirrorFines[step + 1];
                if (nextMirrorFine <= 0)
                    return bestAccessing;

                // Reevaluate the necessity for a mirror point for fines of the next step
                bestAccessing.Fine += nextMirrorFine;

                if (step <= 0)
                    return bestAccessing;

                OpCodeQuality[,] nextEdges = edges[step];

                // for edges with lesser digit, search min from this to 0
                for (byte through = 0; through < bestAccessing.OpCode.Through; through++)
                {
                    OpCodeQuality edge = nextEdges[result, through];
                    if (edge.Fine <= bestAccessing.Fine)
                    {
                        bestAccessing = edge;
                        break;
                    }
                }

                // for edges with greater digit search min from this to 9
                for (byte through = (byte)(bestAccessing.OpCode.Through + 1); through < DigitsCount; through++)
                {
                    if (through == nextThrough) continue;
                    OpCodeQuality edge = nextEdges[result, through];
                    if (edge.Fine < bestAccessing.Fine)
                        bestAccessing = edge;
                }

                return bestAccessing;
            }

            /// <summary>
            /// Ranks the edges into the same result at this step by fine, then by operand, adding
            /// the next step's mirror fine to the edge that repeats that step's operand. The edge
            /// ranked right after the current one, if reachable, becomes a new state. Returns false
            /// when some edge ranks before the current one. For example, with the current operand 4
            /// at fine 20, operand 2 at 20 ranks before it, while operands 7 at 20 and 1 at 25 rank
            /// after it, so 7 is taken.
            /// </summary>
            private bool TryStepEdge(int step, OpCode oldEdge, uint packedState, int stateFine, ref PathGeneratorState nextList)
            {
                if (step == 0) return true;

                OpCodeQuality[,] nextEdges = edges[step];

                byte result = oldEdge.To;
                // The last step has no next operand and gets 0, which also keeps mirrorFines from
                // being read past its end.
                byte nextThrough = (step < this.length - 1) ? GetDigit(packedState, step + 1) : (byte)0;

                // should we add mirror fine to the result? If so, where should it be applied?
                int mirrorFine = (nextThrough != 0) ? mirrorFines[step + 1] : 0;

                int ownFine = nextEdges[result, oldEdge.Through].Fine;
                if (oldEdge.Through == nextThrough)
                    ownFine += mirrorFine;

                // find an alternative minimally greater than this one, also checking fines with the mirror fine.
                OpCodeQuality betterVariant = new OpCodeQuality() { Fine = OpCodeQuality.InfiniteFine };
                bool hasGreater = true;
                byte through;
                for (through = 0; through < oldEdge.Through; through++)
                {
                    OpCodeQuality newEdge = nextEdges[result, through];
                    if (through == nextThrough) newEdge.Fine += mirrorFine;
                    if (newEdge.Fine <= ownFine)
                        hasGreater = false;
                    else if (newEdge.Fine < betterVariant.Fine)
                        betterVariant = newEdge;
                }
                for (through++; through < DigitsCount; through++)
                {
                    OpCodeQuality newEdge = nextEdges[result, through];
                    if (through == nextThrough) newEdge.Fine += mirrorFine;
                    if (newEdge.Fine < ownFine)
                        hasGreater = false;
                    else if (newEdge.Fine < betterVariant.Fine)
                        betterVariant = newEdge;
                }

                if (betterVariant.HasFiniteFine)
                    CreateNewInternalState(step, packedState, stateFine, ownFine, betterVariant, ref nextList);

                return hasGreater;
            }

            /// <summary>
            /// Applies the same ranking to the last step's nodes by fine, then by result digit.
            /// Results before the current one need a strictly greater fine, while later results may
            /// tie. The first loop stops at the node whose operation ends in the current result.
            /// </summary>
            private void TryStepLastNode(byte lastEdgeResult, ref PathGeneratorState nextList)
            {
                int lastStep = this.length - 1;
                int cur = nodes[lastStep, lastEdgeResult].Fine;

                OpCodeQuality next = new OpCodeQuality() { Fine = OpCodeQuality.InfiniteFine };
                byte result = 0;

                // looking for the smallest fine bigger than the current node's among the preceding results.
                for (; nodes[lastStep, result].OpCode.To != lastEdgeResult; result++)
                {
                    OpCodeQuality resultNode = nodes[lastStep, result];
                    if (resultNode.Fine > cur && resultNode.Fine < next.Fine)
                        next = resultNode;
                }
                for (result++; result < DigitsCount; result++)
                {
                    OpCodeQuality resultNode = nodes[lastStep, result];
                    // Also, choose alternatives equal to the current, if they follow the current digitally
                    if (resultNode.Fine >= cur && resultNode.Fine < next.Fine)
                        next = resultNode;
                }

                if (next.HasFiniteFine)
                    nextList = CreateNewFullState(next, nextList);
            }

            /// <summary>
            /// Puts the row into bits 28-30, and the state's fine is the edge's cumulative fine.
            /// </summary>
            private PathGeneratorState CreateNewFullState(OpCodeQuality lastSliceEdge, PathGeneratorState nextList = null)
            {
                uint path = GetBestPackedPathTo(this.length - 1, lastSliceEdge.OpCode);
                path |= (uint)row << RowShift;
                return new PathGeneratorState(nextList, path, lastSliceEdge.Fine);
            }

            /// <summary>
            /// Replaces steps 0 through step with the best path into newEdge and keeps the later
            /// steps and the row; at step 1 the mask covers the low 14 bits. Both edge fines are
            /// cumulative up to this step, so the new fine swaps one prefix cost for the other.
            /// </summary>
            private void CreateNewInternalState(int step, uint oldPackedState, int oldStateFine, int oldEdgeFine, OpCodeQuality newEdge, ref PathGeneratorState nextList)
            {
                uint newBits = GetBestPackedPathTo(step, newEdge.OpCode);
                uint remainingBitsMask = ((uint)1 << ((step + 1) * BitsPerDigitType)) - 1;
                uint packedState = (oldPackedState & ~remainingBitsMask) | newBits;

                int newFine = oldStateFine - oldEdgeFine + newEdge.Fine;

                nextList = new PathGeneratorState(nextList, packedState, newFine);
            }

            /// <summary>
            /// Recomputes a packed path's total from scratch, starting at the left operation. Each
            /// step adds its own fine from its table, plus the row's mirror fine when the operation
            /// mirrors the one before it.
            /// </summary>
            private int CalcPathFine(uint packed)
            {
                int fine = 0;
                int row = GetRow(packed);
                OpCode leftOp = leftContext[row];
                for (int step = 0; step < this.length; step++)
                {
                    OpCode.OpType opType = GetType(packed, step);
                    byte through = GetDigit(packed, step);
                    OpCode opCode = OpCode.ContinueDigitForward(leftOp.To, opType, through).Value;
                    var stepOpcodes = fines.GetOpCodeFines(row, step);
                    var range = stepOpcodes.GetRange(opType, opCode.To);
                    OpCodeQuality opFine = default(OpCodeQuality);
                    for (int i = 0; i < range.Length; i++)
                    {
                        opFine = stepOpcodes[range.Start + i];
                        if (opFine.OpCode == opCode)
                            break;
                    }
                    fine += opFine.Fine;
                    if (opCode.IsMirror(leftOp))
                        fine += fines.GetMirrorFine(row, step);
                    leftOp = opCode;
                }
                return fine;
            }

            [Conditional("DEBUG")]
            public void CheckState(PathGeneratorState state)
            {
            }
        }

        /// <summary>
        /// Stores the decoded operations step-major, as steps[step][row].
        /// </summary>
        internal class ResultsCollector
        {
            private int width, length;
            private OpCode[][] steps;

            public PathGenerator PathGenerator { get; set; }

            public ResultsCollector(int width, int length)
            {
                this.width = width;
                this.length = length;

                steps = new OpCode[length][];
                for (int i = 0; i < length; i++)
                {
                    steps[i] = new OpCode[width];
                }
            }

            public int Width { get { return width; } }
            public int Length { get { return length; } }

            public OpCode this[int row, int step]
            {
                get { return steps[step][row]; }
                // Writes to a step at or beyond the collector's length are dropped; reads there
                // are not guarded.
                set { if (step < length) steps[step][row] = value; }
            }

            /// <summary>
            /// Hands the step's whole per-row operation array, together with the previous
            /// operation, to the StepOperation constructor.
            /// </summary>
            public StepOperation ContinueStepOperation(StepOperation prev, int step)
            {
                return new StepOperation(prev, steps[step]);
            }
        }
    }
}
