/*
 * Enumerates combinations of child states, one per position, in order of the summed Fine of the
 * chosen children. A combination expands its successors only when asked. It advances one child at
 * a time, pushes each resulting combination into a heap shared along the chain, then pops the
 * cheapest and caches it as its own next state. A frozen prefix keeps a combination from advancing
 * positions before the one that created it, so each combination is reached by one path.
 */
namespace Soroban.Generators
{
    public class Serial : State
    {
        private object generatorOrNext;
        private State[] childStates;
        /// <summary>
        /// Positions below this index are never advanced from this state; it is set to the full
        /// length once nothing can follow.
        /// </summary>
        private int frozenPrefixLength;

        /// <param name="childStates">子供の値達。</param>
        public Serial(State[] childStates)
        {
            this.childStates = childStates;
            CalcFine();
        }

        public override State GetNext(object context)
        {
            // 次が生成済みならそれを返す。
            Serial next;
            if ((next = generatorOrNext as Serial) != null)
            {
                return next;
            }
            return CreateNext(context);
        }

        public override void GetResults(object collector)
        {
            foreach (State child in childStates)
            {
                child.GetResults(collector);
            }
        }

        /// <summary>自らの状態の評価値を再計算する。</summary>
        private void CalcFine()
        {
            int sum = 0;
            foreach (State child in childStates)
            {
                sum += child.Fine;
            }
            fine = sum;
        }

        /// <summary>
        /// Generatorがまだなら作成し、
        /// 現時点の値を次にインクリメントした状態を生成した時点でジェネレータに登録する。
        /// </summary>
        /// <returns>変化した要素を含む自分の複製, もしくはnull。</returns>
        private Serial CreateNext(object context)
        {
            // フリーズした要素があるので、これ以上増やそうとするとnullとして扱う。
            if (generatorOrNext == null && frozenPrefixLength > 0)
            {
                return null;
            }

            Generator generator = (Generator)generatorOrNext;

            // 固定されていない部分を探す。
            for (int i = frozenPrefixLength; i < childStates.Length; ++i)
            {
                State nextParam = childStates[i].GetNext(context);
                if (nextParam != null)
                {
                    State[] newValues = (State[])childStates.Clone();
                    newValues[i] = nextParam;
                    Serial newSerial = new Serial(newValues);
                    // With two positions, (0,0) yields (1,0) frozen at 0 and (0,1) frozen at 1;
                    // (0,1) may only advance position 1, so (1,1) is reached only through (1,0).
                    newSerial.frozenPrefixLength = i;
                    if (generator == null)
                    {
                        generator = new Generator();
                        generatorOrNext = generator;
                    }
                    generator.Insert(newSerial);
                }
            }

            Serial generated = generator != null ? generator.First : null;

            if (generated == null)
            {
                // こうなるともう新しく生成しようとしない。
                frozenPrefixLength = childStates.Length;
            }
            else
            {
                generated.generatorOrNext = generator;

                generator.RemoveFirst();
            }

            generatorOrNext = generated;

            return generated;

        }

        /// <summary>
        /// 最もfineの小さい要素を次要素登録に最適化した集合。
        /// </summary>
        private sealed class Generator : StatesPriorityQueue<Serial> { }
    }
}
