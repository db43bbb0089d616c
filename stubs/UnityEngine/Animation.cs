// Stand-in for the Unity engine: the legacy Animation component, AnimationClip, WrapMode and Keyframe. Clips
// have a length and play in real time; no curves are sampled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public sealed class AnimationClip : Object
    {
        public AnimationClip()
        {
            name = "";
        }

        /// <summary>Length in seconds.</summary>
        public float length { get; set; }
        public WrapMode wrapMode { get; set; } = WrapMode.Default;
    }

    public sealed class Animation : Behaviour
    {
        private static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        private readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        private AnimationClip m_Playing;
        private double m_StartTime;

        /// <summary>The default clip, played by Play().</summary>
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; } = WrapMode.Default;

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

        public AnimationClip GetClip(string name)
        {
            AnimationClip c;
            return m_Clips.TryGetValue(name, out c) ? c : null;
        }

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            return Start(clip);
        }

        /// <summary>Plays the named clip; an unknown name is reported and nothing plays.</summary>
        public bool Play(string animation)
        {
            AnimationClip c = GetClip(animation);
            if (c == null && clip != null && clip.name == animation)
            {
                c = clip;
            }
            if (c == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
                return false;
            }
            return Start(c);
        }

        private bool Start(AnimationClip c)
        {
            m_Playing = c;
            m_StartTime = s_Clock.Elapsed.TotalSeconds;
            return true;
        }

        public void Stop()
        {
            m_Playing = null;
        }

        private WrapMode ModeOf(AnimationClip c)
        {
            return c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
        }

        /// <summary>A clip plays until its length has passed, or on and on when it loops or clamps forever.</summary>
        public bool isPlaying
        {
            get
            {
                if (m_Playing == null)
                {
                    return false;
                }
                WrapMode mode = ModeOf(m_Playing);
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
                {
                    return true;
                }
                if (s_Clock.Elapsed.TotalSeconds - m_StartTime >= m_Playing.length)
                {
                    m_Playing = null;
                    return false;
                }
                return true;
            }
        }

        public bool IsPlaying(string name)
        {
            return isPlaying && (GetClip(name) == m_Playing || m_Playing.name == name);
        }
    }
}
