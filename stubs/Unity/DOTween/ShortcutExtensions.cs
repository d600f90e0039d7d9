// Stand-in for DOTween (DG.Tweening): the shortcut extensions (DOMove, DORotateQuaternion) on engine
// components. Each makes a tween whose target is the component; it takes its start value on its first frame.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener V3(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target, bool snapping = false)
        {
            DOSetter<Vector3> set = snapping ? v => setter(new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z))) : setter;
            Tweener t = DOTween.To(getter, set, endValue, duration);
            t.target = target;
            return t;
        }

        // --- Transform ---

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(() => target.position, v => target.position = v, endValue, duration, target, snapping);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Tweener.Make(() =>
            {
                Quaternion start = target.rotation;
                return f => target.rotation = Quaternion.SlerpUnclamped(start, endValue, f);
            }, duration, target);
        }
    }
}
