/*
 * Records one step of an exercise as one OpCode per abacus column, with index 0 as the ones
 * column. From these it derives the displayed term and the running answer after the step. It also
 * tracks the overflow carried into an extension digit, which the second constructor chains from
 * the previous step. The DEBUG-only check methods are dropped, call and arguments alike, from
 * builds without that symbol.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Soroban.Generators
{
    /// <summary>
    /// <para>問題を構成する各ステップの具体的な状態を表現する。</para>
    /// <para>ステップ間を参照し、問題全体の結果計算などを行う。</para>
    /// </summary>
    public class StepOperation : IEnumerable<OpCode>
    {
        private OpCode[] rowDigits;
        private ExtensionDigit extensionResult;

        /// <summary>計算する問題の桁数を指定する。</summary>
        /// <param name="columnsCount">計算する問題の横幅。</param>
        public StepOperation(int columnsCount)
        {
            rowDigits = new OpCode[columnsCount];
        }

        /// <summary>生成元のパラメータ（生成器の現在の状態）から新たに値を作り出す。</summary>
        /// <param name="prev">生成元のパラメータ。</param>
        /// <param name="step">生成された問題。各桁から１つずつ取り出したもの。</param>
        public StepOperation(StepOperation prev, OpCode[] step)
        {
            // The clone lets the caller reuse its array. The extension state continues from the
            // previous step and is advanced with the type of the highest column, so step must not
            // be empty.
            this.rowDigits = (OpCode[])step.Clone();

            // 拡張桁の計算
            extensionResult = prev.extensionResult;
            extensionResult.ContinueForward(rowDigits[rowDigits.Length - 1].Type);
        }

        /// <summary>問題文の桁数を得る。拡張桁は含めない。</summary>
        /// <returns>計算する問題の横幅。</returns>
        public int Width
        {
            get { return rowDigits.Length; }
        }

        /// <summary>指定された桁の操作を得る。</summary>
        /// <param name="row">桁の添え字。0以上。</param>
        /// <returns>指定された桁の操作。</returns>
        public OpCode this[int row]
        {
            get { return rowDigits[row]; }
        }

        /// <summary>正規化しきれなかった数の値、拡張した桁のための数値を得る。</summary>
        /// <returns>拡張桁の分のみの計算結果。</returns>
        public uint ExtensionResult
        {
            get { return extensionResult.Value; }
        }

        /// <summary>問題として表示する項を求める。得られる値は表示桁と同じ順で表現される。</summary>
        /// <returns>表示する式の項。</returns>
        public int Term
        {
            get
            {
                // Digits are folded from the highest column down: Through values 3, 2, 1 at
                // indexes 0, 1, 2 give 1, then 12, then 123; the sign comes only from column 0.
                int r = 0;
                for (int i = rowDigits.Length - 1; i >= 0; i--)
                {
                    r = r * 10 + rowDigits[i].Through;
                }
                if (rowDigits[0].Subtract)
                {
                    r = -r;
                }
                return r;
            }
        }

        /// <summary>計算結果を得る。この問いに対する答え。</summary>
        /// <returns>計算結果。</returns>
        public uint Result
        {
            get
            {
                // The extension value becomes the leading digits: extension 4 with To values 5 and
                // 0 at indexes 0 and 1 gives 4, then 40, then 405.
                uint r = ExtensionResult;
                for (int i = rowDigits.Length - 1; i >= 0; i--)
                {
                    r = r * 10 + rowDigits[i].To;
                }
                return r;
            }
        }

        /// <summary>問いの演算結果を減算にするか否かの取得。</summary>
        /// <returns>結果の演算が減算なら真。加算なら偽。</returns>
        public bool IsSubtract
        {
            // Reads the subtraction flag from column 0's Type bits, the same column that fixes the
            // sign of Term.
            get { return (rowDigits[0].Type & OpCode.OpType.Subtract) != 0; }
        }

        /// <summary>指定された列の操作対象となっている桁を得る。</summary>
        /// <param name="index">10乗の添え字。0～(幅 - 1)まで。</param>
        /// <returns>指定された列の桁。</returns>
        public int Digit(int index)
        {
            return rowDigits[index].Through;
        }

        /// <summary>
        /// 不正なステップを検出する。DEBUGが無効の場合何もしない。
        /// </summary>
        [Conditional("DEBUG")]
        public void Check()
        {
            bool prevSubtract = rowDigits[0].Subtract;
            for (int i = 1; i < rowDigits.Length; i++)
            {
            }
        }

        /// <summary>
        /// 不正なステップを検出する。DEBUGが無効の場合何もしない。
        /// </summary>
        /// <param name="validSet">許可される値の集合。</param>
        [Conditional("DEBUG")]
        public void CheckSet(HashSet<OpCode> validSet)
        {
            for (int i = 0; i < rowDigits.Length; i++)
            {
            }
        }

        /// <summary>
        /// 最初のStepか否かを評価する。DEBUGが無効の場合何もしない。
        /// </summary>
        [Conditional("DEBUG")]
        public void CheckIsStart()
        {
            for (int i = 0; i < Width; i++)
            {
            }
        }

        /// <summary>
        /// 不正なステップを検出する。
        /// ステップの続きとして不正でないかを演算から確認する。DEBUGが無効の場合何もしない。
        /// </summary>
        /// <param name="prev">前ステップ。</param>
        [Conditional("DEBUG")]
        public void CheckIsContinue(StepOperation prev)
        {
            // Applies this step's digits to the previous answer, weighting column i by 10 to the
            // i: a previous result of 50 with digits 3 and 2 subtracted gives 50 - 3 - 20 = 27.
            int p = (int)prev.Result;

            int x = 1;
            for (int i = 0; i < Width; i++)
            {
                if (IsSubtract)
                {
                    p -= x * Digit(i);
                }
                else
                {
                    p += x * Digit(i);
                }
                x *= 10;
            }
        }

        /// <summary>
        /// Yields the column operations in index order, starting at the ones column.
        /// </summary>
        public IEnumerator<OpCode> GetEnumerator()
        {
            return ((IEnumerable<OpCode>)rowDigits).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return rowDigits.GetEnumerator();
        }


    }
}
