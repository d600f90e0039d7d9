/*
 * Writes numbers into UI Text fields: either a plain count, or a speed in seconds plus a right/all
 * answer ratio with a simulator icon that can be shown or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemView : MonoBehaviour
{
    public Text label;
    public Text childLabel;
    public GameObject simulatorIcon;

    public void UpdateView(int number)
    {
        label.text = number.ToString();
    }

    internal void UpdateView(float speed, float rightAnswers, float allAnswers, bool simulator = false)
    {
        // A zero or negative speed clears the label instead of showing a seconds value.
        if (speed > 0)
        {
            label.text = string.Format("{0}", speed) + " " + Session.GetLanguageString("Seconds");
        }
        else
        {
            label.text = string.Empty;
        }

        childLabel.text = string.Format("{0}/{1}", rightAnswers, allAnswers);
        simulatorIcon.SetActive(simulator);
    }
}
