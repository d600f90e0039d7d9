/*
 * Drives the game through the harness's console commands and steps it with Run until scene
 * conditions hold, then checks what it printed, sent or wrote. The feedback test starts a local
 * SMTP server, sends as a signed-in player and as a guest, checks each received mail's headers,
 * then stops the server and expects an error. The map test keeps drawing games until a
 * multiplication one comes, reads the correct answer from a private field and types it on the
 * number pad. The tools test feeds duplicate sequences to the seqgen tool, parses its output file,
 * then checks the server requests of one stress round.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using SmtpStandIn;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.GameHarness;

namespace Game.Tests
{
    // Feedback e-mail (issue 20: J19); map mini-game, developer tools, links and store (issue 23: J18, J24, J25).
    public class FeedbackMapToolsTests
    {
        private static UIPrimeController Prime => Singleton<UIPrimeController>.I;
        // Opens the feedback panel as the game panels' feedback buttons do, fills it and sends; returns the result shown.
        private static string SendFeedback(string email, string message)
        {
            // The message is quoted so that its spaces stay one argument of the type command; the
            // e-mail address has none.
            Exec("call UI FeedbackToggle true");
            Exec("type EmailInput " + email);
            Exec("type MessageInput \"" + message + "\"");
            Exec("click SendButton");
            Assert.True(Run(() => Text("UI/FeedbackPanel/FeedbackResult") != ""));
            return Text("UI/FeedbackPanel/FeedbackResult");
        }

        // The game's answer field takes an answer from the number pad.
        private static bool AnswerAsked(string panel)
        {
            GameObject input = GameObject.Find("UI/" + panel + "/AnswerInput");
            // All three must hold: the field exists, is interactable, and the number pad's submit
            // key is shown.
            return input != null && input.GetComponent<TMP_InputField>().interactable && Shown("UI/NumpadPanel/NumSubmit");
        }

        private static ReceivedMail Received(SmtpStandInServer smtp, int count)
        {
            // Waits until at least count mails are in, then returns the count-th, 1-based: count 2
            // gives ElementAt(1).
            Assert.True(Run(() => smtp.Received.Count >= count));
            return smtp.Received.ElementAt(count - 1);
        }

        [Fact]
        public void J19_Feedback_SignedInToSchoolGuestToDefault_ErrorShownWhenSmtpDown()
        {
            // A fresh GUID in the name gives each run its own certificate file.
            string cert = Path.Combine(Path.GetTempPath(), "soroban-smtp-" + Guid.NewGuid().ToString("N") + ".pem");
            SmtpStandInServer smtp = SmtpStandInServer.Start(0, cert);
            // Set once the server is stopped on purpose, so that the finally block does not
            // dispose it a second time.
            bool stopped = false;
            // Port 0 in Start lets the server take a free port, read back through smtp.Port; both
            // variables are cleared in finally so later tests in the process do not see them.
            Environment.SetEnvironmentVariable("SOROBAN_SMTP", "127.0.0.1:" + smtp.Port);
            Environment.SetEnvironmentVariable("SOROBAN_SMTP_CERT", cert);
            try
            {
                Enter("anna", "anna123"); // old API; the school's address comes with the account
                Assert.Equal("Thank you, the message was sent.", SendFeedback("anna@home.example", "Question from Anna"));
                ReceivedMail mail = Received(smtp, 1);
                Assert.Contains("Anna Kovalenko", mail.From);
                Assert.Contains("<anna@home.example>", mail.From);
                Assert.Equal("franchise.kyiv@school.example", mail.To);
                Assert.Equal("Soroban: Anna Kovalenko", mail.Subject.Trim());
                Assert.Contains("Question from Anna", mail.Body);

                // Without a login, Enter boots again with a fresh server and data folder and
                // enters as a guest.
                Enter();
                Assert.Equal("Thank you, the message was sent.", SendFeedback("pupil@home.example", "Hello school"));
                mail = Received(smtp, 2);
                Assert.Equal("\"Play as a guest\" <pupil@home.example>", mail.From);
                Assert.Equal("feedback@school.example", mail.To);
                Assert.Equal("Soroban: Play as a guest", mail.Subject);

                smtp.Dispose();
                stopped = true;
                string result = SendFeedback("pupil@home.example", "Hello again");
                // The result text opens with the failure line, then the exception's type on the
                // next line.
                Assert.StartsWith("The message was not sent.\nSystem.Net.Mail.SmtpException", result);
                // The second input field of the panel is the message; it must still hold the text
                // after the failed send.
                Assert.Equal("Hello again", Prime.feedbackPanel.GetComponentsInChildren<TMP_InputField>()[1].text);
            }
            finally
            {
                if (!stopped)
                    smtp.Dispose();
                Environment.SetEnvironmentVariable("SOROBAN_SMTP", null);
                Environment.SetEnvironmentVariable("SOROBAN_SMTP_CERT", null);
            }
        }

        [Fact]
        public void J18_MapItem_StartsAGameOfItsMarker_MultiplicationOnTheAbacus_ReturnsToMap_BackToGames()
        {
            Enter();
            Exec("click MapButton");
            Assert.True(Run(() => Shown("MapItem1") && Shown("UI/MapPanel")));

            // Draws until a Multiplication game comes; any other is closed back to the map.
            for (int draw = 1; ; draw++)
            {
                Assert.Contains("touched MapItem1", Exec("click MapItem1"));
                Assert.True(Run(() => Shown("SceneLoader") && (AnswerAsked("SorobanMultiplyPanel") || AnswerAsked("SorobanGamePanel"))));
                bool multiply = Shown("UI/SorobanMultiplyPanel");
                // Only active children of the indicator count; exactly one must be shown, and it
                // must match the panel.
                Transform[] markers = GameObject.Find("GameTypeIndicator").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
                Assert.Single(markers);
                Assert.Equal(multiply, markers[0].name == "MarkerMultiply");
                if (multiply)
                    break;
                Assert.True(draw < 30);
                Exec("click GameCloseButton");
                Assert.True(Run(() => Shown("MapItem1")));
            }

            // The private currentResponse holds the current task, so the test can compute the
            // right answer instead of guessing.
            FieldInfo task = typeof(UISorobanMultiplyPanel).GetField("currentResponse", BindingFlags.NonPublic | BindingFlags.Instance);
            // Stops after 10 rounds or once the map item shows again, whichever comes first.
            for (int round = 0; round < 10 && !Shown("MapItem1"); round++)
            {
                Assert.True(Run(() => AnswerAsked("SorobanMultiplyPanel") || Shown("MapItem1")));
                if (Shown("MapItem1"))
                    break;
                Assert.True(Shown("DisplayController/Abacus/Knuckles") && !Shown("DisplayController/ManualStarter")); // the number to multiply
                var t = (SequenceMultiplyResponse)task.GetValue(Prime.sorobanMultiplyPanel);
                // Each digit of the product is one key: abacus 12 and factor 3 give "36", so Num3,
                // then Num6.
                foreach (char c in (t.abacus * t.factor).ToString())
                    Exec("click Num" + c);
                Exec("click NumSubmit");
            }
            Assert.True(Run(() => Shown("MapItem1") && Shown("UI/MapPanel") && !Shown("SceneLoader")));

            Assert.Contains("MapBackButton/BackButtonText: Text \"Back\"", Exec("show"));
            Exec("click MapBackButton");
            Assert.True(Run(() => Shown("UI/GameTypePanel") && Shown("GameSelection/Multiply") && !Shown("UI/MapPanel")));
        }

        [Fact]
        public void J24_SampleFileHoldsDistinctSequences_StressLoopRunsARound()
        {
            Enter("maria@school.example", "maria123", "UserToggle(Clone)#1"); // new API: the loop reloads the token

            // The file is written to the working folder, named with the date, under the machine's own culture.
            string folder = Path.Combine(DataPath, "samples");
            // The folder lies inside DataPath, which the next fresh Boot deletes.
            Directory.CreateDirectory(folder);
            string cwd = Environment.CurrentDirectory;
            // Serves every sequence twice in a row (request n gets "n/2"), so that the tool meets duplicates for certain
            // and must drop them.
            HttpListener repeater = Serve(n => "{\"sequence\":[\"" + n / 2 + "\"],\"start_time\":\"0\"}");
            try
            {
                // The old server URL, the working folder and the listener are all restored in
                // finally, even if the wait below fails.
                Api.ApiHelper.OldServerUrl = repeater.Prefixes.Single();
                Environment.CurrentDirectory = folder;
                Program.RunTools(new[] { "seqgen" });
                // Waits up to 120 seconds for the first file to appear.
                Assert.True(Run(() => Directory.GetFiles(folder).Length > 0, 120));
            }
            finally
            {
                repeater.Stop();
                Api.ApiHelper.OldServerUrl = Server.Url;
                Environment.CurrentDirectory = cwd;
            }
            var sections = new List<(int count, List<string> sequences)>();
            foreach (string line in File.ReadAllLines(Directory.GetFiles(folder).Single()))
            {
                // A tab-led line is a sequence of the last section; a line with the marker opens a
                // section whose count follows the marker, and +12 skips the marker's 12
                // characters.
                if (line.StartsWith("\t"))
                    sections.Last().sequences.Add(line);
                else if (line.Contains("Количество: "))
                    sections.Add((int.Parse(line.Substring(line.IndexOf("Количество: ") + 12)), new List<string>()));
            }
            Assert.Equal(21, sections.Count);
            foreach (var section in sections)
            {
                // Each section must list as many sequences as its count, with no duplicate among
                // them.
                Assert.Equal(section.count, section.sequences.Count);
                Assert.Equal(section.count, section.sequences.Distinct().Count());
            }

            // Requests is filled from the server's thread, so it is cleared under the same lock,
            // and the counts below cover only the stress run.
            lock (Requests)
                Requests.Clear();
            Program.RunTools(new[] { "stress" });
            // A round: sequence, log upload, result, token reload, last topic; then the next round's sequence.
            // The log upload is not awaited: its request may still be on its way when the next round starts.
            string[] round = { "panel/error/save", "panel/homework/commit-seq", "panel/auth/resume", "panel/students/last-topic" };
            // A second getFlashSeq request shows that the next round has started; all four paths
            // must be seen within 30 seconds.
            Assert.True(Run(() => Count("api/getFlashSeq") >= 2 && round.All(Asked), 30));
        }

        [Fact]
        public void J25_SocialSignInRefused_LinkInText_StoreAndSiteLinks_PrintUrls()
        {
            Greet();
            Exec("click FBButton");
            Assert.Equal("Social sign-in is not available", Text("UI/PopupController/PopupDefault/PopupMessage"));
            Assert.True(Shown("UI/UserTypePanel") && !Shown("UI/GameTypePanel"));

            Exec("click UserButton");
            SignIn("maria@school.example", "maria123");
            // Exec returns what the click printed, which includes the OpenURL line.
            Assert.Contains("OpenURL: https://site-ua.example/", Exec("click SiteButton"));

            // The store link: the update path opens it on phones; elsewhere it is the site.
            var output = new StringWriter();
            // OpenMarket is called directly, not through Exec, so its output is captured by
            // swapping Console.Out, which is restored in finally.
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                GameHelper.OpenMarket();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("OpenURL: https://site-ua.example/", output.ToString().Trim());

            // The AR button shows only once the access answer is in, so a player reads the screen before choosing.
            Assert.True(Run(() => Session.I.ArCityEnable));
            Exec("click StandardGamesButton");
            Exec("click PlusMinus");
            Assert.True(Run(() => Shown("UI/ARCallPanel/ARButton")));
            Exec("click ARButton");
            Assert.True(Run(() => Shown("ARCanvas/ARCameraButton")));
            Exec("click ARCameraButton");
            // A console click on the text points at its first link, and the link's handler opens
            // the store URL.
            Assert.Contains("OpenURL: market://details?id=com.Soroban.WorldsOfSoroban", Exec("click WarningText"));
            // The new text has no links, so the rebuilt text info makes the pointed link -1; the
            // wait must print no exception.
            GameObject.Find("WarningText").GetComponent<TMPro.TextMeshProUGUI>().text = "No link here";
            Assert.DoesNotContain("Exception", Exec("wait 0.1"));
        }
    }
}
