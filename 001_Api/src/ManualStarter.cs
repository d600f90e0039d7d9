/*
 * Remembers the game last picked in the game selection list and starts it when the start button is
 * pressed. OnGameChosen fills the fields from GameSelectionItem's event, so a choice must arrive
 * before OnStartBtn.
 */
using System;

using UnityEngine;

public class ManualStarter : MonoBehaviour
{
    private GameType gameType;

    [NonSerialized]
    public Type game;

    private INumpadInput numpadInput;
    private GameSettings gameSettings;

    public IGameStarter Starter { get; private set; }

    public void OnStartBtn()
    {
        // Creates a fresh instance of the chosen type on each press; the type must implement IGame
        // and have a parameterless constructor.
        IGame g = (IGame)Activator.CreateInstance(game);
        Starter.OnStartGame(gameType, g, numpadInput, null);

        Singleton<UIPublicPanel>.I.ToggleMessage(false);
        Singleton<UIPublicPanel>.I.ToggleSettings(false);
    }

    public void OnStartInternalBtn()
    {
        // When the settings' game type is Multiply or GuessNumber, the press does nothing.
        if (gameSettings.GameType == GameType.Multiply || gameSettings.GameType == GameType.GuessNumber)
        {
            return;
        }

        Singleton<UIPrimeController>.I.sorobanPanel.OnStartInternal();
    }

    private void Start()
    {
        gameSettings = Singleton<DisplayController>.I.gameSettings;
        GameSelectionItem.GameChosenEvent += OnGameChosen;
    }

    private void OnDestroy()
    {
        GameSelectionItem.GameChosenEvent -= OnGameChosen;
    }

    private void OnGameChosen(IGameStarter starter, GameType gameType, Type game, INumpadInput numpadInput)
    {
        Starter = starter;
        this.gameType = gameType;
        this.game = game;
        this.numpadInput = numpadInput;
    }
}
