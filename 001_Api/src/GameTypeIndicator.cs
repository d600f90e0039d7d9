using UnityEngine;

/// <summary>
/// Sign in the scene that shows which game is being played: one marker per game type (PlusMinus,
/// Plus, Minus, GuessNumber, Multiply); callers pass these game types.
/// </summary>
public class GameTypeIndicator : Singleton<GameTypeIndicator>
{
	[SerializeField] private GameObject[] indicators;

	private GameObject current;

	public void PlaceIndicator(GameType gameType)
	{
		for (int i = 0; i < indicators.Length; i++)
		{
			indicators[i].SetActive(false);
		}
		current = indicators[(int)gameType];
		current.SetActive(true);
	}

	/// <summary>
	/// Shows or hides the marker placed last; a game that is left hides it.
	/// </summary>
	public void ToggleTrigger(bool isVisible = false)
	{
		if (current != null)
		{
			current.SetActive(isVisible);
		}
	}
}
