using TMPro;
using UnityEngine;

/// <summary>
/// Screen of the school room. While the board waits for a click it shows the general view; while
/// a board field is being typed it shows the game view, whose submit button hands that field to
/// the board.
/// </summary>
public class UISchoolPanel : Singleton<UISchoolPanel>
{
	public GameObject feedbackButton;

	[SerializeField]
	private GameObject genericView;
	[SerializeField]
	private GameObject gameView;

	private TMP_InputField activeInput;

	/// <summary>
	/// Opens the room's board to every digit, and to * from the multiplication topics on, with
	/// numbers as long as the abacus allows.
	/// </summary>
	public void Init()
	{
		feedbackButton.SetActive(true);
		FindObjectOfType<SchoolBoard>()?.SetAllowedNumbers(SchoolBoard.availableNumbers, Singleton<Session>.I.MaxCapacity);
		GoGeneric();
	}

	public void GoGeneric()
	{
		activeInput = null;
		gameView.SetActive(false);
		genericView.SetActive(true);
	}

	public void GoGame(TMP_InputField input)
	{
		activeInput = input;
		genericView.SetActive(false);
		gameView.SetActive(true);
	}

	/// <summary>
	/// An accepted field starts the board's animation or checks the answer, so the panel goes back
	/// to the general view; the board reopens a field itself when it needs one.
	/// </summary>
	public void OnSubmit()
	{
		FindObjectOfType<SchoolBoard>().Submit(activeInput, OnSubmitted);
	}

	private void OnSubmitted(bool accepted)
	{
		if (accepted)
		{
			GoGeneric();
		}
	}
}
