using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Feedback form: the pupil's e-mail and message go to the school through Session.SendFeedback,
/// and the send result is shown under the form.
/// </summary>
public class UIFeedbackPanel : MonoBehaviour
{
	[SerializeField]
	private TMP_InputField emailInput;
	[SerializeField]
	private TMP_InputField messageInput;
	[SerializeField]
	private Button sendButton;
	[SerializeField]
	private TextMeshProUGUI resultText;

	public void Init()
	{
		messageInput.text = string.Empty;
		resultText.text = string.Empty;
		sendButton.interactable = true;
	}

	/// <summary>
	/// The e-mail is checked first, since the mail sender cannot build a sender from a malformed
	/// address. The button stays locked until the result comes, as the sender keeps one callback.
	/// </summary>
	public void OnSend()
	{
		var email = emailInput.text.Trim();
		if (!SorobanUtility.IsProperEmail(email))
		{
			resultText.text = Session.GetLanguageString("feedback_wrong_email");
			return;
		}

		sendButton.interactable = false;
		resultText.text = string.Empty;
		Singleton<Session>.I.SendFeedback(email, messageInput.text, OnSent);
	}

	public void OnClose()
	{
		Singleton<UIPrimeController>.I.FeedbackToggle(false);
	}

	/// <summary>
	/// The sender gives null on success and the error text otherwise.
	/// </summary>
	private void OnSent(string error)
	{
		sendButton.interactable = true;
		if (error == null)
		{
			messageInput.text = string.Empty;
			resultText.text = Session.GetLanguageString("feedback_sent");
		}
		else
		{
			resultText.text = Session.GetLanguageString("feedback_error") + "\n" + error;
		}
	}
}
