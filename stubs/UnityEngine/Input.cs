// Stand-in for the Unity engine: Input (keys, mouse, touches, gyroscope), KeyCode, Touch, TouchPhase.
// There is no device: the player program sets the state through the Set* methods; one-frame states
// (key down, button down/up, touch began/ended) last for the next frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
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
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly bool[] s_Button = new bool[3];
        private static readonly bool[] s_ButtonDown = new bool[3];
        private static readonly bool[] s_ButtonUp = new bool[3];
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

        public static bool GetKey(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_Up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_Button[button] || s_ButtonDown[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_ButtonDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_ButtonUp[button];
        }

        public static int touchCount
        {
            get { return s_Touches.Count; }
        }

        public static Touch[] touches
        {
            get { return s_Touches.ToArray(); }
        }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        // ---- set by the player ----

        /// <summary>A key press: GetKeyDown/GetKey in the next frame, GetKeyUp in the one after.</summary>
        public static void SetKeyDown(KeyCode key)
        {
            s_Down.Add(key);
        }

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        /// <summary>Presses (true) or releases (false) a mouse button for the next frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed)
            {
                s_ButtonDown[button] = true;
            }
            else
            {
                s_Button[button] = false;
                s_ButtonUp[button] = true;
            }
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
            s_Up.Clear();
            foreach (KeyCode key in s_Down)
            {
                s_Up.Add(key);
            }
            s_Down.Clear();
            for (int i = 0; i < s_Button.Length; i++)
            {
                if (s_ButtonDown[i])
                {
                    s_Button[i] = true;
                }
                s_ButtonDown[i] = false;
                s_ButtonUp[i] = false;
            }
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
            s_Up.Clear();
            Array.Clear(s_Button, 0, s_Button.Length);
            Array.Clear(s_ButtonDown, 0, s_ButtonDown.Length);
            Array.Clear(s_ButtonUp, 0, s_ButtonUp.Length);
            s_Touches.Clear();
            mousePosition = new Vector3(0f, 0f, 0f);
        }
    }
}
