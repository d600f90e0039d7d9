using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The sequence drill (PlusMinus, Plus, Minus): the pupil adds up the numbers shown and types the
/// sum. Hosted by UISorobanGamePanel, which fetches and shows each sequence; this class checks the
/// answer, stores the result and decides how the round goes on, as MultiplyStandardGame does for
/// multiplication. In old-API homework the result goes to the homework instead.
/// </summary>
public class SorobanStandardGame : IGame
{
	private GameType gameType;

	private UISorobanGamePanel host;
	private GameSettings gameSettings;
	private ActiveCallbacks activeCallbacks;
	private SequenceResponse currentResponse;
	private Coroutine showSequenceCrt;
	private TextMeshProUGUI repeatText;
	private TMP_InputField answerInput;
	private string blinkRMethodName;

	private int inputAnswerInt = -1;
	private int nextCorrectAnswer = -1;
	private bool answerCorrect;

	public GameType GameType
	{
		get { return gameType; }
	}

	private static bool IsAutoHomework
	{
		get { return Singleton<Session>.I.IsHomeworkSet && Singleton<Session>.I.HomeworkType == HomeworkType.Auto; }
	}

	/// <summary>
	/// Arguments are positional: host, settings, callbacks, sequence, game type, coroutine showing
	/// the sequence, repeat text, answer input, blink method name.
	/// </summary>
	public void Init(params object[] args)
	{
		host = (UISorobanGamePanel)args[0];
		gameSettings = (GameSettings)args[1];
		activeCallbacks = (ActiveCallbacks)args[2];
		currentResponse = (SequenceResponse)args[3];
		gameType = (GameType)args[4];
		showSequenceCrt = (Coroutine)args[5];

		repeatText = (TextMeshProUGUI)args[6];
		answerInput = (TMP_InputField)args[7];
		blinkRMethodName = (string)args[8];
	}

	public void OnInterrupt()
	{
		Singleton<Session>.I.PlayingStopped();
		host.CancelInvoke(blinkRMethodName);
		repeatText.gameObject.SetActive(false);

		if (Singleton<Session>.I.IsHomeworkSet)
		{
			host.OnReset();
			Singleton<PopupController>.I.Show(Session.GetLanguageString("leave_homework"));
			Singleton<HomeworkController>.I.QuitHomework();
		}

		Singleton<GameTypeIndicator>.I.ToggleTrigger();
		if (showSequenceCrt != null)
		{
			host.StopCoroutine(showSequenceCrt);
		}
		Singleton<UIPrimeController>.I.GoTimerPanel(false);

		answerInput.interactable = false;
		host.HideAllSubPanels();
		Singleton<UIPrimeController>.I.GoSoroban(false);

		Singleton<DisplayController>.I.GoSettings();
		host.Finish(Vector2.zero);
	}

	/// <summary>
	/// Optional argument 0: seconds the answer took (auto homework reports it).
	/// </summary>
	public void ConfirmAnswer(params object[] args)
	{
		// TryParse leaves 0 on failure; -1, never a sum, keeps a blank or "-" entry wrong in the stored
		// result too, even when the sum is 0.
		bool inputParsed = int.TryParse(answerInput.text, out inputAnswerInt);
		if (!inputParsed)
			inputAnswerInt = -1;
		nextCorrectAnswer = SorobanUtility.ParseSequenceStr(currentResponse.sequence).Sum();

		answerCorrect = inputParsed && inputAnswerInt == nextCorrectAnswer;

		answerInput.textComponent.color = answerCorrect ? Color.green : Color.red;

		activeCallbacks.Add(CallbackAction.DataSave);
		if (IsAutoHomework)
		{
			int time = args.Length > 0 ? (int)args[0] : 0;
			Singleton<HomeworkController>.I.RegisterResult(gameType, host, nextCorrectAnswer, inputAnswerInt, time, 0);
		}
		else
		{
			// Also moves the win streak: up on a right answer, back to 0 on a wrong one.
			Singleton<Session>.I.RequestWriteResult(saved => host.Notify(saved, CallbackAction.DataSave),
				gameSettings.ThemeIds.ToArray(), gameType, gameSettings.Speed, gameSettings.CalculateId, (int)gameSettings.Capacity,
				nextCorrectAnswer, inputAnswerInt, gameSettings.OneString, gameSettings.OptypeStr, gameSettings.OpnumStr,
				gameSettings.Actions, host);
		}

		Singleton<Session>.I.PauseTimer();

		activeCallbacks.Add(CallbackAction.Animation);
		if (answerCorrect)
		{
			if (Singleton<Session>.I.IsWinStreakBonus)
			{
				var dancedDuration = Singleton<AudioController>.I.PlayDance(0);
				Singleton<SorobanAnimator>.I.Dance(dancedDuration, host);
			}
			else
			{
				Singleton<AudioController>.I.PlayCorrectAnswer();
				Singleton<SorobanAnimator>.I.Happy(host);
			}
		}
		else
		{
			Singleton<AudioController>.I.PlayWrongAnswer();
			Singleton<SorobanAnimator>.I.Angry(host);
		}
		if (Session.ShowAnimation)
			SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
	}

	/// <summary>
	/// Outside auto homework a wrong answer shows the same sequence again and only right answers
	/// count down; in auto homework every answer counts, as in MultiplyAutoHomeworkGame.
	/// </summary>
	public bool RestConfirmAnswer(ref int gameCount)
	{
		host.CancelInvoke(blinkRMethodName);
		repeatText.gameObject.SetActive(false);

		bool autoHomework = IsAutoHomework;
		if (!answerCorrect && !autoHomework)
		{
			if (Session.ShowAnimation)
				SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);

			host.SequenceReceived(currentResponse);
			return false;
		}

		gameCount--;
		if (gameCount > 0)
		{
			host.NextGame();
			return false;
		}

		bool homework = Singleton<Session>.I.IsHomeworkSet;
		host.Finish(Vector2.zero);
		if (autoHomework)
		{
			if ((int)Singleton<Session>.I.AutoHWTimer <= 0)
			{
				Singleton<HomeworkController>.I.FinishAutoHomework();
			}
			else
			{
				Singleton<HomeworkController>.I.Init(false);
			}
		}
		else if (homework)
		{
			Singleton<HomeworkController>.I.ContinueManualHomework();
		}
		return true;
	}
}
