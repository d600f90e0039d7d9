/// <summary>
/// One drill mode run by a game panel; the arguments of Init and ConfirmAnswer are positional.
/// </summary>
public interface IGame
{
    GameType GameType { get; }

    void Init(params object[] args);
    void OnInterrupt();
    void ConfirmAnswer(params object[] args);
    bool RestConfirmAnswer(ref int arg);
}
