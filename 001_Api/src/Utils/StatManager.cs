/*
 * Keeps game statistics in a save that is created on first use. Every WriteStat or GetStat call
 * first runs InitSave, which loads the save once and drops entries older than seven days; writes
 * add the request and save at once. Reset drops the cached save, so the next call loads and cleans
 * it again.
 */
using System;
using Saves;

namespace Utils
{
public class StatManager
{
	static GameTypesSaves _stat;

	public static void WriteStat(StatisticsRequest statReq)
	{
		InitSave();
		_stat.Add(statReq, null);
		_stat.Save();
	}

	public static void WriteStat(MultStatisticsRequest statReq)
	{
		InitSave();
		_stat.Add(null, statReq);
		_stat.Save();
	}

	public static StatResponse GetStat(GameType gameType)
	{
		InitSave();
		return _stat.GetStat(gameType);
	}

	public static void Reset()
	{
		_stat = null;
	}

	static void InitSave()
	{
		if (_stat != null)
			return;

		const string SaveName = "Games";
		var userName = SaveManager.UserName;
		var filename = SaveName + "_" + userName;
		var name = SaveName + "_" + SaveManager.SaveName;
		// The save's name uses SaveManager.SaveName and its filename uses UserName; the fourth
		// argument is the inverse of TestHelper.TestSaves.
		_stat = SaveManager.CreateSave<GameTypesSaves>(name, filename, !TestHelper.TestSaves, "");

		CleanSaves();
	}

	static void CleanSaves()
	{
		long dateLong = 0;
		var date = DateTime.UtcNow;
		date = date.AddDays(-7);
		// Cut-off in Unix milliseconds; each entry keeps its time as a string at index 1.
		dateLong = (long) date.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;

		if (_stat.stat == null)
			return;

		foreach (var typeEntries in _stat.stat)
		{
			// Removing from the end keeps the indices of entries not yet visited valid.
			for (var i = typeEntries.Value.Count - 1; i >= 0; i--)
			{
				var entryTime = double.Parse(typeEntries.Value[i][1]);
				if (dateLong > entryTime)
					typeEntries.Value.RemoveAt(i);
			}
		}
	}
}
}
