using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen of a running sequence game and host of its IGame: asks for each sequence, plays it on the
/// board after the ready-steady-go beeps with the numbers spoken, takes the answer from the number
/// pad, and goes on only when the result save and the grandpa's animation have both reported back.
/// </summary>
public class UISorobanGamePanel : MonoBehaviour, IReusable, ICallback, ISubmitAcceptor
{
	private const string BLINK_METHOD = nameof(BlinkRepeat);
	private const float BLINK_INTERVAL = 0.5f;

	/// <summary>
	/// One icon per GameSettings.CalculateId.
	/// </summary>
	public Sprite[] CalculateTypes;

	[SerializeField] private Image calculateImage;
	[SerializeField] private TextMeshProUGUI repeatText;
	[SerializeField] private TMP_InputField answerInput;

	private readonly ActiveCallbacks activeCallbacks = new ActiveCallbacks();
	private IGame game;
	private GameType gameType;
	private INumpadInput numpad;
	private Action<Vector2> onEnd;
	private bool internalSequence;
	private GameSettings gameSettings;

	private SequenceResponse currentResponse;
	private int[] sequence = new int[0];
	private int gameCount;
	private Coroutine showSequenceCrt;
	private bool waitingForAnswer;
	private bool waitingForCallbacks;

	/// <summary>
	/// The numbers of the sequence on show, sent with the result.
	/// </summary>
	public int[] GetSeq()
	{
		return sequence;
	}

	/// <summary>
	/// Starts a round of gameSettings.GameCount right answers; internalSequence takes the sequences
	/// from the built-in generator instead of the server.
	/// </summary>
	public void StartGame(GameType gameType, IGame game, INumpadInput numpad, Action<Vector2> onEnd, bool internalSequence)
	{
		this.gameType = gameType;
		this.game = game;
		this.numpad = numpad;
		this.onEnd = onEnd;
		this.internalSequence = internalSequence;

		gameSettings = Singleton<DisplayController>.I.gameSettings;
		gameCount = gameSettings.GameCount;
		activeCallbacks.Reset();
		currentResponse = null;
		calculateImage.sprite = CalculateTypes[gameSettings.CalculateId];
		HideAllSubPanels();
		Singleton<UIPrimeController>.I.GoTimerPanel(Singleton<Session>.I.IsHomeworkSet);
		// The game knows its host before the first sequence comes, so that it can be closed while it waits.
		game.Init(this, gameSettings, activeCallbacks, null, gameType, null, repeatText, answerInput, BLINK_METHOD);

		NextGame();
	}

	public void NextGame()
	{
		int[] themeIds = gameSettings.ThemeIds.ToArray();
		if (internalSequence)
		{
			Singleton<Session>.I.RequestSorobanSequenceInternal(themeIds, gameSettings.Actions, gameSettings.Capacity,
				gameSettings.OptypeStr, gameSettings.OpnumStr, gameSettings.RandomNumbers, SequenceReceived);
		}
		else
		{
			Singleton<Session>.I.RequestSorobanSequence(themeIds, gameType, gameSettings.Actions, gameSettings.Capacity,
				gameSettings.OptypeStr, gameSettings.OpnumStr, gameSettings.RandomNumbers, SequenceReceived);
		}
	}

	/// <summary>
	/// Plays a sequence; getting the current one again means it is repeated after a wrong answer,
	/// which the blinking repeat text tells.
	/// </summary>
	public void SequenceReceived(SequenceResponse response)
	{
		bool repeat = response == currentResponse;
		currentResponse = response;
		sequence = SorobanUtility.ParseSequenceStr(response.sequence);

		CancelInvoke(BLINK_METHOD);
		repeatText.gameObject.SetActive(repeat);
		if (repeat)
		{
			Invoke(BLINK_METHOD, BLINK_INTERVAL);
		}

		showSequenceCrt = StartCoroutine(ShowSequence());
		game.Init(this, gameSettings, activeCallbacks, response, gameType, showSequenceCrt, repeatText, answerInput, BLINK_METHOD);
	}

	public void OnSubmit()
	{
		if (!waitingForAnswer)
			return;

		waitingForAnswer = false;
		numpad.IsInteractable = false;
		answerInput.interactable = false;
		waitingForCallbacks = true;
		game.ConfirmAnswer((int)(Time.time - activeCallbacks.StartAction.y));
	}

	/// <summary>
	/// The game goes on when the last pending save or animation of the answer has reported.
	/// </summary>
	public void Notify(bool success, CallbackAction action)
	{
		if (!activeCallbacks.Finish(action) || !waitingForCallbacks || activeCallbacks.IsNotEmpty())
			return;

		waitingForCallbacks = false;
		game.RestConfirmAnswer(ref gameCount);
	}

	/// <summary>
	/// Ends the round and goes back to the settings; gameStat goes to the starter's callback.
	/// </summary>
	public void Finish(Vector2 gameStat)
	{
		CancelInvoke(BLINK_METHOD);
		if (showSequenceCrt != null)
		{
			StopCoroutine(showSequenceCrt);
			showSequenceCrt = null;
		}
		waitingForAnswer = false;
		waitingForCallbacks = false;
		game = null;

		Singleton<Session>.I.PlayingStopped();
		Singleton<Session>.I.PauseTimer();
		HideAllSubPanels();
		Singleton<UIPrimeController>.I.GoSoroban(false);
		Singleton<DisplayController>.I.GoSettings();

		Action<Vector2> callback = onEnd;
		onEnd = null;
		callback?.Invoke(gameStat);
	}

	public void HideAllSubPanels()
	{
		repeatText.gameObject.SetActive(false);
		numpad?.MyObject?.SetActive(false);
	}

	/// <summary>
	/// Drops the round on show, e.g. when a homework is left.
	/// </summary>
	public void OnReset()
	{
		activeCallbacks.Reset();
		currentResponse = null;
		sequence = new int[0];
		gameCount = 0;
		answerInput.text = string.Empty;
		HideAllSubPanels();
	}

	/// <summary>
	/// Close button, and the session's leave on resume: the game stops and the settings show.
	/// </summary>
	public void OnClose()
	{
		game?.OnInterrupt();
	}

	private IEnumerator ShowSequence()
	{
		waitingForAnswer = false;
		numpad.MyObject?.SetActive(false);
		answerInput.text = string.Empty;
		answerInput.interactable = false;
		answerInput.textComponent.color = Color.black;

		Singleton<DisplayController>.I.GoNumericGame();
		BoardController board = Singleton<DisplayController>.I.board;
		board.ResetColor();
		board.SetNumberString(string.Empty);
		if (Session.ShowAnimation)
			SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);

		AudioController audio = Singleton<AudioController>.I;
		audio.CreateAudioArray(sequence, gameSettings.Speed, gameSettings);

		yield return new WaitForSeconds(0.5f);
		audio.PlayShortBeep();
		yield return new WaitForSeconds(1f);
		audio.PlayShortBeep();
		yield return new WaitForSeconds(1f);
		audio.PlayLongBeep();

		if (gameSettings.OneString)
		{
			board.SetNumberString(string.Join(" ", sequence.Select(FormatNumber)));
			yield return new WaitForSeconds(gameSettings.Speed * sequence.Length);
		}
		else
		{
			for (int i = 0; i < sequence.Length; i++)
			{
				// A number shown twice in a row goes blank in between, so the pupil sees it change.
				if (i != 0 && sequence[i] == sequence[i - 1])
				{
					board.SetNumberString(string.Empty);
					yield return new WaitForSeconds(0.5f);
				}
				board.SetNumberString(FormatNumber(sequence[i], i));
				audio.PlaySequenceItem(i);
				yield return new WaitForSeconds(gameSettings.Speed);
			}
		}

		board.SetNumberString("=");
		showSequenceCrt = null;

		answerInput.interactable = true;
		answerInput.readOnly = false;
		numpad.Init(answerInput, this);
		numpad.SetCorrectAnswer(sequence.Sum());
		activeCallbacks.Add(CallbackAction.Start);
		Singleton<Session>.I.StartTimer();
		waitingForAnswer = true;
	}

	/// <summary>
	/// Every number after the first shows its sign: 5, +3, -2.
	/// </summary>
	private static string FormatNumber(int number, int index)
	{
		return index > 0 && number >= 0 ? "+" + number : number.ToString();
	}

	private void BlinkRepeat()
	{
		repeatText.gameObject.SetActive(!repeatText.gameObject.activeSelf);
		Invoke(BLINK_METHOD, BLINK_INTERVAL);
	}
}
