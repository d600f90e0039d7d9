/*
 * Abstract popup base whose IPopup members do nothing until a subclass such as UIWarning overrides
 * them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public abstract class Popup : MonoBehaviour, IPopup
{
    public virtual void ChangeTransparency(float transparency) { }

    public virtual void SetActive(bool isActive) { }

    public virtual void SetText(string text) { }

    public virtual void SetElement(PopupItem popup) { }
}
