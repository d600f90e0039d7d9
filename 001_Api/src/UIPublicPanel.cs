using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel over every screen: the teacher's message, the settings, the language buttons and the
/// social sign-in button.
/// </summary>
public class UIPublicPanel : Singleton<UIPublicPanel>
{
	[SerializeField]
	private GameObject messagePanel;
	[SerializeField]
	private TextMeshProUGUI messageText;
	[SerializeField]
	private GameObject settingsPanel;
	[SerializeField]
	private Button[] languageButtons;
	[SerializeField]
	private SystemLanguage[] buttonLanguages;

	/// <summary>
	/// Showing the message loads it again, so it is always the group's current one.
	/// </summary>
	public void ToggleMessage(bool isActive)
	{
		messagePanel.SetActive(isActive);
		if (isActive)
		{
			messageText.text = string.Empty;
			Singleton<Session>.I.LoadMessage(ShowMessage);
		}
	}

	public void ToggleSettings(bool isActive)
	{
		settingsPanel.SetActive(isActive);
	}

	/// <summary>
	/// The button of the current language is the one that can't be pressed.
	/// </summary>
	public void ActivateLanguageButton(SystemLanguage language)
	{
		for (int i = 0; i < languageButtons.Length; i++)
		{
			languageButtons[i].interactable = buttonLanguages[i] != language;
		}
	}

	/// <summary>
	/// Stands in for the social network sign-in, a service that is not rebuilt here: it refuses,
	/// and the pupil stays on the start screen.
	/// </summary>
	public void OnFBLogin()
	{
		Debug.Log("Social sign-in is not available");
		Singleton<PopupController>.I.Show(Session.GetLanguageString("social_login_unavailable"));
	}

	/// <summary>
	/// The new API gives null when the group has no message.
	/// </summary>
	private void ShowMessage(string message)
	{
		messageText.text = string.IsNullOrEmpty(message) ? Session.GetLanguageString("no_push_message") : message;
	}
}
