/*
 * Runs the game through the shared harness to test homework from sign-in to the server's records,
 * for both the new and the old API. A test signs a pupil in, opens a homework row, and answers in
 * the school room or in the older game panels. It then checks the fake server state, the save and
 * the screen. Reflection helpers read private fields and reset statics of the game assembly, and
 * they read the room's current sequence so a test can type the right answer without working it
 * out. SignIn must come before OpenHomework, and OpenHomework before RoomAnswer or PlayToTheEnd.
 */
using System;
using System.Linq;
using System.Reflection;
using Api.Types;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.GameHarness;

namespace Game.Tests
{
    // Homework in the school room, new API (issue 15: J13); the homework list and old-API homework (issue 16: J14).
    public class HomeworkTests
    {
        /// <summary>
        /// Covers instance and static, public and non-public, so Get and SetStatic can reach
        /// private fields as well as public ones.
        /// </summary>
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Game types are looked up by full name in the assembly that holds Session, so the tests
        /// need no compile-time access to internal types.
        /// </summary>
        private static readonly Assembly Game = typeof(Session).Assembly;

        /// <summary>
        /// Given a Type, Get reads a static field with a null target; given any other object, it
        /// reads that object's instance field. A misspelt field name makes GetField return null,
        /// and the call then throws.
        /// </summary>
        private static object Get(object o, string field) => (o as Type ?? o.GetType()).GetField(field, All).GetValue(o is Type ? null : o);
        private static void SetStatic(string type, string field, object value) => Game.GetType(type).GetField(field, All).SetValue(null, value);
        /// <summary>
        /// Null until an object named NewRoomController exists, so waiting for it to be non-null
        /// means the school room has loaded.
        /// </summary>
        private static MonoBehaviour Room => GameObject.Find("NewRoomController")?.GetComponent<MonoBehaviour>();
        private static bool CompleteDay => (bool)Get(Game.GetType("Api.HomeworkApi"), "CompleteDay");
        private static Saves.SaveFile CurrentSave => (Saves.SaveFile)Get(Game.GetType("Saves.SaveManager"), "currentSave");
        /// <summary>
        /// The trailing space in the prefix means the path must match in full, so a longer path
        /// that starts the same way does not count. The request list is scanned under its own lock.
        /// </summary>
        private static bool Posted(string path) { lock (Requests) return Requests.Any(r => r.StartsWith("POST /" + path + " ")); }

        /// <summary>
        /// Reads the first new-API account, its first profile, and the homework entry with the
        /// given id; First throws if no entry has that id.
        /// </summary>
        private static JObject Homework(JObject data, int id) => (JObject)data["new_accounts"][0]["profiles"][0]["homework"].First(h => (int)h["id"] == id);
        /// <summary>
        /// Signs in the new-API pupil on the first of several profile rows. data, when given,
        /// replaces the server data, and keepData keeps the device's saved data.
        /// </summary>
        private static void Maria(string data = null, bool keepData = false) => SignIn("maria@school.example", "maria123", "UserToggle(Clone)#1", keepData, data);

        // A start (keepData: the same device) up to the homework; statics a new process would not have are cleared.
        private static void SignIn(string login, string password, string row = "UserToggle(Clone)", bool keepData = false, string data = null)
        {
            // Without these resets, a save or a day-complete flag left by an earlier test in the
            // same process would carry into this sign-in.
            SetStatic("Saves.SaveManager", "currentSave", null);
            SetStatic("Api.HomeworkApi", "CompleteDay", false);
            Enter(login, password, row, keepData, data);
            // Sign-in counts as done only once the homework panel is on screen.
            Assert.True(Run(() => Shown("UI/HomeworkPanel")));
        }

        // The pupil picks the homework row n of the list (0: the only one) and starts it in the school room.
        private static void OpenHomework(int n)
        {
            // Several rows of the same name get a suffix, so n = 3 gives "HomeworkItem(Clone)#3";
            // n = 0 names the row with no suffix.
            string row = "HomeworkItem(Clone)" + (n > 0 ? "#" + n : "");
            // The list is filled in after sign-in, so the test waits for the row before clicking
            // it.
            Assert.True(Run(() => Exec("show").Contains(row)));
            Exec("click " + row);
            Exec("click HomeworkSubmitButton");
            Assert.True(Run(() => Room != null));
        }

        // Waits for the room to ask for the answer, then types the right one (or one off) on the pad.
        private static void RoomAnswer(bool right = true)
        {
            Assert.True(Run(() => Shown("NewRoomController/RoomNumpad")));
            // The expected answer comes from the room's private current sequence, so every task
            // type is answered the same way.
            int result = ((GameSequence)Get(Room, "_currentSeq")).GetResult();
            // The wrong answer is always the right one plus one, e.g. 43 becomes 44.
            Exec("type DisplayInput " + (right ? result : result + 1));
            Exec("click NumSubmit");
        }

        // Answers right until the room posts the results.
        private static void PlayToTheEnd()
        {
            // The bound of 60 answers stops a room that never posts from looping forever; the loop
            // ends as soon as the results post is logged.
            for (int i = 0; i < 60 && !Posted("panel/homework/student"); i++)
            {
                // Each round waits for either the results post or the pad, because the post can
                // come while the room is between sequences.
                Assert.True(Run(() => Posted("panel/homework/student") || Shown("NewRoomController/RoomNumpad")));
                if (!Posted("panel/homework/student"))
                    RoomAnswer();
            }
            // Fails when 60 answers went by without the results being posted.
            Assert.True(Posted("panel/homework/student"));
        }

        /// <summary>
        /// Commit ids are stored as strings, so the homework id is compared as text; the filtered
        /// commits are wrapped in a JArray so they can be counted.
        /// </summary>
        private static JArray Commits(int id) => new JArray(ServerState()["commits"].Where(c => (string)c["fields"]["id"] == id.ToString()));

        [Fact]
        public void J13_J14_NewApi_ListPreviewStart_RightWrongAnotherTrySkip_TimeUp_CommitsAndResultsOnServer()
        {
            Maria();
            // The second of several rows is the homework started below with OpenHomework(1).
            Assert.True(Run(() => Exec("show").Contains("HomeworkItem(Clone)#1/Label: Text \"Abacus Simple 5\"")));
            Exec("click HomeworkItem(Clone)#1");
            string preview = Exec("show");
            Assert.Contains("NextSetHeader: Text \"Abacus\"", preview);
            Assert.Contains("Field: Text \"Topic: Simple 5\"", preview);
            Assert.Contains("Field: Text \"Time: 05:00\"", preview);

            // Clicking a row only previews it; the submit button in OpenHomework starts it.
            OpenHomework(1);
            RoomAnswer();
            // The multiply help button stays hidden for this abacus homework.
            Assert.False(Shown("NewRoomController/MultiplyHelpButton"));
            RoomAnswer(false);
            Assert.True(Run(() => Shown("NewRoomController/AnotherTryPanel")));
            // The sequence in play is kept so the test can check below that another try replays
            // the same object, not a new sequence.
            object tried = Get(Room, "_currentSeq");
            Exec("click AnotherTryButton");
            RoomAnswer();
            Assert.Same(tried, Get(Room, "_currentSeq"));
            RoomAnswer(false);
            Assert.True(Run(() => Shown("NewRoomController/AnotherTryPanel")));
            // A second wrong answer is skipped instead of retried, which is what leaves one commit
            // with success false.
            Exec("click SkipButton");
            PlayToTheEnd();

            // Time up: the results reach the server, the day goes on (1002 has the same date), the list is back without 1001.
            Assert.True(Run(() => Exec("show").Contains("HomeworkItem(Clone)#1/Label: Text \"Multiplication Multiplication 7\"")));
            JObject state = ServerState();
            Assert.True((bool)state["progress"]["homework 1001"]["done"]);
            JArray commits = Commits(1001);
            JArray results = (JArray)state["homework_results"].Single()["results"];
            Assert.Equal(commits.Count, results.Count);
            Assert.Equal(1, commits.Count(c => (string)c["fields"]["success"] == "false")); // the skipped one; the first wrong waits for its try
            Assert.All(commits, c => Assert.Equal("S5", (string)c["fields"]["topic"]));
            // The first three results: the first right answer, the retried answer, and the skipped
            // one.
            Assert.Equal(new[] { true, true, false }, results.Take(3).Select(r => (bool)r["result"]));
            Assert.True((bool)results[1]["repeat"] && !(bool)results[2]["repeat"]); // the other try's answer is marked
            Assert.False(CompleteDay);
        }

        [Fact]
        public void WriteResult_HomeworkNoLongerListed_AnswersWithNothing()
        {
            Maria();
            // A homework id that the list does not hold, so WriteResult has nothing to write to.
            SetStatic("Api.HomeworkApi", "currentHomework", new Api.Types.Homework { id = 999 });
            bool answered = false;
            // Called through reflection with an empty result list. The callback records whether it
            // got null, and no results post must follow.
            Game.GetType("Api.HomeworkApi").GetMethod("WriteResult").Invoke(null,
                new object[] { new System.Collections.Generic.List<HomeworkResult>(), (Action<PayloadBase>)(result => answered = result == null) });
            Assert.True(Run(() => answered));
            Assert.False(Posted("panel/homework/student"));
        }

        [Fact]
        public void J13_Resume_BackupAfterRestartGoesOn()
        {
            Maria();
            OpenHomework(1);
            RoomAnswer();
            // Two right answers, so the save holds two commits and a running timer before the
            // restart.
            RoomAnswer();
            Assert.True(Run(() => Commits(1001).Count == 2));
            float timer = CurrentSave.last_homework_timer;
            Assert.True(timer > 20); // the time the sequences took and the bonus of two right answers

            // A second sign-in that keeps the device data stands in for a restart on the same
            // device.
            Maria(keepData: true);
            OpenHomework(1);
            Assert.True(Run(() => ((System.Collections.IList)Get(Room, "homeworkResults")).Count == 2));
            // The timer restored in the room must equal the saved one exactly, not restart from
            // the homework's playtime.
            Assert.Equal(timer, (float)Get(Room, "_allTimer"));
            PlayToTheEnd();
            // The final results must include the two answers given before the restart, so their
            // count equals all commits for this homework.
            Assert.Equal(Commits(1001).Count, ServerState()["homework_results"].Single()["results"].Count());
        }

        [Fact]
        public void J13_ExitBeforeFirstSequence_BacksUpNothing_BackToHomework_TimerInHours()
        {
            // The probe pupil's homework has a topic the server refuses: its first sequence never comes.
            SignIn("probe@school.example", "probe123", data: ServerData(d => d["new_accounts"][2]["profiles"][0]["homework"][0]["playtime"] = 13 * 3600 + 5));
            OpenHomework(0);
            // The error-save request shows the room gave up waiting for the first sequence, which
            // is why the current sequence is still null.
            Assert.True(Run(() => Asked("panel/error/save")));
            Assert.Null(Get(Room, "_currentSeq"));
            Exec("click RoomExitButton");
            Assert.True(Run(() => Shown("UI/HomeworkPanel") && Shown("GameSelection") && Room == null));
            Assert.False(Posted("panel/homework/commit-seq"));
            // The save holds no results, so the room backed up nothing before the exit.
            Assert.Empty(CurrentSave.last_homework_result);

            OpenHomework(0); // from the start again, the remaining time in hours (24-hour clock)
            // 47105 s is 13 h, 0 min, 5 s, shown as "13:00:05".
            Assert.True(Run(() => Text("UI/TimerPanel/TimerLabel") == "13:00:05"));
        }

        [Fact]
        public void J13_LastOfTheDay_DayComplete_StatisticsShown()
        {
            // A 20-second playtime for homework 1003 keeps the play to the end of the day short.
            Maria(ServerData(d => Homework(d, 1003)["playtime"] = 20));
            OpenHomework(3); // Flash on one line with the abacus sign; the next by order (1001) has another date
            Assert.True(Shown("RoomAbacus/EabacusMode"));
            PlayToTheEnd();
            // The statistics header is today's date in yyyy-MM-dd form.
            Assert.True(Run(() => Text("UI/NewStatPanel/NewStatHeader") == DateTime.Today.ToString("yyyy-MM-dd")));
            string day = Text("UI/NewStatPanel/DisplayData/Summary");
            // The summary must be a plus count of at least one, with no leading zero, and a minus
            // count of zero.
            Assert.Matches(@"^\+[1-9]\d* / -0$", day); // the day's homework results
            Assert.True(CompleteDay);
            Assert.True(Shown("NewRoomController")); // the statistics open over the room

            // Closing the statistics and leaving the room must lead to the same day summary
            // through the statistics button.
            Exec("click NewStatCloseButton");
            Exec("click RoomExitButton");
            Assert.True(Run(() => Shown("StatButton")));
            Exec("click StatButton");
            Assert.True(Run(() => Shown("DateItem(Clone)")));
            Exec("click StatForDayButton");
            Assert.Equal(day, Text("UI/NewStatPanel/DisplayData/Summary"));
        }

        [Fact]
        public void J13_Multiplication_TaskOnAbacus_HelpButtonPlays()
        {
            // A 25-second playtime for the multiplication homework 1002.
            Maria(ServerData(d => Homework(d, 1002)["playtime"] = 25));
            OpenHomework(2);
            Assert.True(Run(() => Shown("NewRoomController/RoomNumpad")));
            var seq = (GameSequence)Get(Room, "_currentSeq");
            // The abacus display shows the multiplier before the first answer.
            Assert.Equal("x 7", Text("RoomAbacus/AbacusDisplay"));
            // The abacus must settle on the sequence's multiplied number, so the test waits for it
            // instead of reading it at once.
            Assert.True(Run(() => ((AbacusController)Get(Room, "abacus")).currentNumber == seq.GetMultNumber()));
            AudioSource audio = Singleton<AudioController>.I.ASource;
            // The audio source must be quiet first, so the check after the click shows that the
            // help button started the sound.
            Assert.True(Run(() => !audio.isPlaying));
            Exec("click MultiplyHelpButton");
            Assert.True(audio.isPlaying);
            RoomAnswer();
            PlayToTheEnd();
            JArray commits = Commits(1002);
            // The first commit's operation field holds the sequence's multiplication value as
            // Json.NET serialises it.
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(seq.multValue), (string)commits[0]["fields"]["operation"]);
            Assert.All(commits, c => Assert.Equal("true", (string)c["fields"]["success"]));
        }

        private static UISorobanGamePanel SeqPanel => Singleton<UIPrimeController>.I.sorobanGamePanel;
        private static UISorobanMultiplyPanel MultPanel => Singleton<UIPrimeController>.I.sorobanMultiplyPanel;

        // The homework game panel that asks for the answer now, or null.
        private static string Asking() => new[] { "SorobanGamePanel", "SorobanMultiplyPanel" }.FirstOrDefault(p =>
            Shown("UI/NumpadPanel") && GameObject.Find("UI/" + p + "/AnswerInput")?.GetComponent<TMP_InputField>().interactable == true);

        // Waits for the homework game to ask for the answer and types the right one (or one off) on the pad.
        private static void GameAnswer(bool right = true)
        {
            Assert.True(Run(() => Asking() != null));
            // The "as" cast gives null when the multiply panel holds no task of that type; task is
            // only read on the multiply branch below.
            var task = Get(MultPanel, "currentResponse") as SequenceMultiplyResponse;
            // The sequence panel expects the sum of its numbers. The multiply panel expects abacus
            // times factor, e.g. 5 × 7 = 35.
            int result = Asking() == "SorobanGamePanel" ? SeqPanel.GetSeq().Sum() : task.abacus * task.factor;
            Exec("type " + Asking() + "/AnswerInput " + (right ? result : result + 1));
            Exec("click NumSubmit");
        }

        [Fact]
        public void J14_OldApi_ManualHomework_PartsPreviewedPlayedReportedWithTaskId()
        {
            SignIn("anna", "anna123");
            Assert.True(Run(() => Text("UI/HomeworkPanel/NextSetPanel/NextSetHeader") == "Abacus"));
            Assert.Contains("Field: Text \"Tasks: 3\"", Exec("show"));
            // The old-API manual homework fills no level row, so the level text stays empty.
            Assert.Equal("", Singleton<UIPrimeController>.I.homeworkPanel.GetComponentInChildren<UINextSetPanel>(true).gameLevel.text); // no level row
            Exec("click HomeworkSubmitButton");
            GameAnswer();
            // A wrong answer shows the same task again, so three tasks take four answers.
            GameAnswer(false); // shown again, not counted
            GameAnswer();
            Assert.True(Run(() => Asking() != null));
            // After the three answers given so far, only two tasks are right, so the server must
            // not yet mark the homework done.
            Assert.False((bool)ServerState()["progress"]["manual homework mh-1"]["done"]); // two of three right
            GameAnswer();
            Assert.True(Run(() => Text("UI/HomeworkPanel/NextSetPanel/NextSetHeader") == "Multiplication"));
            Assert.Contains("Field: Text \"Topic: Multiplier 5\"", Exec("show"));
            Exec("click HomeworkSubmitButton");
            GameAnswer();
            GameAnswer();
            // An empty header means no homework is left to offer.
            Assert.True(Run(() => Shown("UI/HomeworkPanel") && Text("UI/HomeworkPanel/NextSetPanel/NextSetHeader") == ""));

            JObject state = ServerState();
            // Every answer is reported with its task id, the wrong one included: four reports for
            // mh-1 and two for mh-2.
            Assert.Equal(new[] { "mh-1", "mh-1", "mh-1", "mh-1", "mh-2", "mh-2" }, state["results"].Select(r => (string)r["fields"]["task_id"]));
            Assert.True((bool)state["progress"]["manual homework mh-1"]["done"] && (bool)state["progress"]["manual homework mh-2"]["done"]);
            Assert.False(Singleton<Session>.I.IsHomeworkSet);
        }

        [Fact]
        public void J14_OldApi_AutoHomework_MapSetsAgainstTimer_PartsReported_Finished()
        {
            SignIn("bogdan", "bogdan123", data: ServerData(d => d["old_accounts"][1]["users"][0]["auto_homework"]["time_remainder"] = 115));
            Assert.True(Run(() => Text("UI/HomeworkPanel/CyclesText") == "3/10"));
            // 115 s of a 600-second cycle fills 1.92 of ten parts, shown as two parts.
            Assert.Equal(2, Enumerable.Range(0, 10).Count(i => Shown("UI/HomeworkPanel/TimerParts/Part" + i))); // 115 of 600 s
            Assert.True(Run(() => Text("UI/HomeworkPanel/NextSetPanel/NextSetHeader") == "Flash plus")); // set-1, brief 1: used 485 s
            Exec("click HomeworkSubmitButton");
            // The game timer starts from the remaining 115 s, shown as 01:55.
            Assert.True(Run(() => Text("UI/TimerPanel/TimerLabel") == "01:55"));
            GameAnswer();
            GameAnswer(false);
            // At most 30 answers are given until the cycle count moves from 3/10 to 4/10.
            for (int i = 0; i < 30 && Text("UI/HomeworkPanel/CyclesText") != "4/10"; i++)
                if (Run(() => Asking() != null || Text("UI/HomeworkPanel/CyclesText") == "4/10") && Asking() != null)
                    GameAnswer();
            Assert.Equal("4/10", Text("UI/HomeworkPanel/CyclesText"));
            Assert.Equal(10, Enumerable.Range(0, 10).Count(i => Shown("UI/HomeworkPanel/TimerParts/Part" + i))); // a new cycle

            var stats = ServerState()["results"].Select(r => r["fields"]).ToList();
            // The first two reports, taken before the set changed, belong to set-1 brief 1.
            Assert.All(stats.Take(2), f => Assert.Equal(("set-1", "1"), ((string)f["set_id"], (string)f["brief_index"]))); // used 485 s
            Assert.Equal("set-2", (string)stats.Last()["set_id"]);
            Assert.Equal("1", (string)stats.Last()["end_point"]);
            int[] timers = stats.Select(f => (int)f["brief_timer"]).ToArray();
            // The first report is at most 105 s. The two reports around the wrong answer differ by
            // less than 10 s, and the next two by at least 10 s.
            Assert.True(timers[0] <= 105 && timers[0] - timers[1] < 10 && timers[1] - timers[2] >= 10); // right answers give 10 s
            Assert.Contains(stats, f => (string)f["factor"] != null); // the multiplication set
        }
    }
}
