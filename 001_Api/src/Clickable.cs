/*
 * Hooks each enabled subclass's Clicked into EventManager.OnFocusChange and unhooks it on disable.
 */
using UnityEngine;

public abstract class Clickable : MonoBehaviour
{
    protected abstract void Clicked(Component[] components);

    protected virtual void OnEnable()
    {
        EventManager.OnFocusChange += Clicked;
    }

    protected virtual void OnDisable()
    {
        EventManager.OnFocusChange -= Clicked;
    }
}
