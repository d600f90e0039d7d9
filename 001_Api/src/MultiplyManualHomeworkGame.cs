/*
 * Runs the manual-homework variant of a multiplication round on MultiplyGame's shared fields.
 * ConfirmAnswer grades the typed answer, colours it, records a correct result through Session, and
 * queues save and animation callbacks. RestConfirmAnswer reads the inputAnswerInt and
 * nextCorrectAnswer values that ConfirmAnswer set, so it must run after it, and then either
 * reopens input for a retry or advances the round. OnInterrupt either returns to the homework
 * screen or tears the game down to settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplyManualHomeworkGame : MultiplyGame {

	public override void OnInterrupt()
	{
		Singleton<Session>.I.PlayingStopped();
		host.CancelInvoke(blinkRMethodName);
		repeatText.gameObject.SetActive(false);

		// For mandatory homework, only GoHomework runs, and the whole teardown in the else branch
		// is skipped.
		if (Singleton<HomeworkController>.I.IsCurrentHomeworkMandatory)
		{
			Singleton<GameSelection>.I.GoHomework();
		}
		else
		{
			host.OnReset();

			Singleton<PopupController>.I.Show(Session.GetLanguageString("leave_homework"));
			Singleton<HomeworkController>.I.QuitHomework();

			Singleton<GameTypeIndicator>.I.ToggleTrigger();
			if (showTimeCrt != null) //остановка coroutine показа задания
			{
				host.StopCoroutine(showTimeCrt);
			}
			Singleton<UIPrimeController>.I.GoTimerPanel(false);

			gameSettings.CalculateId = 2; //BUG #118
			abacusCtrl.ToggleKnuckles(true);

			answerInput.interactable = false;
			host.HideAllSubPanels();
			Singleton<UIPrimeController>.I.GoSorobanMultiply(false);

			Singleton<DisplayController>.I.GoSettings();
			host.Finish(Vector2.zero);
		}
	}

	public override void ConfirmAnswer(params object[] args)
	{
		// On a failed parse, TryParse overwrites the -1 with 0, which is why inputParsed is
		// checked as well; otherwise an empty box would match a correct answer of 0.
		inputAnswerInt = -1;
		bool inputParsed = int.TryParse(answerInput.text, out inputAnswerInt);
		// Example: abacus 7 and factor 6 give 42, so typing "42" turns the text green.
		nextCorrectAnswer = currentResponse.abacus * currentResponse.factor;

		bool answerCorrect = inputParsed && inputAnswerInt == nextCorrectAnswer;

		if (answerCorrect)
			answerInput.textComponent.color = Color.green;
		else
		{
			answerInput.textComponent.color = Color.red;
			Singleton<Session>.I.ResetWinStreak();
		}

		// Elapsed seconds are measured from StartAction.y.
		float answerSpeed = Time.time - activeCallbacks.StartAction.y;

		if (answerCorrect)
		{
			activeCallbacks.Add(ConfirmAnswerCallbacks.CallbackAction.DataSave);
			// Unlike MultiplyStandardGame, this call does not pass the abacus value to
			// RequestWriteMultResult.
			Singleton<Session>.I.RequestWriteMultResult(host, answerSpeed, currentResponse.factor, (int)gameSettings.Capacity, gameSettings.ShowTime); //save to db
		}

		Singleton<Session>.I.PauseTimer();

		activeCallbacks.Add(ConfirmAnswerCallbacks.CallbackAction.Animation);
		if (answerCorrect)
		{
			if (Singleton<Session>.I.IsWinStreakBonus)
			{
				var dancedDuration = Singleton<AudioController>.I.PlayDance();
				Singleton<SorobanAnimator>.I.Dance(dancedDuration, host);
			}
			else
			{
				Singleton<AudioController>.I.PlayCorrectAnswer();
				Singleton<SorobanAnimator>.I.Happy(host);
			}
		}
		else
		{
			Singleton<AudioController>.I.PlayWrongAnswer();
			Singleton<SorobanAnimator>.I.Angry(host);
		}
		if (Session.ShowAnimation)
			SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
	}

	public override bool RestConfirmAnswer(ref int gameCount)
	{
		// A wrong or unparsed answer clears the box, re-sends the same task through
		// SequenceReceived, leaves gameCount unchanged, and returns false.
		if (nextCorrectAnswer != inputAnswerInt)
		{
			answerInput.text = string.Empty;
			answerInput.textComponent.color = Color.black;
			answerInput.interactable = true;
			answerInput.readOnly = false;
			answerInput.Select();
			answerInput.ActivateInputField();

			SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);
			host.SequenceReceived(currentResponse);
			return false;
		}

		host.CancelInvoke(blinkRMethodName);
		repeatText.gameObject.SetActive(false);

		// Example: a correct answer with gameCount 1 leaves 0, so the round finishes, manual
		// homework continues, and true is returned.
		if (nextCorrectAnswer == inputAnswerInt)
		{
			gameCount--;
		}

		if (gameCount > 0)
		{
			host.NextGame();
		}
		else
		{
			host.Finish(Vector2.zero);
			Singleton<HomeworkController>.I.ContinueManualHomework();

			return true;
		}
		return false;
	}

}
