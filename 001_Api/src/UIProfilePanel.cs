using TMPro;
using UnityEngine;

/// <summary>
/// Shows the signed-in user's name.
/// </summary>
public class UIProfilePanel : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI userNameText;

	public void SetUserName(string userName)
	{
		userNameText.text = userName;
	}
}
