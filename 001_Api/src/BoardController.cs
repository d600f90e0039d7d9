/*
 * Drives a board showing a number in a text label beside an answer input field. It switches the
 * field between editable and read-only and fades or recolors the label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoardController : MonoBehaviour
{
    public TextMeshProUGUI numberText;
    public TMP_InputField inputField;
    Color defaultColor;

    /// <summary>
    /// defaultColor is captured after ResetBoard but before ResetColor, so calling ResetColor
    /// before Start would make the label fully transparent black.
    /// </summary>
    private void Start()
    {
        ResetBoard();
        defaultColor = numberText.color;
        ResetColor();
    }

    public void ActivateInput() => ActivateInput(true);

    public void ActivateInput(bool isSelect)
    {
        inputField.readOnly = false;
        inputField.interactable = true;
        if (isSelect)
            inputField.Select();
        inputField.ActivateInputField();
    }

    public void DeactivateInput()
    {
        inputField.readOnly = true;
        inputField.interactable = false;
    }

    public void ResetBoard()
    {
        SetNumberString(string.Empty);
        TextChange(string.Empty);
    }

    public void ResetColor()
    {
        numberText.color = defaultColor;
    }

    public void SetNumberString(string numberStr)
    {
        inputField.gameObject.SetActive(true);
        numberText.gameObject.SetActive(true);
        // Showing a number also clears any typed answer.
        inputField.text = string.Empty;
        numberText.text = numberStr;
    }

    public void FadeColor()
    {
        SetColor(new Color(numberText.color.r, numberText.color.g, numberText.color.b, 0.1f));
    }

    public void SetColor(Color c)
    {
        numberText.color = c;
    }

    public void TextChange(string value)
    {
        // The caret is drawn at alpha 50 of 255 only while the field holds text, and is fully
        // transparent when the field is empty.
        inputField.caretColor = value.Length > 0 ? new Color32(101, 0, 0, 50) : new Color32(101, 0, 0, 0);
    }
}
