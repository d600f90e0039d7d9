// Stand-in for DOTween (DG.Tweening): tweens, sequences and their settings.
// Tweens run on the engine's frames (Engine.Frame), with Time.deltaTime. A new tween starts on the next frame,
// takes its start value then, moves to its end value over its duration (a duration of 0 ends on that first
// frame) and then runs OnComplete. A tween whose target (a UnityEngine.Object) has been destroyed is killed
// without callbacks, as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        InSine,
        OutQuad
    }

    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();
        static bool hooked;
        static int lastFrame;

        static void Hook()
        {
            if (hooked)
                return;
            hooked = true;
            Engine.Frame += dt => Update(Time.deltaTime);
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
            {
                foreach (Tween t in active)
                    t.active = false;
                active.Clear();
            }
            lastFrame = Time.frameCount;
        }

        internal static void Remove(Tween t)
        {
            active.Remove(t);
        }

        static void Update(float deltaTime)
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
                    t.Advance(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        public static void CompleteAll(bool withCallbacks = false)
        {
            foreach (Tween t in active.ToArray())
            {
                if (t.active && !t.isSequenced)
                    t.DoComplete(withCallbacks);
            }
        }
    }

    public abstract class Tween
    {
        internal object target;
        internal TweenCallback onComplete;
        internal float duration;
        internal Ease easeType = Ease.OutQuad;
        internal bool isSequenced;
        internal bool active = true;
        internal bool started;
        internal bool completed;
        // Time since the tween began.
        internal float position;
        internal bool muteCallbacks;

        // Captures the start values (tweeners).
        internal virtual void Startup()
        {
        }

        // Puts the target where it is at time t (0..duration).
        internal abstract void ApplyTime(float t);

        internal void Advance(float dt)
        {
            if (!active)
                return;
            if (target is UnityEngine.Object o && !o)
            {
                active = false;
                DOTween.Remove(this);
                return;
            }
            GotoTime(position + dt);
            if (completed && !isSequenced)
                DoKill();
        }

        // Moves to time t and runs OnComplete when it passes the end.
        internal void GotoTime(float t)
        {
            position = Math.Max(0f, t);
            if (!started)
            {
                started = true;
                Startup();
            }
            bool done = position >= duration;
            ApplyTime(done ? duration : position);
            if (done && !completed)
            {
                completed = true;
                if (onComplete != null && !muteCallbacks)
                {
                    try
                    {
                        onComplete();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        // The eased fraction (0..1) at time t.
        internal float EasedFraction(float t)
        {
            if (duration <= 0f)
                return 1f;
            float f = Math.Min(Math.Max(t / duration, 0f), 1f);
            return easeType == Ease.InSine ? 1f - (float)Math.Cos(f * Math.PI / 2) : -f * (f - 2f);
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || completed)
                return;
            muteCallbacks = !withCallbacks;
            GotoTime(duration);
            muteCallbacks = false;
            if (!isSequenced)
                DoKill();
        }

        void DoKill()
        {
            active = false;
            DOTween.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        Func<Action<float>> setup;
        Action<float> apply;

        // A tween driven by a function of the eased fraction, made from the target when it starts.
        internal static Tweener Make(Func<Action<float>> setupFraction, float duration, object target)
        {
            var tweener = new Tweener { duration = Math.Max(0f, duration), target = target, setup = setupFraction };
            DOTween.Add(tweener);
            return tweener;
        }

        internal override void Startup()
        {
            apply = setup();
        }

        internal override void ApplyTime(float t)
        {
            apply(EasedFraction(t));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public Tween tween;
        }

        readonly List<Item> items = new List<Item>();

        internal void AddTween(float at, Tween t)
        {
            if (t == null || !t.active || t.isSequenced || started)
                return;
            t.isSequenced = true;
            DOTween.Remove(t);
            items.Add(new Item { start = at, tween = t });
            duration = Math.Max(duration, at + t.duration);
        }

        internal override void ApplyTime(float t)
        {
            float local = duration <= 0f ? 0f : EasedFraction(t) * duration;
            foreach (Item item in items)
            {
                Tween child = item.tween;
                if (!child.active || (child.target is UnityEngine.Object o && !o))
                    continue;
                float childTime = local - item.start;
                if (childTime < 0f && !child.started)
                    continue;
                child.muteCallbacks = muteCallbacks;
                child.GotoTime(Math.Min(Math.Max(childTime, 0f), child.duration));
                child.muteCallbacks = false;
            }
        }
    }

    // The fluent settings, as DOTween's extension methods.
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
                t.easeType = ease;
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
                s.AddTween(s.duration, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active)
                s.AddTween(Math.Max(0f, atPosition), t);
            return s;
        }
    }

    // Control, as DOTween's extension methods: a tween plays from its creation.
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }
}
