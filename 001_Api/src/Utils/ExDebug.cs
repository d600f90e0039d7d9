/*
 * Writes messages to the Unity console, prefixed with the current local time.
 */
using UnityEngine;

namespace Utils
{
    public static class ExDebug
    {
        public static void Log(string message)
        {
            Debug.Log($"[{System.DateTime.Now:T}] {message}");
        }
    }
}
