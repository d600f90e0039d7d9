using System;
using UnityEngine;

/// <summary>
/// Starts a chosen game with its input pad; the callback receives the game's result.
/// </summary>
public interface IGameStarter
{
    void OnStartGame(GameType gameType, IGame game, INumpadInput numpadInput, Action<Vector2> onEnd);
}
