/*
 * A singleton that holds every top-level UI panel and switches between them, and it survives scene
 * loads. Most Go methods first hide everything with UpdateActiveAll(false), then activate the
 * target screen, the profile panel and, where used, the AR call panel. Some also call the target's
 * Init after activation. The loading, stat, timer, confirm, offline and feedback methods only
 * toggle their own panel, so it appears over the current screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrimeController : Singleton<UIPrimeController>
{
	public UIGreetings greetingsPanel;
	public UIUserTypePanel userTypePanel;
	public UIAuthorizationPanel authorizationPanel;

	public UIGameTypePanel gameTypePanel;
	public RectTransform homeworkPanel;

	public UIMapPanel mapPanel;
	public UISchoolPanel schoolPanel;
	public UIGuessNumberPanel guessNumberPanel;

	public UILoadingPanel loadingPanel;

	public UISorobanPanel sorobanPanel;
	public UISorobanGamePanel sorobanGamePanel;
	public UISorobanMultiplyPanel sorobanMultiplyPanel;
	public UIOlympicPanel olympicGenericPanel;

	public UIStatPanel sorobanStatPanel;
	public UINewStatPanel sorobanNewStatPanel;
	public UIOlympicLadder olympicLadder;

	public UINumpadInput numpadPanel;
	public UIOlympicInput olympicInputPanel;
	public UIKeyboardInput keyboardPanel;

	public UITimerPanel timerPanel;
	public UIProfilePanel profilePanel;

	public RectTransform arCallPanel;

	public UIFeedbackPanel feedbackPanel;

	public UIOfflinePanel offlinePanel;

	public UIConfirmPanel confirmPanel;

	public RectTransform emptyPanel;

	public bool needConfirmPanel = false;

	#region MONO

	private void Awake()
	{
		DontDestroyOnLoad(this);
	}

	private void Start()
	{
		GoTimerPanel(false);
	}

	public void QuitApp()
	{
		// Only guest sessions quit; for other users the call does nothing.
		if (Singleton<Session>.I.IsGuest)
		{
			Singleton<Session>.I.Quit();
		}
	}

	public void ResetLanguage()
	{
		GameHelper.ResetTextLanguage();
		// Loads the logo for the current language, e.g. "2D/<Language>/logo". It is applied to
		// every image named "LogoImage", inactive ones included; if no such sprite exists,
		// Resources.Load returns null and those logos lose their sprite.
		var logoSprite = Resources.Load<Sprite>(
			string.Format("2D/{0}/logo", Session.Language));
		foreach (var img in gameObject.GetComponentsInChildren<Image>(true))
		{
			if (img.name.Equals("LogoImage"))
			{
				img.sprite = logoSprite;
			}
		}
	}

	public void ChangeLanguage(int lang)
	{
		// The int is cast to SystemLanguage; the session changes first, so the text reset and
		// language button read the new language.
		Singleton<Session>.I.ChangeLanguage((SystemLanguage)lang);
		ResetLanguage();
		Singleton<UIPublicPanel>.I.ActivateLanguageButton(Session.Language);
	}

	#endregion

	#region GO_TO

	public void GoGreetings()
	{
		UpdateActiveAll(false);
		greetingsPanel.gameObject.SetActive(true);
	}

	public void GoEmpty()
	{
		UpdateActiveAll(false);
		emptyPanel.gameObject.SetActive(true);
	}

	public void GoLoadingPanel(bool isLoading)
	{
		loadingPanel.gameObject.SetActive(isLoading);
	}

	public void GoUserTypePanel()
	{
		UpdateActiveAll(false);
		userTypePanel.gameObject.SetActive(true);
	}

	public void GoAuthorizationPanel()
	{
		UpdateActiveAll(false);
		authorizationPanel.gameObject.SetActive(true);
		authorizationPanel.Init();
	}

	public void GoGameTypePanel()
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		Singleton<Session>.I.UpdateMaxTopicIds();
		SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection);
		gameTypePanel.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows the homework panel together with the game type panel, and enables the homework submit
	/// button each time.
	/// </summary>
	public void GoHomeworkPanel()
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameSelection);
		Singleton<HomeworkController>.I.submitButton.enabled = true;
		homeworkPanel.gameObject.SetActive(true);
		gameTypePanel.gameObject.SetActive(true);
	}

	public void GoMap(AsyncOperation param = null)
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		mapPanel.gameObject.SetActive(true);
	}

	public void GoSchool()
	{
		UpdateActiveAll(false);
		schoolPanel.gameObject.SetActive(true);
		schoolPanel.Init();
	}

	public void GoGuessNumber()
	{
		UpdateActiveAll(false);
		ShowARPanel(true);
		ShowProfilePanel(true);
		guessNumberPanel.gameObject.SetActive(true);
		guessNumberPanel.Init(numpadPanel);
	}

	public void GoSoroban(bool reset = false)
	{
		UpdateActiveAll(false);
		ShowARPanel(true);
		ShowProfilePanel(true);
		sorobanPanel.gameObject.SetActive(true);
		// With reset, OnReset runs before Init on the active panel.
		if (reset)
		{
			sorobanPanel.OnReset();
		}
		sorobanPanel.Init();
	}

	public void GoSorobanGamePanel()
	{
		UpdateActiveAll(false);
		ShowProfilePanel(true);
		sorobanGamePanel.gameObject.SetActive(true);
	}

	public void GoSorobanMultiply(bool init = true)
	{
		UpdateActiveAll(false);
		ShowARPanel(true);
		ShowProfilePanel(true);
		sorobanMultiplyPanel.gameObject.SetActive(true);
		// With init false, the panel is only shown and keeps its previous state.
		if (init)
		{
			sorobanMultiplyPanel.Init(numpadPanel);
		}
	}

	public UIOlympicPanel GoOlympic()
	{
		UpdateActiveAll(false);
		ShowARPanel(true);
		ShowProfilePanel(true);
		olympicGenericPanel.gameObject.SetActive(true);
		return olympicGenericPanel;
	}

	public void GoSorobanStatPanel(bool isActive)
	{
		sorobanStatPanel.gameObject.SetActive(isActive);
		if (isActive)
		{
			sorobanStatPanel.Init();
		}
	}

	/// <summary>
	/// Init runs even when the panel is being hidden.
	/// </summary>
	public void GoSorobanNewStatPanel(bool isActive, School.Mode mode = School.Mode.Default, System.Collections.Generic.List<StatItem> byDates = null)
	{
		sorobanNewStatPanel.gameObject.SetActive(isActive);
		sorobanNewStatPanel.Init(mode, byDates);
	}

	public void GoSorobanNewStatPanel(bool isActive, System.DateTime day, System.Collections.Generic.List<Api.Types.Statistic> simulatorStat, System.Collections.Generic.List<Api.Types.Statistic> homeworkStat)
	{
		sorobanNewStatPanel.gameObject.SetActive(isActive);
		sorobanNewStatPanel.Init(School.Mode.Default, day, simulatorStat, homeworkStat);
	}

	public void GoTimerPanel(bool isActive)
	{
		timerPanel.gameObject.SetActive(isActive);
		if (isActive)
		{
			// The old API takes homework mode from the session's HomeworkType being Auto; the new
			// API takes it from the room mode being Homework.
			if (Session.IsOldApi)
			{
				timerPanel.Init(Singleton<Session>.I.HomeworkType == HomeworkType.Auto);
			}
			else
			{
				timerPanel.Init(School.NewRoomController.mode == School.Mode.Homework);
			}
		}
	}

	public void GoConfirmPanel(System.Action yes, System.Action no, string text = "", string yesButtonText = "")
	{
		confirmPanel.gameObject.SetActive(true);
		confirmPanel.Init(yes, no, text, yesButtonText);
	}

	public void GoOfflinePanel(bool isActive)
	{
		// Showing an already visible offline panel does nothing, so the diagnostic is not
		// restarted; hiding always goes through, and Init(false) only hides the exit button.
		if (isActive && offlinePanel.gameObject.activeSelf)
		{
			return;
		}

		offlinePanel.gameObject.SetActive(isActive);
		offlinePanel.Init(isActive);
	}

	public void FeedbackToggle(bool isActive)
	{
		feedbackPanel.gameObject.SetActive(isActive);
		// Init runs on both show and hide.
		feedbackPanel.Init();
	}

	#endregion

	public void ShowARPanel(bool isActive)
	{
		// Teachers return early, so the AR panel keeps whatever state it had.
		if (Singleton<Session>.I.IsTeacher)
		{
			return;
		}
		// Shown only for a non-guest with AR city enabled on the new API.
		var needToShow = isActive
			&& !Singleton<Session>.I.IsGuest
			&& Singleton<Session>.I.ArCityEnable
			&& Session.IsNewApi;
		arCallPanel.gameObject.SetActive(needToShow);
	}

	public void ShowProfilePanel(bool isActive)
	{
		profilePanel.gameObject.SetActive(isActive);
	}

	/// <summary>
	/// Called with false on each screen change. Note that true would show every panel at once, with
	/// the AR panel still subject to its own conditions.
	/// </summary>
	public void UpdateActiveAll(bool isActive)
	{
		greetingsPanel.gameObject.SetActive(isActive);
		userTypePanel.gameObject.SetActive(isActive);
		authorizationPanel.gameObject.SetActive(isActive);

		gameTypePanel.gameObject.SetActive(isActive);
		homeworkPanel.gameObject.SetActive(isActive);

		mapPanel.gameObject.SetActive(isActive);
		schoolPanel.gameObject.SetActive(isActive);
		guessNumberPanel.gameObject.SetActive(isActive);

		loadingPanel.gameObject.SetActive(isActive);

		sorobanPanel.gameObject.SetActive(isActive);
		sorobanGamePanel.gameObject.SetActive(isActive);
		sorobanMultiplyPanel.gameObject.SetActive(isActive);
		olympicGenericPanel.gameObject.SetActive(isActive);

		sorobanStatPanel.gameObject.SetActive(isActive);
		sorobanNewStatPanel.gameObject.SetActive(isActive);
		olympicLadder.gameObject.SetActive(isActive);

		feedbackPanel.gameObject.SetActive(isActive);

		numpadPanel.gameObject.SetActive(isActive);
		olympicInputPanel.gameObject.SetActive(isActive);
		keyboardPanel.gameObject.SetActive(isActive);

		// Hiding an active offline panel triggers its OnDisable, which can show the
		// stable-connection popup.
		offlinePanel.gameObject.SetActive(isActive);

		// While needConfirmPanel is set, an open confirm dialog survives screen changes.
		if (!needConfirmPanel)
			confirmPanel.gameObject.SetActive(isActive);

		emptyPanel.gameObject.SetActive(isActive);
		// The empty panel's image is switched off on every call, so GoEmpty shows it without that
		// image.
		emptyPanel.GetComponent<Image>().enabled = false;

		ShowARPanel(isActive);
		ShowProfilePanel(isActive);
	}
}
