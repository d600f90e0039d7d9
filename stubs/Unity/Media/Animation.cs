// Stand-in for the Unity engine: animation clips, the Animator and the legacy Animation component.
// Nothing moves: a state or clip runs for its length, counted in game time from the engine's frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        float clipLength;

        public float length
        {
            get { return clipLength; }
        }

        internal void SetLength(float seconds)
        {
            clipLength = seconds;
        }

        public float frameRate { get; set; } = 60f;

        public bool legacy { get; set; }

        public WrapMode wrapMode { get; set; }

        public bool isLooping
        {
            get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; }
        }

        public bool empty
        {
            get { return clipLength <= 0f; }
        }

        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] clips = new AnimationClip[0];

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])clips.Clone(); }
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return baseController; }
            set
            {
                baseController = value;
                clips = value == null ? new AnimationClip[0] : value.animationClips;
            }
        }

        RuntimeAnimatorController baseController;

        public AnimationClip this[string name]
        {
            get { return overrides.TryGetValue(name, out AnimationClip c) ? c : null; }
            set
            {
                overrides[name] = value;
                for (int i = 0; i < clips.Length; i++)
                {
                    if (clips[i] != null && clips[i].name == name && value != null)
                        clips[i] = value;
                }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;
        internal float stateLength;
        internal float time;
        internal bool looping;

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == nameHash || (name != null && name.EndsWith("." + stateName) && stateName != null);
        }

        internal string stateName;

        public int fullPathHash
        {
            get { return Animator.StringToHash("Base Layer." + stateName); }
        }

        public int shortNameHash
        {
            get { return nameHash; }
        }

        public float normalizedTime
        {
            get { return stateLength > 0f ? time / stateLength : 0f; }
        }

        public float length
        {
            get { return stateLength; }
        }

        public float speed
        {
            get { return 1f; }
        }

        public float speedMultiplier
        {
            get { return 1f; }
        }

        public bool loop
        {
            get { return looping; }
        }

        public bool IsTag(string tag)
        {
            return false;
        }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    // Keeps the parameters the game sets and the state it plays; a played state lasts the length of the
    // controller's clip of that name (1 s when there is none).
    public class Animator : Behaviour
    {
        // Lists, not dictionaries, so that Instantiate copies them.
        readonly List<KeyValuePair<int, float>> floats = new List<KeyValuePair<int, float>>();
        readonly List<KeyValuePair<int, int>> ints = new List<KeyValuePair<int, int>>();
        readonly List<KeyValuePair<int, bool>> bools = new List<KeyValuePair<int, bool>>();
        readonly List<int> triggers = new List<int>();
        string stateName = "Idle";
        double speedChangedAt;
        double timeBeforeSpeedChange;

        public Animator()
        {
            speedChangedAt = MediaClock.Scaled;
        }

        double Clock
        {
            get { return updateMode == AnimatorUpdateMode.UnscaledTime ? MediaClock.Now : MediaClock.Scaled; }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public Avatar avatar { get; set; }

        public bool applyRootMotion { get; set; }

        public AnimatorCullingMode cullingMode { get; set; }

        public AnimatorUpdateMode updateMode { get; set; }

        float speedValue = 1f;

        public float speed
        {
            get { return speedValue; }
            set
            {
                timeBeforeSpeedChange = StateTime();
                speedChangedAt = Clock;
                speedValue = value;
            }
        }

        public bool isInitialized
        {
            get { return runtimeAnimatorController != null; }
        }

        public int layerCount
        {
            get { return 1; }
        }

        static void Put<T>(List<KeyValuePair<int, T>> list, int id, T value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Key == id)
                {
                    list[i] = new KeyValuePair<int, T>(id, value);
                    return;
                }
            }
            list.Add(new KeyValuePair<int, T>(id, value));
        }

        static T Take<T>(List<KeyValuePair<int, T>> list, int id)
        {
            foreach (var pair in list)
            {
                if (pair.Key == id)
                    return pair.Value;
            }
            return default(T);
        }

        public static int StringToHash(string name)
        {
            if (name == null)
                return 0;
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name)
                    h = (h ^ c) * 16777619;
                return h;
            }
        }

        double StateTime()
        {
            return timeBeforeSpeedChange + (Clock - speedChangedAt) * speedValue;
        }

        float StateLength(string state)
        {
            if (runtimeAnimatorController != null)
            {
                foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                {
                    if (c != null && c.name == state)
                        return c.length;
                }
            }
            return 1f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo
            {
                nameHash = StringToHash(stateName),
                stateName = stateName,
                stateLength = StateLength(stateName),
                time = (float)StateTime()
            };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, 0f);
        }

        public void Play(string stateName, int layer)
        {
            Play(stateName, layer, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (string.IsNullOrEmpty(stateName))
                return;
            int dot = stateName.LastIndexOf('.');
            this.stateName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            speedChangedAt = Clock;
            timeBeforeSpeedChange = float.IsInfinity(normalizedTime) || normalizedTime < 0f ? 0f : normalizedTime * StateLength(this.stateName);
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f)
        {
            Play(stateName, layer, 0f);
            timeBeforeSpeedChange = fixedTime;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            Play(stateName);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer)
        {
            Play(stateName, layer);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
        {
            Play(stateName);
        }

        public void SetTrigger(string name)
        {
            if (!triggers.Contains(StringToHash(name)))
                triggers.Add(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            if (!triggers.Contains(id))
                triggers.Add(id);
        }

        public void ResetTrigger(string name)
        {
            triggers.Remove(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            triggers.Remove(id);
        }

        public void SetBool(string name, bool value)
        {
            Put(bools, StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            Put(bools, id, value);
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            return Take(bools, id) || triggers.Contains(id);
        }

        public void SetInteger(string name, int value)
        {
            Put(ints, StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            Put(ints, id, value);
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            return Take(ints, id);
        }

        public void SetFloat(string name, float value)
        {
            Put(floats, StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            Put(floats, id, value);
        }

        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            SetFloat(name, value);
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            return Take(floats, id);
        }

        public void Rebind()
        {
            floats.Clear();
            ints.Clear();
            bools.Clear();
            triggers.Clear();
            stateName = "Idle";
            speedChangedAt = Clock;
            timeBeforeSpeedChange = 0;
        }
    }

    public class Avatar : Object
    {
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public sealed class AnimationState
    {
        static double Clock
        {
            get { return MediaClock.Scaled; }
        }

        internal double startedAt;
        internal bool playing;

        public AnimationClip clip { get; internal set; }

        public string name { get; set; }

        public float speed { get; set; } = 1f;

        public float weight { get; set; } = 1f;

        public bool enabled { get; set; }

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public float time
        {
            get { return playing ? (float)((Clock - startedAt) * speed) : 0f; }
            set { startedAt = Clock - value / (speed == 0f ? 1f : speed); }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    // The legacy Animation component: clips by name; a played clip runs for its length.
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public Animation()
        {
            MediaClock.Hook();
        }

        static double Clock
        {
            get { return MediaClock.Scaled; }
        }

        public AnimationClip clip { get; set; }

        public bool playAutomatically { get; set; } = true;

        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        AnimationState Find(string name)
        {
            foreach (AnimationState s in states)
            {
                if (s.name == name)
                    return s;
            }
            return null;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in states)
                {
                    if (Running(s))
                        return true;
                }
                return false;
            }
        }

        bool Running(AnimationState s)
        {
            if (!s.playing || !isActiveAndEnabled)
                return false;
            WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : (wrapMode != WrapMode.Default ? wrapMode : (s.clip != null ? s.clip.wrapMode : WrapMode.Default));
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
                return true;
            return s.time < s.length;
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = Find(name);
            return s != null && Running(s);
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
                return;
            AnimationState s = Find(newName);
            if (s == null)
            {
                s = new AnimationState { name = newName };
                states.Add(s);
            }
            s.clip = clip;
        }

        public void RemoveClip(string clipName)
        {
            AnimationState s = Find(clipName);
            if (s != null)
                states.Remove(s);
        }

        public void RemoveClip(AnimationClip clip)
        {
            states.RemoveAll(s => s.clip == clip);
        }

        public AnimationClip GetClip(string name)
        {
            return Find(name)?.clip;
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public bool Play()
        {
            if (clip == null)
                return false;
            if (Find(clip.name) == null)
                AddClip(clip, clip.name);
            return Play(clip.name);
        }

        public bool Play(PlayMode mode)
        {
            return Play();
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Find(animation);
            if (s == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState other in states)
                other.playing = false;
            s.playing = true;
            s.enabled = true;
            s.startedAt = Clock;
            return true;
        }

        public void CrossFade(string animation)
        {
            Play(animation);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        public AnimationState PlayQueued(string animation)
        {
            Play(animation);
            return Find(animation);
        }

        public void Stop()
        {
            foreach (AnimationState s in states)
                s.playing = false;
        }

        public void Stop(string name)
        {
            AnimationState s = Find(name);
            if (s != null)
                s.playing = false;
        }

        public void Rewind()
        {
            foreach (AnimationState s in states)
                s.startedAt = Clock;
        }

        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return states.GetEnumerator();
        }
    }
}
