using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// One day's row of the statistics list: the date and, per game, the counts of its three slots
/// (0 - eabacus, 1 - abacus, 2 - simulator). A click opens the day.
/// </summary>
public class UIStatDateItem : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI dateText;
	[SerializeField]
	private TextMeshProUGUI resultsText;

	private DateTime date;
	private SortedDictionary<GameType, int[]> byType;

	public UIStatDateItem Init(DateTime date)
	{
		this.date = date;
		// Made here rather than in a field initializer, so a copied row never shares the
		// template's dictionary.
		byType = new SortedDictionary<GameType, int[]>();
		dateText.text = date.ToString("yyyy-MM-dd");
		resultsText.text = string.Empty;
		return this;
	}

	/// <summary>
	/// One line per game, e.g. "PlusMinus: 3 / 0 / 5".
	/// </summary>
	public void UpdateByType(GameType gameType, int[] values)
	{
		byType[gameType] = values;
		resultsText.text = string.Join("\n", byType.Select(pair =>
			$"{GetGameName(pair.Key)}: {pair.Value[0]} / {pair.Value[1]} / {pair.Value[2]}"));
	}

	public void OnClick()
	{
		Singleton<UIPrimeController>.I.sorobanStatPanel.OnDateClick(date);
	}

	/// <summary>
	/// Game names are the "MiniGameName" keys by type number; a type without one shows its enum
	/// name.
	/// </summary>
	internal static string GetGameName(GameType gameType)
	{
		var name = Session.GetLanguageString("MiniGameName" + (int)gameType);
		return name.Length > 0 ? name : gameType.ToString();
	}
}
