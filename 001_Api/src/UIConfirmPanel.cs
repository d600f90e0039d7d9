using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Question with a yes button and, when a no action is given, a no button; either button closes
/// the panel and runs its action.
/// </summary>
public class UIConfirmPanel : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI messageText;
	[SerializeField]
	private TextMeshProUGUI yesButtonText;
	[SerializeField]
	private Button noButton;

	private Action yes;
	private Action no;

	/// <summary>
	/// An empty yes label falls back to the "OkText" string.
	/// </summary>
	public void Init(Action yes, Action no, string text, string yesButtonText)
	{
		this.yes = yes;
		this.no = no;
		messageText.text = text;
		this.yesButtonText.text = string.IsNullOrEmpty(yesButtonText) ? Session.GetLanguageString("OkText") : yesButtonText;
		noButton.gameObject.SetActive(no != null);
	}

	/// <summary>
	/// The panel closes before the action runs, so an action may open the panel again.
	/// </summary>
	public void OnYes()
	{
		var action = yes;
		Close();
		action?.Invoke();
	}

	public void OnNo()
	{
		var action = no;
		Close();
		action?.Invoke();
	}

	private void Close()
	{
		yes = null;
		no = null;
		gameObject.SetActive(false);
	}
}
