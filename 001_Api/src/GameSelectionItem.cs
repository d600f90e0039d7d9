using System;
using UnityEngine;

/// <summary>
/// One game of the game selection in the room. A click on an available item announces the game
/// (its starter, type, game class and answer pad) and opens the game's screen.
/// </summary>
public class GameSelectionItem : MonoBehaviour
{
	public static event Action<IGameStarter, GameType, Type, INumpadInput> GameChosenEvent;

	[SerializeField]
	private GameType gameType;
	/// <summary>
	/// Name of the IGame class that plays this game, e.g. "SorobanStandardGame".
	/// </summary>
	[SerializeField]
	private string gameClass;
	/// <summary>
	/// The component that runs the game (an IGameStarter).
	/// </summary>
	[SerializeField]
	private MonoBehaviour starter;
	/// <summary>
	/// The answer pad of the game (an INumpadInput).
	/// </summary>
	[SerializeField]
	private MonoBehaviour numpad;
	/// <summary>
	/// Shown while the game is not open to the user.
	/// </summary>
	[SerializeField]
	private GameObject lockedMark;

	private bool isAvailable = true;

	public void SetAvailability(bool isAvailable)
	{
		this.isAvailable = isAvailable;
		lockedMark.SetActive(!isAvailable);
	}

	/// <summary>
	/// The game's screen is chosen as UIThemesManager.OnClose chooses it.
	/// </summary>
	private void OnMouseDown()
	{
		if (!isAvailable)
		{
			return;
		}

		GameChosenEvent?.Invoke((IGameStarter)starter, gameType, Type.GetType(gameClass), (INumpadInput)numpad);

		SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
		if (gameType == GameType.Multiply)
		{
			Singleton<UIPrimeController>.I.GoSorobanMultiply(true);
		}
		else if (gameType == GameType.GuessNumber)
		{
			Singleton<UIPrimeController>.I.GoGuessNumber();
		}
		else
		{
			Singleton<UIPrimeController>.I.GoSoroban(false);
		}
	}
}
