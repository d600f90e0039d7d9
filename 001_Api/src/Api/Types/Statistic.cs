/*
 * One statistics record, from the server or built from a local StatItem, which marks it as
 * simulator data. GetAverageTime reads the time differently for each game type.
 */
using System;
using System.Linq;

namespace Api.Types
{
    public class Statistic : HomeworkBase
    {
        public bool result;
        public int time;
        public string[] seq;

        public bool isSimulator;
        public int correctAnswers;
        public int incorrectAnswers;

        public Statistic()
        {
        }
        
        public Statistic(StatItem statItem)
        {
            game_type = statItem.gameType.ToString();
            result = statItem.isCorrect;
            // Round-trip style text with seven fraction digits and the zone, readable by
            // HomeworkBase.GetDate.
            date = statItem.dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK");
            // The cast truncates the fractional part of speed.
            time = (int)statItem.speed;
            correctAnswers = statItem.correctAnswers;
            incorrectAnswers = statItem.incorrectAnswers;
            isSimulator = true;
        }

        public float GetAverageTime()
        {
            var totalTime = 0;
            // GuessNumber returns the stored time as it is.
            if (HomeworkType == GameType.GuessNumber)
                return time;

            if (HomeworkType != GameType.Mult)
            {
                foreach (var s in seq)
                {
                    // Averages the numbers after the last ';'. "+5;800" and "-3;1200" give 1000,
                    // and an empty seq gives 0/0, which is NaN.
                    totalTime += int.Parse(s.Split(';').Last());
                }

                return ((float) totalTime)/seq.Length;
            }

            // Mult scales the stored time by 1000.
            return time*1000;
        }
    }
}
