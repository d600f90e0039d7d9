/*
 * Converts a Unity SystemLanguage to a lowercase name through the ParamLanguage enum, mapping
 * Traditional Chinese to Simplified first.
 */
using UnityEngine;

namespace Utils
{
    internal static class ParamLangEx
    {
        public static string ToLangString(this SystemLanguage lang)
        {
            if (lang == SystemLanguage.ChineseTraditional)
                lang = SystemLanguage.ChineseSimplified;
            return ((ParamLanguage) lang).ToString().ToLower();
        }
    }
}
