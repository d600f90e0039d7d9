/*
 * Base of lazily enumerated states: each carries a cost Fine, yields its successor or null, and
 * writes its choices to a collector.
 */
namespace Soroban.Generators
{
    /// <summary>
    /// 各要素のパラメータを表現する抽象クラス。
    /// </summary>
    public abstract class State
    {
        protected int fine;

        /// <returns>次の状態。完全に列挙されきったならnull。</returns>
        public abstract State GetNext(object context);

        public int Fine
        {
            get { return fine; }
        }

        public abstract void GetResults(object collector);


    }
}
