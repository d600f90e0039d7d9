// Stand-in for DOTween (DG.Tweening): the shortcut extensions (DOMove, DORotateQuaternion) on engine
// components. Each makes a tween whose target is the component; it takes its start value on its first frame.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(() =>
            {
                Vector3 start = target.position;
                return f => target.position = Vector3.Lerp(start, endValue, f);
            }, duration, target);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Tweener.Make(() =>
            {
                Quaternion start = target.rotation;
                return f => target.rotation = Quaternion.Slerp(start, endValue, f);
            }, duration, target);
        }
    }
}
