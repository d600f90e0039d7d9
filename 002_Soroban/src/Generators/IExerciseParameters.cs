namespace Soroban.Generators
{
    /// <summary>計算問題の生成を指令するためのパラメータを表現するインターフェース。</summary>
    public interface IExerciseParameters
    {
        /// <summary>出題する問題の長さを返す。</summary>
        /// <returns>出題する式の計算過程の長さ。桁数ではない。</returns>
        int GetLength();

        /// <summary>出題する問題の算盤に広げる列数を返す。</summary>
        /// <returns>算盤の列数。</returns>
        int GetWidth();

        /// <summary>左右対称問題を生成するモードか否かを返す。</summary>
        /// <returns>対称問題モードなら真、通常問題モードなら偽を返す。</returns>
        bool IsSymmetryMode();

        /// <summary>拡張桁の最大値を返す。</summary>
        /// <returns>拡張桁の最大値。</returns>
        int GetMaximumExtensionDigit();

        /// <summary>左右の桁の操作の誤差を表現する点数を返す。</summary>
        /// <param name="row">桁に対応する添え字。</param>
        /// <param name="step">対象を計算する順番。</param>
        /// <returns>誤差を表現する点数。</returns>
        int GetMirrorFine(int row, int step);

        /// <summary>左右対称問題で好まない左右の桁の練習方法を分類する点数を返す。</summary>
        /// <param name="step">該当計算の回数。</param>
        /// <returns>誤差を表現する点数。0が標準的な点数。</returns>
        int GetSymmetryFine(int step);

        /// <param name="row">各ステップの１つの桁に対応する添え字。</param>
        /// <param name="step">対象を計算する順番。</param>
        /// <returns>現時点で選択できる問題。</returns>
        OpCodeQuality[] GetOpCodes(int row, int step);

        /// <param name="step">ステップ番号。</param>
        /// <param name="operation">反映されたステップ。</param>
        void RegisterStep(int step, StepOperation operation);
    }
}
