/*
 * Tests free practice on the school board, the olympiad and the AR card puzzle through the shared
 * harness. Each test signs in, clicks named scene objects and waits for conditions. It then checks
 * scene components, the local database and the fake server state. Wait turns a timed Run into an
 * assertion, and helpers such as OpenBoard and OpenAr sign in and click through to a scene before
 * returning the component under test. Puzzle pieces are clicked by slash paths, built by PathOf
 * with a #k suffix for same-named siblings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.GameHarness;

namespace Game.Tests
{
    /// <summary>J15 free practice on the school board, J16 olympiad, J17 AR card puzzle, run through the start.</summary>
    public class SchoolOlympiadArTests
    {
        /// <summary>
        /// Fails the test when the condition does not hold within the given seconds, 20 by default.
        /// </summary>
        static void Wait(Func<bool> until, float seconds = 20f) => Assert.True(Run(until, seconds));

        /// <summary>Signs in from the greeting screen with the account's first profile (or the row named).</summary>
        static void SignIn(string login, string password, string row = "UserToggle(Clone)")
        {
            Enter(login, password, row);
            // Sign-in counts as finished once the session's MaxTopicId differs from 2.
            Wait(() => Session.I.MaxTopicId != 2);
        }

        /// <summary>
        /// Reads the message of the first warning panel, so each popup check compares against the
        /// latest text shown there.
        /// </summary>
        static string PopupText => ((UIWarning)Singleton<PopupController>.I.warningPanels[0]).message.text;

        // ---------------------------------------------------------------- J15 school board

        static SchoolBoard OpenBoard(string login = "maria@school.example", string password = "maria123")
        {
            SignIn(login, password);
            Exec("click SchoolSign");
            Wait(() => Shown("SchoolBoardStartText"));
            Exec("click SchoolBoard");
            Wait(() => Shown("SchoolSubmitButton"));
            // Returns the first SchoolBoard in the scene once its submit button is shown.
            return UnityEngine.Object.FindObjectOfType<SchoolBoard>();
        }

        static AbacusController RoomAbacus => GameObject.Find("RoomAbacus").GetComponent<AbacusController>();

        /// <summary>
        /// The same submit button sends both the example and the answer, depending on which field
        /// the board has open.
        /// </summary>
        static void Submit(string field, string text)
        {
            Exec("type " + field + " " + text);
            Exec("click SchoolSubmitButton");
        }

        [Fact]
        public void J15_PupilWritesAnExample_AbacusWorksItOut_AnswerChecked()
        {
            var board = OpenBoard();
            // 31 + 12 = 43, which the abacus must show once the answer field opens.
            Submit("ExampleField", "31+12");
            Wait(() => Shown("EqualSign") && board.resultField.interactable);
            Assert.Equal(43, RoomAbacus.currentNumber);

            Submit("ResultField", "44");
            // 44 is one off, so the answer field turns the incorrect colour.
            Assert.Equal(board.incorrectColor, board.resultField.textComponent.color);
            // A wrong answer replays the example and opens the answer field again.
            Wait(() => board.resultField.text == "" && board.resultField.interactable);
            // The replay leaves the abacus on the same 43.
            Assert.Equal(43, RoomAbacus.currentNumber);

            Submit("ResultField", "43");
            Assert.Equal(board.correctColor, board.resultField.textComponent.color);
            // After the right answer the board returns to its start text, ready for a new example.
            Wait(() => Shown("SchoolBoardStartText"));
        }

        [Fact]
        public void Board_ExampleBeyondThePupilsTopic_IsRefusedWithPopup()
        {
            var board = OpenBoard();
            // Maria's topic is B2: 4+1 needs B1.
            Submit("ExampleField", "4+1");
            Wait(() => PopupText == Session.GetLanguageString("wrong_school_example"));
            // A refused example clears the field and keeps it editable, and the abacus stays at 0.
            Assert.Equal("", board.exampleField.text);
            Assert.True(board.exampleField.interactable);
            Assert.False(Shown("EqualSign"));
            Assert.Equal(0, RoomAbacus.currentNumber);
        }

        [Fact]
        public void Board_TypingSkipsSignsThePupilHasNotReached()
        {
            var board = OpenBoard();
            Exec("type ExampleField 3*1");
            // The multiplication sign is dropped as it is typed, so "3*1" becomes "31", which the
            // board then refuses.
            Assert.Equal("31", board.exampleField.text);
            Wait(() => PopupText == Session.GetLanguageString("wrong_school_example"));
        }

        [Fact]
        public void Board_MultiplicationByAnAllowedMultiplier_IsPlayed_OthersRefused()
        {
            // The teacher account is used because its topic allows multiplication.
            var board = OpenBoard("teacher@school.example", "teacher123");
            Submit("ExampleField", "4*13");
            Wait(() => PopupText == Session.GetLanguageString("wrong_school_example") && board.exampleField.interactable);
            Submit("ExampleField", "4*12");
            Wait(() => Shown("EqualSign") && board.resultField.interactable);
            // 4 × 12 = 48 is played on the abacus; 4 × 13 above was refused.
            Assert.Equal(48, RoomAbacus.currentNumber);
        }

        [Fact]
        public void Board_EmptyAnswer_AsksForOne()
        {
            var board = OpenBoard();
            Submit("ExampleField", "3+1");
            Wait(() => Shown("EqualSign") && board.resultField.interactable);
            // Submitting with the answer field empty brings up the popup, and the answer field and
            // the submit button both stay available.
            Exec("click SchoolSubmitButton");
            Wait(() => PopupText == Session.GetLanguageString("empty_school_answer"));
            Assert.True(board.resultField.interactable);
            Assert.True(Shown("SchoolSubmitButton"));
        }

        // ---------------------------------------------------------------- J16 olympiad

        static UIOlympicInput Pad => Singleton<UIPrimeController>.I.olympicInputPanel;

        [Fact]
        public void J16_PupilPlaysTheOlympiad_ResultsReachServerAndLocalLadder()
        {
            SignIn("maria@school.example", "maria123");
            // Maria led level 1 yesterday.
            Wait(() => PopupText.StartsWith(Session.GetLanguageString("olympic_champion_notification").Split('{')[0])
                && PopupText.EndsWith(Session.GetLanguageString("topicLevel1") + ", " + DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy")));
            Exec("click StandardGamesButton");
            Exec("click Olympiad");
            Wait(() => Shown("SorobanPanel"));
            Exec("click StartButton");
            // A tap on the pad and a look at the ladder during the first countdown; the ladder's rows go when it reopens.
            Assert.DoesNotContain("Exception", Exec("click Answer1"));
            var ladder = Singleton<UIPrimeController>.I.olympicLadder;
            Exec("click OlympicStatsButton");
            // The ladder opened during the countdown shows three rows before this game.
            Wait(() => ladder.GetComponentsInChildren<UILadderItem>().Length == 3);
            Exec("click LadderCloseButton");

            var manager = UnityEngine.Object.FindObjectOfType<OlympicManager>();
            // The private task sequence is read so that its sum gives the right answer.
            var sequence = typeof(OlympicManager).GetField("sequence", BindingFlags.Instance | BindingFlags.NonPublic);
            int right = 0;
            // Even tasks are answered right and odd ones wrong, so the ten tasks give right = 5.
            for (int task = 0; task < 10; task++)
            {
                string answer = null;
                List<string> labels = null;
                // The task's numbers have been shown and the pad offers the answers.
                Wait(() => Shown("OlympicInputPanel") && Pad.MyObject != null && Pad.IsInteractable
                    && (labels = Pad.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList())
                        .Contains(answer = ((int[])sequence.GetValue(manager)).Sum().ToString()), 30);
                // Exactly one button may carry the right answer.
                Assert.Single(labels, answer);
                // Odd tasks click the first label that is not the answer.
                int button = task % 2 == 0 ? labels.IndexOf(answer) : labels.FindIndex(l => l != answer);
                right += task % 2 == 0 ? 1 : 0;
                Exec("click Answer" + (button + 1));
                // The pad locks after an answer; waiting for that keeps the next wait from seeing
                // the same task again.
                Wait(() => !Pad.IsInteractable);
            }

            // One row is added once the game is over, so the ladder now has four.
            Wait(() => ladder.GetComponentsInChildren<UILadderItem>().Length == 4, 30);
            var rows = ladder.GetComponentsInChildren<UILadderItem>().Select(r => r.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToArray()).ToList();
            Assert.Equal(new[] { "", "Maria Petrova", "19" }, rows[0].Take(3));
            Assert.Equal(new[] { "Taras Bondar", "Lena Moroz", "Maria Petrova" }, rows.Skip(1).Select(r => r[1]));
            // The last row's score must equal the count of right answers, 5.
            Assert.Equal(right.ToString(), rows[3][2]);
            // The local database's level-1 ladder must hold the same player and score.
            Assert.Contains(Singleton<DBManager>.I.GetOlympicLadder(1), r => (string)r[0] == "Maria Petrova" && Convert.ToInt32(r[1]) == right);
        }

        [Fact]
        public void OlympiadPlayTime_SentWithAPoint_InACommaCulture()
        {
            SignIn("maria@school.example", "maria123");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // ru-RU writes decimals with a comma, which is the case the point-formatted upload is
            // tested against.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                bool saved = false;
                Api.OlympiadApi.WriteStat(1, 3, 10.5f, result => saved = true);
                Wait(() => saved);
            }
            finally
            {
                // The culture is restored even when the wait fails, so later tests keep their
                // formatting.
                CultureInfo.CurrentCulture = culture;
            }
            // A play time of 10.5 s over 3 answers must arrive as an average of 3.5.
            Assert.Contains(ServerState()["olympiad"], r => (int?)r["user"] == 101 && (double)r["answer_avg_time"] == 3.5);
        }

        [Fact]
        public void OlympicPad_RightAnswerLandsOnEveryButton_TheLastOneToo()
        {
            Boot();
            Wait(() => Shown("GreetingsButton"));
            // The pad is switched on directly, without a sign-in or a game, to test where it
            // places the answer.
            Pad.gameObject.SetActive(true);
            Wait(() => Pad.MyObject != null);
            var seen = new bool[6];
            // 300 rounds give every one of the six buttons the chance to carry the answer at least
            // once.
            for (int i = 0; i < 300; i++)
            {
                Pad.SetCorrectAnswer(357);
                var labels = Pad.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();
                // All six labels must differ, so the right answer appears exactly once.
                Assert.Equal(6, labels.Distinct().Count());
                seen[labels.IndexOf("357")] = true;
            }
            Assert.All(seen, Assert.True);
        }

        [Fact]
        public void OldApi_LadderComesFromGetOlympiadInfo()
        {
            SignIn("anna", "anna123");
            OlympicStatisticsRequest stat = null;
            // The old API asks for the level-2 statistics; the ladder must come from the
            // getOlympiadInfo call.
            Session.I.RequestOlympicStat(s => stat = s, 2);
            Wait(() => stat != null);
            Assert.True(Asked("api/getOlympiadInfo"));
            Assert.Equal("Danylo Kravets", stat.leader_last_day.user.name);
            Assert.Equal(new[] { "Iryna Hnatiuk" }, stat.students.Select(s => s.user.name));
        }

        // ---------------------------------------------------------------- J17 AR card puzzle

        /// <summary>Maria opens the AR scene with the AR button; with oldApi anna, who has no button, by the call it makes.</summary>
        static Jigsaw OpenAr(bool oldApi = false)
        {
            SignIn(oldApi ? "anna" : "maria@school.example", oldApi ? "anna123" : "maria123");
            if (oldApi)
                Exec("call Session LoadAR");
            else
            {
                Wait(() => Session.I.ArCityEnable); // the AR button needs the access answer
                Exec("click StandardGamesButton");
                Exec("click PlusMinus");
                Wait(() => Shown("ARButton"));
                Exec("click ARButton");
            }
            // The puzzle is ready once the Jigsaw holds six piece children.
            Wait(() => Jigsaw.Instance != null && Jigsaw.Instance.transform.childCount == 6);
            return Jigsaw.Instance;
        }

        static string PathOf(Transform t)
        {
            // A root object is named alone; any other object gets its parent's path in front.
            if (t.parent == null)
                return t.name;
            var same = Enumerable.Range(0, t.parent.childCount).Select(t.parent.GetChild).Where(c => c.name == t.name).ToList();
            // A name shared by several siblings gets a 1-based index, e.g. the third of three
            // "Piece" siblings becomes "Piece#3"; a name used once gets no suffix.
            return PathOf(t.parent) + "/" + (same.Count > 1 ? t.name + "#" + (same.IndexOf(t) + 1) : t.name);
        }

        /// <summary>Picks the piece up, with table puts the pointer on the puzzle table, and drops it.</summary>
        static void Move(Piece piece, bool table = false)
        {
            var controller = piece.pieceObj.GetComponent<JPieceController>();
            Exec("click " + PathOf(piece.pieceObj.transform));
            // The first click picks the piece up; dropping before drag is set would not move it.
            Wait(() => controller.drag);
            if (table)
            {
                Exec("click PuzzleTable");
                // A piece on the table sits at x = 0 and z = 0, which is how the test knows the
                // pointer is over the table.
                Wait(() => piece.pieceObj.transform.position.x == 0 && piece.pieceObj.transform.position.z == 0);
            }
            Exec("click " + PathOf(piece.pieceObj.transform));
            Wait(() => !controller.drag);
        }

        /// <summary>Right answers reported to the server open pieces of the current card; the puzzle then asks again.</summary>
        static void EarnPieces(Jigsaw jigsaw, int count)
        {
            // Right answers are posted straight to the fake server with the session token. .Result
            // blocks until each post is answered, and EnsureSuccessStatusCode throws on an error
            // status.
            using (var http = new HttpClient())
                for (int i = 0; i < count; i++)
                    http.PostAsync(Server.Url + "api/writeStat", new FormUrlEncodedContent(new Dictionary<string, string> { ["token"] = Session.I.Token, ["result"] = "1" }))
                        .Result.EnsureSuccessStatusCode();
            var old = jigsaw.Pieces;
            Exec("call PuzzleManager UpdatePuzzle");
            // The puzzle replaces its Pieces array when it rebuilds, so a new reference shows the
            // update has landed.
            Wait(() => jigsaw.Pieces != old);
            // Run with a condition that never holds just lets 0.2 s of frames pass so the new
            // pieces can settle.
            Run(() => false, 0.2f);
        }

        [Fact]
        public void J17_PupilOpensThePuzzle_PiecesShownAsOpened_FittingPiecesSnap()
        {
            var jigsaw = OpenAr();
            var pieces = jigsaw.Pieces;
            // Card c2: pieces 0 and 2 open.
            Assert.Equal(new[] { true, false, true, false, false, false }, Enumerable.Range(0, 6).Select(i => jigsaw.transform.GetChild(i).gameObject.activeSelf));
            // Pieces are laid out row by row, so piece [0, 2] is child 2.
            Assert.Same(pieces[0, 2].pieceObj, jigsaw.transform.GetChild(2).gameObject);
            Assert.Contains("CloseButton/ExitButtonText: Text \"Close\"", Exec("show"));

            // Dropping the piece in place joins it to its right and bottom neighbours.
            Move(pieces[0, 0]);
            Assert.Same(pieces[0, 1], pieces[0, 0].rightConnect);
            Assert.Same(pieces[1, 0], pieces[0, 0].bottomConnect);
            // The joined piece sits 9.9 units in z above its bottom neighbour, checked to 3
            // decimal places.
            Assert.Equal(pieces[1, 0].pieceObj.transform.position.z + 9.9f, pieces[0, 0].pieceObj.transform.position.z, 3);

            // Taken away to the table, it leaves its neighbours.
            Move(pieces[0, 0], table: true);
            Assert.Null(pieces[0, 0].rightConnect);
            Assert.Null(pieces[0, 1].leftConnect);
        }

        [Fact]
        public void CardChange_RemovesThePiecesOfTheOldCard()
        {
            var jigsaw = OpenAr(oldApi: true);
            var oldPieces = Enumerable.Range(0, 6).Select(i => jigsaw.transform.GetChild(i).gameObject).ToList();
            EarnPieces(jigsaw, 1);
            // Unity's overloaded == reports destroyed objects as null, so every piece of the old
            // card must be gone.
            Assert.All(oldPieces, p => Assert.True(p == null));
            Assert.Equal(6, jigsaw.transform.childCount);
            // The third piece of c1 is open now, on the new pieces.
            Assert.Same(jigsaw.Pieces[0, 2].pieceObj, jigsaw.transform.GetChild(2).gameObject);
            // On the new card, pieces 0 to 3 are open and 4 and 5 are closed.
            Assert.Equal(new[] { true, true, true, true, false, false }, Enumerable.Range(0, 6).Select(i => jigsaw.transform.GetChild(i).gameObject.activeSelf));
        }

        [Fact]
        public void AssembledCard_IsReportedSolved()
        {
            var jigsaw = OpenAr();
            // Four earned pieces open all six pieces of the card.
            EarnPieces(jigsaw, 4);
            var pieces = jigsaw.Pieces;
            Assert.All(pieces.Cast<Piece>(), p => Assert.True(p.pieceObj.activeInHierarchy));
            Move(pieces[0, 1], table: true);
            // Taken to the table, the piece still keeps its bottom neighbour.
            Assert.Same(pieces[1, 1], pieces[0, 1].bottomConnect);
            Assert.DoesNotContain("Jigsaw solved!", Exec("show"));
            Move(pieces[0, 0]);
            Move(pieces[0, 2]);
            Run(() => false, 0.1f);
            // Joining the last two pieces completes the card, and the solved button appears after
            // a short wait.
            Assert.Contains("GUI button \"Jigsaw solved!\"", Exec("show"));
        }

        [Fact]
        public void PupilWithoutCards_GetsArUnavailablePopup()
        {
            // Ivan, Maria's fourth profile, has the AR button but no cards.
            SignIn("maria@school.example", "maria123", "UserToggle(Clone)#4");
            Wait(() => Session.I.ArCityEnable);
            Exec("click StandardGamesButton");
            Exec("click PlusMinus");
            // The AR button is shown even though the session reports AR as unavailable for this
            // profile.
            Wait(() => Shown("UI/ARCallPanel/ARButton") && !Session.I.IsARAvailable);
            Exec("click ARButton");
            Wait(() => PopupText == Session.GetLanguageString("ar_unavailable"));
            // A one-second wait gives a wrongly started AR scene time to load before the check
            // that none exists.
            Run(() => false, 1f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<PuzzleManager>());
        }
    }
}
