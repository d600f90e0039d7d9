/*
 * Re-ranks a single chain of child states by adding a context-dependent cost to each one's Fine.
 * SupervisorGenerator pulls children lazily from the chain and wraps each in a Supervisor carrying
 * the adjusted Fine. It hands them out cheapest first from a heap. Each Supervisor asks the shared
 * generator for its successor once and caches it.
 */
namespace Soroban.Generators
{
    /// <summary>
    /// コンテキストをもとに子の状態を制御するクラス。
    /// </summary>
    public sealed class Supervisor : State
    {
        // 生成器か次の状態。nullになる場合がある。
        private object generatorOrNext;
        private State child;

        internal Supervisor(SupervisorGenerator generator, State child, int additionalFine)
        {
            System.Diagnostics.Debug.Assert(generator != null);

            generatorOrNext = generator;
            this.child = child;
            fine = child.Fine + additionalFine;
        }

        public override State GetNext(object context)
        {
            State next;
            if ((next = generatorOrNext as State) != null)
            {
                // 既に次が生成済みのケース。
                return next;
            }
            Supervisor generated = ((SupervisorGenerator)generatorOrNext).GenerateNext(context);
            generatorOrNext = generated;
            return generated;
        }



        public override void GetResults(object collector)
        {
            child.GetResults(collector);
        }
    }

    /// <summary>
    /// 競り合うステップをコンテキスト毎に選択するステートの実装。
    /// </summary>
    public abstract class SupervisorGenerator
    {
        private State lastChild;


        // 遅延評価ヒープ。
        // （子を候補にいれるだけ入れておいて、必要になったタイミングで次を引き出し、入れていく。）
        private StatesPriorityQueue<Supervisor> candidates;
        private int remainingChildStates;

        /// <summary>
        /// 子の状態に対し、コンテキストから見積もった追加の評価値を求める。
        /// </summary>
        /// <param name="child">子の状態。</param>
        /// <returns>追加の評価値。</returns>
        protected abstract int CalcContextFine(State child);

        public SupervisorGenerator(State firstChildState, int maxChildStates)
        {
            this.remainingChildStates = maxChildStates;
            this.lastChild = firstChildState;
        }


        /// <param name="context">コンテキスト。</param>
        /// <returns>生成した状態集合。</returns>
        public Supervisor GenerateNext(object context)
        {
            while (candidates == null)
            {
                candidates = new StatesPriorityQueue<Supervisor>();
                InsertCandidate(lastChild);
            }

            // Pulling stops once the cheapest wrapped candidate costs no more than the raw Fine of
            // the last child pulled; if child Fine never falls along the chain and the added cost
            // is never negative, no later child can undercut it.
            while (lastChild != null &&
                (candidates.Count == 0 || candidates.First.Fine > lastChild.Fine))
            {
                InsertCandidate(lastChild.GetNext(context));
            }
            Supervisor candidate = candidates.First;
            if (candidate != null)
            {
                candidates.RemoveFirst();
            }

            return candidate;
        }

        private void InsertCandidate(State nextChild)
        {
            // A null child also ends pulling, since the chain is exhausted.
            this.lastChild = nextChild;
            if (nextChild != null)
            {
                candidates.Insert(new Supervisor(
                    this, nextChild, this.CalcContextFine(nextChild)));

                // maxChildStates caps how many children are pulled: with 3, the counter reaches 0
                // on the third insertion, and clearing lastChild ends pulling.
                if (--remainingChildStates <= 0)
                {
                    lastChild = null;
                }
            }
        }


    }
}
