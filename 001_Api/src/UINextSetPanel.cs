/*
 * Fills a panel that describes the next game or homework: a header, an optional calculation-type
 * image, an optional game level and a column of text rows. SetEmpty clears the text and hides
 * every element, and Start runs it once. Either SetNextHomework overload then fills rows one after
 * another and activates the parent object of each row it writes, so only written rows appear. The
 * loose-value overload writes from the first row and skips zero or empty values. The Homework
 * overload clears the panel first and writes through SetFieldText.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Object = UnityEngine.Object;

#pragma warning disable 649

public class UINextSetPanel : MonoBehaviour
{
	public TextMeshProUGUI header;
	public Image calculate;
	public TextMeshProUGUI gameLevel;
	public TextMeshProUGUI[] fields;

	public void SetEmpty()
	{
		if (header)
		{
			header.text = string.Empty;
		}

		for (int i = 0; i < fields.Length; i++)
		{
			fields[i].text = string.Empty;
			fields[i].transform.parent.gameObject.SetActive(false);
		}

		if (calculate)
		{
			// With the ?. operator, a missing UIPrimeController instance makes the whole
			// expression null, so the image gets no sprite instead of throwing.
			calculate.sprite = Singleton<UIPrimeController>.I?.sorobanGamePanel.CalculateTypes[2];
			calculate.transform.parent.gameObject.SetActive(false);
		}

		if (gameLevel)
		{
			gameLevel.text = string.Empty;
			gameLevel.transform.parent.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Does not clear the panel first, so rows it skips keep whatever text and visibility they had.
	/// Optional elements are checked for assignment, but fields is indexed directly and must hold
	/// enough rows for every value written.
	/// </summary>
	public void SetNextHomework(
		string headerText,
		int capacity,
		float speed,
		float showTime,
		float gameTime,
		int actions,
		int tasks,
		string optype,
		string opnum,
		int gameLevel,
		Sprite calculate,
		string topic)
	{
		if (header)
		{
			header.text = headerText;
		}

		if (this.calculate && calculate != null)
		{
			this.calculate.transform.parent.gameObject.SetActive(true);
			this.calculate.sprite = calculate;
		}

		if (this.gameLevel && gameLevel > 0)
		{
			this.gameLevel.transform.parent.gameObject.SetActive(true);
			this.gameLevel.text = gameLevel.ToString();
		}

		// index is the next free row, so written rows pack together. Example: capacity 3, speed 0,
		// showTime 1.5, gameTime 0 and actions 10 fill fields[0] with capacity, fields[1] with
		// show time and fields[2] with actions.
		int index = 0;

		if (capacity > 0)
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = Session.GetLanguageString("NextGameCapacity") + " " + capacity;
			index++;
		}

		// Speed wins over show time; at most one of the two is written.
		if (speed > 0)
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = Session.GetLanguageString("NextGameSpeed") + " " + speed;
			index++;
		}
		else if (showTime > 0)
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = Session.GetLanguageString("NextGameShowTime") + " " + showTime;
			index++;
		}

		// Game time wins over actions; at most one of the two is written.
		if (gameTime > 0)
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = Session.GetLanguageString("StatHeaderTimeText") + ": " + gameTime;
			index++;
		}
		else if (actions > 0)
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = Session.GetLanguageString("NextGameActions") + " " + actions;
			index++;
		}

		if (tasks > 0)
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = Session.GetLanguageString("NextGameTasks") + " " + tasks;
			index++;
		}

		string _operator = string.Empty;
		// Matching ignores case, and any other value adds no row; optype must not be null, or the
		// Equals call throws.
		if (optype.Equals("rounding", System.StringComparison.OrdinalIgnoreCase))
		{
			_operator = Session.GetLanguageString("RoundingToggleText");
		}
		else if (optype.Equals("symmetry", System.StringComparison.OrdinalIgnoreCase))
		{
			_operator = Session.GetLanguageString("SymmetryToggleText");
		}
		if (!_operator.Equals(string.Empty))
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = _operator;
			index++;
		}

		string operandType = string.Empty;
		// Only "fifty" and "hundred" add a row, shown as the localized label plus 50 or 100; opnum
		// must not be null.
		if (opnum.Equals("fifty", System.StringComparison.OrdinalIgnoreCase))
		{
			operandType = Session.GetLanguageString("OpNumText") + " 50";
		}
		else if (opnum.Equals("hundred", System.StringComparison.OrdinalIgnoreCase))
		{
			operandType = Session.GetLanguageString("OpNumText") + " 100";
		}
		if (!operandType.Equals(string.Empty))
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = operandType;
			index++;
		}

		// The topic row comes last, so index is not advanced; topic must not be null.
		if (!topic.Equals(string.Empty))
		{
			fields[index].transform.parent.gameObject.SetActive(true);
			fields[index].text = Session.GetLanguageString("NextGameTopic") + " " + topic;
		}
	}

	/// <summary>
	/// header is used without an assignment check. Because of the pre-increment, the first row
	/// written is fields[1], while fields[0] stays as SetEmpty left it.
	/// </summary>
	internal void SetNextHomework(Api.Types.Homework homework)
	{
		SetEmpty();
		header.text = homework.GetGameTypeLocalization();

		var index = 0;

		SetFieldText(++index, Session.GetString("NextGameTopic") + " " + homework.GetGameTopicLocalization());

		SetFieldText(++index, string.Format("{0} {1}", Session.GetString("NextGameCapacity"), homework.width));

		if (homework.inline)
		{
			SetFieldText(++index, Session.GetString("StringButtonSubtText"));
		}

		SetFieldText(++index, Session.GetString(homework.eabacus ? "Eabacus" : "Brain"));

		if (homework.symmetric)
		{
			SetFieldText(++index, Session.GetString("SymmetryToggleText"));
		}

		if (homework.rounding)
		{
			SetFieldText(++index, Session.GetString("RoundingToggleText"));
		}

		if (homework.@base != 0)
		{
			SetFieldText(++index, string.Format("{0} {1}", Session.GetString("OpNumText"), homework.@base));
		}

		// start_number is compared with null, so both null and 0 leave out the start-number row.
		if (homework.start_number != null && homework.start_number != 0)
		{
			SetFieldText(++index, string.Format("{0} {1}", Session.GetString("StartNumberText"), homework.start_number));
		}

		SetFieldText(++index, Session.GetString("NextGameShowTime") + " " + homework.GetPlayTime());
	}

	private void Start()
	{
		SetEmpty();
	}

	/// <summary>
	/// Empty or null text leaves the row hidden, but the caller has already advanced its index, so
	/// that row stays as an empty slot between its neighbours.
	/// </summary>
	private void SetFieldText(int index, string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		fields[index].transform.parent.gameObject.SetActive(true);
		fields[index].text = text;
	}
}
