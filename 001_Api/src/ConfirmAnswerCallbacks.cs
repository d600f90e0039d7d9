// Callers write both ConfirmAnswerCallbacks.CallbackAction and the bare CallbackAction for the one enum.
global using CallbackAction = ConfirmAnswerCallbacks.CallbackAction;

/// <summary>
/// Holds the kinds of pending work that follow a confirmed answer (see ActiveCallbacks).
/// </summary>
public static class ConfirmAnswerCallbacks
{
    public enum CallbackAction
    {
        Start,
        DataSave,
        Animation,
        SubmitWait
    }
}
