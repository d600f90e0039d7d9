using System.Collections.Generic;
using Api.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sign-in screen: an e-mail signs in on the new API (profiles of the account), a login name on
/// the old API (users of the login); the rows are UIUserAuthToggle, which signs the chosen one in.
/// </summary>
public class UIAuthorizationPanel : MonoBehaviour
{
	[SerializeField]
	private TMP_InputField loginInput;
	[SerializeField]
	private TMP_InputField passwordInput;
	[SerializeField]
	private TextMeshProUGUI messageText;
	[SerializeField]
	private GameObject userTogglePrefab;
	[SerializeField]
	private RectTransform content;

	// The API the listed rows come from; set as the session's API when a row is chosen.
	private bool listIsNewApi;

	public void Init()
	{
		ClearList();
		messageText.text = string.Empty;

		var stored = Singleton<Session>.I.LoadLoginPassword();
		if (stored != null)
		{
			loginInput.text = stored[0];
			passwordInput.text = stored[1];
		}
	}

	public void OnEnter()
	{
		var login = loginInput.text.Trim();
		var password = passwordInput.text;

		ClearList();
		messageText.text = string.Empty;

		// An e-mail is the new API's account name; anything else is an old API login.
		if (SorobanUtility.IsProperEmail(login))
		{
			Api.AuthApi.Login(login, password, profiles => OnProfilesReceived(login, password, profiles));
		}
		else
		{
			Singleton<Session>.I.RequestLogin(login, password, response => OnLoginResponse(login, password, response));
		}
	}

	/// <summary>
	/// New API: null is a refused e-mail or password, an empty list an account without profiles.
	/// </summary>
	private void OnProfilesReceived(string email, string password, List<Profile> profiles)
	{
		if (profiles == null)
		{
			ShowMessage("wrong_login_password");
			return;
		}

		if (profiles.Count == 0)
		{
			ShowMessage("empty_user_list");
			return;
		}

		Singleton<Session>.I.CurrentEmail = email;
		Remember(email, password);
		// A second press of the button may answer twice; the later answer replaces the rows.
		ClearList();
		listIsNewApi = true;
		foreach (var profile in profiles)
		{
			AddItem(profile);
		}
	}

	/// <summary>
	/// Old API: null is a refused login or password, "{}" gives no users, and an outdated app
	/// comes as one user with the token "old_app_version".
	/// </summary>
	private void OnLoginResponse(string login, string password, AuthResponse response)
	{
		if (response == null)
		{
			ShowMessage("wrong_login_password");
			return;
		}

		if (response.data == null || response.data.Length == 0)
		{
			ShowMessage("empty_user_list");
			return;
		}

		if (response.data[0].token == "old_app_version")
		{
			ShowMessage("UpdateText");
			return;
		}

		Remember(login, password);
		ClearList();
		listIsNewApi = false;
		foreach (var user in response.data)
		{
			AddItem(new Profile(user));
		}
	}

	private void Remember(string login, string password)
	{
		Singleton<Session>.I.Login = login;
		Singleton<Session>.I.CurrentPassword = password;
		Singleton<Session>.I.SaveLoginSettings(login, password);
	}

	private void ShowMessage(string key)
	{
		messageText.text = Session.GetLanguageString(key);
	}

	private void AddItem(Profile profile)
	{
		var item = Instantiate(userTogglePrefab);
		item.GetComponent<UIUserAuthToggle>().Init(profile, OnUserChosen);
		item.transform.SetParent(content.transform);
		item.transform.localScale = Vector3.one;
		item.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Runs just before the row signs its profile in, so the session uses the API the profile
	/// came from; the rows are locked so a second pick cannot start another sign-in.
	/// </summary>
	private void OnUserChosen(UIUserAuthToggle userToggle)
	{
		Session.IsNewApi = listIsNewApi;
		foreach (var toggle in content.GetComponentsInChildren<Toggle>())
		{
			toggle.interactable = false;
		}
	}

	private void ClearList()
	{
		var children = content.GetComponentsInChildren<RectTransform>();
		foreach (var child in children)
		{
			if (child != null && child != content)
			{
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
	}
}
