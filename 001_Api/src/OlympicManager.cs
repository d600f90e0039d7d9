using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Runs the olympiad: a fixed number of sequences at the pupil's olympiad level, each answered on
/// the six-answer pad of UIOlympicPanel. Every answer and the total (right answers, time spent
/// answering) are reported, the total is kept in the local ladder, and the ladder then shows.
/// The game and pad handed to OnStartGame are not used: the olympiad has its own checks and pad.
/// </summary>
public class OlympicManager : MonoBehaviour, IGameStarter, ICallback, ISubmitAcceptor
{
	[SerializeField] private TMP_InputField answerInput;
	[SerializeField] private int tasksCount = 10;
	[SerializeField] private int actions = 5;
	[SerializeField] private float speed = 1f;

	private readonly ActiveCallbacks activeCallbacks = new ActiveCallbacks();
	private UIOlympicPanel panel;
	private Action<Vector2> onEnd;
	private int[] sequence = new int[0];
	private int tasksLeft;
	private int correctAnswers;
	private float playTime;
	private float answerStart;
	private bool waitingForAnswer;
	private bool waitingForCallbacks;

	/// <summary>
	/// The pupil's olympiad level (GameHelper.CalculateOlympicId of the topic reached).
	/// </summary>
	public int OlympicId
	{
		get { return GameHelper.CalculateOlympicId(Singleton<Session>.I.MaxTopicId); }
	}

	private INumpadInput Pad => panel.Numpad;

	public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<Vector2> onEnd)
	{
		this.onEnd = onEnd;
		panel = Singleton<UIPrimeController>.I.GoOlympic();
		panel.ResetHints();

		activeCallbacks.Reset();
		tasksLeft = tasksCount;
		correctAnswers = 0;
		playTime = 0;
		NextTask();
	}

	public void OnSubmit()
	{
		if (!waitingForAnswer)
			return;

		waitingForAnswer = false;
		Pad.IsInteractable = false;
		playTime += Time.time - answerStart;

		bool correct = int.TryParse(answerInput.text, out int answer) && answer == sequence.Sum();
		if (correct)
		{
			correctAnswers++;
		}
		answerInput.textComponent.color = correct ? Color.green : Color.red;

		waitingForCallbacks = true;
		activeCallbacks.Add(CallbackAction.DataSave);
		Singleton<Session>.I.RequestWriteOlympicSingleResult(this, correct);

		activeCallbacks.Add(CallbackAction.Animation);
		if (correct)
		{
			Singleton<AudioController>.I.PlayCorrectAnswer();
			Singleton<SorobanAnimator>.I.Happy(this);
		}
		else
		{
			Singleton<AudioController>.I.PlayWrongAnswer();
			Singleton<SorobanAnimator>.I.Angry(this);
		}
	}

	/// <summary>
	/// When the answer's report and animation are both done, the next task or the end follows.
	/// </summary>
	public void Notify(bool success, CallbackAction action)
	{
		if (!activeCallbacks.Finish(action) || !waitingForCallbacks || activeCallbacks.IsNotEmpty())
			return;

		waitingForCallbacks = false;
		tasksLeft--;
		if (tasksLeft > 0)
		{
			NextTask();
		}
		else
		{
			Finish();
		}
	}

	private void NextTask()
	{
		panel.ShowGameCount(tasksLeft);
		// The pupil's main topic, three-digit numbers at the highest level.
		int[] themeIds = { Mathf.Min(Singleton<Session>.I.MaxTopicId, 24) };
		Capacity capacity = OlympicId == 5 ? Capacity.Three : Capacity.One;
		Singleton<Session>.I.RequestSorobanSequence(themeIds, GameType.PlusMinus, actions, capacity, string.Empty, string.Empty, false,
			response => StartCoroutine(ShowSequence(SorobanUtility.ParseSequenceStr(response.sequence))));
	}

	private IEnumerator ShowSequence(int[] numbers)
	{
		sequence = numbers;
		answerInput.text = string.Empty;
		answerInput.textComponent.color = Color.black;

		Singleton<DisplayController>.I.GoNumericGame();
		BoardController board = Singleton<DisplayController>.I.board;
		board.SetNumberString(string.Empty);

		AudioController audio = Singleton<AudioController>.I;
		yield return new WaitForSeconds(0.5f);
		audio.PlayShortBeep();
		yield return new WaitForSeconds(1f);
		audio.PlayShortBeep();
		yield return new WaitForSeconds(1f);
		audio.PlayLongBeep();

		for (int i = 0; i < sequence.Length; i++)
		{
			board.SetNumberString(i > 0 && sequence[i] >= 0 ? "+" + sequence[i] : sequence[i].ToString());
			yield return new WaitForSeconds(speed);
		}
		board.SetNumberString("=");

		Pad.Init(answerInput, this);
		Pad.SetCorrectAnswer(sequence.Sum());
		answerStart = Time.time;
		activeCallbacks.Add(CallbackAction.Start);
		waitingForAnswer = true;
	}

	/// <summary>
	/// Reports the total (new API: olympiad stat; old API: saveOlympiadInfo), keeps it in the local
	/// ladder, then shows the ladder.
	/// </summary>
	private void Finish()
	{
		Singleton<Session>.I.PlayingStopped();
		Pad.MyObject.SetActive(false);
		Singleton<DisplayController>.I.GoSettings();

		int olympicId = OlympicId;
		Singleton<DBManager>.I.InsertOlympicScore(olympicId, correctAnswers, playTime);
		if (Session.IsNewApi)
		{
			Api.OlympiadApi.WriteStat(olympicId, correctAnswers, playTime, payload => panel.OlympicStats());
		}
		else
		{
			Singleton<Session>.I.RequestWriteOlympicTotalResult(panel.OlympicStats, olympicId, correctAnswers, playTime);
		}

		Action<Vector2> callback = onEnd;
		onEnd = null;
		callback?.Invoke(new Vector2(correctAnswers, tasksCount));
	}
}
