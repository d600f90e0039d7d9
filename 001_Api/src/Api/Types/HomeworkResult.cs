/*
 * Packs one answered sequence into the form sent to the server: step strings, whether the answer
 * was right, a rounded time and a repeat flag.
 */
using System.Linq;
using UnityEngine;

namespace Api.Types
{
    public class HomeworkResult
    {
        public string[] seq;
        public bool result;
        public int time;
        public bool repeat;

        public HomeworkResult()
        {
        }

        public HomeworkResult(GameSequence sequence, int result, float time, bool repeat)
        {
            if (sequence.gameType != GameType.Mult)
                seq = sequence.operations.Select(operation => operation.operation + ";" + operation.time).ToArray();
            else
                seq = new[] {sequence.multValue};
            // True only when the given answer equals the sequence's sum or product.
            this.result = sequence.GetResult() == result;
            this.time = (int) Mathf.Round(time);
            this.repeat = repeat;
        }
    }
}
