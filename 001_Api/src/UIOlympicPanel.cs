/*
 * The in-game panel for olympiad games. It reaches the shared number pad and ladder through the
 * UIPrimeController singleton and opens the ladder and feedback panels. It also shows the in-game
 * counter and resets the hints.
 */
using TMPro;
using UnityEngine;

public class UIOlympicPanel : MonoBehaviour
{
	public UIHint[] olympicHints;

	[SerializeField]
	private TextMeshProUGUI inGameCountText;

	/// <summary>
	/// Resolved on each access, so it always returns the controller's current olympic input pad.
	/// </summary>
	public INumpadInput Numpad { get { return Singleton<UIPrimeController>.I.olympicInputPanel; } }

	private UIOlympicLadder ladder => Singleton<UIPrimeController>.I.olympicLadder;

	public void OlympicStats()
	{
		ladder.Init();
	}

	public void FeedbackToggle()
	{
		Singleton<UIPrimeController>.I.FeedbackToggle(true);
	}

	public void ShowGameCount(int n)
	{
		inGameCountText.text = n.ToString();
	}

	public void ResetHints()
	{
		foreach (UIHint hint in olympicHints)
		{
			hint.ResetShowing();
		}
	}
}
