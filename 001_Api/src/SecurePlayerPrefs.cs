/*
 * Wraps PlayerPrefs so each value is stored DES-encrypted under the MD5 hex of its key. Ints,
 * floats and bools become strings and pass through SetString and GetString. On read, a missing
 * hashed key falls back to the plain key in PlayerPrefs. When the string is empty, the typed
 * getters use the plain PlayerPrefs value or the default.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class SecurePlayerPrefs
{
    private static char[] pass;

    static SecurePlayerPrefs()
    {
        // Built from the index alone, so the password is the same on every run and stored values
        // stay readable across sessions.
        pass = new char[20];
        for (int i = 0; i < 20; i++)
        {
            pass[i] = (char) ((i + 3) * 5);
        }
    }

    public static void SetString(string key, string value)
    {
        var des = new DESEncryption();
        
        var hashedKey = GenerateMD5(key);
        
        // Encrypt draws a new IV each time, so the stored text changes on every save even for an
        // unchanged value.
        var enc = des.Encrypt(value, new string(pass));

        PlayerPrefs.SetString(hashedKey, enc);
    }


    public static string GetString(string key)
    {
        var hashedKey = GenerateMD5(key);
        if (PlayerPrefs.HasKey(hashedKey))
        {
            var des = new DESEncryption();
            
            var encryptedValue = PlayerPrefs.GetString(hashedKey);
            // A failed decrypt yields an empty string.
            des.TryDecrypt(encryptedValue, new string(pass), out var result);
            
            return result;
        }
        else
        {
            // Without a hashed entry, the value under the plain key is returned, or an empty
            // string if there is none.
            return PlayerPrefs.GetString(key);
        }
    }


    public static void SetInt(string key, int value)
    {
        SetString(key, Convert.ToString(value));
    }


    public static int GetInt(string key, int defaultValue = 0)
    {
        var value = GetString(key);
        // An empty string means no usable encrypted value, so the plain PlayerPrefs int, or
        // defaultValue, is read instead.
        if (value.Length == 0)
            return PlayerPrefs.GetInt(key, defaultValue);
        else
            return Convert.ToInt32(value);
    }

    public static void SetFloat(string key, float value)
    {
        SetString(key, Convert.ToString(value));
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        var value = GetString(key);
        if (value.Length == 0)
            return PlayerPrefs.GetFloat(key, defaultValue);
        else
            return Convert.ToSingle(value);
    }

    public static void SetBool(string key, bool value)
    {
        SetString(key, value ? "true" : "false");
    }


    public static bool GetBool(string key, bool defaultValue = false)
    {
        var value = GetString(key);
        // Any stored text other than "true" reads as false.
        if (value.Length == 0)
            return defaultValue;
        else
            return value.Equals("true");
    }

    public static string GetString(string key, string defaultValue)
    {
        // Only the hashed key is checked, so a value kept under the plain key gives defaultValue
        // here.
        if (HasKey(key))
            return GetString(key);
        else
            return defaultValue;
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(GenerateMD5(key));
    }

    private static string GenerateMD5(string text)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

        byte[] bytes = Encoding.UTF8.GetBytes(text);

        byte[] hash = md5.ComputeHash(bytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            // Two uppercase hex digits per byte turn the 16-byte hash into a 32-character key.
            sb.Append(hash[i].ToString("X2"));
        }
        md5.Dispose();
        return sb.ToString();
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public static char[] GetPass()
    {
        return pass;
    }
}
