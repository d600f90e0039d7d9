/*
 * Keeps a List as a binary min-heap ordered by Fine, so the cheapest state sits at index 0 and the
 * children of index i are at 2i+1 and 2i+2. Insert sifts a new item up. RemoveFirst, ReplaceFirst
 * and BuildHeap restore order by sifting down from a root. Fine is read only when items are placed
 * or compared, so an item's Fine must not change while it is queued.
 */
using System.Collections.Generic;

namespace Soroban.Generators
{
    /// <summary>
    /// Stateの優先度付きキュー。fine値が最小の要素を.Firstで取出せる状態を維持。
    /// </summary>
    /// <typeparam name="T">格納する要素。</typeparam>
    public class StatesPriorityQueue<T> : List<T> where T : State
    {
        /// <summary>
        /// 空のキューの初期化。
        /// </summary>
        public StatesPriorityQueue()
        { }

        /// <summary>
        /// 値の集合を元にキューを構築。
        /// </summary>
        public StatesPriorityQueue(IList<T> init)
            : base(init)
        {
            BuildHeap();
        }

        /// <summary>
        /// 値の集合を元にキューを構築。
        /// </summary>
        public StatesPriorityQueue(T[] init)
            : base(init)
        {
            BuildHeap();
        }

        /// <summary>キューに新しい要素を追加。</summary>
        /// <param name="item">追加する要素。</param>
        public void Insert(T item)
        {
            // 値追加とその後の再合成
            Add(item);
            // The new slot is treated as a hole that larger parents move down into until the
            // item's place is found; an equal Fine stops the climb, so a newer item stays below an
            // older one.
            int child = Count - 1;
            int p;
            while (child > 0 && this[(p = Parent(child))].Fine > item.Fine)
            {
                this[child] = this[p];
                child = p;
            }
            this[child] = item;
        }

        /// <summary>Fine最小の状態を参照。要素が無いならnull。</summary>
        public T First
        {
            get { return this.Count > 0 ? this[0] : default(T); }
        }

        /// <summary>Fine最小の状態を削除。</summary>
        public void RemoveFirst()
        {
            if (Count > 1)
            {
                this[0] = this[Count - 1];
                RemoveAt(Count - 1);
                // 値削除とその後の再合成
                Heapify(0);
            }
            else
            {
                // On a one-element queue this empties it; on an empty queue List.RemoveAt throws,
                // so callers check Count or First beforehand.
                RemoveAt(0);
            }
        }

        /// <summary>
        /// Overwriting the root and sifting down once is cheaper than a removal followed by an
        /// insert; a null replacement means the root's sequence has ended, so the root is dropped
        /// instead.
        /// </summary>
        public void ReplaceFirst(T next)
        {
            if (next == null)
            {
                RemoveFirst();
            }
            else
            {
                this[0] = next;
                Heapify(0);
            }
        }

        private static int Left(int i)
        {
            return (i << 1) + 1;
        }
        private static int Right(int i)
        {
            return (i << 1) + 2;
        }
        private static int Parent(int i)
        {
            return (i - 1) >> 1;
        }

        /// <summary>
        /// ヒープのツリーを作成する。
        /// </summary>
        private void BuildHeap()
        {
            if (Count > 1)
            {
                // Sifting runs from the last parent back to the root: with six items Parent(5) is
                // 2, so indexes 2, 1 and 0 are fixed in that order.
                int i = Parent(Count - 1);
                while (i >= 0)
                {
                    Heapify(i);
                    --i;
                }
            }
        }

        /// <summary>
        /// ヒープの再合成とツリー化。
        /// </summary>
        /// <param name="root">ここと子孫を配置。</param>
        private void Heapify(int root)
        {
            while (true)
            {
                int left = Left(root);
                int right = Right(root);
                int min = root;
                if (left < Count && this[left].Fine < this[min].Fine)
                {
                    min = left;
                }
                if (right < Count && this[right].Fine < this[min].Fine)
                {
                    min = right;
                }
                if (min == root)
                {
                    break;
                }
                T temp = this[root];
                this[root] = this[min];
                this[min] = temp;
                root = min;
            }
        }
    }
}
