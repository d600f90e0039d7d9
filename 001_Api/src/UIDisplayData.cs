using System;
using System.Collections.Generic;
using System.Linq;
using Api.Types;
using TMPro;
using UnityEngine;

/// <summary>
/// The results of one day as rows (time, game, capacity, right and wrong answers) with the day's
/// totals.
/// </summary>
public class UIDisplayData : MonoBehaviour
{
	[SerializeField]
	private GameObject rowPrefab;
	[SerializeField]
	private RectTransform content;
	[SerializeField]
	private TextMeshProUGUI summaryText;

	private List<StatItem> dayItems;
	private DateTime day;

	internal void SetDay(List<StatItem> items)
	{
		dayItems = items;
	}

	internal void SetDay(DateTime day)
	{
		this.day = day;
	}

	/// <summary>
	/// Old API and guests: the results given with the day.
	/// </summary>
	public void UpdateDayView()
	{
		ClearList();
		int right = 0;
		int wrong = 0;
		if (dayItems != null)
		{
			foreach (var item in dayItems.OrderBy(i => i.dateTime))
			{
				AddRow(item.dateTime, item.gameType, (int)item.capacity, item.correctAnswers, item.incorrectAnswers);
				right += item.correctAnswers;
				wrong += item.incorrectAnswers;
			}
		}
		ShowSummary(right, wrong);
	}

	/// <summary>
	/// New API: the results of the chosen day out of the list. A result with counts (guess number)
	/// adds them; any other result is one right or one wrong answer.
	/// </summary>
	public void UpdateDayView(List<Statistic> statistics)
	{
		ClearList();
		int right = 0;
		int wrong = 0;
		if (statistics != null)
		{
			foreach (var stat in statistics.Where(s => s.GetDayOnly() == day))
			{
				int statRight = stat.result ? 1 : 0;
				int statWrong = stat.result ? 0 : 1;
				if (stat.correctAnswers + stat.incorrectAnswers > 0)
				{
					statRight = stat.correctAnswers;
					statWrong = stat.incorrectAnswers;
				}

				DateTime.TryParse(stat.date, out DateTime time);
				AddRow(time, stat.GetOldHomeworkType(), (int)stat.GetCapacity(), statRight, statWrong);
				right += statRight;
				wrong += statWrong;
			}
		}
		ShowSummary(right, wrong);
	}

	private void ShowSummary(int right, int wrong)
	{
		summaryText.text = $"+{right} / -{wrong}";
	}

	private void AddRow(DateTime time, GameType gameType, int capacity, int right, int wrong)
	{
		var row = Instantiate(rowPrefab);
		row.GetComponentInChildren<TextMeshProUGUI>().text =
			$"{time:HH:mm}  {UIStatDateItem.GetGameName(gameType)}  {capacity}  +{right} / -{wrong}";
		row.transform.SetParent(content.transform);
		row.transform.localScale = Vector3.one;
		row.transform.SetAsLastSibling();
	}

	private void ClearList()
	{
		var children = content.GetComponentsInChildren<RectTransform>();
		foreach (var child in children)
		{
			if (child != null && child != content)
			{
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
	}
}
