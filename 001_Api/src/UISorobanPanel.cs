using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Panel of the sequence games (PlusMinus, Plus, Minus) while their settings show: names the
/// chosen game and starts rounds on UISorobanGamePanel, with sequences from the server or from the
/// built-in generator.
/// </summary>
public class UISorobanPanel : MonoBehaviour, IGameStarter
{
	[SerializeField] private TextMeshProUGUI gameNameText;

	private UISorobanGamePanel GamePanel => Singleton<UIPrimeController>.I.sorobanGamePanel;

	public void Init()
	{
		gameNameText.text = Session.GetLanguageString("MiniGameName" + (int)Singleton<DisplayController>.I.gameSettings.GameType);
	}

	/// <summary>
	/// Drops a round that was left unfinished.
	/// </summary>
	public void OnReset()
	{
		GamePanel.OnReset();
	}

	public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<Vector2> onEnd)
	{
		StartGame(gameType, game, numpadInput, onEnd, false);
	}

	/// <summary>
	/// Starts the chosen game with sequences from the built-in generator.
	/// </summary>
	public void OnStartInternal()
	{
		UIPrimeController prime = Singleton<UIPrimeController>.I;
		StartGame(Singleton<DisplayController>.I.gameSettings.GameType, new SorobanStandardGame(), prime.numpadPanel, null, true);
	}

	/// <summary>
	/// After a homework game was closed, the homework shows again so it can be restarted.
	/// </summary>
	public void OnHomeworkLoad()
	{
		Singleton<GameSelection>.I.GoHomework();
	}

	private void StartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<Vector2> onEnd, bool internalSequence)
	{
		Singleton<UIPrimeController>.I.GoSorobanGamePanel();
		GamePanel.StartGame(gameType, game, numpadInput, onEnd, internalSequence);
	}
}
