using UnityEngine;

/// <summary>
/// Writes NewDataStat's answer counters under its keys, in the layout LoadData reads: under the
/// game key [right today, all today, right in game, all in game], under the day key [right today,
/// all today].
/// </summary>
public class SaveData : MonoBehaviour
{
	public NewDataStat _newStat;

	public void SaveInfo()
	{
		PlayerPrefsX.SetFloatArray(_newStat._key, new[]
		{
			_newStat.RightAnswersInDay,
			_newStat.AllAnswersInDay,
			_newStat._rightAnswersinGame,
			_newStat._allAnswersinGame
		});
		PlayerPrefsX.SetFloatArray(_newStat._keyForDay, new[]
		{
			_newStat.RightAnswersInDay,
			_newStat.AllAnswersInDay
		});
		PlayerPrefs.Save();
	}
}
