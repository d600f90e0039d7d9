/*
 * Shows Session's auto homework timer, formatted by SorobanUtility.TimeFormatter, over a
 * half-transparent black background when Init gets true. With false the background is fully
 * transparent and the label stays empty, and the label updates only while Session.IsOldApi.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITimerPanel : MonoBehaviour {
    public TextMeshProUGUI timerLabel;
    bool show;

    public void Init(bool show) {
        this.show = show;
        if (show) {
            GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
        } else {
            GetComponent<Image>().color = new Color(0, 0, 0, 0);
        }
        timerLabel.text = string.Empty;
    }

    private void Update() {
        if (Session.IsOldApi && show) {
            timerLabel.text = SorobanUtility.TimeFormatter(Singleton<Session>.I.AutoHWTimer);
        }
    }
}
