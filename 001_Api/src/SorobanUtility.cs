/*
 * Static helpers for the game. Sequences are written and parsed as bracketed lists. Numbers become
 * lists of spoken or note audio clips, which Combine can join into one clip. Topic selections
 * become localized labels and short codes. CheckExample validates an addition or subtraction
 * column by column against the allowedExamples table, where each topic also permits the examples
 * of every earlier topic. Localized text comes from Session and theme labels from
 * UIThemesManager's buttons, while the transliteration map is built lazily on first use.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using JetBrains.Annotations;

public static class SorobanUtility
{
  public static float[] speedArray = new float[] { 10f, 7f, 5f, 4f, 3f, 2.5f, 2f, 1.8f, 1.6f, 1.4f, 1.2f, 1f, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f };
  public static int[] actionsArray = new int[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 15, 20, 30, 50, 70, 100, 200 };
  
  public static int[] TOPIC_SIZE = new int[]{25, 13, 13, 0, 10};
  /// <summary>
  /// Maps an index of the multiply topic flags to the multiplier shown for it in GetTopicShortName,
  /// so index 0 is 2 and index 9 is 12.
  /// </summary>
  public static int[] MULTIPLY_TOPICS = new int[]{2,3,4,5,6,7,8,9,11,12};
  
  /// <summary>
  /// Built by PrepareTranslit on the first GetTranslit call and null until then.
  /// </summary>
  private static Dictionary<string, string> transliter;
  
  /// <summary>
  /// Each key lists space-separated single-digit examples such as 4+1 or 5-1. CheckNumbers scans
  /// the keys backwards from the requested one, so key order matters: a topic permits its own
  /// examples plus those of every key listed before it.
  /// </summary>
  public static Dictionary<string, string> allowedExamples = new Dictionary<string, string>()
  {
    {"S1", "0+1 1-1 2-1 3-1 4-1 6-1 7-1 8-1 9-1"},
    {"S2", "1+1 0+2 2-2 3-2 4-2 7-2 8-2 9-2"},
    {"S3", "2+1 1+2 0+3 3-3 4-3 8-3 9-3"},
    {"S4", "3+1 2+2 1+3 0+4 4-4 9-4"},
    {"S5", "5+1 6+1 7+1 8+1 5+2 6+2 7+2 5+3 6+3 5+4 0+5 1+5 2+5 3+5 4+5 5-5 6-5 7-5 8-5 9-5"},
    {"S6", "0+6 1+6 2+6 3+6 6-6 7-6 8-6 9-6"},
    {"S7", "0+7 1+7 2+7 7-7 8-7 9-7"},
    {"S8", "0+8 1+8 8-8 9-8"},
    {"S9", "0+9 9-9"},
    
    {"B4", "1+4 2+4 3+4 4+4 5-4 6-4 7-4 8-4"},
    {"B3", "2+3 3+3 4+3 5-3 6-3 7-3"},
    {"B2", "3+2 4+2 5-2 6-2"},
    {"B1", "4+1 5-1"},
    
    {"F9", "1+9 2+9 3+9 4+9 6+9 7+9 8+9 9+9 0-9 1-9 2-9 3-9 5-9 6-9 7-9 8-9"},
    {"F8", "2+8 3+8 4+8 7+8 8+8 9+8 0-8 1-8 2-8 5-8 6-8 7-8"},
    {"F7", "3+7 4+7 8+7 9+7 0-7 1-7 5-7 6-7"},
    {"F6", "4+6 9+6 0-6 5-6"},
    {"F5", "5+5 6+5 7+5 8+5 9+5 0-5 1-5 2-5 3-5 4-5"},
    {"F4", "6+4 7+4 8+4 9+4 0-4 1-4 2-4 3-4"},
    {"F3", "7+3 8+3 9+3 0-3 1-3 2-3"},
    {"F2", "8+2 9+2 0-2 1-2"},
    {"F1", "9+1 0-1"},
    
    {"FB6", "5+6 6+6 7+6 8+6"},
    {"FB7", "5+7 6+7 7+7 2-7 3-7 4-7"},
    {"FB8", "5+8 6+8 3-8 4-8"},
    {"FB9", "5+9 4-9"}
  };
  
  /// <summary>
  /// Coroutine that requests the caller's public address as text from an external service and
  /// passes it, trimmed, to callback. A reply without exactly three dots yields string.Empty
  /// instead.
  /// </summary>
  public static IEnumerator GetIP(System.Action<string> callback)
  {
    var getip = UnityWebRequest.Get("http://icanhazip.com");
    yield return getip.SendWebRequest();
    // IP should have three points.
    if (getip.downloadHandler.text.Count(c => c == '.') != 3)
    {
      callback(string.Empty);
      yield break;
    }
    callback(getip.downloadHandler.text.Trim());
  }
  
  public static bool IsProperEmail(string email)
  {
    string[] sections = email.Split('@');
    bool isCorrectBeginning = sections.Length == 2 && sections[0].Length > 0 && sections[1].Length > 0 && !sections[1].StartsWith(".");
    string[] domains = email.Split('.');
    bool isCorrectEnding = domains.Length > 1 && domains[0].Length > 0 && domains[domains.Length - 1].Length > 0;
    if (isCorrectBeginning && isCorrectEnding)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Builds capacity random digits. Each digit is 1 to 9 because Random.Range with ints excludes
  /// the upper bound, so the result never contains 0. A capacity of 0 or less gives an empty
  /// string.
  /// </summary>
  public static string GenerateNumberStr(int capacity)
  {
    string num = string.Empty;
    for (int i = 0; i < capacity; i++)
    {
      num += Random.Range(1, 10).ToString();
    }

    return num;
  }

  /// <summary>
  /// Formats factors as [2,3,4] with no spaces and logs the result; an empty array gives [].
  /// </summary>
  public static string GenerateMultFactorString(int[] factors)
  {
    string res = "[";
    for (int i = 0; i < factors.Length; i++)
    {
      res += factors[i];
      if (i < factors.Length - 1)
        res += ",";
    }
    res += "]";
    
    Debug.Log(res);
    return res;
  }

  /// <summary>
  /// Reverses GetSequenceString. It strips one trailing ] and one leading [, splits on commas while
  /// dropping empty entries, then removes one quote from each end of every item and trims it. For
  /// example, ["12", "-3"] gives 12 and -3. The trimmed input must not be empty, because its first
  /// and last characters are read.
  /// </summary>
  public static string[] ParseSequenceStr(string seqStr)
  {
    string trimmedStr = seqStr.Trim();
    trimmedStr = trimmedStr[trimmedStr.Length - 1].Equals(']') ? trimmedStr.Substring(0, trimmedStr.Length - 1) : trimmedStr;
    trimmedStr = trimmedStr[0].Equals('[') ? trimmedStr.Substring(1) : trimmedStr;
    string[] strArr = trimmedStr.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
    for (int i = 0; i < strArr.Length; i++)
    {
      string item = strArr[i].Trim();
      item = item[item.Length - 1].Equals('\"') ? item.Substring(0, item.Length - 1) : item;
      item = (item[0].Equals('\"') ? item.Substring(1) : item).Trim();
      strArr[i] = item;
    }
    
    return strArr;
  }

  /// <summary>
  /// Converts each string with int.Parse, so any non-integer entry throws. A null array gives an
  /// empty array.
  /// </summary>
  public static int[] ParseSequenceStr([CanBeNull] string[] seqStrArray)
  {
    if (seqStrArray == null)
    {
      return new int[]{};
    }
    int[] numSeq = new int[seqStrArray.Length];
    for (int i = 0; i < seqStrArray.Length; i++)
    {
      numSeq[i] = int.Parse(seqStrArray[i]);
    }
    return numSeq;
  }
  
  /// <summary>
  /// Quotes every item and joins the items with commas inside brackets, so {"1","2"} gives
  /// ["1","2"]. The closing bracket is added after the last item, which is why an empty array
  /// returns [] directly.
  /// </summary>
  public static string GetSequenceString(string[] seqStrArray)
  {
    string result = "[";
    for (int i = 0; i < seqStrArray.Length; i++)
    {
      result += "\"" + seqStrArray[i] + "\"";
      if (i <= seqStrArray.Length - 2)
      {
        result += ",";
      }
      else
      {
        result += "]";
      }
    }
    return seqStrArray.Length == 0 ? "[]" : result;
  }

  /// <summary>
  /// Returns the clips that speak a number: a sign clip first, then one clip per spoken part. Clips
  /// load from the language folder under Session.AUDIO_PATH, and English is used when no Session
  /// instance exists.
  /// </summary>
  public static AudioClip[] AudioSequence(int number)
  {
    List<AudioClip> clipsList = new List<AudioClip>();
    
    SystemLanguage lang = Singleton<Session>.CheckInstance() ? Session.Language : SystemLanguage.English;
    string path = System.IO.Path.Combine(Session.AUDIO_PATH, lang.ToString());
    path = System.IO.Path.Combine(path, Session.AUDIO_NUMBERS_PATH);
    
    if (number < 0)
    {
      clipsList.Add(Resources.Load<AudioClip>(System.IO.Path.Combine(path, "MINUS")));
    }
    else
    {
      clipsList.Add(Resources.Load<AudioClip>(System.IO.Path.Combine(path, "PLUS")));
    }
    
    if (number == 0)
    {
      clipsList.Add(Resources.Load<AudioClip>(System.IO.Path.Combine(path, "0")));
      return clipsList.ToArray();
    }
    
    // Digits are walked from the most significant. A nonzero tens digit loads one two-digit clip
    // and skips the ones digit, zero digits load nothing, and other digits load the digit times
    // its place value. For example, 315 gives PLUS, 300, 15, and -105 gives MINUS, 100, 5.
    string numString = Mathf.Abs(number).ToString();
    
    for (int i = 0; i < numString.Length; i++)
    {
      int digitPlace = numString.Length - i; // 2 for tens and so on.
      int currentNumber = int.Parse(numString[i].ToString()); // number in digitPlace category.
      int specialNumber = 0; // Number for loading sound effect.
      if (digitPlace == 2 && currentNumber != 0) // If we have 15, we must load 15 and iterate cycle to 5.
      {
        specialNumber = int.Parse(numString.Substring(i, 2));
        i++;
      }
      else
      {
        if (currentNumber == 0) // If number is 0 we don't need to load it (0 not exists in sound files).
        {
          continue;
        }
        specialNumber = currentNumber * (int)Mathf.Pow(10, (digitPlace - 1));
      }
      clipsList.Add(Resources.Load<AudioClip>(System.IO.Path.Combine(path, specialNumber.ToString())));
    }
    
    return clipsList.ToArray();
  }
  
  /// <summary>
  /// Returns one clip per digit from Session.NOTES_PATH, named by the digit. For a negative number
  /// each nonzero digit's name gets a minus prefix, so -305 loads -3, 0 and -5.
  /// </summary>
  public static AudioClip[] NoteSequence(int number)
  {
    List<AudioClip> clipsList = new List<AudioClip>();
    
    bool isNegative = number < 0;
    
    string numString = Mathf.Abs(number).ToString();
    for (int i = 0; i < numString.Length; i++)
    {
      string currentNumber = numString[i].ToString();
      if (isNegative && !currentNumber.Equals("0"))
      {
        currentNumber = "-" + currentNumber;
      }
      clipsList.Add(Resources.Load<AudioClip>(System.IO.Path.Combine(Session.NOTES_PATH, currentNumber)));
    }
    
    return clipsList.ToArray();
  }

  /// <summary>
  /// Combine audio clips.
  /// https://forum.unity.com/threads/how-to-assign-several-clips-in-to-one-audiosource.376521/#post-3516654
  /// </summary>
  public static AudioClip Combine(params AudioClip[] clips) 
  {
    if (clips == null || clips.Length == 0)
      return null;

    // The first pass sizes the output as the sum of samples times channels over non-null clips.
    // Null entries are skipped in both passes.
    int length = 0;
    for (int i = 0; i < clips.Length; i++) 
    {
      if (clips[i] == null)
        continue;

      length += clips[i].samples * clips[i].channels;
    }
        
    float[] data = new float[length];
    length = 0;
    // Each clip's interleaved data is copied directly after the previous clip's, so the clips play
    // back to back in array order.
    for (int i = 0; i < clips.Length; i++) 
    {
      if (clips[i] == null)
        continue;
            
      var buffer = new float[clips[i].samples * clips[i].channels];
      clips[i].GetData(buffer, 0);
      buffer.CopyTo(data, length);
      length += buffer.Length;
    }

    // Returns null when every entry was null or had no samples.
    if (length == 0)
      return null;
    
    // The joined buffer is read as two-channel data at 22050 Hz, so its length is halved to get
    // the sample frame count, whatever the source clips' channels and frequency.
    AudioClip result = AudioClip.Create("Combine", length/2, 2, 22050, false);
    result.SetData(data, 0);

    return result;
  }

  /// <summary>
  /// Returns the display label only and discards the short code.
  /// </summary>
  public static string GetTopicShortName(GameType gameType, int[] topic)
  {
    return GetTopicShortName(gameType, topic, out _);
  }

  /// <summary>
  /// Builds a localized label for the selected topics. Through topicName it also returns a short
  /// code for the last selected topic.
  /// </summary>
  public static string GetTopicShortName(GameType gameType, int[] topic, out string topicName)
  {
    // For Multiply, any nonzero flag marks its index as selected, and indices at or beyond
    // MULTIPLY_TOPICS.Length are ignored. Flags {1,0,1} give the multiplierTopic string followed
    // by 2, 4, with topicName M4. With no valid selection, topicName stays M2.
    if (gameType == GameType.Multiply)
    {
      List<int> activeTopicsMult = new List<int>();
      for (int i = 0; i < topic.Length; i++)
      {
        if (topic[i] != 0)
        {
          activeTopicsMult.Add(i);
        }
      }
      string resultMult = Session.GetLanguageString("multiplierTopic") + " ";
      topicName = "M2";
      for (int i = 0; i < activeTopicsMult.Count; i++)
      {
        int activeTopic = activeTopicsMult[i];
        if (activeTopic < MULTIPLY_TOPICS.Length)
        {
          string separator = i < activeTopicsMult.Count - 1 ? ", " : string.Empty;
          resultMult += MULTIPLY_TOPICS[activeTopic] + separator;
          topicName = "M" + MULTIPLY_TOPICS[activeTopic];
        }
      }
      return resultMult;
    }
    // Other game types count a topic only when its flag is exactly 1.
    List<int> activeTopics = new List<int>();
    for (int i = 0; i < topic.Length; i++)
    {
      if (topic[i] == 1)
      {
        activeTopics.Add(i);
      }
    }

    // Topic indices are matched to theme buttons by id, inactive buttons included. PlusMinus reads
    // themePlusAndMinusPanel, and every other type reads themePlusMinusPanel.
    UIThemeBtn[] themeBtns;
    if (gameType == GameType.PlusMinus)
    {
      themeBtns = Singleton<UIThemesManager>.I.themePlusAndMinusPanel.GetComponentsInChildren<UIThemeBtn>(true);
    }
    else
    {
      themeBtns = Singleton<UIThemesManager>.I.themePlusMinusPanel.GetComponentsInChildren<UIThemeBtn>(true);
    }
      
    List<KeyValuePair<ThemeType, string>> thTypeNames = new List<KeyValuePair<ThemeType, string>>();
    ThemeType lastType = ThemeType.None;
    string lastTopicName = "";
    for (int i = 0; i < activeTopics.Count; i++)
    {
      foreach (UIThemeBtn t in themeBtns)
      {
        if (activeTopics[i] == t.id)
        {
          ThemeType tType = t.themeType;
          // The button's trimmed label text becomes the topic's name. The last match overall sets
          // lastType and lastTopicName.
          string tName = t.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text.Trim();
          lastType = tType;
          lastTopicName = tName;
          thTypeNames.Add(new KeyValuePair<ThemeType, string>(tType, tName));
        }
      }
    }
    
    string shortName = "";
    // The short code is the letter for the last matched button's theme type plus its label, so
    // Friend with label 7 gives F7. If no button matched, lastType stays None and an
    // ArgumentOutOfRangeException is thrown.
    switch (lastType)
    {
      case ThemeType.Simple:
        shortName = "S";
        break;
      case ThemeType.Bro:
        shortName = "B";
        break;
      case ThemeType.Friend:
        shortName = "F";
        break;
      case ThemeType.BroFriend:
        shortName = "FB";
        break;
      default:
        throw new System.ArgumentOutOfRangeException();
    }
    topicName = shortName + lastTopicName;

    // Consecutive entries of the same theme type share one heading, the localized topicLevel
    // string keyed by the type's integer value. For example, Simple 1, Simple 2, Friend 3 gives
    // the Simple heading followed by 1, 2, then the Friend heading followed by 3.
    string result = string.Empty;
    ThemeType currentType = ThemeType.None;
    for (int i = 0; i < thTypeNames.Count; i++)
    {
      if (thTypeNames[i].Key == currentType)
      {
        result += ", " + thTypeNames[i].Value;
        continue;
      }
      currentType = thTypeNames[i].Key; 
      if (result.Length > 0)
      {
        result += ", ";
      }

      result += Session.GetLanguageString("topicLevel" + (int)thTypeNames[i].Key) + " " + thTypeNames[i].Value;
    }

    return result;
  }

  /// <summary>
  /// Bonus seconds start at 10. Delays of 0.6 or more add nothing, from 0.5 add 1.5 per item, from
  /// 0.4 add 1.6, from 0.3 add 1.5, and shorter delays add 5 times the delay per item. For example,
  /// delay 0.45 with 10 items gives 26, and delay 0.2 with 10 items gives 20.
  /// </summary>
  public static float GetBonusTime(float delay, int sequenceLength)
  {
    float result;
    if (delay >= 0.6f)
    {
      result = 10;
    }
    else if (delay >= 0.5f)
    {
      result = 10 + 1.5f * sequenceLength;
    }
    else if (delay >= 0.4f)
    {
      result = 10 + 1.6f * sequenceLength;
    }
    else if (delay >= 0.3f)
    {
      result = 10 + 1.5f * sequenceLength;
    }
    else
    {
      result = 10 + 5f * delay * sequenceLength;
    }

    return result;
  }

  /// <summary>
  /// Extension method that replaces each character found in the transliteration map with its Latin
  /// string and keeps every other character, so Щи becomes Schi.
  /// </summary>
  public static string GetTranslit(this string sourceText)
  {
    if (transliter == null)
      PrepareTranslit();
    
    string resultText = string.Empty;
    for (int i = 0; i < sourceText.Length; i++)
    {
      if (transliter.ContainsKey(sourceText[i].ToString()))
      {
        resultText += transliter[sourceText[i].ToString()];
      }
      else
      {
        resultText += sourceText[i].ToString();
      }
    }

    return resultText;
  }

  /// <summary>
  /// Formats seconds as mm:ss with fractions dropped, so 125.7 gives 02:05. Minutes are not wrapped
  /// into hours, so 6000 gives 100:00.
  /// </summary>
  public static string TimeFormatter(float t)
  {
    int minutes = (int) (t / 60);
    int seconds = (int) (t - minutes * 60);

    return (minutes < 10 ? "0" : string.Empty) + minutes + ":" + (seconds < 10 ? "0" : string.Empty) + seconds;
  }
  
  /// <summary>
  /// Gathers components of type T, inactive ones included, first under UIPrimeController's object
  /// and then under every root object of each loaded scene.
  /// </summary>
  public static List<T> FindAllObjectsOfType<T>()
  {
    List<T> objects = new List<T>();
    objects.AddRange(UIPrimeController.I.gameObject.GetComponentsInChildren<T>(true));
    foreach (Scene scene in SceneManager.GetAllScenes())
    {
      if (scene.isLoaded)
      {
        foreach (GameObject root in scene.GetRootGameObjects())
        {
          objects.AddRange(root.GetComponentsInChildren<T>(true));
        }
      }
    }

    return objects;
  }

  /// <summary>
  /// Fills the map from Cyrillic letters, lower and upper case, to the Latin strings that
  /// GetTranslit uses.
  /// </summary>
  private static void PrepareTranslit()
  {
    transliter = new Dictionary<string, string>
    {
      {"а", "a"},
      {"б", "b"},
      {"в", "v"},
      {"г", "g"},
      {"д", "d"},
      {"е", "e"},
      {"ё", "yo"},
      {"ж", "zh"},
      {"з", "z"},
      {"и", "i"},
      {"й", "j"},
      {"к", "k"},
      {"л", "l"},
      {"м", "m"},
      {"н", "n"},
      {"о", "o"},
      {"п", "p"},
      {"р", "r"},
      {"с", "s"},
      {"т", "t"},
      {"у", "u"},
      {"ф", "f"},
      {"х", "h"},
      {"ц", "c"},
      {"ч", "ch"},
      {"ш", "sh"},
      {"щ", "sch"},
      {"ъ", "j"},
      {"ы", "i"},
      {"ь", "j"},
      {"э", "e"},
      {"ю", "yu"},
      {"я", "ya"},
      {"А", "A"},
      {"Б", "B"},
      {"В", "V"},
      {"Г", "G"},
      {"Д", "D"},
      {"Е", "E"},
      {"Ё", "Yo"},
      {"Ж", "Zh"},
      {"З", "Z"},
      {"И", "I"},
      {"Й", "J"},
      {"К", "K"},
      {"Л", "L"},
      {"М", "M"},
      {"Н", "N"},
      {"О", "O"},
      {"П", "P"},
      {"Р", "R"},
      {"С", "S"},
      {"Т", "T"},
      {"У", "U"},
      {"Ф", "F"},
      {"Х", "H"},
      {"Ц", "C"},
      {"Ч", "Ch"},
      {"Ш", "Sh"},
      {"Щ", "Sch"},
      {"Ъ", "J"},
      {"Ы", "I"},
      {"Ь", "J"},
      {"Э", "E"},
      {"Ю", "Yu"},
      {"Я", "Ya"},
    };
  }

  /// <summary>
  /// Increments the first of two slash-separated integers, so 3/10 becomes 4/10. Text with fewer
  /// than two parts, or with non-integer parts, is returned unchanged, and any parts after the
  /// second are dropped.
  /// </summary>
  public static string GetNextCyclesDone(string cycles_done)
  {
    string[] values = cycles_done.Split('/');
    if (values.Length >= 2)
    {
      int current;
      int full;
      if (int.TryParse(values[0], out current) && int.TryParse(values[1], out full))
      {
        return string.Format("{0}/{1}", current + 1, full);
      }
    }
    return cycles_done;
  }
  
  /// <summary>
  /// Turns a topic index into a localized level string and a number. Indices 0 to 7 map to level 1
  /// numbers 2 to 9, 8 to 11 map to level 2 numbers 4 down to 1, 12 to 20 map to level 3 numbers 9
  /// down to 1, and 21 to 24 map to level 4 numbers 6 to 9. Indices above 24 give an empty string.
  /// </summary>
  public static string ThemeToString( int topic )
  {
    string tName = ""; 
    if (topic <= 7)
      tName = string.Format("{0} {1}", Session.GetString("topicLevel1"), topic + 2);
    else if (topic <= 11)
      tName = string.Format("{0} {1}", Session.GetString("topicLevel2"), (5-(topic-7)));
    else if (topic <= 20)
      tName = string.Format("{0} {1}", Session.GetString("topicLevel3"), (10-(topic-11)));
    else if (topic <= 24)
      tName = string.Format("{0} {1}", Session.GetString("topicLevel4"), (topic-20+5));
    return tName;
  }

  /// <summary>
  /// Returns the index of the last nonzero flag, or 0 when none is set, shifted by 12 for Plus and
  /// Minus. For example, flags {1,1,0} with Plus give 13.
  /// </summary>
  public static int GetMaxTopic(GameType gameType, int[] topics)
  {
    int max = 0;
    for (int i = topics.Length - 1; i >= 0; i--)
    {
      if (topics[i] != 0)
      {
        max = i;
        break;
      }
    }

    if (gameType == GameType.Plus || gameType == GameType.Minus)
    {
      max += 12;
    }

    return max;
  }

  /// <summary>
  /// Checks one column, such as 7 and -2 written as the string 7-2. A zero right digit is always
  /// allowed. Keys are searched in Keys order from the topic's position back to the first key, so
  /// examples from earlier topics also count. An unknown topic starts from the last key and so
  /// searches every key.
  /// </summary>
  private static bool CheckNumbers(int leftNumber, int rightNumber, string topic)
  {
    if (rightNumber == 0)
      return true;
    
    List<string> keys = allowedExamples.Keys.ToList();
    int topicIndex = keys.IndexOf(topic);
    if (topicIndex < 0)
      topicIndex = keys.Count - 1; 
    
    string example = leftNumber + (rightNumber > 0 ? "+" : "") + rightNumber;
    for (int i = topicIndex; i >= 0; i--)
    {
      string themeKey = keys[i];
      foreach (string exampleStr in allowedExamples[themeKey].Split())
      {
        if (exampleStr == example)
        {
          Debug.Log(themeKey + ": " + example);
          return true;
        }
      }
    }
    
    return false;
  }
  
  /// <summary>
  /// Both numbers are zero-padded to the same width, and each pair of digits must pass
  /// CheckNumbers, with the right digit carrying rightNumber's sign. Columns are checked
  /// independently, with no carry passed between them. For 27 + 15 under F5, the column 2+1 is
  /// found in S3 and 7+5 in F5, so the example passes.
  /// </summary>
  public static bool CheckExample(int leftNumber, int rightNumber, string topic)
  {
    string itemStr = leftNumber.ToString();
    string subItemStr = Mathf.Abs(rightNumber).ToString();
    int length = Mathf.Max(itemStr.Length, subItemStr.Length);
    itemStr = itemStr.PadLeft(length, '0');
    subItemStr = subItemStr.PadLeft(length, '0');
    
    bool correct = true;
    
    for (int i = 0; i < length; i++)
    {
      int currentItem = int.Parse(itemStr[i].ToString());
      int currentSubitem = int.Parse(subItemStr[i].ToString()) * (rightNumber > 0 ? 1 : -1);
      
      if (!CheckNumbers(currentItem, currentSubitem, topic))
      {
        correct = false;
        break;
      }
    }
    
    Debug.Log($"{leftNumber} {(rightNumber < 0 ? "" : "+")} {rightNumber}: {topic} = {correct}");
    
    return correct;
  }

  /// <summary>
  /// Converts a numeric topic id to its key with AccessStatus.TopicIdToNew, then checks with the
  /// string overload.
  /// </summary>
  public static bool CheckExample(int leftNumber, int rightNumber, int topic_id)
  {
    string topic = Api.Types.AccessStatus.TopicIdToNew(topic_id);
    return CheckExample(leftNumber, rightNumber, topic);
  }
}
