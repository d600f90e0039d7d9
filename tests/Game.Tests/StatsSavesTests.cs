/*
 * Drives the statistics screen, guess-number scoring and local save handling end to end through
 * the game harness. Each test starts the game as a guest or signed-in user, produces results
 * through Session requests or simulated clicks, and then checks shown UI text, the network paths
 * asked, files under DataPath or the SQLite database. Private helpers reach the internal save
 * manager by reflection, reading and replacing its static currentSave and calling InitSaveFile.
 * Guest and SignIn clear currentSave before entering, so a restart with keepData behaves like a
 * fresh process on the same stored data.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;
using Saves;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;
using static Game.Tests.GameHarness;

namespace Game.Tests
{
    // Statistics screen and guess-number scores (issue 14: J11, J12); local saves, encrypted settings, counters (issue 22: J22).
    public class StatsSavesTests
    {
        /// <summary>
        /// Year-month-day text, the form the date labels on the statistics screens are compared
        /// against.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
        /// <summary>
        /// Looked up by name in the assembly that holds Session; GetType returns null if the name
        /// does not resolve, and every reflective helper below would then throw.
        /// </summary>
        private static readonly Type SaveManagerType = typeof(Session).Assembly.GetType("Saves.SaveManager");
        /// <summary>
        /// Public and non-public static members together, so BackupCurrentHomework and TestSaves
        /// are reached whatever their visibility.
        /// </summary>
        private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Path of the cloned day row in the weekly list; tests here only write results for today,
        /// so at most one row is expected.
        /// </summary>
        private const string Row = "UI/StatPanel/UserView/Content/DateItem(Clone)";
        /// <summary>
        /// The same password the game uses, so hand-written files can be encrypted and game files
        /// decrypted in the tests.
        /// </summary>
        private static string Pass => new string(SecurePlayerPrefs.GetPass());
        /// <summary>
        /// Returns null instead of throwing when decryption fails, so the assertion that reads the
        /// result is what fails.
        /// </summary>
        private static string Decrypt(string file) => new DESEncryption().TryDecrypt(File.ReadAllText(Path.Combine(DataPath, file)), Pass, out var s) ? s : null;
        /// <summary>
        /// Tests rely on the first call after a fresh start returning true and an immediate second
        /// call returning false.
        /// </summary>
        private static bool InitSaveFile() => (bool)SaveManagerType.GetMethod("InitSaveFile").Invoke(null, null);
        private static SaveFile CurrentSave
        {
            // The save manager keeps the loaded save in a static field; assigning null makes the
            // next InitSaveFile behave as on a new process.
            get => (SaveFile)SaveManagerType.GetField("currentSave").GetValue(null);
            set => SaveManagerType.GetField("currentSave").SetValue(null, value);
        }

        /// <summary>
        /// Records only that Notify ran, ignoring success and action; it exists because
        /// RequestWriteAutoHWResult takes an ICallback.
        /// </summary>
        private sealed class Done : ICallback
        {
            public bool done;
            public void Notify(bool success, ConfirmAnswerCallbacks.CallbackAction action) => done = true;
        }

        // A new start of the game (keepData: the same device) as a guest or signed in; statics a new process would not
        // have are cleared.
        private static void Guest(bool keepData = false)
        {
            // Static state outlives a harness restart, so it is cleared before entering, or the
            // previous user's save would still be loaded.
            CurrentSave = null;
            Enter(keepData: keepData);
        }

        private static void SignIn(string login, string password, bool keepData = false)
        {
            CurrentSave = null;
            Enter(login, password, keepData: keepData);
        }

        // One result as a game writes it (the sequence asked, then the answer): two actions count as one answer.
        private static void Write(GameType type, int[] themes, bool right)
        {
            // The flag is captured by both callbacks and reset between them, so the second wait
            // only ends when the result write itself completes.
            bool done = false;
            Singleton<Session>.I.RequestSorobanSequence(themes, type, 2, Capacity.One, "", "", false, s => done = true);
            Assert.True(Run(() => done));
            done = false;
            // Passing 5 rather than 3 is what makes the answer count as right; in the first test
            // three calls with right true, false, true give a summary of +2 / -1.
            Singleton<Session>.I.RequestWriteResult(ok => done = true, themes, type, 1.5f, 2, 1, 5, right ? 5 : 3, false, "", "", 2);
            Assert.True(Run(() => done));
        }

        private static void OpenStats(Func<bool> loaded = null)
        {
            // By default waits for a day row; callers that expect no rows pass their own
            // condition, or the wait would fail.
            Exec("click StatButton");
            Assert.True(Run(loaded ?? (() => Shown("DateItem(Clone)"))));
        }

        /// <summary>
        /// Fill amounts of the slices whose names start with RGBA, in hierarchy order, so the
        /// expected array follows that order.
        /// </summary>
        private static float[] Pie() => GameObject.Find("UI/StatPanel/PieChart").GetComponentsInChildren<Image>()
            .Where(i => i.gameObject.name.StartsWith("RGBA")).Select(i => i.fillAmount).ToArray();

        [Fact]
        public void J11_OldApiPupil_WeekByDayAndGame_DayDetail_PieChart()
        {
            SignIn("anna", "anna123");
            Write(GameType.PlusMinus, new[] { 3 }, true);
            Write(GameType.PlusMinus, new[] { 3 }, false);
            Write(GameType.Plus, new[] { 2 }, true);

            OpenStats();
            // A login on the old API has both old statistic paths requested when the screen opens.
            Assert.True(Asked("api/getStatNew") && Asked("api/getMultStat"));
            Assert.Equal(Today, Text(Row + "/Date"));
            // The two PlusMinus writes are listed under Abacus and the Plus write under Flash
            // plus, each by its count of answers.
            Assert.Equal("Abacus: 0 / 0 / 2\nFlash plus: 0 / 0 / 1", Text(Row + "/Results"));

            Exec("click DateItem(Clone)");
            Assert.Equal(Today, Text("UI/NewStatPanel/NewStatHeader"));
            Assert.Equal("+2 / -1", Text("UI/NewStatPanel/DisplayData/Summary"));
            Assert.Equal(3, GameObject.Find("UI/NewStatPanel/DisplayData/Content").transform.childCount);

            Exec("click PieChartButton");
            // The pie chart replaces the user view rather than overlaying it.
            Assert.False(Shown("UI/StatPanel/UserView"));
            // Three answers: two from PlusMinus and one from Plus, giving slices of 2/3 and 1/3.
            Assert.Equal(new[] { 2f / 3, 1f / 3 }, Pie());

            Exec("click NewStatCloseButton");
            Exec("click StatForDayButton"); // today, not the day last clicked
            Assert.Equal("+2 / -1", Text("UI/NewStatPanel/DisplayData/Summary"));
            Assert.Equal(3, GameObject.Find("UI/NewStatPanel/DisplayData/Content").transform.childCount);
        }

        [Fact]
        public void J12_GuessNumber_RoundPlayedByClicks_StoredInDatabase_ListedInStatistics()
        {
            Guest();
            foreach (string name in new[] { "StandardGamesButton", "GuessNumber", "ThemesGear", "Theme3", "SubmitThemesButton", "Capacity1", "StartButton" })
            {
                Exec("click " + name);
                Engine.RunFor(0.5f); // a touch in the room is taken on the next frame
            }
            for (int i = 0; i < 5; i++) // digits 0 and 3, two wide; the last answer is wrong
            {
                Assert.True(Run(() => GameObject.Find("UI/GuessNumberPanel/AnswerInput")?.GetComponent<TMP_InputField>().interactable == true));
                int shown = Singleton<DisplayController>.I.abacus.currentNumber;
                Assert.Contains(shown, new[] { 0, 3, 30, 33 });
                // The number is typed digit by digit; on the fifth round shown plus one is typed,
                // so 33 becomes 34 or 0 becomes 1, giving the wrong answer.
                foreach (char digit in (i < 4 ? shown : shown + 1).ToString())
                    Exec("click Num" + digit);
                Exec("click NumSubmit");
            }
            Assert.True(Run(() => Shown("DisplayController/ManualStarter")));
            Assert.Null(StatManager.GetStat(GameType.GuessNumber)); // SQLite only

            Exec("click GuessNumberBackButton");
            OpenStats();
            // All five rounds are counted for the day, read back from the database rather than the
            // local stat store.
            Assert.Equal("Guess the number: 0 / 0 / 5", Text(Row + "/Results"));
            Exec("click DateItem(Clone)");
            // Four rounds typed the shown number and one typed it plus one, hence four right and
            // one wrong.
            Assert.Equal("+4 / -1", Text("UI/NewStatPanel/DisplayData/Summary"));
            Assert.Contains("Guess the number  2  +4 / -1", Text("UI/NewStatPanel/DisplayData/Content/StatRow(Clone)/Label"));
        }

        [Fact]
        public void J22_ResultsAndHomeworkBackup_SurviveRestarts_FilesEncrypted()
        {
            SignIn("maria@school.example", "maria123");
            Write(GameType.PlusMinus, new[] { 4 }, true);
            InitSaveFile();
            typeof(Session).Assembly.GetType("Api.HomeworkApi").GetMethod("BackupCurrentHomework", Static)
                .Invoke(null, new object[] { 1001, 42.5f, CurrentSave.last_homework_result });

            // Neither the results file nor the save file contains a brace, so the JSON is not
            // stored as plain text.
            foreach (string file in new[] { "Games_id101.bin", "id101.bin" })
                Assert.DoesNotContain("{", File.ReadAllText(Path.Combine(DataPath, file)));
            // Decrypting with the game's password yields the backed-up homework id.
            Assert.Contains("\"last_homework_id\": 1001", Decrypt("id101.bin"));
            // The sign-in password must not appear in the stored preferences file.
            Assert.DoesNotContain("maria123", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));

            // Two restarts check that loading does not consume or duplicate the data.
            for (int restart = 0; restart < 2; restart++)
            {
                SignIn("maria@school.example", "maria123", keepData: true);
                // Exactly one PlusMinus entry comes back from the results file after a restart.
                Assert.Single(StatManager.GetStat(GameType.PlusMinus).data);
                Assert.True(InitSaveFile());
                Assert.False(InitSaveFile());
                // Both homework id and timer survive in the save written by the backup.
                Assert.Equal((1001, 42.5f), (CurrentSave.last_homework_id, CurrentSave.last_homework_timer));
            }
            Assert.Equal("maria@school.example", SecurePlayerPrefs.GetString("login"));
        }

        [Fact]
        public void NewApi_StatisticsFromServer_NotFromOldApi()
        {
            SignIn("maria@school.example", "maria123");
            Write(GameType.PlusMinus, new[] { 4 }, true);

            OpenStats();
            // A login on the new API asks the panel paths instead of the old ones.
            Assert.True(Asked("panel/user/stat") && Asked("panel/user/stat/simulator"));
            Assert.False(Asked("api/getStatNew"));
            Assert.Equal("Abacus: 0 / 0 / 1", Text(Row + "/Results"));
            Exec("click DateItem(Clone)");
            Assert.Equal("+1 / -0", Text("UI/NewStatPanel/DisplayData/Summary"));
        }

        [Fact]
        public void Guest_StatisticsFromLocalSave_TopicIsHighestChosen()
        {
            Guest();
            Write(GameType.PlusMinus, new[] { 2, 5 }, false);
            Write(GameType.Minus, new[] { 1, 3 }, true);

            // PlusMinus with themes 2 and 5 stores the larger, "5"; Minus with themes 1 and 3
            // stores "15", so the stored value is not the raw theme for every game type.
            Assert.Equal("5", StatManager.GetStat(GameType.PlusMinus).data[0].fields[2]);
            Assert.Equal("15", StatManager.GetStat(GameType.Minus).data[0].fields[2]);
            OpenStats();
            Assert.Equal("Abacus: 0 / 0 / 1\nFlash minus: 0 / 0 / 1", Text(Row + "/Results"));
            // A guest's screen is built from the local save without asking either API.
            Assert.False(Asked("api/getStatNew") || Asked("panel/user/stat"));
            Exec("click StatForDayButton");
            Assert.Equal("+1 / -1", Text("UI/NewStatPanel/DisplayData/Summary"));
        }

        [Fact]
        public void EmptyWeek_NoRows_NoPieChart()
        {
            Guest();
            // With no results no row ever appears, so the wait is for the user view instead.
            OpenStats(() => Shown("UI/StatPanel/UserView"));
            // Gives a late row time to appear before its absence is checked.
            Engine.RunFor(0.5f);
            Assert.False(Shown("DateItem(Clone)"));
            Exec("click PieChartButton");
            // With no data the pie chart button leaves the user view in place and shows no chart.
            Assert.True(Shown("UI/StatPanel/UserView"));
            Assert.False(Shown("UI/StatPanel/PieChart"));
        }

        [Fact]
        public void GuessNumber_RowsOlderThan14DaysPrunedOnStart_WeekListsOnlyLast7Days()
        {
            Guest();
            string db = "URI=file:" + Path.Combine(DataPath, "SoroboomDB.db");
            // Unix milliseconds, the form PlayTimestamp is stored in.
            long Ms(int daysAgo) => DateTimeOffset.UtcNow.AddDays(-daysAgo).ToUnixTimeMilliseconds();
            using (var conn = new SqliteConnection(db))
            {
                conn.Open();
                // One row beyond 14 days, one between 7 and 14, one within 7.
                foreach (int days in new[] { 15, 10, 1 })
                {
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = "INSERT INTO GuessNumber (Token, PlayTimestamp, Digits, Capacity, CorrectAnswers, IncorrectAnswers, GameTime, ShowTime) VALUES (@T, @P, '3', 1, 1, 0, 1, 1)";
                    // Rows carry the current guest's key so they belong to the player who restarts
                    // next.
                    cmd.Parameters.Add(new SqliteParameter { ParameterName = "T", Value = Singleton<Session>.I.UserKey });
                    cmd.Parameters.Add(new SqliteParameter { ParameterName = "P", Value = Ms(days) });
                    cmd.ExecuteNonQuery();
                }
            }

            // The restart is what prunes: only the 15-day row is removed, leaving two.
            Guest(keepData: true);
            using (var conn = new SqliteConnection(db))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT COUNT(*) FROM GuessNumber";
                Assert.Equal(2L, (long)cmd.ExecuteScalar());
            }
            // Of the two kept rows only the 1-day one falls inside a 7-day query.
            Assert.Single(Singleton<DBManager>.I.GetGuessNumberScores(7).data);
        }

        [Fact]
        public void LocalStatistics_EntriesOlderThan7DaysDroppedOnLoad()
        {
            Guest();
            long Ms(int daysAgo) => DateTimeOffset.UtcNow.AddDays(-daysAgo).ToUnixTimeMilliseconds();
            // Two Plus entries whose first field is "1" and "2" and whose second field is a
            // timestamp 8 and 1 days old.
            string json = "{\"stat\":{\"Plus\":[[\"1\",\"" + Ms(8) + "\",\"14\",\"1.5\",\"1\",\"1\",\"1\",\"2\"],[\"2\",\"" + Ms(1) + "\",\"14\",\"1.5\",\"1\",\"1\",\"1\",\"2\"]]}}";
            // Encrypted with the game's password so it loads as if the game had written it.
            File.WriteAllText(Path.Combine(DataPath, "Games_GUEST_Guest.bin"), new DESEncryption().Encrypt(json, Pass));

            // Loading leaves the file in place: a second start drops the same entry again.
            for (int restart = 0; restart < 2; restart++)
            {
                Guest(keepData: true);
                // Only the entry aged 1 day, with first field "2", is kept.
                Assert.Equal("2", Assert.Single(StatManager.GetStat(GameType.Plus).data).fields[0]);
            }
        }

        [Fact]
        public void OldSaveName_MigratedToNewName()
        {
            SignIn("maria@school.example", "maria123");
            // The older save name is the bare user key with a .bin extension.
            string oldFile = Path.Combine(DataPath, Singleton<Session>.I.UserKey + ".bin");
            File.WriteAllText(oldFile, new DESEncryption().Encrypt("{\"last_homework_id\":1003,\"last_homework_timer\":7.0}", Pass));
            // Cleared so the next InitSaveFile loads from disk and finds the old file.
            CurrentSave = null;

            Assert.True(InitSaveFile());
            Assert.False(File.Exists(oldFile));
            // The old file is removed and its homework id carries over under the new name.
            Assert.Equal(("id101", 1003), (CurrentSave.name, CurrentSave.last_homework_id));
        }

        [Fact]
        public void PlainSaves_WrittenAsReadableSav_ReadBack()
        {
            // A static switch that makes the game write readable .sav files instead of encrypted
            // .bin ones.
            FieldInfo testSaves = typeof(Session).Assembly.GetType("Utils.TestHelper").GetField("TestSaves", Static);
            testSaves.SetValue(null, true);
            try
            {
                Guest();
                Write(GameType.Plus, new[] { 2 }, true);
                Assert.Contains("\"Plus\"", File.ReadAllText(Path.Combine(DataPath, "Games_GUEST_Guest.sav")));
                Assert.False(File.Exists(Path.Combine(DataPath, "Games_GUEST_Guest.bin")));

                Guest(keepData: true);
                Assert.Single(StatManager.GetStat(GameType.Plus).data);
            }
            finally
            {
                // Reset in finally so later tests get encrypted saves even if an assertion here
                // fails.
                testSaves.SetValue(null, false);
            }
        }

        [Fact]
        public void DailyCounters_KeptSameDay_ResetOnNewDay()
        {
            SignIn("bogdan", "bogdan123");
            NewDataStat stat = Singleton<NewDataStat>.I;
            // The day key is set some time after sign-in, so it is waited for before counters are
            // read or written.
            Assert.True(Run(() => stat._keyForDay != null));
            var callback = new Done();
            Singleton<Session>.I.RequestWriteAutoHWResult(GameType.PlusMinus, callback, 5, 5);
            Singleton<Session>.I.RequestWriteAutoHWResult(GameType.PlusMinus, callback, 5, 4);
            // The stored array holds right answers then all answers: 5 of 5 counts as right, 5 of
            // 4 does not, giving 1 and 2.
            Assert.Equal(new[] { 1f, 2f }, PlayerPrefsX.GetFloatArray(stat._keyForDay));

            SignIn("bogdan", "bogdan123", keepData: true);
            stat = Singleton<NewDataStat>.I;
            Assert.True(Run(() => stat._keyForDay != null));
            Assert.Equal((1f, 2f), (stat.RightAnswersInDay, stat.AllAnswersInDay));

            // Marking the last day as yesterday makes the next start treat today as a new day, so
            // both counters and the stored array reset to zero.
            PlayerPrefs.SetString("AnotherDay", DateTime.Today.AddDays(-1).ToShortDateString());
            SignIn("bogdan", "bogdan123", keepData: true);
            stat = Singleton<NewDataStat>.I;
            Assert.True(Run(() => stat._keyForDay != null));
            Assert.Equal((0f, 0f), (stat.RightAnswersInDay, stat.AllAnswersInDay));
            Assert.Equal(new[] { 0f, 0f }, PlayerPrefsX.GetFloatArray(stat._keyForDay));
        }
    }
}
