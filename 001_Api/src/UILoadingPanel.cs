using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading screen with a progress bar and its percentage.
/// </summary>
public class UILoadingPanel : MonoBehaviour
{
	[SerializeField]
	private Image progressBar;
	[SerializeField]
	private TextMeshProUGUI progressText;

	/// <summary>
	/// progress runs from 0 to 1; for example 0.5 fills half the bar and shows "50%".
	/// </summary>
	public void Refresh(float progress)
	{
		progressBar.fillAmount = progress;
		progressText.text = (int)(progress * 100) + "%";
	}
}
