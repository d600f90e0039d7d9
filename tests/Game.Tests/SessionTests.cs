/*
 * Drives the whole game through the shared harness to check sign-in on both server APIs, profile
 * choice, log-out, the teacher's message, the offline panel and server-side errors. Each test
 * boots to a screen with a helper such as ToAuthorization or Enter. It then clicks named objects
 * through Exec and waits with Run or RunRetries for a condition on the screen, on Session, or on
 * which server paths were Asked. Some tests change the server's data before start-up through
 * ServerData, stop the server and start a new one on its port, or post to it directly with
 * HttpClient to act as a second device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using SorobanServer;
using UnityEngine;
using Xunit;
using static Game.Tests.GameHarness;

namespace Game.Tests
{
    // Sign-in, profiles, log-out (issue 9: J3, J4, J5); teacher's message, offline and server errors (issue 21: J20, J21).
    public class SessionTests
    {
        /// <summary>
        /// An expression-bodied property, so it is looked up again on each read and follows
        /// whichever UIPrimeController the current boot made.
        /// </summary>
        private static UIOfflinePanel Offline => Singleton<UIPrimeController>.I.offlinePanel;

        // Runs through the retries' waits (10 s of game time each) in longer frames.
        private static bool RunRetries(Func<bool> until) => Engine.RunUntil(until, 60f, 0.2f);

        /// <summary>
        /// keepData and serverData go straight to Greet; J3 calls this twice and passes keepData on
        /// the second call to see the stored login refilled.
        /// </summary>
        private static void ToAuthorization(bool keepData = false, string serverData = null)
        {
            Greet(keepData, serverData);
            Exec("click UserButton");
            Assert.True(Shown("UI/AuthorizationPanel"));
        }

        // The new API's requests of a sign-in have been answered.
        private static bool Loaded() => new[] { "panel/ar/access", "panel/user/arcard", "panel/homework/student", "panel/olympiad/stat" }.All(Asked);

        /// <summary>
        /// Waits for a non-empty text so the caller gets the message the request filled in rather
        /// than an empty panel; the text is read again after the wait.
        /// </summary>
        private static string OpenMessage()
        {
            Exec("click MessageButton");
            Assert.True(Run(() => Text("UI/PublicPanel/MessagePanel/MessageText") != ""));
            return Text("UI/PublicPanel/MessagePanel/MessageText");
        }

        /// <summary>
        /// Posts a URL-encoded form outside the game and parses the JSON reply; blocking on Result
        /// makes the call finish before the test goes on, a failed request surfaces from Result as
        /// an AggregateException, and a non-JSON body throws in JObject.Parse.
        /// </summary>
        private static JObject Post(string path, Dictionary<string, string> form)
        {
            using (var client = new HttpClient())
                return JObject.Parse(client.PostAsync(Server.Url + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// A wrong password must leave the authorization panel up with no profile rows. The right
        /// one signs in on the old API, where the role picks the homework panel and the topic limit
        /// 12 unlocks some games but not others. A second greeting with kept data shows that both
        /// login fields were remembered.
        /// </summary>
        [Fact]
        public void J3_OldApi_WrongPasswordStays_SignInShowsRoleAndTopicLimit_LoginRemembered()
        {
            ToAuthorization();
            Authorize("anna", "wrong");
            Assert.True(Run(() => Text("UI/AuthorizationPanel/AuthMessage") == "Wrong login or password"));
            Assert.True(Shown("UI/AuthorizationPanel"));
            Assert.False(Rows());

            SignIn("anna", "anna123");
            Assert.False(Session.IsNewApi);
            Assert.True(Run(() => Asked("api/profile-select") && Asked("api/getTopicDigits"))); // asked beside the screen change
            Assert.True(Shown("UI/HomeworkPanel")); // a pupil (role "student") starts on the homework
            // MaxTopicId comes from its own request, so it is waited for with Run instead of being
            // read at once.
            Assert.True(Run(() => Singleton<Session>.I.MaxTopicId == 12));
            Exec("click StandardGamesButton");
            Assert.False(Shown("GameSelection/Plus/Locked")); // topic 12 opens the flash games
            Assert.True(Shown("GameSelection/GuessNumber/Locked"));

            ToAuthorization(keepData: true);
            Assert.Contains("LoginInput: Input \"anna\"", Exec("show"));
            Assert.Contains("PasswordInput: Input \"anna123\"", Exec("show"));
        }

        /// <summary>
        /// The server starts with a 2-second token lifetime so the test can outlast it. Rows 2 and
        /// 3 are refused with a popup and no profile-selection request is sent. Row 1 signs in on
        /// the new API and loads the topic plus the four requests checked by Loaded. After the
        /// sleep, opening the message must go through panel/auth/resume and leave a different
        /// token.
        /// </summary>
        [Fact]
        public void J4_NewApi_ProfilesListed_BlockedAndDeletedRefused_PickLoads_OutdatedTokenRefreshed()
        {
            ToAuthorization(serverData: ServerData(d => d["token_lifetime_seconds"] = 2));
            Authorize("maria@school.example", "maria123");
            Assert.True(Run(Rows));
            string screen = Exec("show");
            foreach (string name in new[] { "Maria Petrova", "Pavlo Petrov", "Olga Petrova", "Ivan Petrov", "Sofia Petrova" })
                Assert.Contains("UserToggleText: Text \"" + name + "\"", screen);

            Exec("click UserToggle(Clone)#2");
            Assert.True(Run(() => Text("UI/PopupController/PopupDefault/PopupMessage") == "The account is blocked."));
            Exec("click UserToggle(Clone)#3");
            Assert.True(Run(() => Text("UI/PopupController/PopupDefault/PopupMessage") == "The account was deleted."));
            Assert.False(Asked("panel/auth/profile-selection"));
            Assert.True(Shown("UI/AuthorizationPanel"));

            Exec("click UserToggle(Clone)#1");
            Assert.True(Run(() => Shown("UI/GameTypePanel") && Shown("GameSelection")));
            Assert.True(Session.IsNewApi);
            Assert.True(Run(() => Asked("panel/students/last-topic")));
            Assert.True(Run(() => Singleton<Session>.I.MaxTopicId == 10 && Loaded())); // game_topic B2
            Assert.Equal("Maria Petrova", Text("UI/ProfilePanel/UserName"));

            Engine.RunFor(2f);
            string token = Singleton<Session>.I.Token;
            Thread.Sleep(2500); // the token outlives its 2 s
            Assert.StartsWith("Dear pupils of 3A", OpenMessage());
            Assert.True(Asked("panel/auth/resume"));
            Assert.NotEqual(token, Singleton<Session>.I.Token);
        }

        /// <summary>
        /// Logging out of a new-API session must bring back the user-type screen and hide the game
        /// selection, and Session must report a guest with the old API flag cleared.
        /// </summary>
        [Fact]
        public void J5_LogOut_BackToUserTypeAsGuest()
        {
            Enter("maria@school.example", "maria123", "UserToggle(Clone)#1");
            Exec("click LogoutButton");
            Assert.True(Run(() => Shown("UI/UserTypePanel")));
            Assert.False(Shown("GameSelection"));
            Assert.True(Singleton<Session>.I.IsGuest);
            Assert.False(Session.IsNewApi);
        }

        /// <summary>
        /// A guest, an old-API pupil and a new-API pupil of another group each open the message.
        /// Only the group that has a message gets its text, and each API is asked on its own path.
        /// </summary>
        [Fact]
        public void J20_TeachersMessage_OfTheGroup_OrNoneOnEitherApi()
        {
            Enter();
            Assert.Equal("No message from the teacher", OpenMessage()); // a guest has no group
            Assert.False(Shown("UI/ConfirmPanel")); // not logged out
            Exec("click MessageCloseButton");
            Enter("anna", "anna123");
            Assert.Equal("Dear pupils of 3A, please finish your homework by Friday. Your teacher, Olena Ivanivna.", OpenMessage());
            Assert.True(Asked("api/getMessage"));
            Exec("click MessageCloseButton");

            Exec("click LogoutButton");
            Assert.True(Run(() => Shown("UI/UserTypePanel")));
            Exec("click UserButton");
            SignIn("maria@school.example", "maria123", "UserToggle(Clone)#4"); // Ivan, group 3B
            Assert.Equal("No message from the teacher", OpenMessage());
            Assert.True(Asked("panel/groups/getmessage"));
        }

        // A guest starts a flash game while the server is down: the offline panel fills its bar, with no exit button yet.
        private static int StartOffline()
        {
            Enter();
            Exec("click StandardGamesButton");
            Exec("click PlusMinus");
            Assert.True(Run(() => Shown("UI/SorobanPanel") && Shown("StartButton")));
            // The port is kept before Stop so that J21 can start a new server on the address the
            // game keeps retrying.
            int port = Server.Port;
            Server.Stop();
            Exec("click StartButton");
            // A fill above 0.3 but below 1 shows that some retries have run while the last has
            // not.
            Assert.True(RunRetries(() => Shown("UI/OfflinePanel") && Offline.progressBar.fillAmount > 0.3f));
            Assert.True(Offline.progressBar.fillAmount < 1f);
            Assert.False(Shown("OfflineExitButton"));
            return port;
        }

        /// <summary>
        /// First run: a server started again on the same port closes the offline panel, resumes the
        /// game with a number on the board and pops the restored message. Second run: the server
        /// stays down, so the retries run out, the exit button appears, a new-API request still
        /// calls back with null, and the exit button asks the engine to quit.
        /// </summary>
        [Fact]
        public void J21_ServerStoppedDuringGame_OfflinePanelWithProgress_ClosesWhenBack_ExitAfterTheLastTry()
        {
            int port = StartOffline();
            Assert.True(Run(() => Text("UI/OfflinePanel/Diagnostic/PingText") == "Server unreachable"));

            // Disposed in finally so the port is released even when an assertion in the block
            // fails.
            StandInServer back = StandInServer.Start(port);
            try
            {
                Assert.True(RunRetries(() => !Shown("UI/OfflinePanel")));
                Assert.True(Run(() => Shown("UI/SorobanGamePanel") && Text("DisplayController/Board/NumberText") != ""));
                Assert.Equal("Connection restored", Text("UI/PopupController/PopupDefault/PopupMessage"));
            }
            finally
            {
                back.Dispose();
            }

            // The returned port is not needed this time, since no server comes back.
            StartOffline();
            // A request of the new API whose attempts all fail still answers, with nothing.
            bool answered = false;
            // answered becomes true only when the callback receives null, so both a non-null stat
            // and a callback that never runs leave the wait below failing.
            Api.OlympiadApi.GetStat(1, stat => answered = stat == null);
            Assert.True(RunRetries(() => Shown("OfflineExitButton") && answered));
            Exec("click OfflineExitButton");
            Assert.True(Engine.QuitRequested);
        }

        /// <summary>
        /// The server's lowest version is set above the app's. The new API then forces a log-out
        /// with a one-button confirm panel and no profile list. The old API instead shows the same
        /// text on the authorization panel, and no profile rows appear.
        /// </summary>
        [Fact]
        public void SendRequest_VersionOutOfDate_LogsOutWithConfirmPanel_OldApiShowsMessage()
        {
            ToAuthorization(serverData: ServerData(d => d["lowest_app_version"] = "9.0.0"));
            Authorize("maria@school.example", "maria123");
            Assert.True(Run(() => Shown("UI/ConfirmPanel") && Shown("UI/UserTypePanel")));
            Assert.Equal("Your version is out of date. Please update the app.", Text("UI/ConfirmPanel/ConfirmMessage"));
            Assert.Equal("OK", Text("UI/ConfirmPanel/YesButton/YesLabel"));
            Assert.False(Shown("UserToggle(Clone)"));
            Exec("click YesButton");
            Assert.False(Shown("UI/ConfirmPanel"));

            Exec("click UserButton");
            Authorize("anna", "anna123");
            Assert.True(Run(() => Text("UI/AuthorizationPanel/AuthMessage") == "Your version is out of date. Please update the app."));
            Assert.False(Rows());
        }

        /// <summary>
        /// A login and profile selection for profile 101, made outside the game, give that profile
        /// a new token on the server. The game's next request, opening the message, is then
        /// answered as signed in elsewhere; the session becomes a guest, and the confirm flag is
        /// cleared after Yes.
        /// </summary>
        [Fact]
        public void SendRequest_TokenChanged_LogsOutWithConfirmPanel()
        {
            Enter("maria@school.example", "maria123", "UserToggle(Clone)#1");
            // Loaded and the extra second let the sign-in's own requests finish before the token
            // is changed behind the game's back.
            Assert.True(Run(Loaded));
            Engine.RunFor(1f);
            // The same profile signs in on another device.
            string key = (string)Post("panel/auth/login", new Dictionary<string, string> { ["email"] = "maria@school.example", ["passwordHash"] = "bWFyaWExMjM=" })["payload"]["transactionKey"];
            Post("panel/auth/profile-selection", new Dictionary<string, string> { ["id"] = "101", ["transactionKey"] = key });

            Exec("click MessageButton");
            Assert.True(Run(() => Shown("UI/ConfirmPanel") && Shown("UI/UserTypePanel")));
            Assert.Equal("You signed in on another device.", Text("UI/ConfirmPanel/ConfirmMessage"));
            Assert.True(Singleton<Session>.I.IsGuest);
            Exec("click YesButton");
            Assert.False(Singleton<UIPrimeController>.I.needConfirmPanel);
        }

        /// <summary>
        /// The probe account's homework fails on the server with an unknown topic. The test checks
        /// that the game then posts panel/error/save, and that the saved error carries the server's
        /// id_error, the failed path, the server's text and user 301.
        /// </summary>
        [Fact]
        public void SendRequest_IdError_UploadsTheLogToTheServer()
        {
            Enter("probe@school.example", "probe123");
            Assert.True(Run(() => Shown("HomeworkItem(Clone)")));
            Exec("click HomeworkItem(Clone)");
            Assert.True(Run(() => GameObject.Find("UI/HomeworkPanel/HomeworkSubmitButton").GetComponent<UnityEngine.UI.Button>().interactable));
            Exec("click HomeworkSubmitButton");
            Assert.True(Run(() => Asked("panel/error/save")));

            JObject state = ServerState();
            // Only the first saved error is compared, against the first error the server reported.
            JObject error = state["errors"].Cast<JObject>().First();
            Assert.Equal((string)state["server_errors"][0]["id_error"], (string)error["id_error"]);
            Assert.Contains("panel/homework/getSequance", (string)error["text_error"]);
            Assert.Contains("Unknown topic X9", (string)error["text_error"]);
            Assert.Equal(301, (int)error["user"]);
        }
    }
}
