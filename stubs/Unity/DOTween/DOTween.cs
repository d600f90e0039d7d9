// Stand-in for DOTween (DG.Tweening): tweens, sequences and their settings.
// Tweens run on the engine's frames (Engine.Frame), with Time.deltaTime, or Time.unscaledDeltaTime after
// SetUpdate(true). A new tween starts on the next frame, takes its start value then, moves to its end value
// over its duration (a duration of 0 ends on that first frame) and then runs OnComplete. A tween whose target
// (a UnityEngine.Object) has been destroyed is killed without callbacks, as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        Flash,
        InFlash,
        OutFlash,
        InOutFlash,
        INTERNAL_Zero,
        INTERNAL_Custom
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum TweenType
    {
        Tweener,
        Sequence,
        Callback
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool useSafeMode = true;
        public static float timeScale = 1f;

        static readonly List<Tween> active = new List<Tween>();
        static bool hooked;
        static int lastFrame;

        static void Hook()
        {
            if (hooked)
                return;
            hooked = true;
            Engine.Frame += dt => Update(Time.deltaTime, Time.unscaledDeltaTime);
        }

        internal static void Add(Tween t)
        {
            Hook();
            NoticeReset();
            active.Add(t);
        }

        // Engine.Reset (frames counted from 0 again) ends the tweens made before it, as a new start of the
        // game would.
        static void NoticeReset()
        {
            if (Time.frameCount < lastFrame)
                Clear();
            lastFrame = Time.frameCount;
        }

        internal static void Remove(Tween t)
        {
            active.Remove(t);
        }

        static void Update(float deltaTime, float unscaledDeltaTime)
        {
            NoticeReset();
            foreach (Tween t in active.ToArray())
            {
                if (!t.active || t.isSequenced)
                {
                    active.Remove(t);
                    continue;
                }
                try
                {
                    t.Advance((t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * timeScale);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static List<Tween> Matching(object targetOrId)
        {
            var list = new List<Tween>();
            foreach (Tween t in active)
            {
                if (t.active && !t.isSequenced && (targetOrId == null || Equals(t.target, targetOrId) || Equals(t.id, targetOrId) || (t.stringId != null && Equals(t.stringId, targetOrId))))
                    list.Add(t);
            }
            return list;
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Tweener.Make(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b, (a, b) => a - b, null);
        }

        public static int CompleteAll(bool withCallbacks = false)
        {
            int n = 0;
            foreach (Tween t in Matching(null))
            {
                if (t.DoComplete(withCallbacks))
                    n++;
            }
            return n;
        }

        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in active.ToArray())
                t.active = false;
            active.Clear();
        }
    }

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        public object id;
        public string stringId;
        public object target;
        public float timeScale = 1f;

        public TweenCallback onPlay;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        public TweenCallback onStart;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = DOTween.defaultLoopType;
        internal Ease easeType = DOTween.defaultEaseType;
        internal EaseFunction customEase;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal float easePeriod = DOTween.defaultEasePeriod;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool isIndependentUpdate;
        internal bool isRelative;
        internal bool isSequenced;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool started;
        internal bool completed;
        internal bool playedOnce;
        internal int completedLoops;
        // Time since the tween began, its delay included.
        internal float position;
        internal bool muteCallbacks;

        public TweenType tweenType { get; internal set; }

        // Whole length: delay plus every loop (one loop when looping for ever).
        internal float FullDuration
        {
            get { return delay + duration * Math.Max(1, loops); }
        }

        // Captures the start values (tweeners) or lays out the children (sequences).
        internal abstract void Startup();

        // Puts the target where it is at time t of one loop (0..duration).
        internal abstract void ApplyLoopTime(float t, int loopIndex, bool forward);

        internal virtual void ResetForLoop()
        {
        }

        internal void Advance(float dt)
        {
            if (!active || !isPlaying)
                return;
            if (DOTween.useSafeMode && target is UnityEngine.Object o && !o)
            {
                active = false;
                DOTween.Remove(this);
                return;
            }
            if (!playedOnce)
            {
                playedOnce = true;
                Fire(onPlay);
            }
            GotoTime(position + dt * timeScale);
            if (completed && autoKill && !isSequenced)
                DoKill(false);
        }

        // Moves to time t (delay included) and runs the callbacks it passes.
        internal void GotoTime(float t)
        {
            bool infinite = loops < 0;
            float loopsTotal = infinite ? float.PositiveInfinity : duration * loops;
            position = Math.Max(0f, t);
            float inner = position - delay;
            if (inner < 0f)
            {
                if (started)
                    ApplyLoopTime(0f, 0, true);
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
                Fire(onStart);
            }
            bool done = !infinite && inner >= loopsTotal;
            int loopIndex;
            float loopTime;
            if (duration <= 0f)
            {
                loopIndex = infinite ? 0 : Math.Max(0, loops - 1);
                loopTime = duration;
                done = !infinite;
            }
            else if (done)
            {
                loopIndex = loops - 1;
                loopTime = duration;
            }
            else
            {
                loopIndex = (int)(inner / duration);
                loopTime = inner - loopIndex * duration;
            }
            int loopsDone = done ? Math.Max(1, loops) : loopIndex;
            if (loopsDone < completedLoops)
                completedLoops = loopsDone;
            while (completedLoops < loopsDone)
            {
                int finishing = completedLoops++;
                if (done && finishing == loopsDone - 1)
                    break;
                // Ends the loop just finished before the next one starts.
                ApplyLoopTime(duration, finishing, LoopForward(finishing));
                Fire(onStepComplete);
                ResetForLoop();
            }
            bool forward = LoopForward(loopIndex);
            ApplyLoopTime(loopTime, loopIndex, forward);
            Fire(onUpdate);
            if (done && !completed)
            {
                completed = true;
                isPlaying = false;
                Fire(onStepComplete);
                Fire(onComplete);
            }
        }

        bool LoopForward(int loopIndex)
        {
            return loopType != LoopType.Yoyo || loopIndex % 2 == 0;
        }

        internal float EasedFraction(float t)
        {
            if (duration <= 0f)
                return 1f;
            return Easing.Evaluate(easeType, customEase, t, duration, easeOvershootOrAmplitude, easePeriod);
        }

        internal void Fire(TweenCallback callback)
        {
            if (callback == null || muteCallbacks)
                return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal bool DoComplete(bool withCallbacks)
        {
            if (!active || completed || loops < 0)
                return false;
            bool wasMuted = muteCallbacks;
            muteCallbacks = !withCallbacks;
            GotoTime(FullDuration);
            muteCallbacks = wasMuted;
            if (autoKill && !isSequenced)
                DoKill(false);
            return true;
        }

        internal void DoKill(bool complete)
        {
            if (!active)
                return;
            if (complete)
                DoComplete(true);
            if (!active)
                return;
            active = false;
            isPlaying = false;
            DOTween.Remove(this);
            Fire(onKill);
        }

        internal void DoPlay()
        {
            if (!active)
                return;
            isPlaying = !completed;
        }
    }

    public class Tweener : Tween
    {
        Func<Action<float, int>> setup;
        Action<float, int> apply;
        Action makeFrom;

        internal Tweener()
        {
            tweenType = TweenType.Tweener;
        }

        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> sub, object target)
        {
            var tweener = new Tweener { duration = Math.Max(0f, duration), target = target };
            bool fromSet = false;
            T start = default(T);
            T end = endValue;
            tweener.setup = () =>
            {
                if (!fromSet)
                {
                    start = getter();
                    if (tweener.isRelative)
                        end = add(start, endValue);
                }
                T change = sub(end, start);
                return (eased, loopIndex) =>
                {
                    T from = start;
                    if (tweener.loopType == LoopType.Incremental)
                    {
                        for (int i = 0; i < loopIndex; i++)
                            from = add(from, change);
                    }
                    setter(lerp(from, add(from, change), eased));
                };
            };
            tweener.makeFrom = () =>
            {
                T current = getter();
                start = tweener.isRelative ? add(current, endValue) : endValue;
                end = current;
                fromSet = true;
                setter(start);
            };
            DOTween.Add(tweener);
            return tweener;
        }

        // A tween driven by a function of the eased fraction (punches, text), made from the target when it starts.
        internal static Tweener Make(Func<Action<float>> setupFraction, float duration, object target)
        {
            var tweener = new Tweener { duration = Math.Max(0f, duration), target = target };
            tweener.setup = () =>
            {
                Action<float> f = setupFraction();
                return (eased, loopIndex) => f(eased);
            };
            DOTween.Add(tweener);
            return tweener;
        }

        internal override void Startup()
        {
            apply = setup();
        }

        internal override void ApplyLoopTime(float t, int loopIndex, bool forward)
        {
            float eased = EasedFraction(forward ? t : duration - t);
            apply(eased, loopIndex);
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float lastAppendStart;
        float lastTime = -1f;

        internal Sequence()
        {
            tweenType = TweenType.Sequence;
            easeType = Ease.Linear;
        }

        internal void AddTween(float at, Tween t)
        {
            if (t == null || !t.active || t.isSequenced || started)
                return;
            t.isSequenced = true;
            t.isPlaying = true;
            if (t.loops < 0)
                t.loops = 1;
            DOTween.Remove(t);
            items.Add(new Item { start = at, tween = t });
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal void DoAppend(Tween t)
        {
            lastAppendStart = duration;
            AddTween(duration, t);
        }

        internal override void Startup()
        {
            items.Sort((a, b) => a.start.CompareTo(b.start));
        }

        internal override void ResetForLoop()
        {
            lastTime = -1f;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item item = items[i];
                item.fired = false;
                if (item.tween != null)
                {
                    item.tween.completed = false;
                    item.tween.completedLoops = 0;
                    item.tween.ResetForLoop();
                    if (item.tween.started && loopType == LoopType.Restart)
                        item.tween.ApplyLoopTime(0f, 0, true);
                }
            }
        }

        internal override void ApplyLoopTime(float t, int loopIndex, bool forward)
        {
            float local = duration <= 0f ? 0f : EasedFraction(forward ? t : duration - t) * duration;
            foreach (Item item in items)
            {
                if (item.callback != null)
                {
                    if (!item.fired && local >= item.start && (forward || lastTime < 0f))
                    {
                        item.fired = true;
                        Fire(item.callback);
                    }
                    continue;
                }
                Tween child = item.tween;
                if (!child.active || (DOTween.useSafeMode && child.target is UnityEngine.Object o && !o))
                    continue;
                float childTime = local - item.start;
                if (childTime < 0f && !child.started)
                    continue;
                child.muteCallbacks = muteCallbacks;
                child.GotoTime(Math.Min(Math.Max(childTime, 0f), child.FullDuration));
                child.muteCallbacks = false;
            }
            lastTime = local;
        }
    }

    // The fluent settings, as DOTween's extension methods.
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease == Ease.Unset ? DOTween.defaultEaseType : ease;
                t.customEase = null;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
                t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active)
                s.DoAppend(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active)
                s.AddTween(Math.Max(0f, atPosition), t);
            return s;
        }
    }

    // Control and queries, as DOTween's extension methods.
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t?.DoPlay();
            return t;
        }
    }

    // The easing equations (time 0..duration to a fraction that starts at 0 and ends at 1).
    internal static class Easing
    {
        const float PiOver2 = (float)(Math.PI / 2);
        const float TwoPi = (float)(Math.PI * 2);

        public static float Evaluate(Ease ease, EaseFunction custom, float time, float duration, float overshoot, float period)
        {
            if (duration <= 0f)
                return 1f;
            float t = Math.Min(Math.Max(time / duration, 0f), 1f);
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PiOver2);
                case Ease.OutSine: return (float)Math.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(-2f * t + 2f, 4) / 2f;
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f - Pow(-2f * t + 2f, 5) / 2f;
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f)
                        return t;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
                        : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
                case Ease.InBack: return (overshoot + 1f) * t * t * t - overshoot * t * t;
                case Ease.OutBack: return 1f + (overshoot + 1f) * Pow(t - 1f, 3) + overshoot * Pow(t - 1f, 2);
                case Ease.InOutBack:
                {
                    float c2 = overshoot * 1.525f;
                    return t < 0.5f
                        ? Pow(2f * t, 2) * ((c2 + 1f) * 2f * t - c2) / 2f
                        : (Pow(2f * t - 2f, 2) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
                }
                case Ease.InElastic: return 1f - OutElastic(1f - t, period);
                case Ease.OutElastic: return OutElastic(t, period);
                case Ease.InOutElastic:
                    return t < 0.5f ? (1f - OutElastic(1f - 2f * t, period)) / 2f : (1f + OutElastic(2f * t - 1f, period)) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                case Ease.INTERNAL_Zero: return 1f;
                case Ease.INTERNAL_Custom: return custom != null ? custom(time, duration, overshoot, period) : t;
                case Ease.Unset: return Evaluate(DOTween.defaultEaseType == Ease.Unset ? Ease.OutQuad : DOTween.defaultEaseType, custom, time, duration, overshoot, period);
                default: return t;
            }
        }

        static float Pow(float x, int n)
        {
            return (float)Math.Pow(x, n);
        }

        static float OutElastic(float t, float period)
        {
            if (t <= 0f || t >= 1f)
                return t;
            float p = period > 0f ? period : 0.3f;
            return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4f) * TwoPi / p)) + 1f;
        }

        static float OutBounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;
            if (t < 1f / d1)
                return n1 * t * t;
            if (t < 2f / d1)
            {
                t -= 1.5f / d1;
                return n1 * t * t + 0.75f;
            }
            if (t < 2.5f / d1)
            {
                t -= 2.25f / d1;
                return n1 * t * t + 0.9375f;
            }
            t -= 2.625f / d1;
            return n1 * t * t + 0.984375f;
        }
    }
}
