/*
 * Keeps a per-game-type history of played rounds as rows of strings and turns one type's rows back
 * into a StatResponse. Add builds one eight-column row, either from a statistics request or from a
 * multiplication request, and appends it to that type's list. It creates the dictionary and the
 * list on first use. GetStat wraps each stored row as a StatData in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;

namespace Saves
{
    [Serializable]
    public class GameTypesSaves : SaveBase
    {
        /// <summary>
        /// Each row holds eight columns: a 1-based row number, a Unix time in milliseconds, then
        /// five or six type-specific values.
        /// </summary>
        public Dictionary<GameType, List<string[]>> stat;

        public void Add([CanBeNull] StatisticsRequest statReq, [CanBeNull] MultStatisticsRequest multStatReq)
        {
            long date = (long) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            // A null statReq falls back to Multiply, so the multiplication branch below reads only
            // multStatReq.
            GameType gameType = statReq?.gameType ?? GameType.Multiply;
            if (stat == null)
                stat = new Dictionary<GameType, List<string[]>>();
            
            if (!stat.ContainsKey(gameType))
                stat.Add(gameType, new List<string[]>());
            
            var list = stat[gameType];
            string[] current;
            if (gameType != GameType.Multiply)
            {
                // The stored count is one less than the reported actions, so 5 actions are saved
                // as "4".
                int actionAmount = statReq.actions - 1;

                // The row number is the list size before adding plus one, so the third row of a
                // type gets "3".
                current = new string[]
                {
                    (list.Count + 1).ToString(),
                    date.ToString(),
                    SorobanUtility.GetMaxTopic(statReq.gameType, statReq.theme.data).ToString(),
                    statReq.speed.ToString(CultureInfo.InvariantCulture),
                    statReq.digits.ToString(),
                    actionAmount.ToString(),
                    statReq.result.ToString(),
                    statReq.calculate.ToString(),
                };
            }
            else
            {
                // Multiplication rows keep digits, factor and time in the same slots, followed by
                // fixed 1, 1 and 0.
                current = new string[]
                {
                    (list.Count + 1).ToString(),
                    date.ToString(),
                    multStatReq.digits.ToString(),
                    multStatReq.factor.ToString(),
                    multStatReq.time.ToString(CultureInfo.InvariantCulture),
                    1.ToString(),
                    1.ToString(),
                    0.ToString()
                };
            }

            list.Add(current);
        }

        /// <summary>
        /// Returns null when nothing was ever added for this type, including when the dictionary
        /// has not been created yet.
        /// </summary>
        public StatResponse GetStat(GameType gameType)
        {
            if (stat != null && stat.ContainsKey(gameType))
            {
                return new StatResponse()
                {
                    data = stat[gameType].Select(strings => new StatData()
                    {
                        fields = strings
                    }).ToArray()
                };
            }
            return null;
        }
    }
}
