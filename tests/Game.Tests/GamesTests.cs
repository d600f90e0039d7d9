using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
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
        private static UINumpadInput Pad => Singleton<UIPrimeController>.I.numpadPanel;
        private static int[] Seq => Singleton<UIPrimeController>.I.sorobanGamePanel.GetSeq();
        private static bool AnswerAsked() => Pad.gameObject.activeInHierarchy && Pad.IsInteractable;
        private static bool Interactable(string path) => GameObject.Find(path).GetComponent<Button>().interactable;
        private static string Text(string path) => GameObject.Find(path)?.GetComponent<TMP_Text>().text;
        private static int Count(string path) { lock (Requests) return Requests.Count(r => r.Contains(" /" + path + " ")); }
        private static JObject ServerState() { using (var c = new HttpClient()) return JObject.Parse(c.GetStringAsync(Server.Url + "_state").Result); }

        // Boots and enters as a guest, or signs in and picks the row; ends on the standard games.
        private static void Enter(string login = null, string password = null, string row = "UserToggle(Clone)")
        {
            Boot();
            Assert.True(Run(() => Shown("UI/GreetingsPanel")));
            Exec("click GreetingsButton");
            if (login == null)
                Exec("click GuestButton");
            else
            {
                Exec("click UserButton");
                Exec("type LoginInput " + login);
                Exec("type PasswordInput " + password);
                Exec("click AuthorizationEnterButton");
                Assert.True(Run(() => Shown("UserToggle(Clone)")));
                Exec("click " + row);
            }
            Assert.True(Run(() => Shown("UI/GameTypePanel") && Shown("GameSelection")));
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
            Run(() => false, 0.5f); // the topic limits asked again on opening
        }

        // The task as the pupil sees it: the number on the abacus (once its beads have moved) and "x factor".
        private static (int abacus, int factor) ShownTask()
        {
            Engine.RunFor(1f);
            return (Singleton<DisplayController>.I.abacus.currentNumber, int.Parse(Text("UI/SorobanMultiplyPanel/TaskText").Substring(2)));
        }

        private static void Answer(int n)
        {
            foreach (char c in n.ToString())
                Exec("click " + (c == '-' ? "NumMinus" : "Num" + c));
            Exec("click NumSubmit");
        }

        [Fact]
        public void J8_SignedInPupil_ChoosesTopicsForPlusMinusPlusGuessNumber_InGameSettings()
        {
            Enter("anna", "anna123"); // topic limit 12
            OpenGear("PlusMinus");
            Assert.True(Interactable("UIThemesManager/PlusMinusThemes/Theme12"));
            Assert.False(Interactable("UIThemesManager/PlusMinusThemes/Theme13"));
            Assert.False(Shown("UIThemesManager/AdditionalOptions")); // a pupil has the default role
            Exec("click PlusMinusThemes/Theme12");
            Exec("click PlusMinusThemes/SubmitThemesButton");
            Exec("click PlusMinusThemes/Theme3");
            Exec("click PlusMinusThemes/SubmitThemesButton");
            Assert.Equal(new[] { 12, 3 }, Settings.ThemeIds);
            Assert.True(Shown("UI/SorobanPanel") && !Shown("UIThemesManager/PlusMinusThemes"));

            OpenGear("Plus");
            Assert.Equal(new[] { 0 }, Settings.ThemeIds);
            Assert.False(Interactable("UIThemesManager/PlusOrMinusThemes/Theme1"));
            Exec("click PlusOrMinusThemes/Theme0");
            Exec("click PlusOrMinusThemes/SubmitThemesButton");
            Exec("click PlusOrMinusThemes/OneStringButton");
            Exec("click PlusOrMinusThemes/SubmitThemesButton");
            Assert.True(Settings.OneString);
            Assert.Equal(Capacity.One, Settings.Capacity);

            OpenGear("GuessNumber");
            foreach (int id in new[] { 3, 5, 5, 3 }) // 5 on and off again; 3 stays: at least two stay chosen
                Exec("click GuessNumberThemes/Theme" + id);
            Assert.Equal(new[] { 0, 3 }, Settings.ThemeIds);
            Exec("click GuessNumberThemes/SubmitThemesButton");
            Assert.True(Shown("UI/GuessNumberPanel"));
        }

        [Fact]
        public void J8_Guest_TopicsAboveLimitCannotBeChosen()
        {
            Enter();
            OpenGear("PlusMinus");
            Assert.True(Interactable("UIThemesManager/PlusMinusThemes/Theme3"));
            Assert.False(Interactable("UIThemesManager/PlusMinusThemes/Theme4"));
            Exec("click PlusMinusThemes/Theme6");
            Assert.Equal(new[] { 0 }, Settings.ThemeIds);
        }

        [Fact]
        public void J8_NonDefaultRole_ExtraOptionsInGameSettings()
        {
            Enter("teacher", "teach123");
            OpenGear("PlusMinus");
            Assert.True(Shown("UIThemesManager/AdditionalOptions"));
            Exec("click PlusMinusThemes/Theme20");
            Exec("click PlusMinusThemes/SubmitThemesButton");
            foreach (string name in new[] { "PlusMinusThemes/Theme12", "RoundingToggle", "HundredToggle", "RandomButton", "PlusMinusThemes/SubmitThemesButton" })
                Exec("click " + name);
            Assert.Equal(new[] { 20, 12 }, Settings.ThemeIds);
            Assert.Equal(("rounding", "hundred", true), (Settings.OptypeStr, Settings.OpnumStr, Settings.RandomNumbers));
        }

        [Fact]
        public void J9_Guest_NumbersShownInTime_RightAndWrongAnswers_StoredLocally_RoundEnds()
        {
            Enter();
            Touch("PlusMinus");
            var shown = new List<(float time, string text)>();
            Action<float> watch = dt =>
            {
                string t = Text("DisplayController/Board/NumberText");
                if (!string.IsNullOrEmpty(t) && (shown.Count == 0 || shown[shown.Count - 1].text != t))
                    shown.Add((Time.time, t));
            };
            Engine.Frame += watch;
            try
            {
                Exec("click StartButton");
                Assert.True(Run(AnswerAsked));
            }
            finally
            {
                Engine.Frame -= watch;
            }
            int[] seq = Seq;
            Assert.True(Asked("api/getDedSeq"));
            Assert.Equal(seq.Select((n, i) => i > 0 && n >= 0 ? "+" + n : n.ToString()).Append("="), shown.Select(s => s.text));
            for (int i = 0; i < seq.Length; i++) // each number stays Speed seconds (1 s)
                Assert.InRange(shown[i + 1].time - shown[i].time, 0.95f, 1.6f);

            Assert.True(S.IsWinStreakBonus); // streak 0
            Answer(seq.Sum());
            Assert.True(Run(AnswerAsked));
            Assert.False(S.IsWinStreakBonus); // streak 1
            seq = Seq;
            int asked = Count("api/getDedSeq");
            Answer(seq.Sum() + 1);
            Assert.True(Run(AnswerAsked));
            Assert.Equal(seq, Seq); // the same sequence again, not asked anew
            Assert.Equal(asked, Count("api/getDedSeq"));
            Assert.True(S.IsWinStreakBonus); // back to 0

            for (int i = 0; i < 4; i++)
            {
                Answer(Seq.Sum());
                Assert.True(Run(() => AnswerAsked() || Shown("DisplayController/ManualStarter")));
            }
            Assert.True(Shown("UI/SorobanPanel") && !Shown("UI/SorobanGamePanel"));
            string[] results = StatManager.GetStat(GameType.PlusMinus).data.Select(d => d.fields[6]).ToArray();
            Assert.Equal(new[] { "1", "0", "1", "1", "1", "1" }, results);
            Assert.False(Asked("api/writeStat") || Asked("panel/homework/commit-seq"));
        }

        [Fact]
        public void J9_InternalStart_PlaysGeneratedSequence()
        {
            Enter();
            Touch("PlusMinus");
            Exec("click StartInternalButton");
            Assert.True(Run(AnswerAsked));
            Assert.NotEmpty(Seq);
            Assert.True(S.IsBusyPlaying);
            Answer(Seq.Sum());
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
                return got.Single().sequence.Select(int.Parse).ToArray();
            }
            for (int i = 0; i < 5; i++)
            {
                Assert.All(Make(Capacity.One, "", ""), t => Assert.InRange(Math.Abs(t), 1, 2)); // topic 0 is S2
                Assert.All(Make(Capacity.Two, "Rounding", "fifty"), t => Assert.Equal(0, t % 10));
                Assert.All(Make(Capacity.Two, "symmetry", "hundred"), t => Assert.Equal(0, t % 11));
            }
        }

        [Fact]
        public void SequenceRequest_EmptyReply_AskedAgain_AnsweredOnce()
        {
            Enter();
            var listener = new HttpListener();
            string url = Server.Url.Replace(Server.Port.ToString(), (Server.Port + 1).ToString());
            listener.Prefixes.Add(url);
            listener.Start();
            int requests = 0;
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(requests++ == 0 ? "{}" : "{\"sequence\":[\"3\",\"-1\"]}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            string old = Api.ApiHelper.OldServerUrl;
            Api.ApiHelper.OldServerUrl = url;
            try
            {
                var got = new List<SequenceResponse>();
                S.RequestSorobanSequence(new[] { 0 }, GameType.PlusMinus, 2, Capacity.One, "", "", false, got.Add);
                Assert.True(Run(() => got.Count > 0));
                Run(() => false, 0.5f);
                Assert.Equal(2, requests);
                Assert.Equal(new[] { "3", "-1" }, got.Single().sequence);
            }
            finally
            {
                Api.ApiHelper.OldServerUrl = old;
                listener.Close();
            }
        }

        [Fact]
        public void J10_Guest_RightWrongAndRoundEnd_StoredLocallyAsMultiply()
        {
            Enter();
            Touch("Multiply");
            Exec("click StartButton");
            Assert.True(Run(AnswerAsked));
            Assert.True(Asked("api/getMultSeq"));
            var task = ShownTask();
            Assert.Equal(2, task.factor); // topic 0 is the factor 2
            Assert.InRange(task.abacus, 1, 9);
            var animator = Singleton<SorobanAnimator>.I.GetComponent<Animator>();
            Answer(task.abacus * task.factor);
            Assert.Equal("right", Singleton<AudioController>.I.ASource.clip.name);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Happy"));
            Assert.True(Run(AnswerAsked));

            int asked = Count("api/getMultSeq");
            Answer(0);
            Assert.Equal("wrong", Singleton<AudioController>.I.ASource.clip.name);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Angry"));
            Assert.True(Run(AnswerAsked));
            Assert.Equal(asked, Count("api/getMultSeq")); // the same task again

            for (int i = 0; i < 4; i++)
            {
                task = ShownTask();
                Answer(task.abacus * task.factor);
                Assert.True(Run(() => AnswerAsked() || Shown("DisplayController/ManualStarter")));
            }
            Assert.True(Shown("DisplayController/ManualStarter"));
            Assert.Equal(5, StatManager.GetStat(GameType.Multiply).data.Length); // right answers only
            Assert.False(Asked("api/writeMultStat") || Asked("panel/homework/commit-seq"));
        }

        [Fact]
        public void OldApi_SequenceResultWithItsNumbers_MultiplicationResult_ToServer()
        {
            Enter("anna", "anna123");
            Touch("Minus");
            Exec("click StartButton");
            Assert.True(Run(AnswerAsked));
            Assert.True(Asked("api/getFlashSeq"));
            int[] seq = Seq;
            Assert.All(seq.Skip(1), t => Assert.True(t < 0));
            Answer(seq.Sum());
            Assert.True(Run(() => Asked("api/writeStat")));
            Assert.True(Run(AnswerAsked));

            Exec("click GameCloseButton");
            Exec("click SorobanBackButton");
            Touch("Multiply");
            Exec("click StartButton");
            Assert.True(Run(AnswerAsked));
            Exec("click MultiplyCloseButton");
            Assert.False(Asked("api/writeMultStat"));

            JObject written = (JObject)ServerState()["results"].Single()["fields"];
            Assert.Equal(("2", "1", string.Join(",", seq)), ((string)written["type"], (string)written["result"], ((string)written["sequence"]).Replace(" ", "").Trim('[', ']').Replace("\"", "")));
            Assert.Null(StatManager.GetStat(GameType.Minus));
        }

        [Fact]
        public void NewApi_Results_CommittedWithGameTopic_AndStoredLocally()
        {
            Enter("maria@school.example", "maria123", "UserToggle(Clone)#1");
            Touch("Plus");
            Exec("click StartButton");
            Assert.True(Run(AnswerAsked));
            Answer(Seq.Sum());
            Assert.True(Run(() => Asked("panel/homework/commit-seq")));
            Assert.True(Run(AnswerAsked));
            Exec("click GameCloseButton");

            Touch("Multiply");
            Exec("click StartButton");
            Assert.True(Run(AnswerAsked));
            var task = ShownTask();
            Answer(task.abacus * task.factor);
            Assert.True(Run(() => Count("panel/homework/commit-seq") == 2));

            JArray commits = (JArray)ServerState()["commits"];
            Assert.Equal("F9", (string)commits[0]["fields"]["topic"]); // Plus topic 0, named by the Plus panel's buttons
            Assert.Equal("true", (string)commits[0]["fields"]["success"]);
            Assert.Contains(task.abacus + " x " + task.factor, (string)commits[1]["fields"]["operation"]);
            Assert.Single(StatManager.GetStat(GameType.Plus).data);
            Assert.Single(StatManager.GetStat(GameType.Multiply).data);
            Assert.False(Asked("api/writeStat") || Asked("api/writeMultStat"));
        }
    }
}
