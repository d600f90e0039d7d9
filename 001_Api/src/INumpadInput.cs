using TMPro;
using UnityEngine;

/// <summary>
/// An answer pad that types into an input field and hands the submit on.
/// </summary>
public interface INumpadInput
{
    GameObject MyObject { get; }
    bool IsInteractable { get; set; }

    void Init(TMP_InputField inputObj, ISubmitAcceptor submitObj);
    void SetCorrectAnswer(int answer);
    void OnEnterNumber(TextMeshProUGUI numberText);
    void OnEnterSymbol(string symbol);
    void OnBackspase();
    void OnSubmit();
}
