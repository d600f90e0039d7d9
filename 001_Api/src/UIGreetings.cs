using UnityEngine;

/// <summary>
/// Greeting screen shown at the first start; its button leads on through
/// UIPrimeController.GoUserTypePanel.
/// </summary>
public class UIGreetings : MonoBehaviour
{
}
