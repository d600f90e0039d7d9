/*
 * Holds the current player's answer statistics and builds PlayerPrefs keys from today's date, the
 * user name, calculate mode, game type, digits and speed. Awake deletes every key listed under
 * "AllKeys" when the stored day differs from today, and Start then records today, so stats under
 * listed keys last only for the current date. SetData or the setters must run before SetSaveKey,
 * because the keys are built from those fields. SetSaveKey may register the keys in _listKeys and,
 * when the key changes, reload game counts through LoadData. SaveKeys stores that list for the
 * next day's cleanup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewDataStat : Singleton<NewDataStat>
{
    public string _dayToday;
    public string _dayTemp;
    string _name;   
    int _calculate;
    int _gameType;
    int _digits;
    float _speed;
    /// <summary>
    /// Because these are NonSerialized, the game counters start from defaults and not from
    /// inspector values.
    /// </summary>
    [NonSerialized] public float _rightAnswersinGame;
    [NonSerialized] public float _allAnswersinGame;
    float _rightAnswersinDay;
    float _allAnswersinDay;
    public string _key;
    string _keyTemp;
    string _keyForSaves;
    [NonSerialized] public string _keyForDay;
    /// <summary>
    /// Stays true until the first SetSaveKey, which keeps CheckKey from reloading on the very first
    /// key.
    /// </summary>
    bool _firstHW = true;
    public List<string> _listKeys;
    public LoadData _loadData;
    public SaveData _saveData;
    public Session _session;


    #region Properties
    public string UserName { get => _name; set => _name = value; }
    public int Calculate { get => _calculate; set => _calculate = value; }
    public int GameType { get => _gameType; set => _gameType = value; }
    public int Digits { get => _digits; set => _digits = value; }
    public float Speed { get => _speed; set => _speed = value; }
    public float RightAnswersInDay { get => _rightAnswersinDay; set => _rightAnswersinDay = value; }
    public float AllAnswersInDay { get => _allAnswersinDay; set => _allAnswersinDay = value; }
    #endregion

    void Awake()
    {
        _dayToday = DateTime.Today.ToShortDateString();
        _dayTemp = PlayerPrefs.GetString("AnotherDay");
        // ToShortDateString follows the current culture, so the day check compares formatted
        // strings.
        if (_dayToday != _dayTemp)
        {
            foreach (var key in PlayerPrefsX.GetStringArray("AllKeys"))
            {
                PlayerPrefs.DeleteKey(key);
            }
            // The list entry is removed along with the keys it named.
            PlayerPrefs.DeleteKey("AllKeys");
        }
    }

    private void Start()
    {
        PlayerPrefs.SetString("AnotherDay", DateTime.Today.ToShortDateString());
    }

    public void ClearData()
    {
        Digits = 0;
        Speed = 0;
    }

    public void SetSaveKey(bool checkKey, bool checkSaves)
    {
        // Example: user "A", calculate 2, game type 1, digits 3 and speed 1 give
        // "<date>_A_2_1_3_1". The day key stops after calculate, so it is shared across game
        // types, digits and speeds.
        _key = DateTime.Today.ToShortDateString() + "_" + _name + "_" + _calculate + "_" + _gameType + "_" + _digits + "_" + _speed;
        _keyForDay = DateTime.Today.ToShortDateString() + "_" + _name + "_" + _calculate;
        if (checkSaves)
        {
            CheckSaves();
        }
        if (checkKey)
        {
            CheckKey();
        }
        // _keyTemp is updated only after CheckKey, so CheckKey compares against the previous key.
        _keyTemp = _key;
        _firstHW = false;
    }

    public void SetData(string userName, int calculate, int gameType, int digits, float speed)
    {
        UserName = userName;
        Calculate = calculate;
        GameType = gameType;
        Digits = digits;
        Speed = speed;
    }

    public void SetSpeed(float speed)
    {
        Speed = speed;
    }

    public void SetDigits(int digits)
    {
        Digits = digits;
    }

    public void SetAnswers(int correctAnswers, int incorrectAnswers)
    {
        _rightAnswersinDay = correctAnswers;
        // Example: 7 correct and 3 incorrect give 7 right out of 10 in total.
        _allAnswersinDay = correctAnswers + incorrectAnswers;
    }

    public void CheckKey()
    {
        if (_key != _keyTemp && !_firstHW)
        {                     
            Debug.Log("Сменил игру");
            _loadData.LoadInfo();
            if (_loadData._listInGameFloat.Count != 0)
            {
                Debug.Log("Загруженные данные не равны 0");
            }
            else
            {
                // If nothing was stored under the new key, the game counters restart at zero;
                // otherwise LoadInfo has already filled them.
                _rightAnswersinGame = 0;
                _allAnswersinGame = 0;
            }
            
        }
    }

    public void SetSaveKey(int calculate)
    {
        // Only the day key changes; the stored _calculate value stays the same.
        _keyForDay = DateTime.Today.ToShortDateString() + "_" + _name + "_" + calculate;
    }

    /// <summary>
    /// A correct answer raises both the right and the all counters for the day and the game; a
    /// wrong one raises only the all counters.
    /// </summary>
    public void IncrementResult(bool isCorrect)
    {
        if (isCorrect)
        {
            _rightAnswersinDay++;
            _allAnswersinDay++;
            _rightAnswersinGame++;
            _allAnswersinGame++;
        }
        else
        {
            _allAnswersinDay++;
            _allAnswersinGame++;
        }
    }

    public void SaveKeys()
    {
        PlayerPrefsX.SetStringArray("AllKeys", _listKeys.ToArray());
    }

    void CheckSaves()
    {
        // The Contains checks keep _listKeys free of duplicate keys.
        if (!_listKeys.Contains(_key))
        {
            _listKeys.Add(_key);
        }

        if (!_listKeys.Contains(_keyForDay))
        {
            _listKeys.Add(_keyForDay);
        }
    }
}
