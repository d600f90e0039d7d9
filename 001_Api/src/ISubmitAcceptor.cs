/// <summary>
/// Receives the submit of an answer pad.
/// </summary>
public interface ISubmitAcceptor
{
    void OnSubmit();
}
