/*
 * Merges several child state sequences into one sequence that always follows the child with the
 * smallest Fine. A shared min-heap holds the current head of every child. Each GetNext advances
 * the head at the root to its own successor and re-sifts it, then wraps the new root in a fresh
 * Parallel that inherits the heap. Results come only from the child that a state currently
 * represents.
 */
using System.Collections.Generic;

namespace Soroban.Generators
{
    public sealed class Parallel : State
    {
        /// <summary>
        /// Holds the shared heap until GetNext is first called, then the cached successor, or null
        /// once every child is exhausted; repeated calls therefore return the same object.
        /// </summary>
        private object generatorOrNext;
        private State childState;

        /// <summary>
        /// childStatesに格納した状態群で初期化する。
        /// </summary>
        /// <param name="childStates">次以降が返る状態群。</param>
        public Parallel(IList<State> childStates)
        {
            Generator generator = new Generator(childStates);
            generatorOrNext = generator;
            childState = generator.First;
            fine = childState.Fine;
        }

        /// <summary>
        /// GetNextによる複製に用いるコンストラクタ。
        /// </summary>
        private Parallel() { }

        public State ChildState
        {
            get { return childState; }
        }

        /// <summary>
        /// 次の状態を取得する。
        /// </summary>
        /// <returns>次の状態。次が求められなければnull。</returns>
        public override State GetNext(object context)
        {
            if (generatorOrNext == null)
            {
                return null;
            }

            // 状態が返る系統の場合は１回評価させるだけ。
            Parallel newState = generatorOrNext as Parallel;
            if (newState == null)
            {
                Generator generator = (Generator)generatorOrNext;
                generator.ToNextState(context);

                State firstState = generator.First;
                if (firstState == null)
                {
                    generatorOrNext = null;
                }
                else
                {
                    // The successor takes over the heap, which has already moved past this state's
                    // child, so this state must not advance the heap again.
                    newState = new Parallel();
                    newState.fine = firstState.Fine;
                    newState.generatorOrNext = generator;
                    newState.childState = firstState;
                    generatorOrNext = newState;
                }
            }
            return newState;
        }



        public override void GetResults(object collector)
        {
            childState.GetResults(collector);
        }

        private sealed class Generator : StatesPriorityQueue<State>
        {
            public Generator(IList<State> childStates)
                : base(childStates) { }

            public void ToNextState(object context)
            {
                if (this.Count == 0)
                {
                    return;
                }

                State first = First.GetNext(context);
                ReplaceFirst(first);
            }
        }
    }
}
