/*
 * Runs multiplication answers inside an automatic homework session. ConfirmAnswer checks the typed
 * product, records it, plays the matching animation and queues callbacks on the shared
 * ActiveCallbacks. RestConfirmAnswer then reopens the field after a wrong answer and either moves
 * to the next game or ends the set. OnInterrupt tears the session down and returns to settings.
 * The class adds a retry panel, passed as the tenth Init argument, to the fields that MultiplyGame
 * unpacks.
 */
using UnityEngine;

public class MultiplyAutoHomeworkGame : MultiplyGame
{
    private RectTransform anotherTryPanel;

    public override void Init(params object[] args)
    {
        base.Init(args);

        // Index 9 follows the nine arguments that MultiplyGame.Init reads.
        anotherTryPanel = (RectTransform)args[9];
    }

    public override void OnInterrupt()
    {
        Singleton<Session>.I.PlayingStopped();

        anotherTryPanel.gameObject.SetActive(false);
        host.CancelInvoke(blinkRMethodName);
        repeatText.gameObject.SetActive(false);

        // Only an active homework is reset and quit, with a notice shown to the player.
        if (Singleton<Session>.I.IsHomeworkSet)
        {
            host.OnReset();
            Singleton<PopupController>.I.Show(Session.GetLanguageString("leave_homework"), 4, PopupType.Default);
            Singleton<HomeworkController>.I.QuitHomework();
        }

        Singleton<GameTypeIndicator>.I.ToggleTrigger(true);

        if (showTimeCrt != null)
        {
            host.StopCoroutine(showTimeCrt);
        }

        Singleton<UIPrimeController>.I.GoTimerPanel(false);

        gameSettings.CalculateId = 2;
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

        // TryParse writes 0 on failure, so the -1 above is lost; that is why isSucceeded also
        // needs parsed.
        bool parsed = int.TryParse(answerInput.text, out inputAnswerInt);
        // Expected product; for example, abacus 12 and factor 3 give 36.
        nextCorrectAnswer = currentResponse.abacus * currentResponse.factor;
        // solved
        bool isSucceeded = parsed && inputAnswerInt == nextCorrectAnswer;
        if (isSucceeded)
        {
            answerInput.textComponent.color = Color.green;
        }
        else
        {
            answerInput.textComponent.color = Color.red;
            Singleton<Session>.I.ResetWinStreak();
        }

        float time = Time.time - activeCallbacks.StartAction.y;

        bool replayed = host.IsReplay;
        // A wrong answer during a replay is neither shown nor recorded, so the player can try
        // again.
        if (isSucceeded || !replayed)
        {
            answerInput.text = nextCorrectAnswer.ToString();

            activeCallbacks.Add(CallbackAction.DataSave);
            Singleton<HomeworkController>.I.RegisterResult(GameType.Multiply, host, nextCorrectAnswer, inputAnswerInt, (int)args[0], currentResponse.factor);
        }

        Singleton<Session>.I.PauseTimer();

        activeCallbacks.Add(CallbackAction.Animation);
        if (isSucceeded)
        {
            if (Singleton<Session>.I.IsWinStreakBonus)
            {
                float danceTime = Singleton<AudioController>.I.PlayDance(0);
                Singleton<SorobanAnimator>.I.Dance(danceTime, host);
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
        {
            SceneCamera.Instance.SetCameraPlace(SceneCameraPlace.PreGame);
        }

        // When the sushi-eating event fires, a further Animation entry is queued besides the
        // answer animation.
        bool eatEvent = Singleton<TableManager>.I.CheckSushiEatingEvent(host);
        if (eatEvent)
        {
            activeCallbacks.Add(CallbackAction.Animation);
        }

        // Wrong answer in a replay: waits for a resubmit and offers another try.
        if (nextCorrectAnswer != inputAnswerInt && replayed)
        {
            activeCallbacks.Add(CallbackAction.SubmitWait);
            anotherTryPanel.gameObject.SetActive(true);
        }
    }

    public override bool RestConfirmAnswer(ref int gameCount)
    {
        // Clears and refocuses the field so a wrong answer can be retyped.
        if (nextCorrectAnswer != inputAnswerInt)
        {
            answerInput.text = string.Empty;
            answerInput.textComponent.color = Color.black;
            answerInput.interactable = true;
            answerInput.readOnly = false;
            answerInput.Select();
            answerInput.ActivateInputField();
        }

        host.CancelInvoke(blinkRMethodName);
        repeatText.gameObject.SetActive(false);

        // The count drops on every confirmation, right or wrong. Example: with gameCount 1 it
        // reaches 0, the set finishes, and true is returned.
        gameCount--;
        if (gameCount > 0)
        {
            host.NextGame();
            return false;
        }
        else
        {
            host.Finish(Vector2.zero);
            // A timer at or below zero ends the automatic homework; otherwise the homework
            // controller is started again with false.
            if ((int)Singleton<Session>.I.AutoHWTimer <= 0)
            {
                Singleton<HomeworkController>.I.FinishAutoHomework();
            }
            else
            {
                Singleton<HomeworkController>.I.Init(false);
            }

            return true;
        }
    }
}
