using UnityEngine;

/// <summary>
/// Languages the server knows, named by the lower-case code sent as "lang". The values are those
/// of SystemLanguage, because languages are cast between the two enums.
/// </summary>
public enum ParamLanguage
{
    be = SystemLanguage.Belarusian,
    en = SystemLanguage.English,
    et = SystemLanguage.Estonian,
    it = SystemLanguage.Italian,
    pl = SystemLanguage.Polish,
    ro = SystemLanguage.Romanian,
    ru = SystemLanguage.Russian,
    uk = SystemLanguage.Ukrainian,
    zh = SystemLanguage.ChineseSimplified
}
