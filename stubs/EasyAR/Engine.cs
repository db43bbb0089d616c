// Stand-in for the EasyAR SDK: the engine's pause/resume switch and the base behaviour that pauses
// it with the application. While paused the camera delivers no frames, so EasyAR.Device raises
// nothing.
using UnityEngine;

namespace EasyAR
{
    public static class Engine
    {
        internal static bool IsPaused { get; private set; }

        public static void Pause()
        {
            IsPaused = true;
        }

        public static void Resume()
        {
            IsPaused = false;
        }
    }

    public class EasyARBehaviour : MonoBehaviour
    {
        protected virtual void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Engine.Pause();
            }
            else
            {
                Engine.Resume();
            }
        }
    }
}
