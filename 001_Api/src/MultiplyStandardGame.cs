/*
 * Runs the standard multiplication round on MultiplyGame's shared fields. ConfirmAnswer checks the
 * typed value against abacus times factor, records correct answers with their speed, factor,
 * capacity, show time and abacus value, and plays a happy, dance or angry reaction.
 * RestConfirmAnswer then uses the values stored by ConfirmAnswer to either reopen input for
 * another try or count gameCount down toward NextGame or Finish. OnInterrupt always tears the
 * round down to the settings display.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplyStandardGame : MultiplyGame {

	public override void OnInterrupt()
	{
		Singleton<Session>.I.PlayingStopped();
		host.CancelInvoke(blinkRMethodName);
		repeatText.gameObject.SetActive(false);

		Singleton<GameTypeIndicator>.I.ToggleTrigger();
		// The task-display coroutine is stopped only if one was started.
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
		
	public override void ConfirmAnswer(params object[] args)
	{
		inputAnswerInt = -1;
		bool inputParsed = int.TryParse(answerInput.text, out inputAnswerInt);
		nextCorrectAnswer = currentResponse.abacus * currentResponse.factor;

		// A failed parse leaves inputAnswerInt at 0, so inputParsed keeps blank input from
		// matching a product of 0.
		bool answerCorrect = inputParsed && inputAnswerInt == nextCorrectAnswer;

		if (answerCorrect)
			answerInput.textComponent.color = Color.green;
		else
		{
			answerInput.textComponent.color = Color.red;
			Singleton<Session>.I.ResetWinStreak();
		}

		float answerSpeed = Time.time - activeCallbacks.StartAction.y;

		if (answerCorrect)
		{
			activeCallbacks.Add(ConfirmAnswerCallbacks.CallbackAction.DataSave);
			Singleton<Session>.I.RequestWriteMultResult(host, answerSpeed, currentResponse.factor, (int)gameSettings.Capacity, gameSettings.ShowTime, currentResponse.abacus); //save to db
		}

		Singleton<Session>.I.PauseTimer();

		activeCallbacks.Add(ConfirmAnswerCallbacks.CallbackAction.Animation);
		if (answerCorrect)
		{
			// With a win-streak bonus, the happy reaction is swapped for a dance whose length is
			// the value returned by PlayDance.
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
		if (nextCorrectAnswer != inputAnswerInt)
		{
			answerInput.text = string.Empty;
			answerInput.textComponent.color = Color.black;
			answerInput.interactable = true;
			answerInput.readOnly = false;
			answerInput.Select();
			answerInput.ActivateInputField();

			// Here the camera move depends on ShowAnimation, unlike the manual-homework version.
			if (Session.ShowAnimation)
				SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.GameActionOverallView);

			host.SequenceReceived(currentResponse);
			return false;
		}

		host.CancelInvoke(blinkRMethodName);
		repeatText.gameObject.SetActive(false);

		if (nextCorrectAnswer == inputAnswerInt)
		{
			gameCount--;
		}

		// Example: gameCount 2 becomes 1 and NextGame runs; at 1 it becomes 0, Finish runs, and
		// true is returned.
		if (gameCount > 0)
		{
			host.NextGame();
		}
		else
		{
			host.Finish(Vector2.zero);
			return true;
		}
		return false;
	}

}
