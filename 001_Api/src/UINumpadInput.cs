/*
 * An on-screen number pad types into a bound TMP_InputField and forwards submits to an
 * ISubmitAcceptor. Both Awake and Init(input, acceptor) run the private Init, so the keys are
 * found even when Init(input, acceptor) runs before Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UINumpadInput : MonoBehaviour, INumpadInput
{
	public GameObject MyObject { get; private set; }

	public bool IsInteractable
	{
		// Reads only the first child button, so the pad needs at least one Button child.
		get { return buttons[0].IsInteractable(); }
		set { SetInteractable(value); }
	}

	[System.NonSerialized]
	public TMP_InputField inputObj;

	private ISubmitAcceptor submitTo;
	private Button[] buttons;

	public void Init(TMP_InputField inputObj, ISubmitAcceptor submitObj)
	{
		Init();

		this.inputObj = inputObj;
		submitTo = submitObj;

		gameObject.SetActive(true);
		SetInteractable(true);

		inputObj.text = string.Empty;
	}

	public void SetCorrectAnswer(int answer) { }

	public void OnEnterNumber(TextMeshProUGUI numberText)
	{
		OnEnterSymbol(numberText.text);
	}

	public void OnEnterSymbol(string symbol)
	{
		EventSystem.current.SetSelectedGameObject(null);

		// Once the text reaches characterLimit, further symbols are dropped; with a limit of 3,
		// "123" stays "123".
		if (inputObj.text.Length >= inputObj.characterLimit)
			return;

		inputObj.text += symbol;
	}

	public void OnBackspase()
	{
		string activeText = inputObj.text;
		if (activeText.Length == 0)
			return;

		// Removes the last character, then trims any whitespace this exposes at either end.
		inputObj.text = activeText.Substring(0, activeText.Length - 1).Trim();
	}

	public void OnSubmit()
	{
		// Empty or whitespace-only input is submitted as "0".
		if (string.IsNullOrEmpty(inputObj.text.Trim()))
		{
			inputObj.text = "0";
		}

		submitTo.OnSubmit();
	}

	private void Awake()
	{
		Init();
	}

	private void Init()
	{
		// MyObject doubles as the once-only flag, so the buttons are searched for a single time.
		if (MyObject == null)
		{
			MyObject = this.gameObject;
			buttons = this.gameObject.GetComponentsInChildren<Button>();
		}
	}

	private void SetInteractable(bool isActive)
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].interactable = isActive;
		}
	}
}
