// Stand-in for the Unity engine: MonoBehaviour (coroutines) and the yield instructions
// (Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation).
// The scheduling itself is in UnityPlayer.cs.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return UnityPlayer.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            UnityPlayer.StopCoroutines(this, routine);
        }

        public void StopAllCoroutines()
        {
            UnityPlayer.StopCoroutines(this, null);
        }
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal bool m_Stopped;
        internal int m_StepFrame;
        internal UnityPlayer.WaitKind m_WaitKind;
        internal double m_ResumeAt;
        internal Coroutine m_WaitOn;
        internal CustomYieldInstruction m_WaitFor;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>Yielding one waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>An operation that is done at once here (asset bundles are read in one go).</summary>
    public class AsyncOperation
    {
        public bool isDone
        {
            get { return true; }
        }
    }
}
