using System;
using System.Collections;
using Api;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Connection check of the offline panel: one request to the game's server, whose answer time (or
/// failure) is shown as the ping text.
/// </summary>
public class UIDiagInternet : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI pingText;

	public void StartDiagnostic()
	{
		StopAllCoroutines();
		ChangePingText(string.Empty);
		StartCoroutine(Diagnostic());
	}

	/// <summary>
	/// A language key shows its text; any other string is shown as it is.
	/// </summary>
	public void ChangePingText(string str)
	{
		var text = Session.GetLanguageString(str);
		pingText.text = text.Length > 0 ? text : str;
	}

	/// <summary>
	/// Any HTTP answer, even an error status, means the server is reachable; only a network error
	/// counts as no connection.
	/// </summary>
	private IEnumerator Diagnostic()
	{
		var request = UnityWebRequest.Get(ApiHelper.serverUrl);
		request.timeout = ApiHelper.timeout;
		DateTime start = DateTime.Now;

		yield return request.SendWebRequest();

		if (request.isNetworkError)
		{
			ChangePingText("error_request");
		}
		else
		{
			ChangePingText((int)(DateTime.Now - start).TotalMilliseconds + " ms");
		}
	}
}
