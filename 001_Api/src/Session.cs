/*
 * Keeps the app-wide user session in a singleton that survives scene loads. It holds the current
 * user, role, language, display settings and the homework timer, and it sends the login, sequence,
 * homework, statistics, olympiad and AR-card requests. Start calls Init, which logs out to the
 * guest user by loading "main" and fetches asset-bundle URLs at the same time. A later login runs
 * SetUserCredentials, ProfileSelectCallback and then LoadGame, and the "Soroban" scene loads only
 * after the login has asked for it and the bundles are ready. Most requests branch on the static
 * IsNewApi flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AR.Utils;
using Api;
using JetBrains.Annotations;
using Newtonsoft.Json;
using School;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Utils;
using Application = UnityEngine.Application;

public class Session : Singleton<Session>
{
	/// <summary>
	/// Highest homework topic. It is parsed from the school-settings topic, and for teachers and
	/// graduates it is forced to 54 on the old API or 62 on the new API.
	/// </summary>
	[NonSerialized] public int MaxHomeworkId;
	/// <summary>
	/// Set only by AccessArCallback from the AR access check.
	/// </summary>
	[NonSerialized] public bool ArCityEnable;

	/// <summary>
	/// Divisor used by IsWinStreakBonus. With 5, streaks of 0, 5, 10 and so on count as a bonus.
	/// </summary>
	[SerializeField] private int winStreakNumber;
	/// <summary>
	/// Number of parts the auto-homework time is split into for display. ClearAutoHomework resets
	/// the current part to this count.
	/// </summary>
	[SerializeField] private int homeworkTotalParts;
	[SerializeField] private AssetLoader assetLoader;
	[SerializeField] private EventManager eventManager;
	[SerializeField] public string _str;
    /// <summary>
    /// Local auto-homework statistics. LoadAutoHomeworkCrt seeds them with the task settings and
    /// RequestWriteAutoHWResult counts each answer into them.
    /// </summary>
    [SerializeField] public NewDataStat _newStat;

	public string UserId;
	public string homeworkOpnum;
	public string Role;

    /// <summary>
    /// Relative endpoint paths. The two asset-bundle paths are appended to ApiHelper.serverUrl and
    /// the rest to ApiHelper.OldServerUrl.
    /// </summary>
    private const string AUTH_URL = "api/authorization"; // POST
	private const string DED_ASSET_BUNDLE_URL = "unity/getDedAsset"; // POST
	private const string STATIC_ASSET_BUNDLE_URL = "unity/getStaticAsset"; // POST
	private const string PUSH_MESSAGE_URL = "api/getMessage"; // POST
	private const string SEQUENCE_PM_REQUEST_URL = "api/getDedSeq"; // POST
	private const string SEQUENCE_P_M_REQUEST_URL = "api/getFlashSeq"; // POST
	private const string SEQUENCE_MULT_REQUEST_URL = "api/getMultSeq"; // POST
	private const string HOMEWORK_URL = "api/loadHW"; //POST
	private const string HOMEWORK_MULT_URL = "api/loadMultHW";
	private const string AUTO_HOMEWORK_MAP = "api/getAutoHWMap"; // POST
	private const string AUTO_HOMEWORK_SET = "api/getAutoHWSet"; // POST
	private const string AUTO_HOMEWORK_STAT = "api/writeAutoHWStat"; // POST
	private const string SCHOOL_SETTINGS = "api/getTopicDigits"; //POST
	private const string OLYMPIC_AVAILABILITY = "api/accessOlympiad"; //POST
	private const string STAT_URL = "api/writeStat"; // POST
	private const string STAT_MULT_URL = "api/writeMultStat"; // POST
	private const string SAVE_OLYMPIC_RESULT = "api/saveOlympiadInfo"; // POST
	private const string GET_OLYMPIC_STAT = "api/getOlympiadInfo"; // POST
	private const string GET_STAT_URL = "api/getStatNew"; // POST
	private const string GET_MULT_STAT_URL = "api/getMultStat"; // POST
	private const string PROFILE_SELECT = "api/profile-select"; // POST
	private const string GET_ALL_CARDS = "api/all-cards"; // POST
	private const string ACCESS_AR = "api/accessAr"; // POST
	private const string GET_ALL_CARDS_STUDENT = "api/all-cards-student"; // POST
	private const string GET_CARD_INFO = "api/card-info"; // POST
	private const string GET_CURRENT_CARD = "api/current-card"; // POST

	/// <summary>
	/// Token that marks the guest user. IsGuest, Login, SetUserCredentials and RequestProfileSelect
	/// all compare against it.
	/// </summary>
	public static string DEFAULT_TOKEN = "GUEST";
	/// <summary>
	/// Student role id. On the old API, ProfileSelectCallback maps the role string
	/// OLD_DEFAULT_ROLE_ID to this id and any other role string to 0.
	/// </summary>
	public static int DEFAULT_ROLE_ID = 5;
	public static string OLD_DEFAULT_ROLE_ID = "student";

	private const string DEFAULT_FEEDBACK_EMAIL = "feedback@school.example";

	public static string LANGUAGE_PATH = "LanguageTexts/SorobanLang";
	public static SystemLanguage DEFAULT_LANGUAGE = SystemLanguage.English;

	public static event Action<bool> OnPermissionsChange;
	public static event Action<int> OnHomeworkMapReceived;
	public static event Action<int> OnHomeworkTimerPartUpdated;
	public static event Action OnManualHomeworkPartReceived;
	public static event Action OnLanguageChange;

	public static string AUDIO_PATH = "Audio/";
	public static string NOTES_PATH = AUDIO_PATH + "Notes/";
	public static string AUDIO_NUMBERS_PATH = "Numbers/";

	private const string framePerSecond = "FramesPerSecond";
	private const string verticalSync = "VSync";
	/// <summary>
	/// FPS choices. Start uses index 0 as the default rate, and -1 lets the platform choose its own
	/// rate.
	/// </summary>
	public static int[] FrameRates = new []{ 30, 60, -1};

	/// <summary>
	/// Current UI language. InitLang sets it and ChangeLanguage replaces it, and each change is
	/// stored under the "language" pref.
	/// </summary>
	public static SystemLanguage Language { get; private set; } = SystemLanguage.English;

	/// <summary>
	/// Text table that every GetLanguageString and GetCardLanguageString call reads. InitLang
	/// creates it, so string lookups need Start to have run first.
	/// </summary>
	private static Lang langObj;

	public EventManager EventManager
	{
		get
		{
			return eventManager;
		}
	}
	
	public AssetLoader AssetLoader
	{
		get
		{
			return assetLoader;
		}
	}

	/// <summary>
	/// Clip name to clip length, filled by LoadSorobanAnimationLengths just before the game scene
	/// loads.
	/// </summary>
	public Dictionary<string, float> AnimationLengths { get; private set; }

	public bool IsHomeworkSet { get; set; }
	public bool IsBusyPlaying { get; private set; }

	/// <summary>
	/// True for status 0, for guests, for teachers and for graduates. LoadGame and
	/// OnMainSceneLoaded use it to decide whether server settings and homework apply.
	/// </summary>
	public bool SettingsAvailable
	{
		get
		{
			return status == 0 || IsGuest || IsTeacher || IsGraduate;
		}
	}

	public bool IsGuest
	{
		get
		{
			// The guest check is a plain string comparison against DEFAULT_TOKEN, so assigning any
			// other token makes the session non-guest.
			return Token.Equals(DEFAULT_TOKEN);
		}
	}

	public string Token { get; set; } = DEFAULT_TOKEN;
	public int RoleId { get; private set; } = DEFAULT_ROLE_ID;
	public string UserName { get; private set; } = string.Empty;

	[NonSerialized] public string myIP = string.Empty;

	/// <summary>
	/// User status. It is -1 until credentials are applied, 7 marks a graduate and 0 makes
	/// SettingsAvailable true.
	/// </summary>
	private int status = -1;
	private string currentSetId = string.Empty;
	public string CurrentEmail { get; set; }

	public static bool ShowHints { get; private set; }

	public float AutoHWTimer { get; set; }

	private bool payNotification;
	/// <summary>
	/// One slot per GameType value, allocated in Start. Each slot holds the task id sent with that
	/// game's results, and ClearHomeworkIds empties every slot.
	/// </summary>
	private string[] homeworkIds;
	private int currentBriefIndex;
	/// <summary>
	/// Last sequence fetched or generated. WriteStatCrt and WriteAutoHWStatCrt read its length,
	/// values and start time, so a task's result must be written before the next sequence replaces
	/// it.
	/// </summary>
	private SequenceResponse currentSequenceResponse;
	/// <summary>
	/// Callback that GeneratedSequenceCallback answers when a sequence is generated locally.
	/// </summary>
	private Action<SequenceResponse> currentCallback;

	public HomeworkType HomeworkType = HomeworkType.Manual;
	private string contactFranchiseEmail = string.Empty;
	/// <summary>
	/// True until the first ResetSession. That first reset shows the greetings panel and later
	/// resets show the user-type panel.
	/// </summary>
	private bool freshStart = true;

	/// <summary>
	/// Lets Update run the countdown. StartTimer sets it and PauseTimer clears it.
	/// </summary>
	private bool autoHWPlaying;
	/// <summary>
	/// Full auto-homework duration taken from the homework map. It is the denominator of the part
	/// calculation.
	/// </summary>
	private float autoHWTimerCap;
	/// <summary>
	/// Last part reported through OnHomeworkTimerPartUpdated. It only moves down.
	/// </summary>
	private int autoHWTimerPart;
	/// <summary>
	/// Timer value captured by StartTimer, which RevertTimer restores.
	/// </summary>
	private float autoHWSavedTime;

	private int winStreak;
	/// <summary>
	/// Example: with winStreakNumber 3, a streak of 6 returns true and a streak of 7 returns false.
	/// A streak of 0 also returns true.
	/// </summary>
	public bool IsWinStreakBonus { get { return winStreak % winStreakNumber == 0; } }

	/// <summary>
	/// Defaults that ResetUser restores. They are replaced by parsed school settings.
	/// </summary>
	private int maxTopicId = 2;
	private int maxCapacity = 1;
	private bool olympicAvailable = true;
	private bool arAvailable = true;

	public int MaxTopicId { get { return maxTopicId; } }
	public int MaxCapacity { get { return 4; } }
	/// <summary>
	/// Requires all four conditions: the flag that LoadGame sets only for new-API non-guests, a
	/// non-guest session, the student role id, and a topic of at least 8.
	/// </summary>
	public bool IsOlympicAvailable
	{
		get
		{
			return olympicAvailable && !IsGuest && (RoleId.Equals(DEFAULT_ROLE_ID)) && maxTopicId >= 8;
		}
	}

	/// <summary>
	/// True when any card check has granted AR, or when the homework controller exists and reports
	/// at least 5 cycles.
	/// </summary>
	public bool IsARAvailable
	{
		get
		{
			return arAvailable || (Singleton<HomeworkController>.I != null && Singleton<HomeworkController>.I.LastCyclesCount >= 5);
		}
	}

	public static bool ShowAnimation
	{
		get
		{
			// Stored in SecurePlayerPrefs and defaults to true when nothing is stored.
			return SecurePlayerPrefs.GetBool("showAnimation", true);
		}
		set
		{
			SecurePlayerPrefs.SetBool("showAnimation", value);
		}
	}

	/// <summary>
	/// Old-API sessions test the role string "teach" and new-API sessions test role id 4.
	/// </summary>
	public bool IsTeacher
	{
		get
		{
			if (!IsNewApi)
			{
				return Role == "teach";
			}
			else
			{
				return RoleId == 4;
			}
		}
	}

	public bool IsGraduate
	{
		get
		{
			// Requires a non-guest session, so the guest user built in InitLoadingGamingScene with
			// status 7 is not a graduate.
			return !IsGuest && status == 7; //7 - означає, що це випускник
		}
	}

	public static bool IsOldApi
	{
		get
		{
			return !IsNewApi;
		}
	}

	/// <summary>
	/// Static, so it is shared by every check in the process. ResetUser sets it back to false, and
	/// other code is expected to set it before login.
	/// </summary>
	[NonSerialized] public static bool IsNewApi = false;

	private string _login;
	public string Login
	{
		get
		{
			// Guests always report DEFAULT_TOKEN no matter what _login holds.
			if (Token == DEFAULT_TOKEN)
				return DEFAULT_TOKEN;  // Для старого бэка, потому что там нужен другой unique user name для гостей
			return _login;
		}
		set
		{
			_login = value;
		}
	}

	public string UserKey
	{
		get
		{
			// Example: login "GUEST" as a guest gives "GUEST_Guest". A signed-in user gives the
			// login, an underscore and the user name.
			return Login + "_" + (IsGuest ? "Guest" : UserName);
		}
	}

	public string CurrentPassword { get; set; }

	private bool pauseState;

	/// <summary>
	/// Turns multitouch off, keeps this object across scene loads, and starts logging, which
	/// OnApplicationQuit shuts down.
	/// </summary>
	private void Awake()
	{
		Input.multiTouchEnabled = false;
		DontDestroyOnLoad(gameObject);
		LogHelper.Init();
	}

	private void OnApplicationQuit()
	{
		LogHelper.DeInit();
	}

	/// <summary>
	/// homeworkIds is allocated before Init because the logout flow runs ClearHomeworkIds. The
	/// language must be loaded before the UI resets its texts and the language button.
	/// </summary>
	private void Start()
	{
		// Restores the stored frame rate and vsync, using FrameRates[0] and vsync 1 when nothing
		// is stored.
		Application.targetFrameRate = SecurePlayerPrefs.GetInt(framePerSecond, FrameRates[0]);
		QualitySettings.vSyncCount = SecurePlayerPrefs.GetInt(verticalSync, 1);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		eventManager.Init(GetComponentInChildren<EventSystem>());
		IsHomeworkSet = false;
		PlayingStopped();
		homeworkIds = new string[Enum.GetNames(typeof(GameType)).Length];

		ShowHints = SecurePlayerPrefs.GetBool("showHints", true);

		InitLang();
		
		Singleton<UIPrimeController>.I.ResetLanguage();
		Singleton<UIPublicPanel>.I.ActivateLanguageButton(Language);
		
		Init();
	}

	/// <summary>
	/// Uses the device language if ParamLanguage defines the same numeric value and English
	/// otherwise. A language saved earlier under "language" overrides both.
	/// </summary>
	private static void InitLang()
	{
		var srcLang = (int) Application.systemLanguage;
		var defaultLang = ParamLanguage.en;
		if (Enum.IsDefined(typeof(ParamLanguage), srcLang))
			defaultLang = (ParamLanguage) srcLang;
		
		Language = (SystemLanguage) SecurePlayerPrefs.GetInt("language", (int) defaultLang);

		langObj = new Lang(LANGUAGE_PATH, Language.ToString());
	}

	/// <summary>
	/// The countdown only runs while homework is playing and time is not negative. A left click is
	/// raycast against the world layer mask when a scene camera exists.
	/// </summary>
	private void Update()
	{
		if (autoHWPlaying)
		{
			if (AutoHWTimer >= 0f)
				AutoHWCountDown();
		}
		
		if (Input.GetMouseButtonDown(0))
		{
			var mousePos = Input.mousePosition;
				RaycastHit hit;

			if (SceneCamera.Instance != null)
			{
				// When the ray hits nothing, hit keeps its default value and hit.transform is
				// null, so OnClick receives a null transform.
				Physics.Raycast(SceneCamera.MainCamera.ScreenPointToRay(mousePos), out hit, Mathf.Infinity, eventManager.WorldLayerMask);
				eventManager.OnClick(mousePos, hit.transform);
			}
			else
			{
				eventManager.OnClick(mousePos);
			}
		}
	}

	/// <summary>
	/// Italian, Estonian, Polish, Belarusian and Romanian each map to their own site, and every
	/// other language falls back to the default site.
	/// </summary>
	public string GetUrlByLanguage(SystemLanguage sl)
	{
		switch (sl)
		{
			case SystemLanguage.Italian:
				return "http://site-it.example/";
			case SystemLanguage.Estonian:
				return "http://site-ee.example/";
			case SystemLanguage.Polish:
				return "https://site-pl.example/";
			case SystemLanguage.Belarusian:
				return "https://site-by.example/";
			case SystemLanguage.Romanian:
				return "https://site-md.example/";
			default: 
				return "https://site-ua.example/";
		}
	}
	
	/// <summary>
	/// The old API fetches the message through LoadMessageCrt and the new API through UserApi. Both
	/// paths answer through callback.
	/// </summary>
	public void LoadMessage(Action<string> callback)
	{
            if (IsOldApi)
		StartCoroutine(LoadMessageCrt(callback));
	    else
		Api.UserApi.GetMessage(callback);
	}

	/// <summary>
	/// Does nothing unless homework is set. It keeps the current time so RevertTimer can restore
	/// it.
	/// </summary>
	public void StartTimer()
	{
		if (!IsHomeworkSet)
			return;
		autoHWPlaying = true;
		autoHWSavedTime = AutoHWTimer;
	}

	public void RevertTimer()
	{
		AutoHWTimer = autoHWSavedTime;
	}

	public void PauseTimer()
	{
		autoHWPlaying = false;
	}

	/// <summary>
	/// Returns the index of the current target rate in FrameRates, or 0 when nothing matches.
	/// Example: 60 gives 1, -1 gives 2 and 45 gives 0. Index 0 is never compared.
	/// </summary>
	public int GetFrameRateId()
	{
		var result = 0;
		for (var i = 1; i < FrameRates.Length; i++)
		{
			if (Application.targetFrameRate == FrameRates[i])
			{
				result = i;
			}
		}

		return result;
	}

	/// <summary>
	/// Lowers the remaining time and clamps it at zero. Example: 3 seconds left and bonusTime 5
	/// leaves 0.
	/// </summary>
	public void UpdateTimerOnCorrectAnswer(float bonusTime)
	{
		Debug.Log("UpdateTimerOnCorrectAnswer");
		AutoHWTimer -= bonusTime;
		if (AutoHWTimer < 0f)
		{
			AutoHWTimer =  0f;
		}
	}

	/// <summary>
	/// Persists each setting immediately with SecurePlayerPrefs.Save so it survives a restart.
	/// </summary>
	public void SetHintShow(bool showHints)
	{
		ShowHints = showHints;
		SecurePlayerPrefs.SetBool("showHints", ShowHints);
		SecurePlayerPrefs.Save();
	}

	public void SetFPS(int fps)
	{
		Application.targetFrameRate = fps;
		SecurePlayerPrefs.SetInt(framePerSecond, fps);
		SecurePlayerPrefs.Save();
	}

	public void SetVSync(bool vsync)
	{
		var vSyncCount = vsync ? 1 : 0;
		QualitySettings.vSyncCount = vSyncCount;
		SecurePlayerPrefs.SetInt(verticalSync, vSyncCount);
		SecurePlayerPrefs.Save();
	}

	/// <summary>
	/// Reloads the text table, saves the choice, and refreshes every LocalizationHelper under the
	/// UI root before raising OnLanguageChange for other listeners.
	/// </summary>
	public void ChangeLanguage(SystemLanguage language)
	{
		Language = language;
		langObj.SetLanguage(LANGUAGE_PATH, Language.ToString());
		SecurePlayerPrefs.SetInt("language", (int) Language);
		SecurePlayerPrefs.Save();

		var localizationHelpers = Singleton<UIPrimeController>.I.GetComponentsInChildren<LocalizationHelper>();
		foreach (var helper in localizationHelpers)
		{
			helper.UpdateView();
		}
		
		OnLanguageChange?.Invoke();
	}

	public static string GetLanguageString(string name)
	{
		return langObj.GetString(name);
	}
	
	public static string GetCardLanguageString(int card_code, string name)
	{
		return langObj.GetCardString(card_code, name);
	}

	public static string GetString(string name)
	{
		return GetLanguageString(name);
	}

	/// <summary>
	/// Stores both values in SecurePlayerPrefs, where LoadLoginPassword reads them back.
	/// </summary>
	public void SaveLoginSettings(string login, string password)
	{
		SecurePlayerPrefs.SetString("login", login);
		SecurePlayerPrefs.SetString("password", password);
		SecurePlayerPrefs.Save();
	}

	/// <summary>
	/// Returns [login, password] only when both stored values are non-empty, and null otherwise.
	/// </summary>
	public string[] LoadLoginPassword()
	{
		string[] result = null;
		var storedLogin = SecurePlayerPrefs.GetString("login");
		var storedPassword = SecurePlayerPrefs.GetString("password");

		if (!string.IsNullOrEmpty(storedLogin) && !string.IsNullOrEmpty(storedPassword))
		{
			result = new string[2];
			result[0] = storedLogin;
			result[1] = storedPassword;
		}
		
		return result;
	}

	public void RequestLogin(string login, string password, Action<AuthResponse> callback)
	{
		StartCoroutine(LoginCrt(login, password, callback));
	}

	/// <summary>
	/// A null profile builds a guest user with the localized guest name. Otherwise the profile
	/// fields are copied into an AuthUser. SetUserCredentials is called without reset, so LoadGame
	/// follows.
	/// </summary>
	public void InitLoadingGamingScene(Api.Types.Profile profile)
	{
		Singleton<UIPrimeController>.I.GoLoadingPanel(true);

        AuthUser user = null;
        if (profile == null)
        {
		 user = new AuthUser()
		{
			token = DEFAULT_TOKEN,
			name = langObj.GetString("GuestButtonText"),
			hw_type = string.Empty,
			notification = 0,
			franch_email = string.Empty,
			role_id = DEFAULT_ROLE_ID,
			status = 7
		};
        }
	    else
	    {
		    user = new AuthUser()
		    {
			    name = profile.name,
			    role = profile.role,
			    role_id = profile.role_id,
			    id = profile.id,
			    token = profile.token,
			    status = profile.status,
			    notification = profile.notification,
			    hw_type = profile.hw_type,
			    balance = profile.balance,
			    franch_email = profile.franch_email,
            };
	    }

		SetUserCredentials(user);
	}

	/// <summary>
	/// Asks for the game scene first and then works out the olympiad flag and topic limits. It
	/// fetches settings when they are available, or else applies fixed limits.
	/// </summary>
	private void LoadGame()
	{
		LoadGameScene();
		
		if (Session.IsNewApi && !Session.I.IsGuest)
		{
			olympicAvailable = true;
		}
		else
		{
			olympicAvailable = false;
		}

		if (!IsGuest)
		{
			if (SettingsAvailable)
			{
				RequestSchoolSettings(
					(response) =>
					{
						OnSettingsLoaded(response);
						CheckOlympicLeader();
					}
				);
			}
			else
			{
				// Fixed limits for users whose settings are not served: topic 54 for status 7 and
				// 53 for any other status, with 4 digits.
				var response = new SchoolSettingsResponse()
				{
					topic = (status == 7 ? 54 : 53).ToString(),
					digits = 4.ToString()
				};

				OnSettingsLoaded(response);

				CheckOlympicLeader();
			}
		}

		Singleton<SocialManager>.I.UpdateAvatar();
		
		Singleton<UIPrimeController>.I.profilePanel.SetUserName(UserName);
	}

	/// <summary>
	/// If the bundles are already loaded, it goes straight to FinishedLoadingBundles. Otherwise it
	/// sets LoadGamingScene so the bundle loader's finish can open the scene. A pending forced
	/// cache clear is consumed by one reload.
	/// </summary>
	private void LoadGameScene()
	{
		if (bundlesLoaded)
		{
			LoadGamingScene = true;
			FinishedLoadingBundles();
			return;
		}
		
		LoadGamingScene = true;
		if (assetLoader.isForceClearCache)
		{
			assetLoader.ReloadBundleLoading();
			assetLoader.isForceClearCache = false;
			return;
		}
		
		assetLoader.isError = false;
		assetLoader.ReloadBundleLoading();
	}

	/// <summary>
	/// Reuses the bundle URIs already fetched. ResetUser nulls dedAssetUri, which forces a new URL
	/// request.
	/// </summary>
	private void LoadBundles()
	{
		if (dedAssetUri == null)
			StartCoroutine(RequestBundlesUrl(ReceivedDedAssetUrl));
		else
			ReceivedDedAssetUrl();
	}

    /// <summary>
    /// Stops every running request, then logs out with a callback that resets the session and
    /// clears the bundle cache after "main" loads.
    /// </summary>
    public void ResetAssetCache()
	{
		StopAllCoroutines();

		LogOut((param) => {
			ResetSession();
			assetLoader.ForceClearCache();
		}, true);
	}

	/// <summary>
	/// Empties the task ids and stops the homework timer, so later results carry an empty task_id.
	/// </summary>
	public void ClearHomeworkIds()
	{
		for (int i = 0; i < homeworkIds.Length; i++)
		{
			homeworkIds[i] = string.Empty;
		}

		IsHomeworkSet = false;
		PauseTimer();
	}

	/// <summary>
	/// Sets the current part back to the full count so that the next countdown reports each part
	/// again from the top.
	/// </summary>
	public void ClearAutoHomework()
	{
		Debug.Log("ClearAutoHomework");
		AutoHWTimer = 0;
		autoHWTimerCap = 0;
		autoHWTimerPart = homeworkTotalParts;
		IsHomeworkSet = false;
		PauseTimer();
	}

	/// <summary>
	/// gameType indexes homeworkIds, so it must be one of the GameType values that existed when
	/// Start allocated the array.
	/// </summary>
	public void SetHomeworkId(GameType gameType, string idStr)
	{
		homeworkIds[(int) gameType] =  idStr;
	}

	/// <summary>
	/// Non-guests with a stored franchise email send to that address and everyone else sends to the
	/// default feedback address. The subject is "Soroban: " followed by the user name.
	/// </summary>
	public void SendFeedback(string email, string message, Action<string> callback)
	{
		var franch_email = DEFAULT_FEEDBACK_EMAIL;
		if (!IsGuest)
		{
			if (!contactFranchiseEmail.Equals(string.Empty))
			{
				franch_email = contactFranchiseEmail;
			}
		}
		
		Singleton<MailSender>.AutoInstance.Send(email, UserName, franch_email, $"Soroban: {UserName}", message, callback);

		var feedbackInfo = new Feedback()
		{
			project = Application.platform.ToString(),
			user_name = email,
            message = message.GetTranslit()
		};
	}
	
	/// <summary>
	/// Guests get null. The old API posts for settings. New-API teachers and graduates get fixed
	/// settings of 2 digits and topic "M3". Other new-API users use their last topic from the
	/// server.
	/// </summary>
	public void RequestSchoolSettings(Action<SchoolSettingsResponse> callback)
	{
		if (IsGuest)
		{
			callback?.Invoke(null);
			return;
		}
		
		if (!IsNewApi)
		{
			StartCoroutine(LoadSchoolSettingsCrt(callback));
		}
		else if (IsTeacher || IsGraduate)
		{
			OnGetLastTopic(callback, new Api.Types.AccessStatus {
				digits = 2,
			    game_topic = "M3"
            });
		}
		else
		{
			Api.UserApi.GetLastTopic((Api.Types.AccessStatus accessStatus) =>
			{
				OnGetLastTopic(callback, accessStatus);
			});
		}
	}

	/// <summary>
	/// Fills gaps before converting. A null status or empty topic becomes "S2", and 0 digits
	/// becomes 1. The result is applied through OnSettingsLoaded before the caller's callback runs.
	/// </summary>
	void OnGetLastTopic(Action<SchoolSettingsResponse> callback, Api.Types.AccessStatus accessStatus)
	{
		if (String.IsNullOrEmpty(accessStatus?.game_topic))
		{
			if (accessStatus == null)
				accessStatus = new Api.Types.AccessStatus();
			
			accessStatus.game_topic = "S2";
		}
		
		if (accessStatus.digits == 0)
			accessStatus.digits = 1;
		
		var response = new SchoolSettingsResponse()
		{
			digits = accessStatus.digits.ToString(),
			topic = accessStatus.GetOldTopic().ToString()
		};
		OnSettingsLoaded(response);
		callback?.Invoke(response);
	}
	
	public void RequestManualHomework(Action<ManualHomeworkResponse> callback, GameType type)
	{
        StartCoroutine(LoadManualHomeworkCrt(callback, type));
	}

	public void RequestAutoHomeworkMap(Action<AutoHomeworkMap, Api.AutoHWMapAltResponse> callback)
	{
		StartCoroutine(LoadAutoHomeworkMapCrt(callback));
	}

	/// <summary>
	/// Keeps the set id and brief index so WriteAutoHWStatCrt can report results for the same set.
	/// </summary>
	public void RequestAutoHomework(Action<AutoHomeworkResponse> callback, string setId, int briefIndex)
	{
		currentSetId = setId;
		currentBriefIndex = briefIndex;
		StartCoroutine(LoadAutoHomeworkCrt(callback, setId, briefIndex));
	}

	/// <summary>
	/// Runs for non-guests, or for anyone in the Windows editor. It parses the topic into both
	/// limits, then forces teacher and graduate limits and refreshes the standard games and the
	/// themes.
	/// </summary>
	public void UpdateMaxTopicIds()
	{
		if (!IsGuest || Application.platform == RuntimePlatform.WindowsEditor)
		{
			RequestSchoolSettings(
				delegate (SchoolSettingsResponse response)
				{
					if (response != null)
					{
						int.TryParse(response.topic, out MaxHomeworkId);
						int.TryParse(response.topic, out maxTopicId);
					}

					if (IsTeacher || IsGraduate)
					{
						MaxHomeworkId = maxTopicId = IsOldApi ? 54 : 62;
					}

					Singleton<GameSelection>.I.ToggleStandard();
					Singleton<UIThemesManager>.I.UpdateThemes(MaxHomeworkId);
				}
			);
		}
	}
	    /// <summary>
	    /// Handshake with the bundle loader. LoadGamingScene means a login asked for the game scene
	    /// and bundlesLoaded means the bundles are ready. Whichever side finishes last opens the
	    /// scene.
	    /// </summary>
	    public bool LoadGamingScene;
	    public bool bundlesLoaded = false;

	public void Quit()
	{
		Application.Quit();
	}

	public void PlayingStopped()
	{
		IsBusyPlaying = false;
	}

	/// <summary>
	/// Clears statistics and popups, then loads "main". When that load finishes, ResetSession runs
	/// unless a callback is passed in, in which case that callback replaces the reset entirely.
	/// </summary>
	public void LogOut(Action<AsyncOperation> logoutCallback = null, bool stopAllCoroutines = true)
	{
		Action<AsyncOperation> resetSessionCallback = (AsyncOperation operation) => ResetSession(operation, stopAllCoroutines);
		if (logoutCallback != null)
			resetSessionCallback = logoutCallback;

        StatManager.Reset();

        Singleton<PopupController>.I.SkipAll();
        GameHelper.SceneLoad("main", resetSessionCallback);
		LoadGamingScene = false;

		Api.HomeworkApi.currentHomework = null;
		NewRoomController.mode = Mode.Default;
	}

	/// <summary>
	/// Opens the AR scene only when IsARAvailable. Otherwise it shows a short popup.
	/// </summary>
	public void LoadAR()
	{
		if (IsARAvailable)
		{
			Singleton<UIPrimeController>.I.GoEmpty();
			GameHelper.SceneLoad("AR", null);
		}
		else
		{
			Singleton<PopupController>.I.Show(GetLanguageString("ar_unavailable"), 1.5f);
		}
	}
	
	/// <summary>
	/// Sets the room mode before loading so the school scene can read it when it opens.
	/// </summary>
	public void LoadSchool(Mode mode = Mode.Default)
	{
		NewRoomController.mode = mode;
		
		GameHelper.SceneLoad("SorobanSchool", OnSchoolLoaded);
	}

	void OnSchoolLoaded(AsyncOperation param)
	{
		GameHelper.ResetTextLanguage();
		Singleton<UIPrimeController>.I.GoSchool();
	}

	/// <summary>
	/// Non-students, users without settings and guests go to the standard games. Students check AR
	/// access and open homework unless goStandardGames is set.
	/// </summary>
	public void OnMainSceneLoaded(bool goStandardGames = false)
	{
		Singleton<SocialManager>.I.UpdateAvatar();

		GameHelper.ResetTextLanguage();

		if (!RoleId.Equals(DEFAULT_ROLE_ID) || !SettingsAvailable || IsGuest)
		{
			Singleton<GameSelection>.I.GoStandardGames();
		}
		else
		{
			CheckARAvailability();
			
			if (goStandardGames)
			{
				Singleton<GameSelection>.I.GoStandardGames();
			}
			else
			{
				Singleton<GameSelection>.I.GoHomework();
			}
		}
	}

	/// <summary>
	/// Marks the session busy and turns the selected theme ids into a topic flag array sized for
	/// the game type. The server coroutine answers through callback.
	/// </summary>
	public void RequestSorobanSequence(int[] themeIds, GameType gameType, int length, Capacity capacity, string optypeStr, string opnumStr, bool random, Action<SequenceResponse> callback)
	{
		IsBusyPlaying = true;
		currentCallback = callback;

	    Debug.Log("themeIds: " + JsonConvert.SerializeObject(themeIds));
	    
		var sequenceReq = new SequenceRequest()
		{
			topic = GetTopic(themeIds, SorobanUtility.TOPIC_SIZE[(int)gameType]),
			digits = (int) capacity,
			count = length,
			type = gameType,
			optype = optypeStr,
			opnum = opnumStr,
			random = random
		};
        
		StartCoroutine(GetGameSequenceCrt(sequenceReq, callback));
	}
	
	/// <summary>
	/// Builds the sequence locally and calls back before returning, with no server request. Only
	/// the highest theme id sets the opened topic.
	/// </summary>
	public void RequestSorobanSequenceInternal(int[] themeIds, int length, Capacity capacity, string optypeStr, string opnumStr, bool random, Action<SequenceResponse> callback)
	{
		IsBusyPlaying = true;
		currentCallback = callback;

		// The library sets the length by the level; a base number needs two digits without rounding.
		bool rounding = string.Equals(optypeStr, "rounding", StringComparison.OrdinalIgnoreCase);
		// Example: opnum "Hundred" gives 100, "fifty" gives 50 and anything else gives 0. The base
		// number is kept only for Capacity.Two without rounding.
		int baseNumber = string.Equals(opnumStr, "hundred", StringComparison.OrdinalIgnoreCase) ? 100 : string.Equals(opnumStr, "fifty", StringComparison.OrdinalIgnoreCase) ? 50 : 0;
		var dedManager = new Soroban.Statistics.DedManager(new Soroban.Statistics.PupilStatistics());
		dedManager.ActiveExerciseFeatures = new Soroban.Statistics.ExerciseFeatures(Soroban.Statistics.GameType.Ded, (int)capacity)
		{
			Rounding = rounding,
			Symmetry = string.Equals(optypeStr, "symmetry", StringComparison.OrdinalIgnoreCase),
			BaseNumber = capacity == Capacity.Two && !rounding ? baseNumber : 0
		};
		dedManager.OpenTopic(Api.Types.AccessStatus.TopicIdToNew(themeIds.Max()), 1);
		dedManager.CreateNewExercise(DateTime.UtcNow);
		GeneratedSequenceCallback(dedManager.Steps.ToArray());
	}

	/// <summary>
	/// Marks the session busy and fetches the multiplication sequence for the given factors and
	/// digit count from the old server.
	/// </summary>
	public void RequestMultiplicationSequence(int[] factors, int digits, Action<SequenceMultiplyResponse> callback)
	{
		IsBusyPlaying = true;

		StartCoroutine(GetMultiplicationSequenceCrt(factors, digits, callback));
	}

	public void IncrementWinStreak()
	{
		winStreak++;
	}

	public void ResetWinStreak()
	{
		winStreak = 0;
	}

	/// <summary>
	/// A result counts as correct only when the two answers are equal, and that updates the win
	/// streak. The sequence values are attached only when the host is a UISorobanGamePanel.
	/// </summary>
	public void RequestWriteResult(Action<bool> callback, int[] themeIds, GameType gameType, float speed, int calculate, int capacity, int correctAnswer, int inputAnswer, bool oneString, string optype, string opnum, int actions, object host = null)
	{
        Debug.Log("Решил задание правильно");
        var result = correctAnswer == inputAnswer;
		if (result)
		{
			IncrementWinStreak();
		}
		else
		{
			ResetWinStreak();
		}
		
		var theme = GetTopic(themeIds, SorobanUtility.TOPIC_SIZE[(int)gameType]);

		int[] seq = null;
		if (host != null)
		{
			if (host is UISorobanGamePanel p)
				seq = p.GetSeq();
		}
		
		var statReq = new StatisticsRequest()
        {
			token = Token,
			theme = theme,
			gameType = gameType,
			speed = speed,
			calculate = calculate,
			digits = capacity,
			result = result ? 1 : 0,
			oneString = oneString,
			task_id = homeworkIds[(int) gameType],
			optype = optype,
			opnum = opnum,
			correctAnswer = correctAnswer,
			inputAnswer = inputAnswer,
			actions = actions,
			seq = seq,
        };
		// New-API sessions and guests store the result locally. Non-guests also commit it to the
		// homework API, and the callback reports success after one second. Old-API users post the
		// result instead.
		if (IsNewApi || IsGuest)
		{
		    if (!IsGuest)
		        Api.HomeworkApi.CommitSimulatorSeq(statReq);
            StatManager.WriteStat(statReq);
            AR.Utils.MonoBehaviorEx.Invoke(this, () =>
            { 	callback?.Invoke(true);
            }, 1f);
        }
		else
			StartCoroutine(WriteStatCrt(callback, statReq));
	}

	/// <summary>
	/// Every multiplication result extends the win streak, whatever its value. It is stored
	/// locally, committed, or posted, following the same rule as RequestWriteResult.
	/// </summary>
	public void RequestWriteMultResult(ICallback callback, float time, int factor, int digits, float showTime, int abacus = 0)
	{
		IncrementWinStreak();
		
		var statReq = new MultStatisticsRequest()
		{
			token = Token,
			time = time,
			show_time = showTime,
			factor = factor,
			digits = digits,
			task_id = homeworkIds[(int) GameType.Multiply],
			abacus = abacus,
		};

		if (IsNewApi || IsGuest)
		{
			if (!IsGuest)
				Api.HomeworkApi.CommitSimulatorMultSeq(statReq);
			StatManager.WriteStat(statReq);
			AR.Utils.MonoBehaviorEx.Invoke(this, () =>
			{
				callback?.Notify(true, CallbackAction.DataSave);
			}, 1f);
        }
		else
			StartCoroutine(WriteMultStatCrt(callback, statReq));
	}

	/// <summary>
	/// Updates and saves the local homework statistics before posting, so those statistics include
	/// the answer even if the post fails.
	/// </summary>
	public void RequestWriteAutoHWResult(GameType gameType, ICallback callback, int correctAnswer, int inputAnswer, int time = 0, int factor = 0)
	{
        if (correctAnswer == inputAnswer)
		{
			IncrementWinStreak();
			_newStat.IncrementResult(true);
		}
		else
		{
			_newStat.IncrementResult(false);
			ResetWinStreak();
		}
		_newStat._saveData.SaveInfo();
		_newStat.SaveKeys();
        Debug.Log("Решил дз");
        StartCoroutine(WriteAutoHWStatCrt(gameType, callback, correctAnswer, inputAnswer, time, factor));
	}

	/// <summary>
	/// Updates the win streak, then confirms the result on the next frame without sending anything.
	/// </summary>
	public void RequestWriteOlympicSingleResult(ICallback callback, bool isCorrectAnswer)
	{
		if (isCorrectAnswer)
		{
			IncrementWinStreak();
		}
		else
		{
			ResetWinStreak();
		}
		
		StartCoroutine(WriteOlympicSingleResult(callback, isCorrectAnswer));
	}

	public void RequestWriteOlympicTotalResult(Action callback, int levelId,int correctAnswers, float playTime)
	{
		StartCoroutine(WriteOlympicTotalResult(callback, levelId, correctAnswers, playTime));
	}

	/// <summary>
	/// Guess-number scores always come from the local database for the week. Old-API non-guests ask
	/// the server, and everyone else reads StatManager.
	/// </summary>
	public void RequestStatistics(GameType gameType, Action<StatResponse> callback)
	{
		if (gameType == GameType.GuessNumber)
		{
			callback.Invoke(Singleton<DBManager>.I.GetGuessNumberScores((int) StatRange.WEEK));

			return;
		}
		if (IsOldApi && !IsGuest)
			StartCoroutine(GetStatCrt(gameType, callback));
		else
			callback?.Invoke(StatManager.GetStat(gameType));
	}

	/// <summary>
	/// The new API reads the level statistics through OlympiadApi and the old API posts for them.
	/// </summary>
	public void RequestOlympicStat(Action<OlympicStatisticsRequest> callback, int levelId)
	{
		if (IsNewApi)
		{
			OlympiadApi.GetStat(levelId, callback);
		}
		else
		{
			StartCoroutine(GetOlympicStatCrt(callback, levelId));
		}
	}

	public void RequestCurrentCard(Action<CardResponse> callback)
	{
		StartCoroutine(GetCurrentCard(callback));
	}

	public void RequestAllCards(Action<CardResponse[]> callback)
	{
		StartCoroutine(GetAllCards(callback));
	}

	public void RequestAllCardsStudent(Action<CardResponse[]> callback)
	{
		StartCoroutine(GetAllCardsStudent(callback));
	}

	public void RequestCardInfo(string id, Action<CardResponse> callback)
	{
		StartCoroutine(GetCardInfo(id, callback));
	}

	public void RequestAccessAr(Action<bool> callback)
	{
		StartCoroutine(GetAccessAr(callback));
	}

	/// <summary>
	/// The guest token is answered at once with a guest response, and no request is sent.
	/// </summary>
	public void RequestProfileSelect(string token, Action<Api.ProfileSelectResponse> callback)
	{
        if (token == Session.DEFAULT_TOKEN)
        {
            callback?.Invoke(new Api.ProfileSelectResponse() { token = Session.DEFAULT_TOKEN });
            return;
        }

		StartCoroutine(ProfileSelect(token, callback));
	}

	public void RequestTexture(string iconUrl, Action<Texture2D> callback)
	{
		StartCoroutine(GetTexture(iconUrl, callback));
	}

	public void RequestSprite(string iconUrl, int size, Action<Sprite> callback)
	{
		StartCoroutine(GetSprite(iconUrl, size, callback));
	}

	public void RequestAssetBundle(CardResponse card, Action<AssetBundle> callback)
	{
		// The bundle path is appended to ApiHelper.universalUrl after leading slashes are removed,
		// and the card version is used as the cache version.
		RequestAssetBundle(ApiHelper.universalUrl + card.Bundle.TrimStart('/'), card.version, callback);
	}

	public void RequestAssetBundle(string url, int version, Action<AssetBundle> callback)
	{
		StartCoroutine(GetAssetBundle(url, version, callback));
	}

	/// <summary>
	/// Guests get no check. The old API asks for AR access and the student's cards. The new API
	/// uses ArApi for access and UserApi for the card list.
	/// </summary>
	private void CheckARAvailability()
	{
		if (!IsGuest)
		{
			if (IsOldApi)
			{
				RequestAccessAr(AccessArCallback);
				RequestAllCardsStudent(AllCardsCallback);
			}
			else
			{
				Api.ArApi.GetAccess((Api.Types.AccessStatus accessStatus) =>
				{
					AccessArCallback(accessStatus != null && accessStatus.status);
				});
				Api.UserApi.GetCards((List<CardResponse> list) =>
				{
					// AR counts as available when any card is issued or has no issuing teacher. A
					// null list gives false.
					arAvailable = list?.Any(response => response.Issued || string.IsNullOrEmpty(response.issued_teacher)) ?? false;
				});
			}
		}
	}

	/// <summary>
	/// Stores the access flag and redraws the AR panel with its current visibility.
	/// </summary>
	private void AccessArCallback(bool hasArAccess)
	{
		ArCityEnable = hasArAccess;
		Singleton<UIPrimeController>.I.ShowARPanel(Singleton<UIPrimeController>.I.arCallPanel.gameObject.activeSelf);
	}

	private void AllCardsCallback(CardResponse[] cards)
	{
		// AR is available only when at least one card came back.
		arAvailable = cards != null && cards.Length > 0;
	}

	/// <summary>
	/// Reads clips from the built-in set or from the "Ded" bundle and skips "Idle". Clip names must
	/// be unique, because Dictionary.Add throws on a repeated key.
	/// </summary>
	private void LoadSorobanAnimationLengths()
	{
		if (AnimationLengths == null)
			AnimationLengths = new Dictionary<string, float>();
		AnimationLengths.Clear();
		var allAnimations = assetLoader.useDefaultBundles ? assetLoader.animationClips : assetLoader.Bundles["Ded"].LoadAllAssets<AnimationClip>();
		for (var i = 0; i < allAnimations.Length; i++)
		{
			if (!allAnimations[i].name.Equals("Idle"))
				AnimationLengths.Add(allAnimations[i].name, allAnimations[i].length);
		}
	}

	/// <summary>
	/// Restores normal time scale and the guest user. The first reset ever shows the greetings
	/// panel and later resets show the user-type panel. The timer panel is always hidden.
	/// </summary>
	private void ResetSession(AsyncOperation param = null, bool stopAllCoroutines = true)
	{
		if (stopAllCoroutines)
            StopAllCoroutines();

		Time.timeScale = 1;
		ResetUser();
		StatManager.Reset();
		
		if (freshStart)
		{
			Singleton<UIPrimeController>.I.GoGreetings();
		}
		else
		{
			Singleton<UIPrimeController>.I.GoUserTypePanel();
		}

		freshStart = false;
		
		Singleton<UIPrimeController>.I.GoTimerPanel(false);
	}

	public int CurrentUserId { get; set; }
	/// <summary>
	/// The guest token skips profile selection. The new API selects the profile by user id and
	/// transaction key. The old API swaps the token for the one that profile-select returns.
	/// </summary>
	private void SetUserCredentials(AuthUser user, bool reset = false)
	{
		if (user.token == DEFAULT_TOKEN)
		{
			ProfileSelectCallback(user, new Api.Types.Profile(), reset);
			return;
		}

        CurrentUserId = user.id;

		if (IsNewApi)
		{
			Api.AuthApi.ProfileSelection(user.id, ApiHelper.transactionKey,
				(result) => { ProfileSelectCallback(user, result, reset); });
		}
		else
		{
			RequestProfileSelect(user.token,
				(result) =>
			{
                user.token = result.token;
				ProfileSelectCallback(user, null, reset);
			});
		}
	}

	/// <summary>
	/// Applies the user only when the new API has a token, or on the old API, or for a guest.
	/// Otherwise it logs out with an empty callback, so the logout reset is skipped.
	/// </summary>
	private void ProfileSelectCallback(AuthUser user, Api.Types.Profile result, bool reset)
	{
		var isGuestUser = user.token != null && user.token.Equals(DEFAULT_TOKEN);

            if ((!string.IsNullOrEmpty(Api.ApiHelper.token) || !IsNewApi) || isGuestUser)
		{
			if (isGuestUser)
			{
				Token = user.token;
			}
			else if (IsNewApi)
			{
				// On the new API the session token and the transaction key both become the token
				// ApiHelper received during profile selection.
				Api.ApiHelper.transactionKey = Token = Api.ApiHelper.token;
			}
			else
			{
				Token = user.token;
			}

			UserName = user.name;
			UserId = $"id{user.id}";
			contactFranchiseEmail = user.franch_email;
			
			if (IsNewApi)
			{
				RoleId = user.role_id;
				// The payment reminder is armed only from day 6 to day 10 of the month, and only
				// when the balance is negative.
				if (DateTime.Today.Day >= 6 && DateTime.Today.Day <= 10)
					payNotification = user.balance < 0f;
				else
					payNotification = false;
			}
			else
			{
                // The old role string "student" maps to DEFAULT_ROLE_ID and any other role maps to
                // 0.
                RoleId = user.role.Equals(OLD_DEFAULT_ROLE_ID) ? DEFAULT_ROLE_ID : 0;
                Role = user.role;
				payNotification = user.notification == 1;
			}
			
			status = user.status;

			// The old API reads the homework type from hw_type after trimming and lowercasing it.
			// "manual" and "auto" are recognised, and anything else leaves None.
			if (!IsNewApi)
			{
				HomeworkType = HomeworkType.None;

				var ht = user.hw_type.Trim().ToLower();
				if (ht.Equals("manual"))
				{
					HomeworkType = HomeworkType.Manual;
				}

				if (ht.Equals("auto"))
				{
					HomeworkType = HomeworkType.Auto;
				}
			}
			
			// Listeners get true for a signed-in user and false for a guest.
			OnPermissionsChange?.Invoke(!IsGuest);

			// A reset only applies credentials, and only a real login goes on to LoadGame.
			if (!reset)
			{
				LoadGame();
			}
		}
		else
		{
			LogOut((operation) => { }, true);
		}
	}

	/// <summary>
	/// Clears the API flag, credentials, homework state and limits, and nulls dedAssetUri so bundle
	/// URLs are fetched again. The user then becomes the guest with status -1, without loading the
	/// game.
	/// </summary>
	private void ResetUser()
	{
        IsNewApi = false;
		HomeworkType = HomeworkType.None;
		CurrentEmail = "";
		CurrentPassword = "";
		ClearHomeworkIds();
		ClearAutoHomework();
		dedAssetUri = null;
		maxTopicId = 2;
		MaxHomeworkId = 2;
		maxCapacity = 1;
	    
		SetUserCredentials(new AuthUser(){ token = DEFAULT_TOKEN, name = string.Empty, hw_type = string.Empty, notification = 0, franch_email = string.Empty, role_id = DEFAULT_ROLE_ID, role = OLD_DEFAULT_ROLE_ID, status = -1 }, true);
	}

        /// <summary>
        /// Bundle locations and cache versions set by RequestBundlesUrl. They stay null and 0 when
        /// a response is missing.
        /// </summary>
        Uri dedAssetUri;
        uint dedAssetUriVersion;
        Uri staticAssetUri;
        uint staticAssetUriVersion;
	/// <summary>
	/// Shows the loading panel only if a login already asked for the game, then loads both bundles,
	/// which finish in FinishedLoadingBundles.
	/// </summary>
	private void ReceivedDedAssetUrl()
	{
		if (LoadGamingScene)
		{
			Singleton<UIPrimeController>.I.GoLoadingPanel(true);
		}
		assetLoader.InitLoad(FinishedLoadingBundles, new Uri[] { dedAssetUri, staticAssetUri }, new uint[] { dedAssetUriVersion, staticAssetUriVersion });
	}

	/// <summary>
	/// If no login has asked for the game yet, it flags the loader to open the game later and
	/// returns. Otherwise the scene opens only when bundles exist or the default bundles are in
	/// use.
	/// </summary>
	private void FinishedLoadingBundles()
	{	
        bundlesLoaded = true;
        Debug.Log("FinishedLoadingBundle");
        if (!LoadGamingScene)
		{
			assetLoader.loadGameAfterBundle = true;
			return;
		}
		
		if (assetLoader.Bundles != null && assetLoader.Bundles.Any() || assetLoader.useDefaultBundles)
		{
			Singleton<UIPrimeController>.I.GoLoadingPanel(false);
			LoadSorobanAnimationLengths();
			GameHelper.SceneLoad("Soroban", OnGameSceneLoaded);
		}
	}

	/// <summary>
	/// The payment popup is shown to users who are neither graduates nor teachers, and then
	/// homework is opened.
	/// </summary>
	private void OnGameSceneLoaded(AsyncOperation param = null)
	{
		if (payNotification && !IsGraduate && !IsTeacher)
		{
			Singleton<PopupController>.I.Show(GetLanguageString("pay_notification_text"), 1800f, PopupType.Classic);
		}

		OnMainSceneLoaded(false);
	}
	
	/// <summary>
	/// Builds a 0/1 array where index i is 1 when i is among the theme ids. Example: size 5 and ids
	/// [1, 3] give [0, 1, 0, 1, 0]. Ids outside the range are ignored.
	/// </summary>
	private Topic GetTopic(int[] themeIds, int size)
	{
		var topic = new Topic { data = new int[size] };
		for (var i = 0; i < topic.data.Length; i++)
		{
			for (var j = 0; j < themeIds.Length; j++)
			{
				if (i != themeIds[j])
				{
					continue;
				}

				topic.data[i] = 1;
				break;
			}
		}

		return topic;
	}

	/// <summary>
	/// The logout passes false so that the bundle-URL coroutine started right after it is not
	/// stopped when the scene-load callback runs ResetSession.
	/// </summary>
	private void Init()
	{
		LogOut(null, false);
		LoadBundles();
		Singleton<AudioController>.I.SetListener(true);
	}

	/// <summary>
	/// Reports a new part only when it drops. Example: cap 300, 150 seconds left and 10 parts gives
	/// ceil(5) = 5.
	/// </summary>
	private void AutoHWCountDown()
	{
		AutoHWTimer -= Time.deltaTime;

		var newPart = Mathf.CeilToInt(AutoHWTimer / autoHWTimerCap * homeworkTotalParts);
		if (newPart < autoHWTimerPart)
		{
			autoHWTimerPart = newPart;

			OnHomeworkTimerPartUpdated?.Invoke(autoHWTimerPart);
		}
	}

	/// <summary>
	/// A missing sequence opens the offline panel with a request error and an exit button, logs the
	/// exception and returns true. A valid sequence hides the panel.
	/// </summary>
	private bool IsNullSeq(SequenceResponse sequence)
	{
		if (sequence == null || sequence.sequence == null)
		{
			Singleton<UIPrimeController>.I?.GoOfflinePanel(true);
			Singleton<UIPrimeController>.I.offlinePanel.ChangePingText("error_request");
			Singleton<UIPrimeController>.I.offlinePanel.ShowExitButton();
			Debug.LogException(new Exception("CurrentSequenceResponse or sequence == null"));
			return true;
		}
		
		Singleton<UIPrimeController>.I?.GoOfflinePanel(false);

		return false;
	}
	
	#region Requests
	
    /// <summary>
    /// Posts the token and falls back to the localized "no message" text when the reply has no
    /// text.
    /// </summary>
    private IEnumerator LoadMessageCrt(Action<string> callback)
	{
		var url = ApiHelper.OldServerUrl + PUSH_MESSAGE_URL;

		var form = new WWWForm();
		form.AddField("token", Token);

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s.Trim(); }));
            
		var push = JsonUtility.FromJson<PushMessage>(responseStr);

		var message = GetLanguageString("no_push_message");
		if (push != null && !string.IsNullOrEmpty(push.text))
		{
			message = push.text;
		}

		callback.Invoke(message);
	}

	/// <summary>
	/// Maps the raw reply to the callback's argument. An empty reply gives null and "{}" gives an
	/// empty response. A reply with "old_app_version" gives one user carrying that token. Otherwise
	/// the reply is parsed and the login is kept as the current email.
	/// </summary>
	private IEnumerator LoginCrt(string login, string password, Action<AuthResponse> callback)
	{
		// The password is sent Base64-encoded in the pwd field, together with the app version, IP
		// and device model.
		var enc = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password));

		var form = new WWWForm();
		form.AddField("log", login);
		form.AddField("pwd", enc);
		form.AddField("app_version", Application.version);
		form.AddField("ip", myIP);
		form.AddField("device", SystemInfo.deviceModel);

		var url = ApiHelper.OldServerUrl + AUTH_URL;

		var respStr = "";
		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { respStr = s; }));

		AuthResponse response;
		if (string.IsNullOrEmpty(respStr))
		{
			response = null;
		}
		else if (respStr.Equals("{}"))
		{
			response = new AuthResponse();
		}
		else if (respStr.Contains("old_app_version"))
		{
			response = new AuthResponse
			{
				data = new AuthUser[1]
			};
			response.data[0] = new AuthUser
			{
				token = "old_app_version"
			};
		}
		else
		{
			CurrentEmail = login;
			response = JsonUtility.FromJson<AuthResponse>(respStr);
		}

		callback.Invoke(response);
	}

	/// <summary>
	/// Platform 4 is requested on macOS and 0 everywhere else. The token is sent only for
	/// non-guests. The two requests run one after the other and both results are stored before
	/// callback runs.
	/// </summary>
	private IEnumerator RequestBundlesUrl(Action callback)
	{
		int reqPlatform;
		
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
			reqPlatform = 4;
		else
			reqPlatform = 0;
		
		var form = new WWWForm();
		form.AddField("platform", reqPlatform);
		
		if (!IsGuest)
			form.AddField("token", Token);

		var dedUrl = ApiHelper.serverUrl + DED_ASSET_BUNDLE_URL;
		var staticUrl = ApiHelper.serverUrl + STATIC_ASSET_BUNDLE_URL;

		AssetBundleUrlResponse dedRespObj = null;
		AssetBundleUrlResponse staticRespObj = null;
		yield return StartCoroutine(ApiHelper.SendRequestType<AssetBundleUrlResponse>(dedUrl, form, (AssetBundleUrlResponse s) => { dedRespObj = s; }));
		yield return StartCoroutine(ApiHelper.SendRequestType<AssetBundleUrlResponse>(staticUrl, form, (AssetBundleUrlResponse s) => { staticRespObj = s; }));

		Uri bundleDedUrl = null;
		uint bundleDedVersion = 0;
		if (dedRespObj != null)
		{
			bundleDedUrl = new Uri(dedRespObj.url);
			bundleDedVersion = dedRespObj.version;
		}
		dedAssetUri = bundleDedUrl;
		dedAssetUriVersion = bundleDedVersion;

		Uri bundleStaticUrl = null;
		uint bundleStaticVersion = 0;
		if (staticRespObj != null)
		{
			bundleStaticUrl = new Uri(staticRespObj.url);
			bundleStaticVersion = staticRespObj.version;
		}
		staticAssetUri = bundleStaticUrl;
		staticAssetUriVersion = bundleStaticVersion;

		callback.Invoke();
	}

	/// <summary>
	/// The topic array is sent as JSON in a form.
	/// </summary>
	private IEnumerator GetGameSequenceCrt(SequenceRequest sequenceReq, Action<SequenceResponse> callback)
	{
		var topicStr = JsonUtility.ToJson(sequenceReq.topic);

		var form = new WWWForm();
		form.AddField("topic", topicStr);
		form.AddField("digits", sequenceReq.digits);
		form.AddField("count", sequenceReq.count);
		form.AddField("type", (int) sequenceReq.type);
		form.AddField("optype", sequenceReq.optype);
		form.AddField("opnum", sequenceReq.opnum);
		form.AddField("random", sequenceReq.random ? 1 : 0);

		Debug.Log(topicStr);

		// Plus and Minus games use the flash sequence endpoint and every other type uses the ded
		// sequence endpoint.
		var url = ApiHelper.OldServerUrl;
		if (sequenceReq.type == GameType.Plus || sequenceReq.type == GameType.Minus)
			url += SEQUENCE_P_M_REQUEST_URL;
		else
			url += SEQUENCE_PM_REQUEST_URL;

		var responseText = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseText = s; }));

		currentSequenceResponse = null;
		if (!responseText.Equals(string.Empty) || responseText.Equals("{}"))
		{
			currentSequenceResponse = JsonUtility.FromJson<SequenceResponse>(responseText);
		}

		//In case we do not receive sequence - we restart it
		if (IsNullSeq(currentSequenceResponse))
		{
			StartCoroutine(GetGameSequenceCrt(sequenceReq, callback));
			yield break;
		}

		// The callback gets the sequence first. The editor-only sum of the values is logged
		// afterwards.
		callback.Invoke(currentSequenceResponse);
		var sequenceSum = Application.platform == RuntimePlatform.WindowsEditor
			         ? SorobanUtility.ParseSequenceStr(currentSequenceResponse?.sequence).Sum().ToString()
			         : "";
		Debug.Log(responseText + " : " + sequenceSum);
	}

	/// <summary>
	/// Converts the generated numbers to strings. The result becomes currentSequenceResponse
	/// without a start time, so later stat writes omit the sequence details.
	/// </summary>
	private void GeneratedSequenceCallback(int[] sequence)
	{
		var sequenceStrArr = new string[sequence.Length];
		currentSequenceResponse = new SequenceResponse();
		var msg = string.Empty;
		for (var i = 0; i < sequence.Length; i++)
		{
			string seqStr = sequence[i].ToString();
			sequenceStrArr[i] = seqStr;
			msg += seqStr + " ";
		}
		
		Debug.Log(msg);

		currentSequenceResponse.sequence = sequenceStrArr;
		
		currentCallback.Invoke(currentSequenceResponse);
	}

	/// <summary>
	/// The factors are wrapped in a Topic so they serialize under its data field.
	/// currentSequenceResponse is cleared, and an empty reply gives the callback null.
	/// </summary>
	private IEnumerator GetMultiplicationSequenceCrt(int[] factors, int digits, Action<SequenceMultiplyResponse> callback)
	{
		var sequenceReq = new Topic
		{
			data = factors
		};

		var form = new WWWForm();
		form.AddField("factors", JsonUtility.ToJson(sequenceReq));
		form.AddField("digits", digits);

		var url = ApiHelper.OldServerUrl + SEQUENCE_MULT_REQUEST_URL;

		var respStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { respStr = s; }));
		currentSequenceResponse = null;

		SequenceMultiplyResponse sequence = null;
		if (!respStr.Equals(string.Empty))
		{
			sequence = JsonUtility.FromJson<SequenceMultiplyResponse>(respStr);
		}

		callback.Invoke(sequence);
	}

	private IEnumerator CheckOlympicAvailability()
	{
		var url = ApiHelper.OldServerUrl + OLYMPIC_AVAILABILITY;

		var form = new WWWForm();
		form.AddField("token", Token);

		var respStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { respStr = s; }));

		var jsonNode = SimpleJSON.JSON.Parse(respStr);
		int.TryParse(jsonNode["status"], out var status);
		olympicAvailable = status == 1;
	}

	/// <summary>
	/// The reply is trimmed and lowercased before parsing. An empty reply or "{}" gives null.
	/// </summary>
	private IEnumerator LoadSchoolSettingsCrt(Action<SchoolSettingsResponse> callback)
	{
		var url = ApiHelper.OldServerUrl + SCHOOL_SETTINGS;

		var form = new WWWForm();
		form.AddField("token", Token);

		var respStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { respStr = s.Trim().ToLower(); }));

		SchoolSettingsResponse schoolLimit = null;
		if (!respStr.Equals(string.Empty) && !respStr.Equals("{}"))
		{
			schoolLimit = UnityEngine.JsonUtility.FromJson<SchoolSettingsResponse>(respStr);
		}

		callback?.Invoke(schoolLimit);
	}

	/// <summary>
	/// Runs for any response and also for teachers and graduates with none. A null response parses
	/// to 0 for every limit, and teachers and graduates then get fixed topic limits.
	/// </summary>
	private void OnSettingsLoaded([CanBeNull] SchoolSettingsResponse schoolLimit)
	{
		if (schoolLimit != null || Session.I.IsGraduate || Session.I.IsTeacher)
		{
			int.TryParse(schoolLimit?.topic, out maxTopicId);
			int.TryParse(schoolLimit?.digits, out maxCapacity);
			int.TryParse(schoolLimit?.topic, out MaxHomeworkId);
			Debug.Log($"Topic: {maxTopicId}. Digits: {maxCapacity}");

			if (IsTeacher || IsGraduate)
			{
				MaxHomeworkId = maxTopicId = IsOldApi ? 54 : 62;
			}

			Singleton<GameSelection>.I?.ToggleStandard();
		}
	}

	/// <summary>
	/// Works out the olympiad level from the topic limit and yesterday's date. It shows the
	/// champion popup only when yesterday's leader is the current user. Teachers are skipped.
	/// </summary>
	private void CheckOlympicLeader()
	{
		if (!olympicAvailable)
			return;

		var olympicId = GameHelper.CalculateOlympicId(maxTopicId);
		var gratzTextKey = "olympic_champion_notification";
		var date = DateTime.Now.AddDays(-1d);
		var dateStr = date.ToString("dd.MM.yyyy");

		var class_name = "";
		switch (olympicId)
		{
			case 0:
				// Level 0 uses the graduate message with no class name, and level 5 appends the
				// three-digit label to the level-4 name.
				gratzTextKey = "graduate_olympic_champion_notification";
				class_name = "";
				break;
			case 1:
				class_name = GetLanguageString("topicLevel1");
				break;
			case 2:
				class_name = GetLanguageString("topicLevel2");
				break;
			case 3:
				class_name = GetLanguageString("topicLevel3");
				break;
			case 4: {
				class_name = GetLanguageString("topicLevel4");
			} break;
			case 5: {
				class_name = GetLanguageString("topicLevel4") + "(" + GetLanguageString("capacityTextThree") + ")";
			} break;
		}
		var gratzText = GetLanguageString(gratzTextKey);
		gratzText = string.Format(gratzText, class_name, dateStr);
		
		if (!Session.I.IsTeacher)
			RequestOlympicStat((OlympicStatisticsRequest request) =>
			                                          {
			                                              if (request?.leader_last_day != null && request.leader_last_day.user.current_user)
			                                              {
			                                              Singleton<PopupController>.I.Show(gratzText, 4f);
			                                              }
			                                          }, olympicId);
	}

	/// <summary>
	/// Multiply uses the multiplication homework endpoint without a game type. A parsed reply
	/// stores its task id for that game and records its game type.
	/// </summary>
	private IEnumerator LoadManualHomeworkCrt(Action<ManualHomeworkResponse> callback, GameType type)
	{
		var url = ApiHelper.OldServerUrl;

		var form = new WWWForm();
		form.AddField("token", Token);
		if (type != GameType.Multiply)
			form.AddField("game_type", (int)type);

		url += (type == GameType.Multiply ? HOMEWORK_MULT_URL : HOMEWORK_URL);

		var respStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { respStr = s.Trim(); }));

		ManualHomeworkResponse response = null;
		var trimmedRespStr = respStr.Trim();
		if (!trimmedRespStr.Equals(string.Empty) && !trimmedRespStr.Equals("{}"))
		{
			response = UnityEngine.JsonUtility.FromJson<ManualHomeworkResponse>(respStr);
			OnManualHomeworkPartReceived?.Invoke();
		}

		if (response != null) {
			homeworkIds[(int)type] = response.id;
			response.gameType = type;
		}

		callback.Invoke(response);
	}

	/// <summary>
	/// current_date is milliseconds since the Unix epoch in UTC. A normal reply sets the timer and
	/// reports the starting part. Example: 600 seconds total, 300 left and 10 parts gives 5.
	/// </summary>
	private IEnumerator LoadAutoHomeworkMapCrt(Action<AutoHomeworkMap, Api.AutoHWMapAltResponse> callback)
	{
		var url = ApiHelper.OldServerUrl + AUTO_HOMEWORK_MAP;

		var form = new WWWForm();
		form.AddField("token", Token);
		var ts = System.DateTime.UtcNow - new System.DateTime(1970, 1, 1);
		var ms = ts.TotalMilliseconds;
		form.AddField("current_date", ms.ToString());

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));

		AutoHomeworkMap response = null;
		AutoHWMapAltResponse altResponse = null;
		if (responseStr.Length != 0 && !responseStr.Contains("no_settings"))
		{
			response = JsonUtility.FromJson<AutoHomeworkMap>(responseStr);
			autoHWTimerCap = response.game_duration;
			AutoHWTimer = response.time_remainder;

			OnHomeworkMapReceived?.Invoke(Mathf.CeilToInt(AutoHWTimer / autoHWTimerCap * homeworkTotalParts));
		}
		else if (responseStr.Contains("no_settings\"") && responseStr != "\"no_settings\"")
		{
			altResponse = JsonUtility.FromJson<AutoHWMapAltResponse>(responseStr);
			if (altResponse != null && string.IsNullOrEmpty(altResponse.response))
			{
				altResponse = null;
			}
		}

		callback.Invoke(response, altResponse);
	}
	
	/// <summary>
	/// An empty, "{}" or topic-less reply clears the homework, returns to the standard games and
	/// shows an error, and the callback is not called.
	/// </summary>
	private IEnumerator LoadAutoHomeworkCrt(Action<AutoHomeworkResponse> callback, string setId, int briefIndex)
	{
		var url = ApiHelper.OldServerUrl + AUTO_HOMEWORK_SET;
		
		Debug.Log($"set_id: {setId} brief_index: {briefIndex}");

		var form = new WWWForm();
		form.AddField("token", Token);
		form.AddField("set_id", setId);
		form.AddField("brief_index", briefIndex);

		var respStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { respStr = s; }));

		AutoHomeworkResponse response = null;
		var trimmedRespStr = respStr.Trim().ToLower();
		if (!trimmedRespStr.Equals(string.Empty) && !trimmedRespStr.Equals("{}"))
		{
			response = UnityEngine.JsonUtility.FromJson<AutoHomeworkResponse>(respStr);
		}

		if (response == null || response.topic == null || response.topic.Length == 0)
		{
			ClearAutoHomework();
			
			Singleton<GameSelection>.I.GoStandardGames();
			Singleton<PopupController>.I.Show(GetLanguageString("data_error"), 1.5f);

			yield break;
		}

		if (Utils.TestHelper.IsTestMode)
		{
			response.opnum = "fifty";
		}

        // Seeds the local statistics with this task's user, calculation, game type, digits and
        // speed, then loads and saves them before the caller starts playing.
        _newStat.SetData(UserName, response.calculate, response.game_type, response.digits, response.speed);
        _newStat.SetSaveKey(true, true);
        _newStat._loadData.LoadInfo();
        _newStat._saveData.SaveInfo();
		
		callback.Invoke(response);
	}

	/// <summary>
	/// actions is the length of the stored sequence. The sequence, start time and answers are added
	/// only when the start time parses to a positive number. Success means a non-empty reply.
	/// </summary>
	private IEnumerator WriteStatCrt(Action<bool> callback, StatisticsRequest statReq)
	{
		var form = new WWWForm();
		form.AddField("token", statReq.token);
		form.AddField("theme", JsonUtility.ToJson(statReq.theme));
		form.AddField("speed", statReq.speed.ToString("0.00", CultureInfo.InvariantCulture));
		form.AddField("actions", currentSequenceResponse.sequence.Length);
		form.AddField("calculate", statReq.calculate);
		form.AddField("digits", statReq.digits);
		form.AddField("result", statReq.result);
		form.AddField("in_string", statReq.oneString ? 1 : 0);
		form.AddField("task_id", statReq.task_id);
		form.AddField("type", (int) statReq.gameType);
		form.AddField("optype", statReq.optype);
		form.AddField("opnum", statReq.opnum);

		if (long.TryParse(currentSequenceResponse.start_time, out var startTime) && startTime > 0)
		{
			form.AddField("sequence", SorobanUtility.GetSequenceString(currentSequenceResponse.sequence));
			form.AddField("start_time", currentSequenceResponse.start_time);
			form.AddField("correct_answer", statReq.correctAnswer);
			form.AddField("input_answer", statReq.inputAnswer);
		}
		
		var url = ApiHelper.OldServerUrl + STAT_URL;

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));

		callback.Invoke(!responseStr.Equals(string.Empty));
	}

	/// <summary>
	/// Times are formatted with the invariant culture so the decimal separator is always a dot, and
	/// success means a non-empty reply.
	/// </summary>
	private IEnumerator WriteMultStatCrt(ICallback callback, MultStatisticsRequest statReq)
	{
		var form = new WWWForm();
		form.AddField("token", statReq.token);
		form.AddField("time", statReq.time.ToString("0.00", CultureInfo.InvariantCulture));
		form.AddField("factor", statReq.factor);
		form.AddField("digits", statReq.digits);
		form.AddField("task_id", statReq.task_id);
		form.AddField("show_time", statReq.show_time.ToString(CultureInfo.InvariantCulture));

		var url = ApiHelper.OldServerUrl + STAT_MULT_URL;

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));

		callback?.Notify(!responseStr.Equals(string.Empty), CallbackAction.DataSave);
	}

	/// <summary>
	/// The remaining time is truncated to whole seconds, and end_point is "1" once it reaches zero.
	/// Example: 0.7 seconds left gives timer 0 and end_point "1".
	/// </summary>
	private IEnumerator WriteAutoHWStatCrt(GameType gameType, ICallback callback, int correctAnswer, int inputAnswer, int time, int factor)
	{
		var result = correctAnswer == inputAnswer ? 1 : 0;
		var timer = (int)AutoHWTimer;
		var endPoint = (timer > 0 ? 0 : 1).ToString();
		var form = new WWWForm();
		form.AddField("token", Token);
		form.AddField("set_id", currentSetId);
		form.AddField("brief_index", currentBriefIndex);
		form.AddField("result", result);
		form.AddField("brief_timer", timer);
		
		if (gameType == GameType.Multiply)
		{
			form.AddField("time", time);
			form.AddField("factor", factor);
		}
		
		form.AddField("end_point", endPoint);
		var log = $"set_id:{currentSetId}, brief_index:{currentBriefIndex}, result:{result}, brief_timer:{timer}, time:{time}, factor:{factor}";
		
		if (currentSequenceResponse != null && long.TryParse(currentSequenceResponse.start_time, out var startTime) && startTime > 0)
		{
			var sequenceStr = SorobanUtility.GetSequenceString(currentSequenceResponse.sequence);
			var startTimeStr = currentSequenceResponse.start_time;
			form.AddField("sequence", sequenceStr);
			form.AddField("start_time", startTimeStr);
			form.AddField("correct_answer", correctAnswer);
			form.AddField("input_answer", inputAnswer);
			log += $", sequence:{sequenceStr}, start_time:{startTimeStr}, correct_answer:{correctAnswer}, input_answer:{inputAnswer}";
		}
            
		Debug.Log(log);
		var url = ApiHelper.OldServerUrl + AUTO_HOMEWORK_STAT;

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));
		
		// The callback is required, and a null callback throws only after the request has been
		// sent.
		if (callback == null)
			throw new System.NullReferenceException("callback is null");
		
		callback.Notify(!responseStr.Equals(string.Empty), CallbackAction.DataSave);
	}

	private IEnumerator WriteOlympicSingleResult(ICallback callback, bool isCorrectAnswer)
	{
		yield return new WaitForEndOfFrame();
		
		callback.Notify(true, CallbackAction.DataSave);
	}

	/// <summary>
	/// The play time is sent with four decimals and the invariant culture. The callback runs
	/// whatever the server replies.
	/// </summary>
	private IEnumerator WriteOlympicTotalResult(Action callback, int levelId, int correctAnswers, float playTime)
	{
		var form = new WWWForm();
		form.AddField("token", Token);
		form.AddField("levelId", levelId);
		form.AddField("correct_answer", correctAnswers);
		form.AddField("play_time", playTime.ToString("0.0000", CultureInfo.InvariantCulture));

		var url = ApiHelper.OldServerUrl + SAVE_OLYMPIC_RESULT;

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));

		callback?.Invoke();
	}

	/// <summary>
	/// Asks for weekly statistics in the current language, and multiplication uses its own
	/// endpoint. An empty reply or an empty JSON string ends the request without calling back.
	/// </summary>
	private IEnumerator GetStatCrt(GameType gameType, Action<StatResponse> callback)
	{
		var form = new WWWForm();
		form.AddField("token", Token);
		form.AddField("interval", StatRange.WEEK.ToString().ToLower());
		form.AddField("lang", ParamLangEx.ToLangString(Language));
		if (gameType != GameType.Multiply)
			form.AddField("type", (int)gameType);

		var url = ApiHelper.OldServerUrl;
		if (gameType == GameType.Multiply)
			url += GET_MULT_STAT_URL;
		else
			url += GET_STAT_URL;

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));
                
		if (responseStr.Equals(string.Empty) || responseStr.Equals("\"\""))
		{
			yield break;
		}
		var jsonNode = SimpleJSON.JSON.Parse(responseStr);

		var response = new StatResponse();

		for (var i = 0; i < response.headers.Length && i < jsonNode["headers"].Count; i++)
		{
			response.headers[i] = jsonNode["headers"][i];
		}

		var length = 0;
		// Counts the rows by probing indices until the node is empty or null. Each row is then
		// parsed as numbers, and anything beyond the row's field count is dropped.
		for (; !jsonNode["data"][length].Equals(string.Empty) && !jsonNode["data"][length].Equals(null); length++)
		{
		}

		if (length > 0)
		{
			response.data = new StatData[length];
			for (var i = 0; i < length; i++)
			{
				var seq = SorobanUtility.ParseSequenceStr(jsonNode["data"][i].ToString());
				response.data[i] = new StatData();
				for (var j = 0; j < seq.Length && j < response.data[i].fields.Length; j++)
				{
					response.data[i].fields[j] = seq[j];
				}
			}
		}

		callback.Invoke(response);
	}

	/// <summary>
	/// Reads yesterday's leader, then counts and parses the student rows the same way GetStatCrt
	/// counts data rows.
	/// </summary>
	private IEnumerator GetOlympicStatCrt(Action<OlympicStatisticsRequest> callback, int levelId)
	{
		var form = new WWWForm();
		form.AddField("token", Token);
		form.AddField("levelId", levelId);

		var url = ApiHelper.OldServerUrl + GET_OLYMPIC_STAT;

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));

		var jsonNode = SimpleJSON.JSON.Parse(responseStr);

		var response = new OlympicStatisticsRequest();

		response.leader_last_day = JsonUtility.FromJson<OlympicRowData>(jsonNode["leader_last_day"].ToString());

		var length = 0;
		for (; !jsonNode["students"][length].Equals(string.Empty) && !jsonNode["students"][length].Equals(null); length++)
		{
		}

		if (length > 0)
		{
			response.students = new OlympicRowData[length];
			for (var i = 0; i < length; i++)
			{
				response.students[i] = JsonUtility.FromJson<OlympicRowData>(jsonNode["students"][i].ToString());
			}
		}

		callback.Invoke(response);
	}

	/// <summary>
	/// The card requests use GET with the platform type ("1" on iPhone, "0" elsewhere), the token
	/// and the language in the query string.
	/// </summary>
	private IEnumerator GetCurrentCard(Action<CardResponse> callback)
	{
		var webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_CURRENT_CARD + "?type=" + ((Application.platform == RuntimePlatform.IPhonePlayer) ? "1" : "0") + "&token="+Token + "&lang=" + ParamLangEx.ToLangString(Session.Language));
		yield return webReq.SendWebRequest();
		
		webReq.ProcessResponse();
 
		var response = JsonUtility.FromJson<CardResponse>(webReq.downloadHandler.text);
		webReq.Dispose();
		
		callback.Invoke(response);
	}

	private IEnumerator GetAllCards(Action<CardResponse[]> callback)
	{
		var form = new WWWForm();
		form.AddField("token", Token);

		var webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_ALL_CARDS + "?type=" + ((Application.platform == RuntimePlatform.IPhonePlayer) ? "1" : "0") + "&token="+Token + "&lang=" + ParamLangEx.ToLangString(Session.Language));
		yield return webReq.SendWebRequest();
		
		webReq.ProcessResponse();
		
		var response = JsonArrayHelper.FromJson<CardResponse>(webReq.downloadHandler.text);
		webReq.Dispose();

		callback?.Invoke(response);
	}

	/// <summary>
	/// A reply that fails to parse becomes a response carrying the exception message as its error,
	/// so the caller always gets an answer.
	/// </summary>
	private IEnumerator ProfileSelect(string token, Action<Api.ProfileSelectResponse> callback)
	{
		var form = new WWWForm();
		form.AddField("token", token);

		var url = ApiHelper.OldServerUrl + PROFILE_SELECT;

		var responseStr = string.Empty;
		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (s) => { responseStr = s; }));
		
		try
		{
			var response = JsonUtility.FromJson<Api.ProfileSelectResponse>(responseStr);
			
			callback?.Invoke(response);
		}
		catch (Exception e)
		{
			callback?.Invoke(new Api.ProfileSelectResponse() {error = e.Message});
		}
	}

	private static string GetPlatformIntType()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return "1";
		}

		return "0";
	}
	
	private IEnumerator GetAllCardsStudent(Action<CardResponse[]> callback)
	{
		var webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_ALL_CARDS_STUDENT + "?type=" + GetPlatformIntType() + "&token="+Token);
		yield return webReq.SendWebRequest();
 
		webReq.ProcessResponse();
		
		var response = JsonArrayHelper.FromJson<CardResponse>(webReq.downloadHandler.text);
		webReq.Dispose();
		
		callback.Invoke(response);
	}

	private IEnumerator GetCardInfo(string id, Action<CardResponse> callback)
	{
		var webReq = UnityWebRequest.Get(ApiHelper.OldServerUrl + GET_CARD_INFO + "?type=" + GetPlatformIntType() + "&token="+Token + "&id=" + id);
		yield return webReq.SendWebRequest();
 
		webReq.ProcessResponse();
		
		var response = JsonUtility.FromJson<CardResponse>(webReq.downloadHandler.text);
		webReq.Dispose();
		
		callback.Invoke(response);
	}

	/// <summary>
	/// A missing or unparsed reply counts as no access.
	/// </summary>
	private IEnumerator GetAccessAr(Action<bool> callback)
	{
		var form = new WWWForm();
		form.AddField("token", Token);

		var url = ApiHelper.OldServerUrl + ACCESS_AR;

		var responseStr = "";

		yield return StartCoroutine(ApiHelper.SendRequest(url, form, (string s) => { responseStr = s; }));

		var response = JsonUtility.FromJson<Api.Types.Status>(responseStr);
		
		callback.Invoke(response?.status ?? false);
	}
	
	/// <summary>
	/// The icon path is trimmed of slashes and appended to universalUrl. On a network or HTTP error
	/// it only logs, and the callback is not called.
	/// </summary>
	private IEnumerator GetTexture(string iconUrl, Action<Texture2D> callback)
	{
		var url = ApiHelper.universalUrl + iconUrl.Trim('/');
		
		var webReq = UnityWebRequestTexture.GetTexture(url);
		yield return webReq.SendWebRequest();
 
		if (webReq.isNetworkError || webReq.isHttpError)
		{
			Debug.Log(webReq.error);
			webReq.Dispose();
			yield break;
		}
		
		var texture = ((DownloadHandlerTexture)webReq.downloadHandler).texture;
		webReq.Dispose();
		
		callback.Invoke(texture);
	}
	
	/// <summary>
	/// Resizes the downloaded texture to a size-by-size square and makes a sprite with a centred
	/// pivot. Errors end the request without calling back.
	/// </summary>
	private IEnumerator GetSprite(string iconUrl, int size, Action<Sprite> callback)
	{
		Debug.Log("GetSprite 1." + iconUrl);
		var webReq = UnityWebRequestTexture.GetTexture(ApiHelper.universalUrl + iconUrl.Trim('/'));
		yield return webReq.SendWebRequest();
 
		if (webReq.isNetworkError || webReq.isHttpError)
		{
			Debug.LogError(webReq.error);
			webReq.Dispose();
			yield break;
		}
		var texture = ((DownloadHandlerTexture)webReq.downloadHandler).texture;
		webReq.Dispose();
		texture.Bilinear(size, size);
		callback?.Invoke(
			Sprite.Create(texture,
				          new Rect(0, 0, size, size),
				          Vector2.one / 2.0f)
		);
	}

	/// <summary>
	/// Waits until the cache system is ready and loads through the cache with the given version. A
	/// failed request calls back with null.
	/// </summary>
	public static IEnumerator GetAssetBundle(string url, int version, Action<AssetBundle> callback)
	{
		while (!Caching.ready)
			yield return null;
		
		var request = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint) version, 0U);
        yield return request.SendWebRequest();
 
		if (request.isNetworkError || request.isHttpError)
		{
			Debug.Log(request.error);
			request.Dispose();
			callback.Invoke(null);
			yield break;
		}

		var assetBundle = DownloadHandlerAssetBundle.GetContent(request);
		request.Dispose();
		callback.Invoke(assetBundle);
	}
	
	#endregion

	/// <summary>
	/// Opens the site for the current language in the browser.
	/// </summary>
	public void LaunchWOS()
	{
		Application.OpenURL(GetUrlByLanguage(Language));
	}

	/// <summary>
	/// Runs only when the app resumes with homework active. Homework-room mode exits the room.
	/// Otherwise an open multiplication or game panel is closed, and only then is the audio stopped
	/// and the homework panel reloaded.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if(!pauseStatus)
			if(IsHomeworkSet || NewRoomController.mode == Mode.Homework)
			{
				bool isHomeworkQuit = false;
				if (NewRoomController.mode == Mode.Homework)
				{
					Singleton<NewRoomController>.I.OnExit(false);
				}
				else if (Singleton<HomeworkController>.I.gameSettings.GameType == GameType.Multiply)
				{
					if (Singleton<UIPrimeController>.I.sorobanMultiplyPanel.gameObject.activeSelf)
					{
						isHomeworkQuit = true;
						Singleton<UIPrimeController>.I.sorobanMultiplyPanel.OnQuit();
					}
				}
				else
				{
					if (Singleton<UIPrimeController>.I.sorobanGamePanel.gameObject.activeSelf)
					{
						isHomeworkQuit = true;
						Singleton<UIPrimeController>.I.sorobanGamePanel.OnClose();
					}
				}
				
				if(isHomeworkQuit)
				{
					Singleton<AudioController>.I.ASource.Stop();
					Singleton<UIPrimeController>.I.sorobanPanel.OnHomeworkLoad();
				}
			}
	}
}
