/*
 * A theme button that reports its id to the themes manager when clicked and sorts by ascending id.
 */
using UnityEngine;

public class UIThemeBtn : MonoBehaviour, System.IComparable<UIThemeBtn>
{
	public ThemeType themeType;
	public int id;

	public void OnClick()
	{
		Singleton<UIThemesManager>.I.OnThemeChoosen(id);
	}

	public int CompareTo(UIThemeBtn other)
    {
        if(this.id > other.id) return 1;
        else if(this.id < other.id) return -1;
        else return 0;
    }
}
