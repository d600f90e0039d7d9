using TMPro;
using UnityEngine;

/// <summary>
/// The guess-number drill: the pupil types the number the abacus showed. Hosted by
/// UIGuessNumberPanel, which makes and shows each number; this class checks the answer and, at the
/// round's end, stores the score in the local database only (no server call).
/// </summary>
public class GuessNumberGame : IGame
{
	private UIGuessNumberPanel host;
	private GameSettings gameSettings;
	private int number;
	private TMP_InputField answerInput;
	private float startTime;

	private int correctAnswers;
	private int incorrectAnswers;

	public GameType GameType
	{
		get { return GameType.GuessNumber; }
	}

	/// <summary>
	/// Arguments are positional: host, settings, the number shown, answer input, time the round began.
	/// </summary>
	public void Init(params object[] args)
	{
		host = (UIGuessNumberPanel)args[0];
		gameSettings = (GameSettings)args[1];
		number = (int)args[2];
		answerInput = (TMP_InputField)args[3];
		startTime = (float)args[4];
	}

	/// <summary>
	/// A round left early stores no score.
	/// </summary>
	public void OnInterrupt()
	{
		host.Finish(Vector2.zero);
	}

	public void ConfirmAnswer(params object[] args)
	{
		bool answerCorrect = int.TryParse(answerInput.text, out int inputAnswerInt) && inputAnswerInt == number;
		answerInput.textComponent.color = answerCorrect ? Color.green : Color.red;
		if (answerCorrect)
		{
			correctAnswers++;
			Singleton<AudioController>.I.PlayCorrectAnswer();
		}
		else
		{
			incorrectAnswers++;
			Singleton<AudioController>.I.PlayWrongAnswer();
		}
	}

	/// <summary>
	/// Every answer, right or wrong, counts down; after the last one the score is stored.
	/// </summary>
	public bool RestConfirmAnswer(ref int gameCount)
	{
		gameCount--;
		if (gameCount > 0)
		{
			host.NextGame();
			return false;
		}

		Singleton<DBManager>.I.InsertGuessNumberScore(string.Concat(gameSettings.ThemeIds), (int)gameSettings.Capacity,
			correctAnswers, incorrectAnswers, Time.time - startTime, gameSettings.ShowTime);
		host.Finish(Vector2.zero);
		return true;
	}
}
