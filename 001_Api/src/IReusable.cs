using UnityEngine;

/// <summary>
/// A game host that runs round after round: the next round, or the end with the result.
/// </summary>
public interface IReusable
{
    void Finish(Vector2 gameStat);
    void NextGame();
}
