/// <summary>
/// A popup view that PopupController fills and fades.
/// </summary>
public interface IPopup
{
    void ChangeTransparency(float transparency);
    void SetActive(bool isActive);
    void SetText(string text);
    void SetElement(PopupItem popup);
}
