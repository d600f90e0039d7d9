/*
 * Component that calls the overridable UpdateView every time it is enabled; here UpdateView does
 * nothing.
 */
using UnityEngine;

namespace Utils
{
    internal class LocalizationHelper : MonoBehaviour
    {
        public string key;

        void OnEnable()
        {
            UpdateView();
        }

        public virtual void UpdateView()
        {
        }
    }
}
