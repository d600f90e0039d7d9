/// <summary>
/// Kind of popup; the value indexes PopupController.warningPanels.
/// </summary>
public enum PopupType
{
    Default,
    Classic,
    Buttons
}
