using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Screen and host of the multiplication drill: asks for each task, shows the number on the abacus
/// and the factor here, takes the answer from the number pad and hands it to the game, and goes on
/// only when the result save and the animations of the answer have all reported back. In auto
/// homework a first wrong answer may be tried again (the another-try panel).
/// </summary>
public class UISorobanMultiplyPanel : Replay, IReusable, ICallback, ISubmitAcceptor, IGameStarter
{
	private const string BLINK_METHOD = nameof(BlinkRepeat);
	private const float BLINK_INTERVAL = 0.5f;

	[SerializeField] private TextMeshProUGUI taskText;
	[SerializeField] private TextMeshProUGUI repeatText;
	[SerializeField] private TMP_InputField answerInput;
	[SerializeField] private RectTransform anotherTryPanel;

	private readonly ActiveCallbacks activeCallbacks = new ActiveCallbacks();
	private IGame game;
	private INumpadInput numpad;
	private Action<Vector2> onEnd;
	private GameSettings gameSettings;
	private AbacusController abacus;

	private SequenceMultiplyResponse currentResponse;
	private int gameCount;
	private Coroutine showTaskCrt;
	private bool waitingForAnswer;
	private bool waitingForCallbacks;
	private int answerTime;
	private bool canReplay;
	private bool tryAgain;

	/// <summary>
	/// True until the first wrong answer of a task has been dealt with.
	/// </summary>
	public override bool IsReplay
	{
		get { return canReplay; }
	}

	/// <summary>
	/// Opens the panel without a running game.
	/// </summary>
	public void Init(UINumpadInput numpadInput)
	{
		numpad = numpadInput;
		taskText.text = string.Empty;
		answerInput.text = string.Empty;
		answerInput.interactable = false;
		HideAllSubPanels();
	}

	public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<Vector2> onEnd)
	{
		this.game = game;
		numpad = numpadInput;
		this.onEnd = onEnd;

		gameSettings = Singleton<DisplayController>.I.gameSettings;
		abacus = Singleton<DisplayController>.I.abacus;
		gameCount = gameSettings.GameCount;
		activeCallbacks.Reset();
		currentResponse = null;
		HideAllSubPanels();

		Singleton<UIPrimeController>.I.GoTimerPanel(Singleton<Session>.I.IsHomeworkSet);
		NextGame();
	}

	/// <summary>
	/// Asks for a task with one of the chosen factors (topic ids index MULTIPLY_TOPICS).
	/// </summary>
	public void NextGame()
	{
		canReplay = true;
		int[] factors = gameSettings.ThemeIds.Select(id => SorobanUtility.MULTIPLY_TOPICS[id]).ToArray();
		Singleton<Session>.I.RequestMultiplicationSequence(factors, (int)gameSettings.Capacity, SequenceReceived);
	}

	/// <summary>
	/// Shows a task; getting the current one again means it is repeated after a wrong answer, which
	/// the blinking repeat text tells. No reply (server unreachable) asks again.
	/// </summary>
	public void SequenceReceived(SequenceMultiplyResponse response)
	{
		if (response == null)
		{
			Invoke(nameof(NextGame), 3f);
			return;
		}

		bool repeat = response == currentResponse;
		currentResponse = response;

		CancelInvoke(BLINK_METHOD);
		repeatText.gameObject.SetActive(repeat);
		if (repeat)
		{
			Invoke(BLINK_METHOD, BLINK_INTERVAL);
		}

		answerInput.text = string.Empty;
		answerInput.textComponent.color = Color.black;
		answerInput.interactable = true;
		answerInput.readOnly = false;
		taskText.text = "x " + response.factor;

		if (showTaskCrt != null)
		{
			StopCoroutine(showTaskCrt);
		}
		Singleton<DisplayController>.I.GoAbacusGame();
		showTaskCrt = StartCoroutine(ShowTask(response.abacus, gameSettings.ShowTime));

		game.Init(this, gameSettings, activeCallbacks, response, abacus, showTaskCrt, repeatText, answerInput, BLINK_METHOD, anotherTryPanel);

		numpad.Init(answerInput, this);
		numpad.SetCorrectAnswer(response.abacus * response.factor);
		activeCallbacks.Add(CallbackAction.Start);
		Singleton<Session>.I.StartTimer();
		waitingForAnswer = true;
	}

	public void OnSubmit()
	{
		if (!waitingForAnswer)
			return;

		waitingForAnswer = false;
		numpad.IsInteractable = false;
		answerInput.interactable = false;
		answerTime = (int)(Time.time - activeCallbacks.StartAction.y);
		waitingForCallbacks = true;
		game.ConfirmAnswer(answerTime);
	}

	/// <summary>
	/// When the last pending save or animation of the answer has reported, the game goes on, or
	/// the task is shown again after "another try".
	/// </summary>
	public void Notify(bool success, CallbackAction action)
	{
		if (!activeCallbacks.Finish(action))
			return;
		ContinueWhenDone();
	}

	/// <summary>
	/// Ends the round and goes back to the settings; gameStat goes to the starter's callback.
	/// </summary>
	public void Finish(Vector2 gameStat)
	{
		CancelInvoke(BLINK_METHOD);
		CancelInvoke(nameof(NextGame));
		if (showTaskCrt != null)
		{
			StopCoroutine(showTaskCrt);
			showTaskCrt = null;
		}
		waitingForAnswer = false;
		waitingForCallbacks = false;
		tryAgain = false;
		game = null;

		abacus.ToggleKnuckles(true);
		Singleton<Session>.I.PlayingStopped();
		Singleton<Session>.I.PauseTimer();
		HideAllSubPanels();
		Singleton<UIPrimeController>.I.GoSorobanMultiply(false);
		Singleton<DisplayController>.I.GoSettings();

		Action<Vector2> callback = onEnd;
		onEnd = null;
		callback?.Invoke(gameStat);
	}

	public void HideAllSubPanels()
	{
		repeatText.gameObject.SetActive(false);
		anotherTryPanel.gameObject.SetActive(false);
		numpad?.MyObject?.SetActive(false);
	}

	/// <summary>
	/// Drops the round on show, e.g. when a homework is left.
	/// </summary>
	public void OnReset()
	{
		activeCallbacks.Reset();
		currentResponse = null;
		gameCount = 0;
		taskText.text = string.Empty;
		answerInput.text = string.Empty;
		HideAllSubPanels();
	}

	/// <summary>
	/// Close button, and the session's leave on resume: the game stops and the settings show.
	/// </summary>
	public void OnQuit()
	{
		game?.OnInterrupt();
	}

	/// <summary>
	/// "Another try": the same task once more, this time counted.
	/// </summary>
	public override void OnAcceptReplay()
	{
		tryAgain = true;
		base.OnAcceptReplay();
	}

	/// <summary>
	/// Both choices close the panel and use up the try; declining counts the wrong answer now.
	/// </summary>
	protected override void DeactivateReplay()
	{
		canReplay = false;
		anotherTryPanel.gameObject.SetActive(false);
		activeCallbacks.Finish(CallbackAction.SubmitWait);
		if (tryAgain)
		{
			ContinueWhenDone();
		}
		else
		{
			game.ConfirmAnswer(answerTime);
		}
	}

	private void ContinueWhenDone()
	{
		if (!waitingForCallbacks || activeCallbacks.IsNotEmpty())
			return;

		waitingForCallbacks = false;
		if (tryAgain)
		{
			tryAgain = false;
			SequenceReceived(currentResponse);
			return;
		}
		game.RestConfirmAnswer(ref gameCount);
	}

	/// <summary>
	/// The number stays on the abacus for showTime seconds (0: until answered), then the beads hide.
	/// </summary>
	private IEnumerator ShowTask(int number, float showTime)
	{
		abacus.ToggleKnuckles(true);
		abacus.AnimateNumber(number);
		if (showTime <= 0)
			yield break;

		yield return new WaitForSeconds(showTime);
		abacus.ToggleKnuckles(false);
		showTaskCrt = null;
	}

	private void BlinkRepeat()
	{
		repeatText.gameObject.SetActive(!repeatText.gameObject.activeSelf);
		Invoke(BLINK_METHOD, BLINK_INTERVAL);
	}
}
