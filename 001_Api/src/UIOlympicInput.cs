/*
 * A multiple-choice answer pad. SetCorrectAnswer stores the answer and writes six distinct numbers
 * onto the child labels: the answer plus five wrong ones. Pressing a key appends its label to the
 * input field and submits at once. Awake caches the buttons and must run before Init or
 * IsInteractable use them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class UIOlympicInput : MonoBehaviour, INumpadInput
{
	public GameObject MyObject { get; private set; }

	public bool IsInteractable
	{
		get { return buttons[0].IsInteractable(); }
		set { SetInteractable(value); }
	}

	/// <summary>
	/// Used both as the largest count of digit-altered variants and as the largest distance from an
	/// original digit.
	/// </summary>
	private const int SCATTER = 3;

	private TMP_InputField inputObj;
	private ISubmitAcceptor submitTo;

	private int answer;
	private Button[] buttons;

	public void Init(TMP_InputField inputObj, ISubmitAcceptor submitObj)
	{
		this.inputObj = inputObj;
		submitTo = submitObj;

		gameObject.SetActive(true);
		SetInteractable(true);

		inputObj.text = string.Empty;
	}

	public void SetCorrectAnswer(int answer)
	{
		this.answer = answer;
		GenerateAnswers();
	}

	public void OnEnterNumber(TextMeshProUGUI numberText)
	{
		OnEnterSymbol(numberText.text);
	}

	public void OnEnterSymbol(string symbol)
	{
		if (inputObj.text.Length >= inputObj.characterLimit)
			return;

		inputObj.text += symbol;
		OnSubmit();
	}

	public void OnBackspase()
	{
		string activeText = inputObj.text;
		if (activeText.Length == 0)
			return;

		inputObj.text = activeText.Substring(0, activeText.Length - 1).Trim();
	}

	public void OnSubmit()
	{
		submitTo.OnSubmit();
	}

	private void GenerateAnswers()
	{
		string ansStr = answer.ToString();
		List<int> answers = new List<int>();

		// The int upper bound is exclusive, so this yields 1 to 3 altered variants; answers of one
		// or two digits have no middle digits and get none.
		int scattered = Random.Range(1, SCATTER + 1);

		if (ansStr.Length <= 2)
		{
			scattered = 0;
		}

		// Five wrong answers in total, so the rest come from the nearby-number range below.
		int emptyNumbers = 5 - scattered;

		for (int i = 0; i < scattered; i++)
		{
			// The first and last digits are kept and each middle digit is swapped for a different
			// digit within 3, kept in 1..9. Example: 1234 may become 1514, with 2 picked from
			// {1,3,4,5} and 3 picked from {1,2,4,5,6}.
			string rndStr = ansStr[0].ToString();

			for (int j = 1; j < ansStr.Length - 1; j++)
			{
				int digit = int.Parse(ansStr[j].ToString());

				List<int> otherDigits = new List<int>();
				for (int k = digit - SCATTER; k <= digit + SCATTER; k++)
				{
					if (digit != k && (k >= 1 && k <= 9))
					{
						otherDigits.Add(k);
					}
				}

				// A middle digit always has at least one neighbour within 1..9, so otherDigits is never
				// empty.
				int newDigit = otherDigits[Random.Range(0, otherDigits.Count)];

				rndStr += newDigit.ToString();
			}

			rndStr += ansStr[ansStr.Length - 1].ToString();

			int rndNum = int.Parse(rndStr);

			// Repeats this iteration until it gets a new value that is not the answer.
			if (rndNum == answer || answers.Contains(rndNum))
			{
				i--;
			}
			else
			{
				answers.Add(rndNum);
			}
		}


		// Wrong answers lie within about 20% of the answer. For 100, maxNum is 20 and offsets run
		// from -20 to 19. For small answers the range widens to 6, so there are enough distinct
		// values.
		int maxNum = (int)(answer * 0.2f);
		if (maxNum < 5)
		{
			maxNum = emptyNumbers + 1;
		}

		int minNum = -maxNum;
		int min = answer + minNum;

		// Keeps results from going negative. For answer 3, maxNum becomes 6, min is -3, and minNum
		// becomes -3, so values run from 0 to 8.
		if (min < 0)
		{
			minNum = -(maxNum + min);
		}

		for (int i = 0; i < emptyNumbers; i++)
		{
			int rndNum = answer + Random.Range(minNum, maxNum);

			if (rndNum == answer || answers.Contains(rndNum))
			{
				i--;
			}
			else
			{
				answers.Add(rndNum);
			}
		}

		// The upper bound of Random.Range(int,int) is exclusive, so Count + 1 lets the correct
		// answer land on any button, the last one included.
		answers.Insert(Random.Range(0, answers.Count + 1), answer);

		// Labels are filled in child order; labels beyond the six values keep their old text.
		TextMeshProUGUI[] texts = MyObject.GetComponentsInChildren<TextMeshProUGUI>();
		for (int i = 0; i < texts.Length && i < answers.Count; i++)
		{
			texts[i].text = answers[i].ToString();
		}
	}

	// Awake runs when the pad is first activated, so Init finds its keys on an inactive pad too.
	private void Awake()
	{
		MyObject = this.gameObject;
		buttons = this.gameObject.GetComponentsInChildren<Button>();
	}

	private void SetInteractable(bool isActive)
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].interactable = isActive;
		}
	}
}
