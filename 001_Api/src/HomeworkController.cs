using System.Collections.Generic;
using System.Linq;
using Api;
using Api.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pupil's homework on the homework panel. New API: lists the homework; the chosen one is
/// previewed and the submit button opens it in the school room. Old API, manual homework: the
/// parts set for each game are fetched, the first is previewed and played with the homework's
/// settings; when it is done the rest are fetched again. Old API, auto homework: the map gives the
/// sets; each brief (one task) is fetched and played against the homework timer, its result goes
/// to the server, and the next brief follows until the sets or the time run out.
/// </summary>
public class HomeworkController : Singleton<HomeworkController>
{
	// A right multiplication answer takes this many seconds off the auto-homework timer, as in the
	// school room.
	private const float MULTIPLY_BONUS_TIME = 10f;

	private static readonly GameType[] ManualGameTypes = { GameType.PlusMinus, GameType.Plus, GameType.Minus, GameType.Multiply };

	public Button submitButton;
	public GameSettings gameSettings;

	[SerializeField] private UINextSetPanel nextSetPanel;
	[SerializeField] private RectTransform homeworkList;
	[SerializeField] private GameObject homeworkItemPrefab;
	[SerializeField] private TextMeshProUGUI cyclesText;
	[SerializeField] private GameObject[] timerParts;

	private readonly List<ManualHomeworkResponse> manualParts = new List<ManualHomeworkResponse>();
	private ManualHomeworkResponse manualHomework;
	private AutoHomeworkMap autoMap;
	private AutoHomeworkResponse autoHomework;

	/// <summary>
	/// Cycles count of the last auto-homework map ("done/all" gives all); 5 and more open the AR.
	/// </summary>
	public int LastCyclesCount { get; private set; }

	/// <summary>
	/// A manual part that blocks the other games cannot be left.
	/// </summary>
	public bool IsCurrentHomeworkMandatory
	{
		get { return manualHomework != null && manualHomework.blocked != 0; }
	}

	/// <summary>
	/// Brief (task) of the auto-homework map played now: the one whose min..max range holds the
	/// seconds of the homework time used so far (game_duration less the timer); none once it is up.
	/// </summary>
	private AutoHomeworkMapItem CurrentBrief
	{
		get
		{
			float used = autoMap.game_duration - Singleton<Session>.I.AutoHWTimer;
			return autoMap.map?.FirstOrDefault(item => used >= item.min && used < item.max);
		}
	}

	private void OnEnable()
	{
		Session.OnHomeworkMapReceived += ShowTimerParts;
		Session.OnHomeworkTimerPartUpdated += ShowTimerParts;
	}

	private void OnDisable()
	{
		Session.OnHomeworkMapReceived -= ShowTimerParts;
		Session.OnHomeworkTimerPartUpdated -= ShowTimerParts;
	}

	/// <summary>
	/// init: loads and previews the homework. Without it, auto homework goes straight on with the
	/// brief its timer has reached (after one was played); the other kinds load again.
	/// </summary>
	public void Init(bool init)
	{
		submitButton.interactable = false;
		nextSetPanel.SetEmpty();

		if (Session.IsNewApi)
		{
			LoadHomeworkList();
			return;
		}

		switch (Singleton<Session>.I.HomeworkType)
		{
			case HomeworkType.Manual:
				manualParts.Clear();
				manualHomework = null;
				RequestManualPart(0);
				break;
			case HomeworkType.Auto:
				if (init || autoMap == null)
				{
					Singleton<Session>.I.RequestAutoHomeworkMap(OnAutoHomeworkMap);
				}
				else
				{
					RequestAutoBrief(true);
				}
				break;
		}
	}

	/// <summary>
	/// The submit button: starts the previewed homework.
	/// </summary>
	public void OnSubmit()
	{
		submitButton.interactable = false;
		if (Session.IsNewApi)
		{
			Singleton<Session>.I.LoadSchool(School.Mode.Homework);
		}
		else if (Singleton<Session>.I.HomeworkType == HomeworkType.Manual)
		{
			ApplySettings(manualHomework.gameType, manualHomework, manualHomework.game_count);
			gameSettings.OneString = manualHomework.oneString;
			StartGame(manualHomework.gameType, manualHomework.gameType == GameType.Multiply ? (IGame)new MultiplyManualHomeworkGame() : new SorobanStandardGame());
		}
		else
		{
			StartAutoBrief();
		}
	}

	/// <summary>
	/// Leaves the homework being played; the time spent on the unanswered task does not count.
	/// </summary>
	public void QuitHomework()
	{
		Singleton<Session>.I.RevertTimer();
		Singleton<Session>.I.ClearHomeworkIds();
	}

	/// <summary>
	/// A manual part is done: the homework shows again with the parts still to do.
	/// </summary>
	public void ContinueManualHomework()
	{
		Singleton<Session>.I.IsHomeworkSet = false;
		Singleton<GameSelection>.I.GoHomework();
	}

	/// <summary>
	/// The auto-homework time is used up: the homework ends and the map is loaded again.
	/// </summary>
	public void FinishAutoHomework()
	{
		Singleton<Session>.I.ClearAutoHomework();
		autoMap = null;
		Singleton<GameSelection>.I.GoHomework();
	}

	/// <summary>
	/// Reports an auto-homework answer (time and factor for multiplication); a right one takes its
	/// bonus off the timer.
	/// </summary>
	public void RegisterResult(GameType gameType, ICallback callback, int correctAnswer, int inputAnswer, int time, int factor)
	{
		if (correctAnswer == inputAnswer)
		{
			float bonus = gameType == GameType.Multiply ? MULTIPLY_BONUS_TIME : SorobanUtility.GetBonusTime(gameSettings.Speed, gameSettings.Actions);
			Singleton<Session>.I.UpdateTimerOnCorrectAnswer(bonus);
		}
		Singleton<Session>.I.RequestWriteAutoHWResult(gameType, callback, correctAnswer, inputAnswer, time, factor);
	}

	private void LoadHomeworkList()
	{
		for (int i = homeworkList.childCount - 1; i >= 0; i--)
		{
			Transform child = homeworkList.GetChild(i);
			child.SetParent(null);
			Destroy(child.gameObject);
		}

		HomeworkApi.Get(list =>
		{
			if (list == null)
				return;

			foreach (Homework homework in list.OrderBy(h => h.order))
			{
				GameObject item = Instantiate(homeworkItemPrefab);
				item.GetComponentInChildren<TextMeshProUGUI>().text = homework.GetGameTypeLocalization() + " " + homework.GetGameTopicLocalization();
				item.GetComponent<Button>().onClick.AddListener(() => ChooseHomework(homework));
				item.transform.SetParent(homeworkList);
				item.transform.localScale = Vector3.one;
			}
		});
	}

	private void ChooseHomework(Homework homework)
	{
		HomeworkApi.currentHomework = homework;
		nextSetPanel.SetNextHomework(homework);
		submitButton.interactable = true;
	}

	/// <summary>
	/// Asks for the manual part of each game in turn, keeping those that exist.
	/// </summary>
	private void RequestManualPart(int index)
	{
		if (index == ManualGameTypes.Length)
		{
			ShowManualHomework();
			return;
		}

		Singleton<Session>.I.RequestManualHomework(response =>
		{
			if (response != null && !string.IsNullOrEmpty(response.id))
			{
				manualParts.Add(response);
			}
			RequestManualPart(index + 1);
		}, ManualGameTypes[index]);
	}

	private void ShowManualHomework()
	{
		manualHomework = manualParts.FirstOrDefault();
		if (manualHomework == null)
			return;

		Preview(manualHomework.gameType, manualHomework, manualHomework.game_count, 0);
		submitButton.interactable = true;
	}

	private void OnAutoHomeworkMap(AutoHomeworkMap map, AutoHWMapAltResponse altResponse)
	{
		autoMap = map;
		LastCyclesCount = map?.AllCyclesCount ?? altResponse?.AllCyclesCount ?? 0;
		cyclesText.text = map?.cycles_done ?? altResponse?.cycles_done ?? string.Empty;

		if (map == null)
		{
			// The server's reason why there is no auto homework.
			if (altResponse != null)
			{
				Singleton<PopupController>.I.Show(altResponse.response);
			}
			return;
		}

		RequestAutoBrief(false);
	}

	/// <summary>
	/// Fetches the current brief; play starts it at once, otherwise it is previewed.
	/// </summary>
	private void RequestAutoBrief(bool play)
	{
		AutoHomeworkMapItem brief = CurrentBrief;
		if (brief == null)
		{
			if (play)
			{
				FinishAutoHomework();
			}
			return;
		}

		Singleton<Session>.I.RequestAutoHomework(response =>
		{
			autoHomework = response;
			if (play)
			{
				StartAutoBrief();
			}
			else
			{
				Preview((GameType)response.game_type, response, 1, response.game_level);
				submitButton.interactable = true;
			}
		}, brief.set_id, brief.brief_index);
	}

	private void StartAutoBrief()
	{
		GameType gameType = (GameType)autoHomework.game_type;
		ApplySettings(gameType, autoHomework, 1);
		StartGame(gameType, gameType == GameType.Multiply ? (IGame)new MultiplyAutoHomeworkGame() : new SorobanStandardGame());
	}

	private void Preview(GameType gameType, HomeworkResponse homework, int tasks, int gameLevel)
	{
		nextSetPanel.SetNextHomework(
			Session.GetLanguageString("MiniGameName" + (int)gameType),
			homework.digits,
			homework.speed,
			homework.show_time,
			homework.game_time,
			homework.actions,
			tasks,
			homework.optype,
			homework.opnum,
			gameLevel,
			Singleton<UIPrimeController>.I.sorobanGamePanel.CalculateTypes[homework.calculate],
			SorobanUtility.GetTopicShortName(gameType, homework.topic));
	}

	/// <summary>
	/// The homework's settings replace the game settings; the highest topic becomes the main one.
	/// </summary>
	private void ApplySettings(GameType gameType, HomeworkResponse homework, int tasks)
	{
		gameSettings.GameType = gameType;
		gameSettings.ThemeIds.Clear();
		for (int i = homework.topic.Length - 1; i >= 0; i--)
		{
			if (homework.topic[i] != 0)
			{
				gameSettings.ThemeIds.Add(i);
			}
		}
		if (gameSettings.ThemeIds.Count == 0)
		{
			gameSettings.ThemeIds.Add(0);
		}

		gameSettings.Capacity = (Capacity)homework.digits;
		gameSettings.Speed = homework.speed;
		gameSettings.Actions = homework.actions;
		gameSettings.ShowTime = homework.show_time;
		gameSettings.CalculateId = homework.calculate;
		gameSettings.OptypeStr = homework.optype;
		gameSettings.OpnumStr = homework.opnum;
		gameSettings.GameCount = tasks;
	}

	private void StartGame(GameType gameType, IGame game)
	{
		Singleton<Session>.I.IsHomeworkSet = true;
		Singleton<GameTypeIndicator>.I.PlaceIndicator(gameType);

		UIPrimeController prime = Singleton<UIPrimeController>.I;
		if (gameType == GameType.Multiply)
		{
			prime.GoSorobanMultiply(true);
			prime.sorobanMultiplyPanel.OnStartGame(gameType, game, prime.numpadPanel, null);
		}
		else
		{
			prime.GoSoroban(true);
			prime.sorobanPanel.OnStartGame(gameType, game, prime.numpadPanel, null);
		}
	}

	/// <summary>
	/// One marker per timer part; as many show as parts are left.
	/// </summary>
	private void ShowTimerParts(int parts)
	{
		for (int i = 0; i < timerParts.Length; i++)
		{
			timerParts[i].SetActive(i < parts);
		}
	}
}
