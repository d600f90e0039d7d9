/*
 * Fills one detail row of the statistics list. Init first localizes each child label by its
 * GameObject name, keeping the prefab text when the lookup comes back empty, then writes the given
 * values and sprites and returns the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIStatSingleDateItem : MonoBehaviour
{
	public TextMeshProUGUI dateTime;
	public TextMeshProUGUI capacity;
	public TextMeshProUGUI gameName;
	public TextMeshProUGUI speed;
	public TextMeshProUGUI theme;
	public TextMeshProUGUI actions;
	public Image calculate;
	public Image result;
	
	public UIStatSingleDateItem Init(string dateStr, int capacity, string gameNameStr, float speed, string theme, int actions, Sprite calculate, Sprite result)
    {
        var translatedTexts = GetComponentsInChildren<TextMeshProUGUI>();
        foreach(var item in translatedTexts) {
            var text = Session.GetLanguageString(item.gameObject.name);
            if(!text.Equals(string.Empty)) item.text = text;
        }
        this.dateTime.text = dateStr;
        this.capacity.text = capacity.ToString();
        this.gameName.text = gameNameStr;
        this.speed.text = speed.ToString();
        // theme must be an integer string, since int.Parse throws otherwise; the number is then
        // turned into display text.
        this.theme.text = SorobanUtility.ThemeToString(int.Parse(theme));
        this.actions.text = actions.ToString();
        this.calculate.sprite = calculate;
        this.result.sprite = result;
        return this;
    }
}
