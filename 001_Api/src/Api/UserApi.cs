/*
 * Static wrappers that each request one server endpoint through ApiHelper.Get. Each passes the
 * endpoint path, the caller's callback and a key string, and ApiHelper deserializes the response
 * into the typed result.
 */
using System;
using System.Collections.Generic;
using Api.Types;
namespace Api
{
    static class UserApi
    {
        public static void GetStat(Action<List<Statistic>> callback)
        {
            ApiHelper.Get<List<Statistic>>("panel/user/stat", callback, "statistic");
        }
        
        public static void GetSimulatorStat(Action<List<Statistic>> callback)
        {
            ApiHelper.Get<List<Statistic>>("panel/user/stat/simulator", callback, "statistic");
        }

        public static void GetCards(Action<List<CardResponse>> callback)
        {
            ApiHelper.Get<List<CardResponse>>("panel/user/arcard", callback, "cardResponse");
        }
        
        public static void GetMessage(Action<string> callback)
        {
            ApiHelper.Get<string>("panel/groups/getmessage", callback, "message");
        }
        
        public static void GetLastTopic(Action<AccessStatus> callback)
        {
            // Unlike the other calls, the key string is empty.
            ApiHelper.Get<AccessStatus>("panel/students/last-topic", callback, "");
        }
    }
}
