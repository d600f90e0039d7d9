using System;
using System.Collections.Generic;
using Api.Types;
using TMPro;
using UnityEngine;

/// <summary>
/// Detail of one statistics day: its date and the day's results, listed by UIDisplayData.
/// </summary>
public class UINewStatPanel : MonoBehaviour
{
	public UIDisplayData _uIDisplayData;

	[SerializeField]
	private TextMeshProUGUI headerText;

	/// <summary>
	/// Old API and guests: byDates holds the day's results. It is null when the panel is being
	/// hidden, which leaves the list empty, or shown at day complete (school room, new API), which
	/// lists today's homework results from the server, as the statistics screen gets them.
	/// </summary>
	public void Init(School.Mode mode, List<StatItem> byDates)
	{
		if (byDates == null && gameObject.activeSelf)
		{
			Api.UserApi.GetStat(statistics => Init(mode, DateTime.Today, null, statistics));
			return;
		}
		headerText.text = byDates != null && byDates.Count > 0 ? byDates[0].dateTime.ToString("yyyy-MM-dd") : string.Empty;
		_uIDisplayData.SetDay(byDates);
		_uIDisplayData.UpdateDayView();
	}

	/// <summary>
	/// New API: the lists hold every day's results; the day picks the ones shown.
	/// </summary>
	public void Init(School.Mode mode, DateTime day, List<Statistic> simulatorStat, List<Statistic> homeworkStat)
	{
		headerText.text = day.ToString("yyyy-MM-dd");
		_uIDisplayData.SetDay(day);

		var all = new List<Statistic>();
		if (simulatorStat != null)
		{
			all.AddRange(simulatorStat);
		}
		if (homeworkStat != null)
		{
			all.AddRange(homeworkStat);
		}
		_uIDisplayData.UpdateDayView(all);
	}

	public void OnClose()
	{
		Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(false);
	}
}
