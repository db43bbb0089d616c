// Stand-in for the Unity engine: the legacy Animation component, AnimationClip, WrapMode and Keyframe. Clips
// keep their settings; Play finds the named clip, and no curves are sampled.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Loop = 2
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    public sealed class AnimationClip : Object
    {
        public AnimationClip()
        {
            name = "";
        }

        /// <summary>Length in seconds.</summary>
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();

        /// <summary>The default clip: the first one added.</summary>
        public AnimationClip clip { get; set; }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                return;
            }
            m_Clips[newName] = clip;
            if (this.clip == null)
            {
                this.clip = clip;
            }
        }

        /// <summary>Plays the named clip; an unknown name is reported and nothing plays.</summary>
        public bool Play(string animation)
        {
            if (!m_Clips.ContainsKey(animation) && (clip == null || clip.name != animation))
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
                return false;
            }
            return true;
        }
    }
}
