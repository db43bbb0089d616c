// Stand-in for the Unity engine: Input (keys, mouse, touches, gyroscope), KeyCode, Touch, TouchPhase.
// There is no device: the player program sets the state through the Set* methods; one-frame states
// (key down, touch began/ended) last for the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace,
        Escape,
        Alpha0,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public sealed class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; internal set; } = Quaternion.identity;
        public Vector3 gravity { get; internal set; } = new Vector3(0f, -1f, 0f);
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly List<Touch> s_Touches = new List<Touch>();
        private static readonly Gyroscope s_Gyro = new Gyroscope();

        public static Vector3 mousePosition { get; private set; }

        public static Gyroscope gyro
        {
            get { return s_Gyro; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        public static int touchCount
        {
            get { return s_Touches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        // ---- set by the player ----

        /// <summary>A key press: GetKeyDown in the next frame.</summary>
        public static void SetKeyDown(KeyCode key)
        {
            s_Down.Add(key);
        }

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        /// <summary>The touches of the next frame; Began/Moved become Stationary and Ended/Canceled go away after it.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches.Clear();
            s_Touches.AddRange(touches);
        }

        public static void SetGyro(Quaternion attitude, Vector3 gravity)
        {
            s_Gyro.attitude = attitude;
            s_Gyro.gravity = gravity;
        }

        /// <summary>End of a frame: one-frame states turn into held or released states.</summary>
        internal static void EndFrame()
        {
            s_Down.Clear();
            for (int i = s_Touches.Count - 1; i >= 0; i--)
            {
                Touch t = s_Touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    s_Touches.RemoveAt(i);
                }
                else
                {
                    t.phase = TouchPhase.Stationary;
                    t.deltaPosition = new Vector2(0f, 0f);
                    s_Touches[i] = t;
                }
            }
        }

        internal static void ResetInput()
        {
            s_Down.Clear();
            s_Touches.Clear();
            mousePosition = new Vector3(0f, 0f, 0f);
        }
    }
}
