/*
 * String helpers: Base64 of a string's UTF-8 bytes, and wrapping text in a rich-text color tag.
 */
using System;
using UnityEngine;

namespace Utils
{
    internal static class StringEx
    {
        public static string ToBase64String(this string value)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
        }
        public static string AddColor(this string message, Color color)
        {
            return "<color=" + HexConverter(color) + ">" + message + "</color>";
        }

        /// <summary>
        /// Color converts to Color32, so each channel becomes two hex digits and alpha is dropped,
        /// e.g. red gives "#FF0000".
        /// </summary>
        static string HexConverter(Color32 color)
        {
            return $"#{color.r:X2}{color.g:X2}{color.b:X2}";
        }
    }
}
