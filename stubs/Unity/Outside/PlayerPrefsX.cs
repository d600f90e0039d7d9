// Stand-in for PlayerPrefsX (the community "ArrayPrefs2" script): arrays kept in PlayerPrefs, here as JSON text
// under the key. A missing key reads as an empty array.
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerPrefsX
{
    public static bool SetFloatArray(string key, float[] floatArray)
    {
        PlayerPrefs.SetString(key, JsonConvert.SerializeObject(floatArray));
        return true;
    }

    public static float[] GetFloatArray(string key)
    {
        return Get<float>(key);
    }

    public static bool SetStringArray(string key, string[] stringArray)
    {
        PlayerPrefs.SetString(key, JsonConvert.SerializeObject(stringArray));
        return true;
    }

    public static string[] GetStringArray(string key)
    {
        return Get<string>(key);
    }

    private static T[] Get<T>(string key)
    {
        return PlayerPrefs.HasKey(key) ? JsonConvert.DeserializeObject<T[]>(PlayerPrefs.GetString(key)) : new T[0];
    }
}
