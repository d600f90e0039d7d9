using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the offline notice and a progress bar that fills over the given timeout.
/// </summary>
public class UIOfflinePanel : MonoBehaviour
{
	public Button exitBtn;
	public Image progressBar;
	public UIDiagInternet diagInternet;

	private float _timeout;
	private float timer;

	private bool isOffline;
	private bool popupShown;

	public void Init(bool isActive)
	{
		exitBtn.gameObject.SetActive(false);
		if (isActive)
			diagInternet.StartDiagnostic();
	}

	public void ShowExitButton()
	{
		exitBtn.gameObject.SetActive(true);
	}

	public void OnExit()
	{
		Singleton<Session>.I.Quit();
	}

	public void Refresh(float val)
	{
		progressBar.gameObject.SetActive(true);
		progressBar.fillAmount = val;
	}

	/// <summary>
	/// The "connection stable" popup shows only if StartTimer marked the panel offline since it was
	/// last hidden.
	/// </summary>
	private void OnDisable()
	{
		popupShown = false;
		progressBar.gameObject.SetActive(false);
		if (isOffline)
		{
			isOffline = false;
			Singleton<PopupController>.I.Show(Session.GetLanguageString("connection_stable"), 1.5f);
		}
	}

	internal void StartTimer(float timeout)
	{
		// The "no connection" popup shows once per offline spell; repeat calls only restart the
		// bar.
		isOffline = true;
		if (!popupShown)
		{
			popupShown = true;
			Singleton<PopupController>.I.Show(Session.GetLanguageString("no_connection"), 1.5f);
		}

		progressBar.gameObject.SetActive(true);
		_timeout = timeout;
		timer = 0;
		Refresh(0);
	}

	private void Update()
	{
		// Before StartTimer, _timeout is zero, so the float division yields infinity and the bar
		// clamps to full.
		timer += Time.deltaTime / _timeout;
		progressBar.fillAmount = Mathf.Lerp(0, 1, timer);
	}

	public void ChangePingText(string str)
	{
		diagInternet.ChangePingText(str);
	}
}
