/*
 * Reads float arrays from PlayerPrefsX under keys held by a NewDataStat and copies the answer
 * counts back into it. LoadInfo refreshes both the per-game and the per-day figures, while
 * LoadOnlyDayInfo refreshes only the day figures and zeroes them when nothing is stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadData : MonoBehaviour
{
    public NewDataStat _newStat;
    public List<float> _listInGameFloat = new List<float>();
    public List<float> _listDayFloat = new List<float>();

    public void LoadInfo()
    {
        _listInGameFloat.Clear();
        _listInGameFloat.AddRange(PlayerPrefsX.GetFloatArray(_newStat._key));
        Debug.Log("Добавили");
        // A non-empty stored array is read at indexes 2 and 3, so it must hold at least four
        // entries; when it is empty, the game counts are left as they were.
        if (_listInGameFloat.Count != 0)
        {
            _newStat._rightAnswersinGame = _listInGameFloat[2];
            _newStat._allAnswersinGame = _listInGameFloat[3];
        }

        LoadOnlyDayInfo();
    }

    public void LoadOnlyDayInfo()
    {
        _listDayFloat.Clear();
        _listDayFloat.AddRange(PlayerPrefsX.GetFloatArray(_newStat._keyForDay));
        if (_listDayFloat.Count != 0)
        {
            _newStat.RightAnswersInDay = _listDayFloat[0];
            _newStat.AllAnswersInDay = _listDayFloat[1];
        }
        else
        {
            _newStat.RightAnswersInDay = 0;
            _newStat.AllAnswersInDay = 0;
        }
    }

    public void CheckData()
    {
        if (_listInGameFloat.Count != 0)
        {
            Debug.Log("Тут что-то есть");
        }
        else
        {
            Debug.Log("Неа");
        }
    }
}
