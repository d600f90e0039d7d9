/*
 * A UI component whose LoadAR method only forwards to the session's LoadAR.
 */
using AR;
using UnityEngine;

namespace Assets.Scripts.UI
{
    class UIARPanel : MonoBehaviour
    {
        public void LoadAR()
        {
            Session.I.LoadAR();
        }
    }
}
