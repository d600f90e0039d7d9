/*
 * Sets up sample homework in HomeworkApi.currentHomework so the homework commit and sequence paths
 * can run without loading a list from the server. InitTest fills in the sample and then builds its
 * _json by serializing the homework back into a JObject, the same kind of raw data that
 * HomeworkList.InitJson attaches to server homework. InitMultTestData holds a multiplication
 * sample, and GetTestSeq returns a fixed three-operation sequence chosen by the current homework's
 * inline flag.
 */
using System;
using System.Globalization;
using Api.Types;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Saves;
using UnityEngine.Networking;
using Utils;

namespace Api
{
    static class HomeworkApiTest
    {
        /// <summary>
        /// UsedImplicitly tells JetBrains tooling that this method is called without a direct code
        /// reference.
        /// </summary>
        [UsedImplicitly]
        public static void InitTest()
        {
            InitTestData();
            // Must run after InitTestData, which replaces currentHomework.
            HomeworkApi.currentHomework._json = JObject.Parse(JsonConvert.SerializeObject(HomeworkApi.currentHomework));
        }

        static void InitTestData()
        {
            HomeworkApi.currentHomework = new Homework
            {
                user_id = 2976,
                game_type = "Ded",
                width = 1,
                symmetric = false,
                inline = false,
                eabacus = false,
                rounding = false,
                @base = 0,
                game_topic = "S3",
                playtime = 240,
                start_number = 30,
                date = DateTime.Today.ToString(DateTimeFormatInfo.InvariantInfo)
            };
        }
        
        static void InitMultTestData()
        {
            HomeworkApi.currentHomework = new Homework
            {
                id = 35984225,
                created = "2021-12-08T14:12:42.47684Z",
                updated = "2021-12-08T14:12:42.47684Z",
                user_id = 7195201,
                date = "2021-12-11T00:00:00Z",
                game_type = "Mult",
                game_topic = "M11",
                width = 3,
                inline = false,
                eabacus = false,
                symmetric = false,
                rounding = false,
                @base = 0,
                order = 2,
                playtime = 90,
                min_time = 0,
                max_time = 0,
                start_time = 0,
                start_number = 0
            };
        }

        internal static GameSequence GetTestSeq()
        {
            // Inline homework gets a different fixed operation set than non-inline homework.
            if (HomeworkApi.currentHomework.inline == false)
            {
                var sequence = new GameSequence();
                sequence.operations = new[]
                {
                    new Operation(1, 2000), 
                    new Operation(-1, 2000), 
                    new Operation(1, 2000)
                };
                return sequence;
            }
            else
            {
                var sequence = new GameSequence();
                sequence.operations = new[]
                {
                    new Operation(1, 4000), 
                    new Operation(1, 4000), 
                    new Operation(1, 4000)
                };
                return sequence;
            }
        }
    }
}
