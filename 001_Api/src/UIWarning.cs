/*
 * Warning popup that applies visibility and transparency to its background, message, close images,
 * button texts and optional canvas group. It keeps the PopupItem whose callbacks the yes and no
 * buttons run.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class UIWarning : Popup
{
    public TextMeshProUGUI message;
    public Image background;
    public Image[] closeBtn;
    public Button[] buttons;
    public CanvasGroup canvasGroup;
    public TextMeshProUGUI[] texts;
    Color defaultTextColor;
    PopupItem popup;

    private void Start()
    {
        // The starting text colour is kept so fading changes only the alpha; the popup starts
        // hidden.
        defaultTextColor = message.color;
        SetActive(false);
    }

    public override void SetText(string text) {
        message.text = text;
    }

    public override void ChangeTransparency(float transparency)
    {
        // The same alpha goes to every visual; the background and close images are forced to
        // white, while the message keeps its own colour.
        background.color = new Color(1, 1, 1, transparency);
        message.color = new Color(defaultTextColor.r, defaultTextColor.g, defaultTextColor.b, transparency);
        foreach (var b in closeBtn)
        {
            b.color = new Color(1, 1, 1, transparency);
        }
        
        if (canvasGroup != null) {
            canvasGroup.alpha = transparency;
        }
    }

    public override void SetActive(bool isActive)
    {
        // Components are enabled or disabled rather than the GameObject, so this object stays
        // active while hidden.
        background.enabled = isActive;
        message.enabled = isActive;
        foreach (var b in closeBtn)
        {
            b.enabled = isActive;
        }

        foreach (var txt in texts) {
            txt.enabled = isActive;
        }
        
        if (canvasGroup != null) {
            canvasGroup.enabled = isActive;
        }
    }

    public void OnYesButtonClick() {
        // Callback 0 belongs to yes and callback 1 to no; a missing or null entry makes the click
        // do nothing.
        if (popup.buttonsCallback.Length != 0) {
            popup.buttonsCallback[0]?.Invoke();
        }
    }

    public void OnNoButtonClick() {
        if (popup.buttonsCallback.Length > 1) {
            popup.buttonsCallback[1]?.Invoke();
        }
    }

    public override void SetElement(PopupItem popup) {
        this.popup = popup;
        // When labels are given, the first two fill texts[0] and texts[1], so both arrays need at
        // least two entries.
        if (popup.buttons != null && popup.buttons.Any()) {
            texts[0].text = popup.buttons[0];
            texts[1].text = popup.buttons[1];
        }
    }
}
