/*
 * Toggle entry for one Profile in a user list. Init stores the profile and the callback and fills
 * the label. When the toggle is switched on, OnToggle either explains a blocking status in a popup
 * or hands the entry to the callback and starts loading the gaming scene.
 */
using System;
using Api.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIUserAuthToggle : MonoBehaviour
{
    public TextMeshProUGUI nameLabel;
    Action<UIUserAuthToggle> onUserChosen;
    Profile user;
    
    public void Init(Profile user, Action<UIUserAuthToggle> method)
    {
        onUserChosen = method;
        this.user = user;
        // Names over 25 characters are cut to 25 and followed by an ellipsis.
        if (user.name.Length > 25)
        {
            nameLabel.text = user.name.Substring(0, 25) + "...";
        }
        else
        {
            nameLabel.text = user.name;
        }

        // Users with status 1, or disabled users, get their pressed colour as the normal one so
        // the entry looks different.
        if (user.status == 1 || user.disabled) {
            var toggle = gameObject.GetComponent<Toggle>();
            var colors = toggle.colors;
            colors.normalColor = colors.pressedColor;
            toggle.colors = colors;
        }
    }

    public void OnToggle()
    {
        // Switching the toggle off does nothing.
        if (!GetComponent<Toggle>().isOn) {
            return;
        }
        if (user.status != 0)
        {    
            Singleton<PopupController>.I.SkipAll();
            // Each listed status shows its message and stops; status 0, or a status not listed
            // here, goes on to select the user.
            switch (user.status)
            {
                case -1:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserDeletedString"), 5f, PopupType.Default);
                    return;
                case 1:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserBlockedString"));
                    return;
                case 2:
                case 3:
                case 4:
                    // Statuses 2 to 4 share one message followed by a status-specific key, e.g.
                    // Status3 for status 3.
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserBlockedByStatus") + " <b>" + Session.GetLanguageString($"Status{user.status}") + "</b>");
                    return;
                case 5:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserNotConfirmedString"));
                    return;
                case 6:
                    Singleton<PopupController>.I.Show(Session.GetLanguageString("UserCandidateString"));
                    return;
            }
        }

        onUserChosen.Invoke(this);
        Singleton<Session>.I.InitLoadingGamingScene(user);
    }
}
