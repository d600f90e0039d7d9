/// <summary>
/// Told when a piece of pending work (saving, an animation) has ended.
/// </summary>
public interface ICallback
{
    void Notify(bool success, CallbackAction action);
}
