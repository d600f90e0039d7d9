using UnityEngine;

/// <summary>
/// Screen shown over the map scene, whose MapItems start the games.
/// </summary>
public class UIMapPanel : MonoBehaviour
{
}
