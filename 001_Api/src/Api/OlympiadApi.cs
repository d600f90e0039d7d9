/*
 * Posts and reads olympiad level statistics. WriteStat formats play time with four decimals in the
 * invariant culture, so 12.5 becomes 12.5000 with a dot separator. GetStat passes the level in the
 * query string and reads the whole payload.
 */
using System.Collections.Generic;
using System.Globalization;
using Api.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Networking;
using Utils;

namespace Api
{
    public class OlympiadApi
    {
        public static void WriteStat(int levelId, int correctAnswers, float playTime, System.Action<PayloadBase> callback)
        {
            var dictionary = new Dictionary<string, string>()
            {
                {"level_id", levelId.ToString()},
                {"answer_correct", correctAnswers.ToString()},
                {"play_time", playTime.ToString("0.0000", CultureInfo.InvariantCulture)}
            };
            ApiHelper.Post("/panel/olympiad/stat", dictionary, callback);   
        }

        public static void GetStat(int levelId, System.Action<OlympicStatisticsRequest> callback)
        { 
            var method = (string.Format("/panel/olympiad/stat?level_id={0}", levelId));
            ApiHelper.Get<OlympicStatisticsRequest>(method, callback, "");
        }
    }
}
