/*
 * Draws the homework timer: a fill image for the remaining share of playtime, a text countdown and
 * a separate per-item fill. Pause switches between the pause and timer objects. On Start the
 * homework label is taken from the UIPrimeController timer panel, so the same text also appears
 * there.
 */
using System;
using System.Globalization;
using Api;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;

namespace School
{
    public class TimerView : MonoBehaviour
    {
        [SerializeField] public Image timerImage;
        [SerializeField] public Image seqTimerImage;
        [SerializeField] public GameObject pause;
        [SerializeField] public Text timerText;
        [SerializeField] public TextMeshProUGUI homeworkTimerText;
        [SerializeField] public GameObject timer;

        
        private void Start()
        {
            // Replaces the inspector value, and becomes null when no UIPrimeController exists, so
            // only timerText is then updated.
            homeworkTimerText = Singleton<UIPrimeController>.I?.timerPanel.timerLabel;
        }

        public void Pause(bool flag)
        {
            pause.SetActive(flag);
            timer.SetActive(!flag);
        }

        public void SetTime(float time, float maxTime)
        {
            // Clamping keeps the fill at zero or above once time passes the limit.
            if (time > maxTime)
            {
                time = maxTime;
            }
            // The fill is the remaining share, so 30 of 120 seconds gives 0.75.
            timerImage.fillAmount = 1 - (time / maxTime);
            // Counts seconds from DateTime's zero value, so 120 + 0 - 30 gives 90 seconds, shown
            // as "01:30".
            DateTime dateTime = new DateTime().AddSeconds(maxTime + HomeworkApi.AllHomeworkPlaytime - time);
            string text;
            // Hours appear only at one hour or more, so 3700 seconds shows "01:01:40".
            if (dateTime.Hour >= 1)
            {
                text = dateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                text = dateTime.ToString("mm:ss", CultureInfo.InvariantCulture);
            }
            timerText.text = text;
            if (homeworkTimerText != null)
            {
                homeworkTimerText.text = text;
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetSeqTime(float value)
        {
            seqTimerImage.fillAmount = value;
        }
    }
}
