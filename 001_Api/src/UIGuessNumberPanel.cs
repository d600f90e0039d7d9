using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Screen of the guess-number game and host of its IGame: shows a number made of the chosen digits
/// (ThemeIds), Capacity digits wide, on the abacus for the show time, then takes the answer from
/// the number pad it is given. A round is GameCount numbers.
/// </summary>
public class UIGuessNumberPanel : MonoBehaviour, IGameStarter, IReusable, ISubmitAcceptor
{
	[SerializeField] private TMP_InputField answerInput;

	private INumpadInput numpad;
	private IGame game;
	private Action<Vector2> onEnd;
	private GameSettings gameSettings;
	private AbacusController abacus;
	private int gameCount;
	private float startTime;
	private Coroutine showNumberCrt;
	private bool waitingForAnswer;

	/// <summary>
	/// The pad stays hidden until the game asks for an answer.
	/// </summary>
	public void Init(UINumpadInput numpad)
	{
		this.numpad = numpad;
		numpad.gameObject.SetActive(false);
	}

	public void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<Vector2> onEnd)
	{
		this.game = game;
		numpad = numpadInput;
		this.onEnd = onEnd;

		gameSettings = Singleton<DisplayController>.I.gameSettings;
		abacus = Singleton<DisplayController>.I.abacus;
		gameCount = gameSettings.GameCount;
		startTime = Time.time;

		Singleton<DisplayController>.I.GoAbacusGame();
		NextGame();
	}

	public void NextGame()
	{
		int number = 0;
		for (int i = 0; i < (int)gameSettings.Capacity; i++)
		{
			number = number * 10 + gameSettings.ThemeIds[UnityEngine.Random.Range(0, gameSettings.ThemeIds.Count)];
		}

		game.Init(this, gameSettings, number, answerInput, startTime);
		showNumberCrt = StartCoroutine(ShowNumber(number));
	}

	/// <summary>
	/// The answer's colour and sound stay a second before the game goes on.
	/// </summary>
	public void OnSubmit()
	{
		if (!waitingForAnswer)
			return;

		waitingForAnswer = false;
		numpad.IsInteractable = false;
		answerInput.interactable = false;
		game.ConfirmAnswer();
		Invoke(nameof(Continue), 1f);
	}

	/// <summary>
	/// Ends the round and goes back to the settings; gameStat goes to the starter's callback.
	/// </summary>
	public void Finish(Vector2 gameStat)
	{
		CancelInvoke(nameof(Continue));
		if (showNumberCrt != null)
		{
			StopCoroutine(showNumberCrt);
			showNumberCrt = null;
		}
		waitingForAnswer = false;
		game = null;

		abacus.ToggleKnuckles(true);
		Singleton<UIPrimeController>.I.GoGuessNumber();
		Singleton<DisplayController>.I.GoSettings();

		Action<Vector2> callback = onEnd;
		onEnd = null;
		callback?.Invoke(gameStat);
	}

	/// <summary>
	/// Leaves a running round.
	/// </summary>
	public void OnClose()
	{
		game?.OnInterrupt();
	}

	private void Continue()
	{
		game.RestConfirmAnswer(ref gameCount);
	}

	/// <summary>
	/// The beads hide after the show time; then the pad asks for the number.
	/// </summary>
	private IEnumerator ShowNumber(int number)
	{
		numpad.MyObject.SetActive(false);
		answerInput.text = string.Empty;
		answerInput.textComponent.color = Color.black;
		answerInput.interactable = false;

		abacus.ToggleKnuckles(true);
		abacus.AnimateNumber(number);
		yield return new WaitForSeconds(gameSettings.ShowTime);
		abacus.ToggleKnuckles(false);
		showNumberCrt = null;

		answerInput.interactable = true;
		answerInput.readOnly = false;
		numpad.Init(answerInput, this);
		numpad.SetCorrectAnswer(number);
		waitingForAnswer = true;
	}
}
