// Stand-in for DOTween (DG.Tweening): the shortcut extensions (DOMove, DOScale, DOFade...) on engine and UI
// components. Each makes a tween whose target is the component; it takes its start value on its first frame.
using System;
using UnityEngine;
using UnityEngine.UI;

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

        static Tweener V2(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, object target, bool snapping = false)
        {
            DOSetter<Vector2> set = snapping ? v => setter(new Vector2(Mathf.Round(v.x), Mathf.Round(v.y))) : setter;
            Tweener t = DOTween.To(getter, set, endValue, duration);
            t.target = target;
            return t;
        }

        static Tweener F(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, object target, bool snapping = false)
        {
            DOSetter<float> set = snapping ? v => setter(Mathf.Round(v)) : setter;
            Tweener t = DOTween.To(getter, set, endValue, duration);
            t.target = target;
            return t;
        }

        static Tweener C(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, object target)
        {
            Tweener t = DOTween.To(getter, setter, endValue, duration);
            t.target = target;
            return t;
        }

        static Tweener Alpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration, object target)
        {
            Tweener t = DOTween.ToAlpha(getter, setter, endValue, duration);
            t.target = target;
            return t;
        }

        // --- Transform ---

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(() => target.position, v => target.position = v, endValue, duration, target, snapping);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration, target, snapping);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration, target, snapping);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.position.z, z => target.position = new Vector3(target.position.x, target.position.y, z), endValue, duration, target, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(() => target.localPosition, v => target.localPosition = v, endValue, duration, target, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration, target, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, target, snapping);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(() => target.localScale, v => target.localScale = v, endValue, duration, target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return F(() => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration, target);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return F(() => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration, target);
        }

        // Euler angles, each axis the short way round unless the mode says otherwise.
        static Tweener Rotate(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode, object target)
        {
            return Tweener.Make(() =>
            {
                Quaternion startRotation = getter();
                Vector3 start = startRotation.eulerAngles;
                Vector3 end = endValue;
                if (mode == RotateMode.Fast)
                    end = new Vector3(Closest(start.x, end.x), Closest(start.y, end.y), Closest(start.z, end.z));
                else if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
                    end = start + endValue;
                return f => setter(Quaternion.Euler(Vector3.LerpUnclamped(start, end, f)));
            }, duration, target);
        }

        static float Closest(float from, float to)
        {
            float d = ((to - from) % 360f + 540f) % 360f - 180f;
            return from + d;
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(() => target.rotation, q => target.rotation = q, endValue, duration, mode, target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(() => target.localRotation, q => target.localRotation = q, endValue, duration, mode, target);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Tweener.Make(() =>
            {
                Quaternion start = target.rotation;
                return f => target.rotation = Quaternion.SlerpUnclamped(start, endValue, f);
            }, duration, target);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Tweener.Make(() =>
            {
                Quaternion start = target.localRotation;
                return f => target.localRotation = Quaternion.SlerpUnclamped(start, endValue, f);
            }, duration, target);
        }

        // A shake that dies away and ends where it began.
        static float Punch(float f, int vibrato, float elasticity)
        {
            if (f >= 1f)
                return 0f;
            return (float)Math.Sin(f * Math.PI * Math.Max(1, vibrato)) * (1f - f);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Tweener.Make(() =>
            {
                Vector3 start = target.localScale;
                return f => target.localScale = start + punch * Punch(f, vibrato, elasticity);
            }, duration, target).SetEase(Ease.Linear);
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Tweener.Make(() =>
            {
                Vector3 start = target.localPosition;
                return f => target.localPosition = start + punch * Punch(f, vibrato, elasticity);
            }, duration, target).SetEase(Ease.Linear);
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Tweener.Make(() =>
            {
                Quaternion start = target.localRotation;
                return f => target.localRotation = start * Quaternion.Euler(punch * Punch(f, vibrato, elasticity));
            }, duration, target).SetEase(Ease.Linear);
        }

        // --- RectTransform ---

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return V2(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, target, snapping);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, target, snapping);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, target, snapping);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return V2(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, target, snapping);
        }

        // --- UI ---

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return F(() => target.alpha, a => target.alpha = a, endValue, duration, target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return C(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Alpha(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return F(() => target.fillAmount, a => target.fillAmount = a, Mathf.Clamp01(endValue), duration, target);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return F(() => target.value, v => target.value = v, endValue, duration, target, snapping);
        }

        // Writes the new text in a character at a time.
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            endValue = endValue ?? "";
            return Tweener.Make(() =>
            {
                string start = target.text;
                return f =>
                {
                    int n = (int)Math.Round(endValue.Length * Math.Min(Math.Max(f, 0f), 1f));
                    target.text = f >= 1f ? endValue : endValue.Substring(0, n) + (n < start.Length ? start.Substring(n) : "");
                };
            }, duration, target).SetEase(Ease.Linear);
        }

        // --- other components ---

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return C(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Alpha(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return F(() => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration, target);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return C(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Alpha(() => target.color, c => target.color = c, endValue, duration, target);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return F(() => target.volume, v => target.volume = v, Mathf.Clamp01(endValue), duration, target);
        }

        public static Tweener DOPitch(this AudioSource target, float endValue, float duration)
        {
            return F(() => target.pitch, v => target.pitch = v, endValue, duration, target);
        }

        // Kills the tweens of this target (components and the like).
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return DOTween.Complete(target, withCallbacks);
        }

        public static int DOPause(this Component target)
        {
            return DOTween.Pause(target);
        }

        public static int DOPlay(this Component target)
        {
            return DOTween.Play(target);
        }
    }
}
