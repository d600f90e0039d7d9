using System;
using System.Collections;
using UnityEngine;

namespace AR.Utils
{
    public static class MonoBehaviorEx
    {
        /// <summary>
        /// Calls the action after the given seconds, on a coroutine of the host; it is dropped
        /// when the host stops its coroutines or is destroyed first.
        /// </summary>
        public static void Invoke(this MonoBehaviour host, Action action, float delaySeconds)
        {
            host.StartCoroutine(InvokeCrt(action, delaySeconds));
        }

        private static IEnumerator InvokeCrt(Action action, float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);
            action?.Invoke();
        }
    }
}
