/*
 * Base for multiplication games: it fixes GameType to Multiply and unpacks the shared state that
 * the panel passes into Init. Subclasses implement answer checking, the follow-up after an answer,
 * and interruption.
 */
using UnityEngine;
using TMPro;

public abstract class MultiplyGame : IGame
{
    public GameType GameType
    {
        get { return GameType.Multiply; }
    }

    protected UISorobanMultiplyPanel host;
    protected GameSettings gameSettings;
    protected ActiveCallbacks activeCallbacks;

    protected SequenceMultiplyResponse currentResponse;
    protected AbacusController abacusCtrl;

    protected Coroutine showTimeCrt;

    protected TextMeshProUGUI repeatText;
    protected TMP_InputField answerInput;
    protected string blinkRMethodName;

    /// <summary>
    /// Both stay -1 until a subclass checks an answer.
    /// </summary>
    protected int inputAnswerInt = -1;
    protected int nextCorrectAnswer = -1;

    public virtual void Init(params object[] args)
    {
        // Arguments are positional; each cast throws if an argument of another type sits at that
        // index.
        host = (UISorobanMultiplyPanel)args[0];
        gameSettings = (GameSettings)args[1];
        activeCallbacks = (ActiveCallbacks)args[2];
        currentResponse = (SequenceMultiplyResponse)args[3];
        abacusCtrl = (AbacusController)args[4];
        showTimeCrt = (Coroutine)args[5];

        repeatText = (TextMeshProUGUI)args[6];
        answerInput = (TMP_InputField)args[7];
        blinkRMethodName = (string)args[8];
    }

    public abstract void OnInterrupt();
    public abstract void ConfirmAnswer(params object[] args);
    public abstract bool RestConfirmAnswer(ref int arg);
}
