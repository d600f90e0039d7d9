/*
 * Turns a click on a map item into a random exercise: it picks a game type, loads the Soroban
 * scene and, once loaded, starts that game on the matching panel. When solving ends, the Map scene
 * is loaded again and the map view is shown.
 */
using UnityEngine;

public class MapItem : MonoBehaviour
{
    private GameType gameType;

    void OnMouseDown()
    {
        GenerateRandomExercise();
    }

    private void GenerateRandomExercise()
    {
        // The int Range excludes 5, so values 0 to 4 are drawn; Map is replaced by Multiply, and
        // any value outside the four cases below loads nothing.
        gameType = (GameType)Random.Range(0, 5);
        if (gameType == GameType.Map)
        {
            gameType = GameType.Multiply;
        }

        switch (gameType)
        {
            case GameType.Stage_1:
            case GameType.Stage_2:
            case GameType.Stage_3:
            case GameType.Multiply:
                GameHelper.SceneLoad("Soroban", OnLoaded);
                break;
        }
    }

    private void OnLoaded(AsyncOperation asyncOp)
    {
        GenerateExercise();

        Singleton<GameTypeIndicator>.I.PlaceIndicator(gameType);

        UIPrimeController prime = Singleton<UIPrimeController>.I;

        switch (gameType)
        {
            // Multiply runs on the multiply panel and every other type on the standard soroban
            // panel, both with OnEndSolving as the end callback.
            case GameType.Multiply:
                prime.GoSorobanMultiply(true);
                prime.sorobanMultiplyPanel.OnStartGame(GameType.Multiply, new MultiplyStandardGame(), prime.numpadPanel, OnEndSolving);
                break;
            
            default:
                prime.GoSoroban(false);
                prime.sorobanPanel.OnStartGame(gameType, new SorobanStandardGame(), prime.numpadPanel, OnEndSolving);
                break;
        }
        
    }

    private void OnEndSolving(Vector2 gameStat)
    {
        // The statistics are not used; the map is reloaded and GoMap runs when loading completes.
        GameHelper.SceneLoad("Map", Singleton<UIPrimeController>.I.GoMap);
    }

    private ManualHomeworkResponse GenerateExercise()
    {
        // One random 0 or 1 flag per topic, sized by the game type's topic count.
        int[] topics = new int[SorobanUtility.TOPIC_SIZE[(int)gameType]];

        for (int i = 0; i < topics.Length; i++)
        {
            topics[i] = Random.Range(0, 2); 
        }

        // Random settings: digits 1 to 4, calculate 0 or 1, actions from the first four entries
        // and speed from the first seven.
        return new ManualHomeworkResponse
        {
            actions = SorobanUtility.actionsArray[Random.Range(0, 4)],
            am = 1,
            calculate = Random.Range(0, 2),
            date = string.Empty,
            digits = Random.Range(1, 5),
            gameType = gameType,
            game_count = 1,
            id = string.Empty,
            opnum = string.Empty,
            optype = string.Empty,
            repeat = 0,
            speed = SorobanUtility.speedArray[Random.Range(0, 7)],
            topic = topics
        };
    }
}
