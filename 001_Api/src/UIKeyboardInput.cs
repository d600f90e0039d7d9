using UnityEngine;

/// <summary>
/// On-screen keyboard panel; UIPrimeController only shows and hides it.
/// </summary>
public class UIKeyboardInput : MonoBehaviour
{
}
