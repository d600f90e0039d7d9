// Stand-in for the Unity engine: animation clips and the Animator.
// Nothing moves: the Animator keeps the name of the state it plays.

namespace UnityEngine
{
    public sealed class AnimationClip : Object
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

    public struct AnimatorStateInfo
    {
        internal string stateName;

        // The state's name, or its name after a layer ("Base Layer.Idle").
        public bool IsName(string name)
        {
            return name == stateName || (name != null && name.EndsWith("." + stateName));
        }
    }

    // Keeps the state it plays.
    public class Animator : Behaviour
    {
        string stateName = "Idle";

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { stateName = stateName };
        }

        public void Play(string stateName)
        {
            if (string.IsNullOrEmpty(stateName))
                return;
            int dot = stateName.LastIndexOf('.');
            this.stateName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
        }
    }
}
