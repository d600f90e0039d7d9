// Stand-in for the Unity engine: animation clips and the Animator.
// Nothing moves: the Animator keeps the name of the state it plays.

namespace UnityEngine
{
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
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == nameHash || (name != null && name.EndsWith("." + stateName) && stateName != null);
        }

        internal string stateName;
    }

    // Keeps the state it plays.
    public class Animator : Behaviour
    {
        string stateName = "Idle";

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

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo
            {
                nameHash = StringToHash(stateName),
                stateName = stateName
            };
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (string.IsNullOrEmpty(stateName))
                return;
            int dot = stateName.LastIndexOf('.');
            this.stateName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
        }
    }
}
