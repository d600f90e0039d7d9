/*
 * Wraps the homework endpoints and keeps homework state shared across the client. Get fetches the
 * student's homework list with raw JSON attached to each item; WriteResult uses it to check that
 * currentHomework is still listed before posting results. The commit methods post each played
 * sequence: homework commits start from the homework's own JSON fields and simulator commits from
 * an explicit field set, then both set operations, task_type (1 for homework, 2 for simulator) and
 * success. ApiHelper.SendRequest sets noTutorial and CompletedAllHomework from server error
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Api.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Saves;
using UnityEngine.Networking;
using Utils;

namespace Api
{
    class HomeworkApi
    {
        /// <summary>
        /// The homework the player is on; WriteResult and the homework commit methods read it, so
        /// it must be set before they run.
        /// </summary>
        public static Homework currentHomework = default;

        public static bool noTutorial = default;

        public static bool CompletedAllHomework = default;

        /// <summary>
        /// Set by WriteResult when the submitted homework was the last one of its day.
        /// </summary>
        public static bool CompleteDay = default;

        public static int AllHomeworkPlaytime = default;
        private const string HomeworkPath = "panel/homework/student";

        /// <summary>
        /// Reads the whole payload, through the empty path, as a HomeworkList, then InitJson gives
        /// each item its raw JSON; a failed request gives null.
        /// </summary>
        public static void Get(Action<List<Homework>> callback)
        {
            var path = HomeworkPath;
            Action<HomeworkList> jsonCallback = result =>
            {
                result?.InitJson();
                callback?.Invoke(result?.results);
            };

            ApiHelper.GetAndJson<HomeworkList>(path, jsonCallback, "");
        }

        /// <summary>
        /// Reads the whole payload as CycleInfo.
        /// </summary>
        public static void GetCycleInfo(Action<CycleInfo> callback)
        {
            var path = "panel/student/cycleinfo";
            ApiHelper.Get<CycleInfo>(path, callback, "");
        }

        public static void GetSequence(Homework homework, Action<GameSequence> callback)
        {
            var dictionary = homework.GetJsonDictionary();
            // symmetry is added from the symmetric flag, for example "false", only when the
            // homework's JSON lacks it.
            if (!dictionary.ContainsKey("symmetry")) dictionary["symmetry"] = homework.symmetric.ToBoolString();
            ApiHelper.Post<GameSequence>("panel/homework/getSequance", dictionary, callback);
        }

        public static void GetMultSequence(Homework homework, Action<string> callback)
        {
            var dictionary = homework.GetJsonDictionary();
            // Shares the sequence endpoint; allowed_multipliers is filled in only when missing,
            // and the results field comes back as raw text.
            if (!dictionary.ContainsKey("allowed_multipliers")) dictionary["allowed_multipliers"] = homework.GetAllowedMultipliers();
            ApiHelper.Post<string>("panel/homework/getSequance", dictionary, callback);
        }
        
        public static void CommitHomeworkGameSeq(GameSequence sequence, bool success)
        {
            // Mult games send a serialized multiplication value; other games send their operation
            // list.
            if (sequence.gameType == GameType.Mult)
                CommitHomeworkMultSeq(sequence, success: success);
            else    
                CommitHomeworkSeq(sequence, success: success);
        }

        public static void CommitSimulatorSeq(StatisticsRequest request)
        {
            // Temporary homework built from the simulator settings; AccessStatus.OldTopicToNew
            // maps the old game type and theme to a topic.
            Homework homework = new Homework
            {
                game_topic = AccessStatus.OldTopicToNew(request.gameType, request.theme),
                width = request.digits,
                inline = request.oneString
            };
            homework.SetOldGameType(request.gameType);
            
            // The speed is multiplied by 1000 and truncated, so 1.25 becomes 1250.
            GameSequence seq = new GameSequence(request.seq, (int)(request.speed * 1000));

            // A result of 1 counts as success, and simulator true sends task_type 2.
            CommitSeq(
                homework, 
                seq, 
                request.result == 1,
                true
            );
        }
        
        public static void CommitSimulatorMultSeq(MultStatisticsRequest request)
        {
            Homework homework = new Homework
            {
                game_type = "Mult",
                game_topic = $"M{request.factor}"
            };
            
            GameSequence seq = new GameSequence($"{request.abacus} x {request.factor}");

            CommitMultSeq(
                homework, 
                seq, 
                true,
                true
            );
        }

        /// <summary>
        /// Sends results only if the current homework is still in the server list, so each
        /// submission first makes an extra fetch; otherwise the callback gets null.
        /// </summary>
        public static void WriteResult(List<HomeworkResult> homeworkResults, Action<PayloadBase> callback)
        {
            Get(list =>
            {
                // Results are sent only when the fresh list still contains currentHomework;
                // otherwise the callback gets null.
                if (list != null && list.Any(homework => homework.id == currentHomework.id))
                {
                    var serializeObject = JsonConvert.SerializeObject(homeworkResults);
                    var method = HomeworkPath;
                    var dictionary = new Dictionary<string, string>();
                    dictionary.Add("homework_id", currentHomework.id.ToString());
                    dictionary.Add("results", serializeObject);
                    // The key also travels in the form, besides the authorization header.
                    dictionary.Add("transactionKey", ApiHelper.transactionKey);
                    
                    ApiHelper.Post<PayloadBase>(method, dictionary, callback);

                    // The remaining homework, sorted by its order field; the first of these is the
                    // next one.
                    Homework[] nextHomeworkList = (from homework in list where homework.id != currentHomework.id orderby homework.order select homework).ToArray();
                    // The day counts as done when nothing remains or the next item's date string
                    // differs from the current one's; this is decided as soon as the post starts,
                    // not after its reply.
                    if (nextHomeworkList.Any() == false || nextHomeworkList.FirstOrDefault()?.GetDateString() != currentHomework.GetDateString())
                    {
                        CompleteDay = true;
                    }
                }
                else
                {
                    callback?.Invoke(null);
                }
            });
        }

        public static void BackupResults()
        {
        }

        /// <summary>
        /// Stores the homework id, elapsed timer and results in the current save and writes the
        /// save right away.
        /// </summary>
        public static void BackupCurrentHomework(int id, float timer, List<HomeworkResult> results)
        {
            SaveFile save = SaveManager.currentSave;
            save.last_homework_id = id;
            save.last_homework_timer = timer;
            save.last_homework_result = results;
            save.Save();
        }

        static void CommitHomeworkSeq(GameSequence sequence, bool success, bool simulator = false)
        {
            CommitSeq(currentHomework, sequence, success, simulator);
        }

        static void CommitHomeworkMultSeq(GameSequence sequence, bool success, bool simulator = false)
        {
            CommitMultSeq(currentHomework, sequence, success, simulator);
        }
        /// <summary>
        /// Simulator commits list every field explicitly, while homework commits reuse the
        /// homework's JSON dictionary. topic is filled only if missing, but operations, task_type
        /// and success are always overwritten, and the post has no callback.
        /// </summary>
        static void CommitSeq(Homework homework, GameSequence sequence, bool success, bool simulator = false)
        {
            var operations = new CommitOperations(sequence.operations).GetJson();
            Dictionary<string, string> dictionary;
            if (simulator)
            {
                dictionary = new Dictionary<string, string>
                {
                    {"game_type", homework.HomeworkType.ToString()},
                    {"width", homework.width.ToString()},
                    {"topic", homework.game_topic},
                    {"operations", operations},
                    {"eabacus", homework.eabacus.ToBoolString()},
                    {"inline", homework.inline.ToBoolString()},
                    {"symmetric", homework.symmetric.ToBoolString()},
                    {"rounding", homework.rounding.ToBoolString()},
                    {"base", homework.@base.ToString()},
                    {"task_type", (simulator ? 2 : 1).ToString()},
                    {"success", success.ToBoolString()}
                };
            }
            else
            {
                dictionary = homework.GetJsonDictionary();
            }
            if (!dictionary.ContainsKey("topic")) dictionary["topic"] = homework.game_topic;
            dictionary["operations"] = operations;
            dictionary["task_type"] = (simulator ? 2 : 1).ToString();
            dictionary["success"] = success.ToBoolString();
            
            ApiHelper.Post<string>("panel/homework/commit-seq", dictionary, null);
        }

        static void CommitMultSeq(Homework homework, GameSequence sequence, bool success, bool simulator = false)
        {
            // The multiplication value is sent as JSON text under operation, singular, unlike the
            // operations list that CommitSeq sends.
            var value = JsonConvert.SerializeObject(sequence.multValue);
            Dictionary<string, string> dictionary;
            if (simulator)
            {
                dictionary = new Dictionary<string, string>
                {
                    {"game_type", homework.HomeworkType.ToString()},
                    {"operation", value},
                    {"eabacus", homework.eabacus.ToBoolString()},
                    {"inline", homework.inline.ToBoolString()},
                    {"symmetric", homework.symmetric.ToBoolString()},
                    {"rounding", homework.rounding.ToBoolString()},
                    {"base", homework.@base.ToString()},
                    {"task_type", (simulator ? 2 : 1).ToString()},
                    {"success", success.ToBoolString()}
                };
            }
            else
            {
                dictionary = homework.GetJsonDictionary();
            }
            dictionary["operation"] = value;
            dictionary["task_type"] = (simulator ? 2 : 1).ToString();
            dictionary["success"] = success.ToBoolString();
            
            ApiHelper.Post<string>("panel/homework/commit-seq", dictionary, null);
        }
    }

    /// <summary>
    /// Whole-payload reply of the cycleinfo request, holding three day counts.
    /// </summary>
    public class CycleInfo
    {
        public int days_performed;
        public int days_done;
        public int days_all;
    }
}
