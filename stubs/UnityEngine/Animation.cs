// Stand-in for the Unity engine: the legacy Animation component, AnimationClip, AnimationEvent,
// WrapMode and Keyframe. Clips keep their settings; Play finds the named clip, and no curves are
// sampled. Once the played clip's time (game time since Play) reaches one of its events, the frame
// loop sends that event's function by message to the Animation's GameObject, once per Play.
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

    public sealed class AnimationEvent
    {
        /// <summary>Seconds into the clip.</summary>
        public float time { get; set; }
        public string functionName { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip()
        {
            name = "";
        }

        /// <summary>Length in seconds.</summary>
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }

        /// <summary>Adds the event, keeping the events in order of time.</summary>
        public void AddEvent(AnimationEvent evt)
        {
            int index = m_Events.FindLastIndex(e => e.time <= evt.time);
            m_Events.Insert(index + 1, evt);
        }
    }

    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        private AnimationClip m_Playing;
        private float m_PlayedAt;
        private int m_NextEvent;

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
            m_Playing = m_Clips.ContainsKey(animation) ? m_Clips[animation] : clip;
            m_PlayedAt = Time.time;
            m_NextEvent = 0;
            return true;
        }

        /// <summary>Sends each event of the playing clip whose time has come (the frame loop calls this).</summary>
        internal void SendDueEvents()
        {
            while (enabled && m_Playing != null && m_NextEvent < m_Playing.m_Events.Count
                && m_Playing.m_Events[m_NextEvent].time <= Time.time - m_PlayedAt)
            {
                gameObject.SendMessage(m_Playing.m_Events[m_NextEvent++].functionName, null);
            }
        }
    }
}
