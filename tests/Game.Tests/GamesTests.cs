using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;
using static Game.Tests.GameHarness;

namespace Game.Tests
{
    // Topics and options (issue 10: J8), the sequence game (issue 12: J9), its internal start (issue 11),
    // the multiplication drill (issue 13: J10), run through the start.
    public class GamesTests
    {
        private static Session S => Singleton<Session>.I;
        private static GameSettings Settings => Singleton<DisplayController>.I.gameSettings;
        private static int[] Seq => Singleton<UIPrimeController>.I.sorobanGamePanel.GetSeq();
        /// <summary>
        /// An answer is awaited when the numpad is shown and the answer input of either game panel
        /// is interactable. The ?. with == true makes a panel that is not found count as not
        /// asking.
        /// </summary>
        private static bool AnswerAsked() => Shown("UI/NumpadPanel") && new[] { "SorobanGamePanel", "SorobanMultiplyPanel" }
            .Any(p => GameObject.Find("UI/" + p + "/AnswerInput")?.GetComponent<TMP_InputField>().interactable == true);
        private static bool Interactable(string path) => GameObject.Find(path).GetComponent<Button>().interactable;

        // Enters (see GameHarness.Enter) and opens the standard games.
        private static void Enter(string login = null, string password = null, string row = "UserToggle(Clone)")
        {
            GameHarness.Enter(login, password, row);
            // The standard games room holds the game objects that Touch and Start click by name.
            Exec("click StandardGamesButton");
        }

        // A touch on a game of the room (or the gear) is taken on the next frame.
        private static void Touch(string name)
        {
            Exec("click " + name);
            Engine.RunFor(0.1f);
        }

        private static void OpenGear(string game)
        {
            Touch(game);
            Touch("ThemesGear");
            // A condition that never holds makes Run step the full half second.
            Run(() => false, 0.5f); // the topic limits asked again on opening
        }

        // The task as the pupil sees it: the number on the abacus (once its beads have moved) and "x factor".
        private static (int abacus, int factor) ShownTask()
        {
            // RunFor(1f) is the wait for the beads, so that currentNumber is the final number and
            // not one in between.
            Engine.RunFor(1f);
            // TaskText reads as "x" and the factor; Substring(2) drops the first two characters,
            // so "x 3" gives 3.
            return (Singleton<DisplayController>.I.abacus.currentNumber, int.Parse(Text("UI/SorobanMultiplyPanel/TaskText").Substring(2)));
        }

        private static void Start(string game, string button = "StartButton")
        {
            Touch(game);
            Exec("click " + button);
            Assert.True(Run(AnswerAsked));
        }

        // Answers the multiplication task on show rightly.
        private static (int abacus, int factor) AnswerTask()
        {
            var task = ShownTask();
            // The right answer is the product, so an abacus 7 with factor 2 is typed as 14.
            Answer(task.abacus * task.factor);
            return task;
        }

        private static void Click(params string[] names)
        {
            foreach (string name in names)
                Exec("click " + name);
        }

        private static void Answer(int n)
        {
            // Each character becomes a numpad button: a digit d becomes Numd and a minus sign
            // becomes NumMinus, then NumSubmit ends the answer. For example, -12 clicks NumMinus,
            // Num1, Num2, NumSubmit.
            Click(n.ToString().Select(c => c == '-' ? "NumMinus" : "Num" + c).Append("NumSubmit").ToArray());
        }

        // Each term a move of the topic from the sum before it, by the game's rule (SorobanUtility.CheckExample).
        private static bool Moves(int[] seq, string topic) => seq.Select((t, i) => SorobanUtility.CheckExample(seq.Take(i).Sum(), t, topic)).All(ok => ok);

        [Fact]
        public void J8_Guest_ChoosesTopicsAndOptionsForPlusMinusPlusGuessNumber_InGameSettings()
        {
            Enter();
            OpenGear("PlusMinus");
            // After two choose-and-submit rounds the test expects both topics kept, in the order
            // they were chosen.
            Click("Theme3", "SubmitThemesButton", "Theme1", "SubmitThemesButton");
            Assert.Equal(new[] { 3, 1 }, Settings.ThemeIds);
            // Submitting closes the gear and leaves the sequence game's panel on show.
            Assert.True(Shown("UI/SorobanPanel"));

            OpenGear("Plus");
            // Topics are kept per game: Plus shows its own {0}, not the {3, 1} just chosen for
            // PlusMinus.
            Assert.Equal(new[] { 0 }, Settings.ThemeIds);
            Click("Theme0", "SubmitThemesButton", "OneStringButton", "ShowGlyphsButton", "SubmitThemesButton");
            Assert.True(Settings.OneString && Settings.ShowGlyphs);

            OpenGear("GuessNumber");
            Click("Theme3", "Theme5", "Theme5", "Theme3"); // 3 stays: at least two stay chosen
            Assert.Equal(new[] { 0, 3 }, Settings.ThemeIds);
            Exec("click SubmitThemesButton");
            // GuessNumber opens its own panel on submit.
            Assert.True(Shown("UI/GuessNumberPanel"));
        }

        [Fact]
        public void J8_TopicsAboveTheLimitCannotBeChosen()
        {
            Enter("anna", "anna123"); // topic limit 12
            OpenGear("PlusMinus");
            Assert.False(Shown("UIThemesManager/AdditionalOptions")); // only for a non-default role
            // Theme12 is the last topic within the limit and Theme13 the first beyond it.
            Assert.True(Interactable("UIThemesManager/PlusMinusThemes/Theme12"));
            Assert.False(Interactable("UIThemesManager/PlusMinusThemes/Theme13"));
            // A click on a button that is not interactable changes nothing, so ThemeIds stays {0}.
            Exec("click Theme13");
            Assert.Equal(new[] { 0 }, Settings.ThemeIds);
            // The gear is closed without submitting before the next game is opened.
            Exec("click CloseThemesButton");

            OpenGear("Plus");
            Assert.True(Interactable("UIThemesManager/PlusOrMinusThemes/Theme0"));
            // The Plus game's topics sit under PlusOrMinusThemes, and for this account only topic
            // 0 is open there.
            Assert.False(Interactable("UIThemesManager/PlusOrMinusThemes/Theme1"));
        }

        [Fact]
        public void J8_NonDefaultRole_ExtraOptionsInGameSettings()
        {
            Enter("teacher", "teach123");
            OpenGear("PlusMinus");
            Assert.True(Shown("UIThemesManager/AdditionalOptions"));
            // Theme20 is submitted alone; Theme12 is then submitted together with the two toggles
            // and the random button.
            Click("Theme20", "SubmitThemesButton", "Theme12", "RoundingToggle", "HundredToggle", "RandomButton", "SubmitThemesButton");
            Assert.Equal(new[] { 20, 12 }, Settings.ThemeIds);
            // The expected strings come from the toggles' choices, and RandomNumbers comes from
            // RandomButton.
            Assert.Equal(("rounding", "hundred", true), (Settings.OptypeStr, Settings.OpnumStr, Settings.RandomNumbers));
        }

        [Fact]
        public void J9_Guest_NumbersShownInTime_RightAndWrongAnswers_StoredLocally_RoundEnds()
        {
            Enter();
            Touch("PlusMinus");
            var shown = new List<(float time, string text)>();
            string last = null;
            // Records each new non-empty board text with its game time; a text left on the board
            // over several frames is recorded once.
            Action<float> watch = dt =>
            {
                string t = Text("DisplayController/Board/NumberText");
                if (!string.IsNullOrEmpty(t) && t != last)
                    shown.Add((Time.time, t));
                last = t;
            };
            Engine.Frame += watch;
            Exec("click StartButton");
            bool asked = Run(AnswerAsked);
            // The handler is removed before the assert, so a timed-out run does not leave it
            // watching later frames.
            Engine.Frame -= watch;
            Assert.True(asked);
            int[] seq = Seq;
            Assert.True(Asked("api/getDedSeq"));
            // The first number is shown bare, later non-negative ones with "+", negative ones with
            // their own "-", then "=". For example, {5, -2, 3} shows "5", "-2", "+3", "=".
            Assert.Equal(seq.Select((n, i) => i > 0 && n >= 0 ? "+" + n : n.ToString()).Append("="), shown.Select(s => s.text));
            // shown holds seq.Length + 1 texts including "=", so each pair of neighbours gives one
            // display time.
            for (int i = 0; i < seq.Length; i++) // each number stays Speed seconds (1 s)
                Assert.InRange(shown[i + 1].time - shown[i].time, 0.95f, 1.6f);

            Assert.True(S.IsWinStreakBonus); // streak 0
            Answer(seq.Sum());
            Assert.True(Run(AnswerAsked));
            Assert.False(S.IsWinStreakBonus); // streak 1
            // Feeds a chosen sequence straight into the panel as a server reply would, so an
            // answer can be wrong while the sum is 0.
            Singleton<UIPrimeController>.I.sorobanGamePanel.SequenceReceived(new SequenceResponse { sequence = new[] { "2", "-2" } }); // sum 0
            Assert.True(Run(AnswerAsked));
            seq = Seq;
            int count = Count("api/getDedSeq");
            Click("NumMinus", "NumSubmit"); // not a number: wrong, though the sum is 0
            Assert.True(Run(AnswerAsked));
            Assert.Equal(seq, Seq); // the same sequence again, not asked anew
            Assert.Equal(count, Count("api/getDedSeq"));
            Assert.True(S.IsWinStreakBonus); // back to 0

            for (int i = 0; i < 4; i++)
            {
                Assert.True(Moves(Seq, "S2")); // topic 0
                Answer(Seq.Sum());
                // The last right answer of a round ends it, and ManualStarter appears instead of a
                // new task.
                Assert.True(Run(() => AnswerAsked() || Shown("DisplayController/ManualStarter")));
            }
            Assert.True(Shown("UI/SorobanPanel") && !Shown("UI/SorobanGamePanel"));
            // Field 6 is "1" for right and "0" for wrong. The six entries are: the first right
            // answer, the wrong one, then four right ones, the first of which answers the replayed
            // {2, -2} with 0.
            Assert.Equal(new[] { "1", "0", "1", "1", "1", "1" }, StatManager.GetStat(GameType.PlusMinus).data.Select(d => d.fields[6]));
            // A guest's results stay local: no stat write and no homework commit is asked of the
            // server.
            Assert.False(Asked("api/writeStat") || Asked("panel/homework/commit-seq"));
        }

        [Fact]
        public void J9_InternalStart_PlaysGeneratedSequence()
        {
            Enter();
            // StartInternalButton makes the sequence inside the game, so no request is needed.
            Start("PlusMinus", "StartInternalButton");
            Assert.NotEmpty(Seq);
            Assert.True(S.IsBusyPlaying);
            Answer(Seq.Sum());
            // The stat appears only once the answer has been taken.
            Assert.True(Run(() => StatManager.GetStat(GameType.PlusMinus) != null));
            Assert.Equal("1", StatManager.GetStat(GameType.PlusMinus).data[0].fields[6]);
            Assert.False(Asked("api/getDedSeq"));
        }

        [Fact]
        public void InternalSequence_TopicWidthAndOptionsFromArguments()
        {
            Enter();
            int[] Make(Capacity capacity, string optype, string opnum)
            {
                var got = new List<SequenceResponse>();
                S.RequestSorobanSequenceInternal(new[] { 0 }, 5, capacity, optype, opnum, false, got.Add);
                // No engine step runs between the request and Single, so the internal request
                // delivers exactly one reply before it returns.
                return got.Single().sequence.Select(int.Parse).ToArray();
            }
            // The terms are random, so each width and option is sampled five times.
            for (int i = 0; i < 5; i++)
            {
                Assert.All(Make(Capacity.One, "", ""), t => Assert.InRange(Math.Abs(t), 1, 2)); // topic 0 is S2
                // Rounding with fifty gives multiples of 10, and symmetry with hundred gives
                // multiples of 11, such as 33 or -77.
                Assert.All(Make(Capacity.Two, "Rounding", "fifty"), t => Assert.Equal(0, t % 10));
                Assert.All(Make(Capacity.Two, "symmetry", "hundred"), t => Assert.Equal(0, t % 11));
            }
        }

        [Fact]
        public void SequenceRequest_EmptyReply_AskedAgain_AnsweredOnce()
        {
            Enter();
            int requests = 0;
            // Request 0 gets an empty object with no sequence; every later request gets a two-term
            // sequence.
            var listener = Serve(n => requests++ == 0 ? "{}" : "{\"sequence\":[\"3\",\"-1\"]}");
            Api.ApiHelper.OldServerUrl = listener.Prefixes.Single(); // the next Boot sets it back
            var got = new List<SequenceResponse>();
            S.RequestSorobanSequence(new[] { 0 }, GameType.PlusMinus, 2, Capacity.One, "", "", false, got.Add);
            Assert.True(Run(() => got.Count > 0));
            // A further half second lets a second delivery of the callback show up in got.Single.
            Run(() => false, 0.5f);
            listener.Close();
            // The empty reply was asked again once, and the good reply was not asked again.
            Assert.Equal(2, requests);
            Assert.Equal(new[] { "3", "-1" }, got.Single().sequence);
        }

        [Fact]
        public void AnswerCallbacks_ACallLeftFromAnEarlierTask_IsNotPendingAfterTheNextStart()
        {
            Boot();
            var callbacks = new ActiveCallbacks();
            callbacks.Reset();
            // The first DataSave is left unfinished before Start; the RunFor steps separate the
            // three adds in game time.
            callbacks.Add(ConfirmAnswerCallbacks.CallbackAction.DataSave);
            Engine.RunFor(0.1f);
            callbacks.Add(ConfirmAnswerCallbacks.CallbackAction.Start);
            Engine.RunFor(0.1f);
            callbacks.Add(ConfirmAnswerCallbacks.CallbackAction.DataSave);
            Assert.True(callbacks.IsNotEmpty());
            Assert.True(callbacks.Finish(ConfirmAnswerCallbacks.CallbackAction.DataSave));
            // One Finish(DataSave) leaves nothing pending, so neither the earlier DataSave nor the
            // Start still waits.
            Assert.False(callbacks.IsNotEmpty());
        }

        [Fact]
        public void J10_Guest_RightWrongAndRoundEnd_StoredLocallyAsMultiply()
        {
            Enter();
            Start("Multiply");
            Assert.True(Asked("api/getMultSeq"));
            var task = AnswerTask();
            Assert.Equal(2, task.factor); // topic 0 is the factor 2
            Assert.InRange(task.abacus, 1, 9);
            var animator = Singleton<SorobanAnimator>.I.GetComponent<Animator>();
            // A right answer plays the clip named "right" and moves the animator to Happy; a wrong
            // one gives "wrong" and Angry.
            Assert.Equal("right", Singleton<AudioController>.I.ASource.clip.name);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Happy"));
            Assert.True(Run(AnswerAsked));

            int asked = Count("api/getMultSeq");
            // 0 is always wrong here, since an abacus of at least 1 times factor 2 gives at least
            // 2.
            Answer(0);
            Assert.Equal("wrong", Singleton<AudioController>.I.ASource.clip.name);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Angry"));
            Assert.True(Run(AnswerAsked));
            Assert.Equal(asked, Count("api/getMultSeq")); // the same task again

            for (int i = 0; i < 4; i++)
            {
                AnswerTask();
                Assert.True(Run(() => AnswerAsked() || Shown("DisplayController/ManualStarter")));
            }
            Assert.True(Shown("DisplayController/ManualStarter"));
            // Five stats are the first right answer and the four in the loop; the wrong answer is
            // not stored.
            Assert.Equal(5, StatManager.GetStat(GameType.Multiply).data.Length); // right answers only
            Assert.False(Asked("api/writeMultStat") || Asked("panel/homework/commit-seq"));
        }

        [Fact]
        public void OldApi_Results_WriteStatWithTheSequence_WriteMultStat()
        {
            Enter("anna", "anna123");
            Start("Minus");
            int[] seq = Seq;
            Assert.True(Asked("api/getFlashSeq"));
            // Minus subtracts: every term after the first is negative.
            Assert.All(seq.Skip(1), t => Assert.True(t < 0));
            Assert.True(Moves(seq, "F9")); // topic 0 of Minus
            Answer(seq.Sum());
            Assert.True(Run(AnswerAsked));
            // The game is closed so that Start can touch Multiply in the room.
            Exec("click GameCloseButton");

            Start("Multiply");
            var task = AnswerTask();
            Assert.True(Run(() => Asked("api/writeMultStat")));

            JToken[] results = ServerState()["results"].ToArray();
            // The server kept both results in the order they were sent.
            Assert.Equal(new[] { "api/writeStat", "api/writeMultStat" }, results.Select(r => (string)r["endpoint"]));
            JToken stat = results[0]["fields"], mult = results[1]["fields"];
            // The sequence field must match the string the game builds with GetSequenceString from
            // the same terms.
            Assert.Equal(("2", "1", SorobanUtility.GetSequenceString(seq.Select(n => n.ToString()).ToArray())), ((string)stat["type"], (string)stat["result"], (string)stat["sequence"]));
            Assert.Equal(task.factor.ToString(), (string)mult["factor"]);
            // On this API a signed-in player's sequence results are sent, not stored locally.
            Assert.Null(StatManager.GetStat(GameType.Minus));
        }

        [Fact]
        public void NewApi_Results_CommittedWithGameTopic_AndStoredLocally()
        {
            // Picks the profile row named UserToggle(Clone)#1 instead of the default row.
            Enter("maria@school.example", "maria123", "UserToggle(Clone)#1");
            Start("PlusMinus");
            Answer(Seq.Sum());
            Assert.True(Run(() => Asked("panel/homework/commit-seq")));
            Assert.True(Run(AnswerAsked));
            Exec("click GameCloseButton");

            Start("Multiply");
            var task = AnswerTask();
            // Each answered task gives one commit, so two are awaited.
            Assert.True(Run(() => Count("panel/homework/commit-seq") == 2));

            JArray commits = (JArray)ServerState()["commits"];
            Assert.Equal("S2", (string)commits[0]["fields"]["topic"]); // topic 0, named by the PlusMinus panel's buttons
            Assert.Equal("true", (string)commits[0]["fields"]["success"]);
            // The operation field holds the task as abacus number, " x ", factor.
            Assert.Contains(task.abacus + " x " + task.factor, (string)commits[1]["fields"]["operation"]);
            Assert.Single(StatManager.GetStat(GameType.PlusMinus).data);
            Assert.Single(StatManager.GetStat(GameType.Multiply).data);
            // Results on this path use only the homework commit, never the old stat endpoints.
            Assert.False(Asked("api/writeStat") || Asked("api/writeMultStat"));
        }
    }
}
