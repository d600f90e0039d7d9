using UnityEngine;

/// <summary>
/// Screen shown over the game selection; its buttons call UIPrimeController and GameSelection
/// directly.
/// </summary>
public class UIGameTypePanel : MonoBehaviour
{
}
