/// <summary>
/// A game that can offer the player a replay.
/// </summary>
public interface IReplay
{
    bool IsReplay { get; }

    void OnAcceptReplay();
    void OnDenyReplay();
}
