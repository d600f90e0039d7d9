using UnityEngine;

/// <summary>
/// Screen of the guess-number game; it keeps the number pad it is given for the answers.
/// </summary>
public class UIGuessNumberPanel : MonoBehaviour
{
	private UINumpadInput numpad;

	/// <summary>
	/// The pad stays hidden until the game asks for an answer.
	/// </summary>
	public void Init(UINumpadInput numpad)
	{
		this.numpad = numpad;
		numpad.gameObject.SetActive(false);
	}
}
